// Stand-in for the engine's UI, event-system and event types, written from what src/ calls.
// They keep the state the code reads back (text, colour, fill, toggles); nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
    }
    public class UIBehaviour : MonoBehaviour { public virtual bool IsActive() { return isActiveAndEnabled; } }
    /// <summary>Receives pointer events; host/ or a test sends them to the object that holds it.</summary>
    public class EventTrigger : MonoBehaviour
    {
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }
    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
        /// <summary>A fixed advance a character: half the font size for ASCII, the full size for others.</summary>
        public float preferredWidth
        {
            get
            {
                float w = 0f, max = 0f;
                foreach (char ch in text ?? "")
                {
                    if (ch == '\n') { max = Math.Max(max, w); w = 0f; continue; }
                    w += ch < 128 ? fontSize * 0.5f : fontSize;
                }
                return Math.Max(max, w);
            }
        }
        public float preferredHeight { get { return fontSize * 1.2f * ((text ?? "").Split('\n').Length); } }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : UIBehaviour { public bool interactable = true; }
    public class Button : Selectable { }
    public class Toggle : Selectable
    {
        bool _isOn;
        public bool isOn { get { return _isOn; } set { _isOn = value; } }
    }
    public class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        public OnValidateInput onValidateInput;
        string _text = "";
        public string text { get { return _text; } set { _text = value ?? ""; } }
    }
    public class CanvasScaler : UIBehaviour { }

    public struct UIVertex
    {
        public Color32 color;
    }
    /// <summary>The vertices of a graphic; a blank graphic has none.</summary>
    public class VertexHelper
    {
        readonly List<UIVertex> vertices = new List<UIVertex>();
        public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); stream.AddRange(vertices); }
        public void AddUIVertexTriangleStream(List<UIVertex> stream) { vertices.Clear(); vertices.AddRange(stream); }
        public void Clear() { vertices.Clear(); }
    }
    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public override void ModifyMesh(VertexHelper vh) { }
    }
    public class Outline : Shadow { }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }
}
