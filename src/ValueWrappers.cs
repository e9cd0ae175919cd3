/*
 * Implements bitwise, shift, negation and comparison operations on wrapped operands, each
 * dispatching on the operands' type code and returning a new wrapper of the matching width. The
 * binary bitwise operations take their type from ResolveTypeCode on both operands. The unary and
 * shift operations switch on the first operand's type code alone, and Compare chooses the widest
 * numeric type either side has. Type codes with no handled case throw InvalidOperationException.
 */
using System;

public partial class ValueWrappers
{
    private Operand Xor(Operand left, Operand right)
    {
        // Single and Double do not compute a bitwise result: they give NaN when IntPtr.Size is 4
        // and zero otherwise, so the answer depends on the process's pointer size.
        switch (ResolveTypeCode(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.ToInt322() ^ right.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(left.ToInt642() ^ right.ToInt642());
            case TypeCode.Single:
                return new SingleValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    private Operand Or(Operand left, Operand right)
    {
        switch (ResolveTypeCode(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.ToInt322() | right.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(left.ToInt642() | right.ToInt642());
            case TypeCode.Single:
                return new SingleValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    private Operand And(Operand left, Operand right)
    {
        switch (ResolveTypeCode(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.ToInt322() & right.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(left.ToInt642() & right.ToInt642());
            case TypeCode.Single:
                return new SingleValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Returns -1, 0 or 1. For numbers it compares in the widest type present, checking Double,
    /// then Single, then Int64, then Int32, and uses isUnsigned only for the integer widths.
    /// </summary>
    private int Compare(Operand left, Operand right, bool isUnsigned, int fallback)
    {
        TypeCode leftType = left.GetTypeCode();
        TypeCode rightType = right.GetTypeCode();

        // With an Object operand, values are compared by reference, so two separately boxed equal
        // values are unequal. Unequal values give -1 when the right value is non-null, else 1.
        if (leftType == TypeCode.Object || rightType == TypeCode.Object)
        {
            object leftValue = left.GetValue();
            object rightValue = right.GetValue();
            if (leftValue == rightValue)
            {
                return 0;
            }
            if (rightValue != null)
            {
                return -1;
            }
            return 1;
        }

        int result;
        if (leftType == TypeCode.Double || rightType == TypeCode.Double)
        {
            // Under CompareTo, NaN sorts below every number and equals itself, so comparing NaN
            // with 1.0 yields -1.
            result = left.ToDouble().CompareTo(right.ToDouble());
        }
        else if (leftType == TypeCode.Single || rightType == TypeCode.Single)
        {
            result = left.ToSingle().CompareTo(right.ToSingle());
        }
        else if (leftType == TypeCode.Int64 || rightType == TypeCode.Int64)
        {
            if (!isUnsigned)
            {
                result = left.ToInt642().CompareTo(right.ToInt642());
            }
            else
            {
                // Reinterpreting as unsigned changes the order of negatives: -1 becomes
                // 0xFFFFFFFFFFFFFFFF and compares greater than 1.
                result = left.ToUInt64().CompareTo(right.ToUInt64());
            }
        }
        else if (leftType == TypeCode.Int32 || rightType == TypeCode.Int32)
        {
            if (!isUnsigned)
            {
                result = left.ToInt322().CompareTo(right.ToInt322());
            }
            else
            {
                result = left.ToUInt32().CompareTo(right.ToUInt32());
            }
        }
        else
        {
            // Used only when neither type code is Double, Single, Int64 or Int32, so the caller
            // decides the result for unhandled types.
            result = fallback;
        }

        // CompareTo may return any magnitude, so Sign reduces it to -1, 0 or 1.
        return Math.Sign(result);
    }

    private Operand Complement(Operand value)
    {
        switch (value.GetTypeCode())
        {
            case TypeCode.Int32:
                return new Int32Value(~value.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(~value.ToInt642());
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// In the default unchecked context, negating int.MinValue or long.MinValue wraps back to the
    /// same value.
    /// </summary>
    private Operand Negate(Operand value)
    {
        switch (value.GetTypeCode())
        {
            case TypeCode.Int32:
                return new Int32Value(-value.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(-value.ToInt642());
            case TypeCode.Single:
                return new SingleValue(-value.ToSingle());
            case TypeCode.Double:
                return new DoubleValue(-value.ToDouble());
            default:
                throw new InvalidOperationException();
        }
    }

    private Operand ShiftRight(Operand value, Operand shift, bool isUnsigned)
    {
        switch (value.GetTypeCode())
        {
            case TypeCode.Int32:
                if (isUnsigned)
                {
                    // Shifting as uint fills with zeros: -8 (0xFFFFFFF8) >> 1 gives 0x7FFFFFFC,
                    // whereas the signed path gives -4.
                    uint unsignedValue = value.ToUInt32();
                    // The shift count is masked to its low five bits, so a shift of 33 acts as a
                    // shift of 1.
                    return new Int32Value((int)(unsignedValue >> (shift.ToInt322() & 31)));
                }
                return new Int32Value(value.ToInt322() >> (shift.ToInt322() & 31));
            case TypeCode.Int64:
                if (isUnsigned)
                {
                    ulong unsignedValue = value.ToUInt64();
                    // Int64 masks the count to six bits, so a shift of 65 acts as 1. The count is
                    // always read through ToInt322, whatever the value's width.
                    return new Int64Value((long)(unsignedValue >> (shift.ToInt322() & 63)));
                }
                return new Int64Value(value.ToInt642() >> (shift.ToInt322() & 63));
            default:
                throw new InvalidOperationException();
        }
    }

    private Operand ShiftLeft(Operand value, Operand shift)
    {
        switch (value.GetTypeCode())
        {
            case TypeCode.Int32:
                // As in ShiftRight, the count is masked to the operand width, and bits shifted
                // past the top are discarded.
                return new Int32Value(value.ToInt322() << (shift.ToInt322() & 31));
            case TypeCode.Int64:
                return new Int64Value(value.ToInt642() << (shift.ToInt322() & 63));
            default:
                throw new InvalidOperationException();
        }
    }
}
