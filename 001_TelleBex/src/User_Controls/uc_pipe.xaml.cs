using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_Pipe.xaml
    /// </summary>
    public partial class uC_Pipe : UserControl
    {
        /// <summary>
        /// Display-only control. Everything it shows comes from its XAML.
        /// </summary>
        public uC_Pipe()
        {
            InitializeComponent();
        }
    }
}
