using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Obvavia.LLII_Core.Util;

namespace Obvavia.LLII_Core.Demo_2 {
	/// <summary>
	/// Splits one text line into a command name and positional string arguments. Parsing happens
	/// once, in the constructor.
	/// </summary>
	public class Command {
		public Command(string text) {
			Tokenise(text);
		}

		/// <summary>
		/// The command name
		/// </summary>
		public String Name {
			get { return _Command; }
		}

		/// <summary>
		/// Command argument by index
		/// </summary>
		/// <param name="index">Zero Indexed</param>
		/// <returns>Parsed into string, throws IndexOutOf for index invalid</returns>
		public string this[int index] {
			get { return _Arguments[index]; }
			set { _Arguments[index] = value; }
		}

		/// <summary>
		/// Get supplied argument as a type
		/// </summary>
		/// <typeparam name="T">Generic Type</typeparam>
		/// <param name="index">Zero Indexed</param>
		/// <returns>Parsed type</returns>
		public T Get<T>(int index) {
			// Only the upper bound is guarded here. A negative index reaches the list indexer and
			// throws ArgumentOutOfRangeException there.
			if (_Arguments.Count <= index)
				throw new ArgumentException("Invalid index");
			return TypeConvert.FromStringTo<T>(_Arguments[index]);

		}

		/// <summary>
		/// Example: "  MOVE\t 10   20 " gives Name "MOVE" and the arguments "10" and "20". A null
		/// text throws from Regex.Replace.
		/// </summary>
		private void Tokenise(string text) {

			_Arguments = new List<string>();

			// Collapsing whitespace runs and trimming the ends means Split() never produces empty
			// tokens between words.
			text = Regex.Replace(text, @"\s+", " ").Trim();

			string[] tokens = text.Split();

			if (tokens.Count() <= 0) {
				_Command = null;
				return;
			}
			if (tokens.Count() == 1) {
				_Command = tokens[0];
				return;
			}
			_Command = tokens[0];

			for (int i = 1; i < tokens.Count(); i++) {
				_Arguments.Add(tokens[i]);
			}
		}

		public int ArgCount() {
			if (_Arguments == null)
				return 0;

			return _Arguments.Count();
		}

		private String _Command;

		private List<String> _Arguments;
	}
}
