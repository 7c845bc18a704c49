/*
 * Builds modal WPF message dialogs on top of the ModernUI ModernDialog and returns the clicked
 * button as a MessageBoxResult. Every public ShowMessage variant first builds its own content
 * (text, scrollable text, a file or folder picker, an RTF viewer, a countdown or a hyperlink) and
 * hands it to one of the three core ShowMessage overloads. Those overloads wrap the content in a
 * styled grid, push a new dialog onto a static stack, add buttons from GetButtons and run
 * ShowDialog under a re-entrant lock. When the dialog closes, they pop the stack and restore the
 * shared static state. Clicks go through a replacement close command that checks validation errors
 * and the static Method callback before it records the result. Static settings such as
 * DefaultButton, ErrorMessage and Method apply to the next dialog only, because each core overload
 * resets or restores them afterwards.
 */
using torneTec.SetupGen.MasterSetup.Helper.Extensions;
using torneTec.SetupGen.MasterSetup.Helper.Validation;
using Tornetec.SetupGen.Logging;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Internals;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;


namespace torneTec.SetupGen.MasterSetup.Helper.Dialog
{
  /// <summary>
  /// A modal window.
  /// </summary>
  public class DsModernDialog : FirstFloor.ModernUI.Windows.Controls.ModernDialog
  {
    #region field 

    /// <summary>
    /// Stack of the dialogs that are currently open, oldest first. Each core ShowMessage adds its
    /// dialog just before ShowDialog and removes it afterwards, so Dialog and SearchDialog see only
    /// dialogs that are still showing, including nested ones.
    /// </summary>
    private static readonly System.Collections.Generic.List<DsModernDialog> _dialogs = new System.Collections.Generic.List<DsModernDialog>();

    /// <summary>
    /// Picks which button is focused and acts as the default in GetButtons. Each core ShowMessage
    /// sets it back to Button2 after its dialog closes, so a caller must set it before every call
    /// that needs a different default.
    /// </summary>
    public static System.Windows.Forms.MessageBoxDefaultButton DefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button2;

    /// <summary>
    /// Lock object held around each modal loop by the core ShowMessage overloads.
    /// </summary>
    private static object modalDialogObject = new object();

    /// <summary>
    /// Countdown timer for the shutdown dialog; it is static, so only one countdown can run at a
    /// time.
    /// </summary>
    private static DispatcherTimer _timer;

    private static TimeSpan _time;

    /// <summary>
    /// The validation method called before the dialog is closed.
    /// </summary>
    public static System.Func<bool> Method;

    /// <summary>
    /// Flag whether dialogs are shown at all.
    /// </summary>
    public static bool Visible;

    /// <summary>
    /// The message shown when the validation fails.
    /// </summary>
    public static string ErrorMessage;

    /// <summary>
    /// The button fields are created lazily by their properties, once per dialog instance, and
    /// reused after that.
    /// </summary>
    private Button okButton;

    private Button cancelButton;

    private Button yesButton;

    private Button noButton;

    private Button closeButton;

    #endregion
    #region messagebox methods

    /// <summary>
    /// Erzeugt ein Messagebox Dialog mit einem scrollbaren Inhalt
    /// </summary>
    /// <param name="message">Meldung</param>
    /// <param name="title">Titel des Dialogs</param>
    /// <param name="buttons">Verfügbare Schaltflächen</param>
    /// <returns>Ergebnis</returns>
    public static System.Windows.MessageBoxResult ShowMessageScrollable(
      string message,
      string title,
      System.Windows.MessageBoxButton buttons)
    {
      // The text box is read-only and wraps, with an automatic vertical scrollbar, so a long
      // message scrolls inside the dialog instead of growing it. Clearing Style drops the themed
      // text box style.
      TextBox textBox = new TextBox();
      textBox.Style = null;
      textBox.MinWidth = 200d;
      textBox.Width = 600d;
      textBox.IsReadOnly = true;
      textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
      textBox.TextWrapping = TextWrapping.Wrap;
      textBox.Margin = new System.Windows.Thickness(10d, 10d, 10d, 10d);
      textBox.Text = message;
      // confirm is false and no validation is given, so the OK or Yes button starts enabled and
      // any click closes the dialog.
      return ShowMessage((System.Windows.UIElement)textBox, title, buttons, new bool?(false), (System.Func<bool>)null);
    }

    /// <summary>
    /// Erzeugt ein Messagebox Dialog mit einem scrollbaren Inhalt
    /// </summary>
    /// <param name="message">Meldung</param>
    /// <param name="title">Titel des Dialogs</param>
    /// <param name="subTitle">Untertitel / Info des Dialogs</param>
    /// <param name="buttons">Verfügbare Schaltflächen</param>
    /// <returns>Ergebnis</returns>
    public static System.Windows.MessageBoxResult ShowMessageScrollable(
      string message,
      string title,
      string subTitle,
      System.Windows.MessageBoxButton buttons)
    {
      // Unlike the overload without a subtitle, this box is capped at 300 wide and 300 high. It
      // fits the fixed-height second row that the subtitle overload of ShowMessage builds.
      TextBox textBox = new TextBox();
      textBox.Style = null;
      textBox.MinWidth = 200d;
      textBox.MaxWidth = 300d;
      textBox.Width = 300d;
      textBox.MaxHeight = 300d;
      textBox.IsReadOnly = true;
      textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
      textBox.TextWrapping = TextWrapping.Wrap;
      textBox.Margin = new System.Windows.Thickness(10d, 10d, 10d, 10d);
      // The name lets other code, such as UI automation, find this text box in the dialog's tree.
      textBox.Name = "ScrollableText";
      textBox.Text = message;
      return ShowMessage((System.Windows.UIElement)textBox, title, subTitle, buttons, new bool?(false), (System.Func<bool>)null);
    }

    /// <summary>
    /// Gets the selected file.
    /// </summary>
    /// <value>The selected file.</value>
    public static string SelectedFile { get; private set; }

