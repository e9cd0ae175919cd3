using System;
using System.Runtime.InteropServices;
using Xunit;

// The rules and error paths that the jobs rest on.
public partial class ValueConverter
{
	[Fact]
	public void JoinedConversionsMatchTheirSiblings()
	{
		Assert.Equal((object)4294967295UL, new Int32Value(-1).CastTo(typeof(ulong), true));
		Assert.Throws<OverflowException>(() => new Int32Value(-1).CastTo(typeof(ulong), false));
		Assert.Equal((object)2L, new FloatValue(2.5f).CastTo(typeof(long), false));
		Assert.Equal((object)2.5, new FloatValue(2.5f).CastTo(typeof(double), false));
		DoubleValue number = new DoubleValue(0);
		number.SetValue(5);
		Assert.Equal((object)5.0, number.GetValue());
	}
}
