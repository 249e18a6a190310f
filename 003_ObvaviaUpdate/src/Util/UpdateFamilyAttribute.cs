/*
 * Pairs a device family attribute with extension helpers used across the updater. ToUpdateFamily
 * reads the UpdateFamilyAttribute on a DeviceType enum member through reflection, the same way
 * UpdateError reads its attribute. The other helpers read a serial line while skipping one blank
 * line, and format numbers with en-US rules so the output never depends on the machine's culture.
 */
using Obvavia.Update.Enums;
using System;
using System.Reflection;

namespace Obvavia.Update.Util
{
    public class UpdateFamilyAttribute : Attribute
    {
        /// <summary>
        /// The family that ToUpdateFamily returns for the DeviceType member carrying this
        /// attribute.
        /// </summary>
        private UpdateFamily _Family;

        public UpdateFamilyAttribute(UpdateFamily family)
        {
            _Family = family;
        }

        public UpdateFamily Family
        {
            get { return _Family; }
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>
        /// ReadLine blocks until a line or the port's read timeout. An empty first reply gets one
        /// more read, and a second empty line is returned as is, so callers may still see "".
        /// </summary>
        public static string NotEmptyReadLine(this System.IO.Ports.SerialPort port)
        {
            string reply = port.ReadLine();
            if (reply.Length == 0)
            {
                reply = port.ReadLine();
            }
            return reply;
        }

        /// <summary>
        /// A fixed en-US culture makes "." the decimal separator, so 1.5 becomes "1.5" even where
        /// the current culture would write "1,5". Each overload builds a new CultureInfo on every
        /// call.
        /// </summary>
        public static string To_US_String(this double value)
        {
            return value.ToString(new System.Globalization.CultureInfo("en-US"));
        }

        public static string To_US_String(this float value)
        {
            return value.ToString(new System.Globalization.CultureInfo("en-US"));
        }

        public static string To_US_String(this ushort value)
        {
            return value.ToString(new System.Globalization.CultureInfo("en-US"));
        }

        public static string To_US_String(this uint value)
        {
            return value.ToString(new System.Globalization.CultureInfo("en-US"));
        }

        public static string To_US_String(this short value)
        {
            return value.ToString(new System.Globalization.CultureInfo("en-US"));
        }

        public static string To_US_String(this int value)
        {
            return value.ToString(new System.Globalization.CultureInfo("en-US"));
        }

        public static string To_US_String(this byte value)
        {
            return value.ToString(new System.Globalization.CultureInfo("en-US"));
        }


        /// <summary>
        /// Returns the first UpdateFamilyAttribute on the matching DeviceType field, or null if the
        /// member has none.
        /// </summary>
        public static UpdateFamilyAttribute ToUpdateFamily(this DeviceType value)
        {
            MemberInfo memInfo = value.GetType().GetField(value.ToString());
            UpdateFamilyAttribute[] attributes = (UpdateFamilyAttribute[])memInfo.GetCustomAttributes(typeof(UpdateFamilyAttribute), true);
            if ((attributes != null) && (attributes.Length > 0))
            {
                return attributes[0];
            }
            return null;
        }
    }
}
