// Stand-in of GoKit's easing (global namespace): GoEaseType with the curves the game names,
// Robert Penner's equations over a progress of 0..1.
using System;

/// <summary>
/// Maps linear progress to eased progress for the curves listed here. ease clamps progress to 0..1
/// before it picks a curve, and a value with no case of its own, Linear included, falls back to the
/// unchanged progress.
/// </summary>
public enum GoEaseType
{
    Linear,
    QuadOut,
    CubicIn,
    CubicOut,
    QuartOut,
    QuintIn,
    QuintOut,
    ExpoIn,
    ExpoOut,
    CircOut,
    ElasticOut,
    BackIn,
    BackOut,
    BackInOut,
    BounceOut,
}

static class GoEasing
{
    const float BackOvershoot = 1.70158f;

    /// <summary>The eased progress at t (0..1): 0 at 0 and 1 at 1; Back and Elastic overshoot between.</summary>
    public static float ease(GoEaseType type, float t)
    {
        if (t <= 0f) return 0f;
        if (t >= 1f) return 1f;
        switch (type)
        {
            case GoEaseType.QuadOut: return 1f - (1f - t) * (1f - t);
            case GoEaseType.CubicIn: return t * t * t;
            case GoEaseType.CubicOut: { float u = t - 1f; return u * u * u + 1f; }
            case GoEaseType.QuartOut: { float u = t - 1f; return 1f - u * u * u * u; }
            case GoEaseType.QuintIn: return t * t * t * t * t;
            case GoEaseType.QuintOut: { float u = t - 1f; return u * u * u * u * u + 1f; }
            case GoEaseType.ExpoIn: return (float)Math.Pow(2, 10 * (t - 1f));
            case GoEaseType.ExpoOut: return 1f - (float)Math.Pow(2, -10 * t);
            case GoEaseType.CircOut: { float u = t - 1f; return (float)Math.Sqrt(1f - u * u); }
            case GoEaseType.ElasticOut:
            {
                const float period = 0.3f;
                const float shift = period / 4f;
                return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - shift) * (2 * Math.PI) / period)) + 1f;
            }
            case GoEaseType.BackIn: return t * t * ((BackOvershoot + 1f) * t - BackOvershoot);
            case GoEaseType.BackOut: { float u = t - 1f; return u * u * ((BackOvershoot + 1f) * u + BackOvershoot) + 1f; }
            case GoEaseType.BackInOut:
            {
                float s = BackOvershoot * 1.525f;
                float u = t * 2f;
                if (u < 1f) return 0.5f * (u * u * ((s + 1f) * u - s));
                u -= 2f;
                return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
            }
            case GoEaseType.BounceOut: return bounceOut(t);
            default: return t;
        }
    }

    static float bounceOut(float t)
    {
        if (t < 1f / 2.75f) return 7.5625f * t * t;
        if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    }
}
