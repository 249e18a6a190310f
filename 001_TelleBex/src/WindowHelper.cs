/*
 * Builds a window title by formatting a resource string with the card's Description.
 */
namespace TelleBex {
    using Obvavia.LLII_Core;
    using System.Windows;

    public static class WindowHelper {

        public static string GetTitle(string resourceKey, Card card) {
            return string.Format(Application.Current.Resources[resourceKey].ToString(), card.Description);
        }
    }
}
