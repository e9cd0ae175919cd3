/*
 * Numeric value objects for 32-bit integers, 64-bit integers and single-precision floats, each
 * holding one primitive in a `value` field and converting it to other primitive types on request.
 * The static operations take two `IValue` operands, read each through the `As*` method of the
 * operation's width and type, and return a new value object without changing either operand.
 * `isUnsigned` switches to reading the same bits as unsigned, and `checkOverflow` runs the
 * operation in a checked context so overflow throws `OverflowException` instead of wrapping.
 * Comparisons return their result as a small integer flag inside an `Int32Value`.
 */
using System;

public partial class Arithmetic
{
    private sealed partial class Int32Value : ValueBase
    {
        public static IValue Add(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.AsUInt32();
                uint b = right.AsUInt32();
                // Only the `uint` addition sits inside `checked`; the cast to `int` is outside it.
                // For example, 4294967295 + 1 throws when checked and wraps to 0 when not.
                result = checkOverflow ? (int)checked(a + b) : (int)(a + b);
            }
            else
            {
                int a = left.AsInt32();
                int b = right.AsInt32();
                // With `checkOverflow`, `int.MaxValue` + 1 throws `OverflowException`; without it,
                // the sum wraps to `int.MinValue`.
                result = checkOverflow ? checked(a + b) : a + b;
            }
            return new Int32Value(result);
        }

        public override ushort AsUInt16()
        {
            // Keeps only the low 16 bits, so 65537 becomes 1 and -1 becomes 65535.
            return (ushort)value;
        }

        public static IValue ShiftLeft(IValue left, IValue right)
        {
            int a = left.AsInt32();
            int count = right.AsInt32();
            // Masking keeps the shift count in 0..31, so a count of 33 shifts by 1 and a count of
            // -1 shifts by 31.
            return new Int32Value(a << (count & 31));
        }

        // Result flags: 1 = equal, 8 = greater, 16 = less.
        public static IValue Maximum(IValue left, IValue right, bool isUnsigned)
        {
            int flags;
            // The result is one of the flags, never either operand. The bits 0xFFFFFFFF against 1
            // give 8 when unsigned, but read as signed they are -1 against 1 and give 16.
            if (isUnsigned)
            {
                uint a = left.AsUInt32();
                uint b = right.AsUInt32();
                if (a == b)
                {
                    flags = 1;
                }
                else
                {
                    // The equal case is handled above, so `a <= b` here means strictly less.
                    flags = a <= b ? 16 : 8;
                }
            }
            else
            {
                int a = left.AsInt32();
                int b = right.AsInt32();
                if (a == b)
                {
                    flags = 1;
                }
                else
                {
                    flags = a <= b ? 16 : 8;
                }
            }
            return new Int32Value(flags);
        }

        public override double AsDouble()
        {
            return value;
        }

        public override ulong AsUInt64()
        {
            // Going through `uint` zero-extends, so -1 becomes 4294967295 rather than
            // `ulong.MaxValue`.
            return (uint)value;
        }

        public override IValue Unwrap()
        {
            // Reads the same 32 bits as unsigned; `SingleValue` operations call this when
            // `isUnsigned` is set.
            return new UInt32Value((uint)value);
        }

        public override float AsSingle()
        {
            // Integers above 2^24 can round, for example 16777217 becomes 16777216f.
            return value;
        }

        public override IValue Dereference()
        {
            // Returns a separate object with the same value, so a later `Assign` on one does not
            // change the other.
            return new Int32Value(value);
        }

        public override Type GetValueType()
        {
            return typeof(int);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int32;
        }

        public static IValue BitwiseOr(IValue left, IValue right)
        {
            int a = left.AsInt32();
            int b = right.AsInt32();
            return new Int32Value(a | b);
        }

        public static IValue Subtract(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
        {
            int result;
            if (isUnsigned)
            {
                uint a = left.AsUInt32();
                uint b = right.AsUInt32();
                // When checked, 0 - 1 throws because the `uint` result would be negative; when
                // unchecked, it wraps to `uint.MaxValue`, whose bits read as -1.
                result = checkOverflow ? (int)checked(a - b) : (int)(a - b);
            }
            else
            {
                int a = left.AsInt32();
                int b = right.AsInt32();
                result = checkOverflow ? checked(a - b) : a - b;
            }
            return new Int32Value(result);
        }

        public static IValue Negate(IValue operand)
        {
            // `int.MinValue` has no positive `int` counterpart; outside a checked context,
            // negating it yields `int.MinValue` again.
            return new Int32Value(-operand.AsInt32());
        }

        public override long AsInt64()
        {
            return value;
        }

        public override short AsInt16()
        {
            return (short)value;
        }

        public override int AsInt32()
        {
            return value;
        }

        public static IValue Divide(IValue left, IValue right, bool isUnsigned)
        {
            // Unlike `Add` and `Subtract`, this takes no `checkOverflow` flag, and a zero divisor
            // throws `DivideByZeroException`. Unsigned 0xFFFFFFFF / 2 gives 2147483647, while
            // signed -1 / 2 gives 0.
            int result;
            if (isUnsigned)
            {
                uint a = left.AsUInt32();
                uint b = right.AsUInt32();
                result = (int)(a / b);
            }
            else
            {
                int a = left.AsInt32();
                int b = right.AsInt32();
                result = a / b;
            }
            return new Int32Value(result);
        }

        public override void Assign(object newValue)
        {
            // `Convert.ToInt32` rounds fractions to the nearest even integer (2.5 becomes 2),
            // throws `OverflowException` for values outside the `int` range, and turns null into
            // 0.
            value = Convert.ToInt32(newValue);
        }
    }


