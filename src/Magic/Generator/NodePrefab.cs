/*
 * Holds the sprite renderers and text mesh of a node preview object.
 */
using UnityEngine;

namespace Magic.Generator
{
    public class NodePrefab : MonoBehaviour
    {
        public SpriteRenderer iconToChange;
        public SpriteRenderer colorChange;
        public TextMesh text;
    }
}
