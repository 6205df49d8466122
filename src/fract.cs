/// <summary>
/// An exact fraction of beats. There is no minus operator: subtract by multiplying by (fract) (-1).
/// </summary>
[System.Serializable]
public struct fract
{
    public int num;
    /// <summary>
    /// Nothing is normalised here: the denominator may be negative or zero until simplified is
    /// read.
    /// </summary>
    public int den;

    public fract(int _num, int _den)
    {
        num = _num;
        den = _den;
    }

    /// <summary>
    /// The same value in lowest terms, with the sign on the numerator.
    /// </summary>
    public fract simplified
    {
        get
        {
            int a = System.Math.Abs(num);
            int b = System.Math.Abs(den);
            // Euclid's algorithm leaves a as the greatest common divisor. For 6/-8 it is 2, and
            // the sign -1 gives -3/4; 0/5 becomes 0/1. Only 0/0 leaves a at 0 and comes back
            // unchanged.
            while (b != 0)
            {
                int rest = a % b;
                a = b;
                b = rest;
            }
            int sign = den < 0 ? -1 : 1;
            return a == 0 ? this : new fract(sign * num / a, sign * den / a);
        }
    }

    public float value
    {
        get { return (float) num / den; }
    }

    public static explicit operator fract(int _value) { return new fract(_value, 1); }

    public static fract operator *(fract _a, fract _b) { return new fract(_a.num * _b.num, _a.den * _b.den).simplified; }
    public static fract operator /(fract _a, fract _b) { return new fract(_a.num * _b.den, _a.den * _b.num).simplified; }
    /// <summary>
    /// Cross-multiplies, then reduces: 1/4 + 1/6 = 10/24 = 5/12.
    /// </summary>
    public static fract operator +(fract _a, fract _b) { return new fract(_a.num * _b.den + _b.num * _a.den, _a.den * _b.den).simplified; }

    /// <summary>
    /// Compares values, so 2/4 == 1/2.
    /// </summary>
    public static bool operator ==(fract _a, fract _b) { return Compare(_a, _b) == 0; }
    public static bool operator !=(fract _a, fract _b) { return Compare(_a, _b) != 0; }
    public static bool operator >=(fract _a, fract _b) { return Compare(_a, _b) >= 0; }
    public static bool operator <=(fract _a, fract _b) { return Compare(_a, _b) <= 0; }

    private static int Compare(fract _a, fract _b)
    {
        fract a = _a.simplified;
        fract b = _b.simplified;
        // After simplified each denominator is positive, so comparing long cross products orders
        // the values; 2/4 against 1/2 gives 2 against 2.
        return ((long) a.num * b.den).CompareTo((long) b.num * a.den);
    }

    public override bool Equals(object _other) { return _other is fract other && this == other; }
    /// <summary>
    /// Hashes the lowest terms, so values equal under == hash alike.
    /// </summary>
    public override int GetHashCode() { fract s = simplified; return s.num * 31 + s.den; }
    /// <summary>
    /// Prints the stored terms, not simplified ones: new fract(2, 4) prints 2/4, while operator
    /// results print in lowest terms.
    /// </summary>
    public override string ToString() { return den == 1 ? num.ToString() : num + "/" + den; }
}
