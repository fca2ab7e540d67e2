// Stand-in for the NGUI user-interface package: the widgets, tweens and helpers that the app calls,
// holding their values on the stand-in game objects. Nothing is drawn; a tween that is played sets
// its end value at once. The AnimationOrTween enums are the app's own copy and are not defined here.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIRect : MonoBehaviour
{
    public class AnchorPoint
    {
        public Transform target;
        public int absolute;
    }

    public AnchorPoint leftAnchor = new AnchorPoint(), rightAnchor = new AnchorPoint(), topAnchor = new AnchorPoint(), bottomAnchor = new AnchorPoint();

    public virtual float alpha { get; set; } = 1f;

    public void SetAnchor(Transform t)
    {
        leftAnchor.target = rightAnchor.target = topAnchor.target = bottomAnchor.target = t;
    }

    /// <summary>
    /// Nothing is recomputed from the anchors here.
    /// </summary>
    public void UpdateAnchors() { }
}

public class UIWidget : UIRect
{
    public enum Pivot { Top, Left, Center, Right, Bottom }

    public int width { get; set; } = 100;
    public int height { get; set; } = 100;
    public Color color { get; set; } = Color.white;
    public int depth { get; set; }
    public Pivot pivot { get; set; } = Pivot.Center;

    public void MakePixelPerfect() { }
}

public class UIFont : MonoBehaviour
{
    public int defaultSize { get; set; } = 16;
}

public static class NGUIText
{
    public enum Alignment { Left, Right }

    public static string EncodeColor(Color c) =>
        ((int)Mathf.Clamp(c.r * 255, 0, 255)).ToString("X2") + ((int)Mathf.Clamp(c.g * 255, 0, 255)).ToString("X2") + ((int)Mathf.Clamp(c.b * 255, 0, 255)).ToString("X2");
}

public class UILabel : UIWidget
{
    public string text { get; set; } = "";
    public int fontSize { get; set; } = 16;
    public UIFont bitmapFont { get; set; }
    public NGUIText.Alignment alignment { get; set; }
}

public class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced }
    public enum AdvancedType { Sliced, Tiled }

    public Type type { get; set; }
    public AdvancedType bottomType { get; set; }
    public float fillAmount { get; set; } = 1f;
}

public class UISprite : UIBasicSprite
{
    public string spriteName { get; set; }
}

public class UI2DSprite : UIBasicSprite
{
    public Sprite sprite2D { get; set; }
}

public class UITexture : UIBasicSprite
{
    public Texture mainTexture { get; set; }
}

public class UIPanel : UIRect
{
    public Vector4 baseClipRegion { get; set; }
    public Vector2 clipOffset { get; set; }
}

public class UIScrollView : MonoBehaviour
{
    public UIWidget.Pivot contentPivot;

    public void ResetPosition() { }

    public void DisableSpring() { }
}

public class UIRoot : MonoBehaviour
{
    public float pixelSizeAdjustment => 1f;
}

public class UICamera : MonoBehaviour
{
    public static GameObject hoveredObject;
    public static Vector2 lastTouchPosition;
}

public class UIInput : MonoBehaviour
{
    public enum Validation { None, Integer, Float, Alphanumeric }
}

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback _Callback;

    EventDelegate(Callback callback) => _Callback = callback;

    /// <summary>
    /// A callback already in the list is not added again.
    /// </summary>
    public static void Add(List<EventDelegate> list, Callback callback)
    {
        if (!list.Exists(d => d._Callback == callback)) list.Add(new EventDelegate(callback));
    }

    public static void Execute(List<EventDelegate> list)
    {
        foreach (var d in list.ToArray()) d._Callback();
    }
}

public class UIToggle : MonoBehaviour
{
    bool _Value;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    public bool value
    {
        get => _Value;
        set
        {
            if (_Value == value) return;
            _Value = value;
            EventDelegate.Execute(onChange);
        }
    }
}

public class UIButton : MonoBehaviour { }

public class UILocalize : MonoBehaviour
{
    public string key;
}

/// <summary>
/// The texts of the app's language files are not among the sources, so a key stands for its text.
/// </summary>
public static class Localization
{
    public static string language { get; set; } = "English";

