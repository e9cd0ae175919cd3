/*
 * Four nested operand classes each wrap one primitive (int, long, float or double) and derive from
 * Frame. Each reports its native type and TypeCode, clones itself through Copy, and exposes its
 * value boxed through GetValue or replaced through SetValue, which converts with the Convert
 * class. The To* members use plain casts with no checked keyword, so they narrow or truncate
 * rather than validate. The int, long and float classes also define CastTo, which performs checked
 * conversions to a target picked by Type; the isUnsigned flag makes the integer classes first read
 * the stored bits as unsigned. The int and long classes define Normalize, which returns the
 * unsigned counterpart holding the same bits.
 */
using System;

public partial class ValueConverter
{
    private sealed partial class Int32Value : Frame
    {
        /// <summary>
        /// Mutable: SetValue overwrites it in place, so callers that need an independent operand
        /// take one through Copy.
        /// </summary>
        private int intValue;

        public Int32Value(int value)
        {
            intValue = value;
        }

        public override Type GetNativeType()
        {
            return typeof(int);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int32;
        }

        /// <summary>
        /// Reinterprets the bits as unsigned, so -1 becomes uint.MaxValue.
        /// </summary>
        public override Operand Normalize()
        {
            return new UInt32Value((uint)intValue);
        }

        public override Operand Copy()
        {
            return new Int32Value(intValue);
        }

        public override object GetValue()
        {
            return intValue;
        }

        public override void SetValue(object value)
        {
            // Convert.ToInt32 rounds non-integral numbers to the nearest even integer (2.5 becomes
            // 2, 3.5 becomes 4), returns 0 for null and throws OverflowException when the value is
            // outside the int range.
            intValue = Convert.ToInt32(value);
        }

        public override bool ToBoolean()
        {
            return intValue != 0;
        }

        public override char ToChar()
        {
            return (char)intValue;
        }

        public override byte ToByte()
        {
            // Keeps the low 8 bits, so 300 becomes 44.
            return (byte)intValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)intValue;
        }

        public override short ToInt16()
        {
            return (short)intValue;
        }

        public override int ToInt32()
        {
            return intValue;
        }

