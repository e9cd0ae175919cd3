/*
 * Defines the operand hierarchy that the arithmetic works on and the rule that picks a shared type
 * for two operands. A narrow holder answers each conversion by widening through AsPrimitive to a
 * Frame and asking that frame. A Frame answers for itself and refuses, with
 * InvalidOperationException, any conversion its subclass doesn't override. GetBinaryTypeCode reads
 * both operands' type codes and returns the first match in a fixed precedence list.
 */
using System;

public partial class ValueConverter {
	/// <summary>
	/// An evaluation-stack value. A holder narrower than the stack answers every member that it
	/// doesn't override through the frame that it widens to.
	/// </summary>
	private abstract class Operand {
		public abstract Type GetNativeType();
		public abstract Operand Copy();
		public abstract object GetValue();
		public abstract void SetValue(object value);
		public abstract Frame AsPrimitive();
		/// <summary>
		/// Unless it is overridden, a holder reports the code of the frame it widens to, not its
		/// own narrow type.
		/// </summary>
		public virtual TypeCode GetTypeCode() {
			return AsPrimitive().GetTypeCode();
		}
		public virtual Operand Normalize() {
			return this;
		}
		public virtual bool IsNull() {
			return false;
		}
		public virtual bool ToBoolean() {
			return AsPrimitive().ToBoolean();
		}
		public virtual char ToChar() {
			return AsPrimitive().ToChar();
		}
		public virtual sbyte ToSByte() {
			return AsPrimitive().ToSByte();
		}
		public virtual byte ToByte() {
			return AsPrimitive().ToByte();
		}
		public virtual short ToInt16() {
			return AsPrimitive().ToInt16();
		}
		public virtual ushort ToUInt16() {
			return AsPrimitive().ToUInt16();
		}
		public virtual int ToInt32() {
			return AsPrimitive().ToInt32();
		}
		public virtual uint ToUInt32() {
			return AsPrimitive().ToUInt32();
		}
		public virtual long ToInt64() {
			return AsPrimitive().ToInt64();
		}
		public virtual ulong ToUInt64() {
			return AsPrimitive().ToUInt64();
		}
		public virtual float ToSingle() {
			return AsPrimitive().ToSingle();
		}
		public virtual double ToDouble() {
			return AsPrimitive().ToDouble();
		}
		public virtual IntPtr ToNativeInt() {
			return AsPrimitive().ToNativeInt();
		}
		public virtual UIntPtr ToNativeUInt() {
			return AsPrimitive().ToNativeUInt();
		}
		public virtual unsafe void* ToPointer() {
			return AsPrimitive().ToPointer();
		}
		public virtual object CastTo(Type targetType, bool isUnsigned) {
			return AsPrimitive().CastTo(targetType, isUnsigned);
		}
	}
	/// <summary>
	/// A value at stack width. What a frame doesn't override it can't convert to.
	/// </summary>
	private abstract class Frame : Operand {
		/// <summary>
		/// Returning this makes a frame its own widened form. Operand's defaults all call
		/// AsPrimitive, so Frame overrides each of them; any default left in place here would call
		/// itself without end.
		/// </summary>
		public override Frame AsPrimitive() {
			return this;
		}
		public override TypeCode GetTypeCode() {
			// Object is absent from BinaryTypeCodeOrder, so a frame that keeps this code adds
			// nothing to GetBinaryTypeCode's choice.
			return TypeCode.Object;
		}
		public override bool ToBoolean() {
			throw new InvalidOperationException();
		}
		public override char ToChar() {
			throw new InvalidOperationException();
		}
		public override sbyte ToSByte() {
			throw new InvalidOperationException();
		}
		public override byte ToByte() {
			throw new InvalidOperationException();
		}
		public override short ToInt16() {
			throw new InvalidOperationException();
		}
		public override ushort ToUInt16() {
			throw new InvalidOperationException();
		}
		public override int ToInt32() {
			throw new InvalidOperationException();
		}
		public override uint ToUInt32() {
			throw new InvalidOperationException();
		}
		public override long ToInt64() {
			throw new InvalidOperationException();
		}
		public override ulong ToUInt64() {
			throw new InvalidOperationException();
		}
		public override float ToSingle() {
			throw new InvalidOperationException();
		}
		public override double ToDouble() {
			throw new InvalidOperationException();
		}
		public override IntPtr ToNativeInt() {
			throw new InvalidOperationException();
		}
		public override UIntPtr ToNativeUInt() {
			throw new InvalidOperationException();
		}
		public override unsafe void* ToPointer() {
			throw new InvalidOperationException();
		}
		public override object CastTo(Type targetType, bool isUnsigned) {
			throw new InvalidOperationException();
		}
	}
	/// <summary>
	/// Order is precedence: GetBinaryTypeCode returns the first entry that either side matches, so
	/// moving an entry changes which width wins.
	/// </summary>
	private static readonly TypeCode[] BinaryTypeCodeOrder = { TypeCode.Double, TypeCode.Single, TypeCode.UInt64, TypeCode.Int64, TypeCode.UInt32, TypeCode.Int32 };
	/// <summary>
	/// The widest code that either operand gives, in the order Double, Single, UInt64, Int64,
	/// UInt32, Int32; UInt64 and UInt32 stand for a pointer. Empty when neither gives one.
	/// </summary>
	private TypeCode GetBinaryTypeCode(Operand left, Operand right) {
		TypeCode leftType = left.GetTypeCode();
		TypeCode rightType = right.GetTypeCode();
		// For Int32 and Int64 operands the loop passes Double through UInt64 and returns Int64
		// before it reaches Int32. For two frames that both report Object, no entry matches and
		// the result is Empty.
		foreach(TypeCode typeCode in BinaryTypeCodeOrder) {
			if(leftType == typeCode || rightType == typeCode) {
				return typeCode;
			}
		}
		return TypeCode.Empty;
	}
}
