// Stand-in of GoKit's tween properties (global namespace): what a tween moves on its target.
// Each reads its start value when its tween begins; a relative one ends at start + end value;
// in "from" mode start and end swap. The game's own additions are here too (sizeDelta,
// Graphic colour).
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Every property follows one order: prepare binds it to the target and fixes its start and end,
/// then each tick sets the lerp of the two by the eased progress. With atEnd set, tick writes the
/// stored end exactly, so overshoot and float error leave nothing off target. GoShakeType has only
/// Position here, whereas GoKit's also has Scale and Eulers, so a shake can only move the position.
/// </summary>
[Flags]
public enum GoShakeType { Position = 1 }

public abstract class AbstractTweenProperty
{
    protected readonly bool _isRelative;

    protected AbstractTweenProperty(bool isRelative)
    {
        _isRelative = isRelative;
    }

    internal AbstractTweenProperty copy() { return (AbstractTweenProperty)MemberwiseClone(); }

    internal abstract void prepare(object target, bool isFrom);

    /// <summary>eased: the eased progress (0 at the start, 1 at the end; it may overshoot).</summary>
    internal abstract void tick(float eased, bool atEnd);

    internal static Transform transformOf(object target)
    {
        if (target is Transform t) return t;
        if (target is Component c) return c.transform;
        if (target is GameObject go) return go.transform;
        throw new ArgumentException("GoKit: " + target + " has no transform to tween");
    }

    internal static RectTransform rectTransformOf(object target)
    {
        var rt = transformOf(target) as RectTransform;
        if (rt == null) throw new ArgumentException("GoKit: " + target + " has no RectTransform to tween");
        return rt;
    }

    internal static float lerp(float a, float b, float t) { return a + (b - a) * t; }
    internal static Vector2 lerp(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }
    internal static Vector3 lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
    internal static Color lerp(Color a, Color b, float t) { return a + (b - a) * t; }
}

/// <summary>A public property or field of the target, found by name.</summary>
sealed class TargetMember
{
    readonly PropertyInfo _property;
    readonly FieldInfo _field;

    TargetMember(PropertyInfo property, FieldInfo field)
    {
        _property = property;
        _field = field;
    }

    public static TargetMember find(object target, string name)
    {
        var type = target.GetType();
        var property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
        if (property != null && property.CanRead && property.CanWrite) return new TargetMember(property, null);
        var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public);
        if (field != null) return new TargetMember(null, field);
        throw new ArgumentException("GoKit: " + type.Name + " has no property '" + name + "' to tween");
    }

    public Type type { get { return _property != null ? _property.PropertyType : _field.FieldType; } }

    public object get(object target) { return _property != null ? _property.GetValue(target) : _field.GetValue(target); }

    public void set(object target, object value)
    {
        if (_property != null) _property.SetValue(target, value);
        else _field.SetValue(target, value);
    }
}

public class FloatTweenProperty : AbstractTweenProperty
{
    readonly string _propertyName;
    readonly float _endValue;
    object _target;
    TargetMember _member;
    float _start, _end;

    public FloatTweenProperty(string propertyName, float endValue, bool isRelative = false) : base(isRelative)
    {
        _propertyName = propertyName;
        _endValue = endValue;
    }

    internal override void prepare(object target, bool isFrom)
    {
        _target = target;
        _member = TargetMember.find(target, _propertyName);
        float current = Convert.ToSingle(_member.get(target));
        float end = _isRelative ? current + _endValue : _endValue;
        _start = isFrom ? end : current;
        _end = isFrom ? current : end;
    }

    internal override void tick(float eased, bool atEnd)
    {
        float value = atEnd ? _end : lerp(_start, _end, eased);
        _member.set(_target, Convert.ChangeType(value, _member.type));
    }
}

/// <summary>A Color property of the target, by name (e.g. "color").</summary>
class ColorTweenProperty : AbstractTweenProperty
{
    readonly string _propertyName;
    readonly Color _endValue;
    object _target;
    TargetMember _member;
    Color _start, _end;

    public ColorTweenProperty(string propertyName, Color endValue, bool isRelative) : base(isRelative)
    {
        _propertyName = propertyName;
        _endValue = endValue;
    }

