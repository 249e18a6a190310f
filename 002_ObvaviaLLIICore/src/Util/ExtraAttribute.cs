using System;

namespace Obvavia.LLII_Core.Util
{
    /// <summary>
    /// A display name and a description given to an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ExtraAttribute : Attribute
    {
        /// <summary>
        /// name is the enum member's display name; description is its longer text.
        /// </summary>
        public ExtraAttribute(string name, string description)
        {
        }
    }
}
