// Stand-in for Mathfx (Unify wiki interpolation helpers): Hermite, Berp, MoveTowards.
using UnityEngine;

public static class Mathfx
{
    private static float Smooth(float t)
    {
        // Clamps t to 0..1, unlike the wiki's Mathfx Hermite, which applies the curve to the value
        // without clamping.
        t = Mathf.Clamp01(t);
        return t * t * (3f - 2f * t);
    }

    public static float Hermite(float start, float end, float value)
    {
        return Mathf.Lerp(start, end, Smooth(value));
    }

    public static Vector2 Hermite(Vector2 start, Vector2 end, float value)
    {
        return Vector2.Lerp(start, end, Smooth(value));
    }

    public static Vector3 Hermite(Vector3 start, Vector3 end, float value)
    {
        return Vector3.Lerp(start, end, Smooth(value));
    }

    public static Color Hermite(Color start, Color end, float value)
    {
        return Color.Lerp(start, end, Smooth(value));
    }

    // Bouncy ease: overshoots the end and settles on it at value 1.
    public static Vector3 Berp(Vector3 start, Vector3 end, float value)
    {
        float t = Mathf.Clamp01(value);
        float f = 1f - Mathf.Cos(t * Mathf.PI * 2.5f) * Mathf.Pow(1f - t, 3f);
        return start + (end - start) * f;
    }

    public static float MoveTowards(float current, float target, float maxDelta)
    {
        if (Mathf.Abs(target - current) <= maxDelta)
        {
            return target;
        }
        return current + Mathf.Sign(target - current) * maxDelta;
    }
}