    internal override void prepare(object target, bool isFrom)
    {
        _target = target;
        _member = TargetMember.find(target, _propertyName);
        var current = (Color)_member.get(target);
        var end = _isRelative ? current + _endValue : _endValue;
        _start = isFrom ? end : current;
        _end = isFrom ? current : end;
    }

    internal override void tick(float eased, bool atEnd)
    {
        _member.set(_target, atEnd ? _end : lerp(_start, _end, eased));
    }
}

/// <summary>A Vector2 property of the target, by name (e.g. RectTransform "anchoredPosition").</summary>
class Vector2TweenProperty : AbstractTweenProperty
{
    readonly string _propertyName;
    readonly Vector2 _endValue;
    object _target;
    TargetMember _member;
    Vector2 _start, _end;

    public Vector2TweenProperty(string propertyName, Vector2 endValue, bool isRelative) : base(isRelative)
    {
        _propertyName = propertyName;
        _endValue = endValue;
    }

    internal override void prepare(object target, bool isFrom)
    {
        _target = target;
        _member = TargetMember.find(target, _propertyName);
        var current = (Vector2)_member.get(target);
        var end = _isRelative ? current + _endValue : _endValue;
        _start = isFrom ? end : current;
        _end = isFrom ? current : end;
    }

    internal override void tick(float eased, bool atEnd)
    {
        _member.set(_target, atEnd ? _end : lerp(_start, _end, eased));
    }
}

/// <summary>The colour of a Material, of the material of a renderer, or of a UI Graphic.</summary>
class MaterialColorTweenProperty : AbstractTweenProperty
{
    readonly Color _endValue;
    /// <summary>
    /// _colorName is stored but never read. The colour always goes through Graphic.color or
    /// Material.color, so a name other than "_Color" still moves the main colour, unlike GoKit,
    /// which sets the colour of that name.
    /// </summary>
    readonly string _colorName;
    Material _material;
    UnityEngine.UI.Graphic _graphic;
    Color _start, _end;

    public MaterialColorTweenProperty(Color endValue, string colorName, bool isRelative) : base(isRelative)
    {
        _endValue = endValue;
        _colorName = colorName;
    }

    internal override void prepare(object target, bool isFrom)
    {
        _graphic = target as UnityEngine.UI.Graphic;
        if (_graphic == null)
        {
            _material = target as Material;
            if (_material == null)
            {
                var renderer = transformOf(target).GetComponent<Renderer>();
                if (renderer == null) throw new ArgumentException("GoKit: " + target + " has no material to tween");
                _material = renderer.material;
            }
        }
        // Material.color is the material's "_Color", the colour the game's tweens name.
        var current = _graphic != null ? _graphic.color : _material.color;
        var end = _isRelative ? current + _endValue : _endValue;
        _start = isFrom ? end : current;
        _end = isFrom ? current : end;
    }

    internal override void tick(float eased, bool atEnd)
    {
        var value = atEnd ? _end : lerp(_start, _end, eased);
        if (_graphic != null) _graphic.color = value;
        else _material.color = value;
    }
}

public class ScaleTweenProperty : AbstractTweenProperty
{
    readonly Vector3 _endValue;
    Transform _target;
    Vector3 _start, _end;

    public ScaleTweenProperty(Vector3 endValue, bool isRelative = false) : base(isRelative)
    {
        _endValue = endValue;
    }

    internal override void prepare(object target, bool isFrom)
    {
        _target = transformOf(target);
        var current = _target.localScale;
        var end = _isRelative ? current + _endValue : _endValue;
        _start = isFrom ? end : current;
        _end = isFrom ? current : end;
    }

    internal override void tick(float eased, bool atEnd)
    {
        _target.localScale = atEnd ? _end : lerp(_start, _end, eased);
    }
}

public class PositionTweenProperty : AbstractTweenProperty
{
    readonly Vector3 _endValue;
    readonly bool _useLocalPosition;
    Transform _target;
    Vector3 _start, _end;

    public PositionTweenProperty(Vector3 endValue, bool isRelative = false, bool useLocalPosition = false) : base(isRelative)
    {
        _endValue = endValue;
        _useLocalPosition = useLocalPosition;
    }

    internal override void prepare(object target, bool isFrom)
    {
        _target = transformOf(target);
        var current = _useLocalPosition ? _target.localPosition : _target.position;
        var end = _isRelative ? current + _endValue : _endValue;
        _start = isFrom ? end : current;
        _end = isFrom ? current : end;
    }

