/*
 * These nested classes expose a storage location or a native value as an Operand, so callers can
 * read, write, copy and convert it in one uniform way. The field and array-element accessors use
 * reflection on a target they hold. The native-int, native-uint and enum accessors keep the raw
 * value alongside a cached 32- or 64-bit integer operand, and that operand does the numeric
 * conversions. The pointer operand reads and writes unmanaged memory through Marshal. In the three
 * wrapper-based classes, the constructor goes through SetValue, so the raw value and its wrapper
 * are always set together.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

public partial class ValueConverter
{
  private sealed partial class ChainedAccessor : PrimitiveValueBase
  {
    /// <summary>
    /// Writes the first operand, then reads it back and passes the result to the second, so the
    /// second receives whatever the first actually holds after its own conversion. Swapping the two
    /// steps would hand the second operand the old value.
    /// </summary>
    public override void SetValue(object value)
    {
      this.firstValue.SetValue(value);
      this.secondValue.SetValue(this.firstValue.GetValue());
    }

    /// <summary>
    /// Only tests whether the first operand object exists, not what value it holds.
    /// </summary>
    public override bool ToBoolean()
    {
      return this.firstValue != null;
    }
  }

  /// <summary>
  /// Reads and writes one field of the held instance through FieldInfo; for a static field the
  /// instance is not used by reflection.
  /// </summary>
  private sealed class FieldAccessor : PrimitiveValueBase
  {
    private FieldInfo fieldInfo;
    private object instance;

    public FieldAccessor(FieldInfo field, object target)
    {
      this.fieldInfo = field;
      this.instance = target;
    }

    public override Type GetNativeType()
    {
      return this.fieldInfo.FieldType;
    }

    /// <summary>
    /// The copy shares the same FieldInfo and target object, so both copies read and write the same
    /// field.
    /// </summary>
    public override Operand Copy()
    {
      return new FieldAccessor(this.fieldInfo, this.instance);
    }

    public override object GetValue()
    {
      return this.fieldInfo.GetValue(this.instance);
    }

    public override void SetValue(object value)
    {
      this.fieldInfo.SetValue(this.instance, value);
    }
  }

  /// <summary>
  /// Addresses one slot of an array by index; reads and writes go through Array.GetValue and
  /// Array.SetValue, which check the index bounds.
  /// </summary>
  private sealed class ArrayElementAccessor : PrimitiveValueBase
  {
    private Array array;
    private int index;

    public ArrayElementAccessor(Array array, int index)
    {
      this.array = array;
      this.index = index;
    }

    public override Type GetNativeType()
    {
      return this.array.GetType().GetElementType();
    }

    public override Operand Copy()
    {
      return new ArrayElementAccessor(this.array, this.index);
    }

    public override object GetValue()
    {
      return this.array.GetValue(this.index);
    }

    public override void SetValue(object value)
    {
      this.array.SetValue(value, this.index);
    }

    /// <summary>
    /// Builds a dynamic method per call that takes the array and index, loads a managed reference
    /// to the element with ldelema, and converts it with conv.u into a native unsigned integer,
    /// which yields the element's address. Passing true for skip-visibility and attaching it to
    /// this module lets the IL reach element types that are not public.
    /// </summary>
    public override UIntPtr ToNativeUInt()
    {
      DynamicMethod dynamicMethod = new DynamicMethod(string.Empty, typeof (UIntPtr),
        new Type[] { this.array.GetType(), typeof (int) }, typeof (ValueConverter).Module, true);
      ILGenerator ilGenerator = dynamicMethod.GetILGenerator();
      ilGenerator.Emit(OpCodes.Ldarg, 0);
      ilGenerator.Emit(OpCodes.Ldarg, 1);
      ilGenerator.Emit(OpCodes.Ldelema, this.array.GetType().GetElementType());
      ilGenerator.Emit(OpCodes.Conv_U);
      ilGenerator.Emit(OpCodes.Ret);
      return (UIntPtr) dynamicMethod.Invoke(null, new object[] { this.array, this.index });
    }
  }

  private sealed class MethodBaseAccessor : Frame
  {
    private MethodBase method;

    public MethodBaseAccessor(MethodBase method)
    {
      this.method = method;
    }

    public override Type GetNativeType()
    {
      return typeof (MethodBase);
    }

    public override Operand Copy()
    {
      return new MethodBaseAccessor(this.method);
    }

    public override object GetValue()
    {
      return this.method;
    }

    /// <summary>
    /// The cast accepts null, but any object other than a MethodBase throws InvalidCastException.
    /// </summary>
    public override void SetValue(object value)
    {
      this.method = (MethodBase) value;
    }

    public override bool ToBoolean()
    {
      return this.method != null;
    }

    /// <summary>
    /// Returns the entry address of the method's compiled code as reported by its runtime handle.
    /// </summary>
    public override IntPtr ToNativeInt()
    {
      return this.method.MethodHandle.GetFunctionPointer();
    }
  }

  private sealed partial class NativeIntAccessor : Frame
  {
    private IntPtr pointer;
    private Operand inner;

    public NativeIntAccessor(IntPtr pointer)
    {
      this.SetValue(pointer);
    }

    /// <summary>
    /// Chooses the wrapper width from the process pointer size, so a 32-bit process gets an
    /// Int32Value and a 64-bit process gets an Int64Value.
    /// </summary>
    private static Operand WrapIntPtr(IntPtr value)
    {
      if (IntPtr.Size == 4)
        return new Int32Value(value.ToInt32());
      return new Int64Value(value.ToInt64());
    }

    public override Type GetNativeType()
    {
      return typeof (IntPtr);
    }

    /// <summary>
    /// Reports the wrapper's code, which is Int32 or Int64 depending on process bitness, not a code
    /// for IntPtr.
    /// </summary>
    public override TypeCode GetTypeCode()
    {
      return this.inner.GetTypeCode();
    }

    public override Operand Copy()
    {
      return new NativeIntAccessor(this.pointer);
    }

    public override object GetValue()
    {
      return this.pointer;
    }

    /// <summary>
    /// Unboxing requires a boxed IntPtr: any other type throws InvalidCastException. The wrapper is
    /// rebuilt on every call, so every conversion sees the new value.
    /// </summary>
    public override void SetValue(object value)
    {
      this.pointer = (IntPtr) value;
      this.inner = WrapIntPtr(this.pointer);
    }

    public override bool ToBoolean()
    {
      return this.pointer != IntPtr.Zero;
    }

    public override sbyte ToSByte()
    {
      return this.inner.ToSByte();
    }

    public override short ToInt16()
    {
      return this.inner.ToInt16();
    }

    public override int ToInt32()
    {
      return this.inner.ToInt32();
    }

    public override long ToInt64()
    {
      return this.inner.ToInt64();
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

    /// <summary>
    /// Returns the stored pointer directly rather than going through the wrapper.
    /// </summary>
    public override IntPtr ToNativeInt()
    {
      return this.pointer;
    }

    public override UIntPtr ToNativeUInt()
    {
      return this.inner.ToNativeUInt();
    }

    public override unsafe void* ToPointer()
    {
      return (void*) this.pointer;
    }

    public override object CastTo(Type targetType, bool isUnsigned)
    {
      return this.inner.CastTo(targetType, isUnsigned);
    }
  }

  private sealed partial class NativeUIntAccessor : Frame
  {
    private UIntPtr pointer;
    private Operand inner;

    public NativeUIntAccessor(UIntPtr pointer)
    {
      this.SetValue(pointer);
    }

    /// <summary>
    /// In an unchecked context the unsigned bits are reinterpreted as signed. For example,
    /// 0xFFFFFFFF in a 32-bit process becomes Int32Value(-1), so the wrapper's signed conversions
    /// see negative numbers for high addresses.
    /// </summary>
    private static Operand WrapUIntPtr(UIntPtr value)
    {
      if (IntPtr.Size == 4)
        return new Int32Value((int) value.ToUInt32());
      return new Int64Value((long) value.ToUInt64());
    }

    public override Type GetNativeType()
    {
      return typeof (UIntPtr);
    }

    public override TypeCode GetTypeCode()
    {
      return this.inner.GetTypeCode();
    }

    public override Operand Copy()
    {
      return new NativeUIntAccessor(this.pointer);
    }

    public override object GetValue()
    {
      return this.pointer;
    }

    /// <summary>
    /// Like the signed variant, this unboxes strictly and refreshes the wrapper so the two stay
    /// consistent.
    /// </summary>
    public override void SetValue(object value)
    {
      this.pointer = (UIntPtr) value;
      this.inner = WrapUIntPtr(this.pointer);
    }

    public override bool ToBoolean()
    {
      return this.pointer != UIntPtr.Zero;
    }

    public override sbyte ToSByte()
    {
      return this.inner.ToSByte();
    }

    public override short ToInt16()
    {
      return this.inner.ToInt16();
    }

    public override int ToInt32()
    {
      return this.inner.ToInt32();
    }

    public override long ToInt64()
    {
      return this.inner.ToInt64();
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

    /// <summary>
    /// Goes through the signed wrapper, so the result has the same bits as the stored pointer.
    /// </summary>
    public override IntPtr ToNativeInt()
    {
      return this.inner.ToNativeInt();
    }

    public override UIntPtr ToNativeUInt()
    {
      return this.pointer;
    }

    public override unsafe void* ToPointer()
    {
      return this.pointer.ToPointer();
    }

    public override object CastTo(Type targetType, bool isUnsigned)
    {
      return this.inner.CastTo(targetType, isUnsigned);
    }
  }

  private sealed partial class EnumAccessor : Frame
  {
    private Enum enumValue;
    private Operand inner;

    public EnumAccessor(Enum value)
    {
      this.SetValue(value);
    }

    /// <summary>
    /// Enum.GetTypeCode gives the underlying integer type. Signed types up to 32 bits widen into an
    /// Int32Value. Unsigned types up to 32 bits pass through uint and are reinterpreted, so a
    /// uint-based value of 4294967295 becomes -1. The 64-bit types go to an Int64Value, with ulong
    /// reinterpreted the same way. Any other code throws.
    /// </summary>
    private static Operand WrapEnum(Enum value)
    {
      switch (value.GetTypeCode())
      {
        case TypeCode.SByte:
        case TypeCode.Int16:
        case TypeCode.Int32:
          return new Int32Value(Convert.ToInt32(value));
        case TypeCode.Byte:
        case TypeCode.UInt16:
        case TypeCode.UInt32:
          return new Int32Value((int) Convert.ToUInt32(value));
        case TypeCode.Int64:
          return new Int64Value(Convert.ToInt64(value));
        case TypeCode.UInt64:
          return new Int64Value((long) Convert.ToUInt64(value));
        default:
          throw new InvalidOperationException();
      }
    }

    /// <summary>
    /// Delegating here drops the enum type, so the normalized result is the plain integer operand.
    /// </summary>
    public override Operand Normalize()
    {
      return this.inner.Normalize();
    }

    /// <summary>
    /// Reports the concrete enum type, even though GetTypeCode reports the wrapper's integer code.
    /// </summary>
    public override Type GetNativeType()
    {
      return this.enumValue.GetType();
    }

    public override TypeCode GetTypeCode()
    {
      return this.inner.GetTypeCode();
    }

    public override Operand Copy()
    {
      return new EnumAccessor(this.enumValue);
    }

    public override object GetValue()
    {
      return this.enumValue;
    }

    public override void SetValue(object value)
    {
      // Null is rejected with ArgumentException before the cast. A non-Enum value still throws
      // InvalidCastException at the cast.
      if (value == null)
        throw new ArgumentException();
      this.enumValue = (Enum) value;
      this.inner = WrapEnum(this.enumValue);
    }

    public override byte ToByte()
    {
      return this.inner.ToByte();
    }

    public override sbyte ToSByte()
    {
      return this.inner.ToSByte();
    }

    public override short ToInt16()
    {
      return this.inner.ToInt16();
    }

    public override ushort ToUInt16()
    {
      return this.inner.ToUInt16();
    }

    public override int ToInt32()
    {
      return this.inner.ToInt32();
    }

    public override uint ToUInt32()
    {
      return this.inner.ToUInt32();
    }

    public override long ToInt64()
    {
      return this.inner.ToInt64();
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

    /// <summary>
    /// In a 32-bit process the 32-bit value is sign-extended to long; this keeps the IntPtr
    /// constructor from overflowing there. A 64-bit process uses the full 64-bit value.
    /// </summary>
    public override IntPtr ToNativeInt()
    {
      long value;
      if (IntPtr.Size != 4)
        value = this.ToInt64();
      else
        value = this.ToInt32();
      return new IntPtr(value);
    }

    /// <summary>
    /// Mirrors the signed case, taking the 32-bit unsigned value in a 32-bit process and the 64-bit
    /// value otherwise.
    /// </summary>
    public override UIntPtr ToNativeUInt()
    {
      ulong value;
      if (IntPtr.Size == 4)
        value = this.ToUInt32();
      else
        value = this.ToUInt64();
      return new UIntPtr(value);
    }

    public override object CastTo(Type targetType, bool isUnsigned)
    {
      return this.inner.CastTo(targetType, isUnsigned);
    }
  }

  private sealed partial class PointerOperand : PrimitiveValueBase
  {
    /// <summary>
    /// An unmanaged address, plus the type that decides whether whole-structure marshalling is
    /// used.
    /// </summary>
    private IntPtr pointer;
    private Type type;

    public PointerOperand(IntPtr pointer, Type type)
    {
      this.pointer = pointer;
      this.type = type;
    }

    public override Type GetNativeType()
    {
      return typeof (Pointer);
    }

    /// <summary>
    /// Empty signals that this operand has no primitive type code of its own.
    /// </summary>
    public override TypeCode GetTypeCode()
    {
      return TypeCode.Empty;
    }

    public override Operand Copy()
    {
      return new PointerOperand(this.pointer, this.type);
    }

    /// <summary>
    /// Only value types can be read back, and they are copied out as a whole structure; any other
    /// type throws.
    /// </summary>
    public override object GetValue()
    {
      if (this.type.IsValueType)
        return Marshal.PtrToStructure(this.pointer, this.type);
      throw new InvalidOperationException();
    }

    public override void SetValue(object value)
    {
      // Null is rejected before any memory is touched.
      if (value == null)
        throw new ArgumentException();
      if (this.type.IsValueType)
      {
        // Passing false means the old contents at the address are overwritten without being
        // released first.
        Marshal.StructureToPtr(value, this.pointer, false);
        return;
      }
      // For non-value-type targets, the width is chosen from the runtime type of the incoming
      // value, not from the stored type.
      switch (Type.GetTypeCode(value.GetType()))
      {
        // A char is written as 16 bits. Unsigned values below are cast to the signed type of the
        // same width, so a ushort 65535 is written as short -1 with identical bits.
        case TypeCode.Char:
          Marshal.WriteInt16(this.pointer, Convert.ToChar(value));
          return;
        case TypeCode.SByte:
          Marshal.WriteByte(this.pointer, (byte) Convert.ToSByte(value));
          return;
        case TypeCode.Byte:
          Marshal.WriteByte(this.pointer, Convert.ToByte(value));
          return;
        case TypeCode.Int16:
          Marshal.WriteInt16(this.pointer, Convert.ToInt16(value));
          return;
        case TypeCode.UInt16:
          Marshal.WriteInt16(this.pointer, (short) Convert.ToUInt16(value));
          return;
        case TypeCode.Int32:
          Marshal.WriteInt32(this.pointer, Convert.ToInt32(value));
          return;
        case TypeCode.UInt32:
          Marshal.WriteInt32(this.pointer, (int) Convert.ToUInt32(value));
          return;
        case TypeCode.Int64:
          Marshal.WriteInt64(this.pointer, Convert.ToInt64(value));
          return;
        case TypeCode.UInt64:
          Marshal.WriteInt64(this.pointer, (long) Convert.ToUInt64(value));
          return;
        case TypeCode.Single:
          // Copies the float's bit pattern into an int so it can be written as 32 bits; for
          // example, 1.0f is stored as 0x3F800000.
          float single = Convert.ToSingle(value);
          Marshal.WriteInt32(this.pointer, BitConverter.ToInt32(BitConverter.GetBytes(single), 0));
          return;
        case TypeCode.Double:
          // Same approach for double, writing its 64-bit pattern through an Int64 write.
          double number = Convert.ToDouble(value);
          byte[] bytes = BitConverter.GetBytes(number);
          Marshal.WriteInt64(this.pointer, BitConverter.ToInt64(bytes, 0));
          return;
      }
      throw new ArgumentException();
    }

    public override sbyte ToSByte()
    {
      // Reinterprets the byte, so 0xFF reads as -1.
      return (sbyte) Marshal.ReadByte(this.pointer);
    }

    public override short ToInt16()
    {
      return Marshal.ReadInt16(this.pointer);
    }

    public override int ToInt32()
    {
      return Marshal.ReadInt32(this.pointer);
    }

    public override long ToInt64()
    {
      return Marshal.ReadInt64(this.pointer);
    }

    public override char ToChar()
    {
      return (char) Marshal.ReadInt16(this.pointer);
    }

    public override byte ToByte()
    {
      return Marshal.ReadByte(this.pointer);
    }

    public override ushort ToUInt16()
    {
      // The signed 16-bit read is cast back, so stored bits -1 read as 65535.
      return (ushort) Marshal.ReadInt16(this.pointer);
    }

    public override uint ToUInt32()
    {
      return (uint) Marshal.ReadInt32(this.pointer);
    }

    public override ulong ToUInt64()
    {
      return (ulong) Marshal.ReadInt64(this.pointer);
    }

    /// <summary>
    /// Reverses the write path: it reads 32 bits as an int and reinterprets those bytes as a float.
    /// </summary>
    public override float ToSingle()
    {
      byte[] bytes = BitConverter.GetBytes(Marshal.ReadInt32(this.pointer));
      return BitConverter.ToSingle(bytes, 0);
    }

    /// <summary>
    /// Reads 64 bits and reinterprets them as a double, matching how SetValue stored them.
    /// </summary>
    public override double ToDouble()
    {
      long int64 = Marshal.ReadInt64(this.pointer);
      return BitConverter.ToDouble(BitConverter.GetBytes(int64), 0);
    }
  }
}
