// Stand-in for the studio renderer's blur pass: keeps the settings it would draw the background with.
using System;
using UnityEngine;

public class BlurRenderer : ScriptableObject
{
    public Settings settings = new Settings();

    [Serializable]
    public class Settings
    {
        public Color backgroundColor;
    }
}
