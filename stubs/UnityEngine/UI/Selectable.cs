// Stand-in for the Unity engine: Selectable, ColorBlock, Button and Slider. Written from how the game's scripts call it.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color(1f, 1f, 1f, 1f),
                    highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
                    pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f)
                };
            }
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float minimum;
        private float maximum = 1f;
        private bool whole;
        private float current;

        public RectTransform fillRect;
        public RectTransform handleRect;
        public SliderEvent onValueChanged = new SliderEvent();

        // Changing the range or wholeNumbers re-clamps the value, which may fire onValueChanged.
        public float minValue
        {
            get { return minimum; }
            set
            {
                minimum = value;
                Set(current, true);
            }
        }

        public float maxValue
        {
            get { return maximum; }
            set
            {
                maximum = value;
                Set(current, true);
            }
        }

        public bool wholeNumbers
        {
            get { return whole; }
            set
            {
                whole = value;
                Set(current, true);
            }
        }

        public float value
        {
            get { return whole ? Mathf.Round(current) : current; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp(input, minimum, maximum);
            if (whole)
            {
                clamped = Mathf.Round(clamped);
            }
            if (current == clamped)
            {
                return;
            }
            current = clamped;
            // Unity's Slider also moves fillRect and handleRect to the new value at this point;
            // this stub never touches them.
            if (sendCallback)
            {
                onValueChanged.Invoke(clamped);
            }
        }
    }
}
