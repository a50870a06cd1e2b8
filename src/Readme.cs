using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Data asset holding a title, icon, style sheets and text sections, with no logic.
/// </summary>
public class Readme : ScriptableObject
{
    public UnityEngine.UIElements.StyleSheet commonStyle;
    public UnityEngine.UIElements.StyleSheet darkStyle;
    public UnityEngine.UIElements.StyleSheet lightStyle;
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;

    [System.Serializable]
    public class Section
    {
        public string heading, text, linkText, url;
    }
}