    private sealed partial class Int64Value : ValueBase
    {
        /// <summary>
        /// The 64-bit value this object wraps; in this code only `Assign` replaces it after
        /// construction.
        /// </summary>
        private long value;

        public static IValue Multiply(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong a = left.AsUInt64();
                ulong b = right.AsUInt64();
                // Unsigned products above `ulong.MaxValue`, such as 2^32 * 2^32, throw when
                // checked and otherwise keep the low 64 bits.
                result = checkOverflow ? (long)checked(a * b) : (long)(a * b);
            }
            else
            {
                long a = left.AsInt64();
                long b = right.AsInt64();
                result = checkOverflow ? checked(a * b) : a * b;
            }
            return new Int64Value(result);
        }

        public override char AsChar()
        {
            // Keeps only the low 16 bits as a UTF-16 code unit.
            return (char)value;
        }

        public static IValue BitwiseXor(IValue left, IValue right)
        {
            long a = left.AsInt64();
            long b = right.AsInt64();
            return new Int64Value(a ^ b);
        }

        public override short AsInt16()
        {
            return (short)value;
        }

        public static IValue BitwiseAnd(IValue left, IValue right)
        {
            long a = left.AsInt64();
            long b = right.AsInt64();
            return new Int64Value(a & b);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)value;
        }

        public override IValue Unwrap()
        {
            // Reads the same 64 bits as unsigned, so -1 becomes `ulong.MaxValue`.
            return new UInt64Value((ulong)value);
        }

        public override int AsInt32()
        {
            return (int)value;
        }

        public static IValue ShiftLeft(IValue left, IValue right)
        {
            long a = left.AsInt64();
            int count = right.AsInt32();
            // Masking keeps the shift count in 0..63, so a count of 65 shifts by 1.
            return new Int64Value(a << (count & 63));
        }

        public override IValue Dereference()
        {
            return new Int64Value(value);
        }

        public static IValue Add(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong a = left.AsUInt64();
                ulong b = right.AsUInt64();
                result = checkOverflow ? (long)checked(a + b) : (long)(a + b);
            }
            else
            {
                long a = left.AsInt64();
                long b = right.AsInt64();
                result = checkOverflow ? checked(a + b) : a + b;
            }
            return new Int64Value(result);
        }

        public static IValue Negate(IValue operand)
        {
            return new Int64Value(-operand.AsInt64());
        }

        public static IValue Remainder(IValue left, IValue right, bool isUnsigned)
        {
            // A zero divisor throws `DivideByZeroException` on both paths. The sign of a signed
            // result follows the dividend: -7 % 2 gives -1.
            if (isUnsigned)
            {
                ulong a = left.AsUInt64();
                ulong b = right.AsUInt64();
                return new Int64Value((long)(a % b));
            }
            long x = left.AsInt64();
            long y = right.AsInt64();
            return new Int64Value(x % y);
        }

        // Result flags: 1 = equal, 8 = greater, 16 = less.
        public static IValue Compare(IValue left, IValue right, bool isUnsigned)
        {
            // Uses the same flag scheme as `Int32Value.Maximum` but on 64-bit operands. The result
            // is still an `Int32Value`.
            int flags;
            if (isUnsigned)
            {
                ulong a = left.AsUInt64();
                ulong b = right.AsUInt64();
                if (a == b)
                {
                    flags = 1;
                }
                else
                {
                    flags = a <= b ? 16 : 8;
                }
            }
            else
            {
                long a = left.AsInt64();
                long b = right.AsInt64();
                if (a == b)
                {
                    flags = 1;
                }
                else
                {
                    flags = a <= b ? 16 : 8;
                }
            }
            return new Int32Value(flags);
        }

        public static IValue ShiftRight(IValue left, IValue right, bool isUnsigned)
        {
            // The unsigned path shifts zeros in from the top, while the signed path copies the
            // sign bit. So -8 >> 1 gives -4 when signed and 0x7FFFFFFFFFFFFFFC when unsigned.
            if (isUnsigned)
            {
                ulong a = left.AsUInt64();
                int count = right.AsInt32();
                return new Int64Value((long)(a >> (count & 63)));
            }
            long x = left.AsInt64();
            int shift = right.AsInt32();
            return new Int64Value(x >> (shift & 63));
        }

        public static IValue BitwiseOr(IValue left, IValue right)
        {
            long a = left.AsInt64();
            long b = right.AsInt64();
            return new Int64Value(a | b);
        }

        public override bool AsBoolean()
        {
            // Any nonzero value, including negative ones, is true.
            return value != 0L;
        }

        public override double AsDouble()
        {
            return value;
        }

        public override void Assign(object newValue)
        {
            value = Convert.ToInt64(newValue);
        }

        public override unsafe void* AsPointer()
        {
            // Goes through `ToNativeInt`, so on 4-byte pointers the address is truncated to its
            // low 32 bits first.
            return ToNativeInt().ToPointer();
        }

        public static IValue BitwiseNot(IValue operand)
        {
            return new Int64Value(~operand.AsInt64());
        }

        public override uint AsUInt32()
        {
            return (uint)value;
        }

        public override object GetValue()
        {
            return value;
        }

        public override UIntPtr ToNativeUInt()
        {
            // On 4-byte pointers the value is cut to 32 bits first, because `UIntPtr(ulong)`
            // throws `OverflowException` there for values above `uint.MaxValue`.
            if (UIntPtr.Size != 4)
            {
                return new UIntPtr((ulong)value);
            }
            return new UIntPtr((uint)value);
        }

        public override ulong AsUInt64()
        {
            return (ulong)value;
        }

        public static IValue Subtract(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong a = left.AsUInt64();
                ulong b = right.AsUInt64();
                // When checked, 3 - 5 throws because the `ulong` result would be negative; when
                // unchecked, it wraps to 2^64 - 2, whose bits read as -2.
                result = checkOverflow ? (long)checked(a - b) : (long)(a - b);
            }
            else
            {
                long a = left.AsInt64();
                long b = right.AsInt64();
                result = checkOverflow ? checked(a - b) : a - b;
            }
            return new Int64Value(result);
        }

        public override long AsInt64()
        {
            return value;
        }

        public static IValue Divide(IValue left, IValue right, bool isUnsigned)
        {
            long result;
            if (isUnsigned)
            {
                ulong a = left.AsUInt64();
                ulong b = right.AsUInt64();
                // A zero divisor throws `DivideByZeroException`. Unsigned division of
                // `ulong.MaxValue` by 2 gives `long.MaxValue`, where the signed -1 / 2 gives 0.
                result = (long)(a / b);
            }
            else
            {
                long a = left.AsInt64();
                long b = right.AsInt64();
                result = a / b;
            }
            return new Int64Value(result);
        }

        public override byte AsByte()
        {
            return (byte)value;
        }

        public override ushort AsUInt16()
        {
            return (ushort)value;
        }

        public override IntPtr ToNativeInt()
        {
            // `IntPtr(long)` throws on 4-byte pointers for values outside the `int` range, so the
            // value is cast to `int` there first.
            if (IntPtr.Size != 4)
            {
                return new IntPtr(value);
            }
            return new IntPtr((int)value);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int64;
        }

        public override float AsSingle()
        {
            // Conversion to `float` keeps about 24 significant bits, so large values round.
            return value;
        }
    }


    private sealed partial class SingleValue : ValueBase
    {
        /// <summary>
        /// The single-precision value this object wraps, read directly by the conversion methods
        /// below.
        /// </summary>
        private float value;

        public override int AsInt32()
        {
            // Truncates toward zero, so 2.9f gives 2 and -2.9f gives -2.
            return (int)value;
        }

        public override bool AsBoolean()
        {
            // `Convert.ToBoolean` treats any nonzero value as true, including NaN.
            return Convert.ToBoolean(value);
        }

        public override sbyte AsSByte()
        {
            return (sbyte)value;
        }

        public override byte AsByte()
        {
            return (byte)value;
        }

        public override double AsDouble()
        {
            return value;
        }

        public override long AsInt64()
        {
            return (long)value;
        }

        public override ulong AsUInt64()
        {
            return (ulong)value;
        }

        public override IValue Dereference()
        {
            return new SingleValue(value);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Single;
        }

        public static IValue Divide(IValue left, IValue right, bool isUnsigned)
        {
            // When `isUnsigned` is set, each operand first goes through `Unwrap`, which for
            // `Int32Value` and `Int64Value` yields the unsigned reading of the same bits. Float
            // division never throws: dividing by zero gives an infinity, or NaN for 0 / 0.
            IValue dividend = isUnsigned ? left.Unwrap() : left;
            float a = dividend.AsSingle();
            IValue divisor = isUnsigned ? right.Unwrap() : right;
            float b = divisor.AsSingle();
            return new SingleValue(a / b);
        }

        public override short AsInt16()
        {
            return (short)value;
        }

        public static IValue Subtract(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
        {
            // Operands are unwrapped the same way as in `Divide` before being read as `float`, and
            // the difference is computed in single precision.
            IValue minuend = isUnsigned ? left.Unwrap() : left;
            float a = minuend.AsSingle();
            IValue subtrahend = isUnsigned ? right.Unwrap() : right;
            float b = subtrahend.AsSingle();
            return new SingleValue(a - b);
        }

        public override Type GetValueType()
        {
            return typeof(float);
        }

        public override ushort AsUInt16()
        {
            return (ushort)value;
        }

        public override float AsSingle()
        {
            return value;
        }
    }
}
