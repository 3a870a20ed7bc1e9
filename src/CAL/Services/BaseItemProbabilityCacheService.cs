/*
 * Puts a version number and the drop tables together as one KeyValuePair under a fixed key in the
 * process-wide MemoryCache. The new entry replaces any earlier one, and the method reports how
 * many table keys were stored.
 */
using Sellerix.Probability.Common.Types;
using System.Collections.Generic;
using System.Runtime.Caching;

namespace Sellerix.Probability.CAL.Services
{
    public static class BaseItemProbabilityCacheService
    {
        /// <summary>
        /// Stores the tables with their version under "BaseItemProbability" of MemoryCache.Default.
        /// </summary>
        public static bool UpdateCache(IDictionary<int, List<SlotArea>> dictionary, int version, out int count)
        {
            // InfiniteAbsoluteExpiration stops the entry from expiring by time. Readers cast it
            // back to KeyValuePair<int, IDictionary<int, List<SlotArea>>>.
            MemoryCache.Default.Set("BaseItemProbability", new KeyValuePair<int, IDictionary<int, List<SlotArea>>>(version, dictionary), ObjectCache.InfiniteAbsoluteExpiration);
            count = dictionary.Count;
            return true;
        }
    }
}
