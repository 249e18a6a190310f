using System;

namespace Obvavia.LLII_Server
{
    /// <summary>
    /// Thrown by a command when an argument is wrong; the command is answered with the code
    /// (and ",SubCode" when a sub code is given).
    /// </summary>
    public class ArgumentErrorException : Exception
    {
        /// <param name="code">Error code answered, e.g. "E4"</param>
        public ArgumentErrorException(string code) : base(code)
        {
        }

        /// <summary>
        /// Optional detail appended to the code.
        /// </summary>
        public string SubCode { get; set; }
    }
}
