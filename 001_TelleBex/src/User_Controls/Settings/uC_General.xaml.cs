/*
 * Shows the running assembly's version number and an extra version string from the application
 * settings when loaded outside the designer. Its Apply has nothing to write.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using TelleBex.Properties;
using TelleBex.UI_Classes;
using static TelleBex.Backend.LL2Control;
using System.Reflection;

namespace TelleBex.User_Controls.Settings
{
    /// <summary>
    /// Interaction logic for uC_General.xaml
    /// </summary>
    public partial class uC_General : UserControl
    {
        public uC_General()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                // The version comes from the executing assembly's metadata and prints in four
                // parts, such as 1.2.3.4.
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                lblVersion.Content = ver.ToString();
                lblVersionExtra.Content = TelleBex.Properties.Settings.Default.VersionExtra;
            }
        }
        public void Apply()
        {
        }
    }
}
