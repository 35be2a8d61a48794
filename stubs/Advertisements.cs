// Stand-in for the engine's ads library (UnityEngine.Advertisements), plain: an ad is ready when none is showing;
// Show plays it out at once, records the zone and reports Finished through the callback at once.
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

        public static void Show(string zone, ShowOptions options)
        {
            isShowing = true;   // the ad plays out at once
            shown.Add(zone);
            isShowing = false;
            options?.resultCallback?.Invoke(ShowResult.Finished);
        }

        /// <summary>Cleared by Engine.Reset.</summary>
        public static void Reset() { shown.Clear(); isShowing = false; }
        #pragma warning disable CA2255 // the stand-in hooks its reset into the engine when the assembly loads
        [System.Runtime.CompilerServices.ModuleInitializer] internal static void HookReset() { Engine.ResetHooks += Reset; }
    }
}
