// Stand-in for Unity's Gradient: colour and alpha keys blended linearly over time 0..1.
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// A new gradient is opaque white, as in Unity.
        /// </summary>
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };

        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = (GradientColorKey[])colorKeys.Clone();
            this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
        }

        /// <summary>
        /// Blends the keys on either side of time; before the first key or after the last, that key holds.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color color = Blend(colorKeys, k => k.time, k => k.color, time);
            color.a = Blend(alphaKeys, k => k.time, k => new Color(0, 0, 0, k.alpha), time).a;
            return color;
        }

        private static Color Blend<TKey>(TKey[] keys, Func<TKey, float> timeOf, Func<TKey, Color> colorOf, float time)
        {
            int next = Array.FindIndex(keys, k => timeOf(k) >= time);
            if (next <= 0)
            {
                return colorOf(keys[next < 0 ? keys.Length - 1 : 0]);
            }

            TKey before = keys[next - 1];
            float span = timeOf(keys[next]) - timeOf(before);
            return Color.Lerp(colorOf(before), colorOf(keys[next]), span > 0 ? (time - timeOf(before)) / span : 1);
        }
    }
}
