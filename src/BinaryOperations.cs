/*
 * Implements subtraction, multiplication, division and remainder over Operand values, each
 * switching on the TypeCode that ResolveBinaryType yields for the pair. Integer branches read both
 * operands as signed or unsigned according to isUnsigned, compute at that width, and store the bit
 * pattern in an Int32Value or Int64Value. Subtract and Multiply apply checkOverflow through
 * checked arithmetic, so overflow surfaces as OverflowException only when it is requested.
 * Subtract alone treats the UInt32 and UInt64 codes as pointer results and rebuilds a boxed
 * pointer. Codes without a branch throw InvalidOperationException.
 */
using System;
using System.Reflection;

public partial class BinaryOperations {
    /// <summary>
    /// Declared unsafe because the pointer branches call Pointer.Box, which takes a void*.
    /// </summary>
    private unsafe Operand Subtract(Operand left, Operand right, bool checkOverflow, bool isUnsigned) {
        // The resolved code decides both the branch and the width at which each operand is read.
        // Operands of other widths are converted by ToInt32, ToUInt32 and similar.
        TypeCode resultType = ResolveBinaryType(left, right);

        switch (resultType) {
        case TypeCode.Int32: {
                int result;
                // With isUnsigned, both values are read as uint. For example, 1u - 2u wraps to
                // 0xFFFFFFFF when unchecked, and the cast below turns that into -1 under the
                // default unchecked conversion.
                if (isUnsigned) {
                    uint leftValue = left.ToUInt32();
                    uint rightValue = right.ToUInt32();
                    uint difference;
                    if (!checkOverflow) {
                        difference = leftValue - rightValue;
                    } else {
                        // The check applies to the unsigned subtraction itself, so 1u - 2u throws
                        // here even though the stored result is signed.
                        difference = checked(leftValue - rightValue);
                    }
                    result = (int)difference;
                } else {
                    int leftValue = left.ToInt32();
                    int rightValue = right.ToInt32();
                    if (!checkOverflow) {
                        result = leftValue - rightValue;
                    } else {
                        // Signed checked subtraction throws for int.MinValue - 1. The unchecked
                        // path instead wraps that case to int.MaxValue.
                        result = checked(leftValue - rightValue);
                    }
                }
                return new Int32Value(result);
            }
        // The UInt32 code marks a 32-bit pointer result. The offset is computed exactly as in the
        // Int32 branch, but it becomes an address instead of an integer value.
        case TypeCode.UInt32: {
                int offset;
                if (isUnsigned) {
                    uint leftValue = left.ToUInt32();
                    uint rightValue = right.ToUInt32();
                    uint difference;
                    if (!checkOverflow) {
                        difference = leftValue - rightValue;
                    } else {
                        difference = checked(leftValue - rightValue);
                    }
                    offset = (int)difference;
                } else {
                    int leftValue = left.ToInt32();
                    int rightValue = right.ToInt32();
                    if (!checkOverflow) {
                        offset = leftValue - rightValue;
                    } else {
                        offset = checked(leftValue - rightValue);
                    }
                }

                PointerValue pointer;
                // Whichever operand does not carry the result code is skipped, and the other is
                // cast to PointerValue. Its system type is reused for the new pointer, so
                // pointer-minus-integer keeps the pointer's element type whichever side the
                // pointer is on.
                if (left.GetTypeCode() != resultType) {
                    pointer = (PointerValue)right;
                } else {
                    pointer = (PointerValue)left;
                }

                // The difference is used directly as the absolute address. For example, 0x1000
                // minus 0x10 boxes the address 0xFF0.
                IntPtr address = new IntPtr(offset);
                // Pointer.Box wraps the raw address together with the pointer's Type, giving an
                // object that PointerValue can hold.
                object boxed = Pointer.Box(address.ToPointer(), pointer.GetSystemType());
                return new PointerValue(boxed, pointer.GetSystemType());
            }
        // This branch mirrors the Int32 branch at 64 bits, reading through ToUInt64 or ToInt642.
        case TypeCode.Int64: {
                long result;
                if (isUnsigned) {
                    ulong leftValue = left.ToUInt64();
                    ulong rightValue = right.ToUInt64();
                    ulong difference;
                    if (!checkOverflow) {
                        difference = leftValue - rightValue;
                    } else {
                        difference = checked(leftValue - rightValue);
                    }
                    result = (long)difference;
                } else {
                    long leftValue = left.ToInt642();
                    long rightValue = right.ToInt642();
                    if (!checkOverflow) {
                        result = leftValue - rightValue;
                    } else {
                        result = checked(leftValue - rightValue);
                    }
                }
                return new Int64Value(result);
            }
        // This branch is the 64-bit counterpart of the UInt32 pointer branch.
        case TypeCode.UInt64: {
                long offset;
                if (isUnsigned) {
                    ulong leftValue = left.ToUInt64();
                    ulong rightValue = right.ToUInt64();
                    ulong difference;
                    if (!checkOverflow) {
                        difference = leftValue - rightValue;
                    } else {
                        difference = checked(leftValue - rightValue);
                    }
                    // A ulong difference above long.MaxValue keeps its bits as a negative offset
                    // under the default unchecked conversion.
                    offset = (long)difference;
                } else {
                    long leftValue = left.ToInt642();
                    long rightValue = right.ToInt642();
                    if (!checkOverflow) {
                        offset = leftValue - rightValue;
                    } else {
                        offset = checked(leftValue - rightValue);
                    }
                }

                PointerValue pointer;
                if (left.GetTypeCode() != resultType) {
                    pointer = (PointerValue)right;
                } else {
                    pointer = (PointerValue)left;
                }

                // The IntPtr(long) constructor throws OverflowException in a 32-bit process when
                // the offset does not fit in 32 bits.
                IntPtr address = new IntPtr(offset);
                return new PointerValue(Pointer.Box(address.ToPointer(), pointer.GetSystemType()), pointer.GetSystemType());
            }
        // Floating branches ignore checkOverflow, because float subtraction never throws;
        // out-of-range results become infinity or NaN. When isUnsigned is set, each operand is
        // passed through AsValueRef before it is converted.
        case TypeCode.Single: {
                Operand leftOperand;
                if (!isUnsigned) {
                    leftOperand = left;
                } else {
                    leftOperand = left.AsValueRef();
                }
                float leftValue = leftOperand.ToSingle();

                Operand rightOperand;
                if (!isUnsigned) {
                    rightOperand = right;
                } else {
                    rightOperand = right.AsValueRef();
                }
                float rightValue = rightOperand.ToSingle();

                float difference = leftValue - rightValue;
                return new SingleValue(difference);
            }
        case TypeCode.Double: {
                Operand leftOperand;
                if (!isUnsigned) {
                    leftOperand = left;
                } else {
                    leftOperand = left.AsValueRef();
                }
                double leftValue = leftOperand.ToDouble();

                Operand rightOperand;
                if (!isUnsigned) {
                    rightOperand = right;
                } else {
                    rightOperand = right.AsValueRef();
                }
                double rightValue = rightOperand.ToDouble();

                double difference = leftValue - rightValue;
                return new DoubleValue(difference);
            }
        default:
            throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Multiply repeats the integer and floating structure of Subtract but has no pointer branch,
    /// so UInt32 and UInt64 codes fall to the default and throw.
    /// </summary>
    private Operand Multiply(Operand left, Operand right, bool checkOverflow, bool isUnsigned) {
        TypeCode resultType = ResolveBinaryType(left, right);

        switch (resultType) {
        case TypeCode.Int32: {
                int result;
                // With unchecked unsigned multiplication, 0x10000u * 0x10000u wraps to 0. With
                // checkOverflow set, the same product throws OverflowException.
                if (isUnsigned) {
                    uint leftValue = left.ToUInt32();
                    uint rightValue = right.ToUInt32();
                    uint product;
                    if (!checkOverflow) {
                        product = leftValue * rightValue;
                    } else {
                        product = checked(leftValue * rightValue);
                    }
                    result = (int)product;
                } else {
                    int leftValue = left.ToInt32();
                    int rightValue = right.ToInt32();
                    if (!checkOverflow) {
                        result = leftValue * rightValue;
                    } else {
                        // Signed checked multiplication throws for int.MaxValue * 2. Unchecked,
                        // that product wraps to -2.
                        result = checked(leftValue * rightValue);
                    }
                }
                return new Int32Value(result);
            }
        case TypeCode.Int64: {
                long result;
                if (isUnsigned) {
                    ulong leftValue = left.ToUInt64();
                    ulong rightValue = right.ToUInt64();
                    ulong product;
                    if (!checkOverflow) {
                        product = leftValue * rightValue;
                    } else {
                        product = checked(leftValue * rightValue);
                    }
                    // An unsigned 64-bit product above long.MaxValue is stored with its bits
                    // unchanged and reads back as negative.
                    result = (long)product;
                } else {
                    long leftValue = left.ToInt642();
                    long rightValue = right.ToInt642();
                    if (!checkOverflow) {
                        result = leftValue * rightValue;
                    } else {
                        result = checked(leftValue * rightValue);
                    }
                }
                return new Int64Value(result);
            }
        // The float product becomes infinity on overflow rather than throwing, whatever
        // checkOverflow says.
        case TypeCode.Single: {
                Operand leftOperand;
                if (!isUnsigned) {
                    leftOperand = left;
                } else {
                    leftOperand = left.AsValueRef();
                }
                float leftValue = leftOperand.ToSingle();

                Operand rightOperand;
                if (!isUnsigned) {
                    rightOperand = right;
                } else {
                    rightOperand = right.AsValueRef();
                }
                float rightValue = rightOperand.ToSingle();

                float product = leftValue * rightValue;
                return new SingleValue(product);
            }
        case TypeCode.Double: {
                Operand leftOperand;
                if (!isUnsigned) {
                    leftOperand = left;
                } else {
                    leftOperand = left.AsValueRef();
                }
                double leftValue = leftOperand.ToDouble();

                Operand rightOperand;
                if (!isUnsigned) {
                    rightOperand = right;
                } else {
                    rightOperand = right.AsValueRef();
                }
                double rightValue = rightOperand.ToDouble();

                double product = leftValue * rightValue;
                return new DoubleValue(product);
            }
        default:
            throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Divide takes no checkOverflow flag. A zero integer divisor throws DivideByZeroException in
    /// the signed and unsigned branches alike, and signed int.MinValue / -1 throws
    /// OverflowException.
    /// </summary>
    private Operand Divide(Operand left, Operand right, bool isUnsigned) {
        TypeCode resultType = ResolveBinaryType(left, right);

        switch (resultType) {
        case TypeCode.Int32: {
                int result;
                // Reading as unsigned changes the result for negative bit patterns. For example,
                // -1 read as 0xFFFFFFFF divided by 2 gives 2147483647 instead of the signed result
                // 0.
                if (isUnsigned) {
                    uint leftValue = left.ToUInt32();
                    uint rightValue = right.ToUInt32();
                    result = (int)(leftValue / rightValue);
                } else {
                    int leftValue = left.ToInt32();
                    int rightValue = right.ToInt32();
                    // Signed integer division truncates toward zero, so -7 / 2 yields -3.
                    result = leftValue / rightValue;
                }
                return new Int32Value(result);
            }
        case TypeCode.Int64: {
                long result;
                if (isUnsigned) {
                    ulong leftValue = left.ToUInt64();
                    ulong rightValue = right.ToUInt64();
                    // The quotient of two ulongs never exceeds the dividend, but a quotient above
                    // long.MaxValue is still stored as a negative long.
                    result = (long)(leftValue / rightValue);
                } else {
                    long leftValue = left.ToInt642();
                    long rightValue = right.ToInt642();
                    result = leftValue / rightValue;
                }
                return new Int64Value(result);
            }
        // Float division by zero yields infinity or NaN and does not throw.
        case TypeCode.Single: {
                Operand leftOperand;
                if (!isUnsigned) {
                    leftOperand = left;
                } else {
                    leftOperand = left.AsValueRef();
                }
                float leftValue = leftOperand.ToSingle();

                Operand rightOperand;
                if (!isUnsigned) {
                    rightOperand = right;
                } else {
                    rightOperand = right.AsValueRef();
                }
                float rightValue = rightOperand.ToSingle();

                return new SingleValue(leftValue / rightValue);
            }
        case TypeCode.Double: {
                Operand leftOperand;
                if (!isUnsigned) {
                    leftOperand = left;
                } else {
                    leftOperand = left.AsValueRef();
                }
                double leftValue = leftOperand.ToDouble();

                Operand rightOperand;
                if (!isUnsigned) {
                    rightOperand = right;
                } else {
                    rightOperand = right.AsValueRef();
                }
                double rightValue = rightOperand.ToDouble();

                return new DoubleValue(leftValue / rightValue);
            }
        default:
            throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// The type code shared by both operands picks the branch, as in Divide. Floating-point and
    /// pointer operands have no branch and throw.
    /// </summary>
    private Operand Remainder(Operand left, Operand right, bool isUnsigned) {
        TypeCode resultType = ResolveBinaryType(left, right);

        // A signed remainder takes the dividend's sign, so -7 % 2 gives -1. Read unsigned, -7
        // becomes 4294967289, and 4294967289 % 2 gives 1.
        if (resultType == TypeCode.Int32) {
            if (isUnsigned) {
                uint leftValue = left.ToUInt32();
                uint rightValue = right.ToUInt32();
                // A zero divisor throws DivideByZeroException here, as in the signed branch.
                return new Int32Value((int)(leftValue % rightValue));
            }

            int leftInt = left.ToInt32();
            int rightInt = right.ToInt32();
            return new Int32Value(leftInt % rightInt);
        }

        if (resultType == TypeCode.Int64) {
            if (isUnsigned) {
                ulong leftValue = left.ToUInt64();
                ulong rightValue = right.ToUInt64();
                // The unsigned remainder is smaller than the divisor, but a remainder above
                // long.MaxValue is still stored as a negative long.
                return new Int64Value((long)(leftValue % rightValue));
            }

            long leftLong = left.ToInt642();
            long rightLong = right.ToInt642();
            // A zero divisor throws DivideByZeroException. The remainder takes the sign of
            // leftLong, as in the 32-bit case.
            return new Int64Value(leftLong % rightLong);
        }

        throw new InvalidOperationException();
    }
}
