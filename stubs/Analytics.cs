// Stand-in for the engine's analytics library (UnityEngine.Analytics), plain: records every event and transaction
// in public static lists that the host and the tests read, and logs each custom event.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public class AnalyticsEvent
    {
        public string Name;
        public Dictionary<string, object> Data;
        public override string ToString() { return Name + " {" + string.Join(", ", Data) + "}"; }
    }

    public static class Analytics
    {
        /// <summary>Record: custom events in order (name and a copy of the data sent).</summary>
        public static readonly List<AnalyticsEvent> Events = new List<AnalyticsEvent>();
        /// <summary>Record: transactions in order (data: productId, amount, currency).</summary>
        public static readonly List<AnalyticsEvent> Transactions = new List<AnalyticsEvent>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Events.Add(new AnalyticsEvent { Name = customEventName, Data = new Dictionary<string, object>(eventData ?? new Dictionary<string, object>()) });
            Debug.Log("Analytics event " + Events[Events.Count - 1]);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
        {
            Transactions.Add(new AnalyticsEvent { Name = productId, Data = new Dictionary<string, object> { { "productId", productId }, { "amount", amount }, { "currency", currency } } });
            return AnalyticsResult.Ok;
        }

        /// <summary>Cleared by Engine.Reset.</summary>
        public static void Reset() { Events.Clear(); Transactions.Clear(); }
        #pragma warning disable CA2255 // the stand-in hooks its reset into the engine when the assembly loads
        [System.Runtime.CompilerServices.ModuleInitializer] internal static void HookReset() { Engine.ResetHooks += Reset; }
    }
}
