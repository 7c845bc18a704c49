/*
 * Stand-in for FirstFloor.ModernUI (WPF, not served): the dialog window of FirstFloor.ModernUI.Windows.Controls
 * with the members 008 DsModernDialog uses, including the private fields closeCommand and messageBoxResult it
 * reaches by reflection. WPF does not run here; this only lets 008 compile.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FirstFloor.ModernUI.Presentation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    /// <summary>
    /// A modal window with a row of buttons; a button's CommandParameter (a MessageBoxResult) becomes the result.
    /// </summary>
    public class ModernDialog : Window
    {
        public static readonly DependencyProperty BackgroundContentProperty = DependencyProperty.Register(
            "BackgroundContent", typeof(object), typeof(ModernDialog));

        public static readonly DependencyProperty ButtonsProperty = DependencyProperty.Register(
            "Buttons", typeof(IEnumerable<Button>), typeof(ModernDialog));

        private ICommand closeCommand;
        private MessageBoxResult messageBoxResult = MessageBoxResult.None;

        public ModernDialog()
        {
            closeCommand = new RelayCommand(o =>
            {
                var result = o as MessageBoxResult?;
                if (result.HasValue)
                {
                    messageBoxResult = result.Value;
                    if (result.Value == MessageBoxResult.OK || result.Value == MessageBoxResult.Yes)
                        DialogResult = true;
                    else if (result.Value == MessageBoxResult.Cancel || result.Value == MessageBoxResult.No)
                        DialogResult = false;
                    else
                        DialogResult = null;
                }
                Close();
            });
        }

        public object BackgroundContent
        {
            get { return GetValue(BackgroundContentProperty); }
            set { SetValue(BackgroundContentProperty, value); }
        }

        public IEnumerable<Button> Buttons
        {
            get { return (IEnumerable<Button>)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        public ICommand CloseCommand
        {
            get { return closeCommand; }
        }
    }
}
