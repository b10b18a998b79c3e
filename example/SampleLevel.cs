/*
 * Builds the sample LevelGenerationDescriptor through AssetBuilder. It makes node descriptors,
 * room types whose rooms are registered in the level database as they are made, a graph of plain,
 * condition, random-select and grid nodes, spawn amounts per category, and default art. NewGuid
 * and the spawner counter are static in AssetBuilder, so guids and spawner IDs follow the order of
 * calls here and keep growing across repeated builds. BuildArt also writes to project-wide
 * singletons and the addressable catalog.
 */
using System.Collections.Generic;
using Magic.Generator;
using Magic.Generator.Art;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Visual;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using static Example.AssetBuilder;
using Orientation = Magic.Generator.Door.Orientation;

namespace Example
{
    /// <summary>
    /// The sample level: a start, a fight with a chance of treasure or else a secret, a fight or an
    /// elite fight picked at random, a two by two arena grid, the finish, and a corridor fix.
    /// </summary>
    public static class SampleLevel
    {
        public static LevelGenerationDescriptor Build()
        {
            // The category colour list is replaced outright by this one entry, dropping any list
            // left from an earlier build.
            RoomCategories.Instance.categoryColors = new List<RoomCategories.RoomCategoryColor>
            {
                new RoomCategories.RoomCategoryColor { name = "Ambush", mapColor = Color.red },
            };

            NodeDescriptor start = Node("Start");
            start.isStart = true;
            NodeDescriptor combat = Node("Combat");
            NodeDescriptor elite = Node("Elite");
            NodeDescriptor treasure = Node("Treasure");
            NodeDescriptor secret = Node("Secret");
            secret.isSecret = true;
            NodeDescriptor arena = Node("Arena");
            NodeDescriptor finish = Node("Finish");
            finish.isFinish = true;
            NodeDescriptor corridor = Node("Corridor", 2);

            // FourDoorRoom places doors mid-side using integer halves. Combat_A at 20 by 12 gets
            // left (0,6), right (19,6), down (10,0) and up (10,11), while Combat_C has no down
            // door. Each Room call adds three spawners plus one per door, so a four-door room
            // takes seven consecutive spawner IDs.
            RoomTypeDescriptor combatType = RoomType(combat, FourDoorRoom("Combat_A", 20, 12), FourDoorRoom("Combat_B", 16, 16),
                Room("Combat_C", 24, 12, Door(Orientation.left, 0, 6), Door(Orientation.right, 23, 6), Door(Orientation.up, 12, 11)),
                FourDoorRoom("Combat_Ambush", 20, 12));
            // Index 3 is Combat_Ambush, fourth in the list above, so reordering the rooms moves
            // category 0 onto another room. Category 0 is then weighted 1 with onlyOnce set, over
            // one iteration.
            combatType.allRooms[3].category = 0;
            combatType.weightedCategories.Add(new RoomTypeDescriptor.CategoryAndWeight { category = 0, weight = 1, onlyOnce = true });
            combatType.weightedRoomCategoriesIterations = 1;

            RoomTypeDescriptor treasureType = RoomType(treasure,
                Room("Treasure_A", 12, 12, Door(Orientation.left, 0, 6), Door(Orientation.right, 11, 6), Door(Orientation.down, 6, 0)));
            treasureType.once = true;
            RoomTypeDescriptor corridorType = RoomType(corridor,
                Room("Corridor_H", 12, 4, Door(Orientation.left, 0, 1), Door(Orientation.right, 11, 1), Door(Orientation.down, 5, 0), Door(Orientation.up, 5, 3)),
                Room("Corridor_V", 4, 12, Door(Orientation.left, 0, 5), Door(Orientation.right, 3, 5), Door(Orientation.down, 1, 0), Door(Orientation.up, 1, 11)));

            LevelGraph.LevelNodeData startNode = LevelNode(start);
            LevelGraph.LevelNodeData fightNode = LevelNode(combat);
            LevelGraph.LevelNodeData treasureNode = LevelNode(treasure);
            LevelGraph.LevelNodeData secretNode = LevelNode(secret);
            LevelGraph.LevelNodeData finishNode = LevelNode(finish);
            // The outputs name treasure for true and secret for false. successRate 50 is set after
            // construction, through a cast to the concrete condition.
            LevelGraph.ConditionNodeData chance = new LevelGraph.ConditionNodeData
            {
                guid = NewGuid(),
                condition = ScriptableObject.CreateInstance<RandomChanceGraphCondition>(),
                trueOutputGuid = treasureNode.guid,
                falseOutputGuid = secretNode.guid,
            };
            ((RandomChanceGraphCondition)chance.condition).successRate = 50;
            // Combat is weighted 2 and elite 1 in this pick.
            LevelGraph.RandomSelectNodeData pick = new LevelGraph.RandomSelectNodeData
            {
                guid = NewGuid(),
                nodesToChoose = new List<(NodeDescriptor, float)> { (combat, 2), (elite, 1) },
            };
            // The grid holds four separate arena nodes in a two by two array, each with its own
            // guid.
            LevelGraph.GridNodeData arenaGrid = new LevelGraph.GridNodeData
            {
                guid = NewGuid(),
                levelNodeGrid = new[,] { { LevelNode(arena), LevelNode(arena) }, { LevelNode(arena), LevelNode(arena) } },
            };
            // Link numbers ports by the count already there. This order gives fightNode next port
            // 0 to the condition and 1 to the pick, and gives the condition next port 0 to
            // treasure and 1 to secret.
            Link(startNode, fightNode);
            Link(fightNode, chance);
            Link(chance, treasureNode);
            Link(chance, secretNode);
            Link(fightNode, pick);
            Link(pick, arenaGrid);
            Link(arenaGrid, finishNode);

            // Graph marks its first node as the start, so startNode must stay first. The corridor
            // type is listed among the room types and is also set as corridorFix below.
            LevelGenerationDescriptor level = Level("SampleLevel",
                Graph("SampleGraph", startNode, fightNode, chance, treasureNode, secretNode, pick, arenaGrid, finishNode),
                RoomType(start, FourDoorRoom("Start_A", 20, 12)), combatType, RoomType(elite, FourDoorRoom("Elite_A", 20, 20)), treasureType,
                RoomType(secret, FourDoorRoom("Secret_A", 10, 10)),
                RoomType(arena, FourDoorRoom("A_Arena_1", 20, 12), FourDoorRoom("A_Arena_2", 20, 12)),
                RoomType(finish, FourDoorRoom("Finish_A", 20, 12)), corridorType);
            level.corridorFix = corridorType;
            // Category 0 is held between 6 and 10, at most one per room, though each room's level
            // descriptor lists two category-0 spawners. Category 1, which every door spawner uses,
            // has no limit.
            level.spawnCategoryAmounts = new List<LevelGenerationDescriptor.SpawnCategoryAmount>
            {
                new LevelGenerationDescriptor.SpawnCategoryAmount { category = 0, minAmount = 6, maxAmount = 10, maxAmountPerRoom = 1, noLimit = false },
                new LevelGenerationDescriptor.SpawnCategoryAmount { category = 1, noLimit = true },
            };
            level.levelArtDescriptors.DefaultData = BuildArt();
            return level;
        }

