/*
 * Defines value wrappers inside Arithmetic for object references, pointers, boxed value types,
 * arrays and forwarding access, all sharing the ValueBase surface. ArithmeticOps holds a boxed
 * pointer together with an integer view of its address. Its numeric accessors and its Add,
 * Subtract and CompareNumeric helpers work on that address, while GetValue returns the box. The
 * comparison helpers encode their result as an Int32Value: 1 for equal, otherwise 8 or 16.
 * DelegatingAccessor forwards reads and writes to another value, placing a full memory fence
 * around each one.
 */
using System;
using System.Reflection;
using System.Threading;

public partial class Arithmetic
{
	private sealed partial class ObjectValue : ValueBase
	{
		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public override bool AsBoolean()
		{
			return value != null;
		}

		/// <summary>
		/// Compares by reference identity, so two nulls count as equal and give 1. Otherwise the
		/// code looks only at right: a non-null right gives 16 and a null right gives 8. For
		/// example, left = some object and right = null gives 8.
		/// </summary>
		public static IValue CompareValues(IValue left, IValue right)
		{
			object leftValue = left.GetValue();
			object rightValue = right.GetValue();
			if (leftValue == rightValue)
			{
				return new Int32Value(1);
			}
			return new Int32Value(rightValue != null ? 16 : 8);
		}
	}

	private sealed partial class ArithmeticOps : ValueBase
	{
		/// <summary>
		/// The pointer type passed to Pointer.Box when Add or Subtract rebox a result; GetValueType
		/// returns it.
		/// </summary>
		private Type valueType;

		/// <summary>
		/// Integer view of the address that every numeric accessor and ConvertTo delegates to;
		/// Assign keeps it in step with boxed.
		/// </summary>
		private IValue inner;

		/// <summary>
		/// The boxed pointer exactly as assigned; GetValue, AsPointer and AsBoolean read this field
		/// rather than inner.
		/// </summary>
		private object boxed;

		public override void Assign(object value)
		{
			boxed = value;
			inner = ToIntegerValue(value);
		}

		/// <summary>
		/// Pointer.Unbox expects a boxed System.Reflection.Pointer, so Assign relies on receiving
		/// one or null. Null maps to address zero. The result is 32-bit when IntPtr.Size is 4 and
		/// 64-bit otherwise.
		/// </summary>
		private static unsafe IValue ToIntegerValue(object value)
		{
			IntPtr address = value != null ? new IntPtr(Pointer.Unbox(value)) : IntPtr.Zero;
			if (IntPtr.Size == 4)
			{
				return new Int32Value(address.ToInt32());
			}
			return new Int64Value(address.ToInt64());
		}

		public override long AsInt64()
		{
			return inner.AsInt64();
		}

		public override UIntPtr GetNUInt()
		{
			return inner.GetNUInt();
		}

		/// <summary>
		/// At least one operand must be an ArithmeticOps, or the cast throws InvalidCastException.
		/// The result is 1 when equal, 8 when left is greater and 16 when left is less. In a 32-bit
		/// process, 0xFFFFFFFF against 1 gives 8 when unsigned but 16 when signed, because it reads
		/// as -1.
		/// </summary>
		public static IValue CompareNumeric(IValue left, IValue right, bool isUnsigned)
		{
			ArithmeticOps pointer = left as ArithmeticOps ?? (ArithmeticOps)right;
			int order;
			if (pointer.GetTypeCode() == TypeCode.UInt32)
			{
				if (isUnsigned)
				{
					order = left.AsUInt32().CompareTo(right.AsUInt32());
				}
				else
				{
					order = left.AsInt32().CompareTo(right.AsInt32());
				}
			}
			else if (isUnsigned)
			{
				order = left.AsUInt64().CompareTo(right.AsUInt64());
			}
			else
			{
				order = left.AsInt64().CompareTo(right.AsInt64());
			}
			if (order == 0)
			{
				return new Int32Value(1);
			}
			return new Int32Value(order > 0 ? 8 : 16);
		}

		public override Type GetValueType()
		{
			return valueType;
		}

