/*
 * A float-backed cost number: every operation first turns the other operand into a float through
 * the object constructor and returns a new FloatNumeric, so the receiver is never changed; round
 * with None hands back this same instance.
 */
using System;
using System.Globalization;

/// <summary>
/// A cost counted in a float (premium prices, rush costs, requirements): CostML&lt;FloatNumeric&gt;.
/// </summary>
public class FloatNumeric : IClipNumeric
{
    private float _value;

    // Any value JSON, a row or a cost hands over: int, long, double, string, another number.
    public FloatNumeric(object value)
    {
        // Another IClipNumeric is read back from its invariant text, so a BigInteger "1500000"
        // becomes 1500000f; anything else goes through Convert.ToSingle.
        _value = value is IClipNumeric ? float.Parse(value.ToString(), CultureInfo.InvariantCulture) : Convert.ToSingle(value, CultureInfo.InvariantCulture);
    }

    public float value
    {
        get
        {
            return _value;
        }
    }

    private static float ValueOf(IClipNumeric other)
    {
        return new FloatNumeric(other)._value;
    }

    public override IClipNumeric round(Rounding rounding)
    {
        // 2.1 gives 3 with Ceil and 2 with Floor; the double from Math is turned back to float by
        // the constructor.
        if (rounding == Rounding.Ceil)
            return new FloatNumeric(Math.Ceiling(_value));
        if (rounding == Rounding.Floor)
            return new FloatNumeric(Math.Floor(_value));
        return this;
    }

    public override float asPercentOf(IClipNumeric other)
    {
        float o = ValueOf(other);
        return o == 0 ? 1f : _value / o;
    }

    public override int dividedByToInt(IClipNumeric other)
    {
        float o = ValueOf(other);
        // Flooring before the cast: 7.5 over 2 is 3.75 and gives 3, and any quotient above
        // int.MaxValue is held at int.MaxValue.
        return o == 0 ? int.MaxValue : (int)Math.Min(Math.Floor(_value / o), int.MaxValue);
    }

    protected override IClipNumeric add(IClipNumeric other)
    {
        return new FloatNumeric(_value + ValueOf(other));
    }

    protected override IClipNumeric subtract(IClipNumeric other)
    {
        return new FloatNumeric(_value - ValueOf(other));
    }

    public override int CompareTo(object other)
    {
        return _value.CompareTo(new FloatNumeric(other)._value);
    }

    public override string ToString()
    {
        return _value.ToString(CultureInfo.InvariantCulture);
    }
}
