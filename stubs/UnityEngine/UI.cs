// Stand-in for the Unity engine: UI components and events as plain fields; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        List<UnityAction> Listeners = new List<UnityAction>();
        public void AddListener(UnityAction a) { Listeners.Add(a); }
        public void Invoke() { foreach (var a in Listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> Listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) { Listeners.Add(a); }
        public void Invoke(T0 arg) { foreach (var a in Listeners.ToArray()) a(arg); }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    public struct UIVertex
    {
        public Vector3 position;
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Start() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get { return FindObjectOfType<EventSystem>(); } }
        public GameObject currentSelectedGameObject;
    }

    public class PointerEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button;
        public Vector2 position;
        public Vector2 pressPosition;
        public bool dragging;
    }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        /// <summary>
        /// The stub's body is empty, so no rebuild follows and IMeshModifier.ModifyMesh is never
        /// called, where Unity marks the graphic for a rebuild.
        /// </summary>
        public void SetVerticesDirty() { }
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public bool fillCenter = true;
    }

    public class Button : UIBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class ToggleGroup : UIBehaviour { }

    public class Toggle : UIBehaviour
    {
        public ToggleGroup group;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        bool on;

        public bool isOn
        {
            get { return on; }
            set
            {
                // The group is never consulted, so turning one toggle on leaves the others in its
                // group on; Unity turns them off.
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : UIBehaviour
    {
        string value = "";
        public string text { get { return value; } set { this.value = value ?? ""; } }
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
    }

    public class Scrollbar : UIBehaviour
    {
        public float value;
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize;
    }

    public interface IMeshModifier
    {
        void ModifyMesh(Mesh mesh);
        void ModifyMesh(VertexHelper verts);
    }

    /// <summary>Quads of four vertices, read back as a stream of two triangles each.</summary>
    public class VertexHelper
    {
        List<UIVertex> Vertices = new List<UIVertex>();
        List<int> Indices = new List<int>();

        public void Clear() { Vertices.Clear(); Indices.Clear(); }

        public void AddUIVertexQuad(UIVertex[] quad)
        {
            int s = Vertices.Count;
            Vertices.AddRange(quad);
            Indices.AddRange(new[] { s, s + 1, s + 2, s + 2, s + 3, s });
        }

        public void AddUIVertexTriangleStream(List<UIVertex> stream)
        {
            foreach (var v in stream)
            {
                Indices.Add(Vertices.Count);
                Vertices.Add(v);
            }
        }

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var i in Indices) stream.Add(Vertices[i]);
        }
    }
}
