using UnityEngine;

namespace Magic.Generator.Art
{
    /// <summary>
    /// Use tileParams for tileable background management
    /// </summary>
    public class TileParams : MonoBehaviour
    {
        #region Public methods

        /// <summary>
        /// Margin updated using line material shader.
        /// </summary>
        public float margin = 30;

        /// <summary>
        /// Bounds defined for each tile in background template.
        /// </summary>
        public Rect bounds;

        /// <summary>
        /// In some case, the center of tiles generation is important (center like use for loop, horizon, ...) 
        /// </summary>
        public bool forceBackgroundAtCenter;

        /// <summary>
        /// Material using for around walls.
        /// </summary>
        public Material outsideMaterial;

        /// <summary>
        /// X line to indicate where is the horizon (for filing all directional level).
        /// </summary>
        public float horizon;

        /// <summary>
        /// if the background is an horizon or tiled
        /// </summary>
        public bool isHorizon;

        /// <summary>
        /// Geometry size represented by levelsize.
        /// </summary>
        public Vector2 levelSize;

        /// <summary>
        /// Draw debug bounds using gizmos
        /// </summary>
        public void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(bounds.center, bounds.size);
            
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(new Vector3(bounds.xMin, horizon), new Vector3(bounds.xMax, horizon));
        }
        #endregion

        #region Private methods

        /// <summary>
        /// For tileable background, we want to get a matrice of GameObject using only bounds, horizon
        /// </summary>
        private void BuildTileMatrice()
        {
            // The level area starts at the origin with size levelSize and grows by the margin on
            // its max side.
            Rect rect = new Rect(Vector2.zero, levelSize);
            rect.width += margin;
            rect.height += margin;

            // We want to know how many tilemap we need to draw the level to cover all geometric shape and margin.
            Vector2Int howMany = new Vector2Int(Mathf.CeilToInt(rect.width / bounds.width), Mathf.CeilToInt(rect.height / bounds.height));
            
            if (forceBackgroundAtCenter)
            {
                // With an odd tile count one tile sits exactly at the middle of the row.
                howMany.x = howMany.x % 2 == 0 ? howMany.x + 1 : howMany.x; //Even or odd number
                howMany.y = howMany.y % 2 == 0 ? howMany.y + 1 : howMany.y; //Even or odd number
            }

            // Parent is created to contains childs
            var parent = new GameObject("HorizonBackgroundTiles").transform;

            Vector2 origin = new Vector2 (bounds.min.x, bounds.min.y);

            // Iteration for instanciate prefab using x
            for (int i = 0; i < howMany.x; i++)
                Object.Instantiate(gameObject, new Vector3(bounds.width * i - origin.x, -origin.y, 0), Quaternion.identity).transform.SetParent(parent, false);

            // Set Rect regares the background overhang
            var center = new Vector3((bounds.width * howMany.x) * 0.5f, (bounds.height * howMany.y) * 0.5f, 0);
            rect.center = center;
        }
        #endregion
    }
}
