/*
 * Integration tests that run ProbabilityLogic against the real database and MemoryCache.Default.
 * Helpers build SlotArea lists, flatten tables into a comparable string, and read back what is
 * stored and what is cached. Each test checks that the database, the cache and the rolls agree
 * with the tables passed in. Every test writes its own tables first instead of relying on what an
 * earlier test left behind.
 */
using Sellerix.Probability.Common.Enums;
using Sellerix.Probability.Common.Types;
using Sellerix.Probability.DAL;
using Sellerix.Probability.DAL.Services;
using Sellerix.Probability.Logic.Logics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using Xunit;

namespace Sellerix.Probability.Tests
{
    // One class, so the tests, sharing one database, run in turn.
    public class ProbabilityLogicTests
    {
        /// <summary>
        /// Each tuple becomes one weighted item, and a null limit still produces a DropSlotLimit,
        /// matching what Select returns.
        /// </summary>
        private static SlotArea Slot(int count, int? limit, params (int Id, string Value, double Weight)[] items)
        {
            return new SlotArea
            {
                Count = count,
                DropSlotLimit = new DropSlotLimit { Limit = limit },
                ProbabilityItems = items.Select(x => new KeyValuePair<BaseItemIdLevel, double>(new BaseItemIdLevel { BaseItemId = x.Id, Value = x.Value }, x.Weight)).ToList()
            };
        }

        private static string Describe(IDictionary<int, List<SlotArea>> tables)
        {
            // Example: key 5 of Tables gives "5:2//30x1@2,10x1@1"; the empty place between the
            // slashes is a null limit.
            return string.Join(";", tables.Select(t => t.Key + ":" + string.Join("|", t.Value.Select(s => s.Count + "/" + s.DropSlotLimit?.Limit + "/"
                + string.Join(",", s.ProbabilityItems.Select(i => $"{i.Key.BaseItemId}x{i.Key.Value}@{i.Value}"))))));
        }

        // Version, source and tables as stored.
        private static string Stored()
        {
            using (var context = new ProbabilityContext())
            {
                // FirstOrCreate may insert a "0" row here if nothing has been stored yet.
                return CustomParameterService.FirstOrCreate(context, CustomParameterType.BaseItemProbabilityVersion).Value + " "
                    + CustomParameterService.FirstOrCreate(context, CustomParameterType.ConfigurationSource).Value + " "
                    + Describe(BaseItemProbabilityService.Select(context));
            }
        }

        private static string Cached()
        {
            // The unboxing cast throws if the entry is missing, so the tests call this only after
            // UpdateProbability or UpdateCache has run.
            var cached = (KeyValuePair<int, IDictionary<int, List<SlotArea>>>)MemoryCache.Default["BaseItemProbability"];
            return cached.Key + " " + Describe(cached.Value);
        }

        private static List<int> Roll(IDictionary<int, List<SlotArea>> tables, int key)
        {
            // Each roll first rewrites the stored tables, so the key is rolled against exactly the
            // tables passed in.
            ProbabilityLogic.UpdateProbability(tables, "test", out _);
            using (var context = new ProbabilityContext())
            {
                return ProbabilityLogic.Get(key, context).Select(x => x.BaseItemId).ToList();
            }
        }

        /// <summary>
        /// Key 5 is inserted before key 4, so the Describe comparisons also check that key order
        /// survives the round trip through the database.
        /// </summary>
        private static readonly Dictionary<int, List<SlotArea>> Tables = new Dictionary<int, List<SlotArea>>
        {
            [5] = new List<SlotArea> { Slot(2, null, (30, "1", 2), (10, "1", 1)) },
            [4] = new List<SlotArea> { Slot(1, 1, (12, "1", 1)), Slot(3, null, (13, "2", 0.5), (11, "1", 1)) }
        };

