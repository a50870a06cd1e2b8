// Stand-in for the Unity engine: EventSystem, the pointer enter and exit handlers, and the Input System UI input module. Written from how the game's scripts call it.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        // Enabled event systems, the most recently enabled first.
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        public static EventSystem current
        {
            get { return enabledSystems.Count > 0 ? enabledSystems[0] : null; }
        }

        private void OnEnable()
        {
            enabledSystems.Remove(this);
            enabledSystems.Insert(0, this);
        }

        private void OnDisable()
        {
            enabledSystems.Remove(this);
        }

        internal static void ResetState()
        {
            enabledSystems.Clear();
        }
    }

    // What the pointer handlers are told; play's hover sends it.
    public class PointerEventData
    {
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.InputSystem.UI
{
    // Routes Input System devices to the UI in Unity; play clicks buttons directly, so it only exists.
    public class InputSystemUIInputModule : MonoBehaviour
    {
    }
}
