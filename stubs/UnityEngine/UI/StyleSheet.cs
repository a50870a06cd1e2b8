// Stand-in for the Unity engine: UIElements.StyleSheet, an asset type the readme refers to. Written from how the game's scripts call it.
namespace UnityEngine.UIElements
{
    public class StyleSheet : ScriptableObject
    {
    }
}
