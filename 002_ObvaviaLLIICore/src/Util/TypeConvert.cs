using System;
using System.Globalization;

namespace Obvavia.LLII_Core.Util
{
    /// <summary>
    /// Converts the text a card answers into values.
    /// </summary>
    public static class TypeConvert
    {
        private static readonly CultureInfo _US = new CultureInfo("en-US");

        /// <summary>
        /// Parses text as a <typeparamref name="T"/>: numbers in the en-US format, a boolean as a number (0 is false),
        /// a <see cref="Position"/> as three numbers separated by spaces or tabs.
        /// </summary>
        /// <exception cref="FormatException">The text is not a <typeparamref name="T"/></exception>
        public static T FromStringTo<T>(string text)
        {
            Type type = typeof(T);
            if (type == typeof(string))
            {
                return (T)(object)text;
            }
            if (type == typeof(bool))
            {
                return (T)(object)(Convert.ToDouble(text, _US) != 0);
            }
            if (type == typeof(Position))
            {
                string[] parts = text.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 3)
                {
                    throw new FormatException("Not a position: " + text);
                }
                return (T)(object)new Position
                {
                    X = Convert.ToDouble(parts[0], _US),
                    Y = Convert.ToDouble(parts[1], _US),
                    Z = Convert.ToDouble(parts[2], _US)
                };
            }
            return (T)Convert.ChangeType(text, type, _US);
        }
    }
}
