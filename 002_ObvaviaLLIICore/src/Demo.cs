/*
 * Simulates a device without a port. Every send method passes the line to the subclass's
 * ParseString, then reports the exchange through AsPrint and AsTimeoutClear. Tokenise splits a
 * command into Tokens.Cmd and the arguments in Args, and subclasses read both after calling it.
 * Each Tokenise call overwrites this shared state.
 */
using System;

namespace Obvavia.LLII_Core
{
	/// <summary>
	/// Base class for demo devices
	/// </summary>
	public abstract class Demo : DirectConnection
	{
        #region Fields and Properties
		protected Token_t Tokens;

		protected String[] Args = new String[6];

        #endregion

        #region Constructor

        protected Demo()
        {

        }

        #endregion

        public abstract string ParseString(string Text);

        public abstract override bool Connect(string port, int baud);

        /// <summary>
        /// The parsed response is discarded. A parse exception only appends " E" to the printed
        /// line.
        /// </summary>
        public override void SendLine(string line)
        {
            try
            {
                ParseString(line);
            }
            catch
            {
                line += " E";
            }

            AsPrint(line, false);
            AsTimeoutClear();
        }
	
        /// <summary>
        /// Any exception from ParseString becomes the reply "E", so callers get an error reply
        /// instead of an exception.
        /// </summary>
        public override string SendLineGetLine(string line)
        {
            AsTimeoutClear();

            string ret = "";

            try
            {
                ret = ParseString(line);
            }
            catch
            {
                ret = "E"; 
            }

            AsPrint(line + " " + ret, false);

            return ret;
        }

		/// <summary>
		/// Unlike the other send methods, this one lets exceptions from ParseString propagate and
		/// prints nothing.
		/// </summary>
		public override string SendLineGetLineNoPrint(string line)
		{
            AsTimeoutClear();

			return this.ParseString(line);
		}

        public override string SendLineGetLineVolitile(string line)
        {
            AsTimeoutClear();

            string ret = "";

            try
            {
                ret = ParseString(line);
            }
            catch
            {
                ret = "E";
            }

            AsPrint(line + " " + ret, true);

            return ret;
        }

        public override bool Baud(int baud)
        {
            return true;
        }

		/// <summary>
		/// Left("TARGET", 3) gives "TAR", and Left("AB", 5) gives "AB" unchanged.
		/// </summary>
		public static string Left(string text, int length)
		{
			if (length < 0)
            {
				throw new ArgumentOutOfRangeException("length", length, "length must be > 0");
            }

			if (length == 0 || text.Length == 0)
            {
                return "";
            }

			if (text.Length <= length)
            {
                return text;
            }
			
			return text.Substring(0, length);
		}

        /// <summary>
        /// Tabs count as separators too. The result is -1 when the text has no space or tab.
        /// </summary>
        private Int32 FindFirstSeperator(string Text)
        {
            Text = Text.Replace('\t', ' ');

            return Text.IndexOf(" ", 0);
        }

        protected struct Token_t
        {
            public string Cmd;
            public int Argc;
        }

		protected void Tokenise(string Text)
		{
			int P = 0;

			P = FindFirstSeperator(Text);

			// An index of 0 means a leading separator, so these are stripped one at a time: "
			// TEMP" becomes "TEMP".
			while (P == 0)
			{
				Text = Text.Substring(1);
				P = FindFirstSeperator(Text);
			}

			Tokens.Argc = 0;

			// After the loop, P is -1 only when there is no separator, so the whole text is the
			// command with Argc 0.
			if (P <= 0)
			{
				Tokens.Cmd = Text;
				return;
			}

			Tokens.Cmd = Text.Substring(0, P);
			Text = Text.Substring(P + 1);

			// For example, "HP 600" leaves Cmd "HP", Args[0] "600" and Argc 1.
			while (Text.Length > 0)
			{
				P = FindFirstSeperator(Text);

				if (P > 0)
                {
					Args[Tokens.Argc] = Text.Substring(0, P);
                }
				else
                {
                    Args[Tokens.Argc] = Text;
                }

				Tokens.Argc++;

				if (P > 0)
                {
					Text = Text.Substring(P + 1);
                }
				else
                {
                    Text = "";
                }
			}
		}
    }
}
