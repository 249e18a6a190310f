using System.Windows.Controls;

namespace TelleBex.UI_Classes
{
    /// <summary>
    /// The slider of the settings pages: its value is read and set through Value, and shown beside it by a label.
    /// </summary>
    public class FormattedSlider : Slider
    {
    }
}
