// Stand-in for Unity's VisualEffect: a particle effect that renders nothing and keeps the values it is given.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetTexture(string name, Texture2D texture) => values[name] = texture;

        public void SetVector2(string name, Vector2 value) => values[name] = value;

        public void SetGradient(string name, Gradient gradient) => values[name] = gradient;

        public void SetFloat(string name, float value) => values[name] = value;

        public float GetFloat(string name) => values.TryGetValue(name, out object value) ? (float)value : 0f;
    }
}
