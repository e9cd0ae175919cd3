using System;
using System.Reflection;

public partial class ValueConverter
{
	private unsafe Operand Subtract(Operand e, Operand h, bool r, bool s)
	{
		// One shared type code picks the width, so both operands are read at that width even if
		// only one of them had it.
		TypeCode typeCode = this.GetBinaryTypeCode(e, h);
		switch (typeCode)
		{
		case TypeCode.Int32:
		case TypeCode.UInt32:
		{
			int difference;
			// s selects unsigned reading and r selects overflow checking; the two flags are
			// independent.
			if (s)
			{
				uint left = e.ToUInt32();
				uint right = h.ToUInt32();
				// With s set, operands are read as unsigned and the bits are reinterpreted as int.
				// Unchecked 0u - 1u wraps to 0xFFFFFFFF, stored as -1; with r set the same
				// subtraction throws OverflowException.
				difference = (int)(r ? checked(left - right) : left - right);
			}
			else
			{
				int left = e.ToInt32();
				int right = h.ToInt32();
				difference = r ? checked(left - right) : left - right;
			}
			if (typeCode == TypeCode.Int32)
			{
				return new Int32Value(difference);
			}
			// A UInt32 type code here yields a pointer rather than an integer, so the difference
			// becomes the new address.
			return BoxPointer(e, h, typeCode, new IntPtr(difference));
		}
		case TypeCode.Int64:
		case TypeCode.UInt64:
		{
			long difference;
			if (s)
			{
				ulong left = e.ToUInt64();
				ulong right = h.ToUInt64();
				difference = (long)(r ? checked(left - right) : left - right);
			}
			else
			{
				long left = e.ToInt64();
				long right = h.ToInt64();
				difference = r ? checked(left - right) : left - right;
			}
			if (typeCode == TypeCode.Int64)
			{
				return new Int64Value(difference);
			}
			return BoxPointer(e, h, typeCode, new IntPtr(difference));
		}
		case TypeCode.Single:
		{
			// For floating-point forms, s normalizes each operand before converting it rather than
			// changing how the bits are read.
			float left = (s ? e.Normalize() : e).ToSingle();
			float right = (s ? h.Normalize() : h).ToSingle();
			return new FloatValue(left - right);
		}
		case TypeCode.Double:
		{
			double left = (s ? e.Normalize() : e).ToDouble();
			double right = (s ? h.Normalize() : h).ToDouble();
			return new DoubleValue(left - right);
		}
		default:
			throw new InvalidOperationException();
		}
	}

	private static unsafe PointerValue BoxPointer(Operand e, Operand h, TypeCode typeCode, IntPtr address)
	{
		// The pointer's native type comes from whichever operand carries the result type code, and
		// the cast requires that operand to be a PointerValue. When both match, e wins.
		PointerValue pointer = (PointerValue)(e.GetTypeCode() == typeCode ? e : h);
		return new PointerValue(Pointer.Box(address.ToPointer(), pointer.GetNativeType()), pointer.GetNativeType());
	}

	private Operand Multiply(Operand e, Operand h, bool r, bool s)
	{
		switch (this.GetBinaryTypeCode(e, h))
		{
		case TypeCode.Int32:
		{
			int product;
			if (s)
			{
				uint left = e.ToUInt32();
				uint right = h.ToUInt32();
				product = (int)(r ? checked(left * right) : left * right);
			}
			else
			{
				int left = e.ToInt32();
				int right = h.ToInt32();
				product = r ? checked(left * right) : left * right;
			}
			return new Int32Value(product);
		}
		case TypeCode.Int64:
		{
			long product;
			if (s)
			{
				ulong left = e.ToUInt64();
				ulong right = h.ToUInt64();
				product = (long)(r ? checked(left * right) : left * right);
			}
			else
			{
				long left = e.ToInt64();
				long right = h.ToInt64();
				product = r ? checked(left * right) : left * right;
			}
			return new Int64Value(product);
		}
		case TypeCode.Single:
		{
			float left = (s ? e.Normalize() : e).ToSingle();
			float right = (s ? h.Normalize() : h).ToSingle();
			float product = left * right;
			return new FloatValue(product);
		}
		case TypeCode.Double:
		{
			double left = (s ? e.Normalize() : e).ToDouble();
			double right = (s ? h.Normalize() : h).ToDouble();
			return new DoubleValue(left * right);
		}
		default:
			throw new InvalidOperationException();
		}
	}

	private Operand Divide(Operand e, Operand h, bool r)
	{
		switch (this.GetBinaryTypeCode(e, h))
		{
		case TypeCode.Int32:
			// Here r means unsigned, not checked. A zero divisor throws DivideByZeroException for
			// the integer forms, while the floating-point forms give infinity or NaN.
			if (r)
			{
				uint left = e.ToUInt32();
				uint right = h.ToUInt32();
				return new Int32Value((int)(left / right));
			}
			// int.MinValue / -1 throws OverflowException even though no checked context is used.
			return new Int32Value(e.ToInt32() / h.ToInt32());
		case TypeCode.Int64:
			if (r)
			{
				ulong left = e.ToUInt64();
				ulong right = h.ToUInt64();
				return new Int64Value((long)(left / right));
			}
			return new Int64Value(e.ToInt64() / h.ToInt64());
		case TypeCode.Single:
		{
			float left = (r ? e.Normalize() : e).ToSingle();
			float right = (r ? h.Normalize() : h).ToSingle();
			return new FloatValue(left / right);
		}
		case TypeCode.Double:
		{
			double left = (r ? e.Normalize() : e).ToDouble();
			double right = (r ? h.Normalize() : h).ToDouble();
			return new DoubleValue(left / right);
		}
		default:
			throw new InvalidOperationException();
		}
	}

	private Operand Remainder(Operand e, Operand h, bool r)
	{
		switch (this.GetBinaryTypeCode(e, h))
		{
		case TypeCode.Int32:
			if (r)
			{
				uint left = e.ToUInt32();
				uint right = h.ToUInt32();
				return new Int32Value((int)(left % right));
			}
			return new Int32Value(e.ToInt32() % h.ToInt32());
		case TypeCode.Int64:
			if (r)
			{
				ulong left = e.ToUInt64();
				ulong right = h.ToUInt64();
				return new Int64Value((long)(left % right));
			}
			return new Int64Value(e.ToInt64() % h.ToInt64());
		default:
			throw new InvalidOperationException();
		}
	}
}
