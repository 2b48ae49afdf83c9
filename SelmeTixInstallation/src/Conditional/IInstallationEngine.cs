/*
 * ExpressionValue holds one value that is a string, a 64-bit integer or a double, with a type tag
 * that says which of these is live. The integer and the double share one 8-byte overlaid struct,
 * and the string has its own field. Truth testing, ordering, equality, hashing and text conversion
 * all switch on the tag. When the two sides have different types, the string side is parsed as a
 * number, or the other side is turned into text. Each SetValue overload sets the tag and the
 * payload together. InterpreterState only keeps the engine passed to its constructor.
 */
namespace SelmeTix.Installation.Conditional
{
    using System;
    using System.Runtime.InteropServices;

    public class ExpressionValue : IComparable<ExpressionValue>
    {
        /// <summary>
        /// LongValue and DoubleValue occupy the same bytes, so only the member that matches
        /// m_valueType is meaningful; reading the other one reinterprets the bits.
        /// </summary>
        private BasicValue m_basicValue;
        /// <summary>
        /// Decides which payload every member reads; each switch throws InvalidOperationException
        /// for any tag outside String, Integer and Double.
        /// </summary>
        private ExpressionValueType m_valueType;
        /// <summary>
        /// Starts as an empty string, but SetValue(string) can store null, which the comparison and
        /// equality paths test for.
        /// </summary>
        private string m_strValue = "";

        public bool Value
        {
            get
            {
                switch (m_valueType)
                {
                    case ExpressionValueType.String:
                        // A string is false when it is null, empty, "0" or "false" in any letter
                        // case; "False" gives false, while "no" or " " gives true.
                        return (!string.IsNullOrEmpty(m_strValue) && !((m_strValue == "0") || m_strValue.Equals("false", StringComparison.InvariantCultureIgnoreCase)));

                    case ExpressionValueType.Integer:
                        return (m_basicValue.LongValue != 0L);

                    case ExpressionValueType.Double:
                        // NaN is not equal to 0.0, so a NaN double reads as true.
                        return (m_basicValue.DoubleValue != 0.0);
                }
                throw new InvalidOperationException("Unrecognized expression value type.");
            }
            set
            {
                // Setting a bool turns the value into Integer 1 or 0, whatever type it held
                // before.
                this.SetValue(value);
            }
        }

        public int CompareTo(ExpressionValue value)
        {
            return this.CompareTo(value, StringComparison.InvariantCulture);
        }

        public int CompareTo(ExpressionValue value, StringComparison comparison)
        {
            // The shortcut tests reference identity, so the same instance always compares as 0.
            if (this == value)
            {
                return 0;
            }
            switch (m_valueType)
            {
                case ExpressionValueType.String:
                    // A null string sorts before everything except another null string, to which
                    // it compares equal.
                    if (m_strValue == null)
                    {
                        return ((value.m_valueType == ExpressionValueType.String) && (value.m_strValue == null)) ? 0 : -1;
                    }
                    // When this side is a string, the other side is converted to text whatever its
                    // type, so the string "10" against the integer 9 compares "10" with "9" as
                    // text.
                    string input = value.ToString();
                    return string.Compare(m_strValue, input, comparison);

                case ExpressionValueType.Integer:
                    switch (value.m_valueType)
                    {
                        case ExpressionValueType.String:
                            {
                                long num;
                                // When the string parses as a long, the comparison is numeric:
                                // integer 5 against "12" gives -1.
                                if ((value.m_strValue != null) && long.TryParse(value.m_strValue, out num))
                                {
                                    if (m_basicValue.LongValue == num)
                                    {
                                        return 0;
                                    }
                                    return (m_basicValue.LongValue >= num) ? 1 : -1;
                                }
                                // An unparseable string is compared as text against this integer's
                                // digits, and the result is negated to keep this side's viewpoint;
                                // a null string makes this side the greater one (1).
                                return (value.m_strValue != null) ? -value.m_strValue.CompareTo(m_basicValue.LongValue.ToString()) : 1;
                            }
                        case ExpressionValueType.Integer:
                            if (m_basicValue.LongValue != value.m_basicValue.LongValue)
                            {
                                return (m_basicValue.LongValue >= value.m_basicValue.LongValue) ? 1 : -1;
                            }
                            return 0;

                        case ExpressionValueType.Double:
                            // The long is widened to double for the comparison, so 3 against 3.0
                            // gives 0.
                            if (m_basicValue.LongValue != value.m_basicValue.DoubleValue)
                            {
                                return (m_basicValue.LongValue >= value.m_basicValue.DoubleValue) ? 1 : -1;
                            }
                            return 0;
                    }
                    throw new InvalidOperationException("Unrecognized expression value type.");

                case ExpressionValueType.Double:
                    switch (value.m_valueType)
                    {
                        case ExpressionValueType.String:
                            {
                                double num2;
                                if ((value.m_strValue != null) && double.TryParse(value.m_strValue, out num2))
                                {
                                    if (m_basicValue.DoubleValue == num2)
                                    {
                                        return 0;
                                    }
                                    return (m_basicValue.DoubleValue >= num2) ? 1 : -1;
                                }
                                return (value.m_strValue != null) ? -value.m_strValue.CompareTo(m_basicValue.LongValue.ToString()) : 1;
                            }
                        case ExpressionValueType.Integer:
                            if (m_basicValue.DoubleValue != value.m_basicValue.LongValue)
                            {
                                return (m_basicValue.DoubleValue >= value.m_basicValue.LongValue) ? 1 : -1;
                            }
                            return 0;

                        case ExpressionValueType.Double:
                            // NaN fails both != and >= here, so a NaN on either side compares as
                            // equal (0).
                            if (m_basicValue.DoubleValue != value.m_basicValue.DoubleValue)
                            {
                                return (m_basicValue.DoubleValue >= value.m_basicValue.DoubleValue) ? 1 : -1;
                            }
                            return 0;
                    }
                    throw new InvalidOperationException("Unrecognized expression value type.");
            }
            throw new InvalidOperationException("Unrecognized expression value type.");
        }

