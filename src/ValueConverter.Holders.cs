/*
 * Nested value-holder classes, each wrapping one value of a fixed kind behind the Operand or Frame
 * interface. Each holder reports its native type, copies itself, gets and sets its stored value,
 * and converts it to other numeric types. The 8-, 16- and 32-bit integral, bool and char holders
 * turn into an Int32Value through AsPrimitive, and the unsigned 64-bit holder turns into an
 * Int64Value. Numeric, bool and char setters coerce input through System.Convert, while reference
 * holders store what they get. PointerValue pairs a reflection Pointer with an integer holder of
 * its address, and the delegating and chained holders forward to operands they share rather than
 * copy.
 */
using System;
using System.Reflection;

public partial class ValueConverter {
	private sealed partial class DoubleValue : Frame {
		public override object CastTo(Type targetType, bool isUnsigned) {
			// Native-sized targets are tested before the switch because Type.GetTypeCode reports
			// IntPtr and UIntPtr as TypeCode.Object, which would fall through to the default case.
			if(targetType == typeof(nint)) {
				// Inside checked, a value outside the target range throws OverflowException
				// instead of wrapping. A fractional part is truncated, so 3.7 becomes 3.
				return new IntPtr(checked((long)doubleValue));
			}
			if(targetType == typeof(nuint)) {
				return new UIntPtr(checked((ulong)doubleValue));
			}
			switch(Type.GetTypeCode(targetType)) {
			case TypeCode.SByte:
				sbyte sbyteResult;
				// With isUnsigned the value first passes through uint, and the checked context
				// covers that inner cast too. So -5.0 throws while the signed path gives -5, and
				// 100.0 gives 100 either way.
				if(!isUnsigned) {
					sbyteResult = checked((sbyte)doubleValue);
				} else {
					sbyteResult = checked((sbyte)(uint)doubleValue);
				}
				return sbyteResult;
			case TypeCode.Byte:
				return checked((byte)doubleValue);
			case TypeCode.Int16:
				short shortResult;
				if(!isUnsigned) {
					shortResult = checked((short)doubleValue);
				} else {
					shortResult = checked((short)(uint)doubleValue);
				}
				return shortResult;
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
			// Returns the stored double unchanged, boxed as object.
			case TypeCode.Double:
				return doubleValue;
			// Single, Decimal, Boolean, Char and any non-numeric target end here.
			default:
				throw new ArgumentException();
			}
		}
	}
	/// <summary>
	/// Holds a string but reports TypeCode.Object rather than TypeCode.String.
	/// </summary>
	private sealed class ConvertedEntry : Frame {
		private string text;
		public ConvertedEntry(string value) {
			text = value;
		}
		public override Type GetNativeType() {
			return typeof(string);
		}
		public override TypeCode GetTypeCode() {
			return TypeCode.Object;
		}
		public override Operand Copy() {
			return new ConvertedEntry(text);
		}
		public override object GetValue() {
			return text;
		}
		/// <summary>
		/// Null stays null. Any other input is turned into text by Convert.ToString, so a number is
		/// stored as its string form.
		/// </summary>
		public override void SetValue(object value) {
			text = value == null ? null : Convert.ToString(value);
		}
		/// <summary>
		/// True for any non-null string, whatever its content.
		/// </summary>
		public override bool ToBoolean() {
			return text != null;
		}
		public override string ToString() {
			return text;
		}
	}
	private sealed partial class Int16Value : Operand {
		private short shortValue;
		public Int16Value(short value) {
			shortValue = value;
		}
		public override Type GetNativeType() {
			return typeof(short);
		}
		public override Operand Copy() {
			return new Int16Value(shortValue);
		}
		public override object GetValue() {
			return shortValue;
		}
		/// <summary>
		/// Convert.ToInt16 throws OverflowException for out-of-range input such as 40000. It
		/// returns 0 for null.
		/// </summary>
		public override void SetValue(object value) {
			shortValue = Convert.ToInt16(value);
		}
		/// <summary>
		/// Widens to a 32-bit holder with the sign kept: -1 stays -1.
		/// </summary>
		public override Frame AsPrimitive() {
			return new Int32Value(ToInt32());
		}
		/// <summary>
		/// These narrowing casts carry no checked keyword, unlike DoubleValue.CastTo, so in an
		/// unchecked context they keep the low bits: -1 gives 255 as byte and 4294967295 as uint.
		/// </summary>
		public override sbyte ToSByte() {
			return (sbyte)shortValue;
		}
		public override byte ToByte() {
			return (byte)shortValue;
		}
		public override short ToInt16() {
			return shortValue;
		}
		public override ushort ToUInt16() {
			return (ushort)shortValue;
		}
		public override int ToInt32() {
			return shortValue;
		}
		public override uint ToUInt32() {
			return (uint)shortValue;
		}
	}
	private sealed partial class UInt16Value : Operand {
		private ushort ushortValue;
		public UInt16Value(ushort value) {
			ushortValue = value;
		}
		public override Type GetNativeType() {
			return typeof(ushort);
		}
		public override Operand Copy() {
			return new UInt16Value(ushortValue);
		}
		public override object GetValue() {
			return ushortValue;
		}
		public override void SetValue(object value) {
			ushortValue = Convert.ToUInt16(value);
		}
		/// <summary>
		/// Zero-extends, so 65535 becomes 65535 as an Int32Value.
		/// </summary>
		public override Frame AsPrimitive() {
			return new Int32Value(ToInt32());
		}
		public override sbyte ToSByte() {
			return (sbyte)ushortValue;
		}
		public override byte ToByte() {
			return (byte)ushortValue;
		}
		/// <summary>
		/// Values above 32767 wrap to negatives when unchecked: 65535 gives -1.
		/// </summary>
		public override short ToInt16() {
			return (short)ushortValue;
		}
		public override ushort ToUInt16() {
			return ushortValue;
		}
		public override int ToInt32() {
			return ushortValue;
		}
		public override uint ToUInt32() {
			return ushortValue;
		}
	}
	private sealed partial class BoolValue : Operand {
		private bool boolValue;
		public BoolValue(bool value) {
			boolValue = value;
		}
		public override Type GetNativeType() {
			return typeof(bool);
		}
		public override Operand Copy() {
			return new BoolValue(boolValue);
		}
		public override object GetValue() {
			return boolValue;
		}
		public override void SetValue(object value) {
			boolValue = Convert.ToBoolean(value);
		}
		public override Frame AsPrimitive() {
			return new Int32Value(ToInt32());
		}
		/// <summary>
		/// Only the 32-bit conversion is defined here: false maps to 0, true to 1.
		/// </summary>
		public override int ToInt32() {
			if(!boolValue) {
				return 0;
			}
			return 1;
		}
	}
	private sealed partial class CharValue : Operand {
		private char charValue;
		public CharValue(char value) {
			charValue = value;
		}
		public override Type GetNativeType() {
			return typeof(char);
		}
		public override Operand Copy() {
			return new CharValue(charValue);
		}
		public override object GetValue() {
			return charValue;
		}
		public override void SetValue(object value) {
			charValue = Convert.ToChar(value);
		}
		/// <summary>
		/// The UTF-16 code unit is widened: 'A' becomes 65.
		/// </summary>
		public override Frame AsPrimitive() {
			return new Int32Value(ToInt32());
		}
		public override sbyte ToSByte() {
			return (sbyte)charValue;
		}
		public override byte ToByte() {
			return (byte)charValue;
		}
		public override short ToInt16() {
			return (short)charValue;
		}
		/// <summary>
		/// Char converts implicitly to ushort, int and uint, so these three need no cast.
		/// </summary>
		public override ushort ToUInt16() {
			return charValue;
		}
		public override int ToInt32() {
			return charValue;
		}
		public override uint ToUInt32() {
			return charValue;
		}
	}
	private sealed class ByteValue : Operand {
		private byte byteValue;
		public ByteValue(byte value) {
			byteValue = value;
		}
		public override Type GetNativeType() {
			return typeof(byte);
		}
		public override Operand Copy() {
			return new ByteValue(byteValue);
		}
		public override object GetValue() {
			return byteValue;
		}
		public override void SetValue(object value) {
			byteValue = Convert.ToByte(value);
		}
		public override Frame AsPrimitive() {
			return new Int32Value(ToInt32());
		}
		/// <summary>
		/// Bytes above 127 wrap to negatives when unchecked: 200 gives -56.
		/// </summary>
		public override sbyte ToSByte() {
			return (sbyte)byteValue;
		}
		public override byte ToByte() {
			return byteValue;
		}
		public override short ToInt16() {
			return byteValue;
		}
		public override ushort ToUInt16() {
			return byteValue;
		}
		public override int ToInt32() {
			return byteValue;
		}
		public override uint ToUInt32() {
			return byteValue;
		}
	}
	private sealed partial class SByteValue : Operand {
		private sbyte sbyteValue;
		public SByteValue(sbyte value) {
			sbyteValue = value;
		}
		public override Type GetNativeType() {
			return typeof(sbyte);
		}
		public override Operand Copy() {
			return new SByteValue(sbyteValue);
		}
		public override object GetValue() {
			return sbyteValue;
		}
		public override void SetValue(object value) {
			sbyteValue = Convert.ToSByte(value);
		}
		/// <summary>
		/// Sign-extends: -1 stays -1 in the 32-bit holder.
		/// </summary>
		public override Frame AsPrimitive() {
			return new Int32Value(ToInt32());
		}
		public override sbyte ToSByte() {
			return sbyteValue;
		}
		/// <summary>
		/// Negative values take the two's-complement pattern when unchecked: -1 gives 255, 65535
		/// and 4294967295 for byte, ushort and uint.
		/// </summary>
		public override byte ToByte() {
			return (byte)sbyteValue;
		}
		public override short ToInt16() {
			return sbyteValue;
		}
		public override ushort ToUInt16() {
			return (ushort)sbyteValue;
		}
		public override int ToInt32() {
			return sbyteValue;
		}
		public override uint ToUInt32() {
			return (uint)sbyteValue;
		}
	}
	private sealed partial class UInt32Value : Operand {
		private uint uintValue;
		public UInt32Value(uint value) {
			uintValue = value;
		}
		public override Type GetNativeType() {
			return typeof(uint);
		}
		public override Operand Copy() {
			return new UInt32Value(uintValue);
		}
		public override object GetValue() {
			return uintValue;
		}
		public override void SetValue(object value) {
			uintValue = Convert.ToUInt32(value);
		}
		/// <summary>
		/// Reinterprets rather than widens: 4294967295 becomes an Int32Value of -1.
		/// </summary>
		public override Frame AsPrimitive() {
			return new Int32Value(ToInt32());
		}
		public override sbyte ToSByte() {
			return (sbyte)uintValue;
		}
		public override byte ToByte() {
			return (byte)uintValue;
		}
		public override short ToInt16() {
			return (short)uintValue;
		}
		public override ushort ToUInt16() {
			return (ushort)uintValue;
		}
		public override int ToInt32() {
			return (int)uintValue;
		}
		public override uint ToUInt32() {
			return uintValue;
		}
	}
	private sealed class UInt64Value : Operand {
		private ulong ulongValue;
		public UInt64Value(ulong value) {
			ulongValue = value;
		}
		public override Type GetNativeType() {
			return typeof(ulong);
		}
		public override Operand Copy() {
			return new UInt64Value(ulongValue);
		}
		public override object GetValue() {
			return ulongValue;
		}
		public override void SetValue(object value) {
			ulongValue = Convert.ToUInt64(value);
		}
		/// <summary>
		/// Goes through ToInt64, so values above long.MaxValue come out negative: ulong.MaxValue
		/// gives -1.
		/// </summary>
		public override Frame AsPrimitive() {
			return new Int64Value(ToInt64());
		}
		public override sbyte ToSByte() {
			return (sbyte)ulongValue;
		}
		public override byte ToByte() {
			return (byte)ulongValue;
		}
		public override short ToInt16() {
			return (short)ulongValue;
		}
		public override ushort ToUInt16() {
			return (ushort)ulongValue;
		}
		public override int ToInt32() {
			return (int)ulongValue;
		}
		public override uint ToUInt32() {
			return (uint)ulongValue;
		}
		public override long ToInt64() {
			return (long)ulongValue;
		}
		public override ulong ToUInt64() {
			return ulongValue;
		}
	}
	/// <summary>
	/// Copy passes the same reference, so the copy and the original point at one shared object.
	/// </summary>
	private sealed class ObjectValue : Frame {
		private object objectValue;
		public ObjectValue(object value) {
			objectValue = value;
		}
		public override Type GetNativeType() {
			return typeof(object);
		}
		public override TypeCode GetTypeCode() {
			return TypeCode.Object;
		}
		public override Operand Copy() {
			return new ObjectValue(objectValue);
		}
		public override object GetValue() {
			return objectValue;
		}
		public override void SetValue(object value) {
			objectValue = value;
		}
		public override bool ToBoolean() {
			return objectValue != null;
		}
	}
	private sealed partial class PointerValue : Frame {
		/// <summary>
		/// The boxed reflection Pointer as handed in, returned unchanged by GetValue.
		/// </summary>
		private object boxedObject;
		private Type boxedType;
		/// <summary>
		/// Integer holder of the unboxed address, rebuilt on every SetValue. The numeric
		/// conversions below forward to it.
		/// </summary>
		private Operand innerValue;
		public PointerValue(object value, Type type) {
			boxedType = type;
			// Routed through SetValue so the address holder is built at construction too.
			SetValue(value);
		}
		/// <summary>
		/// Pointer.Unbox expects a System.Reflection.Pointer; null maps to address zero. A 4-byte
		/// IntPtr picks the 32-bit holder, otherwise the 64-bit one.
		/// </summary>
		private static unsafe Operand FromObject(object value) {
			IntPtr address;
			if(value != null) {
				address = new IntPtr(Pointer.Unbox(value));
			} else {
				address = IntPtr.Zero;
			}
			if(IntPtr.Size == 4) {
				return new Int32Value(address.ToInt32());
			}
			return new Int64Value(address.ToInt64());
		}
		public override Type GetNativeType() {
			return boxedType;
		}
		/// <summary>
		/// Reports an unsigned code matching the pointer width, although the address holder itself
		/// is signed.
		/// </summary>
		public override TypeCode GetTypeCode() {
			if(IntPtr.Size != 4) {
				return TypeCode.UInt64;
			}
			return TypeCode.UInt32;
		}
		public override Operand Copy() {
			// Passes the boxed Pointer back through the constructor, so the copy computes its own
			// address holder.
			return new PointerValue(boxedObject, boxedType);
		}
		public override object GetValue() {
			return boxedObject;
		}
		public override void SetValue(object value) {
			boxedObject = value;
			innerValue = FromObject(value);
		}
		public override bool ToBoolean() {
			return boxedObject != null;
		}
		public override sbyte ToSByte() {
			return innerValue.ToSByte();
		}
		public override short ToInt16() {
			return innerValue.ToInt16();
		}
		public override int ToInt32() {
			return innerValue.ToInt32();
		}
		public override long ToInt64() {
			return innerValue.ToInt64();
		}
		public override byte ToByte() {
			return innerValue.ToByte();
		}
		public override ushort ToUInt16() {
			return innerValue.ToUInt16();
		}
		public override uint ToUInt32() {
			return innerValue.ToUInt32();
		}
		public override ulong ToUInt64() {
			return innerValue.ToUInt64();
		}
		public override float ToSingle() {
			return innerValue.ToSingle();
		}
		public override double ToDouble() {
			return innerValue.ToDouble();
		}
		public override nint ToNativeInt() {
			return innerValue.ToNativeInt();
		}
		public override nuint ToNativeUInt() {
			return innerValue.ToNativeUInt();
		}
		/// <summary>
		/// Unboxes from the stored Pointer rather than from the integer holder.
		/// </summary>
		public override unsafe void* ToPointer() {
			return Pointer.Unbox(boxedObject);
		}
		public override object CastTo(Type targetType, bool isUnsigned) {
			return innerValue.CastTo(targetType, isUnsigned);
		}
	}
	/// <summary>
	/// Accepts only null or a boxed value type. Any reference-type value throws ArgumentException,
	/// both here and in SetValue.
	/// </summary>
	private sealed class RuntimeHandleValue : Frame {
		private object boxedValue;
		public RuntimeHandleValue(object value) {
			if(value != null && !(value is ValueType)) {
				throw new ArgumentException();
			}
			boxedValue = value;
		}
		public override Type GetNativeType() {
			return typeof(ValueType);
		}
		public override Operand Copy() {
			// Going through the constructor repeats the value-type check on the copy.
			return new RuntimeHandleValue(boxedValue);
		}
		public override object GetValue() {
			return boxedValue;
		}
		public override void SetValue(object value) {
			if(value != null && !(value is ValueType)) {
				throw new ArgumentException();
			}
			boxedValue = value;
		}
	}
	private sealed class ArgumentsValue : Frame {
		private Array arrayValue;
		public ArgumentsValue(Array value) {
			arrayValue = value;
		}
		public override Type GetNativeType() {
			return typeof(Array);
		}
		public override Operand Copy() {
			return new ArgumentsValue(arrayValue);
		}
		public override object GetValue() {
			return arrayValue;
		}
		/// <summary>
		/// The cast throws InvalidCastException for any non-Array value; null passes and is stored.
		/// </summary>
		public override void SetValue(object value) {
			arrayValue = (Array)value;
		}
		public override bool ToBoolean() {
			return arrayValue != null;
		}
	}
	private abstract class PrimitiveValueBase : Frame {
		/// <summary>
		/// Every subclass reports null unless it overrides this.
		/// </summary>
		public override bool IsNull() {
			return true;
		}
	}
	private sealed partial class DelegatingValue : PrimitiveValueBase {
		private Operand innerValue;
		public DelegatingValue(Operand value) {
			innerValue = value;
		}
		public override Type GetNativeType() {
			return innerValue.GetNativeType();
		}
		public override Operand Copy() {
			// The copy shares the same inner operand, so SetValue on either one changes the value
			// both see.
			return new DelegatingValue(innerValue);
		}
		public override object GetValue() {
			return innerValue.GetValue();
		}
		public override void SetValue(object value) {
			innerValue.SetValue(value);
		}
		/// <summary>
		/// Tests whether an inner operand is present, not the truth of its value.
		/// </summary>
		public override bool ToBoolean() {
			return innerValue != null;
		}
	}
	private sealed partial class ChainedAccessor : PrimitiveValueBase {
		private Operand firstValue;
		private Operand secondValue;
		/// <summary>
		/// Both operands are kept as given; GetNativeType and GetValue read only the first.
		/// </summary>
		public ChainedAccessor(Operand first, Operand second) {
			firstValue = first;
			secondValue = second;
		}
		public override Type GetNativeType() {
			return firstValue.GetNativeType();
		}
		public override Operand Copy() {
			// Shares both operands with the original rather than copying them.
			return new ChainedAccessor(firstValue, secondValue);
		}
		public override object GetValue() {
			return firstValue.GetValue();
		}
	}
}
