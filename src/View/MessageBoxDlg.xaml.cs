/*
 * Shows a modal message dialog whose buttons, icon, caption and checkbox text come from a
 * MessageBoxDlg_VM, and writes the user's choice back to that view model's Result before closing.
 * The constructor stores each button's result in its Tag, OnSourceInitialized adjusts the
 * title-bar chrome once a window handle exists, and OnContentRendered moves focus to the default
 * button. A click, Escape, or closing from the title bar each set Result and the allowClosing
 * flag, so Window_Closing only fills in a result when none was recorded yet. A static counter,
 * raised on activation and lowered on deactivation, backs IsThereActiveInstance.
 */
using SyviZa.Tools;
using SyviZa.ViewModel;
using System;
using MessageBoxResult = SyviZa.ViewModel.MessageBoxDlgResult;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyviZa.View
{
   public partial class MessageBoxDlg : Window
   {
      /// <summary>
      /// Supplies the display settings and receives the chosen Result; it is never null after the
      /// constructor, so the handlers below read it without checks.
      /// </summary>
      private MessageBoxDlg_VM _messageBoxDlg_VM;
      /// <summary>
      /// Set once a result has been written, so that Window_Closing leaves that result alone
      /// instead of replacing it with the escape or default result.
      /// </summary>
      private bool allowClosing;
      /// <summary>
      /// Shared by every instance and changed only through Interlocked; it counts activations minus
      /// deactivations, so one dialog that gains focus gives 1 and drops back to 0 when focus moves
      /// to another window.
      /// </summary>
      private static volatile int _activeInstanceCount;

      /// <summary>
      /// True only while some dialog holds activation, not merely while one is open.
      /// </summary>
      public static bool IsThereActiveInstance => (_activeInstanceCount > 0);

      public MessageBoxDlg(Window window, MessageBoxDlg_VM messageBoxDlg_VM)
      {
         InitializeComponent();

         // Throws before anything reads the view model, so every later member can rely on it being
         // present.
         _messageBoxDlg_VM = messageBoxDlg_VM ?? throw new ArgumentNullException(nameof(messageBoxDlg_VM));
         DataContext = _messageBoxDlg_VM;

         // The icon panel and the separator panel are shown alternately: exactly one of them is
         // visible.
         stpIcon.Visibility = _messageBoxDlg_VM.Icon != null ? Visibility.Visible : Visibility.Collapsed;
         stpSeparator.Visibility = _messageBoxDlg_VM.Icon == null ? Visibility.Visible : Visibility.Collapsed;
         // A null, empty or whitespace caption falls back to App.SyviZa.
         Title = string.IsNullOrWhiteSpace(_messageBoxDlg_VM.Caption) ? App.SyviZa : _messageBoxDlg_VM.Caption;
         CheckBox.Content = _messageBoxDlg_VM.CheckboxContent;

         // Tags have to be in place before any click, because Button_Click reads the result from
         // them.
         ConfigureButtonTags();

         Owner = window;
         ShowInTaskbar = false;
      }

      /// <summary>
      /// Focus is set after rendering, when visibility is final; the first default flag whose
      /// button is visible and enabled wins, and if none qualifies no button is focused.
      /// </summary>
      protected override void OnContentRendered(EventArgs e)
      {
         base.OnContentRendered(e);

         // Set default button focus
         if (_messageBoxDlg_VM.IsDefault1 && Button1.IsVisible && Button1.IsEnabled)
         {
            _ = Button1.Focus();
         }
         else if (_messageBoxDlg_VM.IsDefault2 && Button2.IsVisible && Button2.IsEnabled)
         {
            _ = Button2.Focus();
         }
         else if (_messageBoxDlg_VM.IsDefault3 && Button3.IsVisible && Button3.IsEnabled)
         {
            _ = Button3.Focus();
         }
      }

      /// <summary>
      /// A button left without a Tag for the chosen set is handled by HandleButtonClickFallback
      /// through its caption, for example Button3 under YesNo.
      /// </summary>
      private void ConfigureButtonTags()
      {
         switch (_messageBoxDlg_VM.MessageBoxDlgButtons)
         {
            case MessageBoxDlgButtons.OKCancel:
               Button2.Tag = MessageBoxResult.OK;
               Button3.Tag = MessageBoxResult.Cancel;
               break;

            case MessageBoxDlgButtons.AbortRetryIgnore:
               Button1.Tag = MessageBoxResult.Abort;
               Button2.Tag = MessageBoxResult.Retry;
               Button3.Tag = MessageBoxResult.Ignore;
               break;

            case MessageBoxDlgButtons.YesNoCancel:
               Button1.Tag = MessageBoxResult.Yes;
               Button2.Tag = MessageBoxResult.No;
               Button3.Tag = MessageBoxResult.Cancel;
               break;

            case MessageBoxDlgButtons.YesNo:
               Button1.Tag = MessageBoxResult.Yes;
               Button2.Tag = MessageBoxResult.No;
               break;

            case MessageBoxDlgButtons.RetryCancel:
               Button2.Tag = MessageBoxResult.Retry;
               Button3.Tag = MessageBoxResult.Cancel;
               break;

            case MessageBoxDlgButtons.SaveDiscardCancel:
               // Save and Discard reuse Yes and No, so callers test those results for this set.
               Button1.Tag = MessageBoxResult.Yes;     // Save
               Button2.Tag = MessageBoxResult.No;      // Discard  
               Button3.Tag = MessageBoxResult.Cancel;  // Cancel
               break;

            // Any value not listed above is treated like OK.
            case MessageBoxDlgButtons.OK:
            default:
               Button1.Tag = MessageBoxResult.OK;
               break;
         }
      }

      /// <summary>
      /// Runs once the window handle exists, which the title-bar helpers need; for YesNo the close
      /// button is also disabled, so the user has to pick Yes or No.
      /// </summary>
      protected override void OnSourceInitialized(EventArgs e)
      {
         IconHelper.RemoveIcon(this);
         IconHelper.RemoveMinMaxIcons(this);

         if (_messageBoxDlg_VM.MessageBoxDlgButtons == MessageBoxDlgButtons.YesNo)
         {
            IconHelper.DisableCloseButton(this);
         }

         DarkModeHelper.InitCaptionDarkMode(this);
      }

      protected override void OnActivated(EventArgs e)
      {
         _ = Interlocked.Increment(ref _activeInstanceCount);
         base.OnActivated(e);
      }

      protected override void OnDeactivated(EventArgs e)
      {
         _ = Interlocked.Decrement(ref _activeInstanceCount);
         base.OnDeactivated(e);
      }

      /// <summary>
      /// Setting DialogResult closes the modal window, with allowClosing already set, so
      /// Window_Closing keeps the result chosen here.
      /// </summary>
      private void Button_Click(object sender, RoutedEventArgs e)
      {
         var clickedButton = sender as Button;

         if (clickedButton?.Tag is MessageBoxResult result)
         {
            _messageBoxDlg_VM.Result = result;
            allowClosing = true;
            DialogResult = true;
         }
         else
         {
            // Fall back to the button's content
            HandleButtonClickFallback(clickedButton);
         }
      }

      /// <summary>
      /// Content null leaves the dialog open; otherwise the caption text is mapped, and unknown
      /// text still closes the dialog with Result None.
      /// </summary>
      private void HandleButtonClickFallback(Button button)
      {
         if (button?.Content == null) return;

         _messageBoxDlg_VM.Result = button.Content.ToString() switch
         {
            "OK" => MessageBoxResult.OK,
            "Cancel" => MessageBoxResult.Cancel,
            "Abort" => MessageBoxResult.Abort,
            "Retry" => MessageBoxResult.Retry,
            "Ignore" => MessageBoxResult.Ignore,
            "Yes" or "Save" => MessageBoxResult.Yes,
            "No" or "Discard" => MessageBoxResult.No,
            _ => MessageBoxResult.None
         };

         allowClosing = true;
         DialogResult = true;
      }

      /// <summary>
      /// Reached when the window is closed without a recorded result, such as from the title bar:
      /// YesNo gets No and SaveDiscardCancel gets Cancel via GetEscapeResult, and every other set
      /// gets DefaultResult.
      /// </summary>
      private void Window_Closing(object sender, CancelEventArgs e)
      {
         if (!allowClosing)
         {
            if (ShouldPreventClosing())
            {
               _messageBoxDlg_VM.Result = GetEscapeResult();
               allowClosing = true; // Allow closing since we handled it
            }
            else
            {
               _messageBoxDlg_VM.Result = _messageBoxDlg_VM.DefaultResult;
               allowClosing = true;
            }
         }
      }

      /// <summary>
      /// Only these two sets take their close result from GetEscapeResult rather than from
      /// DefaultResult.
      /// </summary>
      private bool ShouldPreventClosing()
      {
         return _messageBoxDlg_VM.MessageBoxDlgButtons == MessageBoxDlgButtons.YesNo ||
             _messageBoxDlg_VM.MessageBoxDlgButtons == MessageBoxDlgButtons.SaveDiscardCancel;
      }

      private void Window_KeyDown(object sender, KeyEventArgs e)
      {
         // Escape is marked handled even when HandleEscapeKey leaves the dialog open, so the key
         // goes no further.
         if (e.Key == Key.Escape)
         {
            HandleEscapeKey();
            e.Handled = true;
         }
      }

      /// <summary>
      /// Closes only when the current button set maps to a result other than None; an unlisted set
      /// keeps the dialog open.
      /// </summary>
      private void HandleEscapeKey()
      {
         var result = GetEscapeResult();
         if (result != MessageBoxResult.None)
         {
            _messageBoxDlg_VM.Result = result;
            allowClosing = true;
            DialogResult = true;
         }
      }

      /// <summary>
      /// Picks the least committing answer per set, for example AbortRetryIgnore gives Ignore and
      /// OK gives OK.
      /// </summary>
      private MessageBoxResult GetEscapeResult()
      {
         return _messageBoxDlg_VM.MessageBoxDlgButtons switch
         {
            MessageBoxDlgButtons.OKCancel or
             MessageBoxDlgButtons.YesNoCancel or
             MessageBoxDlgButtons.RetryCancel or
             MessageBoxDlgButtons.SaveDiscardCancel => MessageBoxResult.Cancel,
            MessageBoxDlgButtons.YesNo => MessageBoxResult.No,
            MessageBoxDlgButtons.AbortRetryIgnore => MessageBoxResult.Ignore,
            MessageBoxDlgButtons.OK => MessageBoxResult.OK,
            _ => MessageBoxResult.None
         };
      }
   }
}