        /// <summary>
        /// Uses the same type pairing as CompareTo but only answers equality; a string that cannot
        /// be parsed never equals a number.
        /// </summary>
        public bool Equals(ExpressionValue value, StringComparison comparison)
        {
            if (this == value)
            {
                return true;
            }
            switch (m_valueType)
            {
                case ExpressionValueType.String:
                    if (m_strValue == null)
                    {
                        return ((value.m_valueType == ExpressionValueType.String) && (value.m_strValue == null));
                    }
                    // The other side is compared through its ToString text, so the string "5"
                    // equals the integer 5.
                    return m_strValue.Equals(value.ToString(), comparison);

                case ExpressionValueType.Integer:
                    switch (value.m_valueType)
                    {
                        case ExpressionValueType.String:
                            {
                                long num;
                                // long.TryParse rejects "5.0", so the integer 5 is not equal to
                                // the string "5.0".
                                return (((value.m_strValue != null) && long.TryParse(value.m_strValue, out num)) && (m_basicValue.LongValue == num));
                            }
                        case ExpressionValueType.Integer:
                            return (m_basicValue.LongValue == value.m_basicValue.LongValue);

                        case ExpressionValueType.Double:
                            // The long is widened to double, so 2 equals 2.0.
                            return (m_basicValue.LongValue == value.m_basicValue.DoubleValue);
                    }
                    throw new InvalidOperationException("Unrecognized expression value type.");

                case ExpressionValueType.Double:
                    switch (value.m_valueType)
                    {
                        case ExpressionValueType.String:
                            {
                                double num2;
                                return (((value.m_strValue != null) && double.TryParse(value.m_strValue, out num2)) && (m_basicValue.DoubleValue == num2));
                            }
                        case ExpressionValueType.Integer:
                            return (m_basicValue.DoubleValue == value.m_basicValue.LongValue);

                        case ExpressionValueType.Double:
                            return (m_basicValue.DoubleValue == value.m_basicValue.DoubleValue);
                    }
                    throw new InvalidOperationException("Unrecognized expression value type.");
            }
            throw new InvalidOperationException("Unrecognized expression value type.");
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            // Object equality uses invariant-culture string comparison, so case still matters.
            return ((obj is ExpressionValue) && this.Equals((ExpressionValue) obj, StringComparison.InvariantCulture));
        }

        /// <summary>
        /// The hash is taken from whichever payload the type tag selects.
        /// </summary>
        public override int GetHashCode()
        {
            switch (m_valueType)
            {
                case ExpressionValueType.String:
                    return m_strValue.GetHashCode();

                case ExpressionValueType.Integer:
                    return m_basicValue.LongValue.GetHashCode();

                case ExpressionValueType.Double:
                    return m_basicValue.DoubleValue.GetHashCode();
            }
            throw new InvalidOperationException("Unrecognized expression value type.");
        }

        /// <summary>
        /// Only the tag and the numeric payload change; m_strValue keeps its old text until a
        /// string is set again.
        /// </summary>
        public void SetValue(long value)
        {
            m_valueType = ExpressionValueType.Integer;
            m_basicValue.LongValue = value;
        }

        public void SetValue(double value)
        {
            m_valueType = ExpressionValueType.Double;
            m_basicValue.DoubleValue = value;
        }

        public void SetValue(string value)
        {
            m_valueType = ExpressionValueType.String;
            m_strValue = value;
        }

        public void SetValue(bool value)
        {
            m_valueType = ExpressionValueType.Integer;
            // True is stored as the integer 1, so ToString then gives "1".
            m_basicValue.LongValue = value ? ((long) 1) : ((long) 0);
        }

        public override string ToString()
        {
            switch (m_valueType)
            {
                case ExpressionValueType.String:
                    return m_strValue;

                case ExpressionValueType.Integer:
                    return m_basicValue.LongValue.ToString();

                case ExpressionValueType.Double:
                    return m_basicValue.DoubleValue.ToString();
            }
            throw new InvalidOperationException("Unrecognized expression value type.");
        }

        /// <summary>
        /// Both fields sit at offset 0, so the struct is 8 bytes and writing either field
        /// overwrites the other.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct BasicValue
        {
            [FieldOffset(0)]
            public long LongValue;
            [FieldOffset(0)]
            public double DoubleValue;
        }
    }

    public class InterpreterState
    {
        private IInstallationEngine m_engine;

        public InterpreterState(IInstallationEngine engine)
        {
            this.m_engine = engine;
        }
    }
}
