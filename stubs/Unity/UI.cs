// Stand-in for the Unity engine's UI: RectTransform with the engine's anchor rules (no rotation), the
// Canvas, UnityEvent, and the UI and TextMeshPro components that the character screen is made of.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        private float _z;

        // The rect about the pivot: the anchors' share of the parent's rect, plus sizeDelta.
        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(anchorMax - anchorMin, ParentRect.Size) + sizeDelta;
                return new Rect { x = -pivot.x * size.x, y = -pivot.y * size.y, width = size.x, height = size.y };
            }
        }

        // The lower left corner's offset from the lower anchor; setting it moves that corner alone.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var move = value - offsetMin;
                sizeDelta -= move;
                anchoredPosition += Vector2.Scale(move, Vector2.one - pivot);
            }
        }

        // The pivot's place in the parent: the point between the anchors that the pivot names, plus
        // anchoredPosition.
        public override Vector3 localPosition
        {
            get
            {
                var at = Anchor() + anchoredPosition;
                return new Vector3(at.x, at.y, _z);
            }
            set
            {
                anchoredPosition = (Vector2)value - Anchor();
                _z = value.z;
            }
        }

        private Vector2 Anchor()
        {
            var parent = ParentRect;
            return parent.Min + Vector2.Scale(anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot), parent.Size);
        }

        private (Vector2 Min, Vector2 Size) ParentRect
        {
            get
            {
                if (!(parent is RectTransform holder)) return (Vector2.zero, Vector2.zero);
                var around = holder.rect;
                return (new Vector2(around.x, around.y), new Vector2(around.width, around.height));
            }
        }
    }

    public sealed class Canvas : MonoBehaviour
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // Persistent calls are stored with the object, a target and a method name, and are copied with it;
    // listeners are added while running and are not.
    public class UnityEvent
    {
        private List<(Object Target, string Method)> _persistent = new List<(Object, string)>();
        [NonSerialized] private List<UnityAction> _listeners = new List<UnityAction>();

        public int GetPersistentEventCount() => _persistent.Count;
        public string GetPersistentMethodName(int index) => _persistent[index].Method;

        public void AddPersistentListener(Object target, string method) => _persistent.Add((target, method));
        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void Invoke()
        {
            foreach (var (target, method) in _persistent)
                target.GetType().GetMethod(method, Type.EmptyTypes)?.Invoke(target, null);
            foreach (var listener in _listeners.ToList()) listener();
        }

        internal UnityEvent CopyPersistent(Dictionary<Object, Object> copies)
        {
            var copy = (UnityEvent)Activator.CreateInstance(GetType());
            copy._persistent = _persistent.Select(call => (copies.TryGetValue(call.Target, out var inside) ? inside : call.Target, call.Method)).ToList();
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
    }

    public class Selectable : MonoBehaviour
    {
    }

    public sealed class Button : Selectable
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public sealed class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public sealed class Slider : Selectable
    {
    }

    public sealed class Toggle : Selectable
    {
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
    }

    // Places its active children top-down in sibling order, each at the top of what is left.
    public sealed class VerticalLayoutGroup : LayoutGroup
    {
        private void LateUpdate()
        {
            var top = 0f;
            foreach (Transform child in transform)
            {
                if (!(child is RectTransform row) || !row.gameObject.activeSelf) continue;
                var height = row.rect.height;
                row.anchorMin = new Vector2(row.anchorMin.x, 1f);
                row.anchorMax = new Vector2(row.anchorMax.x, 1f);
                row.anchoredPosition = new Vector2(row.anchoredPosition.x, top - (1f - row.pivot.y) * height);
                top -= height;
            }
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }
}
