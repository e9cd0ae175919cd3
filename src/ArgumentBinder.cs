using System;

public partial class ArgumentBinder
{
    private StackValue BitwiseXor(StackValue e, StackValue h)
    {
        var r = MergeTypeCodes(e, h);
        switch (r)
        {
            case TypeCode.Int32:
                return new Int32Value(e.ToInt322() ^ h.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(e.ToInt642() ^ h.ToInt642());
            case TypeCode.Single:
                // Floating operands have no bitwise result: a 32-bit process yields NaN and a
                // 64-bit process yields zero.
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    private StackValue BitwiseOr(StackValue e, StackValue h)
    {
        var r = MergeTypeCodes(e, h);
        switch (r)
        {
            case TypeCode.Int32:
                return new Int32Value(e.ToInt322() | h.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(e.ToInt642() | h.ToInt642());
            case TypeCode.Single:
                // Same pointer-size rule as in BitwiseXor for floating operands.
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    private StackValue BitwiseAnd(StackValue e, StackValue h)
    {
        var r = MergeTypeCodes(e, h);
        switch (r)
        {
            case TypeCode.Int32:
                return new Int32Value(e.ToInt322() & h.ToInt322());
            case TypeCode.Int64:
                return new Int64Value(e.ToInt642() & h.ToInt642());
            case TypeCode.Single:
                // Same pointer-size rule as in BitwiseXor for floating operands.
                return new FloatValue(IntPtr.Size == 4 ? float.NaN : 0f);
            case TypeCode.Double:
                return new DoubleValue(IntPtr.Size == 4 ? double.NaN : 0d);
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// r selects an unsigned comparison for integers, and s is returned when no branch below
    /// matches a type.
    /// </summary>
    private int CompareValues(StackValue e, StackValue h, bool r, int s)
    {
        var result = s;
        var t = e.GetTypeCode();
        var u = h.GetTypeCode();
        // Any object operand forces a reference comparison: identical references give 0, a
        // non-null right gives -1, and otherwise 1.
        if (t == TypeCode.Object || u == TypeCode.Object)
        {
            var left = e.ToObject();
            var right = h.ToObject();
            if (left == right)
                return 0;
            if (right != null)
                return -1;
            return 1;
        }

        // The wider type wins. Double is checked before Single, then Int64, then Int32, so mixed
        // operands are compared in the widest type present.
        if (t == TypeCode.Double || u == TypeCode.Double)
        {
            // Double.CompareTo orders NaN below every number and treats two NaNs as equal.
            result = e.ToDouble().CompareTo(h.ToDouble());
        }
        else if (t == TypeCode.Single || u == TypeCode.Single)
        {
            result = e.ToSingle().CompareTo(h.ToSingle());
        }
        else if (t == TypeCode.Int64 || u == TypeCode.Int64)
        {
            // When r is set, negative values compare as large unsigned numbers, so -1 is greater
            // than 1.
            if (r)
                result = e.ToUInt64().CompareTo(h.ToUInt64());
            else
                result = e.ToInt642().CompareTo(h.ToInt642());
        }
        else if (t == TypeCode.Int32 || u == TypeCode.Int32)
        {
            if (r)
                result = e.ToUInt32().CompareTo(h.ToUInt32());
            else
                result = e.ToInt322().CompareTo(h.ToInt322());
        }

        // CompareTo may return any magnitude, so the result is clamped to -1, 0 or 1.
        if (result < 0)
            result = -1;
        else if (result > 0)
            result = 1;
        return result;
    }

    private StackValue BitwiseNot(StackValue e)
    {
        var r = e.GetTypeCode();
        if (r == TypeCode.Int32)
        {
            return new Int32Value(~e.ToInt322());
        }

        if (r == TypeCode.Int64)
        {
            var s = e.ToInt642();
            return new Int64Value(~s);
        }

        throw new InvalidOperationException();
    }

    private StackValue Negate(StackValue e)
    {
        var r = e.GetTypeCode();
        switch (r)
        {
            case TypeCode.Int32:
            {
                var z = e.ToInt322();
                // In an unchecked context, negating int.MinValue yields int.MinValue.
                return new Int32Value(-z);
            }
            case TypeCode.Int64:
            {
                var w = e.ToInt642();
                return new Int64Value(-w);
            }
            case TypeCode.Single:
            {
                var x = e.ToSingle();
                return new FloatValue(-x);
            }
            case TypeCode.Double:
            {
                var y = e.ToDouble();
                return new DoubleValue(-y);
            }
        }

        throw new InvalidOperationException();
    }

    private StackValue ShiftRight(StackValue e, StackValue h, bool r)
    {
        var s = e.GetTypeCode();
        if (s == TypeCode.Int32)
        {
            // The unsigned path shifts in zero bits, and the cast back keeps the bit pattern. For
            // example, -8 >> 1 gives 0x7FFFFFFC.
            if (r)
                return new Int32Value((int)(e.ToUInt32() >> (h.ToInt322() & 0x1F)));
            return new Int32Value(e.ToInt322() >> (h.ToInt322() & 0x1F));
        }

        if (s == TypeCode.Int64)
        {
            if (r)
                return new Int64Value((long)(e.ToUInt64() >> (h.ToInt322() & 0x3F)));
            return new Int64Value(e.ToInt642() >> (h.ToInt322() & 0x3F));
        }

        throw new InvalidOperationException();
    }

    private StackValue ShiftLeft(StackValue e, StackValue h)
    {
        var r = e.GetTypeCode();
        switch (r)
        {
            case TypeCode.Int32:
                // The count is masked as in ShiftRight, and bits shifted past the top are
                // discarded.
                return new Int32Value(e.ToInt322() << (h.ToInt322() & 0x1F));
            case TypeCode.Int64:
                return new Int64Value(e.ToInt642() << (h.ToInt322() & 0x3F));
        }

        throw new InvalidOperationException();
    }
}
