/*
 * Performs bitwise, comparison, negation and shift operations on Operand values and wraps each
 * result in a new Int32Value, Int64Value, SingleValue or DoubleValue. The binary bitwise methods
 * pick the arithmetic from the type code that ResolveBinaryType returns for both operands.
 * Negation, bitwise not and the shifts go only by the left or single operand's own type code. The
 * comparison widens both sides to the wider of their two types, in the order Double, Single,
 * Int64, Int32. Type codes outside a method's cases raise InvalidOperationException, and the
 * methods keep no state between calls.
 */
using System;

public partial class BinaryOperations {

    private BinaryOperations.Operand ApplyXor(BinaryOperations.Operand left, BinaryOperations.Operand right) {
        switch (ResolveBinaryType(left, right)) {
            case System.TypeCode.Int32:
                // Both operands are read at the resolved width, so a mixed Int32/Int64 pair
                // resolving to Int64 is XORed on 64 bits.
                return new BinaryOperations.Int32Value(left.ToInt32() ^ right.ToInt32());
            case System.TypeCode.Int64:
                return new BinaryOperations.Int64Value(left.ToInt642() ^ right.ToInt642());
            case System.TypeCode.Single:
                return new BinaryOperations.SingleValue(System.IntPtr.Size == 4 ? float.NaN : 0f);
            case System.TypeCode.Double:
                return new BinaryOperations.DoubleValue(System.IntPtr.Size == 4 ? double.NaN : 0d);
        }
        throw new System.InvalidOperationException();
    }

    private BinaryOperations.Operand ApplyOr(BinaryOperations.Operand left, BinaryOperations.Operand right) {
        switch (ResolveBinaryType(left, right)) {
            case System.TypeCode.Int32:
                return new BinaryOperations.Int32Value(left.ToInt32() | right.ToInt32());
            case System.TypeCode.Int64:
                return new BinaryOperations.Int64Value(left.ToInt642() | right.ToInt642());
            case System.TypeCode.Single:
                return new BinaryOperations.SingleValue(System.IntPtr.Size == 4 ? float.NaN : 0f);
            case System.TypeCode.Double:
                return new BinaryOperations.DoubleValue(System.IntPtr.Size == 4 ? double.NaN : 0d);
        }
        throw new System.InvalidOperationException();
    }

    private BinaryOperations.Operand ApplyAnd(BinaryOperations.Operand left, BinaryOperations.Operand right) {
        switch (ResolveBinaryType(left, right)) {
            case System.TypeCode.Int32:
                return new BinaryOperations.Int32Value(left.ToInt32() & right.ToInt32());
            case System.TypeCode.Int64:
                return new BinaryOperations.Int64Value(left.ToInt642() & right.ToInt642());
            case System.TypeCode.Single:
                return new BinaryOperations.SingleValue(System.IntPtr.Size == 4 ? float.NaN : 0f);
            case System.TypeCode.Double:
                return new BinaryOperations.DoubleValue(System.IntPtr.Size == 4 ? double.NaN : 0d);
        }
        throw new System.InvalidOperationException();
    }

    /// <summary>
    /// Returns -1, 0 or 1. If neither type code falls in the handled set, it returns defaultResult
    /// unchanged, so callers choose the answer for unordered types.
    /// </summary>
    private int CompareOperands(BinaryOperations.Operand left, BinaryOperations.Operand right, bool isUnsigned, int defaultResult) {
        int result = defaultResult;
        System.TypeCode leftType = left.GetTypeCode();
        System.TypeCode rightType = right.GetTypeCode();
        if (leftType == System.TypeCode.Object || rightType == System.TypeCode.Object) {
            object leftValue = left.GetValue();
            object rightValue = right.GetValue();
            // With an Object operand the values are compared with == on object, which is reference
            // identity, not value equality.
            if (leftValue == rightValue) {
                return 0;
            }
            if (rightValue != null) {
                return -1;
            }
            return 1;
        }
        // The branch order sets the promotion: an Int32 compared with a Double is compared as
        // doubles, and Int64 with Int32 is compared as Int64.
        if (leftType == System.TypeCode.Double || rightType == System.TypeCode.Double) {
            result = left.ToDouble().CompareTo(right.ToDouble());
        } else if (leftType == System.TypeCode.Single || rightType == System.TypeCode.Single) {
            result = left.ToSingle().CompareTo(right.ToSingle());
        } else if (leftType == System.TypeCode.Int64 || rightType == System.TypeCode.Int64) {
            if (!isUnsigned) {
                result = left.ToInt642().CompareTo(right.ToInt642());
            } else {
                // The unsigned path reinterprets the bits, so -1 (all ones) compares greater than
                // 1 here, while the signed path gives the opposite.
                result = left.ToUInt64().CompareTo(right.ToUInt64());
            }
        } else if (leftType == System.TypeCode.Int32 || rightType == System.TypeCode.Int32) {
            if (!isUnsigned) {
                result = left.ToInt32().CompareTo(right.ToInt32());
            } else {
                result = left.ToUInt32().CompareTo(right.ToUInt32());
            }
        }
        // CompareTo may return any negative or positive number, so the result is clamped to
        // exactly -1 or 1.
        if (result < 0) {
            result = -1;
        } else if (result > 0) {
            result = 1;
        }
        return result;
    }

