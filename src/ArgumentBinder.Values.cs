/*
 * Wraps single CLR values (integers, double, string, bool, char, object, pointer, array, boxed
 * value type) in holder classes nested in ArgumentBinder, behind the StackValue and
 * ConvertibleValue interface. Each holder here reports a CLR type, copies itself through
 * Duplicate, and reads or replaces its contents through GetValue and SetValue. The integer holders
 * narrow with unchecked casts that keep the low bits. Through AsValueBase, the smaller integer
 * holders widen to an Int32Value and UInt64Value widens to an Int64Value. PointerValue, ByRefSlot,
 * PairExpr and FieldValue forward their work to another holder, or to a field read by reflection.
 */
using System;
using System.Reflection;

public partial class ArgumentBinder
{
	private sealed partial class DoubleValue : ConvertibleValue
	{
		/// <summary>
		/// Converts the held double with checked casts, so a value outside the target's range, or
		/// NaN, raises OverflowException. Fractions are cut toward zero, so 3.9 to Int32 gives 3.
		/// Only pointer-sized, integer and double targets are accepted.
		/// </summary>
		public override object ConvertTo(Type targetType, bool isUnsigned)
		{
			// IntPtr and UIntPtr are tested before the switch because Type.GetTypeCode returns
			// TypeCode.Object for both, which would reach the default branch.
			if (targetType == typeof(IntPtr))
			{
				return new IntPtr(checked((long)doubleValue));
			}
			if (targetType == typeof(UIntPtr))
			{
				return new UIntPtr(checked((ulong)doubleValue));
			}
			switch (Type.GetTypeCode(targetType))
			{
			case TypeCode.SByte:
				// With isUnsigned set, the value goes through uint first, so 200.0 becomes 200u
				// and then overflows sbyte, and -1.0 already fails at the uint cast.
				if (!isUnsigned)
				{
					return checked((sbyte)doubleValue);
				}
				return checked((sbyte)(uint)doubleValue);
			case TypeCode.Byte:
				return checked((byte)doubleValue);
			case TypeCode.Int16:
				if (!isUnsigned)
				{
					return checked((short)doubleValue);
				}
				// As with SByte, isUnsigned routes through uint, so 40000.0 passes the uint step
				// and then overflows short.
				return checked((short)(uint)doubleValue);
			case TypeCode.UInt16:
				return checked((ushort)doubleValue);
			case TypeCode.Int32:
				return checked((int)doubleValue);
			case TypeCode.UInt32:
				return checked((uint)doubleValue);
			case TypeCode.Int64:
				return checked((long)doubleValue);
			case TypeCode.UInt64:
				return checked((ulong)doubleValue);
			case TypeCode.Double:
				return doubleValue;
			// Single, Decimal, Boolean, Char, String and Object targets all end here with an
			// ArgumentException that carries no message.
			default:
				throw new ArgumentException();
			}
		}
	}

