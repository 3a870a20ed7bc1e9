/*
 * Builds two small drop tables in memory and stores them with ProbabilityLogic.UpdateProbability.
 * It then reloads the cache with UpdateCache, rolls each table key against a fresh database
 * context and prints the items that come out. Key 2 lists item id 1, which is also a table key, so
 * its printed roll can hold items from key 1's table.
 */
using Sellerix.Probability.Common.Types;
using Sellerix.Probability.DAL;
using Sellerix.Probability.Logic.Logics;
using System;
using System.Collections.Generic;

namespace Sellerix.Probability.Example
{
    public class Program
    {
        /// <summary>
        /// Pairs a BaseItemIdLevel with its weight, the shape each SlotArea.ProbabilityItems entry
        /// takes.
        /// </summary>
        private static KeyValuePair<BaseItemIdLevel, double> Item(int baseItemId, string value, double weight)
        {
            return new KeyValuePair<BaseItemIdLevel, double>(new BaseItemIdLevel { BaseItemId = baseItemId, Value = value }, weight);
        }

        public static void Main()
        {
            var dictionary = new Dictionary<int, List<SlotArea>>
            {
                // A limited slot.
                [1] = new List<SlotArea> { new SlotArea { Count = 4, DropSlotLimit = new DropSlotLimit { Limit = 2 }, ProbabilityItems = { Item(101, "1", 5), Item(102, "2", 3), Item(103, "1", 2) } } },
                // Item 1 is a container: it opens into key 1's roll.
                [2] = new List<SlotArea> { new SlotArea { Count = 2, ProbabilityItems = { Item(201, "1", 1), Item(1, "1", 1) } } }
            };

            // Writes the tables under the source name "example.csv" and reports a count through
            // the out parameter.
            ProbabilityLogic.UpdateProbability(dictionary, "example.csv", out var count);
            Console.WriteLine($"UpdateProbability count: {count}");
            // Reuses count for the result of reloading the cache from the stored tables.
            ProbabilityLogic.UpdateCache(out count);
            Console.WriteLine($"UpdateCache count: {count}");

            using (var context = new ProbabilityContext())
            {
                foreach (var key in dictionary.Keys)
                {
                    // Get needs an open context, so the rolls happen inside the using block that
                    // disposes it afterwards.
                    foreach (var item in ProbabilityLogic.Get(key, context))
                    {
                        Console.WriteLine($"key {key}: BaseItemId {item.BaseItemId}, Value {item.Value}");
                    }
                }
            }
        }
    }
}
