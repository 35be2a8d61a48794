// Stand-in for VoxelBusters' native plugins (VoxelBusters.NativePlugins, VoxelBusters.Utility), plain device and
// store services: game services (sign-in, leaderboards, achievements), sharing, local notifications and the
// rate-the-app prompt record every call and answer through the callbacks with success (a share sheet on the next frame,
// as the device's sheet answers after the game has gone on). The notification schedule is kept in a file under
// Application.persistentDataPath (notifications.json), so it outlives the run, as the device's does.
// Host-facing: NotificationService.DeliverScheduled(...) makes the scheduled notifications arrive; the records are
// NPBinding.GameServices.Scores/AchievementProgress/ViewsShown, NPBinding.Sharing.Shared, NotificationService.Scheduled,
// RateMyApp.PromptsShown; NPBinding.Reset() (run by Engine.Reset) clears them all
// (the schedule is read again from the data folder).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public enum eLeaderboardTimeScope { TODAY, WEEK, ALL_TIME }
    public enum eNotificationRepeatInterval { NONE }
    public enum eShareResult { CLOSED, COMPLETED }

    public static class NPBinding
    {
        public static GameServices GameServices { get; private set; } = new GameServices();
        public static Sharing Sharing { get; private set; } = new Sharing();
        public static NotificationService NotificationService { get; private set; } = new NotificationService();

        /// <summary>Fresh services, no scheduled notifications or subscribers, records cleared (also by Engine.Reset).</summary>
        public static void Reset()
        {
            GameServices = new GameServices();
            Sharing = new Sharing();
            NotificationService = new NotificationService();
            VoxelBusters.NativePlugins.NotificationService.ResetAll();
            RateMyApp.PromptsShown = 0;
            VoxelBusters.NativePlugins.GameServices.PlayerAcceptsSignIn = true;
        }
        #pragma warning disable CA2255 // the stand-in hooks its reset into the engine when the assembly loads
        [System.Runtime.CompilerServices.ModuleInitializer] internal static void HookReset() { Engine.ResetHooks += Reset; Engine.FrameHooks += () => Sharing.Complete(); }
    }

    // ---- Game services ----
    public class LocalUser
    {
        const string DevicePlayerId = "local-player";
        public bool IsAuthenticated { get; private set; }
        /// <summary>The signed-in player's id; empty while nobody is signed in.</summary>
        public string Identifier => IsAuthenticated ? DevicePlayerId : string.Empty;

        public void Authenticate(Action<bool, string> onCompletion)
        {
            if (GameServices.PlayerAcceptsSignIn) IsAuthenticated = true;
            onCompletion?.Invoke(IsAuthenticated, IsAuthenticated ? null : "sign-in cancelled");
        }
    }

    public class Achievement
    {
        public string GlobalIdentifier { get; }
        public int PointsScored { get; }
        public Achievement(string globalIdentifier, int pointsScored) { GlobalIdentifier = globalIdentifier; PointsScored = pointsScored; }
    }

    public class GameServices
    {
        /// <summary>The device player's answer to a sign-in prompt (true: signs in).</summary>
        public static bool PlayerAcceptsSignIn = true;

        public LocalUser LocalUser { get; } = new LocalUser();
        /// <summary>Record: scores reported per leaderboard, in order.</summary>
        public readonly Dictionary<string, List<long>> Scores = new Dictionary<string, List<long>>();
        /// <summary>Record: best progress reported per achievement.</summary>
        public readonly Dictionary<string, double> AchievementProgress = new Dictionary<string, double>();
        /// <summary>Record: the service views shown ("leaderboard &lt;id&gt; &lt;scope&gt;", "achievements").</summary>
        public readonly List<string> ViewsShown = new List<string>();

        const string NotSignedIn = "local user not authenticated";

        public bool IsAvailable() { return true; }

        public void ReportScoreWithGlobalID(string leaderboardId, long score, Action<bool, string> onCompletion)
        {
            if (!LocalUser.IsAuthenticated) { onCompletion?.Invoke(false, NotSignedIn); return; }
            if (!Scores.TryGetValue(leaderboardId, out var list)) Scores[leaderboardId] = list = new List<long>();
            list.Add(score);
            onCompletion?.Invoke(true, null);
        }

        public void ShowLeaderboardUIWithGlobalID(string leaderboardId, eLeaderboardTimeScope timeScope, Action<string> onClosed)
        {
            if (!LocalUser.IsAuthenticated) { onClosed?.Invoke(NotSignedIn); return; }
            ViewsShown.Add("leaderboard " + leaderboardId + " " + timeScope);
            onClosed?.Invoke(null);
        }

        public void ReportProgressWithGlobalID(string achievementId, double progress, Action<bool, string> onCompletion)
        {
            if (!LocalUser.IsAuthenticated) { onCompletion?.Invoke(false, NotSignedIn); return; }
            AchievementProgress[achievementId] = Math.Max(progress, AchievementProgress.TryGetValue(achievementId, out var old) ? old : 0);
            onCompletion?.Invoke(true, null);
        }

        public void LoadAchievements(Action<Achievement[], string> onCompletion)
        {
            if (!LocalUser.IsAuthenticated) { onCompletion?.Invoke(null, NotSignedIn); return; }
            onCompletion?.Invoke(AchievementProgress.Select(p => new Achievement(p.Key, (int)p.Value)).ToArray(), null);
        }

        public void ShowAchievementsUI(Action<string> onClosed)
        {
            if (!LocalUser.IsAuthenticated) { onClosed?.Invoke(NotSignedIn); return; }
            ViewsShown.Add("achievements");
            onClosed?.Invoke(null);
        }
    }

    // ---- Sharing ----
    public class ShareSheet
    {
        public string Text { get; set; }
        public bool HasScreenshot { get; private set; }
        public void AttachScreenShot() { HasScreenshot = true; }
    }

    public class Sharing
    {
        /// <summary>Record: every share sheet shown, in order.</summary>
        public readonly List<ShareSheet> Shared = new List<ShareSheet>();

        readonly List<Action<eShareResult>> open = new List<Action<eShareResult>>();

        /// <summary>Opens the sheet; the player shares, and the game hears so on the next frame.</summary>
        public void ShowView(ShareSheet sheet, Action<eShareResult> onCompletion)
        {
            Shared.Add(sheet);
            open.Add(onCompletion);
        }

        internal void Complete()
        {
            var done = open.ToList();
            open.Clear();
            foreach (var c in done) try { c?.Invoke(eShareResult.COMPLETED); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    // ---- Local notifications ----
    public class CrossPlatformNotification
    {
        public class iOSSpecificProperties
        {
            public bool HasAction { get; set; }
            public string AlertAction { get; set; }
        }

        public class AndroidSpecificProperties
        {
            public string ContentTitle { get; set; }
            public string TickerText { get; set; }
        }

        [JsonInclude] internal string id;
        public string AlertBody { get; set; }
        public DateTime FireDate { get; set; }
        public eNotificationRepeatInterval RepeatInterval { get; set; }
        public IDictionary UserInfo { get; set; }
        public iOSSpecificProperties iOSProperties { get; set; }
        public AndroidSpecificProperties AndroidProperties { get; set; }
        public string SoundName { get; set; }

        /// <summary>The id the service gave it when scheduled; null before.</summary>
        public string GetNotificationID() { return id; }
    }

    public class NotificationService
    {
        public delegate void ReceivedNotificationResponse(CrossPlatformNotification notification);
        public static event ReceivedNotificationResponse DidReceiveLocalNotificationEvent;
        public static event ReceivedNotificationResponse DidLaunchWithLocalNotificationEvent;

        static List<CrossPlatformNotification> scheduled_;
        static string FilePath => Path.Combine(Application.persistentDataPath, "notifications.json");
        static List<CrossPlatformNotification> scheduled => scheduled_ ??= File.Exists(FilePath)
            ? JsonSerializer.Deserialize<List<CrossPlatformNotification>>(File.ReadAllText(FilePath)) : new List<CrossPlatformNotification>();
        static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(scheduled));
        /// <summary>Record: the notifications scheduled and not yet delivered or cancelled.</summary>
        public static IReadOnlyList<CrossPlatformNotification> Scheduled => scheduled;

        public string ScheduleLocalNotification(CrossPlatformNotification notification)
        {
            notification.id = Guid.NewGuid().ToString("N");
            scheduled.Add(notification);
            Save();
            return notification.id;
        }

        public void CancelLocalNotification(string notificationId)
        {
            if (scheduled.RemoveAll(n => n.id == notificationId) > 0) Save();
        }

        /// <summary>Host-facing: the scheduled notifications fire now (in fire-date order, those due by
        /// <paramref name="upTo"/> when given): each is removed from the schedule and raised through
        /// DidReceiveLocalNotificationEvent; or, when the player opened the app from a notification, the last of them alone
        /// through DidLaunchWithLocalNotificationEvent. Returns how many arrived.</summary>
        public static int DeliverScheduled(bool launchedFromIt = false, DateTime? upTo = null)
        {
            var due = scheduled.Where(n => upTo == null || n.FireDate <= upTo.Value).OrderBy(n => n.FireDate).ToList();
            if (launchedFromIt) due = due.TakeLast(1).ToList();
            scheduled.RemoveAll(due.Contains);
            Save();
            foreach (var n in due)
                (launchedFromIt ? DidLaunchWithLocalNotificationEvent : DidReceiveLocalNotificationEvent)?.Invoke(n);
            return due.Count;
        }

        internal static void ResetAll()
        {
            scheduled_ = null;
            DidReceiveLocalNotificationEvent = null;
            DidLaunchWithLocalNotificationEvent = null;
        }
    }

    // ---- Rate the app ----
    /// <summary>The rate-the-app prompt: each ask shows the store's review prompt.</summary>
    public class RateMyApp : MonoBehaviour
    {
        /// <summary>Record: how many review prompts were shown.</summary>
        public static int PromptsShown;

        /// <summary>Asks when the plugin finds it the moment to; here it always is. True when the prompt was shown.</summary>
        public bool AskForReview() { AskForReviewNow(); return true; }

        public void AskForReviewNow() { PromptsShown++; }
    }

    public class AddressBookContact { }
}

namespace VoxelBusters.NativePlugins.Demo
{
    /// <summary>Base of the demo screens for features the build leaves out.</summary>
    public class NPDisabledFeatureDemo : MonoBehaviour { }
}

namespace VoxelBusters.Utility
{
    public class GUIScrollView : MonoBehaviour { }
}
