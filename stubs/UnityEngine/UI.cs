// Stand-in of the Unity engine: UnityEngine.UI components, UnityEvent and the EventSystem (no renderer: raycasts hit nothing).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        // The calls a scene wires in: a component and one of its methods, copied along with the object.
        internal List<KeyValuePair<Object, string>> persistent = new List<KeyValuePair<Object, string>>();

        public void AddPersistentListener(Object target, string methodName) { persistent.Add(new KeyValuePair<Object, string>(target, methodName)); }

        internal UnityEventBase Clone(Func<Object, Object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            copy.persistent = persistent.Select(p => new KeyValuePair<Object, string>(remap(p.Key), p.Value)).ToList();
            return copy;
        }

        protected void InvokePersistent(object arg)
        {
            foreach (var p in persistent.ToList())
            {
                if (p.Key is MonoBehaviour b && b != null) Player.Call(b, p.Value);
                else if (p.Key is GameObject g && g != null) g.SendMessage(p.Value, arg);
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke()
        {
            InvokePersistent(null);
            foreach (var l in listeners.ToList()) l();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) { InvokePersistent(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = new Color(1, 1, 1, 1);
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Text : Graphic
    {
        public string text = "";
        public override string ScreenText { get { return text; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public override string ScreenText { get { return sprite == null ? null : "(image " + sprite.texture.width + "x" + sprite.texture.height + ")"; } }
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        /// <summary>
        /// With no texture, each read gives a new 4x4 Texture2D here, where Unity gives its one
        /// shared white texture.
        /// </summary>
        public Texture mainTexture { get { return texture != null ? texture : new Texture2D(4, 4); } }
        public override string ScreenText { get { return texture == null ? null : "(picture " + texture.width + "x" + texture.height + ")"; } }
    }

    public class InputField : MonoBehaviour
    {
        public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        // As in Unity, setting the text raises onValueChanged.
        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value) return;
                m_Text = value ?? "";
                onValueChanged.Invoke(m_Text);
            }
        }
        public override string ScreenText { get { return "[" + m_Text + "]"; } }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize = new Vector2(100, 100);
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        /// <summary>
        /// Never null in this stub, where Unity gives null until an EventSystem is active in the
        /// scene.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
