// Stand-in for Unity UI (uGUI, UnityEngine.UI): graphics and controls keep their values (nothing is drawn); Button.Press clicks.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        /// <summary>
        /// These dirty marks do nothing in this stub; Unity's Graphic registers itself with the
        /// canvas update registry so that its layout, mesh or material is rebuilt on the next
        /// canvas update.
        /// </summary>
        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetNativeSize() { }
        /// <summary>
        /// Only sizeDelta is set here. Unity's Image and RawImage SetNativeSize also set anchorMax
        /// to anchorMin, so with stretched anchors the resulting size differs from Unity.
        /// </summary>
        protected void SetSize(float w, float h) { var rt = rectTransform; if (rt != null) rt.sizeDelta = new Vector2(w, h); }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        public virtual string text
        {
            get => m_Text;
            set { value = value ?? ""; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); SetLayoutDirty(); }
        }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] float m_FillAmount = 1f;
        public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Math.Min(Math.Max(value, 0f), 1f); }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }

        // Size of the sprite in pixels (sprite and canvas both at 100 pixels per unit).
        public override void SetNativeSize()
        {
            var s = overrideSprite;
            if (s != null) SetSize(s.rect.width, s.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set { m_Texture = value; SetAllDirty(); } }
        public Texture mainTexture => m_Texture;
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override void SetNativeSize()
        {
            if (m_Texture != null) SetSize(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public Graphic targetGraphic;
        /// <summary>
        /// In this stub the setter only stores the flag. Unity's setter also clears the EventSystem
        /// selection when this object is selected and becomes non-interactable.
        /// </summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        /// <summary>
        /// Unity's IsInteractable also returns false when a parent CanvasGroup disallows
        /// interaction; this stub ignores CanvasGroups.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;
        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es != null && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        /// <summary>Not Unity API: a click, as the host's `click NAME` does. Invokes onClick when the button is
        /// active in the hierarchy, enabled and interactable.</summary>
        public void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public ToggleGroup group
        {
            get => m_Group;
            set { m_Group = value; if (value != null && m_IsOn && IsActive()) value.NotifyToggleOn(this); }
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            // in a group one toggle stays on unless the group allows all off
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive()
                && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this, sendCallback);
            }
            // The graphic is never shown or hidden in this stub, whereas Unity's Toggle
            // cross-fades graphic's alpha to match isOn before invoking the callback.
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        /// <summary>Not Unity API: a click; flips isOn when active, enabled and interactable.</summary>
        public void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    // Its toggles are the active, enabled Toggles whose group is this one.
    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff { get; set; }

        List<Toggle> Members()
        {
            var l = new List<Toggle>();
            foreach (var t in FindObjectsOfType<Toggle>()) if (t.group == this && t.IsActive()) l.Add(t);
            return l;
        }

        /// <summary>
        /// Unity throws an ArgumentException when the toggle is null or not registered in the
        /// group; this stub has no such check and simply turns off every other member.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in Members())
                if (t != toggle) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
        }

        public bool AnyTogglesOn() { foreach (var t in Members()) if (t.isOn) return true; return false; }
        public IEnumerable<Toggle> ActiveToggles() { foreach (var t in Members()) if (t.isOn) yield return t; }
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = allowSwitchOff; allowSwitchOff = true;
            try { foreach (var t in Members()) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); } }
            finally { allowSwitchOff = old; }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }
        public virtual float value { get => m_WholeNumbers ? (float)Math.Round(m_Value) : m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);
        public float normalizedValue
        {
            get => Math.Abs(m_MaxValue - m_MinValue) < 1e-6f ? 0f : Math.Min(Math.Max((value - m_MinValue) / (m_MaxValue - m_MinValue), 0f), 1f);
            set => this.value = m_MinValue + (m_MaxValue - m_MinValue) * Math.Min(Math.Max(value, 0f), 1f);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = input;
            if (v < m_MinValue) v = m_MinValue; else if (v > m_MaxValue) v = m_MaxValue;
            if (m_WholeNumbers) v = (float)Math.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] protected string m_Text = "";
        public Text textComponent;
        public Graphic placeholder;
        public int characterLimit { get; set; }
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (m_Text == value) return;
                m_Text = value;
                // The placeholder is left untouched in this stub, whereas Unity's InputField
                // enables it only while the text is empty.
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f, decelerationRate = 0.135f, scrollSensitivity = 1f;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public Vector2 velocity { get; set; }
        public void StopMovement() => velocity = Vector2.zero;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalized(0, value.x); SetNormalized(1, value.y); }
        }
        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(0, value); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(1, value); }

        RectTransform View => viewport != null ? viewport : (RectTransform)transform;

        // world-space min corner and size of a rect
        static void Bounds(RectTransform rt, int axis, out float min, out float size)
        {
            var c = new Vector3[4];
            rt.GetWorldCorners(c);
            min = axis == 0 ? c[0].x : c[0].y;
            size = (axis == 0 ? c[2].x : c[2].y) - min;
        }

        // 0 = content's left/bottom edge at the view's, 1 = its right/top edge at the view's (as Unity computes it)
        float GetNormalized(int axis)
        {
            if (content == null) return 0f;
            Bounds(View, axis, out var vMin, out var vSize);
            Bounds(content, axis, out var cMin, out var cSize);
            float hidden = cSize - vSize;
            if (hidden <= 0) return vMin > cMin + 1e-3f ? 1f : 0f;
            return (vMin - cMin) / hidden;
        }

        /// <summary>
        /// Unity also zeroes the scroll velocity on this axis when it moves content; this stub
        /// leaves velocity unchanged.
        /// </summary>
        void SetNormalized(int axis, float value)
        {
            if (content == null) return;
            Bounds(View, axis, out var vMin, out var vSize);
            Bounds(content, axis, out var cMin, out var cSize);
            float delta = vMin - value * (cSize - vSize) - cMin;
            if (Math.Abs(delta) < 1e-4f) return;
            var p = content.position;
            if (axis == 0) p.x += delta; else p.y += delta;
            content.position = p;
            onValueChanged.Invoke(normalizedPosition);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
        public Graphic graphic => GetComponent<Graphic>();
        public RectTransform rectTransform => transform as RectTransform;
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;
    }

    public class Outline : Shadow { }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public bool ignoreReversedGraphics { get; set; } = true;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
        public int layoutPriority { get; set; } = 1;
    }

    // Nothing is laid out; these calls are accepted.
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