    public static string Get(string key) => key;
}

public static class RealTime
{
    public static float time => Time.realtimeSinceStartup;
}

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;

    protected abstract void Apply(bool forward);

    public void ResetToBeginning() => Apply(false);

    public void PlayForward() => Apply(true);

    public void Play(bool forward) => Apply(forward);

    public abstract void SetStartToCurrentValue();
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;

    protected override void Apply(bool forward) => transform.localPosition = forward ? to : from;

    public override void SetStartToCurrentValue() => from = transform.localPosition;
}

public class TweenWidth : UITweener
{
    public int from, to;

    protected override void Apply(bool forward) { var w = GetComponent<UIWidget>(); if (w) w.width = forward ? to : from; }

    public override void SetStartToCurrentValue() => from = GetComponent<UIWidget>()?.width ?? from;
}

public class TweenHeight : UITweener
{
    public int from, to;

    protected override void Apply(bool forward) { var w = GetComponent<UIWidget>(); if (w) w.height = forward ? to : from; }

    public override void SetStartToCurrentValue() => from = GetComponent<UIWidget>()?.height ?? from;
}

public class TweenAlpha : UITweener
{
    public float from, to = 1f;

    protected override void Apply(bool forward) { var r = GetComponent<UIRect>(); if (r) r.alpha = forward ? to : from; }

    public override void SetStartToCurrentValue() => from = GetComponent<UIRect>()?.alpha ?? from;
}

/// <summary>
/// Plays every tween on its target.
/// </summary>
public class UIPlayTween : MonoBehaviour
{
    public GameObject tweenTarget;

    public void Play(bool forward)
    {
        foreach (var tween in (tweenTarget ?? gameObject).GetComponents<UITweener>())
            tween.Play(forward);
    }
}

public class UIPlayAnimation : MonoBehaviour
{
    public Animation target;

    /// <summary>
    /// Both arguments are ignored and the default animation is played forward, even where NGUI
    /// would play it in reverse for false.
    /// </summary>
    public void Play(bool forward, bool onlyIfDifferent) => target?.Play();
}

public static class NGUITools
{
    /// <summary>
    /// A copy of the prefab, with copies of its components and children, under the parent.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var copy = new GameObject(prefab.name);
        // The component copies are shallow, so lists and other objects held in fields, such as a
        // toggle's onChange, are shared with the prefab, unlike Unity's instantiate.
        foreach (var component in prefab.GetComponents<Component>().Where(c => !(c is Transform)))
            copy._Add(component._Clone());
        // NGUI's AddChild resets the child to zero local position and unit scale under its parent;
        // here the prefab's local position and scale are kept.
        copy.transform.localPosition = prefab.transform.localPosition;
        copy.transform.localScale = prefab.transform.localScale;
        foreach (Transform child in prefab.transform._Children.ToArray())
            AddChild(copy, child.gameObject);
        copy.transform.parent = parent?.transform;
        return copy;
    }

    public static void UpdateWidgetCollider(BoxCollider box, bool considerInactive)
    {
        var widget = box.GetComponent<UIWidget>();
        if (widget) box.size = new Vector3(widget.width, widget.height, 0);
    }
}

public static class NGUIMath
{
    public static Bounds CalculateRelativeWidgetBounds(Transform t) => CalculateRelativeWidgetBounds(t, true);

    /// <summary>
    /// The box around the widgets under t, in t's own coordinates.
    /// </summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform t, bool considerInactive)
    {
        var widgets = t.GetComponentsInChildren<UIWidget>(considerInactive);
        if (widgets.Length == 0) return new Bounds();
        float Left(UIWidget w) => w.transform.position.x - t.position.x - w.width / 2f;
        float Bottom(UIWidget w) => w.transform.position.y - t.position.y - w.height / 2f;
        // Only the size is filled in; the center stays at zero, whereas NGUI also gives the box's
        // center.
        return new Bounds
        {
            size = new Vector3(widgets.Max(w => Left(w) + w.width) - widgets.Min(Left), widgets.Max(w => Bottom(w) + w.height) - widgets.Min(Bottom), 0)
        };
    }
}