		/// <summary>
		/// Width follows the pointer operand's type code, which tracks process pointer size. With
		/// checkOverflow, an unsigned right greater than left throws OverflowException. Unchecked,
		/// 32-bit unsigned 5 - 7 wraps to 0xFFFFFFFE, which is reinterpreted as int -2 so IntPtr
		/// can hold the bits.
		/// </summary>
		public static unsafe IValue Subtract(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
		{
			ArithmeticOps pointer = left as ArithmeticOps ?? (ArithmeticOps)right;
			IntPtr address;
			if (pointer.GetTypeCode() == TypeCode.UInt32)
			{
				int difference;
				if (isUnsigned)
				{
					uint leftValue = left.AsUInt32();
					uint rightValue = right.AsUInt32();
					difference = unchecked((int)(checkOverflow ? checked(leftValue - rightValue) : unchecked(leftValue - rightValue)));
				}
				else
				{
					int leftValue = left.AsInt32();
					int rightValue = right.AsInt32();
					difference = checkOverflow ? checked(leftValue - rightValue) : unchecked(leftValue - rightValue);
				}
				address = new IntPtr(difference);
			}
			else
			{
				long difference;
				if (isUnsigned)
				{
					ulong leftValue = left.AsUInt64();
					ulong rightValue = right.AsUInt64();
					difference = unchecked((long)(checkOverflow ? checked(leftValue - rightValue) : unchecked(leftValue - rightValue)));
				}
				else
				{
					long leftValue = left.AsInt64();
					long rightValue = right.AsInt64();
					difference = checkOverflow ? checked(leftValue - rightValue) : unchecked(leftValue - rightValue);
				}
				address = new IntPtr(difference);
			}
			// Reboxing with the pointer operand's type keeps the result typed like that operand,
			// whichever side it was on.
			object result = Pointer.Box(address.ToPointer(), pointer.GetValueType());
			return new ArithmeticOps(result, pointer.GetValueType());
		}

		public override float AsSingle()
		{
			return inner.AsSingle();
		}

		public override object GetValue()
		{
			return boxed;
		}

		public override int AsInt32()
		{
			return inner.AsInt32();
		}

		public override object ConvertTo(Type targetType, bool flag)
		{
			return inner.ConvertTo(targetType, flag);
		}

		public override IntPtr GetIntPtr()
		{
			return inner.GetIntPtr();
		}

		public override ushort AsUInt16()
		{
			return inner.AsUInt16();
		}

		public override double AsDouble()
		{
			return inner.AsDouble();
		}

		public override sbyte AsSByte()
		{
			return inner.AsSByte();
		}

		public override byte AsByte()
		{
			return inner.AsByte();
		}

		/// <summary>
		/// Wraps the same boxed pointer and type in a new ArithmeticOps.
		/// </summary>
		public override IValue Dereference()
		{
			return new ArithmeticOps(boxed, valueType);
		}

		public override short AsInt16()
		{
			return inner.AsInt16();
		}

		public override ulong AsUInt64()
		{
			return inner.AsUInt64();
		}

		public override uint AsUInt32()
		{
			return inner.AsUInt32();
		}

		/// <summary>
		/// Mirrors Subtract with addition; for example, a checked signed 64-bit long.MaxValue + 1
		/// throws OverflowException, while unchecked it wraps to long.MinValue.
		/// </summary>
		public static unsafe IValue Add(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
		{
			ArithmeticOps pointer = left as ArithmeticOps ?? (ArithmeticOps)right;
			IntPtr address;
			if (pointer.GetTypeCode() == TypeCode.UInt32)
			{
				int sum;
				if (isUnsigned)
				{
					uint leftValue = left.AsUInt32();
					uint rightValue = right.AsUInt32();
					sum = unchecked((int)(checkOverflow ? checked(leftValue + rightValue) : unchecked(leftValue + rightValue)));
				}
				else
				{
					int leftValue = left.AsInt32();
					int rightValue = right.AsInt32();
					sum = checkOverflow ? checked(leftValue + rightValue) : unchecked(leftValue + rightValue);
				}
				address = new IntPtr(sum);
			}
			else
			{
				long sum;
				if (isUnsigned)
				{
					ulong leftValue = left.AsUInt64();
					ulong rightValue = right.AsUInt64();
					sum = unchecked((long)(checkOverflow ? checked(leftValue + rightValue) : unchecked(leftValue + rightValue)));
				}
				else
				{
					long leftValue = left.AsInt64();
					long rightValue = right.AsInt64();
					sum = checkOverflow ? checked(leftValue + rightValue) : unchecked(leftValue + rightValue);
				}
				address = new IntPtr(sum);
			}
			object result = Pointer.Box(address.ToPointer(), pointer.GetValueType());
			return new ArithmeticOps(result, pointer.GetValueType());
		}

		/// <summary>
		/// Reports process pointer width rather than anything stored; Add, Subtract and
		/// CompareNumeric use it to choose 32- or 64-bit math.
		/// </summary>
		public override TypeCode GetTypeCode()
		{
			if (IntPtr.Size != 4)
			{
				return TypeCode.UInt64;
			}
			return TypeCode.UInt32;
		}

		public override unsafe void* AsPointer()
		{
			return Pointer.Unbox(boxed);
		}

		public override bool AsBoolean()
		{
			return boxed != null;
		}
	}

	private sealed partial class HandleToken : ValueBase
	{
		private object source;

		/// <summary>
		/// Shallow copy by reflection: Activator builds a fresh instance of the same type, then
		/// every public and non-public instance field is copied. Reference-typed fields still point
		/// at the same objects. A null source yields a token holding null.
		/// </summary>
		public override IValue Dereference()
		{
			object copy = null;
			if (source != null)
			{
				Type type = source.GetType();
				FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				copy = Activator.CreateInstance(type);
				foreach (FieldInfo field in fields)
				{
					field.SetValue(copy, field.GetValue(source));
				}
			}
			return new HandleToken(copy);
		}

		public override object GetValue()
		{
			return source;
		}

		/// <summary>
		/// Only null or a value type is accepted; anything else throws ArgumentException before
		/// source changes.
		/// </summary>
		public override void Assign(object value)
		{
			if (value != null && !(value is ValueType))
			{
				throw new ArgumentException();
			}
			source = value;
		}
	}

	private sealed partial class ArrayHolder : ValueBase
	{
		private Array array;

		public override void Assign(object value)
		{
			// A non-array value makes the cast throw InvalidCastException; null is stored and
			// makes AsBoolean false.
			array = (Array)value;
		}

		public override object GetValue()
		{
			return array;
		}

		public override bool AsBoolean()
		{
			return array != null;
		}

		/// <summary>
		/// The new holder references the same array, so element writes through either holder are
		/// visible to both.
		/// </summary>
		public override IValue Dereference()
		{
			return new ArrayHolder(array);
		}
	}

	/// <summary>
	/// Every subclass reports itself as a null value, whatever it wraps.
	/// </summary>
	private abstract class Accessor : ValueBase
	{
		public override bool IsNullValue()
		{
			return true;
		}
	}

	/// <summary>
	/// Forwards to inner; AsBoolean only tests that inner exists, and the other members throw
	/// NullReferenceException when it is null.
	/// </summary>
	private sealed class DelegatingWrapper : Accessor
	{
		private IValue inner;

		public override bool AsBoolean()
		{
			return inner != null;
		}

		public override object GetValue()
		{
			return inner.GetValue();
		}

		/// <summary>
		/// The new wrapper shares the same inner value rather than copying it.
		/// </summary>
		public override IValue Dereference()
		{
			return new DelegatingWrapper(inner);
		}

		public override Type GetValueType()
		{
			return inner.GetValueType();
		}

		public override void SetFieldValue(FieldInfo field, object value)
		{
			inner.SetFieldValue(field, value);
		}

		public override void Assign(object value)
		{
			inner.Assign(value);
		}

		public DelegatingWrapper(IValue inner)
		{
			this.inner = inner;
		}
	}

	private sealed partial class DelegatingAccessor : ValueBase
	{
		private IValue inner;

		/// <summary>
		/// Forwarded without a fence, unlike the value reads below.
		/// </summary>
		public override TypeCode GetTypeCode()
		{
			return inner.GetTypeCode();
		}

		/// <summary>
		/// Returns itself so callers keep the fenced access path.
		/// </summary>
		public override ValueBase AsEmptyValue()
		{
			return this;
		}

		public override IValue Dereference()
		{
			throw new InvalidOperationException();
		}

		public override double AsDouble()
		{
			double value = inner.AsDouble();
			// The full fence after the read stops later memory operations from moving ahead of it;
			// each typed read below repeats this pattern.
			Thread.MemoryBarrier();
			return value;
		}

		public override Type GetValueType()
		{
			return inner.GetValueType();
		}

		public override short AsInt16()
		{
			short value = inner.AsInt16();
			Thread.MemoryBarrier();
			return value;
		}

		public override long AsInt64()
		{
			long value = inner.AsInt64();
			Thread.MemoryBarrier();
			return value;
		}

		public override ushort AsUInt16()
		{
			ushort value = inner.AsUInt16();
			Thread.MemoryBarrier();
			return value;
		}

		public override void Assign(object value)
		{
			// Here the fence comes before the write, so earlier memory operations complete before
			// inner is updated.
			Thread.MemoryBarrier();
			inner.Assign(value);
		}

		public override uint AsUInt32()
		{
			uint value = inner.AsUInt32();
			Thread.MemoryBarrier();
			return value;
		}

		public override ulong AsUInt64()
		{
			ulong value = inner.AsUInt64();
			Thread.MemoryBarrier();
			return value;
		}

		public override bool AsBoolean()
		{
			bool value = inner.AsBoolean();
			Thread.MemoryBarrier();
			return value;
		}

		public override object GetValue()
		{
			object value = inner.GetValue();
			Thread.MemoryBarrier();
			return value;
		}

		public override byte AsByte()
		{
			byte value = inner.AsByte();
			Thread.MemoryBarrier();
			return value;
		}

		/// <summary>
		/// Forwarded without a fence, like GetTypeCode and GetValueType.
		/// </summary>
		public override bool IsNullValue()
		{
			return inner.IsNullValue();
		}

		public override float AsSingle()
		{
			float value = inner.AsSingle();
			Thread.MemoryBarrier();
			return value;
		}

		public override int AsInt32()
		{
			int value = inner.AsInt32();
			Thread.MemoryBarrier();
			return value;
		}
	}
}
