/*
 * Wraps two parsed integers as operands and prints one line for each ValueConverter operation on
 * them, in the order written. Print catches any exception and prints its type name in place of a
 * result, so one failing operation doesn't end the run.
 */
using System;

// Runs ValueConverter's operations on two integers: dotnet run --project examples/Example.csproj -- 7 3
public partial class ValueConverter
{
	public static void Main(string[] args)
	{
		ValueConverter converter = new ValueConverter();
		// Parsing happens outside Print, so a missing or non-numeric argument ends the run with an
		// uncaught exception before anything prints.
		Operand first = new Int32Value(int.Parse(args[0]));
		Operand second = new Int32Value(int.Parse(args[1]));

		void Print(string name, Func<object> operation)
		{
			try
			{
				Console.WriteLine(name + " " + operation());
			}
			catch (Exception exception)
			{
				Console.WriteLine(name + " " + exception.GetType().Name);
			}
		}

		Print("Subtract", () => converter.Subtract(first, second, false, false).GetValue());
		Print("Multiply", () => converter.Multiply(first, second, false, false).GetValue());
		// With a second argument of 0 this prints DivideByZeroException, the type the tests
		// expect.
		Print("Divide", () => converter.Divide(first, second, false).GetValue());
		Print("Remainder", () => converter.Remainder(first, second, false).GetValue());
		Print("And", () => converter.And(first, second).GetValue());
		Print("Or", () => converter.Or(first, second).GetValue());
		Print("Xor", () => converter.Xor(first, second).GetValue());
		Print("Compare", () => converter.Compare(first, second, false, 0));
		Print("Shift", () => converter.Shift(first, second, false).GetValue());
		Print("ShiftLeft", () => converter.ShiftLeft(first, second).GetValue());
		Print("Negate", () => converter.Negate(first).GetValue());
		Print("BitwiseNot", () => converter.BitwiseNot(first).GetValue());
		Print("CastTo", () => first.CastTo(typeof(byte), false));
	}
}
