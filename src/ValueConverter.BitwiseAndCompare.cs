/*
 * Carries out bitwise logic, comparison, negation and shifts on Operand values for ValueConverter.
 * Each method dispatches on a TypeCode and, apart from Compare, wraps its result in a new
 * Int32Value, Int64Value, FloatValue or DoubleValue. The binary bitwise operations pick that type
 * through GetBinaryTypeCode, while the unary operations and shifts switch on the first operand's
 * own type. Any unsupported type throws InvalidOperationException.
 */
using System;

public partial class ValueConverter {

	private Operand Xor(Operand left, Operand right) {
		switch (GetBinaryTypeCode(left, right)) {
			case TypeCode.Int32:
				return new Int32Value(left.ToInt32() ^ right.ToInt32());
			case TypeCode.Int64:
				return new Int64Value(left.ToInt64() ^ right.ToInt64());
			case TypeCode.Single:
				// For floating-point types no bits are combined: the result is NaN when
				// IntPtr.Size is 4 and zero otherwise, whatever the operands hold; Or and And
				// follow the same rule.
				return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
			case TypeCode.Double:
				return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
			default:
				throw new InvalidOperationException();
		}
	}

	private Operand Or(Operand left, Operand right) {
		switch (GetBinaryTypeCode(left, right)) {
			case TypeCode.Int32:
				return new Int32Value(left.ToInt32() | right.ToInt32());
			case TypeCode.Int64:
				return new Int64Value(left.ToInt64() | right.ToInt64());
			case TypeCode.Single:
				return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
			case TypeCode.Double:
				return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
			default:
				throw new InvalidOperationException();
		}
	}

	private Operand And(Operand left, Operand right) {
		switch (GetBinaryTypeCode(left, right)) {
			case TypeCode.Int32:
				return new Int32Value(left.ToInt32() & right.ToInt32());
			case TypeCode.Int64:
				return new Int64Value(left.ToInt64() & right.ToInt64());
			case TypeCode.Single:
				return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
			case TypeCode.Double:
				return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
			default:
				throw new InvalidOperationException();
		}
	}

	/// <summary>
	/// The types are tested from widest to narrowest, so an Int32 paired with an Int64 compares as
	/// Int64. The incoming result value survives only when no branch matches; its sign is then
	/// normalized like any other result.
	/// </summary>
	private int Compare(Operand left, Operand right, bool isUnsigned, int result) {
		TypeCode leftType = left.GetTypeCode();
		TypeCode rightType = right.GetTypeCode();

		// GetValue results are compared with object ==, which is reference equality. Identical
		// references or two nulls give 0. Otherwise the answer is -1 when the right value is
		// non-null and 1 when it is null.
		if (leftType == TypeCode.Object || rightType == TypeCode.Object) {
			object leftValue = left.GetValue();
			object rightValue = right.GetValue();
			if (leftValue == rightValue) {
				return 0;
			}
			return rightValue != null ? -1 : 1;
		}

		if (leftType == TypeCode.Double || rightType == TypeCode.Double) {
			result = left.ToDouble().CompareTo(right.ToDouble());
		} else if (leftType == TypeCode.Single || rightType == TypeCode.Single) {
			result = left.ToSingle().CompareTo(right.ToSingle());
		} else if (leftType == TypeCode.Int64 || rightType == TypeCode.Int64) {
			// isUnsigned makes the integer branches compare the values through the unsigned
			// conversions instead of the signed ones.
			if (isUnsigned) {
				result = left.ToUInt64().CompareTo(right.ToUInt64());
			} else {
				result = left.ToInt64().CompareTo(right.ToInt64());
			}
		} else if (leftType == TypeCode.Int32 || rightType == TypeCode.Int32) {
			if (isUnsigned) {
				result = left.ToUInt32().CompareTo(right.ToUInt32());
			} else {
				result = left.ToInt32().CompareTo(right.ToInt32());
			}
		}

		// The raw CompareTo result is collapsed to -1 or 1, so callers can rely on exact values
		// and not just signs.
		if (result < 0) {
			return -1;
		}
		if (result > 0) {
			return 1;
		}
		return result;
	}

	private Operand BitwiseNot(Operand value) {
		switch (value.GetTypeCode()) {
			case TypeCode.Int32:
				return new Int32Value(~value.ToInt32());
			case TypeCode.Int64:
				return new Int64Value(~value.ToInt64());
			default:
				throw new InvalidOperationException();
		}
	}

	private Operand Negate(Operand value) {
		switch (value.GetTypeCode()) {
			case TypeCode.Int32:
				return new Int32Value(-value.ToInt32());
			case TypeCode.Int64:
				return new Int64Value(-value.ToInt64());
			case TypeCode.Single:
				return new FloatValue(-value.ToSingle());
			case TypeCode.Double:
				return new DoubleValue(-value.ToDouble());
			default:
				throw new InvalidOperationException();
		}
	}

	private Operand Shift(Operand value, Operand count, bool isUnsigned) {
		switch (value.GetTypeCode()) {
			case TypeCode.Int32:
				if (isUnsigned) {
					// Masking the count with 31 (63 for Int64) keeps it in range: a count of 33
					// shifts by 1 and a count of -1 shifts by 31. The unsigned path shifts as uint
					// so that zeros fill from the left, then casts the bits back to int.
					return new Int32Value((int)(value.ToUInt32() >> (count.ToInt32() & 31)));
				}
				return new Int32Value(value.ToInt32() >> (count.ToInt32() & 31));
			case TypeCode.Int64:
				if (isUnsigned) {
					return new Int64Value((long)(value.ToUInt64() >> (count.ToInt32() & 63)));
				}
				return new Int64Value(value.ToInt64() >> (count.ToInt32() & 63));
			default:
				throw new InvalidOperationException();
		}
	}

	/// <summary>
	/// Left shifts need no unsigned variant, because shifting left gives the same bits for signed
	/// and unsigned values; the count is masked the same way as in Shift.
	/// </summary>
	private Operand ShiftLeft(Operand value, Operand count) {
		switch (value.GetTypeCode()) {
			case TypeCode.Int32:
				return new Int32Value(value.ToInt32() << (count.ToInt32() & 31));
			case TypeCode.Int64:
				return new Int64Value(value.ToInt64() << (count.ToInt32() & 63));
			default:
				throw new InvalidOperationException();
		}
	}
}
