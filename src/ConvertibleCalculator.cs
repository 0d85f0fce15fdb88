using System;
using UnityEngine;

/// <summary>
/// This class can be used to perform mathematical operations in generic types.
/// </summary>
public class ConvertibleCalculator
{
    /// <summary>
    /// Adds two values of type T, where T is IConvertible.
    /// </summary>
    /// <param name="a">A value of type T to use as the left-hand operand of the operation.</param>
    /// <param name="b">A value of type T to use as the right-hand operand of the operation.</param>
    /// <returns>The result of adding a and b.</returns>
    public static T Add<T>(T a, T b) where T : IConvertible
    {
        // Each branch widens to a concrete type, does the operation, then converts back to T. Only
        // ulong, double, float and int are handled.
        if (typeof(T) == typeof(ulong))
        {
            ulong a1 = Convert.ToUInt64(a);
            ulong a2 = Convert.ToUInt64(b);
            // Wraps silently on overflow unless the project compiles checked arithmetic.
            return (T)Convert.ChangeType(a1 + a2, typeof(T));
        }
        else if (typeof(T) == typeof(double))
        {
            double a1 = Convert.ToDouble(a);
            double a2 = Convert.ToDouble(b);
            return (T)Convert.ChangeType(a1 + a2, typeof(T));
        }
        else if (typeof(T) == typeof(float))
        {
            // The float operands are held as double, so the sum is computed at double precision
            // before ChangeType narrows it back.
            double a1 = Convert.ToSingle(a);
            double a2 = Convert.ToSingle(b);
            return (T)Convert.ChangeType(a1 + a2, typeof(T));
        }
        else if (typeof(T) == typeof(int))
        {
            int a1 = Convert.ToInt32(a);
            int a2 = Convert.ToInt32(b);
            return (T)Convert.ChangeType(a1 + a2, typeof(T));
        }
        else
        {
            Debug.LogError("OPERATION NEEDS TO BE IMPLEMENTED!");
            // Unsupported types log an error and return zero; for a type that cannot take zero,
            // ChangeType throws instead.
            return (T)Convert.ChangeType(0, typeof(T));
        }
    }

    /// <summary>
    /// Subtracts two values of type T, where T is IConvertible.
    /// </summary>
    /// <param name="a">A value of type T to use as the left-hand operand of the operation.</param>
    /// <param name="b">A value of type T to use as the right-hand operand of the operation.</param>
    /// <returns>The result of subtracting a and b.</returns>
    public static T Subtract<T>(T a, T b) where T : IConvertible
    {
        if (typeof(T) == typeof(ulong))
        {
            ulong a1 = Convert.ToUInt64(a);
            ulong a2 = Convert.ToUInt64(b);
            // ulong subtraction wraps if b is greater than a: 3 - 5 gives 18446744073709551614.
            return (T)Convert.ChangeType(a1 - a2, typeof(T));
        }
        else if (typeof(T) == typeof(double))
        {
            double a1 = Convert.ToDouble(a);
            double a2 = Convert.ToDouble(b);
            return (T)Convert.ChangeType(a1 - a2, typeof(T));
        }
        else if (typeof(T) == typeof(float))
        {
            double a1 = Convert.ToSingle(a);
            double a2 = Convert.ToSingle(b);
            return (T)Convert.ChangeType(a1 - a2, typeof(T));
        }
        else if (typeof(T) == typeof(int))
        {
            int a1 = Convert.ToInt32(a);
            int a2 = Convert.ToInt32(b);
            return (T)Convert.ChangeType(a1 - a2, typeof(T));
        }
        else
        {
            Debug.LogError("OPERATION NEEDS TO BE IMPLEMENTED!");
            return (T)Convert.ChangeType(0, typeof(T));
        }
    }

