/*
 * Small math and parsing helpers: easing curves over t, a modulo with a non-negative result for
 * positive b, int and double comparisons, invariant-culture parsing and an in-place shuffle.
 */
using System;
using System.Globalization;

public class Util
{
    // easing curves over t in [0, 1]
    public static float QuadIn(float t)
    {
        return t * t;
    }

    public static float QuadOut(float t)
    {
        return t * (2f - t);
    }

    public static float QuadInOut(float t)
    {
        // Both halves give 0.5 at t = 0.5, so the curve has no jump.
        return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
    }

    // 0 -> 1 -> 0 once per unit of t, repeating
    public static float QuadOscillate(float t)
    {
        // t = 1.25 wraps to p = 0.25, folds to 0.5 and eases to 0.5; p = 0.5 folds to 1, the peak.
        float p = ModPositive(t, 1f);
        return QuadInOut(p < 0.5f ? p * 2f : 2f - p * 2f);
    }

    // 0 at t=0 and t=1, 1 at t=0.5
    public static float QuadParabola(float t)
    {
        return 4f * t * (1f - t);
    }

    public static float QuartIn(float t)
    {
        return t * t * t * t;
    }

    public static float SmoothStep(float t)
    {
        return t * t * (3f - 2f * t);
    }

    // smooth 0 -> 1 over the first half, back to 0 over the second
    public static float SmoothStepInOut(float t)
    {
        return SmoothStep(t < 0.5f ? t * 2f : 2f - t * 2f);
    }

    public static float ModPositive(float a, float b)
    {
        // C# % keeps the sign of a: for a = -0.25 and b = 1, -0.25 % 1 is -0.25, adding 1 gives
        // 0.75, and the final % 1 leaves 0.75.
        return ((a % b) + b) % b;
    }

    public static int ClampInt(int value, int min, int max)
    {
        return value < min ? min : (value > max ? max : value);
    }

    public static int SignInt(int value)
    {
        return value > 0 ? 1 : (value < 0 ? -1 : 0);
    }

    public static double MinDouble(double a, double b)
    {
        return a < b ? a : b;
    }

    public static double MaxDouble(double a, double b)
    {
        return a > b ? a : b;
    }

    public static double AbsDouble(double a)
    {
        return a < 0 ? -a : a;
    }

    public static bool ParseBool(string arg)
    {
        return Hub.ParseBool(arg);
    }

    public static float ParseFloat(string s)
    {
        // Throws on text that is not a number.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    // Fisher-Yates
    public static void Shuffle(Random rng, int[] array)
    {
        for (int i = array.Length - 1; i > 0; i--)
        {
            // Next(i + 1) gives 0 to i inclusive, so an element may stay put, which keeps every
            // order equally likely.
            int j = rng.Next(i + 1);
            int tmp = array[i];
            array[i] = array[j];
            array[j] = tmp;
        }
    }
}
