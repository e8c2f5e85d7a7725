// Stand-in for the GameAnalytics SDK (analytics service): events are kept in memory in GameAnalytics.Events, nothing is sent.
using System.Collections.Generic;
using System.Globalization;

namespace GameAnalyticsSDK
{
    public class GA_Progression
    {
        public enum GAProgressionStatus { Undefined, Start, Complete, Fail }
    }

    public class GA_Resource
    {
        public enum GAResourceFlowType { Undefined, Source, Sink }
    }

    public static class GameAnalytics
    {
        /// <summary>Every event the game reported, as "Kind:part:part...", e.g. "Design:UI:GameEndScreen:RetryClicked".</summary>
        public static readonly List<string> Events = new List<string>();

        public static void NewDesignEvent(string eventName)
        {
            Add("Design", eventName);
        }

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression01, string progression02)
        {
            Add("Progression", status, progression01, progression02);
        }

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus status, string progression01, string progression02, string progression03)
        {
            Add("Progression", status, progression01, progression02, progression03);
        }

        public static void NewResourceEvent(GA_Resource.GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Add("Resource", flowType, currency, amount.ToString(CultureInfo.InvariantCulture), itemType, itemId);
        }

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Add("Business", currency, amount, itemType, itemId, cartType);
        }

        private static void Add(params object[] parts)
        {
            Events.Add(string.Join(":", parts));
        }
    }
}