    /// <summary>
    /// Multiplies two values of type T, where T is IConvertible.
    /// </summary>
    /// <param name="a">A value of type T to use as the left-hand operand of the operation.</param>
    /// <param name="b">A value of type T to use as the right-hand operand of the operation.</param>
    /// <returns>The result of multiplying a by b.</returns>
    public static T Multiply<T>(T a, T b) where T : IConvertible
    {
        if (typeof(T) == typeof(ulong))
        {
            ulong a1 = Convert.ToUInt64(a);
            ulong a2 = Convert.ToUInt64(b);
            return (T)Convert.ChangeType(a1 * a2, typeof(T));
        }
        else if (typeof(T) == typeof(double))
        {
            double a1 = Convert.ToDouble(a);
            double a2 = Convert.ToDouble(b);
            return (T)Convert.ChangeType(a1 * a2, typeof(T));
        }
        else if (typeof(T) == typeof(float))
        {
            double a1 = Convert.ToSingle(a);
            double a2 = Convert.ToSingle(b);
            return (T)Convert.ChangeType(a1 * a2, typeof(T));
        }
        else if (typeof(T) == typeof(int))
        {
            int a1 = Convert.ToInt32(a);
            int a2 = Convert.ToInt32(b);
            return (T)Convert.ChangeType(a1 * a2, typeof(T));
        }
        else
        {
            Debug.LogError("OPERATION NEEDS TO BE IMPLEMENTED!");
            return (T)Convert.ChangeType(0, typeof(T));
        }
    }

    /// <summary>
    /// Dividss two values of type T, where T is IConvertible.
    /// </summary>
    /// <param name="a">A value of type T to use as the left-hand operand of the operation.</param>
    /// <param name="b">A value of type T to use as the right-hand operand of the operation.</param>
    /// <returns>The result of dividing a by b.</returns>
    public static T Divide<T>(T a, T b) where T : IConvertible
    {
        if (typeof(T) == typeof(ulong))
        {
            ulong a1 = Convert.ToUInt64(a);
            ulong a2 = Convert.ToUInt64(b);
            // Integer division truncates, so 7 / 2 gives 3; a zero divisor throws for ulong and
            // int, while double and float give infinity or NaN.
            return (T)Convert.ChangeType(a1 / a2, typeof(T));
        }
        else if (typeof(T) == typeof(double))
        {
            double a1 = Convert.ToDouble(a);
            double a2 = Convert.ToDouble(b);
            return (T)Convert.ChangeType(a1 / a2, typeof(T));
        }
        else if (typeof(T) == typeof(float))
        {
            double a1 = Convert.ToSingle(a);
            double a2 = Convert.ToSingle(b);
            return (T)Convert.ChangeType(a1 / a2, typeof(T));
        }
        else if (typeof(T) == typeof(int))
        {
            int a1 = Convert.ToInt32(a);
            int a2 = Convert.ToInt32(b);
            return (T)Convert.ChangeType(a1 / a2, typeof(T));
        }
        else
        {
            Debug.LogError("OPERATION NEEDS TO BE IMPLEMENTED!");
            return (T)Convert.ChangeType(0, typeof(T));
        }
    }

    /// <summary>
    /// Exponentiates one number by an exponent, where T is IConvertible.
    /// </summary>
    /// <param name="a">A value of type T to use as the base of the operation.</param>
    /// <param name="b">A double to use as the exponent.</param>
    /// <returns>The result of a raised to b.</returns>
    public static T Pow<T>(T a, double b) where T : IConvertible
    {
        if (typeof(T) == typeof(ulong) || typeof(T) == typeof(double)
            || typeof(T) == typeof(float) || typeof(T) == typeof(int))
        {
            double a1 = Convert.ToDouble(a);
            // ChangeType rounds to the nearest integer for int and ulong, so 2 ^ 0.5 = 1.414
            // becomes 1; values out of range throw.
            return (T)Convert.ChangeType(Math.Pow(a1, b), typeof(T));
        }
        Debug.LogError("OPERATION NEEDS TO BE IMPLEMENTED!");
        return (T)Convert.ChangeType(0, typeof(T));
    }

