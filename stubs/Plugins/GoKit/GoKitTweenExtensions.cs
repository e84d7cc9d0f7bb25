// Stand-in of GoKit's tween extension methods (global namespace), with the game's own additions:
// scaleTo with an ease type, anchoredPositionTo and sizeDeltaTo on RectTransform, colorTo on a
// UI Graphic. Each makes a tween with Go.to, so it starts at once.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each call builds a fresh GoTweenConfig and hands it, with the target, to Go.to. The overloads
/// that take an ease type set it on that config, and the others leave the config's default ease.
/// The float scale overloads copy one value to all three axes, so scaleTo(t, 0.5f, 2f) aims at (2,
/// 2, 2).
/// </summary>
public static class GoKitTweenExtensions
{
    public static GoTween scaleTo(this Transform self, float duration, float endValue, bool isRelative = false)
    {
        return scaleTo(self, duration, new Vector3(endValue, endValue, endValue), isRelative);
    }

    public static GoTween scaleTo(this Transform self, float duration, float endValue, GoEaseType easeType, bool isRelative = false)
    {
        return scaleTo(self, duration, new Vector3(endValue, endValue, endValue), easeType, isRelative);
    }

    public static GoTween scaleTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().scale(endValue, isRelative));
    }

    public static GoTween scaleTo(this Transform self, float duration, Vector3 endValue, GoEaseType easeType, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().scale(endValue, isRelative).setEaseType(easeType));
    }

    public static GoTween scaleFrom(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().scale(endValue, isRelative).setIsFrom());
    }

    public static GoTween localPositionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().localPosition(endValue, isRelative));
    }

    public static GoTween rotationTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().addTweenProperty(new RotationTweenProperty(endValue, isRelative)));
    }

    public static GoTween shake(this Transform self, float duration, Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position, int frameMod = 1, bool useLocalProperties = false)
    {
        return Go.to(self, duration, new GoTweenConfig().shake(shakeMagnitude, shakeType, frameMod, useLocalProperties));
    }

    public static GoTween colorTo(this Material self, float duration, Color endValue, string colorName = "_Color")
    {
        return Go.to(self, duration, new GoTweenConfig().materialColor(endValue, colorName));
    }

    public static GoTween colorTo(this Graphic self, float duration, Color endValue)
    {
        return Go.to(self, duration, new GoTweenConfig().materialColor(endValue));
    }

    public static GoTween anchoredPositionTo(this RectTransform self, float duration, Vector2 endValue, GoEaseType easeType = GoEaseType.Linear, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().anchoredPosition(endValue, isRelative).setEaseType(easeType));
    }

    public static GoTween sizeDeltaTo(this RectTransform self, float duration, Vector2 endValue, GoEaseType easeType = GoEaseType.Linear, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().addTweenProperty(new SizeDeltaTweenProperty(endValue, isRelative)).setEaseType(easeType));
    }
}
