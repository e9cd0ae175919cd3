/*
 * Checks by example that the arithmetic, bitwise, shift and compare operations give the expected
 * values and holder types, and that CastTo converts with range checks. It also checks that holders
 * and accessors widen, copy, and write through to fields, array elements, other operands and
 * unmanaged memory. Each test builds its own operands.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Xunit;

// One test a job, calling the private operations and holders as the class itself does.
public partial class ValueConverter
{
	/// <summary>
	/// A byte-backed enum with no members; the cast (SmallEnum)200 still gives it a value, which is
	/// all the EnumAccessor check needs.
	/// </summary>
	private enum SmallEnum : byte
	{
	}

	[Fact]
	public unsafe void ArithmeticOperationsGiveTheirResults()
	{
		Assert.Equal((object)4, Subtract(new Int32Value(7), new Int32Value(3), false, false).GetValue());
		Assert.Equal((object)21L, Multiply(new Int64Value(7), new Int64Value(3), false, false).GetValue());
		Assert.Equal((object)6f, Multiply(new FloatValue(2f), new FloatValue(3f), false, false).GetValue());
		Assert.Equal((object)2.5, Divide(new DoubleValue(5), new Int32Value(2), false).GetValue());
		// The remainder takes the dividend's sign: -7 = 3 * -2 - 1.
		Assert.Equal((object)(-1), Remainder(new Int32Value(-7), new Int32Value(3), false).GetValue());

		PointerValue pointer = new PointerValue(Pointer.Box((void*)0x1000, typeof(int*)), typeof(int*));
		Operand difference = Subtract(pointer, new Int32Value(4), false, false);
		Assert.IsType<PointerValue>(difference);
		Assert.Equal(typeof(int*), difference.GetNativeType());
		// 0x1000 - 4 is 0xFFC, so the expected address moves back four bytes, not four int-sized
		// elements.
		Assert.Equal(0xFFC, (long)difference.ToPointer());
	}

	[Fact]
	public void BitwiseAndUnaryOperationsGiveTheirResults()
	{
		Assert.Equal((object)8, And(new Int32Value(12), new Int32Value(10)).GetValue());
		Assert.Equal((object)14, Or(new Int32Value(12), new Int32Value(10)).GetValue());
		Assert.Equal((object)6, Xor(new Int32Value(12), new Int32Value(10)).GetValue());
		Assert.Equal((object)(-1), BitwiseNot(new Int32Value(0)).GetValue());
		Assert.Equal((object)(-5), Negate(new Int32Value(5)).GetValue());
		Assert.Equal((object)(-4), Shift(new Int32Value(-8), new Int32Value(1), false).GetValue());
		// -8 is 0xFFFFFFF8; shifted right by one without sign fill it becomes 0x7FFFFFFC, while
		// the signed shift before it gives -4.
		Assert.Equal((object)0x7FFFFFFC, Shift(new Int32Value(-8), new Int32Value(1), true).GetValue());
		Assert.Equal((object)16, ShiftLeft(new Int32Value(1), new Int32Value(4)).GetValue());
	}

	[Fact]
	public void CompareOrdersSignedUnsignedMixedAndReferences()
	{
		Assert.Equal(-1, Compare(new Int32Value(-1), new Int32Value(1), false, 0));
		// Read as unsigned, -1 is 0xFFFFFFFF and so ranks above 1.
		Assert.Equal(1, Compare(new Int32Value(-1), new Int32Value(1), true, 0));
		Assert.Equal(1, Compare(new DoubleValue(2.5), new Int32Value(2), false, 0));
		object shared = new object();
		Assert.Equal(0, Compare(new ObjectValue(shared), new ObjectValue(shared), false, 0));
	}

	[Fact]
	public void CastToConvertsAndChecks()
	{
		Assert.Equal((object)4294967295L, new Int32Value(-1).CastTo(typeof(long), true));
		Assert.Throws<OverflowException>(() => new Int32Value(300).CastTo(typeof(byte), false));
		Assert.Equal((object)3, new DoubleValue(3.9).CastTo(typeof(int), false));
	}

	[Fact]
	public void HoldersWidenCopyAndGuard()
	{
		Frame widened = new ByteValue(200).AsPrimitive();
		Assert.IsType<Int32Value>(widened);
		Assert.Equal((object)200, widened.GetValue());
		Operand wrapped = new UInt32Value(uint.MaxValue).AsPrimitive();
		// The widened uint.MaxValue holds the bits of -1, so taking 1 away gives -2.
		Assert.Equal((object)(-2), Subtract(wrapped, new Int32Value(1), false, false).GetValue());

		ConvertedEntry original = new ConvertedEntry("first");
		Operand copy = original.Copy();
		copy.SetValue(2);
		// The copy is expected to hold the string form of what was set to it, and setting the copy
		// leaves the original unchanged.
		Assert.Equal("2", copy.GetValue());
		Assert.Equal("first", original.GetValue());

		Assert.Throws<ArgumentException>(() => new RuntimeHandleValue(null).SetValue("text"));
	}

	[Fact]
	public void ReferencesWriteThroughToTheirTargets()
	{
		StrongBox<int> target = new StrongBox<int>();
		FieldAccessor field = new FieldAccessor(typeof(StrongBox<int>).GetField("Value"), target);
		field.SetValue(42);
		Assert.Equal(42, target.Value);
		Assert.Equal((object)42, field.GetValue());

		// Pinning keeps the array from moving between the two address reads, so their difference
		// is sizeof(int), which is 4.
		int[] array = GC.AllocateArray<int>(3, pinned: true);
		new ArrayElementAccessor(array, 1).SetValue(9);
		Assert.Equal(9, array[1]);
		nuint second = new ArrayElementAccessor(array, 2).ToNativeUInt();
		nuint first = new ArrayElementAccessor(array, 1).ToNativeUInt();
		Assert.Equal((nuint)4, second - first);

		ObjectValue sink = new ObjectValue(null);
		new ChainedAccessor(new Int16Value(0), sink).SetValue(7);
		// The value written through the chain is expected to arrive in the sink as a short.
		Assert.Equal((object)(short)7, sink.GetValue());
	}

	[Fact]
	public void NativeValuesReadThroughTheirWidths()
	{
		Assert.Equal(-5L, new NativeIntAccessor(new IntPtr(-5)).ToInt64());

		// 200 fits the byte underlying type; the checks expect an Int32 code and 200, not a
		// sign-extended -56.
		EnumAccessor small = new EnumAccessor((SmallEnum)200);
		Assert.Equal(TypeCode.Int32, small.GetTypeCode());
		Assert.Equal(200, small.ToInt32());

		IntPtr memory = Marshal.AllocHGlobal(8);
		try
		{
			PointerOperand pointer = new PointerOperand(memory, typeof(double));
			pointer.SetValue(2.5);
			Assert.Equal((object)2.5, pointer.GetValue());
			Assert.Equal(2.5, pointer.ToDouble());
		}
		finally
		{
			Marshal.FreeHGlobal(memory);
		}

		MethodBase method = typeof(object).GetMethod("ToString");
		Assert.NotEqual(IntPtr.Zero, new MethodBaseAccessor(method).ToNativeInt());
	}
}
