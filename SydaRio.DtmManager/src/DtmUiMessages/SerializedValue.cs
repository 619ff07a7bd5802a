/*
 * Turns a parameter value into a kind tag plus invariant-culture text, and turns that text back
 * into a typed value. Serialize and GetValue mirror each other case by case: each format written
 * by Serialize is the one GetValue parses for the same SerializedValueType. Deserialize<T> builds
 * on GetValue and converts the result to the caller's type. Equality and hashing use only the
 * stored kind and text, never the parsed value.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace SydaRio.DtmManager.DtmUiMessages
{
    /// <summary>
    /// A parameter value in a UI message: its kind and its invariant text, so that it survives data
    /// contract serialization without known types. Two instances are equal when kind and text are.
    /// </summary>
    [DataContract]
    public class SerializedValue : IEquatable<SerializedValue>
    {
        [DataMember]
        public SerializedValueType ValueType { get; private set; }

        [DataMember]
        public string Value { get; private set; }

        /// <summary>
        /// Stores the value; null clears it. Enumeration values are kept as their number.
        /// </summary>
        public void Serialize(object value)
        {
            // The invariant culture keeps the text identical whatever the thread culture is, so
            // the parsing side reads it back the same way.
            var c = CultureInfo.InvariantCulture;
            switch (value)
            {
                case null: Set(SerializedValueType.None, null); break;
                // The enum type is not stored, only its number: a member with value 3 becomes "3".
                // Deserialize<T> therefore needs the enum as T to restore it.
                case Enum e: Set(SerializedValueType.Enumerator, Convert.ToInt64(e, c).ToString(c)); break;
                case int v: Set(SerializedValueType.Integer, v.ToString(c)); break;
                // "R" round-trip formatting lets double.Parse return exactly the same double.
                case double v: Set(SerializedValueType.Double, v.ToString("R", c)); break;
                case string v: Set(SerializedValueType.String, v); break;
                case bool v: Set(SerializedValueType.Bool, v.ToString(c)); break;
                case float v: Set(SerializedValueType.Float, v.ToString("R", c)); break;
                case long v: Set(SerializedValueType.Long, v.ToString(c)); break;
                case byte v: Set(SerializedValueType.Byte, v.ToString(c)); break;
                case uint v: Set(SerializedValueType.UInteger, v.ToString(c)); break;
                case ulong v: Set(SerializedValueType.ULong, v.ToString(c)); break;
                // The "o" format keeps the DateTimeKind, which the parse with RoundtripKind
                // restores.
                case DateTime v: Set(SerializedValueType.DateTime, v.ToString("o", c)); break;
                // The constant "c" format, for example "1.02:00:00" for one day and two hours, is
                // what TimeSpan.ParseExact expects when reading it back.
                case TimeSpan v: Set(SerializedValueType.TimeSpan, v.ToString("c", c)); break;
                case byte[] v: Set(SerializedValueType.ByteArray, Convert.ToBase64String(v)); break;
                // One character per bit, in index order: bits true, false, true become "101".
                case BitArray v: Set(SerializedValueType.BitArray, new string(v.Cast<bool>().Select(b => b ? '1' : '0').ToArray())); break;
                case short v: Set(SerializedValueType.Short, v.ToString(c)); break;
                case ushort v: Set(SerializedValueType.UShort, v.ToString(c)); break;
                case sbyte v: Set(SerializedValueType.SByte, v.ToString(c)); break;
                // Types with no case here, such as decimal or char, throw and leave the stored
                // value unchanged.
                default: throw new NotSupportedException(string.Format(c, "Values of type {0} can't be serialized.", value.GetType()));
            }
        }

        /// <summary>
        /// Returns the value as T (object gives it in its own type); an empty value gives default(T).
        /// </summary>
        public T Deserialize<T>()
        {
            object value = GetValue();
            if (value == null)
                return default(T);
            // Nullable targets are unwrapped. Deserialize<int?> of an Integer "5" tests against
            // int, and the boxed 5 unboxes to int?.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsInstanceOfType(value))
                return (T)value;
            // Enumerator values come back from GetValue as int, so they are turned into the enum
            // type here.
            if (type.IsEnum)
                return (T)Enum.ToObject(type, value);
            // Other combinations are converted, for example an Integer "5" read as long gives 5L.
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public void CopyFrom(SerializedValue other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            // Kind and text are copied as they are, without parsing.
            Set(other.ValueType, other.Value);
        }

        private void Set(SerializedValueType valueType, string value)
        {
            ValueType = valueType;
            Value = value;
        }

        private object GetValue()
        {
            var c = CultureInfo.InvariantCulture;
            switch (ValueType)
            {
                case SerializedValueType.Integer: return int.Parse(Value, c);
                case SerializedValueType.Double: return double.Parse(Value, c);
                case SerializedValueType.String: return Value;
                // An enumeration value is returned as int, so Deserialize<object> yields an int
                // rather than the enum.
                case SerializedValueType.Enumerator: return (int)long.Parse(Value, c);
                case SerializedValueType.Bool: return bool.Parse(Value);
                case SerializedValueType.Float: return float.Parse(Value, c);
                case SerializedValueType.Long: return long.Parse(Value, c);
                case SerializedValueType.Byte: return byte.Parse(Value, c);
                case SerializedValueType.UInteger: return uint.Parse(Value, c);
                case SerializedValueType.ULong: return ulong.Parse(Value, c);
                case SerializedValueType.DateTime: return DateTime.Parse(Value, c, DateTimeStyles.RoundtripKind);
                case SerializedValueType.TimeSpan: return TimeSpan.ParseExact(Value, "c", c);
                case SerializedValueType.ByteArray: return Convert.FromBase64String(Value);
                case SerializedValueType.BitArray: return new BitArray(Value.Select(ch => ch == '1').ToArray());
                case SerializedValueType.Short: return short.Parse(Value, c);
                case SerializedValueType.UShort: return ushort.Parse(Value, c);
                case SerializedValueType.SByte: return sbyte.Parse(Value, c);
                // None gives null, which Deserialize turns into default(T).
                default: return null;
            }
        }

        public bool Equals(SerializedValue other)
        {
            // Comparing the text means two values are equal only if they serialized to the same
            // string.
            return other is not null && ValueType == other.ValueType && Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SerializedValue);
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal instances hash alike.
            return ((int)ValueType * 397) ^ (Value == null ? 0 : Value.GetHashCode());
        }

        public static bool operator ==(SerializedValue left, SerializedValue right)
        {
            // Two nulls are equal; a null and a non-null are not.
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(SerializedValue left, SerializedValue right)
        {
            return !(left == right);
        }
    }
}