    internal override void tick(float eased, bool atEnd)
    {
        var value = atEnd ? _end : lerp(_start, _end, eased);
        if (_useLocalPosition) _target.localPosition = value;
        else _target.position = value;
    }
}

/// <summary>The game's addition: a RectTransform's anchoredPosition.</summary>
public class AnchoredPositionTweenProperty : AbstractTweenProperty
{
    readonly Vector2 _endValue;
    RectTransform _target;
    Vector2 _start, _end;

    public AnchoredPositionTweenProperty(Vector2 endValue, bool isRelative = false) : base(isRelative)
    {
        _endValue = endValue;
    }

    internal override void prepare(object target, bool isFrom)
    {
        _target = rectTransformOf(target);
        var current = _target.anchoredPosition;
        var end = _isRelative ? current + _endValue : _endValue;
        _start = isFrom ? end : current;
        _end = isFrom ? current : end;
    }

    internal override void tick(float eased, bool atEnd)
    {
        _target.anchoredPosition = atEnd ? _end : lerp(_start, _end, eased);
    }
}

/// <summary>The game's addition: a RectTransform's sizeDelta.</summary>
class SizeDeltaTweenProperty : AbstractTweenProperty
{
    readonly Vector2 _endValue;
    RectTransform _target;
    Vector2 _start, _end;

    public SizeDeltaTweenProperty(Vector2 endValue, bool isRelative) : base(isRelative)
    {
        _endValue = endValue;
    }

    internal override void prepare(object target, bool isFrom)
    {
        _target = rectTransformOf(target);
        var current = _target.sizeDelta;
        var end = _isRelative ? current + _endValue : _endValue;
        _start = isFrom ? end : current;
        _end = isFrom ? current : end;
    }

    internal override void tick(float eased, bool atEnd)
    {
        _target.sizeDelta = atEnd ? _end : lerp(_start, _end, eased);
    }
}

/// <summary>A transform's euler angles, each axis moved on its own.</summary>
class RotationTweenProperty : AbstractTweenProperty
{
    readonly Vector3 _endValue;
    Transform _target;
    Vector3 _start, _end;

    public RotationTweenProperty(Vector3 endValue, bool isRelative) : base(isRelative)
    {
        _endValue = endValue;
    }

    internal override void prepare(object target, bool isFrom)
    {
        _target = transformOf(target);
        var current = _target.eulerAngles;
        var end = _isRelative ? current + _endValue : _endValue;
        _start = isFrom ? end : current;
        _end = isFrom ? current : end;
    }

    internal override void tick(float eased, bool atEnd)
    {
        _target.eulerAngles = atEnd ? _end : lerp(_start, _end, eased);
    }
}

/// <summary>Jolts the position by a random offset within the magnitude, dying away over the
/// tween, every frameMod-th frame; the position is put back at the end.</summary>
class ShakeTweenProperty : AbstractTweenProperty
{
    readonly Vector3 _magnitude;
    readonly GoShakeType _shakeType;
    readonly int _frameMod;
    readonly bool _useLocalProperties;
    Transform _target;
    Vector3 _startPosition;
    int _frameCounter;

    public ShakeTweenProperty(Vector3 magnitude, GoShakeType shakeType, int frameMod, bool useLocalProperties) : base(false)
    {
        _magnitude = magnitude;
        _shakeType = shakeType;
        _frameMod = frameMod;
        _useLocalProperties = useLocalProperties;
    }

    internal override void prepare(object target, bool isFrom)
    {
        _target = transformOf(target);
        _startPosition = _useLocalProperties ? _target.localPosition : _target.position;
        _frameCounter = 0;
    }

    internal override void tick(float eased, bool atEnd)
    {
        if ((_shakeType & GoShakeType.Position) == 0) return;
        Vector3 value = _startPosition;
        if (!atEnd)
        {
            if (_frameMod > 1 && ++_frameCounter % _frameMod != 0) return;
            float left = 1f - Mathf.Clamp01(eased);
            value += new Vector3(UnityEngine.Random.Range(-_magnitude.x, _magnitude.x),
                UnityEngine.Random.Range(-_magnitude.y, _magnitude.y),
                UnityEngine.Random.Range(-_magnitude.z, _magnitude.z)) * left;
        }
        if (_useLocalProperties) _target.localPosition = value;
        else _target.position = value;
    }
}
