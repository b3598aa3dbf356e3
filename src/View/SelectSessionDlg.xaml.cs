/*
 * Asks for a one-based session number and exposes it through SessionIndex as a zero-based index.
 * The text box accepts digits only: typed characters outside 0-9 are dropped and a paste is
 * refused whole if it holds any. OK is enabled only while the box holds non-blank text, and
 * clicking it closes the dialog with DialogResult true.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using SyviZa.Tools;
using SyviZa.ViewModel;

namespace SyviZa.View
{
   public partial class SelectSessionDlg : Window, IComponentConnector
   {
      private MainWindow_VM _mainWindow_VM;

      public SelectSessionDlg(MainWindow_VM mainWindow_VM, Window window)
      {
         _mainWindow_VM = mainWindow_VM;
         DataContext = _mainWindow_VM;
         InitializeComponent();
         txtSessionIndex.Text = "";
         Owner = window;
         ShowInTaskbar = false;
      }
      protected override void OnSourceInitialized(EventArgs e)
      {
         IconHelper.RemoveIcon(this);
         IconHelper.RemoveMinMaxIcons(this);
         DarkModeHelper.InitCaptionDarkMode(this);
      }
      private void btnDialogOk_Click(object sender, RoutedEventArgs e)
      {
         DialogResult = true;
      }

      private void Window_ContentRendered(object sender, EventArgs e)
      {
         txtSessionIndex.SelectAll();
         txtSessionIndex.Focus();
      }
      /// <summary>
      /// Read by the caller after OK: the text 3 gives 2, while 0, text too large for an int, or
      /// any unparsable text all give -1.
      /// </summary>
      public int SessionIndex
      {
         get
         {
            int sessionIndex = 0;

            try
            {
               sessionIndex = int.Parse(txtSessionIndex.Text) - 1;
            }
            catch (Exception)
            {
               sessionIndex = -1;
            }
            return sessionIndex;
         }
      }

      /// <summary>
      /// Matches a run of one or more characters that are not ASCII digits.
      /// </summary>
      private static readonly Regex _regex = new Regex("[^0-9]+"); //regex that matches disallowed text

      private static bool IsTextAllowed(string text)
      {
         return !_regex.IsMatch(text);
      }

      private void TxtSessionIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
      {
         e.Handled = !IsTextAllowed(e.Text);
      }

      /// <summary>
      /// Unlike a character filter, any non-digit refuses the whole paste, as does data without
      /// text.
      /// </summary>
      private void TxtSessionIndex_DataObjectPasting(object sender, DataObjectPastingEventArgs e)
      {
         if (e.DataObject.GetDataPresent(typeof(String)))
         {
            if (!IsTextAllowed((String)e.DataObject.GetData(typeof(String))))
            {
               e.CancelCommand();
            }
         }
         else
         {
            e.CancelCommand();
         }
      }

      private void txtSessionIndex_TextChanged(object sender, TextChangedEventArgs e)
      {
         // Whitespace-only text counts as empty, so OK stays disabled.
         btnDialogOk.IsEnabled = (String.IsNullOrWhiteSpace(txtSessionIndex.Text)) ? false : true;
      }
   }
}