        public override long ToInt64()
        {
            // Sign-extends, so -1 stays -1, unlike ToUInt64 below.
            return intValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)intValue;
        }

        public override uint ToUInt32()
        {
            return (uint)intValue;
        }

        public override ulong ToUInt64()
        {
            // Zero-extends through uint, so -1 becomes 4294967295.
            return (uint)intValue;
        }

        public override float ToSingle()
        {
            // A float holds 24 significant bits, so 16777217 comes back as 16777216.
            return intValue;
        }

        public override double ToDouble()
        {
            return intValue;
        }

        public override IntPtr ToNativeInt()
        {
            // The int constructor sign-extends on 64-bit processes, so -1 becomes an all-ones
            // pointer-sized value.
            return new IntPtr(intValue);
        }

        public override UIntPtr ToNativeUInt()
        {
            // Reinterprets through uint, so -1 becomes 0xFFFFFFFF at either pointer size.
            return new UIntPtr((uint)intValue);
        }

        /// <summary>
        /// Every case that wraps a cast in checked throws OverflowException when the value does not
        /// fit. A checked expression also covers the casts nested inside it, so with isUnsigned
        /// set, a negative value throws in those cases.
        /// </summary>
        public override object CastTo(Type targetType, bool isUnsigned)
        {
            if (targetType == typeof(IntPtr))
            {
                if (IntPtr.Size == 4)
                {
                    return new IntPtr(isUnsigned ? checked((int)checked((uint)intValue)) : intValue);
                }
                // On 64-bit the unsigned path zero-extends, so -1 becomes 4294967295 instead of
                // -1.
                return new IntPtr(isUnsigned ? (long)(uint)intValue : intValue);
            }
            if (targetType == typeof(UIntPtr))
            {
                // The signed path rejects negatives, while the unsigned path reinterprets, so -1
                // becomes 0xFFFFFFFF.
                return new UIntPtr(isUnsigned ? (uint)intValue : checked((uint)intValue));
            }
            switch (Type.GetTypeCode(targetType))
            {
                case TypeCode.SByte:
                    return isUnsigned ? checked((sbyte)(uint)intValue) : checked((sbyte)intValue);
                case TypeCode.Byte:
                    return isUnsigned ? checked((byte)checked((uint)intValue)) : checked((byte)intValue);
                case TypeCode.Int16:
                    return isUnsigned ? checked((short)checked((uint)intValue)) : checked((short)intValue);
                case TypeCode.UInt16:
                    return isUnsigned ? checked((ushort)checked((uint)intValue)) : checked((ushort)intValue);
                case TypeCode.Int32:
                    return isUnsigned ? checked((int)checked((uint)intValue)) : intValue;
                case TypeCode.UInt32:
                    // Unsigned reinterprets the bits (-1 gives 4294967295); signed throws on any
                    // negative.
                    return isUnsigned ? (uint)intValue : checked((uint)intValue);
                case TypeCode.Int64:
                    // Zero-extension through uint: -1 gives 4294967295L, while the signed path
                    // gives -1L.
                    return isUnsigned ? (long)(uint)intValue : intValue;
                case TypeCode.UInt64:
                    // As with Int64, the unsigned path gives 4294967295 for -1; the signed path
                    // throws for it.
                    return isUnsigned ? (ulong)(uint)intValue : checked((ulong)intValue);
                case TypeCode.Double:
                    // Unsigned -1 becomes 4294967295.0; signed -1 stays -1.0.
                    return isUnsigned ? (double)(uint)intValue : intValue;
            }
            // Reached for target codes without a case, among them Boolean, Char, Single and
            // Decimal.
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Holds a 64-bit signed value. The To* members truncate silently, while CastTo checks for
    /// overflow.
    /// </summary>
    private sealed class Int64Value : Frame
    {
        private long longValue;

        public Int64Value(long value)
        {
            longValue = value;
        }

        public override Type GetNativeType()
        {
            return typeof(long);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int64;
        }

        public override Operand Normalize()
        {
            // Reinterprets the bits as unsigned, so -1 becomes ulong.MaxValue.
            return new UInt64Value((ulong)longValue);
        }

        public override Operand Copy()
        {
            return new Int64Value(longValue);
        }

        public override object GetValue()
        {
            return longValue;
        }

        public override void SetValue(object value)
        {
            // Rounds to the nearest even integer and throws OverflowException outside the long
            // range; null yields 0.
            longValue = Convert.ToInt64(value);
        }

        public override bool ToBoolean()
        {
            return longValue != 0;
        }

        public override char ToChar()
        {
            return (char)longValue;
        }

        public override byte ToByte()
        {
            return (byte)longValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)longValue;
        }

        public override short ToInt16()
        {
            return (short)longValue;
        }

        public override int ToInt32()
        {
            // Keeps the low 32 bits, so 0x1_0000_0005 becomes 5.
            return (int)longValue;
        }

        public override long ToInt64()
        {
            return longValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)longValue;
        }

        public override uint ToUInt32()
        {
            return (uint)longValue;
        }

        public override ulong ToUInt64()
        {
            return (ulong)longValue;
        }

        public override float ToSingle()
        {
            // Exact only up to 2^24 in magnitude; larger values round to the nearest representable
            // float.
            return longValue;
        }

        public override double ToDouble()
        {
            // Exact only up to 2^53 in magnitude; for example 9007199254740993 rounds to
            // 9007199254740992.
            return longValue;
        }

        public override IntPtr ToNativeInt()
        {
            // Narrowing to int first matters on 32-bit processes, where the long constructor
            // throws for values outside the int range.
            if (IntPtr.Size == 4)
            {
                return new IntPtr((int)longValue);
            }
            return new IntPtr(longValue);
        }

        public override UIntPtr ToNativeUInt()
        {
            // On 32-bit the value is cut to its low 32 bits, zero-extended, so -1 becomes
            // 4294967295, which the UIntPtr constructor accepts; on 64-bit -1 becomes
            // ulong.MaxValue.
            long value = UIntPtr.Size == 4 ? (uint)longValue : longValue;
            return new UIntPtr((ulong)value);
        }

        public override object CastTo(Type targetType, bool isUnsigned)
        {
            if (targetType == typeof(IntPtr))
            {
                // On a 32-bit process the IntPtr constructor can still throw when the value
                // exceeds the int range.
                return new IntPtr(isUnsigned ? checked((long)checked((ulong)longValue)) : longValue);
            }
            if (targetType == typeof(UIntPtr))
            {
                return new UIntPtr(isUnsigned ? (ulong)longValue : checked((ulong)longValue));
            }
            switch (Type.GetTypeCode(targetType))
            {
                case TypeCode.SByte:
                    return isUnsigned ? checked((sbyte)(ulong)longValue) : checked((sbyte)longValue);
                case TypeCode.Byte:
                    return isUnsigned ? checked((byte)checked((ulong)longValue)) : checked((byte)longValue);
                case TypeCode.Int16:
                    return isUnsigned ? checked((short)(ulong)longValue) : checked((short)longValue);
                case TypeCode.UInt16:
                    // The uint cast is inside checked too, so 0x1_0000_0005 throws rather than
                    // yielding 5.
                    return isUnsigned ? checked((ushort)(uint)longValue) : checked((ushort)longValue);
                case TypeCode.Int32:
                    return isUnsigned ? checked((int)checked((ulong)longValue)) : checked((int)longValue);
                case TypeCode.UInt32:
                    return isUnsigned ? checked((uint)checked((ulong)longValue)) : checked((uint)longValue);
                case TypeCode.Int64:
                    // The inner ulong cast is checked as well, so a negative value throws rather
                    // than passing through.
                    return isUnsigned ? checked((long)(ulong)longValue) : longValue;
                case TypeCode.UInt64:
                    // The unsigned path reinterprets: -1 becomes 18446744073709551615. The signed
                    // path throws on negatives.
                    return isUnsigned ? (ulong)longValue : checked((ulong)longValue);
                case TypeCode.Double:
                    // Unsigned -1 becomes about 1.8446744073709552E19; signed keeps -1.0.
                    return isUnsigned ? (double)(ulong)longValue : longValue;
            }
            // Unhandled target codes such as Boolean, Char or Single end here.
            throw new ArgumentException();
        }
    }

    private sealed partial class FloatValue : Frame
    {
        private float floatValue;

        public FloatValue(float value)
        {
            floatValue = value;
        }

        public override Type GetNativeType()
        {
            return typeof(float);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Single;
        }

        public override Operand Copy()
        {
            return new FloatValue(floatValue);
        }

        public override object GetValue()
        {
            return floatValue;
        }

        public override void SetValue(object value)
        {
            floatValue = Convert.ToSingle(value);
        }

        public override bool ToBoolean()
        {
            // True for any nonzero value, NaN included.
            return Convert.ToBoolean(floatValue);
        }

        public override sbyte ToSByte()
        {
            // The fraction is dropped toward zero, so -2.7f gives -2.
            return (sbyte)floatValue;
        }

        public override short ToInt16()
        {
            return (short)floatValue;
        }

        public override int ToInt32()
        {
            return (int)floatValue;
        }

        public override long ToInt64()
        {
            return (long)floatValue;
        }

        public override char ToChar()
        {
            // Goes through ushort, so 65.9f truncates to 65 and yields 'A'.
            return (char)(ushort)floatValue;
        }

        public override byte ToByte()
        {
            return (byte)floatValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)floatValue;
        }

        public override uint ToUInt32()
        {
            return (uint)floatValue;
        }

        public override ulong ToUInt64()
        {
            return (ulong)floatValue;
        }

        public override float ToSingle()
        {
            return floatValue;
        }

        public override double ToDouble()
        {
            // Widening is exact, but it shows the float's rounding: 0.1f becomes about
            // 0.10000000149.
            return floatValue;
        }

        public override IntPtr ToNativeInt()
        {
            // Converts to int or long by pointer size, so the value passed matches the width of
            // IntPtr.
            if (IntPtr.Size == 4)
            {
                return new IntPtr((int)floatValue);
            }
            return new IntPtr((long)floatValue);
        }

        public override UIntPtr ToNativeUInt()
        {
            if (IntPtr.Size == 4)
            {
                return new UIntPtr((uint)floatValue);
            }
            return new UIntPtr((ulong)floatValue);
        }

        public override object CastTo(Type targetType, bool isUnsigned)
        {
            if (targetType == typeof(IntPtr))
            {
                // Checked float conversions truncate toward zero and throw OverflowException for
                // NaN, infinities and results out of range.
                return new IntPtr(checked((long)floatValue));
            }
            if (targetType == typeof(UIntPtr))
            {
                return new UIntPtr(checked((ulong)floatValue));
            }
            switch (Type.GetTypeCode(targetType))
            {
                case TypeCode.SByte:
                    // The uint step accepts only results that are not negative after truncation,
                    // so 1.5f gives 1, -0.5f gives 0 and -1.5f throws.
                    return isUnsigned ? checked((sbyte)checked((uint)floatValue)) : checked((sbyte)floatValue);
                case TypeCode.Byte:
                    // isUnsigned has no effect here; the float is range-checked directly against
                    // the target.
                    return checked((byte)floatValue);
                case TypeCode.Int16:
                    return isUnsigned ? checked((short)checked((uint)floatValue)) : checked((short)floatValue);
                case TypeCode.UInt16:
                    return checked((ushort)floatValue);
                case TypeCode.Int32:
                    return checked((int)floatValue);
                case TypeCode.UInt32:
                    return checked((uint)floatValue);
                case TypeCode.Int64:
                    return checked((long)floatValue);
                case TypeCode.UInt64:
                    return checked((ulong)floatValue);
                case TypeCode.Double:
                    // Exact widening; isUnsigned is ignored.
                    return (double)floatValue;
            }
            throw new ArgumentException();
        }
    }

    private sealed partial class DoubleValue : Frame
    {
        private double doubleValue;

        public DoubleValue(double value)
        {
            doubleValue = value;
        }

        public override Type GetNativeType()
        {
            return typeof(double);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }

        public override Operand Copy()
        {
            return new DoubleValue(doubleValue);
        }

        public override object GetValue()
        {
            return doubleValue;
        }

        public override void SetValue(object value)
        {
            doubleValue = Convert.ToDouble(value);
        }

        public override bool ToBoolean()
        {
            // True for any nonzero value; NaN also counts as nonzero.
            return Convert.ToBoolean(doubleValue);
        }

        public override sbyte ToSByte()
        {
            return (sbyte)doubleValue;
        }

        public override short ToInt16()
        {
            return (short)doubleValue;
        }

        public override int ToInt32()
        {
            return (int)doubleValue;
        }

        public override long ToInt64()
        {
            return (long)doubleValue;
        }

        public override char ToChar()
        {
            // Truncates toward zero straight to char, with no ushort step as in FloatValue.
            return (char)doubleValue;
        }

        public override byte ToByte()
        {
            return (byte)doubleValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)doubleValue;
        }

        public override uint ToUInt32()
        {
            return (uint)doubleValue;
        }

        public override ulong ToUInt64()
        {
            return (ulong)doubleValue;
        }

        public override float ToSingle()
        {
            // Rounds to the nearest float; magnitudes beyond float's range become infinity.
            return (float)doubleValue;
        }

        public override double ToDouble()
        {
            return doubleValue;
        }

        public override IntPtr ToNativeInt()
        {
            if (IntPtr.Size == 4)
            {
                return new IntPtr((int)doubleValue);
            }
            return new IntPtr((long)doubleValue);
        }

        public override UIntPtr ToNativeUInt()
        {
            // Chooses the same way as ToNativeInt, testing for 64-bit first and falling back to
            // uint on 32-bit.
            if (IntPtr.Size != 4)
            {
                return new UIntPtr((ulong)doubleValue);
            }
            return new UIntPtr((uint)doubleValue);
        }
    }
}
