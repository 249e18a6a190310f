using System;
using System.Linq;
using System.Text;
using Obvavia.Update;
using Obvavia.Update.Enums;

namespace Obvavia.LLII_Core.Find {
	/// <summary>
	/// Outcome of probing one port at one baud rate. Found starts false, and the version fields
	/// stay 0 until a card reports them.
	/// </summary>
	public class FindResult {
		public FindResult() {
			Found = false;
		}

		/// <summary>
		/// Type of Card Found
		/// </summary>
		public DeviceType Type { get; set; }

		/// <summary>
		/// Does the card need its firmware updated?
		/// </summary>
		public Boolean CardUpdate { get; set; }

		/// <summary>
		/// Does the STAMP Needs it firmware updating?
		/// </summary>
		public Boolean PPLUpdate { get; set; }

		/// <summary>
		/// Has the card got ACC_CAN
		/// </summary>
		public Boolean AccCAN { get; set; }
		

		/// <summary>
		/// Does the card needs its acc can firmware updating?
		/// </summary>
		public Boolean AccCANUpdate { get; set; }

		/// <summary>
		/// Version of the firmware on the card
		/// </summary>
		public Double CardVersion { get; set; }

		/// <summary>
		/// Version of the ACC_CAN firmware on the card
		/// </summary>
		public Double AccCanVersion { get; set; }

		/// <summary>
		/// Version of the STAMP firmware on the card
		/// </summary>
		public Double PPLVersion { get; set; }

		private StringBuilder _sb = new StringBuilder();

		/// <summary>
		/// Returns the live builder, not a copy. Search hands it to the connection through SetLog,
		/// so probe traffic and result notes share one log.
		/// </summary>
		public StringBuilder Logger() {
			return _sb;
		}

		public string Log() {
			return _sb.ToString();
		}

		public void Log(string text) {
			_sb.Append(text);
		}

		public void LogLine(string line) {
			_sb.AppendLine(line);
		}

		public Boolean Found { get; set; }
	}
}
