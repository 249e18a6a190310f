// Stand-in for DialogHost of the outside library MaterialDesignThemes.Wpf (Material Design in XAML), which no
// package registry here serves. Written from the program's calls (Windows/WinFollow.xaml and .xaml.cs) with only
// what they use.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows its <see cref="DialogContent"/> over its content, on a dimmed layer, while <see cref="IsOpen"/> is true.
    /// </summary>
    public class DialogHost : ContentControl
    {
        #region Properties

        /// <summary>
        /// Closes the dialog of the DialogHost that the command source is in.
        /// </summary>
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand("CloseDialog", typeof(DialogHost));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty
            .Register("DialogContent", typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty
            .Register("IsOpen", typeof(bool), typeof(DialogHost),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    // the dialog's command buttons join the command route only once shown: ask them again
                    (d, e) => CommandManager.InvalidateRequerySuggested()));

        /// <summary>
        /// Content of the dialog.
        /// </summary>
        public object DialogContent
        {
            get { return GetValue(DialogContentProperty); }
            set { SetValue(DialogContentProperty, value); }
        }

        /// <summary>
        /// Whether the dialog is shown.
        /// </summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// Raised when <see cref="CloseDialogCommand"/> closes the dialog.
        /// </summary>
        public event EventHandler<DialogClosingEventArgs> DialogClosing;

        #endregion

        #region Construction

        /// <summary>
        /// The content, and over it a dimmed layer that centres the dialog content and shows while IsOpen.
        /// </summary>
        private static readonly ControlTemplate s_Template = CreateTemplate();

        private static ControlTemplate CreateTemplate()
        {
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            FrameworkElementFactory layer = new FrameworkElementFactory(typeof(Border));
            layer.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            layer.SetBinding(UIElement.VisibilityProperty, new Binding("IsOpen")
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter(),
            });

            FrameworkElementFactory card = new FrameworkElementFactory(typeof(Border));
            card.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            card.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            card.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            FrameworkElementFactory dialog = new FrameworkElementFactory(typeof(ContentControl));
            dialog.SetBinding(ContentProperty, new Binding("DialogContent") { RelativeSource = RelativeSource.TemplatedParent });
            dialog.SetValue(FocusableProperty, false);

            card.AppendChild(dialog);
            layer.AppendChild(card);
            grid.AppendChild(layer);
            return new ControlTemplate(typeof(DialogHost)) { VisualTree = grid };
        }

        public DialogHost()
        {
            Template = s_Template;
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, CloseDialog_Executed));
        }

        #endregion

        private void CloseDialog_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (DialogClosing != null)
            {
                DialogClosing(this, new DialogClosingEventArgs());
            }
            IsOpen = false;
        }
    }

    /// <summary>
    /// Arguments of <see cref="DialogHost.DialogClosing"/>.
    /// </summary>
    public class DialogClosingEventArgs : EventArgs
    {
    }
}
