using System;

namespace TelleBex.UI_Classes
{
    /// <summary>
    /// The developer code that shows or hides a hidden menu item or setting (Backend/EnumClass.cs, <see cref="Backend.DevMode"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DevModeAttribute : Attribute
    {
        public DevModeAttribute(string name, uint code)
        {
            Name = name;
            Code = code;
        }

        public string Name { get; private set; }

        public uint Code { get; private set; }
    }
}
