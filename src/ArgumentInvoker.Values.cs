/*
 * Wraps single argument values of many CLR kinds as operand objects. Each kind can report its CLR
 * type, clone itself, hand out its value boxed through GetValue and replace it through SetValue,
 * which converts the input with System.Convert. The small integer kinds, together with bool and
 * char, widen into an Int32Value through AsComputed, and ulong widens into an Int64Value. Their
 * narrowing To* methods use unchecked casts that wrap around, while DoubleValue.ChangeType uses
 * checked casts that throw OverflowException. PointerValue keeps the boxed pointer beside an
 * integer operand of native width and forwards its numeric conversions to it. ElementRef,
 * OperandPair and FieldValue derive from BoxedValueBase, and the first two forward to the operands
 * they hold.
 */
#nullable disable

using System;
using System.Reflection;

public partial class ArgumentInvoker
{
    private sealed partial class DoubleValue : ArgumentInvoker.Frame
    {
        /// <summary>
        /// Converts the stored double to the requested integral type with checked casts, so
        /// fractions are truncated toward zero and out-of-range values, NaN or infinities raise
        /// OverflowException. For example, 3.9 to Int32 gives 3, and 40000.0 to Int16 throws.
        /// </summary>
        public override object ChangeType(Type type, bool asUnsigned)
        {
            // IntPtr and UIntPtr are tested before the switch because Type.GetTypeCode returns
            // TypeCode.Object for them, which would reach the default branch. The IntPtr path goes
            // through long, so on a 32-bit process the IntPtr constructor itself throws for values
            // outside the int range.
            if (type == typeof(IntPtr))
            {
                return new IntPtr(checked((long)doubleValue));
            }
            if (type == typeof(UIntPtr))
            {
                return new UIntPtr(checked((ulong)doubleValue));
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                    // The checked context covers both casts, so this path rejects negatives at the
                    // uint step and values above 127 at the sbyte step. For example, -1.0 throws
                    // here but returns -1 without asUnsigned, and 200.0 throws either way.
                    if (asUnsigned)
                    {
                        return checked((sbyte)(uint)doubleValue);
                    }
                    return checked((sbyte)doubleValue);
                // For this code and every code below it, asUnsigned has no effect.
                case TypeCode.Byte:
                    return checked((byte)doubleValue);
                case TypeCode.Int16:
                    if (asUnsigned)
                    {
                        // As with SByte, the unsigned path accepts only 0 through 32767. For
                        // example, 40000.0 passes the uint step and then overflows short.
                        return checked((short)(uint)doubleValue);
                    }
                    return checked((short)doubleValue);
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
                // Double comes back unchanged. Single, Decimal, Boolean, String and object codes
                // all fall through to the ArgumentException.
                case TypeCode.Double:
                    return doubleValue;
                default:
                    throw new ArgumentException();
            }
        }
    }

    private sealed partial class StringValue : ArgumentInvoker.Frame
    {
        public override Type GetClrType()
        {
            return typeof(string);
        }

        /// <summary>
        /// Reports TypeCode.Object, although Type.GetTypeCode(typeof(string)) would give
        /// TypeCode.String.
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.StringValue(this.text);
        }

        public override object GetValue()
        {
            return this.text;
        }

        /// <summary>
        /// Null is kept as null, because Convert.ToString of a null object returns an empty string
        /// and would turn ToBoolean true. Any other object is stored as its string form, so 5
        /// becomes "5".
        /// </summary>
        public override void SetValue(object value)
        {
            this.text = value == null ? null : System.Convert.ToString(value);
        }

        /// <summary>
        /// True for every non-null string, including an empty one.
        /// </summary>
        public override bool ToBoolean()
        {
            return this.text != null;
        }

        /// <summary>
        /// Returns null when no text is held.
        /// </summary>
        public override string ToString()
        {
            return this.text;
        }