        [Fact]
        public void UpdateProbability_ReplacesTablesRaisesVersionAndCaches()
        {
            // An earlier write gives a known starting version and a different source and table for
            // the next write to replace.
            ProbabilityLogic.UpdateProbability(new Dictionary<int, List<SlotArea>> { [9] = new List<SlotArea> { Slot(1, null, (1, "1", 1)) } }, "old.csv", out _);
            var version = int.Parse(Stored().Split(' ')[0]);

            ProbabilityLogic.UpdateProbability(Tables, "drops.csv", out var count);

            // Two keys, 5 and 4, even though there are three slots.
            Assert.Equal(2, count);
            // The version must rise by exactly one, and the key-9 table must be gone.
            Assert.Equal($"{version + 1} drops.csv {Describe(Tables)}", Stored());
            Assert.Equal($"{version + 1} {Describe(Tables)}", Cached());
        }

        [Fact]
        public void UpdateCache_CachesStoredTablesAndVersion()
        {
            ProbabilityLogic.UpdateProbability(Tables, "drops.csv", out _);
            // Removing the entry forces UpdateCache to rebuild it from the database instead of
            // reusing it.
            MemoryCache.Default.Remove("BaseItemProbability");

            Assert.True(ProbabilityLogic.UpdateCache(out var count));

            Assert.Equal(2, count);
            Assert.Equal(Stored().Split(' ')[0] + " " + Describe(Tables), Cached());
        }

        [Fact]
        public void UpdateProbability_FailureLeavesStoreAndCacheUnchanged()
        {
            ProbabilityLogic.UpdateProbability(Tables, "drops.csv", out _);
            var stored = Stored();
            var cached = Cached();
            // The null BaseItemIdLevel throws when the item is mapped for insertion.
            var broken = new Dictionary<int, List<SlotArea>> { [1] = new List<SlotArea> { new SlotArea { ProbabilityItems = { new KeyValuePair<BaseItemIdLevel, double>(null, 1) } } } };

            Assert.Throws<NullReferenceException>(() => ProbabilityLogic.UpdateProbability(broken, "broken.csv", out _));

            // Both the stored and the cached values, version included, must match the snapshot
            // taken before the failed call.
            Assert.Equal(stored, Stored());
            Assert.Equal(cached, Cached());
        }

        [Fact]
        public void Get_FillsToCountOpensContainersAndSkipsUnknownKeys()
        {
            var tables = new Dictionary<int, List<SlotArea>>
            {
                // Value 3 fills 3 places, then the 2 left: two picks, each opened into key 2's roll.
                [1] = new List<SlotArea> { Slot(5, null, (2, "3", 1)) },
                [2] = new List<SlotArea> { Slot(2, null, (7, "1", 1)), Slot(1, null, (8, "1", 1)) }
            };

            // Key 2 yields two picks of 7 from its first slot and then one of 8 from its second,
            // in slot order.
            Assert.Equal(new[] { 7, 7, 8 }, Roll(tables, 2));
            // Each pick of item 2 is replaced by key 2's result, so the outcome is that list twice
            // and item 2 itself never appears.
            Assert.Equal(new[] { 7, 7, 8, 7, 7, 8 }, Roll(tables, 1));
            // A key with no table gives an empty result rather than an error.
            Assert.Empty(Roll(tables, 3));
        }

        [Fact]
        public void Get_LimitedSlotTakesPreDrawnEntriesUpToCountThenFillsFromThem()
        {
            var tables = new Dictionary<int, List<SlotArea>>
            {
                [1] = new List<SlotArea> { Slot(3, 3, (100, "2", 1)) },
                [2] = new List<SlotArea> { Slot(20, 1, (100, "1", 1), (101, "1", 1)) }
            };

            // Only two picks come back for three places: the first value-2 pick fills two places
            // and the second covers the one left, even though it overshoots.
            Assert.Equal(new[] { 100, 100 }, Roll(tables, 1));
            // With a limit of 1, all twenty places are filled from a single pre-drawn entry, so
            // only one distinct id appears, whether it is 100 or 101.
            Assert.Single(Roll(tables, 2).Distinct());
        }
    }
}