    private BinaryOperations.Operand ApplyBitwiseNot(BinaryOperations.Operand value) {
        System.TypeCode type = value.GetTypeCode();
        if (type == System.TypeCode.Int32) {
            return new BinaryOperations.Int32Value(~value.ToInt32());
        }
        if (type == System.TypeCode.Int64) {
            return new BinaryOperations.Int64Value(~value.ToInt642());
        }
        throw new System.InvalidOperationException();
    }

    private BinaryOperations.Operand ApplyNegate(BinaryOperations.Operand value) {
        switch (value.GetTypeCode()) {
            case System.TypeCode.Int32:
                // Negation runs in the default unchecked context, so int.MinValue negates to
                // itself rather than throwing.
                return new BinaryOperations.Int32Value(-value.ToInt32());
            case System.TypeCode.Int64:
                return new BinaryOperations.Int64Value(-value.ToInt642());
            case System.TypeCode.Single:
                return new BinaryOperations.SingleValue(-value.ToSingle());
            case System.TypeCode.Double:
                return new BinaryOperations.DoubleValue(-value.ToDouble());
        }
        throw new System.InvalidOperationException();
    }

    private BinaryOperations.Operand ApplyShiftRight(BinaryOperations.Operand left, BinaryOperations.Operand right, bool isUnsigned) {
        System.TypeCode type = left.GetTypeCode();
        if (type == System.TypeCode.Int32) {
            if (isUnsigned) {
                // Reading the value as uint fills the vacated high bits with zeros. For example,
                // -8 shifted by 1 gives 0x7FFFFFFC here, but -4 on the signed path below. The
                // count is masked to 0..31, so a shift of 33 acts as 1.
                uint shifted = left.ToUInt32() >> (right.ToInt32() & 31);
                return new BinaryOperations.Int32Value((int)shifted);
            }
            return new BinaryOperations.Int32Value(left.ToInt32() >> (right.ToInt32() & 31));
        }
        if (type == System.TypeCode.Int64) {
            if (isUnsigned) {
                // The shift count is always read with ToInt32, even for a 64-bit left operand.
                // Masking with 63 keeps it in 0..63.
                ulong shifted = left.ToUInt64() >> (right.ToInt32() & 63);
                return new BinaryOperations.Int64Value((long)shifted);
            }
            return new BinaryOperations.Int64Value(left.ToInt642() >> (right.ToInt32() & 63));
        }
        throw new System.InvalidOperationException();
    }

    private BinaryOperations.Operand ApplyShiftLeft(BinaryOperations.Operand left, BinaryOperations.Operand right) {
        System.TypeCode type = left.GetTypeCode();
        if (type == System.TypeCode.Int32) {
            // Masking the count keeps the shift in range: shifting 1 by 32 masks to 0 and yields
            // 1, not 0.
            return new BinaryOperations.Int32Value(left.ToInt32() << (right.ToInt32() & 31));
        }
        if (type == System.TypeCode.Int64) {
            return new BinaryOperations.Int64Value(left.ToInt642() << (right.ToInt32() & 63));
        }
        throw new System.InvalidOperationException();
    }
}
