/*
 * Performs binary arithmetic on Operand values. Each method asks GetBinaryTypeCode for a result
 * type code, reads both operands at that width, signed or unsigned, and wraps the result in
 * Int32Value, Int64Value, FloatValue or DoubleValue. Only Subtract also accepts the UInt32 and
 * UInt64 codes, and it hands those integer differences to BoxPointer to rebuild a PointerValue.
 * Any other code throws InvalidOperationException, including Single and Double in Remainder.
 */
using System;
using System.Reflection;

public partial class ValueConverter
{
	/// <summary>
	/// Computes left minus right at the width GetBinaryTypeCode picks. For the UInt32 and UInt64
	/// codes the difference becomes an address, so 8 taken from a pointer at 0x1000 gives a
	/// PointerValue at 0x0FF8.
	/// </summary>
	private unsafe Operand Subtract(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
	{
		TypeCode typeCode = this.GetBinaryTypeCode(left, right);
		switch (typeCode)
		{
		case TypeCode.Int32:
		case TypeCode.UInt32:
		{
			int difference;
			// isUnsigned selects unsigned reading and checkOverflow selects overflow checking; the
			// two flags are independent.
			if (isUnsigned)
			{
				uint leftValue = left.ToUInt32();
				uint rightValue = right.ToUInt32();
				// With isUnsigned set, operands are read as unsigned and the bits are reinterpreted as
				// int. Unchecked 0u - 1u wraps to 0xFFFFFFFF, stored as -1; with checkOverflow set the
				// same subtraction throws OverflowException.
				difference = (int)(checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue);
			}
			else
			{
				int leftValue = left.ToInt32();
				int rightValue = right.ToInt32();
				difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
			}
			// Only the Int32 code yields a plain integer. The UInt32 code goes to BoxPointer,
			// which needs the operand carrying that code to be a PointerValue.
			if (typeCode == TypeCode.Int32)
			{
				return new Int32Value(difference);
			}
			return BoxPointer(left, right, typeCode, new IntPtr(difference));
		}
		case TypeCode.Int64:
		case TypeCode.UInt64:
		{
			long difference;
			if (isUnsigned)
			{
				ulong leftValue = left.ToUInt64();
				ulong rightValue = right.ToUInt64();
				// This wraps the same way as the 32-bit path, so unchecked 3ul - 5ul gives
				// 0xFFFFFFFFFFFFFFFE, stored as -2.
				difference = (long)(checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue);
			}
			else
			{
				long leftValue = left.ToInt64();
				long rightValue = right.ToInt64();
				difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
			}
			if (typeCode == TypeCode.Int64)
			{
				return new Int64Value(difference);
			}
			return BoxPointer(left, right, typeCode, new IntPtr(difference));
		}
		case TypeCode.Single:
		{
			// For floating-point forms, isUnsigned normalizes each operand before converting it
			// rather than changing how the bits are read.
			float leftValue = (isUnsigned ? left.Normalize() : left).ToSingle();
			float rightValue = (isUnsigned ? right.Normalize() : right).ToSingle();
			return new FloatValue(leftValue - rightValue);
		}
		case TypeCode.Double:
		{
			double leftValue = (isUnsigned ? left.Normalize() : left).ToDouble();
			double rightValue = (isUnsigned ? right.Normalize() : right).ToDouble();
			return new DoubleValue(leftValue - rightValue);
		}
		default:
			throw new InvalidOperationException();
		}
	}

	/// <summary>
	/// Pointer.Box wraps the raw address in a System.Reflection.Pointer object, and the new
	/// PointerValue holds it together with the native type taken from the chosen operand.
	/// </summary>
	private static unsafe PointerValue BoxPointer(Operand left, Operand right, TypeCode typeCode, IntPtr address)
	{
		// The pointer's native type comes from whichever operand carries the result type code, and
		// the cast requires that operand to be a PointerValue. When both match, left wins.
		PointerValue pointer = (PointerValue)(left.GetTypeCode() == typeCode ? left : right);
		return new PointerValue(Pointer.Box(address.ToPointer(), pointer.GetNativeType()), pointer.GetNativeType());
	}

	/// <summary>
	/// Handles only the Int32, Int64, Single and Double codes. In the Int32 case, unchecked 65536 *
	/// 65536 wraps to 0, while checkOverflow makes the same product throw OverflowException.
	/// </summary>
	private Operand Multiply(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
	{
		switch (this.GetBinaryTypeCode(left, right))
		{
		case TypeCode.Int32:
		{
			int product;
			if (isUnsigned)
			{
				uint leftValue = left.ToUInt32();
				uint rightValue = right.ToUInt32();
				product = (int)(checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue);
			}
			else
			{
				int leftValue = left.ToInt32();
				int rightValue = right.ToInt32();
				product = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
			}
			return new Int32Value(product);
		}
		case TypeCode.Int64:
		{
			long product;
			if (isUnsigned)
			{
				ulong leftValue = left.ToUInt64();
				ulong rightValue = right.ToUInt64();
				product = (long)(checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue);
			}
			else
			{
				long leftValue = left.ToInt64();
				long rightValue = right.ToInt64();
				product = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
			}
			return new Int64Value(product);
		}
		case TypeCode.Single:
		{
			float leftValue = (isUnsigned ? left.Normalize() : left).ToSingle();
			float rightValue = (isUnsigned ? right.Normalize() : right).ToSingle();
			return new FloatValue(leftValue * rightValue);
		}
		case TypeCode.Double:
		{
			double leftValue = (isUnsigned ? left.Normalize() : left).ToDouble();
			double rightValue = (isUnsigned ? right.Normalize() : right).ToDouble();
			return new DoubleValue(leftValue * rightValue);
		}
		default:
			throw new InvalidOperationException();
		}
	}

	/// <summary>
	/// Signed integer division truncates toward zero, so -7 / 2 gives -3. Int32.MinValue / -1
	/// throws OverflowException even though no overflow flag is passed.
	/// </summary>
	private Operand Divide(Operand left, Operand right, bool isUnsigned)
	{
		switch (this.GetBinaryTypeCode(left, right))
		{
		case TypeCode.Int32:
			// There is no overflow check here. A zero divisor throws DivideByZeroException for the
			// integer forms, while the floating-point forms give infinity or NaN.
			if (isUnsigned)
			{
				// Unsigned reading changes results for negative inputs: -8 read as 4294967288 and
				// divided by 2 gives 2147483644 rather than -4.
				uint leftValue = left.ToUInt32();
				uint rightValue = right.ToUInt32();
				return new Int32Value((int)(leftValue / rightValue));
			}
			return new Int32Value(left.ToInt32() / right.ToInt32());
		case TypeCode.Int64:
			if (isUnsigned)
			{
				ulong leftValue = left.ToUInt64();
				ulong rightValue = right.ToUInt64();
				return new Int64Value((long)(leftValue / rightValue));
			}
			return new Int64Value(left.ToInt64() / right.ToInt64());
		case TypeCode.Single:
		{
			float leftValue = (isUnsigned ? left.Normalize() : left).ToSingle();
			float rightValue = (isUnsigned ? right.Normalize() : right).ToSingle();
			return new FloatValue(leftValue / rightValue);
		}
		case TypeCode.Double:
		{
			double leftValue = (isUnsigned ? left.Normalize() : left).ToDouble();
			double rightValue = (isUnsigned ? right.Normalize() : right).ToDouble();
			return new DoubleValue(leftValue / rightValue);
		}
		default:
			throw new InvalidOperationException();
		}
	}

	/// <summary>
	/// A signed remainder takes the sign of the dividend, so -7 % 2 gives -1. With isUnsigned set,
	/// -1 read as 4294967295 gives 5 for a divisor of 10. A zero divisor throws
	/// DivideByZeroException.
	/// </summary>
	private Operand Remainder(Operand left, Operand right, bool isUnsigned)
	{
		switch (this.GetBinaryTypeCode(left, right))
		{
		case TypeCode.Int32:
			if (isUnsigned)
			{
				uint leftValue = left.ToUInt32();
				uint rightValue = right.ToUInt32();
				return new Int32Value((int)(leftValue % rightValue));
			}
			return new Int32Value(left.ToInt32() % right.ToInt32());
		case TypeCode.Int64:
			if (isUnsigned)
			{
				ulong leftValue = left.ToUInt64();
				ulong rightValue = right.ToUInt64();
				return new Int64Value((long)(leftValue % rightValue));
			}
			return new Int64Value(left.ToInt64() % right.ToInt64());
		default:
			throw new InvalidOperationException();
		}
	}
}
