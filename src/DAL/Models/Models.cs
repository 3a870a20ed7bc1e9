/*
 * Entity Framework models for two tables: one of typed key/value settings, and one of slots that
 * each own a list of weighted items. A BaseItemSlot row mirrors one SlotArea under its dictionary
 * key.
 */
using Sellerix.Probability.Common.Enums;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Sellerix.Probability.DAL.Models
{
    public class CustomParameter
    {
        /// <summary>
        /// The enum value itself is the primary key and is supplied by the code rather than
        /// generated, so each type has at most one row.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public CustomParameterType Type { get; set; }

        public string Value { get; set; }
    }

    public class BaseItemSlot
    {
        public int Id { get; set; }

        public int Key { get; set; }

        public int Count { get; set; }

        /// <summary>
        /// Null means the slot has no drop limit.
        /// </summary>
        public int? Limit { get; set; }

        public List<BaseItemSlotItem> Items { get; set; } = new List<BaseItemSlotItem>();
    }

    public class BaseItemSlotItem
    {
        public int Id { get; set; }

        /// <summary>
        /// Foreign key to the owning BaseItemSlot, picked up by naming convention.
        /// </summary>
        public int BaseItemSlotId { get; set; }

        public int BaseItemId { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// The raw weight taken from the source pair, stored without normalising.
        /// </summary>
        public double Probability { get; set; }
    }
}
