/*
 * Data access for the settings and the drop tables. CustomParameterService reads and changes a
 * setting by its enum type and creates it with "0" when it is absent. Update and IncreaseVersion
 * only change the tracked entity, so the caller must call SaveChanges. BaseItemSlotService clears
 * slots at once but only queues inserts, and BaseItemProbabilityService reads the tables back into
 * the SlotArea shape.
 */
using Microsoft.EntityFrameworkCore;
using Sellerix.Probability.Common.Enums;
using Sellerix.Probability.Common.Types;
using Sellerix.Probability.DAL.Models;
using System.Collections.Generic;
using System.Linq;

namespace Sellerix.Probability.DAL.Services
{
    public static class CustomParameterService
    {
        public static CustomParameter FirstOrCreate(ProbabilityContext context, CustomParameterType type)
        {
            // Find checks tracked entities before it queries, so a value changed but not yet saved
            // in this context is returned in its changed form.
            var parameter = context.CustomParameters.Find(type);

            if (parameter == null)
            {
                parameter = new CustomParameter { Type = type, Value = "0" };
                context.CustomParameters.Add(parameter);
                // The new row is saved at once, unlike the changes made by Update and
                // IncreaseVersion.
                context.SaveChanges();
            }

            return parameter;
        }

        public static void Update(ProbabilityContext context, CustomParameterType type, string value)
        {
            FirstOrCreate(context, type).Value = value;
        }

        public static int IncreaseVersion(ProbabilityContext context, CustomParameterType type)
        {
            var parameter = FirstOrCreate(context, type);
            // Expects the stored text to parse as an int; when the row is missing it is created as
            // "0", so the first call returns 1.
            var version = int.Parse(parameter.Value) + 1;
            parameter.Value = version.ToString();
            return version;
        }
    }

    public static class BaseItemSlotService
    {
        /// <summary>
        /// Runs at once; the items go with their slots by cascade.
        /// </summary>
        public static void Delete(ProbabilityContext context)
        {
            // ExecuteDelete bypasses change tracking and runs before any later SaveChanges in this
            // context.
            context.BaseItemSlots.ExecuteDelete();
        }

        public static void Insert(IDictionary<int, List<SlotArea>> dictionary, ProbabilityContext context)
        {
            foreach (var pair in dictionary)
            {
                foreach (var slotArea in pair.Value)
                {
                    // Each Add is only tracked, and nothing is written until the caller saves. An
                    // item whose BaseItemIdLevel is null throws a NullReferenceException while it
                    // is mapped here.
                    context.BaseItemSlots.Add(new BaseItemSlot
                    {
                        Key = pair.Key,
                        Count = slotArea.Count,
                        Limit = slotArea.DropSlotLimit?.Limit,
                        Items = slotArea.ProbabilityItems.Select(x => new BaseItemSlotItem { BaseItemId = x.Key.BaseItemId, Value = x.Key.Value, Probability = x.Value }).ToList()
                    });
                }
            }
        }
    }

    public static class BaseItemProbabilityService
    {
        /// <summary>
        /// The stored tables, in the order in which they were inserted.
        /// </summary>
        public static IDictionary<int, List<SlotArea>> Select(ProbabilityContext context)
        {
            var result = new Dictionary<int, List<SlotArea>>();

            // Ordering slots and items by Id gives insertion order, provided ids rise as rows are
            // added. AsNoTracking fits here because the rows are only copied into new objects.
            foreach (var slot in context.BaseItemSlots.AsNoTracking().Include(x => x.Items.OrderBy(y => y.Id)).OrderBy(x => x.Id))
            {
                if (!result.TryGetValue(slot.Key, out var slotAreas))
                {
                    // Keys come out in the order of their first slot.
                    result[slot.Key] = slotAreas = new List<SlotArea>();
                }

                slotAreas.Add(new SlotArea
                {
                    Count = slot.Count,
                    DropSlotLimit = new DropSlotLimit { Limit = slot.Limit },
                    ProbabilityItems = slot.Items.Select(x => new KeyValuePair<BaseItemIdLevel, double>(new BaseItemIdLevel { BaseItemId = x.BaseItemId, Value = x.Value }, x.Probability)).ToList()
                });
            }

            return result;
        }
    }
}