    /// <summary>
    /// Shows a Message Dialog containing a file selection.
    /// </summary>
    /// <param name="file">The file.</param>
    /// <param name="title">The title of the Dialog.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="message">The message.</param>
    /// <param name="validation">A function to call on Dialog Result</param>
    /// <returns></returns>
    public static System.Windows.MessageBoxResult ShowMessage(
      ref System.IO.FileInfo file,
      string title,
      string filter = "All files (*.*)|*.*",
      string message = null,
      System.Func<bool> validation = null)
    {
      // SelectedFile follows the text box while the dialog is open. Code that runs during the
      // dialog, such as the parameterless validation callback, can read the current entry from it.
      // Passing a null file throws here, before any UI is built.
      SelectedFile = file.FullName;
      // The starting file is kept so the browse button can fall back to it when the text box has
      // been cleared.
      FileInfo startFile = file;
      StackPanel panel = new StackPanel();
      panel.Orientation = Orientation.Vertical;
      panel.Width = 500d;
      if (!string.IsNullOrEmpty(message))
      {
        TextBlock textBlock = new TextBlock();
        textBlock.Padding = new System.Windows.Thickness(10d, 10d, 10d, 10d);
        textBlock.TextWrapping = TextWrapping.Wrap;
        textBlock.Text = message;
        panel.Children.Add((System.Windows.UIElement)textBlock);
      }
      TextBlock textBlock1 = new TextBlock();
      textBlock1.Padding = new System.Windows.Thickness(10d, 10d, 10d, 10d);
      textBlock1.TextWrapping = TextWrapping.Wrap;
      textBlock1.Text = Properties.Resources.Select_a_file;
      panel.Children.Add((System.Windows.UIElement)textBlock1);
      Grid grid = new Grid();
      grid.Margin = new System.Windows.Thickness(10d, 0.0, 10d, 10d);
      grid.ColumnDefinitions.Add(new ColumnDefinition()
      {
        Width = GridLength.Auto
      });
      grid.ColumnDefinitions.Add(new ColumnDefinition()
      {
        Width = new GridLength(50.0)
      });
      TextBox textBox = new TextBox();
      textBox.HorizontalAlignment = HorizontalAlignment.Left;
      textBox.Width = 400d;
      textBox.Text = file.FullName;
      // Every edit, typed or set by the browse button, is copied into SelectedFile.
      textBox.TextChanged += (TextChangedEventHandler)((sender, args) => SelectedFile = textBox.Text);
      grid.Children.Add((System.Windows.UIElement)textBox);
      Grid.SetColumn((System.Windows.UIElement)textBox, 0);
      Button button = new Button();
      button.HorizontalAlignment = HorizontalAlignment.Right;
      button.Content = (object)"...";
      button.Click += (RoutedEventHandler)((sender, args) =>
      {
        // The picker starts at the typed path, or at the original file when the box is empty. A
        // null result means the picker was dismissed, and the text stays unchanged.
        FileInfo selectedFile = DialogTypeExtensions.OpenFileDialog(string.IsNullOrEmpty(textBox.Text) ? startFile : new FileInfo(textBox.Text), filter);
        if (selectedFile == null)
          return;
        textBox.Text = selectedFile.FullName;
      });
      grid.Children.Add((System.Windows.UIElement)button);
      Grid.SetColumn((System.Windows.UIElement)button, 1);
      panel.Children.Add((System.Windows.UIElement)grid);
      // The panel is shown with OK and Cancel. The validation callback runs on OK, and a false
      // result keeps the dialog open.
      System.Windows.MessageBoxResult messageBoxResult = ShowMessage((System.Windows.UIElement)panel, title, System.Windows.MessageBoxButton.OKCancel, new bool?(false), validation);
      // The ref argument is replaced only when the result is OK and the box is not empty. For
      // example, Cancel, or OK with an empty box, leaves the caller's FileInfo unchanged.
      if (messageBoxResult == System.Windows.MessageBoxResult.OK && !string.IsNullOrEmpty(textBox.Text))
        file = new FileInfo(textBox.Text);
      // SelectedFile is cleared so a stale path is not seen after the dialog has gone.
      SelectedFile = null;
      return messageBoxResult;
    }

    /// <summary>
    /// Gets the selected path.
    /// </summary>
    /// <value>The selected path.</value>
    public static string SelectedPath { get; private set; }

    /// <summary>
    /// Shows a Message Dialog containing a file selection.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="title">The title of the Dialog.</param>
    /// <param name="message">The message.</param>
    /// <param name="validation">A function to call on Dialog Result</param>
    /// <returns></returns>
    public static System.Windows.MessageBoxResult ShowMessage(
      ref System.IO.DirectoryInfo path,
      string title,
      string message = null,
      System.Func<bool> validation = null)
    {
      // Works like the file variant: SelectedPath mirrors the text box while the dialog is open,
      // and the starting folder is kept as the browse fallback.
      SelectedPath = path.FullName;
      DirectoryInfo startPath = path;
      StackPanel panel = new StackPanel();
      panel.Orientation = Orientation.Vertical;
      panel.Width = 500d;
      if (!string.IsNullOrEmpty(message))
      {
        TextBlock textBlock = new TextBlock();
        textBlock.Padding = new System.Windows.Thickness(10d, 10d, 10d, 10d);
        textBlock.TextWrapping = TextWrapping.Wrap;
        textBlock.Text = message;
        panel.Children.Add((System.Windows.UIElement)textBlock);
      }
      TextBlock textBlock1 = new TextBlock();
      textBlock1.Padding = new System.Windows.Thickness(10d, 10d, 10d, 10d);
      textBlock1.TextWrapping = TextWrapping.Wrap;
      textBlock1.Text = Properties.Resources.Select_a_path;
      panel.Children.Add((System.Windows.UIElement)textBlock1);
      Grid grid = new Grid();
      grid.Margin = new System.Windows.Thickness(10d, 0.0, 10d, 10d);
      grid.ColumnDefinitions.Add(new ColumnDefinition()
      {
        Width = GridLength.Auto
      });
      grid.ColumnDefinitions.Add(new ColumnDefinition()
      {
        Width = new GridLength(50.0)
      });
      TextBox textBox = new TextBox();
      textBox.HorizontalAlignment = HorizontalAlignment.Left;
      textBox.Width = 400d;
      textBox.Text = path.FullName;
      textBox.TextChanged += (TextChangedEventHandler)((sender, args) => SelectedPath = textBox.Text);
      grid.Children.Add((System.Windows.UIElement)textBox);
      Grid.SetColumn((System.Windows.UIElement)textBox, 0);
      Button button = new Button();
      button.HorizontalAlignment = HorizontalAlignment.Right;
      button.Content = (object)"...";
      button.Click += (RoutedEventHandler)((sender, args) =>
      {
        string selectedPath;
        // OpenFolderDialog reports success as a bool and returns the chosen path through the out
        // parameter. On false the text box keeps its current value.
        if (!DialogTypeExtensions.OpenFolderDialog(string.IsNullOrEmpty(textBox.Text) ? startPath : new DirectoryInfo(textBox.Text), out selectedPath, false))
          return;
        textBox.Text = selectedPath;
      });
      grid.Children.Add((System.Windows.UIElement)button);
      Grid.SetColumn((System.Windows.UIElement)button, 1);
      panel.Children.Add((System.Windows.UIElement)grid);
      System.Windows.MessageBoxResult messageBoxResult = ShowMessage((System.Windows.UIElement)panel, title, System.Windows.MessageBoxButton.OKCancel, new bool?(false), validation);
      // The caller's DirectoryInfo is replaced only on OK with a non-empty entry. SelectedPath is
      // then cleared.
      if (messageBoxResult == System.Windows.MessageBoxResult.OK && !string.IsNullOrEmpty(textBox.Text))
        path = new DirectoryInfo(textBox.Text);
      SelectedPath = null;
      return messageBoxResult;
    }

