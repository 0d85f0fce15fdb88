using System;

/// <summary>
/// A number a cost is counted in (BigInteger, FloatNumeric). CostML works on it without knowing
/// the concrete type: adding, subtracting, comparing, rounding and ratios.
/// </summary>
public abstract class IClipNumeric : IComparable
{
    // None leaves the value as it is; it is the default of every cost.
    public enum Rounding { None, Ceil, Floor }

    public abstract IClipNumeric round(Rounding rounding);

    // This value as a fraction of other, e.g. 30 of 120 gives 0.25; a zero other gives 1.
    public abstract float asPercentOf(IClipNumeric other);

    // How many whole times other fits in this value; a zero other gives int.MaxValue.
    public abstract int dividedByToInt(IClipNumeric other);

    protected abstract IClipNumeric add(IClipNumeric other);

    protected abstract IClipNumeric subtract(IClipNumeric other);

    public abstract int CompareTo(object other);

    public static IClipNumeric operator +(IClipNumeric a, IClipNumeric b)
    {
        return a.add(b);
    }

    public static IClipNumeric operator -(IClipNumeric a, IClipNumeric b)
    {
        return a.subtract(b);
    }

    public static bool operator >=(IClipNumeric a, IClipNumeric b)
    {
        return a.CompareTo(b) >= 0;
    }

    public static bool operator <=(IClipNumeric a, IClipNumeric b)
    {
        return a.CompareTo(b) <= 0;
    }

    public static bool operator >(IClipNumeric a, IClipNumeric b)
    {
        return a.CompareTo(b) > 0;
    }

    public static bool operator <(IClipNumeric a, IClipNumeric b)
    {
        return a.CompareTo(b) < 0;
    }
}
