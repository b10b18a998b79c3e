using UnityEngine;

namespace Magic.Helpers
{
    public static class DrawArrow
    {
        /// <summary>
        /// Draws a ray from pos along direction, with a two-line head turned arrowHeadAngle degrees
        /// off the ray in the XY plane.
        /// </summary>
        public static void ForGizmo(Vector3 pos, Vector3 direction, Color color, float arrowHeadLength = 0.25f, float arrowHeadAngle = 20.0f)
        {
            Gizmos.color = color;
            Gizmos.DrawRay(pos, direction);

            Vector3 tip = pos + direction;
            Gizmos.DrawRay(tip, Turned(direction, 180 + arrowHeadAngle) * arrowHeadLength);
            Gizmos.DrawRay(tip, Turned(direction, 180 - arrowHeadAngle) * arrowHeadLength);
        }

        private static Vector3 Turned(Vector3 direction, float degrees)
        {
            float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);
            float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
            return new Vector3(direction.x * cos - direction.y * sin, direction.x * sin + direction.y * cos, direction.z);
        }
    }
}
