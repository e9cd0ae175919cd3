/*
 * Implements bitwise, comparison, negation and shift operations on Operand values for an
 * arithmetic evaluator. Each method reads the operands' TypeCode and dispatches on it, either
 * directly or via ResolveCommonTypeCode for binary bitwise operators. It then converts the
 * operands with the matching To* accessor, computes with native C# operators and wraps the result
 * in a new IntValue, LongValue, FloatValue or DoubleValue. Unsupported type codes raise
 * InvalidOperationException, except in Compare, which falls back to a caller-supplied default.
 */
using System;

public partial class ArithmeticEvaluator
{
    /// <summary>
    /// The operand types are first reduced to one common TypeCode, so an Int32 paired with an Int64
    /// yields a LongValue. Any code other than the four handled ones throws.
    /// </summary>
    private Operand Xor(Operand left, Operand right)
    {
        switch (ResolveCommonTypeCode(left, right))
        {
            case TypeCode.Int32:
                return new IntValue(left.ToInt322() ^ right.ToInt322());
            case TypeCode.Int64:
                return new LongValue(left.ToInt642() ^ right.ToInt642());
            case TypeCode.Single:
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Follows the same dispatch as Xor, with | in place of ^.
    /// </summary>
    private Operand Or(Operand left, Operand right)
    {
        switch (ResolveCommonTypeCode(left, right))
        {
            case TypeCode.Int32:
                return new IntValue(left.ToInt322() | right.ToInt322());
            case TypeCode.Int64:
                return new LongValue(left.ToInt642() | right.ToInt642());
            case TypeCode.Single:
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Follows the same dispatch as Xor, with &amp; in place of ^.
    /// </summary>
    private Operand And(Operand left, Operand right)
    {
        switch (ResolveCommonTypeCode(left, right))
        {
            case TypeCode.Int32:
                return new IntValue(left.ToInt322() & right.ToInt322());
            case TypeCode.Int64:
                return new LongValue(left.ToInt642() & right.ToInt642());
            case TypeCode.Single:
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Returns -1, 0 or 1, except when neither operand is Double, Single, Int64, Int32 or Object;
    /// then defaultResult comes back unchanged. The widest type wins in the order Double, Single,
    /// Int64, Int32, so an Int32 compared with a Double is compared as doubles.
    /// </summary>
    private int Compare(Operand left, Operand right, bool isUnsigned, int defaultResult)
    {
        int result = defaultResult;
        TypeCode leftType = left.GetTypeCode();
        TypeCode rightType = right.GetTypeCode();

        if (leftType == TypeCode.Object || rightType == TypeCode.Object)
        {
            object leftObject = left.GetObject();
            object rightObject = right.GetObject();
            // For object operands, == is reference equality. Unequal references yield -1 when the
            // right object is non-null and 1 otherwise, so the left value itself never decides the
            // order.
            if (leftObject == rightObject)
            {
                return 0;
            }
            return rightObject != null ? -1 : 1;
        }

        if (leftType == TypeCode.Double || rightType == TypeCode.Double)
        {
            // double.CompareTo orders NaN below every number and equal to another NaN, so NaN
            // operands still produce a definite -1, 0 or 1.
            result = left.ToDouble().CompareTo(right.ToDouble());
        }
        else if (leftType == TypeCode.Single || rightType == TypeCode.Single)
        {
            result = left.ToSingle().CompareTo(right.ToSingle());
        }
        else if (leftType == TypeCode.Int64 || rightType == TypeCode.Int64)
        {
            if (isUnsigned)
            {
                result = left.ToUInt64().CompareTo(right.ToUInt64());
            }
            else
            {
                result = left.ToInt642().CompareTo(right.ToInt642());
            }
        }
        else if (leftType == TypeCode.Int32 || rightType == TypeCode.Int32)
        {
            if (isUnsigned)
            {
                result = left.ToUInt32().CompareTo(right.ToUInt32());
            }
            else
            {
                result = left.ToInt322().CompareTo(right.ToInt322());
            }
        }

        // Clamps any sign-carrying CompareTo result to exactly -1 or 1. For example, signed Int32
        // values 5 and -1 give a positive result, which becomes 1.
        if (result < 0)
        {
            result = -1;
        }
        else if (result > 0)
        {
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Only integer operands can be complemented; for Int32, ~0 gives -1. Floating-point operands
    /// throw.
    /// </summary>
    private Operand BitwiseNot(Operand value)
    {
        TypeCode typeCode = value.GetTypeCode();
        if (typeCode == TypeCode.Int32)
        {
            return new IntValue(~value.ToInt322());
        }
        if (typeCode == TypeCode.Int64)
        {
            return new LongValue(~value.ToInt642());
        }
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Preserves the operand's type, so a Single stays a FloatValue; other type codes throw.
    /// </summary>
    private Operand Negate(Operand value)
    {
        switch (value.GetTypeCode())
        {
            case TypeCode.Int32:
                return new IntValue(-value.ToInt322());
            case TypeCode.Int64:
                return new LongValue(-value.ToInt642());
            case TypeCode.Single:
                return new FloatValue(-value.ToSingle());
            case TypeCode.Double:
                return new DoubleValue(-value.ToDouble());
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// isUnsigned selects a logical, zero-filling shift on the unsigned form instead of an
    /// arithmetic, sign-extending one.
    /// </summary>
    private Operand ShiftRight(Operand value, Operand shift, bool isUnsigned)
    {
        TypeCode typeCode = value.GetTypeCode();
        if (typeCode == TypeCode.Int32)
        {
            if (isUnsigned)
            {
                uint unsignedValue = value.ToUInt32();
                // The shift count is masked to 0–31, so a count of 33 shifts by 1. As a uint,
                // 0xFFFFFFF8 >> 1 gives 0x7FFFFFFC, whereas signed -8 >> 1 gives -4.
                return new IntValue((int)(unsignedValue >> (shift.ToInt322() & 31)));
            }
            int signedValue = value.ToInt322();
            return new IntValue(signedValue >> (shift.ToInt322() & 31));
        }
        if (typeCode == TypeCode.Int64)
        {
            if (isUnsigned)
            {
                ulong unsignedValue = value.ToUInt64();
                // The 64-bit path masks the count to 0–63, so a count of 64 leaves the value
                // unchanged.
                return new LongValue((long)(unsignedValue >> (shift.ToInt322() & 63)));
            }
            long signedValue = value.ToInt642();
            return new LongValue(signedValue >> (shift.ToInt322() & 63));
        }
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Only the value's type picks 32- or 64-bit; the shift operand is always read as Int32.
    /// </summary>
    private Operand ShiftLeft(Operand value, Operand shift)
    {
        TypeCode typeCode = value.GetTypeCode();
        if (typeCode == TypeCode.Int32)
        {
            int intValue = value.ToInt322();
            // Bits shifted past the top are discarded; for example, 1 << 31 gives int.MinValue,
            // and a count of 32 masks to 0.
            return new IntValue(intValue << (shift.ToInt322() & 31));
        }
        if (typeCode == TypeCode.Int64)
        {
            long longValue = value.ToInt642();
            return new LongValue(longValue << (shift.ToInt322() & 63));
        }
        throw new InvalidOperationException();
    }
}
