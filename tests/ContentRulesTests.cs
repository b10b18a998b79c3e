/*
 * Checks small pieces of generator content one at a time: weighted one-of-a-group enabling and
 * disabling, lookups from room category and room type indexes to names and colours, flag and
 * chance conditions with flag-chosen data, the PickRandoms list extension, and the wiring of the
 * assets creator to the creator singletons. Each test builds its own objects, mostly through
 * ScriptableObject.CreateInstance. The flag test is the exception: it adds to, then takes back
 * from, the static FlagCategoryList.FlagCatList.GlobalAndManagerFlags list, which other code in
 * the same process also sees.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.Generator;
using UnityEngine;
using Xunit;

namespace Generator.Tests
{
    public class ContentRulesTests
    {
        /// <summary>
        /// Gives each weight its own new GameObject, so a test can tell from activeSelf which
        /// choices a rule switched on or off.
        /// </summary>
        private static List<EnableDisableRandom> Weighted(params float[] weights)
        {
            return weights.Select(weight => new EnableDisableRandom { toChange = new GameObject("Choice"), chanceToHappen = weight }).ToList();
        }

        [Fact]
        public void GroupsLeaveExactlyOneWeightedPickOnOrOff()
        {
            // The zero weight in the middle means index 1 should never be the pick, while indexes
            // 0 and 2 both can be.
            EnableOneInGroup enableOne = new EnableOneInGroup { canHappenE = Weighted(1, 0, 3) };
            DisableOneInGroup disableOne = new DisableOneInGroup { canHappenD = Weighted(1, 0, 3) };
            HashSet<int> enabled = new HashSet<int>();
            HashSet<int> disabled = new HashSet<int>();
            // Each seed gets a new System.Random, so the run repeats exactly. The same two group
            // objects are reused from one seed to the next.
            for (int seed = 0; seed < 30; seed++)
            {
                enableOne.ApplyRandom(new System.Random(seed));
                disableOne.ApplyRandom(new System.Random(seed));

                // Assert.Single returns the one index that matches and fails on none or on more
                // than one. Because the objects are reused, enabling must also switch off the pick
                // left active by the previous seed, and disabling must switch the previous pick
                // back on.
                enabled.Add(Assert.Single(Enumerable.Range(0, 3), i => enableOne.canHappenE[i].toChange.activeSelf));
                disabled.Add(Assert.Single(Enumerable.Range(0, 3), i => !disableOne.canHappenD[i].toChange.activeSelf));
            }

            // Only 0 and 2 may appear, since index 1 has weight 0, and both must show up somewhere
            // in the 30 seeds.
            Assert.Equal(new HashSet<int> { 0, 2 }, enabled);
            Assert.Equal(new HashSet<int> { 0, 2 }, disabled);
        }

        [Fact]
        public void RoomCategoriesAndRoomTypesMapIndexesToNamesAndColours()
        {
            RoomCategories categories = ScriptableObject.CreateInstance<RoomCategories>();
            categories.defaultColor = Color.yellow;
            categories.categoryColors = new List<RoomCategories.RoomCategoryColor>
            {
                new RoomCategories.RoomCategoryColor { name = "Shop", mapColor = Color.blue },
                new RoomCategories.RoomCategoryColor { name = "Arena", mapColor = Color.red },
            };
            RoomType roomTypes = ScriptableObject.CreateInstance<RoomType>();
            roomTypes.roomTypeList = new[] { new RoomType.RoomTypeDescriptor { mapColor = Color.green } };

            // RoomCategories.None is expected to fall back to defaultColor.
            Assert.Equal(Color.yellow, categories.GetRoomCategoryColor(RoomCategories.None));
            // A category value is its position in categoryColors, so 1 is "Arena" and gives red.
            Assert.Equal(Color.red, categories.GetRoomCategoryColor(1));
            // A name that is in no entry gives -1.
            Assert.Equal((1, -1), (categories.GetValueFromName("Arena"), categories.GetValueFromName("Vault")));
            // Value 0 is "Shop". Both -1 and 2, the latter one past the last of the two entries,
            // are expected to give "None".
            Assert.Equal(new[] { "Shop", "None", "None" }, new[] { 0, -1, 2 }.Select(categories.GetNameFromValue));
            Assert.Equal(Color.green, roomTypes.GetRoomTypeColor(0));
        }

        [Fact]
        public void ConditionsAndFlaggedDataFollowTheFlagsAndTheRoll()
        {
            Flag flag = ScriptableObject.CreateInstance<Flag>();
            FlagEnabledCondition flagged = ScriptableObject.CreateInstance<FlagEnabledCondition>();
            flagged.flagToCheck = flag;
            LevelGenerationDescriptor.FlagToData art = new LevelGenerationDescriptor.FlagToData { DefaultData = ScriptableObject.CreateInstance<Magic.Generator.Art.LevelArtDescriptor>() };
            art.couples.Add(new LevelGenerationDescriptor.Couple { flag = flag, data = ScriptableObject.CreateInstance<Magic.Generator.Art.LevelArtDescriptor>() });

            // The flag is not yet in the global list, so the condition fails and the flagged data
            // falls back to DefaultData.
            Assert.False(flagged.IsValid(null));
            Assert.Same(art.DefaultData, art.CurrentData);
            // With the flag raised, both the condition and CurrentData switch, CurrentData now
            // giving the data coupled with that flag.
            FlagCategoryList.FlagCatList.GlobalAndManagerFlags.Add(flag);
            Assert.True(flagged.IsValid(null));
            Assert.Same(art.couples[0].data, art.CurrentData);
            // Takes the flag back out of the static list, so later tests and other code start
            // without it.
            FlagCategoryList.FlagCatList.GlobalAndManagerFlags.Remove(flag);

            RandomChanceGraphCondition chance = ScriptableObject.CreateInstance<RandomChanceGraphCondition>();
            // Read as a percentage, 25 gives about 100 successes in 400 rolls. The 70 to 130
            // window allows for spread, and seed 3 makes the count repeat from run to run.
            chance.successRate = 25;
            System.Random random = new System.Random(3);
            Assert.InRange(Enumerable.Range(0, 400).Count(_ => chance.IsValid(random)), 70, 130);
        }

        [Fact]
        public void PickRandomsGivesDistinctItemsUpToAllOfThemInRandomOrder()
        {
            List<int> values = Enumerable.Range(0, 5).ToList();
            HashSet<string> orders = new HashSet<string>();
            for (int seed = 0; seed < 10; seed++)
            {
                // Asking for all five must give a reordering of the list: sorted, it equals the
                // input.
                List<int> all = values.PickRandoms(5, new System.Random(seed));
                Assert.Equal(values, all.OrderBy(value => value));
                orders.Add(string.Join(",", all));
                // Asking for nine of five still yields all five values, and no value beyond them.
                Assert.Equal(5, values.PickRandoms(9, new System.Random(seed)).Distinct().Count());
                Assert.Equal(2, values.PickRandoms(2, new System.Random(seed)).Distinct().Count());
            }

            // Different seeds must give more than one order, so the items are shuffled, not
            // returned as they stand.
            Assert.True(orders.Count > 1);
        }

        [Fact]
        public void AssetsCreatorGathersTheCreatorSingletons()
        {
            GeneratorAssetsCreator creator = TestHost.Fresh<GeneratorAssetsCreator>();

            // Each creator field is expected to hold the very object that the creator's static
            // Instance holds.
            Assert.Same(NodesCreator.Instance, creator.nodesCreator);
            Assert.Same(RulesCreator.Instance, creator.rulesCreator);
            Assert.Same(GraphDescriptorAssetCreator.Instance, creator.graphDescriptorAssetCreator);
            Assert.Same(RoomAssetCreator.Instance, creator.roomAssetCreator);
            Assert.Same(RoomTypeAssetCreator.Instance, creator.roomTypeAssetCreator);
            Assert.Same(LevelDescriptorAssetCreator.Instance, creator.levelDescriptorAssetCreator);
        }
    }
}
