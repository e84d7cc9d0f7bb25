// Stand-in of GoKit's tweens (global namespace): AbstractGoTween, GoTween, and the collections
// GoTweenChain (one after another) and GoTweenFlow (each at its own start time), with their
// onInit/onBegin/onComplete handlers, play, complete, goTo and destroy.
using System;
using System.Collections.Generic;

public enum GoTweenState { Running, Paused, Complete, Destroyed }

public abstract class AbstractGoTween
{
    Action<AbstractGoTween> _onInit;
    Action<AbstractGoTween> _onBegin;
    Action<AbstractGoTween> _onComplete;
    bool _didInit;
    bool _didBegin;
    bool _didComplete;
    float _elapsed;

    /// <summary>Set while a chain or flow holds this tween: the collection moves it, not Go.</summary>
    internal bool inCollection;
    internal string tag;

    public GoTweenState state { get; protected internal set; }
    internal float duration { get; set; }

    protected void setHandlers(Action<AbstractGoTween> onInit, Action<AbstractGoTween> onBegin, Action<AbstractGoTween> onComplete)
    {
        _onInit = onInit;
        _onBegin = onBegin;
        _onComplete = onComplete;
    }

    public AbstractGoTween setOnInitHandler(Action<AbstractGoTween> onInit)
    {
        _onInit = onInit;
        return this;
    }

    public AbstractGoTween setOnBeginHandler(Action<AbstractGoTween> onBegin)
    {
        _onBegin = onBegin;
        return this;
    }

    public AbstractGoTween setOnCompleteHandler(Action<AbstractGoTween> onComplete)
    {
        _onComplete = onComplete;
        return this;
    }

    /// <summary>Runs (again) from where it stands.</summary>
    public void play()
    {
        if (state == GoTweenState.Destroyed) return;
        if (state != GoTweenState.Complete) state = GoTweenState.Running;
        Go.addTween(this);
    }

    /// <summary>Jumps to the end at once: every value takes its end value and onComplete fires.</summary>
    public void complete()
    {
        if (state == GoTweenState.Destroyed || state == GoTweenState.Complete) return;
        setTime(duration);
        if (state == GoTweenState.Complete) Go.removeTween(this);
    }

    /// <summary>Moves to a time (seconds from the start), passing the handlers on the way.</summary>
    public void goTo(float time)
    {
        if (state == GoTweenState.Destroyed) return;
        setTime(time);
    }

    public virtual void destroy()
    {
        state = GoTweenState.Destroyed;
        Go.removeTween(this);
    }

    /// <summary>Whether its target still exists; a tween of a destroyed object is dropped.</summary>
    internal virtual bool isValid() { return state != GoTweenState.Destroyed; }

    /// <summary>One frame: returns true once the tween has reached its end.</summary>
    internal bool update(float deltaTime)
    {
        setTime(_elapsed + deltaTime);
        return _didComplete;
    }

    internal void setTime(float time)
    {
        if (state == GoTweenState.Destroyed) return;
        if (time < 0f) time = 0f;
        if (time > duration) time = duration;
        if (!_didInit)
        {
            _didInit = true;
            if (_onInit != null) _onInit(this);
        }
        if (!_didBegin)
        {
            _didBegin = true;
            if (_onBegin != null) _onBegin(this);
        }
        if (state == GoTweenState.Destroyed) return;
        _elapsed = time;
        apply(time);
        if (state == GoTweenState.Destroyed) return;
        if (time >= duration && !_didComplete)
        {
            _didComplete = true;
            state = GoTweenState.Complete;
            if (_onComplete != null) _onComplete(this);
        }
    }

    /// <summary>Sets what the tween moves to how it stands at this time.</summary>
    protected abstract void apply(float time);
}

/// <summary>Moves properties of one target from their values at its start to the config's end values.</summary>
public class GoTween : AbstractGoTween
{
    readonly object _target;
    readonly List<AbstractTweenProperty> _properties = new List<AbstractTweenProperty>();
    readonly bool _isFrom;
    bool _prepared;

    public GoEaseType easeType;

    public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
    {
        _target = target;
        this.duration = duration;
        easeType = config.easeType;
        _isFrom = config.isFrom;
        // Each tween gets its own copy of the config's properties, so one config can serve many tweens.
        foreach (var property in config.properties) _properties.Add(property.copy());
        setHandlers(config.onInitHandler, config.onBeginHandler, onComplete ?? config.onCompleteHandler);
        state = GoTweenState.Running;
    }

    public GoTween setEaseType(GoEaseType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    internal override bool isValid()
    {
        if (!base.isValid()) return false;
        var unityObject = _target as UnityEngine.Object;
        return !(_target is UnityEngine.Object) || unityObject != null;
    }

    protected override void apply(float time)
    {
        var unityObject = _target as UnityEngine.Object;
        if (_target is UnityEngine.Object && unityObject == null) return;
        if (!_prepared)
        {
            // The start values are read when the tween begins, after its onInit and onBegin handlers.
            _prepared = true;
            foreach (var property in _properties) property.prepare(_target, _isFrom);
        }
        float t = duration > 0f ? time / duration : 1f;
        float eased = GoEasing.ease(easeType, t);
        foreach (var property in _properties) property.tick(eased, t >= 1f);
    }
}

public abstract class AbstractGoTweenCollection : AbstractGoTween
{
    protected class Item
    {
        public float startTime;
        public AbstractGoTween tween;
    }

    protected readonly List<Item> _items = new List<Item>();

    protected AbstractGoTweenCollection()
    {
        state = GoTweenState.Paused;
    }

    protected void add(float startTime, AbstractGoTween tween)
    {
        if (tween != null)
        {
            Go.removeTween(tween);
            tween.inCollection = true;
            // A chain or flow inside another plays when its parent plays.
            if (tween.state == GoTweenState.Paused) tween.state = GoTweenState.Running;
        }
        _items.Add(new Item { startTime = startTime, tween = tween });
        float end = startTime + (tween == null ? 0f : tween.duration);
        if (end > duration) duration = end;
    }

    protected override void apply(float time)
    {
        foreach (var item in _items.ToArray())
        {
            if (state == GoTweenState.Destroyed) return;
            if (item.tween == null || time < item.startTime) continue;
            var s = item.tween.state;
            if (s == GoTweenState.Complete || s == GoTweenState.Destroyed) continue;
            item.tween.setTime(time - item.startTime);
        }
    }

    public override void destroy()
    {
        base.destroy();
        foreach (var item in _items)
        {
            if (item.tween != null) item.tween.destroy();
        }
        _items.Clear();
    }
}

/// <summary>Plays its tweens one after another, with delays between where appended.</summary>
public class GoTweenChain : AbstractGoTweenCollection
{
    public GoTweenChain append(AbstractGoTween tween)
    {
        add(duration, tween);
        return this;
    }

    public GoTweenChain appendDelay(float delay)
    {
        add(duration + delay, null);
        return this;
    }
}

/// <summary>Plays each of its tweens from its own start time.</summary>
public class GoTweenFlow : AbstractGoTweenCollection
{
    public GoTweenFlow insert(float startTime, AbstractGoTween tween)
    {
        add(startTime, tween);
        return this;
    }
}