        /// <summary>
        /// Art for the level: a horizon background in the asset catalog, camera particles from the
        /// project's defaults, and a lighting setting with fog, shadow and a post-process profile.
        /// </summary>
        public static LevelArtDescriptor BuildArt()
        {
            BaseArtLevelSetting.Instance.particuleCamDefault = new LevelArtDescriptor.ParticuleCam
            {
                particuleTex = new Texture2D(),
                minMaxLifeTime = new Vector2(2, 5),
                minMaxSize = new Vector2(0.1f, 0.4f),
                colorOverLifeTime = new Gradient(),
                noiseAmplitude = 0.5f,
            };

            GameObject background = new GameObject("HorizonBackground");
            TileParams tileParams = background.AddComponent<TileParams>();
            tileParams.isHorizon = true;
            // The bounds span x from -20 to 20 and y from -10 to 20.
            tileParams.bounds = new Rect(-20, -10, 40, 30);
            tileParams.outsideMaterial = new Material();
            string backgroundGuid = NewGuid();
            // The prefab goes into the catalog under the same guid the AssetReference below uses,
            // and that shared guid is what ties the descriptor to this object.
            Addressables.Catalog[backgroundGuid] = background;

            LevelArtDescriptor art = ScriptableObject.CreateInstance<LevelArtDescriptor>();
            art.backgroundPrefab = new MagicAsset { asset = new AssetReference(backgroundGuid) };
            art.SetDefaultParticuleCam();
            art.particuleCam.enable = true;
            art.artLevelSetting = ScriptableObject.CreateInstance<ArtLevelSetting>();
            art.artLevelSetting.globalFogData = ScriptableObject.CreateInstance<GlobalFogData>();
            // The fog gradient gets one colour key and one alpha key, both at time 0. The shadow
            // data and the post-process profile are left as created.
            art.artLevelSetting.globalFogData.fogZ.SetKeys(new[] { new GradientColorKey(new Color(0.2f, 0.3f, 0.5f), 0) }, new[] { new GradientAlphaKey(0.5f, 0) });
            art.artLevelSetting.animateShadowData = ScriptableObject.CreateInstance<AnimateShadowData>();
            art.artLevelSetting.postprocessProfil = ScriptableObject.CreateInstance<VolumeProfile>();
            return art;
        }
    }
}
