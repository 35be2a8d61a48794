// Stand-in for the engine's ads library (UnityEngine.Advertisements), plain: an ad is ready when none is showing;
// Show records the zone and plays the ad over the game; it reports Finished through the callback on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static readonly List<string> shown = new List<string>();

        /// <summary>Record: the zone of every ad shown, in order.</summary>
        public static IReadOnlyList<string> Shown => shown;

        public static bool isShowing { get; private set; }

        public static bool IsReady(string zone) { return !isShowing; }

        static ShowOptions playing;

        public static void Show(string zone, ShowOptions options)
        {
            isShowing = true;
            shown.Add(zone);
            playing = options;
        }

        /// <summary>The ad shown has played out: the game hears Finished.</summary>
        static void Finish()
        {
            if (!isShowing) return;
            var options = playing;
            isShowing = false;
            playing = null;
            try { options?.resultCallback?.Invoke(ShowResult.Finished); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Cleared by Engine.Reset.</summary>
        public static void Reset() { shown.Clear(); isShowing = false; playing = null; }
        #pragma warning disable CA2255 // the stand-in hooks its reset into the engine when the assembly loads
        [System.Runtime.CompilerServices.ModuleInitializer] internal static void HookReset() { Engine.ResetHooks += Reset; Engine.FrameHooks += Finish; }
    }
}