    /// <summary>
    /// Exponentiates one number by an exponent, where T is IConvertible.
    /// </summary>
    /// <param name="a">A value of type T to use as the base of the operation.</param>
    /// <param name="b">A value of type T to use as the exponent.</param>
    /// <returns>The result of a raised to b.</returns>
    public static T Pow<T>(T a, T b) where T : IConvertible
    {
        if (typeof(T) == typeof(ulong) || typeof(T) == typeof(double)
            || typeof(T) == typeof(float) || typeof(T) == typeof(int))
        {
            double a1 = Convert.ToDouble(a);
            double b1 = Convert.ToDouble(b);
            return (T)Convert.ChangeType(Math.Pow(a1, b1), typeof(T));
        }
        Debug.LogError("OPERATION NEEDS TO BE IMPLEMENTED!");
        return (T)Convert.ChangeType(0, typeof(T));
    }

    /// <summary>
    /// Returns zero as the IConvertible type T.
    /// </summary>
    /// <typeparam name="T">The IConvertible-derived type to get zero as.</typeparam>
    /// <returns>Zero as type T, where T is IConvertible.</returns>
    public static T Zero<T>()
    {
        // No IConvertible constraint here, so T must still accept conversion from int or
        // ChangeType throws.
        return (T)Convert.ChangeType(0, typeof(T));
    }

    /// <summary>
    /// Compares whether a is greater than b.
    /// </summary>
    /// <typeparam name="T">A type that implements IConvertible and IComparable.</typeparam>
    /// <param name="a">A value of type T to use as the left operand in the operation.</param>
    /// <param name="b">A value of type T to use as the right operand in the operation.</param>
    /// <returns>True if a is greater than b; otherwise false.</returns>
    public static bool IsGreaterThan<T>(T a, T b) where T : IConvertible
    {
        // T is only constrained to IConvertible; a T that is not IComparable gives null here and
        // CompareTo throws.
        IComparable temp = a as IComparable;
        IComparable temp1 = b as IComparable;

        return temp.CompareTo(temp1) > 0;
    }

    /// <summary>
    /// Compares whether a is greater than or equal to b.
    /// </summary>
    /// <typeparam name="T">A type that implements IConvertible and IComparable.</typeparam>
    /// <param name="a">A value of type T to use as the left operand in the operation.</param>
    /// <param name="b">A value of type T to use as the right operand in the operation.</param>
    /// <returns>True if a is greater than or equal to b; otherwise false.</returns>
    public static bool IsGreaterThanOrEqualTo<T>(T a, T b) where T : IConvertible
    {
        IComparable temp = a as IComparable;
        IComparable temp1 = b as IComparable;

        return temp.CompareTo(temp1) >= 0;
    }

    /// <summary>
    /// Compares whether a is equal to b.
    /// </summary>
    /// <typeparam name="T">A type that implements IConvertible and IComparable.</typeparam>
    /// <param name="a">A value of type T to use as the left operand in the operation.</param>
    /// <param name="b">A value of type T to use as the right operand in the operation.</param>
    /// <returns>True if a is equal to b; otherwise false.</returns>
    public static bool IsEqualTo<T>(T a, T b) where T : IConvertible
    {
        IComparable temp = a as IComparable;
        IComparable temp1 = b as IComparable;

        return temp.CompareTo(temp1) == 0;
    }

    /// <summary>
    /// Compares whether a is less than b.
    /// </summary>
    /// <typeparam name="T">A type that implements IConvertible and IComparable.</typeparam>
    /// <param name="a">A value of type T to use as the left operand in the operation.</param>
    /// <param name="b">A value of type T to use as the right operand in the operation.</param>
    /// <returns>True if a is less than b; otherwise false.</returns>
    public static bool IsLessThan<T>(T a, T b) where T : IConvertible
    {
        IComparable temp = a as IComparable;
        IComparable temp1 = b as IComparable;

        return temp.CompareTo(temp1) < 0;
    }

    /// <summary>
    /// Compares whether a is less than or equal to b.
    /// </summary>
    /// <typeparam name="T">A type that implements IConvertible and IComparable.</typeparam>
    /// <param name="a">A value of type T to use as the left operand in the operation.</param>
    /// <param name="b">A value of type T to use as the right operand in the operation.</param>
    /// <returns>True if a is less than or equal to b; otherwise false.</returns>
    public static bool IsLessThanOrEqualTo<T>(T a, T b) where T : IConvertible
    {
        IComparable temp = a as IComparable;
        IComparable temp1 = b as IComparable;

        return temp.CompareTo(temp1) <= 0;
    }
}