	private sealed partial class StringValue : ConvertibleValue
	{
		private string stringValue;
		public override Type GetClrType()
		{
			return typeof(string);
		}
		/// <summary>
		/// Reports TypeCode.Object rather than TypeCode.String, while GetClrType still reports
		/// string.
		/// </summary>
		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}
		public override StackValue Duplicate()
		{
			return new StringValue(stringValue);
		}
		public override object GetValue()
		{
			return stringValue;
		}
		/// <summary>
		/// Non-null input goes through Convert.ToString, so the number 5 is stored as "5",
		/// formatted with the current culture. Null clears the value, which makes HasValue false.
		/// </summary>
		public override void SetValue(object value)
		{
			if (value == null)
			{
				stringValue = null;
			}
			else
			{
				stringValue = Convert.ToString(value);
			}
		}
		public override bool HasValue()
		{
			return stringValue != null;
		}
		/// <summary>
		/// Returns the stored string itself, which may be null.
		/// </summary>
		public override string ToString()
		{
			return stringValue;
		}
	}

	private sealed partial class Int16Value : StackValue
	{
		private short shortValue;
		public override Type GetClrType()
		{
			return typeof(short);
		}
		public override StackValue Duplicate()
		{
			return new Int16Value(shortValue);
		}
		public override object GetValue()
		{
			return shortValue;
		}
		public override void SetValue(object value)
		{
			// Convert.ToInt16 throws OverflowException outside the short range and FormatException
			// for a string it cannot parse.
			shortValue = Convert.ToInt16(value);
		}
		/// <summary>
		/// Widens through ToInt322, which keeps the sign, so -1 stays -1.
		/// </summary>
		public override ConvertibleValue AsValueBase()
		{
			return new Int32Value(ToInt322());
		}
		/// <summary>
		/// Unchecked narrowing keeps the low bits: 300 as sbyte gives 44, and -1 as ushort gives
		/// 65535.
		/// </summary>
		public override sbyte ToSByte()
		{
			return (sbyte)shortValue;
		}
		public override byte ToByte()
		{
			return (byte)shortValue;
		}
		public override short ToInt16()
		{
			return shortValue;
		}
		public override ushort ToUInt16()
		{
			return (ushort)shortValue;
		}
		public override int ToInt322()
		{
			return shortValue;
		}
		public override uint ToUInt32()
		{
			return (uint)shortValue;
		}
	}

	private sealed class UInt16Value : StackValue
	{
		private ushort ushortValue;
		public UInt16Value(ushort value)
		{
			ushortValue = value;
		}
		public override Type GetClrType()
		{
			return typeof(ushort);
		}
		public override StackValue Duplicate()
		{
			return new UInt16Value(ushortValue);
		}
		public override object GetValue()
		{
			return ushortValue;
		}
		public override void SetValue(object value)
		{
			ushortValue = Convert.ToUInt16(value);
		}
		/// <summary>
		/// Widening zero-extends, so 65535 becomes Int32 65535, not -1.
		/// </summary>
		public override ConvertibleValue AsValueBase()
		{
			return new Int32Value(ToInt322());
		}
		public override sbyte ToSByte()
		{
			return (sbyte)ushortValue;
		}
		public override byte ToByte()
		{
			return (byte)ushortValue;
		}
		/// <summary>
		/// Reinterprets the bits, so 65535 gives -1.
		/// </summary>
		public override short ToInt16()
		{
			return (short)ushortValue;
		}
		public override ushort ToUInt16()
		{
			return ushortValue;
		}
		public override int ToInt322()
		{
			return ushortValue;
		}
		public override uint ToUInt32()
		{
			return ushortValue;
		}
	}

	private sealed partial class BoolValue : StackValue
	{
		private bool boolValue;
		public override Type GetClrType()
		{
			return typeof(bool);
		}
		public override StackValue Duplicate()
		{
			return new BoolValue(boolValue);
		}
		public override object GetValue()
		{
			return boolValue;
		}
		public override void SetValue(object value)
		{
			boolValue = Convert.ToBoolean(value);
		}
		/// <summary>
		/// True widens to 1 and false to 0. Conversions not overridden here come from StackValue.
		/// </summary>
		public override ConvertibleValue AsValueBase()
		{
			return new Int32Value(ToInt322());
		}
		public override int ToInt322()
		{
			return boolValue ? 1 : 0;
		}
	}

	private sealed partial class CharValue : StackValue
	{
		private char charValue;
		public override Type GetClrType()
		{
			return typeof(char);
		}
		public override StackValue Duplicate()
		{
			return new CharValue(charValue);
		}
		public override object GetValue()
		{
			return charValue;
		}
		public override void SetValue(object value)
		{
			// Convert.ToChar accepts a one-character string or an integer in char range, and
			// throws for other input.
			charValue = Convert.ToChar(value);
		}
		public override ConvertibleValue AsValueBase()
		{
			return new Int32Value(ToInt322());
		}
		/// <summary>
		/// Narrows the UTF-16 code unit without a check, so 'é' (233) as sbyte gives -23.
		/// </summary>
		public override sbyte ToSByte()
		{
			return (sbyte)charValue;
		}
		public override byte ToByte()
		{
			return (byte)charValue;
		}
		public override short ToInt16()
		{
			return (short)charValue;
		}
		public override ushort ToUInt16()
		{
			return charValue;
		}
		public override int ToInt322()
		{
			return charValue;
		}
		public override uint ToUInt32()
		{
			return charValue;
		}
	}

	private sealed partial class ByteValue : StackValue
	{
		private byte byteValue;
		public override Type GetClrType()
		{
			return typeof(byte);
		}
		public override StackValue Duplicate()
		{
			return new ByteValue(byteValue);
		}
		public override object GetValue()
		{
			return byteValue;
		}
		public override void SetValue(object value)
		{
			byteValue = Convert.ToByte(value);
		}
		/// <summary>
		/// Zero-extends, so 200 widens to 200.
		/// </summary>
		public override ConvertibleValue AsValueBase()
		{
			return new Int32Value(ToInt322());
		}
		/// <summary>
		/// 200 as sbyte gives -56, because the high bit becomes the sign.
		/// </summary>
		public override sbyte ToSByte()
		{
			return (sbyte)byteValue;
		}
		public override byte ToByte()
		{
			return byteValue;
		}
		public override short ToInt16()
		{
			return byteValue;
		}
		public override ushort ToUInt16()
		{
			return byteValue;
		}
		public override int ToInt322()
		{
			return byteValue;
		}
		public override uint ToUInt32()
		{
			return byteValue;
		}
	}

	private sealed partial class SByteValue : StackValue
	{
		private sbyte sbyteValue;
		public override Type GetClrType()
		{
			return typeof(sbyte);
		}
		public override StackValue Duplicate()
		{
			return new SByteValue(sbyteValue);
		}
		public override object GetValue()
		{
			return sbyteValue;
		}
		public override void SetValue(object value)
		{
			sbyteValue = Convert.ToSByte(value);
		}
		/// <summary>
		/// Sign-extends, so -1 widens to -1.
		/// </summary>
		public override ConvertibleValue AsValueBase()
		{
			return new Int32Value(ToInt322());
		}
		public override sbyte ToSByte()
		{
			return sbyteValue;
		}
		/// <summary>
		/// Reinterprets the bits: -1 gives 255 as byte, 65535 as ushort and 4294967295 as uint.
		/// </summary>
		public override byte ToByte()
		{
			return (byte)sbyteValue;
		}
		public override short ToInt16()
		{
			return sbyteValue;
		}
		public override ushort ToUInt16()
		{
			return (ushort)sbyteValue;
		}
		public override int ToInt322()
		{
			return sbyteValue;
		}
		public override uint ToUInt32()
		{
			return (uint)sbyteValue;
		}
	}

	private sealed partial class UInt32Value : StackValue
	{
		private uint uintValue;
		public override Type GetClrType()
		{
			return typeof(uint);
		}
		public override StackValue Duplicate()
		{
			return new UInt32Value(uintValue);
		}
		public override object GetValue()
		{
			return uintValue;
		}
		public override void SetValue(object value)
		{
			uintValue = Convert.ToUInt32(value);
		}
		/// <summary>
		/// Unlike the smaller unsigned holders, this widening reinterprets the bits, so 4294967295
		/// becomes Int32 -1.
		/// </summary>
		public override ConvertibleValue AsValueBase()
		{
			return new Int32Value(ToInt322());
		}
		public override sbyte ToSByte()
		{
			return (sbyte)uintValue;
		}
		public override byte ToByte()
		{
			return (byte)uintValue;
		}
		public override short ToInt16()
		{
			return (short)uintValue;
		}
		public override ushort ToUInt16()
		{
			return (ushort)uintValue;
		}
		public override int ToInt322()
		{
			return (int)uintValue;
		}
		public override uint ToUInt32()
		{
			return uintValue;
		}
	}

	private sealed class UInt64Value : StackValue
	{
		private ulong ulongValue;
		public UInt64Value(ulong value)
		{
			ulongValue = value;
		}
		public override Type GetClrType()
		{
			return typeof(ulong);
		}
		public override StackValue Duplicate()
		{
			return new UInt64Value(ulongValue);
		}
		public override object GetValue()
		{
			return ulongValue;
		}
		public override void SetValue(object value)
		{
			ulongValue = Convert.ToUInt64(value);
		}
		/// <summary>
		/// Widens by reinterpreting, so ulong.MaxValue becomes Int64 -1.
		/// </summary>
		public override ConvertibleValue AsValueBase()
		{
			return new Int64Value(ToInt642());
		}
		/// <summary>
		/// Narrowing keeps the low bits, so 0x1_0000_0001 gives 1 as uint and as int.
		/// </summary>
		public override sbyte ToSByte()
		{
			return (sbyte)ulongValue;
		}
		public override byte ToByte()
		{
			return (byte)ulongValue;
		}
		public override short ToInt16()
		{
			return (short)ulongValue;
		}
		public override ushort ToUInt16()
		{
			return (ushort)ulongValue;
		}
		public override int ToInt322()
		{
			return (int)ulongValue;
		}
		public override uint ToUInt32()
		{
			return (uint)ulongValue;
		}
		public override long ToInt642()
		{
			return (long)ulongValue;
		}
		public override ulong ToUInt64()
		{
			return ulongValue;
		}
	}

	private sealed partial class ObjectValue : ConvertibleValue
	{
		private object objectValue;
		public override Type GetClrType()
		{
			return typeof(object);
		}
		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}
		public override StackValue Duplicate()
		{
			return new ObjectValue(objectValue);
		}
		public override object GetValue()
		{
			return objectValue;
		}
		/// <summary>
		/// Stores the reference with no conversion. HasValue is false only for null.
		/// </summary>
		public override void SetValue(object value)
		{
			objectValue = value;
		}
		public override bool HasValue()
		{
			return objectValue != null;
		}
	}

	private sealed partial class PointerValue : ConvertibleValue
	{
		/// <summary>
		/// The boxed pointer exactly as received. GetValue and ToPointer2 read this field.
		/// </summary>
		private object source;
		/// <summary>
		/// The type reported by GetClrType. SetValue does not change it.
		/// </summary>
		private Type sourceType;
		/// <summary>
		/// The same address held as an integer value. All numeric conversions and ConvertTo are
		/// forwarded to it.
		/// </summary>
		private StackValue inner;
		/// <summary>
		/// Unboxes a System.Reflection.Pointer box to its address, using zero for null. The address
		/// goes into an Int32Value in 32-bit processes and an Int64Value otherwise, so its width
		/// matches IntPtr.Size.
		/// </summary>
		private static unsafe StackValue WrapPointer(object pointer)
		{
			IntPtr address;
			if (pointer != null)
			{
				address = new IntPtr(Pointer.Unbox(pointer));
			}
			else
			{
				address = IntPtr.Zero;
			}
			if (IntPtr.Size == 4)
			{
				return new Int32Value(address.ToInt32());
			}
			return new Int64Value(address.ToInt64());
		}
		public override Type GetClrType()
		{
			return sourceType;
		}
		/// <summary>
		/// Reports an unsigned code of pointer width, even though inner holds a signed integer
		/// value.
		/// </summary>
		public override TypeCode GetTypeCode()
		{
			if (IntPtr.Size == 4)
			{
				return TypeCode.UInt32;
			}
			return TypeCode.UInt64;
		}
		public override StackValue Duplicate()
		{
			return new PointerValue(source, sourceType);
		}
		public override object GetValue()
		{
			return source;
		}
		/// <summary>
		/// Updates both fields together, so reads that use source and conversions that use inner
		/// keep describing the same address.
		/// </summary>
		public override void SetValue(object value)
		{
			source = value;
			inner = WrapPointer(value);
		}
		public override bool HasValue()
		{
			return source != null;
		}
		public override sbyte ToSByte()
		{
			return inner.ToSByte();
		}
		public override short ToInt16()
		{
			return inner.ToInt16();
		}
		public override int ToInt322()
		{
			return inner.ToInt322();
		}
		public override long ToInt642()
		{
			return inner.ToInt642();
		}
		public override byte ToByte()
		{
			return inner.ToByte();
		}
		public override ushort ToUInt16()
		{
			return inner.ToUInt16();
		}
		public override uint ToUInt32()
		{
			return inner.ToUInt32();
		}
		public override ulong ToUInt64()
		{
			return inner.ToUInt64();
		}
		public override float ToSingle()
		{
			return inner.ToSingle();
		}
		public override double ToDouble()
		{
			return inner.ToDouble();
		}
		public override IntPtr ToNativeInt()
		{
			return inner.ToNativeInt();
		}
		public override UIntPtr ToNativeUInt()
		{
			return inner.ToNativeUInt();
		}
		/// <summary>
		/// Unboxes source directly instead of going through inner.
		/// </summary>
		public unsafe override void* ToPointer2()
		{
			return Pointer.Unbox(source);
		}
		/// <summary>
		/// Handled by the Int32Value or Int64Value in inner, so the accepted targets are whatever
		/// that holder accepts.
		/// </summary>
		public override object ConvertTo(Type targetType, bool isUnsigned)
		{
			return inner.ConvertTo(targetType, isUnsigned);
		}
	}

	private sealed partial class RuntimeHandleValue : ConvertibleValue
	{
		private object referenceValue;
		public override Type GetClrType()
		{
			return typeof(ValueType);
		}
		public override StackValue Duplicate()
		{
			return new RuntimeHandleValue(referenceValue);
		}
		public override object GetValue()
		{
			return referenceValue;
		}
		/// <summary>
		/// Accepts null or any boxed value type. Any other reference, such as a string, throws
		/// ArgumentException and leaves the old value in place.
		/// </summary>
		public override void SetValue(object value)
		{
			if (value != null && !(value is ValueType))
			{
				throw new ArgumentException();
			}
			referenceValue = value;
		}
	}

	private sealed partial class ArrayValue : ConvertibleValue
	{
		private Array arrayValue;
		public override Type GetClrType()
		{
			return typeof(Array);
		}
		public override StackValue Duplicate()
		{
			return new ArrayValue(arrayValue);
		}
		public override object GetValue()
		{
			return arrayValue;
		}
		/// <summary>
		/// The cast throws InvalidCastException for anything that is not an array. Null passes, and
		/// HasValue then reports false.
		/// </summary>
		public override void SetValue(object value)
		{
			arrayValue = (Array)value;
		}
		public override bool HasValue()
		{
			return arrayValue != null;
		}
	}

	/// <summary>
	/// IsNull is fixed at true here, whatever the derived holder contains.
	/// </summary>
	private abstract class NullableValueBase : ConvertibleValue
	{
		public override bool IsNull()
		{
			return true;
		}
	}

	private sealed partial class ByRefSlot : NullableValueBase
	{
		/// <summary>
		/// Every member forwards to this holder, and Duplicate shares the same instance, so a write
		/// through a copy shows through the original.
		/// </summary>
		private StackValue wrapped;
		public override Type GetClrType()
		{
			return wrapped.GetClrType();
		}
		public override StackValue Duplicate()
		{
			return new ByRefSlot(wrapped);
		}
		public override object GetValue()
		{
			return wrapped.GetValue();
		}
		public override void SetValue(object value)
		{
			wrapped.SetValue(value);
		}
		/// <summary>
		/// Checks only that a wrapped holder exists, not that the holder has a non-null value.
		/// </summary>
		public override bool HasValue()
		{
			return wrapped != null;
		}
	}

	private sealed partial class PairExpr : NullableValueBase
	{
		private StackValue first;
		private StackValue second;
		public override Type GetClrType()
		{
			return first.GetClrType();
		}
		public override StackValue Duplicate()
		{
			// The copy shares both holders with the original.
			return new PairExpr(first, second);
		}
		public override object GetValue()
		{
			return first.GetValue();
		}
		/// <summary>
		/// Writes to first, then passes first's converted result to second, so the two stay equal.
		/// With an Int16Value as first, the string "5" is stored as short 5, and second receives
		/// that short.
		/// </summary>
		public override void SetValue(object value)
		{
			first.SetValue(value);
			second.SetValue(first.GetValue());
		}
		public override bool HasValue()
		{
			// Tests only that first exists; second is not checked.
			return first != null;
		}
	}

	private sealed partial class FieldValue : NullableValueBase
	{
		private FieldInfo fieldInfo;
		private object target;
		public override Type GetClrType()
		{
			return fieldInfo.FieldType;
		}
		public override StackValue Duplicate()
		{
			// The copy shares the same FieldInfo and target object.
			return new FieldValue(fieldInfo, target);
		}
		public override object GetValue()
		{
			// Reads the field by reflection on every call, so each read sees the field's current
			// contents. A null target reads a static field.
			return fieldInfo.GetValue(target);
		}
	}
}
