using System;
using System.Reflection;
using System.Windows;
using Obvavia.LLII_Core;
using TelleBex.UI_Classes;

namespace TelleBex.Backend
{
    /// <summary>
    /// The developer options: hidden menu items and settings that a code typed in the "Developer Options" of a
    /// window's system menu shows, and the same code hides again. The codes are the <see cref="DevModeAttribute"/>s
    /// on the items of <see cref="Dev_M1_Set"/>, <see cref="Dev_M2_Set"/>, <see cref="Dev_H2_Set"/> and
    /// <see cref="Dev_Menu"/>; the menus and settings pages read them through the methods below.
    /// </summary>
    public static class DevMode
    {
        private static uint m_DevM1;
        private static uint m_DevM2;
        private static uint m_DevH2;
        private static uint m_DevMenu;

        /// <summary>
        /// Shows or hides the item whose code this is; a code that matches no item changes nothing.
        /// </summary>
        public static void Process(uint code)
        {
            m_DevM1 = Toggle(typeof(Dev_M1_Set), m_DevM1, code);
            m_DevM2 = Toggle(typeof(Dev_M2_Set), m_DevM2, code);
            m_DevH2 = Toggle(typeof(Dev_H2_Set), m_DevH2, code);
            m_DevMenu = Toggle(typeof(Dev_Menu), m_DevMenu, code);
        }

        private static uint Toggle(Type items, uint shown, uint code)
        {
            foreach (FieldInfo field in items.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                DevModeAttribute attribute = (DevModeAttribute)Attribute.GetCustomAttribute(field, typeof(DevModeAttribute));
                if (attribute != null && attribute.Code == code)
                {
                    uint item = Convert.ToUInt32(field.GetValue(null));
                    shown ^= item;
                    Core.Log("DevMode " + attribute.Name + ((shown & item) != 0 ? " on" : " off"));
                }
            }
            return shown;
        }

        public static uint DevM1() { return m_DevM1; }

        public static uint DevM2() { return m_DevM2; }

        public static uint DevH2() { return m_DevH2; }

        public static uint DevMenu() { return m_DevMenu; }

        public static Visibility GetDevM1Vis(Dev_M1_Set item) { return Vis(m_DevM1, (uint)item); }

        public static Visibility GetDevM2Vis(Dev_M2_Set item) { return Vis(m_DevM2, (uint)item); }

        public static Visibility GetDevH2Vis(Dev_H2_Set item) { return Vis(m_DevH2, (uint)item); }

        public static Visibility GetDevMenuVis(Dev_Menu item) { return Vis(m_DevMenu, (uint)item); }

        public static bool GetDevMenuBool(Dev_Menu item) { return (m_DevMenu & (uint)item) != 0; }

        private static Visibility Vis(uint shown, uint item)
        {
            return (shown & item) != 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
