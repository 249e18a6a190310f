/*
 * Answers command lines locally rather than over a port. Each line is tokenised into a Command and
 * matched by name against the Parse table set up by the subclass. The first matching handler's
 * reply is returned, or "E,1" when nothing matches. The Send methods print the line together with
 * its reply.
 */
using System;
using System.Collections.Generic;

namespace Obvavia.LLII_Core.Demo_2 {
	public abstract class DemoCard : DirectConnection {

		protected string _ErrorCommandNF = "E,1";

		protected List<Parse> _ParseTable;

		protected string _Port;

		public abstract void Start();

		public string HandleLine(string text) {
			Command c = new Command(text);
			return ProcessCommand(c);
		}

		/// <summary>
		/// Both names are upper-cased before comparing, so "ver" and "VER" reach the same entry;
		/// the first match in table order wins.
		/// </summary>
		public string ProcessCommand(Command cmd) {
			foreach (Parse p in _ParseTable) {
				if (p.Command.ToUpper().Equals(cmd.Name.ToUpper()))
					return p.Run(cmd);
			}
			return _ErrorCommandNF;
		}

		public override string Port { get { return _Port; } }

		/// <summary>
		/// The baud argument is unused, and the result is always true.
		/// </summary>
		public override bool Connect(string port, int baud) {
			_Port = port;
			Start();
			return true;
		}

		public override void SendLine(string line) {
			string result = "";
			try {
				result = HandleLine(line);
			} catch (Exception e) {
				line += "E";
			}
			AsPrint(line + " " + result);
			AsTimeoutClear();
		}

		public override string SendLineGetLine(string line) {
			AsTimeoutClear();
			string result = "";
			try {
				result = HandleLine(line);
			} catch (Exception e) {
				result = "E";
			}
			AsPrint(line + " " + result);
			return result;
		}

		/// <summary>
		/// Unlike the other send methods, this one does not catch exceptions thrown by a handler.
		/// </summary>
		public override string SendLineGetLineNoPrint(string line) {
			AsTimeoutClear();
			return HandleLine(line);
		}

		public override string SendLineGetLineVolitile(string line) {
			AsTimeoutClear();
			string result = "";
			try {
				result = HandleLine(line);
			} catch (Exception e) {
				result = "E";
			}
			AsPrint(line + " " + result, true);
			return result;
		}


	}

	public class Parse {

		public Parse(string command, CommandDelegate function) {
			_Command = command;
			_Function = function;
		}

		public string Command {
			get { return _Command; }
		}

		/// <summary>
		/// Returns null without calling anything when no function was given or the command is null.
		/// </summary>
		public string Run(Command cmd) {
			if (_Function == null || cmd == null)
				return null;
			return _Function(cmd);
		}

		public delegate string CommandDelegate(Command cmd);

		private string _Command;
		private CommandDelegate _Function;

	}
}
