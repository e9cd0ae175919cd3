/*
 * Bitwise, negation, shift and comparison operations on StackValue operands, each choosing its
 * arithmetic from the operands' type codes. The binary bitwise operations take one common type
 * code from MergeTypeCodes. The unary operations and the shifts look at the first operand's own
 * type code. Any type that is not handled throws InvalidOperationException. CompareValues reduces
 * every result to -1, 0 or 1.
 */
using System;

public partial class ArgumentBinder
{
    private StackValue BitwiseXor(StackValue left, StackValue right)
    {
        // Only the Int32, Int64, Single and Double codes produced by MergeTypeCodes are handled;
        // any other code throws.
        switch (MergeTypeCodes(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.ToInt322() ^ right.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(left.ToInt642() ^ right.ToInt642());
            case TypeCode.Single:
                // Floating operands are not combined bit by bit: the result depends only on
                // pointer size. It is NaN when IntPtr.Size is 4 and 0 otherwise, so 1.5f ^ 2f
                // gives NaN in a 32-bit process.
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    private StackValue BitwiseOr(StackValue left, StackValue right)
    {
        // Dispatch and floating results match BitwiseXor; only the integer operator differs.
        switch (MergeTypeCodes(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.ToInt322() | right.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(left.ToInt642() | right.ToInt642());
            case TypeCode.Single:
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    private StackValue BitwiseAnd(StackValue left, StackValue right)
    {
        // Dispatch and floating results match BitwiseXor; only the integer operator differs.
        switch (MergeTypeCodes(left, right))
        {
            case TypeCode.Int32:
                return new Int32Value(left.ToInt322() & right.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(left.ToInt642() & right.ToInt642());
            case TypeCode.Single:
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// isUnsigned selects an unsigned comparison for integers, and defaultResult is returned when
    /// no branch below matches a type.
    /// </summary>
    private int CompareValues(StackValue left, StackValue right, bool isUnsigned, int defaultResult)
    {
        var result = defaultResult;
        var leftType = left.GetTypeCode();
        var rightType = right.GetTypeCode();
        // If either side is an object, the values from ToObject are compared with ==. The result
        // is 0 when they are equal, -1 whenever right is non-null, and 1 otherwise. Two distinct
        // non-null objects therefore give -1 in either order.
        if (leftType == TypeCode.Object || rightType == TypeCode.Object)
        {
            var leftValue = left.ToObject();
            var rightValue = right.ToObject();
            if (leftValue == rightValue)
                return 0;
            if (rightValue != null)
                return -1;
            return 1;
        }

        // Precedence runs Double, Single, Int64, Int32, so an Int32 compared with a Double
        // compares as doubles. If no branch matches, result keeps defaultResult.
        if (leftType == TypeCode.Double || rightType == TypeCode.Double)
        {
            // double.CompareTo orders NaN below every number and equal to NaN, so NaN operands
            // still yield a value here rather than defaultResult.
            result = left.ToDouble().CompareTo(right.ToDouble());
        }
        else if (leftType == TypeCode.Single || rightType == TypeCode.Single)
        {
            result = left.ToSingle().CompareTo(right.ToSingle());
        }
        else if (leftType == TypeCode.Int64 || rightType == TypeCode.Int64)
        {
            // When isUnsigned is set, negative values compare as large unsigned numbers, so -1 is
            // greater than 1.
            if (isUnsigned)
                result = left.ToUInt64().CompareTo(right.ToUInt64());
            else
                result = left.ToInt642().CompareTo(right.ToInt642());
        }
        else if (leftType == TypeCode.Int32 || rightType == TypeCode.Int32)
        {
            if (isUnsigned)
                result = left.ToUInt32().CompareTo(right.ToUInt32());
            else
                result = left.ToInt322().CompareTo(right.ToInt322());
        }

        // The clamp also applies to defaultResult, so a defaultResult of 5 is returned as 1.
        if (result < 0)
            result = -1;
        else if (result > 0)
            result = 1;
        return result;
    }

    private StackValue BitwiseNot(StackValue value)
    {
        var typeCode = value.GetTypeCode();
        // Only the integer types can be complemented; Single, Double and everything else throw.
        if (typeCode == TypeCode.Int32)
        {
            return new Int32Value(~value.ToInt322());
        }

        if (typeCode == TypeCode.Int64)
        {
            return new Int64Value(~value.ToInt642());
        }

        throw new InvalidOperationException();
    }

    private StackValue Negate(StackValue value)
    {
        switch (value.GetTypeCode())
        {
            case TypeCode.Int32:
            {
                return new Int32Value(-value.ToInt322());
            }
            case TypeCode.Int64:
            {
                return new Int64Value(-value.ToInt642());
            }
            case TypeCode.Single:
            {
                return new FloatValue(-value.ToSingle());
            }
            case TypeCode.Double:
            {
                return new DoubleValue(-value.ToDouble());
            }
        }

        throw new InvalidOperationException();
    }

    private StackValue ShiftRight(StackValue value, StackValue count, bool isUnsigned)
    {
        var typeCode = value.GetTypeCode();
        if (typeCode == TypeCode.Int32)
        {
            // The count keeps only its low five bits, so a count of 33 shifts by 1. The unsigned
            // path reads the bits as uint so zeros fill from the top: -8 gives 0x7FFFFFFC, while
            // the signed path gives -4.
            if (isUnsigned)
                return new Int32Value((int)(value.ToUInt32() >> (count.ToInt322() & 0x1F)));
            return new Int32Value(value.ToInt322() >> (count.ToInt322() & 0x1F));
        }

        if (typeCode == TypeCode.Int64)
        {
            // 64-bit values mask the count to six bits, so a count of 65 shifts by 1.
            if (isUnsigned)
                return new Int64Value((long)(value.ToUInt64() >> (count.ToInt322() & 0x3F)));
            return new Int64Value(value.ToInt642() >> (count.ToInt322() & 0x3F));
        }

        throw new InvalidOperationException();
    }

    private StackValue ShiftLeft(StackValue value, StackValue count)
    {
        switch (value.GetTypeCode())
        {
            case TypeCode.Int32:
                // A left shift gives the same bits for signed and unsigned values, so no flag is
                // needed; counts are masked as in ShiftRight.
                return new Int32Value(value.ToInt322() << (count.ToInt322() & 0x1F));
            case TypeCode.Int64:
                return new Int64Value(value.ToInt642() << (count.ToInt322() & 0x3F));
        }

        throw new InvalidOperationException();
    }
}
