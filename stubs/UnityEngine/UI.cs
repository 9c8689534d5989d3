// Stand-in for the Unity engine's UI pieces (UnityEngine.UI, UnityEngine.Events, UnityEngine):
// Graphic, Text, Image, Button with its click event, SpriteState, CanvasGroup and RectTransform.
// Nothing is drawn; a click is onClick.Invoke().
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        // Listeners added in code are not part of the object, so Instantiate doesn't copy them.
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Button : Behaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public Graphic targetGraphic;
        public bool interactable = true;
        public SpriteState spriteState;

        public class ButtonClickedEvent : Events.UnityEvent
        {
        }
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite pressedSprite;
        public Sprite disabledSprite;
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    /// <summary>A Transform with a size; rect is centred on the pivot and sizeDelta big.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 offsetMax;

        internal RectTransform()
        {
        }

        public Rect rect => new Rect(-sizeDelta.x * 0.5f, -sizeDelta.y * 0.5f, sizeDelta.x, sizeDelta.y);
    }
}