    /// <summary>
    /// Shows a shutdown notice with a live countdown and OK and Cancel buttons. If nobody clicks
    /// before the countdown ends, the topmost dialog is closed with the result OK. Cancel returns
    /// Cancel, and the timer is stopped either way.
    /// </summary>
    public static System.Windows.MessageBoxResult ShowMessage(
      int seconds,
      string title)
    {
      StackPanel panel = new StackPanel()
      {
        Orientation = Orientation.Vertical,
        Width = 500d
      };
      TextBlock textBlock1 = new TextBlock();
      textBlock1.Padding = new System.Windows.Thickness(10d, 10d, 10d, 0.0);
      textBlock1.TextWrapping = TextWrapping.Wrap;
      textBlock1.Text = Properties.Resources.The_setup_now_performs_a_shutdown;
      panel.Children.Add((System.Windows.UIElement)textBlock1);
      TextBlock tbTime = new TextBlock();
      tbTime.HorizontalAlignment = HorizontalAlignment.Center;
      tbTime.Padding = new System.Windows.Thickness(10d, 5d, 10d, 5d);
      tbTime.FontWeight = System.Windows.FontWeights.Bold;
      panel.Children.Add((System.Windows.UIElement)tbTime);
      TextBlock textBlock2 = new TextBlock();
      textBlock2.Padding = new System.Windows.Thickness(10d, 0.0, 10d, 10d);
      textBlock2.Text = Properties.Resources.To_abort_the_shutdown_press_cancel;
      panel.Children.Add((System.Windows.UIElement)textBlock2);
      TextBlock textBlock3 = new TextBlock();
      textBlock3.Padding = new System.Windows.Thickness(10d, 0.0, 10d, 10d);
      textBlock3.Text = Properties.Resources.If_checked_the_installation_manager;
      textBlock3.TextWrapping = TextWrapping.Wrap;
      textBlock3.FontSize = 12d;
      textBlock3.FontStyle = System.Windows.FontStyles.Italic;
      panel.Children.Add((System.Windows.UIElement)textBlock3);
      // The remaining time lives in the static _time. Each timer tick displays it and then reduces
      // it by one second.
      _time = TimeSpan.FromSeconds((double)seconds);
      // The timer ticks once a second on the application dispatcher, so the handler runs on the UI
      // thread while the modal loop pumps messages. The first tick comes after one second, so the
      // time block is empty until then.
      _timer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, (EventHandler)((e, m) =>
      {
        // The remaining time is shown as total seconds, so a start of 90 seconds displays as 90.
        tbTime.Text = ((int)_time.TotalSeconds).ToString("00");
        // Worked example for seconds = 3: the ticks display 03, 02, 01 and 00, and on the tick
        // that displays 00 the timer stops and the dialog closes. If seconds is 0, the first tick
        // closes the dialog at once.
        if (_time == TimeSpan.Zero)
        {
          _timer.Stop();
          // Dialog is the most recently opened dialog, which is the countdown dialog itself unless
          // another dialog was opened on top of it.
          if (Dialog != null)
          {
            Dialog.Close();
            Dialog._result = System.Windows.MessageBoxResult.OK;
          }
        }
        _time = _time.Add(TimeSpan.FromSeconds(-1.0));
      }), System.Windows.Application.Current.Dispatcher);
      // The timer is started before ShowMessage because ShowMessage blocks until the dialog
      // closes.
      _timer.Start();
      System.Windows.MessageBoxResult messageBoxResult = ShowMessage((System.Windows.UIElement)panel, title, System.Windows.MessageBoxButton.OKCancel, new bool?(false), (System.Func<bool>)null);
      // The timer is stopped again in case the user closed the dialog before the countdown ran
      // out.
      _timer.Stop();
      return messageBoxResult;
    }

    /// <summary>
    /// Gets last dialog.
    /// </summary>
    /// <value>The last dialog.</value>
    public static DsModernDialog Dialog
    {
      get
      {
        // Returns null when no dialog is open. Otherwise it returns the top of the stack, which is
        // the innermost open dialog.
        if (_dialogs.Count == 0)
          return null;
        return _dialogs.Last<DsModernDialog>();
      }
    }

    #endregion
    #region Buttons
    /// <summary>
    /// Gets the user control containing the content of the dialog.
    /// </summary>
    public UserControl Control { get; private set; }

    /// <summary>
    /// Gets the close button for ok.
    /// </summary>
    public Button OkButton
    {
      get
      {
        // The button is created on first access and bound to the close command with the result OK.
        // It is default but not cancel, so Enter triggers it unless GetButtons changes IsDefault.
        if (okButton == null)
        {
          okButton = CreateCloseDialogButton("Ok", true, false, System.Windows.MessageBoxResult.OK);
          AutomationProperties.SetAutomationId(okButton, "DsModernDialog.BtnOk");
        }
        // TabIndex is set again on every access. OK and Yes take 0, while Cancel and No take 1, so
        // the affirmative button comes first in tab order.
        okButton.TabIndex = 0;
        return okButton;
      }
    }

    /// <summary>
    /// Gets the close button for cancel.
    /// </summary>
    public Button CancelButton
    {
      get
      {
        if (cancelButton == null)
        {
          // IsCancel makes Escape trigger this button, which sends Cancel through the close
          // command.
          cancelButton = CreateCloseDialogButton("Cancel", false, true, System.Windows.MessageBoxResult.Cancel);
          AutomationProperties.SetAutomationId(cancelButton, "DsModernDialog.BtnCancel");
        }
        cancelButton.TabIndex = 1;
        return cancelButton;
      }
    }

    /// <summary>
    /// Gets the close button for yes.
    /// </summary>
    public Button YesButton
    {
      get
      {
        if (yesButton == null)
        {
          yesButton = CreateCloseDialogButton("Yes", true, false, System.Windows.MessageBoxResult.Yes);
          AutomationProperties.SetAutomationId(yesButton, "DsModernDialog.BtnYes");
        }
        yesButton.TabIndex = 0;
        return yesButton;
      }
    }

