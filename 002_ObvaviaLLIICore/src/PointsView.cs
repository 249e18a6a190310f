using System.Collections.ObjectModel;

namespace Obvavia.LLII_Core
{
    /// <summary>
    /// The points a motion card has stored, as the program lists them.
    /// </summary>
    public class PointsView : ObservableCollection<PointView>
    {
    }
}
