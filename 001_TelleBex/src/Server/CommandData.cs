using System;
using System.Globalization;

namespace Obvavia.LLII_Server
{
    /// <summary>
    /// The words of one command line. Commands see the words after their own name:
    /// each table moves the offset past the word it has used.
    /// </summary>
    public class CommandData
    {
        private const string WRONG_NUM_ARGS = "E2";
        private const string BAD_ARG = "E4";

        private readonly string[] _Words;
        private int _Offset;

        /// <param name="line">One command line, words separated by white space</param>
        public CommandData(string line)
        {
            _Words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Number of words left after the offset.
        /// </summary>
        public int Length
        {
            get { return _Words.Length - _Offset; }
        }

        /// <summary>
        /// Object the command works on (the card).
        /// </summary>
        public object Extra { get; set; }

        /// <summary>
        /// Moves past the current word.
        /// </summary>
        public void IncrementOffset()
        {
            _Offset++;
        }

        /// <summary>
        /// Word after the offset read as a type; bools are numbers (0 = false).
        /// </summary>
        /// <param name="index">Zero indexed from the offset</param>
        /// <exception cref="ArgumentErrorException">The word is missing or not of that type</exception>
        public T Get<T>(int index)
        {
            if (index < 0 || index >= Length)
            {
                throw new ArgumentErrorException(WRONG_NUM_ARGS);
            }
            string word = _Words[_Offset + index];
            try
            {
                if (typeof(T) == typeof(string))
                {
                    return (T)(object)word;
                }
                if (typeof(T) == typeof(bool))
                {
                    return (T)(object)(Convert.ToUInt16(word, new CultureInfo("en-US")) != 0);
                }
                decimal.Parse(word, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, new CultureInfo("en-US"));//A plain decimal number: no thousands, exponent or NaN
                return (T)Convert.ChangeType(word, typeof(T), new CultureInfo("en-US"));
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                throw new ArgumentErrorException(BAD_ARG);
            }
        }

        /// <summary>
        /// Answer for a command given the wrong number of arguments.
        /// </summary>
        public string InvalidNumArgs()
        {
            return WRONG_NUM_ARGS;
        }
    }
}