    /// <summary>
    /// Gets the close button for no.
    /// </summary>
    public Button NoButton
    {
      get
      {
        if (noButton == null)
        {
          // No is also a cancel button, so Escape reports No when it is the only cancel-type
          // button shown.
          noButton = CreateCloseDialogButton("No", false, true, System.Windows.MessageBoxResult.No);
          AutomationProperties.SetAutomationId(noButton, "DsModernDialog.BtnNo");
        }
        noButton.TabIndex = 1;
        return noButton;
      }
    }

    /// <summary>
    /// Gets the close button for the close.
    /// </summary>
    public Button CloseButton
    {
      get
      {
        if (closeButton == null)
        {
          // The close button sends None. The close command therefore sets DialogResult to null,
          // and the recorded result stays None.
          closeButton = CreateCloseDialogButton("Close", true, false, System.Windows.MessageBoxResult.None);
          AutomationProperties.SetAutomationId(closeButton, "DsModernDialog.BtnClose");
        }
        closeButton.TabIndex = 0;
        return closeButton;
      }
    }

    /// <summary>
    /// Gets the dialog result for execute method.
    /// </summary>
    /// <value>
    /// The dialog result.
    /// </value>
    public static System.Windows.MessageBoxResult? ExecuteResult
    {
      get
      {
        // The result can be read once: reading returns the stored value and clears it, so a second
        // read returns null until something sets it again.
        if (_executeResult != null)
        {
          var result = _executeResult;
          _executeResult = null;
          return result;
        }
        return null;
      }
      set
      {
        _executeResult = value;
      }
    }

    /// <summary>
    /// Gets the dialog result for the modal dialog.
    /// </summary>
    /// <value>
    /// The dialog result for the modal dialog.
    /// </value>
    private System.Windows.MessageBoxResult _result
    {
      get
      {
        // Reads the base class's non-public messageBoxResult field through reflection. If the
        // field cannot be found, None is returned.
        FieldInfo fi = typeof(FirstFloor.ModernUI.Windows.Controls.ModernDialog).GetField(@"messageBoxResult", BindingFlags.Instance | BindingFlags.NonPublic);
        if (fi != null)
          return (System.Windows.MessageBoxResult)fi.GetValue(this);

        return System.Windows.MessageBoxResult.None;
      }

      set
      {
        // If the field lookup fails, the value is silently discarded.
        FieldInfo fi = typeof(FirstFloor.ModernUI.Windows.Controls.ModernDialog).GetField(@"messageBoxResult", BindingFlags.Instance | BindingFlags.NonPublic);
        if (fi != null)
          fi.SetValue(this, value);
      }
    }

    /// <summary>
    /// Backing field for ExecuteResult.
    /// </summary>
    private static System.Windows.MessageBoxResult? _executeResult = null;

    /// <summary>
    /// Gets the message button.
    /// </summary>
    /// <value>The message button.</value>
    public static Button BtnMessage { get; set; }

