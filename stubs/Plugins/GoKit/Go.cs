// Stand-in of GoKit's Go (global namespace): the MonoBehaviour singleton that drives every running
// tween from its Update, on the engine stand-in's frame loop, with scaled Time.deltaTime.
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
    static Go _instance;
    readonly List<AbstractGoTween> _tweens = new List<AbstractGoTween>();

    /// <summary>Made on first use, kept across scene loads; made again if it was destroyed
    /// (a fresh start of the player destroys every object).</summary>
    static Go instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("GoKit");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<Go>();
            }
            return _instance;
        }
    }

    void Update()
    {
        float deltaTime = Time.deltaTime;
        foreach (var tween in _tweens.ToArray())
        {
            if (!_tweens.Contains(tween)) continue;
            if (!tween.isValid())
            {
                _tweens.Remove(tween);
                continue;
            }
            if (tween.state != GoTweenState.Running) continue;
            if (tween.update(deltaTime) && tween.state != GoTweenState.Running)
            {
                _tweens.Remove(tween);
            }
        }
    }

    /// <summary>Makes a tween of target's properties over duration seconds and starts it.</summary>
    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        addTween(tween);
        return tween;
    }

    /// <summary>Hands a tween to the frame loop; a running one moves from the next Update on.</summary>
    public static void addTween(AbstractGoTween tween)
    {
        if (tween.inCollection || tween.state == GoTweenState.Destroyed) return;
        if (!instance._tweens.Contains(tween)) instance._tweens.Add(tween);
    }

    /// <summary>Takes a tween off the frame loop, where it stops where it is.</summary>
    public static bool removeTween(AbstractGoTween tween)
    {
        if (_instance == null) return false;
        return _instance._tweens.Remove(tween);
    }

    /// <summary>Takes every tween with this tag off the frame loop; tweens carry no tag (null)
    /// unless one was given, so null removes all of those.</summary>
    public static void removeTweenWithTag(string tag)
    {
        if (_instance == null) return;
        _instance._tweens.RemoveAll(t => t.tag == tag);
    }
}