        private string text;
    }

    /// <summary>
    /// Holds a short. The narrowing conversions are unchecked casts that keep the low bits, and the
    /// unsigned ones reinterpret the sign.
    /// </summary>
    private sealed class Int16Value : ArgumentInvoker.Operand
    {
        public Int16Value(short value)
        {
            this.shortValue = value;
        }

        public override Type GetClrType()
        {
            return typeof(short);
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.Int16Value(this.shortValue);
        }

        public override object GetValue()
        {
            return this.shortValue;
        }

        public override void SetValue(object value)
        {
            this.shortValue = System.Convert.ToInt16(value);
        }

        /// <summary>
        /// The value is sign-extended into an Int32Value, so -1 stays -1.
        /// </summary>
        public override ArgumentInvoker.Frame AsComputed()
        {
            return new ArgumentInvoker.Int32Value(this.ToInt322());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)this.shortValue;
        }

        /// <summary>
        /// Keeps only the low 8 bits. For example, 300 (0x012C) becomes 44 and -1 becomes 255.
        /// </summary>
        public override byte ToByte()
        {
            return (byte)this.shortValue;
        }

        public override short ToInt16()
        {
            return this.shortValue;
        }

        public override ushort ToUInt16()
        {
            // Reinterprets the bits, so -1 becomes 65535.
            return (ushort)this.shortValue;
        }

        public override int ToInt322()
        {
            return this.shortValue;
        }

        /// <summary>
        /// The value is sign-extended first and then reinterpreted, so -1 becomes 4294967295.
        /// </summary>
        public override uint ToUInt32()
        {
            return (uint)this.shortValue;
        }

        private short shortValue;
    }

    private sealed partial class UInt16Value : ArgumentInvoker.Operand
    {
        public override Type GetClrType()
        {
            return typeof(ushort);
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.UInt16Value(this.ushortValue);
        }

        public override object GetValue()
        {
            return this.ushortValue;
        }

        public override void SetValue(object value)
        {
            this.ushortValue = System.Convert.ToUInt16(value);
        }

        /// <summary>
        /// The value is zero-extended, so 65535 becomes Int32Value 65535.
        /// </summary>
        public override ArgumentInvoker.Frame AsComputed()
        {
            return new ArgumentInvoker.Int32Value(this.ToInt322());
        }

        public override sbyte ToSByte()
        {
            // Keeps the low 8 bits as signed, so 200 becomes -56.
            return (sbyte)this.ushortValue;
        }

        public override byte ToByte()
        {
            return (byte)this.ushortValue;
        }

        /// <summary>
        /// Values above 32767 wrap, so 65535 becomes -1.
        /// </summary>
        public override short ToInt16()
        {
            return (short)this.ushortValue;
        }

        public override ushort ToUInt16()
        {
            return this.ushortValue;
        }

        public override int ToInt322()
        {
            return this.ushortValue;
        }

        public override uint ToUInt32()
        {
            return this.ushortValue;
        }

        private ushort ushortValue;
    }

    private sealed partial class BoolValue : ArgumentInvoker.Operand
    {
        public override Type GetClrType()
        {
            return typeof(bool);
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.BoolValue(this.boolValue);
        }

        public override object GetValue()
        {
            return this.boolValue;
        }

        public override void SetValue(object value)
        {
            // Convert.ToBoolean maps a null object to false and parses strings such as "True". Any
            // other string throws FormatException.
            this.boolValue = System.Convert.ToBoolean(value);
        }

        public override ArgumentInvoker.Frame AsComputed()
        {
            return new ArgumentInvoker.Int32Value(this.ToInt322());
        }

        /// <summary>
        /// Yields 1 for true and 0 for false, and AsComputed builds its Int32Value from this.
        /// </summary>
        public override int ToInt322()
        {
            return this.boolValue ? 1 : 0;
        }

        private bool boolValue;
    }

    private sealed partial class CharValue : ArgumentInvoker.Operand
    {
        public override Type GetClrType()
        {
            return typeof(char);
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.CharValue(this.charValue);
        }

        public override object GetValue()
        {
            return this.charValue;
        }

        public override void SetValue(object value)
        {
            // A string input must be exactly one character long, or Convert.ToChar throws.
            this.charValue = System.Convert.ToChar(value);
        }

        public override ArgumentInvoker.Frame AsComputed()
        {
            return new ArgumentInvoker.Int32Value(this.ToInt322());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)this.charValue;
        }

        public override byte ToByte()
        {
            return (byte)this.charValue;
        }

        public override short ToInt16()
        {
            return (short)this.charValue;
        }

        public override ushort ToUInt16()
        {
            return this.charValue;
        }

        public override int ToInt322()
        {
            // The code unit is zero-extended, so AsComputed turns 'A' into Int32Value 65.
            return this.charValue;
        }

        public override uint ToUInt32()
        {
            return this.charValue;
        }

        private char charValue;
    }

    private sealed class ByteValue : ArgumentInvoker.Operand
    {
        public ByteValue(byte value)
        {
            this.byteValue = value;
        }

        public override Type GetClrType()
        {
            return typeof(byte);
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.ByteValue(this.byteValue);
        }

        public override object GetValue()
        {
            return this.byteValue;
        }

        public override void SetValue(object value)
        {
            this.byteValue = System.Convert.ToByte(value);
        }

        public override ArgumentInvoker.Frame AsComputed()
        {
            return new ArgumentInvoker.Int32Value(this.ToInt322());
        }

        public override sbyte ToSByte()
        {
            // Values above 127 wrap, so 255 becomes -1. The wider conversions below zero-extend.
            return (sbyte)this.byteValue;
        }

        public override byte ToByte()
        {
            return this.byteValue;
        }

        public override short ToInt16()
        {
            return this.byteValue;
        }

        public override ushort ToUInt16()
        {
            return this.byteValue;
        }

        public override int ToInt322()
        {
            return this.byteValue;
        }

        public override uint ToUInt32()
        {
            return this.byteValue;
        }

        private byte byteValue;
    }

    private sealed partial class SByteValue : ArgumentInvoker.Operand
    {
        public override Type GetClrType()
        {
            return typeof(sbyte);
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.SByteValue(this.sbyteValue);
        }

        public override object GetValue()
        {
            return this.sbyteValue;
        }

        public override void SetValue(object value)
        {
            this.sbyteValue = System.Convert.ToSByte(value);
        }

        public override ArgumentInvoker.Frame AsComputed()
        {
            return new ArgumentInvoker.Int32Value(this.ToInt322());
        }

        public override sbyte ToSByte()
        {
            return this.sbyteValue;
        }

        public override byte ToByte()
        {
            // Reinterprets the bits, so -1 becomes 255. The 16- and 32-bit unsigned conversions
            // below sign-extend first, so -1 becomes 65535 and 4294967295.
            return (byte)this.sbyteValue;
        }

        public override short ToInt16()
        {
            return this.sbyteValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)this.sbyteValue;
        }

        public override int ToInt322()
        {
            // The value is sign-extended, so AsComputed keeps -128 as -128.
            return this.sbyteValue;
        }

        public override uint ToUInt32()
        {
            return (uint)this.sbyteValue;
        }

        private sbyte sbyteValue;
    }

    private sealed class UInt32Value : ArgumentInvoker.Operand
    {
        public UInt32Value(uint value)
        {
            this.uintValue = value;
        }

        public override Type GetClrType()
        {
            return typeof(uint);
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.UInt32Value(this.uintValue);
        }

        public override object GetValue()
        {
            return this.uintValue;
        }

        public override void SetValue(object value)
        {
            this.uintValue = System.Convert.ToUInt32(value);
        }

        /// <summary>
        /// Stays at Int32 width through the unchecked ToInt322, so 4294967295 becomes Int32Value -1
        /// rather than a 64-bit value.
        /// </summary>
        public override ArgumentInvoker.Frame AsComputed()
        {
            return new ArgumentInvoker.Int32Value(this.ToInt322());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)this.uintValue;
        }

        public override byte ToByte()
        {
            return (byte)this.uintValue;
        }

        public override short ToInt16()
        {
            // Keeps the low 16 bits, so 0x00012345 becomes 0x2345.
            return (short)this.uintValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)this.uintValue;
        }

        public override int ToInt322()
        {
            return (int)this.uintValue;
        }

        public override uint ToUInt32()
        {
            return this.uintValue;
        }

        private uint uintValue;
    }

    private sealed partial class UInt64Value : ArgumentInvoker.Operand
    {
        public override Type GetClrType()
        {
            return typeof(ulong);
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.UInt64Value(this.ulongValue);
        }

        public override object GetValue()
        {
            return this.ulongValue;
        }

        public override void SetValue(object value)
        {
            this.ulongValue = System.Convert.ToUInt64(value);
        }

        /// <summary>
        /// Unlike the narrower kinds, this widens to an Int64Value. The cast is unchecked, so
        /// ulong.MaxValue becomes -1.
        /// </summary>
        public override ArgumentInvoker.Frame AsComputed()
        {
            return new ArgumentInvoker.Int64Value(this.ToInt642());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)this.ulongValue;
        }

        public override byte ToByte()
        {
            return (byte)this.ulongValue;
        }

        public override short ToInt16()
        {
            return (short)this.ulongValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)this.ulongValue;
        }

        public override int ToInt322()
        {
            // Keeps the low 32 bits as signed, so 0x1_0000_0005 becomes 5.
            return (int)this.ulongValue;
        }

        public override uint ToUInt32()
        {
            return (uint)this.ulongValue;
        }

        public override long ToInt642()
        {
            return (long)this.ulongValue;
        }

        public override ulong ToUInt64()
        {
            return this.ulongValue;
        }

        private ulong ulongValue;
    }

    private sealed partial class ObjectValue : ArgumentInvoker.Frame
    {
        public override Type GetClrType()
        {
            return typeof(object);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.ObjectValue(this.content);
        }

        public override object GetValue()
        {
            return this.content;
        }

        public override void SetValue(object value)
        {
            // Stores any object, or null, with no conversion.
            this.content = value;
        }

        /// <summary>
        /// True whenever a reference is held, whatever the object is.
        /// </summary>
        public override bool ToBoolean()
        {
            return this.content != null;
        }

        private object content;
    }

    private sealed partial class PointerValue : ArgumentInvoker.Frame
    {
        /// <summary>
        /// Unboxes a System.Reflection.Pointer box to its raw address, with null becoming zero. The
        /// address is then wrapped as an Int32Value in a 32-bit process or an Int64Value in a
        /// 64-bit one. Any non-null value that is not a boxed pointer makes Pointer.Unbox throw.
        /// </summary>
        private unsafe static ArgumentInvoker.Operand WrapPointer(object value)
        {
            IntPtr pointer = value != null ? new IntPtr(Pointer.Unbox(value)) : IntPtr.Zero;
            if (IntPtr.Size == 4)
            {
                return new ArgumentInvoker.Int32Value(pointer.ToInt32());
            }
            return new ArgumentInvoker.Int64Value(pointer.ToInt64());
        }

        public override Type GetClrType()
        {
            return this.targetType;
        }

        public override TypeCode GetTypeCode()
        {
            // Reports an unsigned code of pointer width, even though the wrapped operand holds the
            // address as a signed integer.
            if (IntPtr.Size == 4)
            {
                return TypeCode.UInt32;
            }
            return TypeCode.UInt64;
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.PointerValue(this.target, this.targetType);
        }

        public override object GetValue()
        {
            // Returns the boxed Pointer object itself, not its numeric address.
            return this.target;
        }

        /// <summary>
        /// Both fields are replaced together, because every numeric conversion and ChangeType read
        /// the wrapped operand. Updating only the target would leave them returning the old
        /// address.
        /// </summary>
        public override void SetValue(object value)
        {
            this.target = value;
            this.inner = WrapPointer(value);
        }

        public override bool ToBoolean()
        {
            // Tests the boxed object, so a boxed null pointer still counts as true.
            return this.target != null;
        }

        public override sbyte ToSByte()
        {
            return this.inner.ToSByte();
        }

        public override short ToInt16()
        {
            return this.inner.ToInt16();
        }

        public override int ToInt322()
        {
            return this.inner.ToInt322();
        }

        public override long ToInt642()
        {
            return this.inner.ToInt642();
        }

        public override byte ToByte()
        {
            return this.inner.ToByte();
        }

        public override ushort ToUInt16()
        {
            return this.inner.ToUInt16();
        }

        public override uint ToUInt32()
        {
            return this.inner.ToUInt32();
        }

        public override ulong ToUInt64()
        {
            return this.inner.ToUInt64();
        }

        public override float ToSingle()
        {
            return this.inner.ToSingle();
        }

        public override double ToDouble()
        {
            return this.inner.ToDouble();
        }

        public override IntPtr ToIntPtr()
        {
            return this.inner.ToIntPtr();
        }

        public override UIntPtr ToUIntPtr()
        {
            return this.inner.ToUIntPtr();
        }

        /// <summary>
        /// Unboxes the stored target directly instead of going through the wrapped integer.
        /// </summary>
        public unsafe override void* ToPointer2()
        {
            return Pointer.Unbox(this.target);
        }

        /// <summary>
        /// Delegates to the native-width integer operand, so the result follows that operand's
        /// ChangeType, not DoubleValue's.
        /// </summary>
        public override object ChangeType(Type type, bool asUnsigned)
        {
            return this.inner.ChangeType(type, asUnsigned);
        }

        private object target;

        private Type targetType;

        private ArgumentInvoker.Operand inner;
    }

    private sealed partial class StructValue : ArgumentInvoker.Frame
    {
        public override Type GetClrType()
        {
            // Reports ValueType, not the concrete struct type of the stored value.
            return typeof(ValueType);
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.StructValue(this.structValue);
        }

        public override object GetValue()
        {
            return this.structValue;
        }

        public override void SetValue(object value)
        {
            // Null is allowed, and any boxed value type passes, including primitives such as a
            // boxed int. Reference types throw ArgumentException.
            if (value != null && !(value is ValueType))
            {
                throw new ArgumentException();
            }
            this.structValue = value;
        }

        private object structValue;
    }

    private sealed partial class ArrayValue : ArgumentInvoker.Frame
    {
        public override Type GetClrType()
        {
            return typeof(Array);
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.ArrayValue(this.array);
        }

        public override object GetValue()
        {
            return this.array;
        }

        public override void SetValue(object value)
        {
            // Null is accepted, while any non-array object throws InvalidCastException at the
            // cast.
            this.array = (Array)value;
        }

        public override bool ToBoolean()
        {
            return this.array != null;
        }

        private Array array;
    }

    /// <summary>
    /// Base for the forwarding kinds. It reports IsNullValue as true for every subclass that does
    /// not override it.
    /// </summary>
    private abstract class BoxedValueBase : ArgumentInvoker.Frame
    {
        public override bool IsNullValue()
        {
            return true;
        }
    }

    private sealed partial class ElementRef : ArgumentInvoker.BoxedValueBase
    {
        public override Type GetClrType()
        {
            // GetClrType, GetValue and SetValue all pass straight through to the held operand, so
            // conversions follow its rules.
            return this.inner.GetClrType();
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.ElementRef(this.inner);
        }

        public override object GetValue()
        {
            return this.inner.GetValue();
        }

        public override void SetValue(object value)
        {
            this.inner.SetValue(value);
        }

        /// <summary>
        /// Tests whether an operand is held, not its value, so an inner operand holding zero or
        /// null still gives true.
        /// </summary>
        public override bool ToBoolean()
        {
            return this.inner != null;
        }

        private ArgumentInvoker.Operand inner;
    }

    private sealed partial class OperandPair : ArgumentInvoker.BoxedValueBase
    {
        /// <summary>
        /// Type, value and truth are all taken from the first operand only. The second operand is
        /// touched only by SetValue.
        /// </summary>
        public override Type GetClrType()
        {
            return this.first.GetClrType();
        }

        public override ArgumentInvoker.Operand Clone()
        {
            return new ArgumentInvoker.OperandPair(this.first, this.second);
        }

        public override object GetValue()
        {
            return this.first.GetValue();
        }

        /// <summary>
        /// The first operand converts the input, and the second then receives that converted
        /// result, which keeps both holding the same value. For example, if the first is an
        /// Int16Value, the input 7L is stored as short 7 and the second is set from (short)7.
        /// Reversing the two steps would give the second the unconverted or previous value.
        /// </summary>
        public override void SetValue(object value)
        {
            this.first.SetValue(value);
            this.second.SetValue(this.first.GetValue());
        }

        public override bool ToBoolean()
        {
            return this.first != null;
        }

        private ArgumentInvoker.Operand first;

        private ArgumentInvoker.Operand second;
    }

    private sealed partial class FieldValue : ArgumentInvoker.BoxedValueBase
    {
        private FieldInfo fieldInfo;

        private object owner;
    }
}