    /// <summary>
    /// A lazy iterator, so none of this body runs until the Buttons setter or the dialog enumerates
    /// the sequence. The hidden message button always comes first, followed by the buttons for the
    /// requested MessageBoxButton value.
    /// </summary>
    private static IEnumerable<Button> GetButtons(
      DsModernDialog owner,
      System.Windows.MessageBoxButton button,
      bool? confirm = false)
    {
      // When no message was set, the resource text for a validation failure is used. ErrorMessage
      // is cleared after each dialog, so a custom message lasts for one call only.
      if (string.IsNullOrEmpty(ErrorMessage))
        ErrorMessage = Properties.Resources.Validation_failure;
      // The message button starts hidden. The close command makes it visible when validation
      // fails, so a failed check shows the message inside the dialog.
      BtnMessage = new Button()
      {
        Content = (object)ErrorMessage,
        Style = System.Windows.Application.Current.Resources[(object)"ModernDialogMessage"] as Style,
        Visibility = Visibility.Hidden
      };
      yield return BtnMessage;
      switch (button)
      {
        case System.Windows.MessageBoxButton.OK:
          owner.OkButton.IsDefault = true;
          // The affirmative button is enabled only when confirm is exactly false. For example,
          // false gives enabled, while true, or null through HasValue, gives disabled. With true,
          // the agree check box enables it later.
          owner.OkButton.IsEnabled = confirm.GetValueOrDefault() == false && confirm.HasValue;
          owner.OkButton.Focus();
          yield return owner.OkButton;
          break;
        case System.Windows.MessageBoxButton.OKCancel:
          owner.OkButton.IsEnabled = confirm.GetValueOrDefault() == false && confirm.HasValue;
          // For OKCancel, Button1 makes OK the default and focused, and Button2 makes Cancel the
          // default. For any other value, such as Button3, both branches are skipped and the
          // buttons keep IsDefault from creation, which is true for OK.
          if (DefaultButton == System.Windows.Forms.MessageBoxDefaultButton.Button1)
          {
            owner.CancelButton.IsDefault = false;
            owner.OkButton.IsDefault = true;
            owner.OkButton.Focus();
          }
          if (DefaultButton == System.Windows.Forms.MessageBoxDefaultButton.Button2)
          {
            owner.OkButton.IsDefault = false;
            owner.CancelButton.IsDefault = true;
            owner.CancelButton.Focus();
          }
          // The order yielded here is the order the buttons appear in: message, OK, Cancel.
          yield return owner.OkButton;
          yield return owner.CancelButton;
          break;
        case System.Windows.MessageBoxButton.YesNo:
          owner.YesButton.IsEnabled = confirm.GetValueOrDefault() == false && confirm.HasValue;
          if (DefaultButton == System.Windows.Forms.MessageBoxDefaultButton.Button1)
          {
            owner.NoButton.IsDefault = false;
            owner.YesButton.IsDefault = true;
            owner.YesButton.Focus();
          }
          if (DefaultButton == System.Windows.Forms.MessageBoxDefaultButton.Button2)
          {
            owner.YesButton.IsDefault = false;
            owner.NoButton.IsDefault = true;
            owner.NoButton.Focus();
          }
          yield return owner.YesButton;
          yield return owner.NoButton;
          break;
        case System.Windows.MessageBoxButton.YesNoCancel:
          owner.YesButton.IsEnabled = confirm.GetValueOrDefault() == false && confirm.HasValue;
          if (DefaultButton == System.Windows.Forms.MessageBoxDefaultButton.Button1)
          {
            owner.NoButton.IsDefault = false;
            owner.CancelButton.IsDefault = false;
            owner.YesButton.IsDefault = true;
            owner.YesButton.Focus();
          }
          if (DefaultButton == System.Windows.Forms.MessageBoxDefaultButton.Button2)
          {
            owner.YesButton.IsDefault = false;
            owner.CancelButton.IsDefault = false;
            owner.NoButton.IsDefault = true;
            owner.NoButton.Focus();
          }
          // Only YesNoCancel uses Button3, which makes Cancel the default and focused.
          if (DefaultButton == System.Windows.Forms.MessageBoxDefaultButton.Button3)
          {
            owner.NoButton.IsDefault = false;
            owner.YesButton.IsDefault = false;
            owner.CancelButton.IsDefault = true;
            owner.CancelButton.Focus();
          }
          yield return owner.YesButton;
          yield return owner.NoButton;
          yield return owner.CancelButton;
          break;
      }
    }
    #endregion

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="ModernDialog"/> class.
    /// </summary>
    public DsModernDialog()
    {
      // Uses the base ModernDialog style key so the base class's template is applied to this
      // subclass.
      DefaultStyleKey = typeof(FirstFloor.ModernUI.Windows.Controls.ModernDialog);
      // The dialog opens centered on its owner, which is set below to the application's main
      // window.
      WindowStartupLocation = WindowStartupLocation.CenterOwner;

      // Replacement close command that every button created by CreateCloseDialogButton uses, with
      // the button's MessageBoxResult as the parameter. A null or non-result parameter skips the
      // checks and simply closes.
      var cmd = new RelayCommand(o =>
      {
        // For example, a button created with MessageBoxResult.Yes produces a Yes value here.
        var result = o as System.Windows.MessageBoxResult?;
        if (result.HasValue)
        {
          // set messagebox result
          if (Control != null && ((ValidationBase) Control.DataContext).HasErrors && result.Value != System.Windows.MessageBoxResult.Cancel && result.Value != System.Windows.MessageBoxResult.No)
          {
            DsModernDialog.BtnMessage.Visibility = Visibility.Visible;
            Logger.Instance.LogWarningMessage(DsModernDialog.BtnMessage.Content.ToString());
            return;
          }

          // The shared validation callback runs for OK, Yes and None, and never for Cancel or No.
          // The message is hidden first, so it stays visible only if this attempt fails too.
          if (DsModernDialog.Method != null && result.Value != System.Windows.MessageBoxResult.Cancel && result.Value != System.Windows.MessageBoxResult.No)
          {
            DsModernDialog.BtnMessage.Visibility = Visibility.Hidden;
            // A false return logs the message text and keeps the dialog open without recording a
            // result.
            if (!DsModernDialog.Method())
            {
              DsModernDialog.BtnMessage.Visibility = Visibility.Visible;
              Logger.Instance.LogWarningMessage(DsModernDialog.BtnMessage.Content.ToString());
              return;
            }
          }

          // The choice is written into the base class's private result field, which _result reads
          // back after ShowDialog returns.
          FieldInfo fi = typeof(FirstFloor.ModernUI.Windows.Controls.ModernDialog).GetField(@"messageBoxResult", BindingFlags.Instance | BindingFlags.NonPublic);
          if (fi != null)
            fi.SetValue(this, result.Value);

          // close dialog
          if ((result.Value == System.Windows.MessageBoxResult.OK) || (result.Value == System.Windows.MessageBoxResult.Yes))
          {
            // OK and Yes map to DialogResult true, Cancel and No map to false, and any other
            // value, such as None, maps to null.
            DialogResult = true;
          }
          else
            DialogResult = (((result.Value == System.Windows.MessageBoxResult.Cancel) || (result.Value == System.Windows.MessageBoxResult.No)) ? new bool?(false) : new bool?());
        }
        // Close is reached both after a result has been recorded and when the parameter was not a
        // MessageBoxResult.
        Close();
      });
      // The base class's private closeCommand field is overwritten so that CloseCommand returns
      // this command. This must happen before CloseButton is created below, because button
      // creation reads CloseCommand.
      FieldInfo ficmd = typeof(FirstFloor.ModernUI.Windows.Controls.ModernDialog).GetField(@"closeCommand", BindingFlags.Instance | BindingFlags.NonPublic);
      if (ficmd != null)
        ficmd.SetValue(this, cmd);

      // Starts with just the close button. The core ShowMessage overloads replace this with
      // GetButtons output.
      Buttons = new Button[] { CloseButton };

      // The main window cannot own itself, so ownership is assigned only when this dialog is not
      // the main window.
      if (System.Windows.Application.Current != null
        && System.Windows.Application.Current.MainWindow != this)
      {
        Owner = System.Windows.Application.Current.MainWindow;
      }

      // The template's visual parts exist only once the dialog is loaded, so the styling is done
      // here. The Rectangle returned by GetChild is hidden, and the TextBlock returned by GetChild
      // is restyled as the title in a fully opaque color at size 28.
      Loaded += (sender, args) =>
      {
        DialogTypeExtensions.GetChild<System.Windows.Shapes.Rectangle>(this).Visibility = Visibility.Hidden;
        TextBlock titleBlock = DialogTypeExtensions.GetChild<TextBlock>(this);
        titleBlock.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 68, 148));
        titleBlock.FontSize = 28d;
        titleBlock.Margin = new Thickness(0, -10, 0, 10);
        AutomationProperties.SetAutomationId(this, "DsModernDialog.Form");
      };
    }

    /// <summary>
    /// Erstellt ein Schliessen-Button.
    /// </summary>
    /// <param name="content"></param>
    /// <param name="isDefault"></param>
    /// <param name="isCancel"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    private Button CreateCloseDialogButton(string content, bool isDefault, bool isCancel, System.Windows.MessageBoxResult result)
    {
      // Each button carries its result as the command parameter, so one close command serves every
      // button.
      return new Button
      {
        Content = content,
        Command = CloseCommand,
        CommandParameter = result,
        IsDefault = isDefault,
        IsCancel = isCancel,
        MinHeight = 21,
        MinWidth = 65,
        Margin = new Thickness(4, 0, 0, 0)
      };
    }
    #endregion

    #region search methods

    /// <summary>
    /// Searches for the dialog based on title.
    /// </summary>
    /// <param name="title">The title of the dialog.</param>
    /// <returns>The first shown dialog with the given title.</returns>
    public static DsModernDialog SearchDialog(string title)
    {
      // Scans from the oldest open dialog and uses ordinal equality on the title. It returns the
      // first match, or null when no open dialog has that title.
      foreach (DsModernDialog dialog in _dialogs)
      {
        if (dialog.Title == title)
        {
          return dialog;
        }
      }
      return null;
    }
    #endregion

    #region Execution methods

    /// <summary>
    /// Shows a dialog displaying a file content.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="title">The title of the Dialog.</param>
    /// <param name="button">The button to show.</param>
    /// <param name="confirm">The flag for confirmed / necessary click on the check box</param>
    /// <returns>The messagebox result.</returns>
    public static System.Windows.MessageBoxResult ShowMessage(
      System.IO.FileInfo path,
      string title,
      System.Windows.MessageBoxButton button,
      bool confirm = false)
    {
      // Read-only RTF viewer for a file, with an always visible vertical scrollbar.
      RichTextBox richTextBox = new RichTextBox();
      richTextBox.Style = null;
      richTextBox.MinWidth = 200d;
      richTextBox.Width = 600d;
      richTextBox.IsReadOnly = true;
      richTextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
      richTextBox.Margin = new System.Windows.Thickness(10d, 10d, 10d, 10d);
      // Pressing F5 in the viewer reloads the file from disk, so changes to the file can be seen
      // without reopening the dialog.
      richTextBox.KeyDown += (System.Windows.Input.KeyEventHandler)((sender, args) =>
      {
        if (args.Key != System.Windows.Input.Key.F5)
          return;
        DsModernDialog.SetRtfValue(path, richTextBox);
      });
      // The first load happens before the dialog is shown, so an unreadable file throws to the
      // caller and no dialog appears.
      DsModernDialog.SetRtfValue(path, richTextBox);
      // The confirm value passes straight through. With true, the agree check box is added and OK
      // or Yes starts disabled.
      return ShowMessage((System.Windows.UIElement)richTextBox, title, button, new bool?(confirm));
    }

    private static void SetRtfValue(System.IO.FileInfo path, RichTextBox rtfBox)
    {
      // The file is opened read-only while allowing others to read. The TextRange spans the whole
      // document, so Load replaces all the existing content with the parsed RTF.
      using (System.IO.FileStream fileStream = System.IO.File.Open(path.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
        new System.Windows.Documents.TextRange(rtfBox.Document.ContentStart, rtfBox.Document.ContentEnd).Load((System.IO.Stream)fileStream, System.Windows.DataFormats.Rtf);
    }

    /// <summary>
    /// Shows a string dialog.
    /// </summary>
    /// <param name="content">The content.</param>
    /// <param name="title">The title of the Dialog.</param>
    /// <param name="button">The button to show.</param>
    /// <param name="confirm">The flag for confirmed / necessary click on the check box</param>
    /// <returns>The messagebox result.</returns>
    public static System.Windows.MessageBoxResult ShowMessage(
      string content,
      string title,
      System.Windows.MessageBoxButton button,
      bool? confirm = false)
    {
      // Plain text is wrapped in a padded, wrapping TextBlock and then shown through the UIElement
      // overload.
      return ShowMessage((System.Windows.UIElement)new TextBlock()
      {
        Text = content,
        Padding = new System.Windows.Thickness(50.0, 20.0, 50.0, 20.0),
        TextWrapping = TextWrapping.Wrap
      }, title, button, confirm);
    }

    /// <summary>
    /// Shows a message dialog with the specified control content.
    /// </summary>
    /// <param name="content">The content for the dialog.</param>
    /// <param name="title">The title of the dialog.</param>
    /// <param name="button">The button to show.</param>
    /// <param name="validation">A function to expect a valid result on close</param>
    /// <returns></returns>
    public static System.Windows.MessageBoxResult ShowMessage(
      System.Windows.Controls.UserControl content,
      string title,
      System.Windows.MessageBoxButton button,
      System.Func<bool> validation = null)
    {
      // Visible is a static bool and false by default, so every dialog returns Cancel without
      // showing until some code sets it to true.
      if (!Visible)
        return System.Windows.MessageBoxResult.Cancel;

      System.Windows.MessageBoxResult result;
      // Holds a lock around the modal loop. ShowDialog pumps messages on the same thread, and the
      // monitor is re-entrant, so a nested dialog opened from within a dialog on the UI thread
      // does not deadlock. A nested call replaces Method only while its own dialog is open.
      lock (modalDialogObject)
      {
        // Method and BtnMessage are static and shared by all dialogs. They are saved here and
        // restored after the modal loop, so a nested dialog cannot leave its callback or message
        // button on the outer dialog.
        System.Func<bool> outerMethod = Method;
        Button outerMessage = BtnMessage;
        Method = validation;

        // The grid holds the caller's content. The negative margins widen it by 25 on each side
        // and 10 at the top, so its background reaches beyond the dialog's inner padding.
        var completeContent = new Grid();
        completeContent.Background = System.Windows.Application.Current.Resources[(object)"LeftBackgroundShader"] as System.Windows.Media.Brush;
        completeContent.Margin = new System.Windows.Thickness(-25, -10, -25, 0);
        completeContent.Children.Add(content);

        // Only this overload sets Control. That lets the close command cast the control's
        // DataContext to ValidationBase and block OK or Yes while it reports errors, so the
        // DataContext must be a ValidationBase.
        var supplementedDialog = new DsModernDialog()
        {
          Title = title,
          Content = completeContent,
          Control = content,
          MinHeight = 0,
          MinWidth = 0,
          MaxHeight = 480,
          MaxWidth = 640,
          BackgroundContent = new Grid() { Style = System.Windows.Application.Current.Resources[@"WindowBackgroundContent"] as System.Windows.Style },
        };

        _dialogs.Add(supplementedDialog);

        // confirm is fixed to false here, so the affirmative button always starts enabled in this
        // overload.
        supplementedDialog.Buttons = DsModernDialog.GetButtons(supplementedDialog, button, false);
        try
        {
          // ShowDialog blocks until the dialog closes while still pumping messages, so nested
          // dialogs and timer ticks keep running.
          supplementedDialog.ShowDialog();
        }
        catch
        {
          // Any exception from showing the dialog is swallowed and reported to the caller as
          // Cancel.
          supplementedDialog._result = System.Windows.MessageBoxResult.Cancel;
        }

        // The result is read from the base class's private field, which the close command wrote.
        // If the dialog was closed without one, it is whatever the base class holds, such as None.
        result = supplementedDialog._result;
        _dialogs.RemoveLast();
        // Restores the outer dialog's callback and message button after this dialog has been
        // removed from the stack.
        Method = outerMethod;
        BtnMessage = outerMessage;
      }

      // These run after the lock is released. They reset the one-shot settings for the next call,
      // including after nested calls, which also affects an outer dialog that is still open.
      DefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button2;
      ErrorMessage = null;
      return result;
    }

    /// <summary>
    /// Shows a message dialog with the specified control content.
    /// </summary>
    /// <param name="content">The content for the dialog.</param>
    /// <param name="title">The title of the dialog.</param>
    /// <param name="button">The button to show.</param>
    /// <param name="confirm">The flag for confirmed / necessary click on the check box</param>
    /// <param name="validation">A function to expect a valid result on close</param>
    /// <returns></returns>
    public static System.Windows.MessageBoxResult ShowMessage(
      System.Windows.UIElement content,
      string title,
      System.Windows.MessageBoxButton button,
      bool? confirm = false,
      System.Func<bool> validation = null)
    {
      // Same flow as the UserControl overload, except that Control stays null, so only the Method
      // callback can block closing. The confirm flag can also add an agree check box.
      if (!Visible)
        return System.Windows.MessageBoxResult.Cancel;

      System.Windows.MessageBoxResult result;
      lock (modalDialogObject)
      {
        System.Func<bool> outerMethod = Method;
        Button outerMessage = BtnMessage;
        Method = validation;

        var completeContent = new Grid();
        completeContent.Background = System.Windows.Application.Current.Resources[(object)"LeftBackgroundShader"] as System.Windows.Media.Brush;
        completeContent.Margin = new System.Windows.Thickness(-25, -10, -25, 0);
        completeContent.Children.Add(content);

        // Only confirm == true adds the check box. GetButtons then leaves OK or Yes disabled until
        // the box is ticked.
        if (confirm == true)
        {
          var checkBox = new CheckBox();
          checkBox.Content = Properties.Resources.I_agree_the_text_to_proceed;
          checkBox.ToolTip = Properties.Resources.Click_to_agree;
          checkBox.FontWeight = System.Windows.FontWeights.Bold;
          checkBox.VerticalAlignment = VerticalAlignment.Bottom;
          checkBox.HorizontalAlignment = HorizontalAlignment.Center;
          checkBox.IsThreeState = false;
          checkBox.Margin = new Thickness(0, 40, 0, -40);
          checkBox.Name = "ShowMessageAcceptCheckBox";
          // The handler works on Dialog, the topmost open dialog, which is this one while it is in
          // front.
          checkBox.Click += (sender, args) =>
          {
            if (checkBox.IsChecked != null)
            {
              // Unticking disables a visible OK button and shows a hint tooltip. Ticking it, or an
              // OK button that is not visible, re-enables it and clears the tooltip. For example,
              // in a YesNo dialog OK is not visible, so it is enabled regardless.
              if (Dialog.OkButton.IsVisible && checkBox.IsChecked == false)
              {
                Dialog.OkButton.ToolTip = Properties.Resources.You_have_to_agree_the_text_to_proceed;
                Dialog.OkButton.IsEnabled = false;
              }
              else
              {
                Dialog.OkButton.ToolTip = null;
                Dialog.OkButton.IsEnabled = true;
              }

              // The Yes button gets the same treatment. Reading YesButton creates it on first
              // access, even in dialogs that do not show it.
              if (Dialog.YesButton.IsVisible && checkBox.IsChecked == false)
              {
                Dialog.YesButton.ToolTip = Properties.Resources.You_have_to_agree_the_text_to_proceed;
                Dialog.YesButton.IsEnabled = false;
              }
              else
              {
                Dialog.YesButton.ToolTip = null;
                Dialog.YesButton.IsEnabled = true;
              }
            }
          };
          completeContent.Children.Add(checkBox);
        }

        var supplementedDialog = new DsModernDialog()
        {
          Title = title,
          Content = completeContent,
          Control = null,
          MinHeight = 0,
          MinWidth = 0,
          MaxHeight = 480,
          MaxWidth = 640,
          BackgroundContent = new Grid() { Style = System.Windows.Application.Current.Resources[@"WindowBackgroundContent"] as System.Windows.Style },
        };

        _dialogs.Add(supplementedDialog);

        // The confirm value decides whether the affirmative button starts enabled, as computed in
        // GetButtons.
        supplementedDialog.Buttons = DsModernDialog.GetButtons(supplementedDialog, button, confirm);
        try
        {
          supplementedDialog.ShowDialog();
        }
        catch
        {
          supplementedDialog._result = System.Windows.MessageBoxResult.Cancel;
        }

        result = supplementedDialog._result;
        _dialogs.RemoveLast();
        Method = outerMethod;
        BtnMessage = outerMessage;
      }

      DefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button2;
      ErrorMessage = null;
      return result;
    }

    /// <summary>
    /// Shows a message dialog with the specified control content.
    /// </summary>
    /// <param name="content">The content for the dialog.</param>
    /// <param name="title">The title of the dialog.</param>
    /// <param name="subTitle">Untertitel des Dialogs</param>
    /// <param name="button">The button to show.</param>
    /// <param name="confirm">The flag for confirmed / necessary click on the check box</param>
    /// <param name="validation">A function to expect a valid result on close</param>
    /// <returns></returns>
    public static System.Windows.MessageBoxResult ShowMessage(
      System.Windows.UIElement content,
      string title,
      string subTitle,
      System.Windows.MessageBoxButton button,
      bool? confirm = false,
      System.Func<bool> validation = null)
    {
      if (!Visible)
        return System.Windows.MessageBoxResult.Cancel;

      System.Windows.MessageBoxResult result;
      lock (modalDialogObject)
      {
        System.Func<bool> outerMethod = Method;
        Button outerMessage = BtnMessage;
        Method = validation;
        // The subtitle is a borderless, transparent, read-only text box rather than a TextBlock,
        // which keeps its text selectable. Its scrollbars are hidden, so long subtitles wrap.
        var subTitleBlock = new System.Windows.Controls.TextBox();
        subTitleBlock.Style = null;
        subTitleBlock.IsReadOnly = true;
        subTitleBlock.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
        subTitleBlock.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        subTitleBlock.TextWrapping = TextWrapping.Wrap;
        subTitleBlock.Margin = new System.Windows.Thickness(10d, 10d, 10d, 10d);
        subTitleBlock.Background = System.Windows.Media.Brushes.Transparent;
        subTitleBlock.Text = subTitle;
        subTitleBlock.BorderThickness = new System.Windows.Thickness(0);
        subTitleBlock.Name = "subTitle";

        var completeContent = new Grid();
        completeContent.Background = System.Windows.Application.Current.Resources[(object)"LeftBackgroundShader"] as System.Windows.Media.Brush;
        completeContent.Margin = new System.Windows.Thickness(-25, -10, -25, 0);
        // Row 0 sizes to the subtitle. Row 1 is fixed at 150 with a minimum of 100, which caps the
        // height of the content area.
        var rb = new RowDefinition();
        rb.Height = GridLength.Auto;
        var rb2 = new RowDefinition();
        rb2.MinHeight = 100;
        rb2.Height = new GridLength(150);
        completeContent.RowDefinitions.Add(rb);
        completeContent.RowDefinitions.Add(rb2);
        // The rows are assigned before the children are added. The check box added below has no
        // row set, so it goes into row 0 next to the subtitle.
        Grid.SetRow(subTitleBlock, 0);
        Grid.SetRow(content, 1);
        completeContent.Children.Add(subTitleBlock);
        completeContent.Children.Add(content);

        if (confirm == true)
        {
          var checkBox = new CheckBox();
          checkBox.Content = Properties.Resources.I_agree_the_text_to_proceed;
          checkBox.ToolTip = Properties.Resources.Click_to_agree;
          checkBox.FontWeight = System.Windows.FontWeights.Bold;
          checkBox.VerticalAlignment = VerticalAlignment.Bottom;
          checkBox.HorizontalAlignment = HorizontalAlignment.Center;
          checkBox.IsThreeState = false;
          checkBox.Margin = new Thickness(0, 40, 0, -40);
          checkBox.Name = "ShowMessageAcceptCheckBox";
          checkBox.Click += (sender, args) =>
          {
            if (checkBox.IsChecked != null)
            {
              if (Dialog.OkButton.IsVisible && checkBox.IsChecked == false)
              {
                Dialog.OkButton.ToolTip = Properties.Resources.You_have_to_agree_the_text_to_proceed;
                Dialog.OkButton.IsEnabled = false;
              }
              else
              {
                Dialog.OkButton.ToolTip = null;
                Dialog.OkButton.IsEnabled = true;
              }

              if (Dialog.YesButton.IsVisible && checkBox.IsChecked == false)
              {
                Dialog.YesButton.ToolTip = Properties.Resources.You_have_to_agree_the_text_to_proceed;
                Dialog.YesButton.IsEnabled = false;
              }
              else
              {
                Dialog.YesButton.ToolTip = null;
                Dialog.YesButton.IsEnabled = true;
              }
            }
          };
          // Apart from the two-row layout, the rest follows the overload without a subtitle,
          // including Control staying null.
          completeContent.Children.Add(checkBox);
        }

        var supplementedDialog = new DsModernDialog()
        {
          Title = title,
          Content = completeContent,
          Control = null,
          MinHeight = 0,
          MinWidth = 0,
          MaxHeight = 480,
          MaxWidth = 640,
          BackgroundContent = new Grid() { Style = System.Windows.Application.Current.Resources[@"WindowBackgroundContent"] as System.Windows.Style },
        };

        _dialogs.Add(supplementedDialog);

        supplementedDialog.Buttons = DsModernDialog.GetButtons(supplementedDialog, button, confirm);
        try
        {
          supplementedDialog.ShowDialog();
        }
        catch
        {
          supplementedDialog._result = System.Windows.MessageBoxResult.Cancel;
        }

        result = supplementedDialog._result;
        _dialogs.RemoveLast();
        Method = outerMethod;
        BtnMessage = outerMessage;
      }

      DefaultButton = System.Windows.Forms.MessageBoxDefaultButton.Button2;
      ErrorMessage = null;
      return result;
    }

    /// <summary>
    /// Shows a dialog with an hyperlink.
    /// </summary>
    /// <param name="messageText">The message text.</param>
    /// <param name="hyperlinkTarget">The hyperlink target.</param>
    /// <param name="title">The title of the Dialog.</param>
    /// <param name="button">The button to show.</param>
    /// <returns>The messagebox result.</returns>
    public static System.Windows.MessageBoxResult ShowMessage(
      string messageText,
      string hyperlinkTarget,
      string title,
      System.Windows.MessageBoxButton button)
    {
      // Shows a message above a clickable link whose visible text and target are the same string.
      StackPanel stackPanel = new StackPanel() { Width = 500, MaxWidth = 500 };
      TextBlock textBlock1 = new TextBlock()
      {
        Text = messageText,
        Padding = new System.Windows.Thickness(10.0, 10.0, 10.0, 0.0),
        TextWrapping = TextWrapping.Wrap
      };
      TextBlock textBlock2 = new TextBlock()
      {
        Text = string.Empty,
        Padding = new System.Windows.Thickness(10.0, 0.0, 10.0, 10.0),
        TextWrapping = TextWrapping.Wrap
      };
      System.Windows.Documents.Hyperlink hyperlink = new System.Windows.Documents.Hyperlink((System.Windows.Documents.Inline)new System.Windows.Documents.Run(hyperlinkTarget));
      hyperlink.RequestNavigate += (System.Windows.Navigation.RequestNavigateEventHandler)((sender, evNav) => DsModernDialog.OnHyperlOnRequestNavigate(sender, evNav));
      // The Uri constructor throws for a target that is not a valid absolute URI, before any
      // dialog is shown.
      hyperlink.NavigateUri = new Uri(hyperlinkTarget);
      textBlock2.Inlines.Add((System.Windows.Documents.Inline)hyperlink);
      stackPanel.Children.Add((System.Windows.UIElement)textBlock1);
      stackPanel.Children.Add((System.Windows.UIElement)textBlock2);
      return ShowMessage((System.Windows.UIElement)stackPanel, title, button, new bool?(false));
    }

    /// <summary>
    /// Called when [hyperl on request navigate].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="evNav">The event navigate.</param>
    private static void OnHyperlOnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs evNav)
    {
      try
      {
        Logger.Instance.LogTraceMessage("User clicks link to log file directory: " + evNav.Uri.LocalPath);
        // The link's local path is treated as a directory. Only an existing directory is opened in
        // Explorer, and a missing one is only logged as a warning.
        if (System.IO.Directory.Exists(evNav.Uri.LocalPath))
        {
          // The process runs explorer.exe with the directory as its argument, started with the
          // runas verb.
          System.Diagnostics.Process process = new System.Diagnostics.Process();
          process.StartInfo.FileName = "explorer.exe";
          process.StartInfo.Arguments = evNav.Uri.LocalPath;
          process.StartInfo.Verb = "runas";
          process.Start();
        }
        else
          Logger.Instance.LogWarningMessage("Could not open log file directory. Directory not found: " + evNav.Uri.LocalPath);
      }
      catch (System.Exception ex)
      {
        // A failure is logged, together with any inner exception message, and then reported in a
        // nested OK dialog opened on top of the link dialog.
        Logger.Instance.LogWarningMessage("Could not open log file directory. Reason: " + ex.Message);
        if (ex.InnerException != null)
          Logger.Instance.LogWarningMessage("Inner: " + ex.InnerException.Message);
        // This nested ShowMessage also resets DefaultButton and ErrorMessage when it returns.
        ShowMessage("Could not open log file directory. Reason: " + ex.Message, "torneTec Setup", System.Windows.MessageBoxButton.OK, new bool?(false));
      }
    }
    #endregion
  }
}
