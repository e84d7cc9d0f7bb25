// Stand-in of GoKit's GoTweenConfig (global namespace): the properties a tween moves, its easing,
// "from" mode and handlers, set with chained calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoTweenConfig
{
    internal readonly List<AbstractTweenProperty> properties = new List<AbstractTweenProperty>();
    internal bool isFrom;
    internal Action<AbstractGoTween> onInitHandler;
    internal Action<AbstractGoTween> onBeginHandler;
    internal Action<AbstractGoTween> onCompleteHandler;

    public GoEaseType easeType = GoEaseType.Linear;

    public GoTweenConfig addTweenProperty(AbstractTweenProperty tweenProp)
    {
        properties.Add(tweenProp);
        return this;
    }

    /// <summary>A float property or field of the target, by name (e.g. CanvasGroup "alpha").</summary>
    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        return addTweenProperty(new FloatTweenProperty(propertyName, endValue, isRelative));
    }

    public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
    {
        return addTweenProperty(new ColorTweenProperty(propertyName, endValue, isRelative));
    }

    public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false)
    {
        return addTweenProperty(new Vector2TweenProperty(propertyName, endValue, isRelative));
    }

    /// <summary>The colour of a material (the target, or the material of the target's renderer).</summary>
    public GoTweenConfig materialColor(Color endValue, string colorName = "_Color", bool isRelative = false)
    {
        return addTweenProperty(new MaterialColorTweenProperty(endValue, colorName, isRelative));
    }

    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
    {
        return addTweenProperty(new ScaleTweenProperty(endValue, isRelative));
    }

    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
    {
        return addTweenProperty(new PositionTweenProperty(endValue, isRelative, true));
    }

    public GoTweenConfig anchoredPosition(Vector2 endValue, bool isRelative = false)
    {
        return addTweenProperty(new AnchoredPositionTweenProperty(endValue, isRelative));
    }

    public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position, int frameMod = 1, bool useLocalProperties = false)
    {
        return addTweenProperty(new ShakeTweenProperty(shakeMagnitude, shakeType, frameMod, useLocalProperties));
    }

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    /// <summary>The tween runs from the end values back to the values the target had.</summary>
    public GoTweenConfig setIsFrom()
    {
        isFrom = true;
        return this;
    }

    public GoTweenConfig onInit(Action<AbstractGoTween> onInit)
    {
        onInitHandler = onInit;
        return this;
    }

    public GoTweenConfig onBegin(Action<AbstractGoTween> onBegin)
    {
        onBeginHandler = onBegin;
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        onCompleteHandler = onComplete;
        return this;
    }
}
