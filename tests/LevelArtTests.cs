/*
 * Tests the level art step. LevelArtGenerator.PostprocessLevelArt builds an outside fill mesh,
 * background tiles and a lighting object around the room rectangles it is given.
 * MonoBehaviour.PlayFrameStart then pushes the art's lighting into scene singletons.
 * LoadSchedulerNotifier.NotifyUnloadStart destroys what was made and releases the background
 * asset. Several tests pass two 10 by 10 rooms side by side and take their art from the Art
 * helper, whose background prefab sits only in the addressable catalog until the art step loads
 * it. The last tests check small components on their own: horizon snapping, shared mesh cleanup
 * and door data.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Magic.Generator;
using Magic.Generator.Art;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Visual;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.VFX;
using Xunit;

namespace Generator.Tests
{
    public class LevelArtTests
    {
        /// <summary>
        /// Both rooms span y 0 to 10, one at x 0 to 10 and the other at x 10 to 20. Together they
        /// cover 20 by 10, or 200 square units, which is the figure the fill area check subtracts.
        /// </summary>
        private static readonly List<Rect> TwoRoomsSideBySide = new List<Rect> { new Rect(0, 0, 10, 10), new Rect(10, 0, 10, 10) };

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test. The unload
        /// notice first destroys art left by an earlier test, as UnloadDestroysWhatTheArtMade shows
        /// it does. Then the sample scene is built for the test to use.
        /// </summary>
        public LevelArtTests()
        {
            Application.isPlaying = true;
            LoadSchedulerNotifier.NotifyUnloadStart();
            SampleScene.Build();
        }

        /// <summary>
        /// Art with a background of 40 by 30 tiles in the asset catalog, not loaded yet, and a
        /// lighting setting without data.
        /// </summary>
        private static LevelArtDescriptor Art(bool isHorizon)
        {
            GameObject background = new GameObject("Background");
            TileParams tileParams = background.AddComponent<TileParams>();
            // The bounds give a 40 by 30 tile. The background layout tests expect tiles spaced by
            // exactly these sizes.
            tileParams.isHorizon = isHorizon;
            tileParams.bounds = new Rect(-20, -10, 40, 30);
            tileParams.outsideMaterial = new Material();
            // A new GUID keys the prefab in the catalog, so each descriptor points at its own
            // background, and the reference starts with no asset loaded.
            string guid = AssetBuilder.NewGuid();
            Addressables.Catalog[guid] = background;

            LevelArtDescriptor art = ScriptableObject.CreateInstance<LevelArtDescriptor>();
            art.backgroundPrefab = new MagicAsset { asset = new AssetReference(guid) };
            art.artLevelSetting = ScriptableObject.CreateInstance<ArtLevelSetting>();
            return art;
        }

        /// <summary>
        /// Reads the world positions of the direct children in child order, so a placement can be
        /// compared as an ordered array.
        /// </summary>
        private static Vector3[] ChildPositions(GameObject parent)
        {
            return Enumerable.Range(0, parent.transform.childCount).Select(i => parent.transform.GetChild(i).position).ToArray();
        }

        /// <summary>
        /// Runs a full generation of the sample level and then one frame start, and checks the
        /// result of both. Generation must leave a fill mesh and background tiles. Frame start must
        /// enable the camera particles and copy the fog and light size from the level's default
        /// art.
        /// </summary>
        [Fact]
        public void LevelGenerationMakesTheArtAndTheFrameStartLightsIt()
        {
            LevelGenerationDescriptor level = SampleLevel.Build();
            LevelArtDescriptor art = level.levelArtDescriptors.DefaultData;

            Assert.True(TestHost.Generate(level).success);
            MonoBehaviour.PlayFrameStart();

            Assert.NotNull(GameObject.Find("Art_OutsideFill").GetComponent<MeshFilter>().sharedMesh);
            Assert.True(GameObject.FindGameObjectWithTag("BackgroundArt").transform.childCount > 0);
            VisualEffect particles = Camera.main.GetComponentInChildren<VisualEffect>();
            Assert.True(particles.enabled);
            Assert.Equal(0.5f, particles.GetFloat("noiseAmplitude"));
            Assert.Same(art.artLevelSetting.globalFogData, GlobalFogSetting.singleton.fogData);
            Assert.Equal(art.artLevelSetting.lightSize, RenderTargetManager.singleton.mul);
        }

        [Fact]
        public void OutsideFillCoversTheCellsAroundTwoRoomsSideBySide()
        {
            // An empty descriptor is enough here: only the fill is checked, plus that the camera
            // particles stay disabled.
            LevelArtGenerator.PostprocessLevelArt(null, TwoRoomsSideBySide, ScriptableObject.CreateInstance<LevelArtDescriptor>());

            Mesh mesh = GameObject.Find("Art_OutsideFill").GetComponent<MeshFilter>().sharedMesh;
            // Each cell is a quad of four vertices drawn as two triangles, which takes six
            // indices. So 60 indices means exactly ten cells.
            Assert.Equal(10 * 6, mesh.triangles.Length);
            float area = 0;
            for (int cell = 0; cell < 10; cell++)
            {
                // Vertices 0 and 2 of each quad are read as opposite corners, giving the cell's
                // min and max. Each cell must stay clear of both rooms.
                Rect rect = Rect.MinMaxRect(mesh.vertices[cell * 4].x, mesh.vertices[cell * 4].y, mesh.vertices[cell * 4 + 2].x, mesh.vertices[cell * 4 + 2].y);
                Assert.DoesNotContain(TwoRoomsSideBySide, room => room.Overlaps(rect));
                area += rect.width * rect.height;
            }

            // The ten cell areas must add up to 80 × 70 = 5600 minus the rooms' 200, which is
            // 5400.
            Assert.Equal(80 * 70 - 200, area);
            Assert.False(Camera.main.GetComponentInChildren<VisualEffect>().enabled);
        }

        [Fact]
        public void HorizonTilesMakeARowAndTiledOnesAGridCentredOnTheFill()
        {
            LevelArtDescriptor horizon = Art(true);
            LevelArtGenerator.PostprocessLevelArt(null, TwoRoomsSideBySide, horizon);

            GameObject row = GameObject.FindGameObjectWithTag("BackgroundArt");
            // Horizon tiles form one row at y 0. The x values −10 and 30 are 40 apart, the tile
            // width, and sit on either side of x 10, the middle of the two rooms.
            Assert.Equal(new[] { new Vector3(-10, 0), new Vector3(30, 0) }, ChildPositions(row));
            MeshRenderer fill = GameObject.Find("Art_OutsideFill").GetComponent<MeshRenderer>();
            // The fill uses the background prefab's outside material. Same shows that the very
            // same object is assigned.
            Assert.Same(((GameObject)horizon.backgroundPrefab.asset.Asset).GetComponent<TileParams>().outsideMaterial, fill.material);

            // Unloading between the two runs removes the first fill and row, so the Find below
            // sees only the tiled run's objects.
            LoadSchedulerNotifier.NotifyUnloadStart();
            LevelArtGenerator.PostprocessLevelArt(null, TwoRoomsSideBySide, Art(false));

            // The tiled background is a 2 by 2 grid: x −10 and 30 (40 apart) by y −15 and 15 (30
            // apart, the tile height), centred on (10, 0).
            Assert.Equal(new[] { new Vector3(-10, -15), new Vector3(-10, 15), new Vector3(30, -15), new Vector3(30, 15) },
                ChildPositions(GameObject.Find("CenterBackgroundTiles")));
        }

        [Fact]
        public void BackgroundLoadsAsynchronouslyThenFromTheLoadedReference()
        {
            LevelArtDescriptor art = Art(false);
            AssetReference reference = art.backgroundPrefab.asset;
            Assert.Null(reference.Asset);

            LevelArtGenerator.PostprocessLevelArt(null, TwoRoomsSideBySide, art);

            GameObject tiles = GameObject.Find("CenterBackgroundTiles");
            Assert.Equal(4, tiles.transform.childCount);
            // The art step loaded the reference itself, so its Asset is now the catalog entry.
            Assert.Same(Addressables.Catalog[reference.AssetGUID], reference.Asset);

            // Removing the first run's tiles and fill leaves only the second run's objects for
            // Find. The reference stays loaded, so the second run takes the prefab straight from
            // it and still makes four tiles.
            Object.DestroyImmediate(tiles);
            Object.DestroyImmediate(GameObject.Find("Art_OutsideFill"));
            LevelArtGenerator.PostprocessLevelArt(null, TwoRoomsSideBySide, art);

            Assert.Equal(4, GameObject.Find("CenterBackgroundTiles").transform.childCount);
        }

        [Fact]
        public void UnloadDestroysWhatTheArtMade()
        {
            LevelArtDescriptor art = Art(true);
            // Enabling particles with a texture makes the art step turn on the camera's
            // VisualEffect, so the test can check that unload switches it off.
            art.particuleCam.enable = true;
            art.particuleCam.particuleTex = new Texture2D();
            LevelArtGenerator.PostprocessLevelArt(null, TwoRoomsSideBySide, art);
            GameObject fill = GameObject.Find("Art_OutsideFill");
            Mesh mesh = fill.GetComponent<MeshFilter>().sharedMesh;
            GameObject row = GameObject.FindGameObjectWithTag("BackgroundArt");
            Transform tile = row.transform.GetChild(0);
            GameObject lighting = GameObject.Find("ArtLevelSetting");
            VisualEffect particles = Camera.main.GetComponentInChildren<VisualEffect>();
            Assert.True(particles.enabled);

            LoadSchedulerNotifier.NotifyUnloadStart();

            // A Unity object converts to false once it is destroyed. So each made object, the
            // fill's mesh included, must be gone after the unload notice.
            Assert.All(new Object[] { fill, mesh, row, tile, lighting }, made => Assert.False(made));
            Assert.False(particles.enabled);
            // Unload also releases the background, leaving the reference without an asset.
            Assert.Null(art.backgroundPrefab.asset.Asset);
        }

        [Fact]
        public void LightingIsMadeWhenTheCameraHasNoParticleEffect()
        {
            // Camera.main returns one tagged camera at a time, so the loop removes every main
            // camera in the scene.
            while (Camera.main != null)
            {
                Object.DestroyImmediate(Camera.main.gameObject);
            }

            // The new main camera has no VisualEffect child, while the art still asks for
            // particles. The lighting object must be made anyway.
            GameObject bareCamera = new GameObject("Bare Camera") { tag = "MainCamera" };
            bareCamera.AddComponent<Camera>();
            LevelArtDescriptor art = Art(true);
            art.particuleCam.enable = true;
            art.particuleCam.particuleTex = new Texture2D();

            LevelArtGenerator.PostprocessLevelArt(null, TwoRoomsSideBySide, art);

            Assert.True(GameObject.Find("ArtLevelSetting"));
            // Removed here so that later Camera.main lookups don't find it.
            Object.DestroyImmediate(bareCamera);
        }

        [Fact]
        public void FrameStartAppliesTheLightingAndSkipsFogWhenThereIsNone()
        {
            // The sample art supplies fog, shadow, post-process and light data. The (1.6, −0.1)
            // pair below is the mul and bias that frame start is expected to write from this art.
            LevelArtDescriptor art = SampleLevel.BuildArt();
            ArtLevelSetting setting = art.artLevelSetting;
            LevelArtGenerator.PostprocessLevelArt(null, TwoRoomsSideBySide, art);
            MonoBehaviour.PlayFrameStart();

            Assert.Same(setting.globalFogData, GlobalFogSetting.singleton.fogData);
            Assert.Same(setting.animateShadowData, AnimateShadowBasic.singleton.shadowData);
            Assert.Same(setting.postprocessProfil, GlobalPostprocess.singleton.globalVolume.profile);
            Assert.True(GlobalPostprocess.singleton.globalVolume.isGlobal);
            Assert.Equal((1.6f, -0.1f), (RenderTargetManager.singleton.mul, RenderTargetManager.singleton.bias));
            // The background colour is the lighting gradient at 1 blended toward the fog gradient
            // at 1 by the fog colour's alpha. An alpha of 0 keeps the lighting colour, and an
            // alpha of 1 gives the fog colour.
            Color fog = setting.globalFogData.fogZ.Evaluate(1);
            Assert.Equal(Color.Lerp(setting.globalFogData.lightingZ.Evaluate(1), fog, fog.a), BaseArtLevelSetting.Instance.backgroundRendererData.settings.backgroundColor);

            // For the second half the scene is rebuilt and AddComponents is called directly with
            // no fog data. Frame start must then leave the fog singleton empty but still apply the
            // shadow data.
            SampleScene.Build();
            setting.globalFogData = null;
            List<Object> made = StartLightingSetting.AddComponents(setting, new Rect());
            MonoBehaviour.PlayFrameStart();

            Assert.Null(GlobalFogSetting.singleton.fogData);
            Assert.Same(setting.animateShadowData, AnimateShadowBasic.singleton.shadowData);
            // AddComponents returns the objects it made, and the caller destroys them.
            made.ForEach(Object.DestroyImmediate);
        }

        [Fact]
        public void SetDefaultParticuleCamCopiesTheDefaultsWithItsOwnGradient()
        {
            SampleLevel.BuildArt();
            LevelArtDescriptor.ParticuleCam defaults = BaseArtLevelSetting.Instance.particuleCamDefault;
            // Enabling the defaults shows that the copy does not carry enable over, because the
            // art's particles stay off.
            defaults.enable = true;
            LevelArtDescriptor art = ScriptableObject.CreateInstance<LevelArtDescriptor>();

            art.SetDefaultParticuleCam();

            Assert.False(art.particuleCam.enable);
            Assert.Same(defaults.particuleTex, art.particuleCam.particuleTex);
            Assert.Equal((defaults.minMaxLifeTime, defaults.minMaxSize, defaults.noiseAmplitude),
                (art.particuleCam.minMaxLifeTime, art.particuleCam.minMaxSize, art.particuleCam.noiseAmplitude));
            // The gradient is a separate instance with equal keys, so editing one art's colours
            // can't change the shared defaults.
            Assert.NotSame(defaults.colorOverLifeTime, art.particuleCam.colorOverLifeTime);
            Assert.Equal(defaults.colorOverLifeTime.colorKeys, art.particuleCam.colorOverLifeTime.colorKeys);
        }

        [Fact]
        public void SnapBackgroundHorizonGivesTheBackgroundItsHeight()
        {
            GameObject background = new GameObject("Horizon") { tag = "BackgroundArt" };
            background.transform.position = new Vector3(5, 1, 2);
            GameObject snap = new GameObject("Snap");
            snap.transform.position = new Vector3(0, 7, 0);

            // Adding the component is enough. The object tagged BackgroundArt takes the snap's y
            // of 7 and keeps its own x and z, so (5, 1, 2) becomes (5, 7, 2).
            snap.AddComponent<SnapBackgroundHorizon>();

            Assert.Equal(new Vector3(5, 7, 2), background.transform.position);
            Object.DestroyImmediate(background);
        }

        [Fact]
        public void AutoDestroySharedMeshFreesTheMeshWithItsObject()
        {
            GameObject owner = new GameObject("Owner");
            Mesh mesh = new Mesh();
            owner.AddComponent<MeshFilter>().sharedMesh = mesh;
            owner.AddComponent<AutoDestroySharedMesh>();

            Object.DestroyImmediate(owner);

            // A destroyed Unity object converts to false, so this checks that the mesh went with
            // its owner.
            Assert.False(mesh);
        }

        [Fact]
        public void DoorGivesItsDataAndDisableRoomMarksIt()
        {
            GameObject room = new GameObject("Room");
            // The room is placed far from the origin so the test can show that the door data stays
            // in local space.
            room.transform.position = new Vector3(100, 100);
            GameObject doorObject = new GameObject("Door");
            doorObject.transform.SetParent(room.transform, false);
            doorObject.transform.localPosition = new Vector3(3, 4);
            Door door = doorObject.AddComponent<Door>();
            door.orientation = Door.Orientation.up;
            door.offsetLinkOtherDoors = new Vector2(0.5f, 0);
            door.myRend = doorObject.AddComponent<SpriteRenderer>();
            door.toEnableOnDisableDoor = new GameObject("Blocker");
            door.toEnableOnDisableDoor.SetActive(false);

            DoorData data = door.GetData();
            door.DisableRoom();

            // The local position (3, 4) plus offsetLinkOtherDoors (0.5, 0) gives (3.5, 4), and the
            // room's (100, 100) is not added. Vector2 == compares approximately, so small float
            // error does not fail the check.
            Assert.True(data.localPosition == new Vector2(3.5f, 4));
            Assert.Equal(Door.Orientation.up, data.orientation);
            // DisableRoom tints the door red and activates the blocker, which started inactive.
            Assert.Equal(Color.red, door.myRend.color);
            Assert.True(door.toEnableOnDisableDoor.activeSelf);
        }
    }
}
