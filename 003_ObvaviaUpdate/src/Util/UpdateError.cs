/*
 * Wraps an ErrorCode enum value and exposes its code number, message, type, device family and
 * recovery by reading the UpdateErrorAttribute attached to that enum member through reflection.
 * Only the enum value, an optional extra text and a port are stored, so the other values are
 * looked up again on each property read. ToString renders the error as an indented XML-like
 * fragment for logs.
 */
using Obvavia.Update.Enums;
using System;
using System.Reflection;
using System.Text;

namespace Obvavia.Update.Util
{
    public class UpdateError
    {
        /// <summary>
        /// The enum member whose UpdateErrorAttribute supplies Code, Message, Type, DeviceType and
        /// Recovery.
        /// </summary>
        private ErrorCode _error;
        private string _extra;
        private string _port;
        /// <summary>
        /// Base indent put before every line ToString writes, so the fragment nests two tabs deep.
        /// </summary>
        private const string TABS = "\t\t";

        public UpdateError(ErrorCode code)
        {
            _error = code;
        }

        public UpdateError(ErrorCode code, string extra)
            : this(code)
        {
            _extra = extra;
        }

        /// <summary>
        /// Each getter here and below calls ToErrorCode again, repeating the reflection lookup on
        /// every access.
        /// </summary>
        public int Code
        {
            get { return ToErrorCode(_error).Code; }
        }

        public string Message
        {
            get { return ToErrorCode(_error).Message; }
        }

        public ErrorType Type
        {
            get { return ToErrorCode(_error).Type; }
        }

        public string Extra
        {
            get { return _extra; }
            set { _extra = value; }
        }

        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public UpdateFamily DeviceType
        {
            get { return ToErrorCode(_error).DeviceType; }
        }

        public Recovery Recovery
        {
            get { return ToErrorCode(_error).Recovery; }
        }

        /// <summary>
        /// Lines end in a bare "\r". Port is not written, and the Extra block appears only when
        /// Extra holds visible text, so an error with Extra "timeout" gets three more lines than
        /// one with Extra null or "  ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("{0}<Error>\r", TABS);
            builder.AppendFormat("{0}\t<Code>{1}</Code>\r", TABS, Code);
            builder.AppendFormat("{0}\t<Message>{1}</Message>\r", TABS, Message);
            if (!String.IsNullOrWhiteSpace(Extra))
            {
                builder.AppendFormat("{0}\t<Extra>\r", TABS);
                builder.AppendFormat("{0}\t{1}\r", TABS, Extra);
                builder.AppendFormat("{0}\t</Extra>\r", TABS);
            }

            builder.AppendFormat("{0}</Error>\r", TABS);

            return builder.ToString();
        }

        /// <summary>
        /// Finds the enum field whose name matches the value, reads its UpdateErrorAttribute list,
        /// and returns the first entry, or null if the field has none.
        /// </summary>
        private static UpdateErrorAttribute ToErrorCode(Enum value)
        {
            MemberInfo memInfo = value.GetType().GetField(value.ToString());
            UpdateErrorAttribute[] attributes = (UpdateErrorAttribute[])memInfo.GetCustomAttributes(typeof(UpdateErrorAttribute), true);
            if ((attributes != null) && (attributes.Length > 0))
            {
                return attributes[0];
            }
            return null;
        }
    }

    /// <summary>
    /// Placed on ErrorCode enum members to give each one its fixed code, message, error type,
    /// device family and recovery.
    /// </summary>
    public class UpdateErrorAttribute : Attribute
    {
        private int _Code;
        /// <summary>
        /// The "No Error" default is replaced by the constructor, the only way to set these fields.
        /// </summary>
        private string _Message = "No Error";
        private ErrorType _Type;
        private UpdateFamily _DevType;
        private Recovery _Recovery;

        public UpdateErrorAttribute(int c, string m, ErrorType t, UpdateFamily d, Recovery r)
        {
            _Code = c;
            _Message = m;
            _Type = t;
            _DevType = d;
            _Recovery = r;
        }

        public int Code
        {
            get { return _Code; }
        }

        public string Message
        {
            get { return _Message; }
        }

        public ErrorType Type
        {
            get { return _Type; }
        }

        public UpdateFamily DeviceType
        {
            get { return _DevType; }
        }
        public Recovery Recovery
        {
            get { return _Recovery; }
        }
    }
}
