/*
 * Replaces the stored slot-probability configuration, refreshes a versioned probability cache, and
 * rolls random item drops from the stored configuration. UpdateProbability records the source file
 * name, raises a version counter and rewrites every base-item slot inside one transaction. It then
 * pushes the same dictionary and version into the cache, throwing if that fails. UpdateCache
 * rebuilds the cache from the database with the stored version. Get draws weighted items for each
 * slot area of a key and expands any drawn item whose id is itself a configured key into that
 * key's own drops.
 */
using Sellerix.Common;
using Sellerix.Probability.CAL.Services;
using Sellerix.Probability.Common.Enums;
using Sellerix.Probability.Common.Types;
using Sellerix.Probability.DAL;
using Sellerix.Probability.DAL.Models;
using Sellerix.Probability.DAL.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Sellerix.Probability.Logic.Logics
{
    public class ProbabilityLogic
    {
        /// <summary>
        /// The cache step runs after Complete, so when it throws, the scope still commits the
        /// database changes on disposal.
        /// </summary>
        public static void UpdateProbability(IDictionary<int, List<SlotArea>> dictionary, string fileName, out int count)
        {
            using (var context = new ProbabilityContext())
            {
                using (var ts = new TransactionScope())
                {
                    try
                    {
                        CustomParameterService.Update(context, CustomParameterType.ConfigurationSource, fileName);
                        // The increased version is passed to the cache below, so the cache and the
                        // database carry the same number.
                        var version = CustomParameterService.IncreaseVersion(context, CustomParameterType.BaseItemProbabilityVersion);

                        // Deleting before inserting replaces the whole slot table rather than
                        // merging into it.
                        BaseItemSlotService.Delete(context);
                        BaseItemSlotService.Insert(dictionary, context);
                        context.SaveChanges();
                        ts.Complete();

                        if (!BaseItemProbabilityCacheService.UpdateCache(dictionary, version, out count))
                        {
                            throw new Exception("UpdateProbability can not update probability cache");
                        }
                    }
                    catch (Exception)
                    {
                        ts.Dispose();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// FirstOrCreate guarantees a version row exists, and int.Parse throws if its value is not
        /// numeric.
        /// </summary>
        public static bool UpdateCache(out int count)
        {
            using (var context = new ProbabilityContext())
            {
                var baseItemProbability = BaseItemProbabilityService.Select(context);

                var versionParameter = CustomParameterService.FirstOrCreate(context, CustomParameterType.BaseItemProbabilityVersion);

                return BaseItemProbabilityCacheService.UpdateCache(baseItemProbability, int.Parse(versionParameter.Value), out count);
            }
        }

        /// <summary>
        /// This is a lazy iterator, so nothing is drawn until a caller enumerates it, and each
        /// enumeration draws again; an unknown key yields nothing.
        /// </summary>
        public static IEnumerable<BaseItemIdLevel> Get(int key, ProbabilityContext context)
        {
            if (!BaseItemProbabilityService.Select(context).TryGetValue(key, out var slotAreas))
            {
                yield break;
            }

            foreach (var slotArea in slotAreas)
            {
                var sum = slotArea.ProbabilityItems.Sum(x => x.Value);
                // The full weight total is passed so that limited picks are drawn against the
                // area's complete item list.
                var baseItemIdLevels = GetBaseItemIdLevels(GetLimitedProbabilityItems(slotArea, sum), slotArea);

                foreach (var item in baseItemIdLevels.SelectMany(item => TryOpen(item, context)))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Each key's Value is parsed as the number of slots it fills. For example, with Count 5
        /// and limited items valued "2" and "4", the first adds 2, the second is capped at
        /// min(3,4)=3, filled reaches 5 and no random draws follow.
        /// </summary>
        private static IEnumerable<BaseItemIdLevel> GetBaseItemIdLevels(IList<KeyValuePair<BaseItemIdLevel, double>> probabilityItems, SlotArea slotArea)
        {
            var sum = probabilityItems.Sum(x => x.Value);
            var filledCount = 0;
            var result = new List<BaseItemIdLevel>();

            if (slotArea.HasLimit)
            {
                foreach (var item in probabilityItems)
                {
                    var count = int.Parse(item.Key.Value);

                    count = Math.Min(slotArea.Count - filledCount, count);

                    if (count > 0)
                    {
                        result.Add(item.Key);
                        filledCount += count;
                    }
                }
            }

            // Remaining slots are filled by weighted draws from the list passed in, weighted by
            // its own total.
            while (filledCount < slotArea.Count)
            {
                var randomElement = GetRandomElement(probabilityItems, sum);
                result.Add(randomElement);

                var count = int.Parse(randomElement.Value);

                count = Math.Min(slotArea.Count - filledCount, count);
                filledCount += count;
            }

            return result;
        }

        /// <summary>
        /// With a limit, Limit.Value items are drawn with replacement, so the returned list can
        /// hold duplicates.
        /// </summary>
        private static List<KeyValuePair<BaseItemIdLevel, double>> GetLimitedProbabilityItems(SlotArea slotArea, double sum)
        {
            var result = new List<KeyValuePair<BaseItemIdLevel, double>>();

            if (!slotArea.HasLimit)
            {
                return slotArea.ProbabilityItems.ToList();
            }

            var i = 0;
            while (i < slotArea.DropSlotLimit.Limit.Value)
            {
                result.Add(GetRandomProbabilityItem(slotArea.ProbabilityItems, sum));
                i++;
            }
            return result;
        }

        /// <summary>
        /// Expansion recurses through Get, so nested keys unfold to any depth.
        /// </summary>
        private static IEnumerable<BaseItemIdLevel> TryOpen(BaseItemIdLevel baseItemIdLevel, ProbabilityContext context)
        {
            if (BaseItemProbabilityService.Select(context).ContainsKey(baseItemIdLevel.BaseItemId))
            {
                foreach (var item in Get(baseItemIdLevel.BaseItemId, context))
                {
                    yield return item;
                }
            }
            else
            {
                yield return baseItemIdLevel;
            }
        }

        /// <summary>
        /// Walks the cumulative weights: with weights 1 and 3 (sum 4) and a draw of 2.5, the first
        /// is skipped leaving 1.5, which falls within 3, so the second is chosen.
        /// </summary>
        private static BaseItemIdLevel GetRandomElement(IList<KeyValuePair<BaseItemIdLevel, double>> keyValuePairs, double sum)
        {
            if (keyValuePairs.Count == 0)
            {
                throw new Exception("List is empty");
            }

            var draw = RandomRange(0, sum);

            foreach (var keyValuePair in keyValuePairs)
            {
                if (draw <= keyValuePair.Value)
                {
                    return keyValuePair.Key;
                }

                draw -= keyValuePair.Value;
            }
            // Covers a draw left above every remaining weight after the subtractions.
            return keyValuePairs[keyValuePairs.Count - 1].Key;
        }

        /// <summary>
        /// Same walk as GetRandomElement, but it returns the weight too, so the narrowed list can
        /// be re-weighted.
        /// </summary>
        private static KeyValuePair<BaseItemIdLevel, double> GetRandomProbabilityItem(IList<KeyValuePair<BaseItemIdLevel, double>> keyValuePairs, double sum)
        {
            if (keyValuePairs.Count == 0)
            {
                throw new Exception("List is empty");
            }

            var draw = RandomRange(0, sum);

            foreach (var keyValuePair in keyValuePairs)
            {
                if (draw <= keyValuePair.Value)
                {
                    return keyValuePair;
                }

                draw -= keyValuePair.Value;
            }
            return keyValuePairs[keyValuePairs.Count - 1];
        }

        private static double RandomRange(double min, double max)
        {
            // Scales the base random value linearly from the range 0 to 1 onto min to max.
            return CustomRandom.RandomRange() * (max - min) + min;
        }
    }
}
