/*
 * Pins down edge cases: the unsigned and checked variants of the arithmetic, and division by zero
 * with its overflow case. It also covers how mixed widths and object operands combine, bitwise
 * rules for floating values, and shift counts beyond 31. The rest check reference-only comparison
 * and the exceptions raised for values or targets that can't be taken.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

// The rules and error paths that the jobs rest on.
public partial class ValueConverter
{
	[Fact]
	public void NumericStackValuesCastAndAssignByTheirTargets()
	{
		// The same -1 converts to 4294967295 when read unsigned but overflows when read signed,
		// since ulong can't hold a negative.
		Assert.Equal((object)4294967295UL, new Int32Value(-1).CastTo(typeof(ulong), true));
		Assert.Throws<OverflowException>(() => new Int32Value(-1).CastTo(typeof(ulong), false));
		Assert.Equal((object)2L, new FloatValue(2.5f).CastTo(typeof(long), false));
		Assert.Equal((object)2.5, new FloatValue(2.5f).CastTo(typeof(double), false));
		DoubleValue number = new DoubleValue(0);
		number.SetValue(5);
		Assert.Equal((object)5.0, number.GetValue());
	}

	[Fact]
	public void SubtractAndMultiplyCheckOverflowBySign()
	{
		// As these cases show, the third argument switches on overflow checks and the fourth reads
		// the operands as unsigned. Under those rules 0 - 1 wraps to -1 when unchecked and throws
		// when checked.
		Assert.Throws<OverflowException>(() => Subtract(new Int32Value(0), new Int32Value(1), true, true));
		Assert.Equal((object)(-1), Subtract(new Int32Value(0), new Int32Value(1), false, true).GetValue());
		Assert.Throws<OverflowException>(() => Subtract(new Int32Value(int.MinValue), new Int32Value(1), true, false));
		// 0x10000 squared is 2^32, one past the largest 32-bit unsigned value.
		Assert.Throws<OverflowException>(() => Multiply(new Int32Value(0x10000), new Int32Value(0x10000), true, true));
	}

	[Fact]
	public void DivisionGuardsZeroOverflowAndFloatingRemainder()
	{
		Assert.Throws<DivideByZeroException>(() => Divide(new Int32Value(1), new Int32Value(0), false));
		Assert.Throws<OverflowException>(() => Divide(new Int32Value(int.MinValue), new Int32Value(-1), false));
		Assert.Equal((object)float.PositiveInfinity, Divide(new FloatValue(1f), new Int32Value(0), false).GetValue());
		// Unsigned, -2 is 0xFFFFFFFE; halved it is 0x7FFFFFFF, which is int.MaxValue.
		Assert.Equal((object)int.MaxValue, Divide(new Int32Value(-2), new Int32Value(2), true).GetValue());
		Assert.Throws<InvalidOperationException>(() => Remainder(new FloatValue(1f), new FloatValue(2f), false));
	}

	[Fact]
	public void SharedTypeCodeWidensOrRejects()
	{
		Operand mixed = Xor(new Int32Value(1), new Int64Value(3));
		Assert.IsType<Int64Value>(mixed);
		Assert.Equal((object)2L, mixed.GetValue());
		Assert.Throws<InvalidOperationException>(() => Subtract(new ObjectValue(new object()), new Int32Value(1), false, false));
	}

	[Fact]
	public void BitwiseRulesForFloatingOperandsAndShiftCounts()
	{
		object expected = IntPtr.Size == 4 ? float.NaN : 0f;
		Assert.Equal(expected, Xor(new FloatValue(1f), new FloatValue(2f)).GetValue());
		Assert.Throws<InvalidOperationException>(() => BitwiseNot(new DoubleValue(1)));
		// A count of 33 acts as 33 & 31 = 1, so 4 shifts right to 2.
		Assert.Equal((object)2, Shift(new Int32Value(4), new Int32Value(33), false).GetValue());
	}

	[Fact]
	public void CompareObjectsByReferenceOnly()
	{
		// Boxing 1 twice makes two distinct objects, so equal contents still compare unequal.
		Assert.Equal(-1, Compare(new ObjectValue(1), new ObjectValue(1), false, 0));
		Assert.Equal(1, Compare(new ObjectValue(new object()), new ObjectValue(null), false, 0));
	}

	[Fact]
	public void CastToRefusesUnsupportedTargetsAndOutOfRangeValues()
	{
		Assert.Throws<ArgumentException>(() => new Int32Value(1).CastTo(typeof(float), false));
		Assert.Throws<OverflowException>(() => new DoubleValue(double.NaN).CastTo(typeof(int), false));
		// 300 lies outside sbyte's range of -128 to 127.
		Assert.Throws<OverflowException>(() => new Int16Value(300).CastTo(typeof(sbyte), false));
	}

	[Fact]
	public void HoldersRefuseWhatTheyCannotHold()
	{
		Assert.Throws<InvalidCastException>(() => new ArgumentsValue(null).SetValue("x"));
		Assert.Throws<InvalidOperationException>(() => new ObjectValue(1).ToInt32());

		IntPtr memory = Marshal.AllocHGlobal(8);
		try
		{
			// Zeroing all eight bytes first gives the object-typed reads and the later long read
			// known contents.
			Marshal.WriteInt64(memory, 0);
			PointerOperand pointer = new PointerOperand(memory, typeof(object));
			Assert.Throws<InvalidOperationException>(() => pointer.GetValue());
			Assert.Throws<ArgumentException>(() => pointer.SetValue("x"));
			Assert.Throws<ArgumentException>(() => pointer.SetValue(null));
			pointer.SetValue(-1);
			PointerOperand reader = new PointerOperand(memory, typeof(int));
			Assert.Equal(-1, reader.ToInt32());
			// Read as a long, the written -1 is expected as 0xFFFFFFFF rather than a sign-extended
			// -1.
			Assert.Equal(0xFFFFFFFFL, reader.ToInt64());
		}
		finally
		{
			Marshal.FreeHGlobal(memory);
		}
	}
}
