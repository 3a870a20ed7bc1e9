using System.Collections.Generic;

namespace Sellerix.Probability.Common.Types
{
    public class BaseItemIdLevel
    {
        public int BaseItemId { get; set; }

        /// <summary>
        /// How many places of the slot the item fills, as an int in text.
        /// </summary>
        public string Value { get; set; }
    }

    public class DropSlotLimit
    {
        /// <summary>
        /// How many entries are pre-drawn.
        /// </summary>
        public int? Limit { get; set; }
    }

    public class SlotArea
    {
        public int Count { get; set; }

        public List<KeyValuePair<BaseItemIdLevel, double>> ProbabilityItems { get; set; } = new List<KeyValuePair<BaseItemIdLevel, double>>();

        public DropSlotLimit DropSlotLimit { get; set; }

        public bool HasLimit => DropSlotLimit?.Limit != null;
    }
}
