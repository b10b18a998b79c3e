/*
 * Builds the art layer of a generated level from a descriptor: a mesh filling the space around the
 * rooms, a background made of prefab tiles, camera particle settings and lighting.
 * PostprocessLevelArt computes the fill mesh and the level bounds, then hands off to the
 * background code either at once or when an Addressables load completes. That is why the offset,
 * the fill renderer and the level rect are kept in static fields. Every created object is
 * collected in one static list, which DestroyTemporaryVisuals destroys when the load scheduler
 * signals an unload; it also releases the background handle and switches the particles off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using UnityEngine.VFX;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Visual;

namespace Magic.Generator.Art
{
    /// <summary>
    /// Kind of data for art level (tileset setting, decoration, environment, external dimension).
    /// To do this, we use doorZone or doorEntrance (inside of room's) for know position of surface and trigger limit.
    /// </summary>
    public class LevelArtGenerator
    {
        #region Public class

        /// <summary>
        /// Post process using descripor
        /// </summary>
        public static void PostprocessLevelArt (Transform root, List<Rect> allRoomsRect, LevelArtDescriptor levelArtDescriptor, Vector3 offset = default(Vector3))
        {
            // A null descriptor returns before any state is reset, so the previous generation's
            // list and unload subscription stay as they were.
            if (levelArtDescriptor == null)
                return;
            // Each call starts a fresh list, and DestroyTemporaryVisuals destroys only what is
            // recorded in the current one.
            objetsToDestroy = new List<UnityEngine.Object>();
            // Kept for the asynchronous background callback, whose signature carries only the load
            // handle.
            lastOffset = offset;
            #region Unload
            // Removing before adding keeps a single subscription even when generation runs again
            // before an unload.
            LoadSchedulerNotifier.OnUnloadStart -= DestroyTemporaryVisuals;
            LoadSchedulerNotifier.OnUnloadStart += DestroyTemporaryVisuals;
            #endregion

            #region Define an outside
            // Starting from inverted extremes lets the first room set both corners, so the loop
            // yields the bounding box of all rooms.
            Vector2 levelMin = new Vector2 (float.MaxValue, float.MaxValue);
            Vector2 levelMax = new Vector2 (float.MinValue, float.MinValue);

            for (int i = 0; i < allRoomsRect.Count; i++)
            {
                levelMin.x = Mathf.Min(levelMin.x, allRoomsRect[i].xMin);
                levelMin.y = Mathf.Min(levelMin.y, allRoomsRect[i].yMin);
                levelMax.x = Mathf.Max(levelMax.x, allRoomsRect[i].xMax);
                levelMax.y = Mathf.Max(levelMax.y, allRoomsRect[i].yMax);
            }

            // The outer lines sit OUT_MARGIN beyond the bounding box, so the fill reaches 30 units
            // past every side. The sets drop room edges shared by several rooms.
            HashSet<float> xLines = new HashSet<float>() { levelMin.x - OUT_MARGIN, levelMax.x + OUT_MARGIN};
            HashSet<float> yLines = new HashSet<float>() { levelMin.y - OUT_MARGIN, levelMax.y + OUT_MARGIN};
            levelRect = Rect.MinMaxRect(levelMin.x, levelMin.y, levelMax.x, levelMax.y);

            for (int i = 0; i < allRoomsRect.Count; i++)
            {
                xLines.Add(allRoomsRect[i].xMin);
                xLines.Add(allRoomsRect[i].xMax);
                yLines.Add(allRoomsRect[i].yMin);
                yLines.Add(allRoomsRect[i].yMax);
            }

            List<float> xsLines = new List<float>(xLines);
            List<float> ysLines = new List<float>(yLines);
            // Consecutive sorted values bound the cells of a grid. Example: rooms [0,10]x[0,10]
            // and [10,20]x[0,5] give x lines -30,0,10,20,50 and y lines -30,0,5,10,40, hence 16
            // cells.
            xsLines.Sort((x1,x2) => x1.CompareTo(x2));
            ysLines.Sort((y1, y2) => y1.CompareTo(y2));

            // Keeps the squares of the line grid that do not overlap any room
            List<Rect> outsideLevelLines = new List<Rect>();

            for (int i = 1; i < xsLines.Count; i++)
            {
                for (int j = 1; j < ysLines.Count; j++)
                {
                    Rect potentialSquare = new Rect(xsLines[i-1], ysLines[j-1],
                    xsLines[i] - xsLines[i-1], ysLines[j] - ysLines[j-1]);

                    bool isOverlaps = false;
                    for (int roomIndex = 0 ; roomIndex < allRoomsRect.Count; roomIndex++)
                    {
                        // Rect.Overlaps uses strict comparisons, so a cell that only shares an
                        // edge with a room does not count as overlapping. In the example, cell
                        // [10,20]x[5,10] touches both rooms yet becomes fill.
                        if (potentialSquare.Overlaps(allRoomsRect[roomIndex]))
                        {
                            isOverlaps = true;
                            break;
                        }
                    }

                    if (!isOverlaps)
                        outsideLevelLines.Add(potentialSquare);
                }
            }

            List<Vector3> vertices = new List<Vector3>();
            for (int i = 0; i < outsideLevelLines.Count; i++)
            {
                // Corners go counterclockwise in x/y (bottom-left, bottom-right, top-right,
                // top-left), four per cell, so cell i owns vertices 4i to 4i+3.
                vertices.Add(outsideLevelLines[i].position);
                vertices.Add(new Vector3(outsideLevelLines[i].xMax, outsideLevelLines[i].yMin));
                vertices.Add(new Vector3(outsideLevelLines[i].xMax, outsideLevelLines[i].yMax));
                vertices.Add(new Vector3(outsideLevelLines[i].xMin, outsideLevelLines[i].yMax));
            }

            #region  Compute mesh

            var vertexIndex = 0;
            var k = 0;
            var triangles = new int[outsideLevelLines.Count * 6];
            for (int i = 0; i < outsideLevelLines.Count; i++)
            {
                // Indices 2,1,0 and 0,3,2 reverse that order. This gives clockwise triangles seen
                // from negative z, which Unity renders as front faces for a camera looking along
                // +z.
                triangles[k] = vertexIndex + 2;
                triangles[k + 1] = vertexIndex + 1;
                triangles[k + 2] = vertexIndex;

                triangles[k + 3] = vertexIndex;
                triangles[k + 4] = vertexIndex + 3;
                triangles[k + 5] = vertexIndex + 2;

                vertexIndex += 4;
                k += 6;
            }

            var outsideGeneration = new GameObject("Art_OutsideFill");
            outsideGeneration.transform.SetParent(root, true);
            // Vertices are in level coordinates, so placing the object at zPos plus the offset
            // moves the whole fill as one.
            outsideGeneration.transform.position = new Vector3(0,0,levelArtDescriptor.zPos) + offset;
            // Kept statically so the background code can read its world bounds and assign the
            // outside material later, possibly after an asynchronous load.
            outsideRenderer = outsideGeneration.AddComponent<MeshRenderer>();

            // Create gameObject which represent area around
            var outsideFill = outsideGeneration.AddComponent<MeshFilter>();
            var mesh = new Mesh { vertices = vertices.ToArray(), triangles = triangles };
            outsideFill.sharedMesh = mesh;

            // The mesh is not a GameObject, so it is recorded separately to be destroyed alongside
            // its object.
            objetsToDestroy.Add(mesh);
            objetsToDestroy.Add(outsideGeneration);

            #endregion
            #endregion
            #region Background prefab management
            if (levelArtDescriptor.backgroundPrefab != null && levelArtDescriptor.backgroundPrefab.asset != null)
            {
                try
                {
                    // An asset already loaded on the reference is used at once. Otherwise it is
                    // loaded and handled in OnLoadedBackgroundPrefab, and the handle is kept so
                    // DestroyTemporaryVisuals can release it.
                    if (levelArtDescriptor.backgroundPrefab.asset.Asset)
                        EffectiveUseBackgroundPrefab(levelArtDescriptor.backgroundPrefab.asset.Asset as GameObject, offset);
                    else
                    {
                        backgroundPrefab = levelArtDescriptor.backgroundPrefab.asset.LoadAssetAsync<GameObject>();
                        // Removing before adding keeps at most one subscription of the callback on
                        // this handle.
                        backgroundPrefab.Completed -= OnLoadedBackgroundPrefab;
                        backgroundPrefab.Completed += OnLoadedBackgroundPrefab;
                    }
                }
                catch (Exception e)
                {
                    // Failures from the asset reference or the load are logged, and the rest of
                    // the setup continues.
                    Helpers.MagicDebug.DebugLogError("backgroundPrefab of levelArtDescriptor : operation handle not valid" + e.Message);
                }
            }
            #endregion

            #region  Using param for visual effect
            // The camera effect is found once under the main camera and cached. It is enabled and
            // given the descriptor's particle settings by exposed property name only when
            // particles are enabled and a texture is set; otherwise it is turned off.
            if (levelArtDescriptor.particuleCam.enable && levelArtDescriptor.particuleCam.particuleTex != null)
            {
                if (vfxCam == null)
                    vfxCam = Camera.main.GetComponentInChildren<VisualEffect>();

                // With no camera effect there are no particles, but the lighting below is still
                // made.
                if (vfxCam != null)
                {
                    vfxCam.enabled = true;
                    vfxCam.SetTexture("particuleTex" , levelArtDescriptor.particuleCam.particuleTex);
                    vfxCam.SetVector2("minMaxLifetime", levelArtDescriptor.particuleCam.minMaxLifeTime);
                    vfxCam.SetVector2("minMaxSize", levelArtDescriptor.particuleCam.minMaxSize);
                    vfxCam.SetGradient("colorOverLifeTime", levelArtDescriptor.particuleCam.colorOverLifeTime);
                    vfxCam.SetVector2("forceBias", levelArtDescriptor.particuleCam.forceBias);
                    vfxCam.SetFloat("noiseAmplitude", levelArtDescriptor.particuleCam.noiseAmplitude);
                }
            }
            else
            {
                if (vfxCam == null)
                    vfxCam = Camera.main.GetComponentInChildren<VisualEffect>();

                if (vfxCam != null)
                    vfxCam.enabled = false;
            }
            #endregion
            #region  Lighting settings
            // Lighting goes through a created GameObject whose component applies the setting on
            // Start; that object joins the destroy list.
            objetsToDestroy.AddRange(StartLightingSetting.AddComponents(levelArtDescriptor.artLevelSetting, levelRect));
            #endregion
        }

        private static void OnLoadedBackgroundPrefab(AsyncOperationHandle<GameObject> prefab)
        {
            // Ignores a handle that is not done or produced no prefab, and reuses the offset
            // stored by the last PostprocessLevelArt call.
            if (!prefab.IsDone  || prefab.Result == null)
                return;

            EffectiveUseBackgroundPrefab(prefab.Result, lastOffset);
        }

        private static void EffectiveUseBackgroundPrefab(GameObject prefab, Vector3 offset)
        {
            if (prefab == null)
                return;

            // The prefab must carry TileParams. Its isHorizon flag picks one row of tiles or a
            // full grid, and its outsideMaterial then goes on the fill mesh built earlier.
            var tileParams = prefab.GetComponent<TileParams>();

            if (!tileParams)
                return;

            if (tileParams.isHorizon)
                HorizonBackground(tileParams, prefab, offset);
            else
                TileBackground(tileParams, prefab);

            if (outsideRenderer)
                outsideRenderer.material = tileParams.outsideMaterial;
        }

        /// <summary>
        /// Using BGTemplate used as a prefab
        /// </summary>
        /// <param name="tileParams"></param>
        /// <param name="prefab"></param>
        private static void HorizonBackground(TileParams tileParams, GameObject prefab, Vector3 offset)
        {
            if (tileParams == null || prefab == null)
                return;

            try
            {
                // The margin is added to the static level rect, so the rect stays enlarged until
                // the next PostprocessLevelArt recomputes it.
                levelRect.width += tileParams.margin;
                levelRect.height += tileParams.margin;

                // Tiles needed to cover the enlarged level. Example: width 100 plus margin 30 over
                // tile width 40 gives ceil(3.25) = 4.
                Vector2Int howMany = new Vector2Int(Mathf.CeilToInt(levelRect.width / tileParams.bounds.width), Mathf.CeilToInt(levelRect.height / tileParams.bounds.height));
                
                if (tileParams.forceBackgroundAtCenter)
                {
                    // An odd count puts a tile in the middle of the block: 4 becomes 5, while 5
                    // stays 5.
                    howMany.x = howMany.x % 2 == 0 ? howMany.x + 1 : howMany.x; //Even or odd number
                    howMany.y = howMany.y % 2 == 0 ? howMany.y + 1 : howMany.y; //Even or odd number
                }

                var parent = new GameObject("HorizonBackgroundTiles").transform;

                if (!parent)
                    return;

                // Only the parent is recorded, because destroying it also destroys the tiles
                // parented to it.
                objetsToDestroy.Add(parent.gameObject);

                Vector2 origin = new Vector2 (tileParams.bounds.min.x, tileParams.bounds.min.y);

                // Only one row is made; howMany.y only affects the computed centre. Each tile is
                // shifted by one tile width and by the negated bounds minimum, so width 40 and
                // xMin -20 place tiles at 20, 60, 100 and so on before the parent moves.
                for (int i = 0; i < howMany.x; i++)
                {
                    var currentBGTile = GameObject.Instantiate(prefab, new Vector3(tileParams.bounds.width * i - origin.x, 0, 0), Quaternion.identity);

                    if (currentBGTile != null && parent != null)
                    {
                        currentBGTile.transform.SetParent(parent, false);
                        parent.tag = "BackgroundArt";
                    }
                }

                // Half the size of the whole tile block. Subtracting it from the fill centre's x
                // centres the row over the fill, while the row stays at y 0 and z 0.
                var center = new Vector3((tileParams.bounds.width * howMany.x) * 0.5f, (tileParams.bounds.height * howMany.y) * 0.5f, 0);
                parent.position = new Vector3((outsideRenderer.bounds.center - center).x, 0, 0);
                // The level rect is recentred on the block's half size and keeps its enlarged
                // size.
                levelRect.center = center;
            }
            catch(Exception ex)
            {
                Helpers.MagicDebug.DebugLogException(ex);
            }
        }

        /// <summary>
        /// Using BGTemplate used as a prefab
        /// </summary>
        /// <param name="tileParams"></param>
        /// <param name="prefab"></param>
        private static void TileBackground(TileParams tileParams, GameObject prefab)
        {
            if (tileParams == null || prefab == null)
                return;

            try
            {
                levelRect.width += tileParams.margin;
                levelRect.height += tileParams.margin;

                // Same coverage count as in HorizonBackground, but here it is used in both
                // directions.
                Vector2Int howMany = new Vector2Int(Mathf.CeilToInt(levelRect.width / tileParams.bounds.width), Mathf.CeilToInt(levelRect.height / tileParams.bounds.height));
                
                if (tileParams.forceBackgroundAtCenter)
                {
                    howMany.x = howMany.x % 2 == 0 ? howMany.x + 1 : howMany.x; //Even or odd number
                    howMany.y = howMany.y % 2 == 0 ? howMany.y + 1 : howMany.y; //Even or odd number
                }

                var parent = new GameObject("CenterBackgroundTiles").transform;

                if (!parent)
                    return;

                if (objetsToDestroy != null)
                    objetsToDestroy.Add(parent.gameObject);

                Vector2 origin = new Vector2 (tileParams.bounds.min.x, tileParams.bounds.min.y);

                // Builds a grid of howMany.x by howMany.y tiles, each offset by the tile size and
                // by the negated bounds minimum in x and y.
                for (int i = 0; i < howMany.x; i++)
                {
                    for (int j = 0; j < howMany.y; j++)
                    {
                        var currentBGTile = GameObject.Instantiate(prefab, new Vector3(tileParams.bounds.width * i - origin.x, tileParams.bounds.height * j - origin.y, 0), Quaternion.identity);

                        if (currentBGTile && parent)
                        {
                            currentBGTile.transform.SetParent(parent, false);
                        }
                    }
                }

                var center = new Vector3((tileParams.bounds.width * howMany.x) * 0.5f, (tileParams.bounds.height * howMany.y) * 0.5f, 0);
                if (parent)
                    parent.position = outsideRenderer.bounds.center - center;

                levelRect.center = center;
            }
            catch(Exception ex)
            {
                Helpers.MagicDebug.DebugLogException(ex);
            }
        }
        #endregion

        #region Private class

        /// <summary>
        /// Holds all objects made by the current generation until the unload hook destroys them.
        /// </summary>
        private static List<UnityEngine.Object> objetsToDestroy;
        private const float OUT_MARGIN = 30f;
        /// <summary>
        /// Handle of the asynchronous background load. It is released on unload only when valid, so
        /// a default handle from a run that used an already loaded asset is skipped.
        /// </summary>
        private static AsyncOperationHandle<GameObject> backgroundPrefab;
        private static MeshRenderer outsideRenderer;
        
        /// <summary>
        /// Bounding box of all rooms, later grown by the tile margin and recentred by the
        /// background code.
        /// </summary>
        private static Rect levelRect;
        private static Vector3 lastOffset;
        /// <summary>
        /// Particle effect found under the main camera and cached across generations.
        /// </summary>
        private static VisualEffect vfxCam;

        /// <summary>
        /// Destroy temporary visual created by the generation.
        /// </summary>
        private static void DestroyTemporaryVisuals()
        {
            for (int i = 0 ; i < objetsToDestroy.Count ; i++)
            {
                // DestroyImmediate removes the objects before the unload continues, rather than at
                // the end of the frame.
                GameObject.DestroyImmediate(objetsToDestroy[i]);
            }

            if (backgroundPrefab.IsValid())
                Addressables.Release(backgroundPrefab);

            if (vfxCam != null)
                vfxCam.enabled = false;

            // Unsubscribing here makes the cleanup run once per generation; the next
            // PostprocessLevelArt subscribes again.
            LoadSchedulerNotifier.OnUnloadStart -= DestroyTemporaryVisuals;
        }
        #endregion
    }
}
