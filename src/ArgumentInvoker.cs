/*
 * Folds constant operands for bitwise, shift, negation and complement operations, and compares two
 * operands, with each method choosing its arithmetic from the operands' type codes. The binary
 * bitwise folds choose their case from GetBinaryTypeCode. The unary folds and shifts switch on a
 * single operand's type code. Every fold returns a new Int32Value, Int64Value, FloatValue or
 * DoubleValue and throws InvalidOperationException for any type it does not handle.
 */
using System;

public partial class ArgumentInvoker
{
    private Operand FoldOr(Operand left, Operand right)
    {
        switch (GetBinaryTypeCode(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.ToInt322() | right.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(left.ToInt642() | right.ToInt642());
            // For floating-point types the operands are not read at all: the result is NaN when
            // pointers are 4 bytes and zero otherwise.
            case TypeCode.Single:
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    private Operand FoldAnd(Operand left, Operand right)
    {
        switch (GetBinaryTypeCode(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.ToInt322() & right.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(left.ToInt642() & right.ToInt642());
            // As in FoldOr, floating-point results ignore both operands and depend only on the
            // pointer size.
            case TypeCode.Single:
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Returns only -1, 0 or 1, clamping whatever CompareTo produced; fallback is used when neither
    /// operand has a handled numeric type code.
    /// </summary>
    private int CompareOperands(Operand left, Operand right, bool isUnsigned, int fallback)
    {
        TypeCode leftType = left.GetTypeCode();
        TypeCode rightType = right.GetTypeCode();

        // If either side is an object, values are compared by reference: the same reference (or
        // both null) gives 0, otherwise -1 when right is non-null and 1 when it is null.
        if (leftType == TypeCode.Object || rightType == TypeCode.Object)
        {
            object leftValue = left.GetValue();
            object rightValue = right.GetValue();
            if (leftValue == rightValue)
            {
                return 0;
            }
            return rightValue != null ? -1 : 1;
        }

        int result;
        // The widest type wins, checked in the order Double, Single, Int64, Int32, so an Int32
        // compared with a Double is compared as doubles. Under CompareTo, NaN sorts below every
        // number and equals itself.
        if (leftType == TypeCode.Double || rightType == TypeCode.Double)
        {
            result = left.ToDouble().CompareTo(right.ToDouble());
        }
        else if (leftType == TypeCode.Single || rightType == TypeCode.Single)
        {
            result = left.ToSingle().CompareTo(right.ToSingle());
        }
        else if (leftType == TypeCode.Int64 || rightType == TypeCode.Int64)
        {
            // isUnsigned only affects the integer cases; floating-point comparisons ignore it.
            result = isUnsigned
                ? left.ToUInt64().CompareTo(right.ToUInt64())
                : left.ToInt642().CompareTo(right.ToInt642());
        }
        else if (leftType == TypeCode.Int32 || rightType == TypeCode.Int32)
        {
            result = isUnsigned
                ? left.ToUInt32().CompareTo(right.ToUInt32())
                : left.ToInt322().CompareTo(right.ToInt322());
        }
        else
        {
            result = fallback;
        }

        if (result < 0)
        {
            return -1;
        }
        if (result > 0)
        {
            return 1;
        }
        return result;
    }

    private Operand FoldComplement(Operand operand)
    {
        switch (operand.GetTypeCode())
        {
            case TypeCode.Int32:
                return new Int32Value(~operand.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(~operand.ToInt642());
            default:
                throw new InvalidOperationException();
        }
    }

    private Operand FoldNegate(Operand operand)
    {
        switch (operand.GetTypeCode())
        {
            case TypeCode.Int32:
                return new Int32Value(-operand.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(-operand.ToInt642());
            case TypeCode.Single:
                return new FloatValue(-operand.ToSingle());
            case TypeCode.Double:
                return new DoubleValue(-operand.ToDouble());
            default:
                throw new InvalidOperationException();
        }
    }

    private Operand FoldShiftRight(Operand value, Operand count, bool isUnsigned)
    {
        switch (value.GetTypeCode())
        {
            // The shift count is masked to the operand width, so a count of 33 on an Int32 shifts
            // by 33 & 31 = 1.
            case TypeCode.Int32:
                if (isUnsigned)
                {
                    // The unsigned path shifts the ToUInt32 value and casts the result back to
                    // int, while the signed path below shifts the int directly.
                    return new Int32Value((int)(value.ToUInt32() >> (count.ToInt322() & 31)));
                }
                return new Int32Value(value.ToInt322() >> (count.ToInt322() & 31));
            case TypeCode.Int64:
                if (isUnsigned)
                {
                    return new Int64Value((long)(value.ToUInt64() >> (count.ToInt322() & 63)));
                }
                return new Int64Value(value.ToInt642() >> (count.ToInt322() & 63));
            default:
                throw new InvalidOperationException();
        }
    }

    private Operand FoldShiftLeft(Operand value, Operand count)
    {
        switch (value.GetTypeCode())
        {
            case TypeCode.Int32:
                return new Int32Value(value.ToInt322() << (count.ToInt322() & 31));
            case TypeCode.Int64:
                // Int64 shifts mask the count with 63, so a count of 64 shifts by zero.
                return new Int64Value(value.ToInt642() << (count.ToInt322() & 63));
            default:
                throw new InvalidOperationException();
        }
    }
}
