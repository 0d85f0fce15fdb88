using System;
using System.Globalization;

/// <summary>
/// The game's whole numbers that outgrow a long (money, income, damage). A reference type, so rows
/// hold it as an object and costs use it as an IClipNumeric.
/// </summary>
public class BigInteger : IClipNumeric
{
    private System.Numerics.BigInteger _value;

    public BigInteger()
    {
    }

    public BigInteger(long value)
    {
        _value = value;
    }

    public BigInteger(ulong value)
    {
        _value = value;
    }

    // Plain digits, or a decimal or exponent form ("1.5E+20") whose fraction is dropped; null is 0.
    public BigInteger(string value)
    {
        _value = Parse(value);
    }

    // Any other value JSON, a row cast or a cost hands over: long, double, string, another number.
    public BigInteger(object value)
    {
        BigInteger other = value as BigInteger;
        _value = other != null ? other._value : Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
    }

    private static System.Numerics.BigInteger Parse(string s)
    {
        System.Numerics.BigInteger v;
        if (string.IsNullOrEmpty(s))
            return System.Numerics.BigInteger.Zero;
        if (System.Numerics.BigInteger.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
            return v;
        return new System.Numerics.BigInteger(Math.Truncate(double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture)));
    }

    private static BigInteger Of(System.Numerics.BigInteger value)
    {
        BigInteger b = new BigInteger();
        b._value = value;
        return b;
    }

    private static System.Numerics.BigInteger ValueOf(object other)
    {
        return new BigInteger(other)._value;
    }

    public static implicit operator BigInteger(int value)
    {
        return new BigInteger((long)value);
    }

    public static implicit operator BigInteger(ulong value)
    {
        return new BigInteger(value);
    }

    public static BigInteger operator +(BigInteger a, BigInteger b)
    {
        return Of(a._value + b._value);
    }

    public static BigInteger operator *(BigInteger a, BigInteger b)
    {
        return Of(a._value * b._value);
    }

    // Whole division: 7 / 2 gives 3.
    public static BigInteger operator /(BigInteger a, BigInteger b)
    {
        return Of(a._value / b._value);
    }

    public static long ToInt64(BigInteger value)
    {
        return (long)value._value;
    }

    public static ulong ToUInt64(BigInteger value)
    {
        return (ulong)value._value;
    }

    public override IClipNumeric round(Rounding rounding)
    {
        return this;
    }

    public override float asPercentOf(IClipNumeric other)
    {
        System.Numerics.BigInteger o = ValueOf(other);
        return o.IsZero ? 1f : (float)((double)_value / (double)o);
    }

    public override int dividedByToInt(IClipNumeric other)
    {
        System.Numerics.BigInteger o = ValueOf(other);
        return o.IsZero ? int.MaxValue : (int)System.Numerics.BigInteger.Min(_value / o, int.MaxValue);
    }

    protected override IClipNumeric add(IClipNumeric other)
    {
        return Of(_value + ValueOf(other));
    }

    protected override IClipNumeric subtract(IClipNumeric other)
    {
        return Of(_value - ValueOf(other));
    }

    public override int CompareTo(object other)
    {
        return _value.CompareTo(ValueOf(other));
    }

    public override bool Equals(object other)
    {
        return other is BigInteger && _value == ((BigInteger)other)._value;
    }

    public override int GetHashCode()
    {
        return _value.GetHashCode();
    }

    // The plain integer digits, e.g. "1500000".
    public override string ToString()
    {
        return _value.ToString(CultureInfo.InvariantCulture);
    }
}
