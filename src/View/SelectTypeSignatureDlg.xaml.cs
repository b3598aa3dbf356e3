/*
 * Asks for a signature ID made of ASCII letters and digits, and on OK turns it into a Type name
 * and possibly a Drive value that the caller reads. A fixed set of single-digit IDs selects a
 * named type, and any other input is taken as USB with the typed text as Drive. Typed characters
 * outside the allowed set are dropped, and a paste with any such character is refused whole. OK is
 * enabled only while the ID box holds non-blank text.
 */
using SyviZa.Tools;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using SyviZa.ViewModel;

namespace SyviZa.View
{
   public partial class SelectTypeSignatureDlg : Window, IComponentConnector
   {
      private MainWindow_VM _mainWindow_VM;

      public SelectTypeSignatureDlg(MainWindow_VM mainWindow_VM, Window window)
      {
         _mainWindow_VM = mainWindow_VM;
         DataContext = _mainWindow_VM;
         InitializeComponent();
         txtSignatureID.Text = "";
         txtSignature.Text = "";
         Owner = window;
         ShowInTaskbar = false;
      }
      protected override void OnSourceInitialized(EventArgs e)
      {
         IconHelper.RemoveIcon(this);
         IconHelper.RemoveMinMaxIcons(this);
         DarkModeHelper.InitCaptionDarkMode(this);
      }
      /// <summary>
      /// Drive is cleared first, so only the default branch leaves it filled: 5 gives BIOS with
      /// empty Drive, 1 gives USB with empty Drive, and E gives USB with Drive E.
      /// </summary>
      private void btnDialogOk_Click(object sender, RoutedEventArgs e)
      {
         Drive = "";
         switch (txtSignatureID.Text)
         {
            case "1":
               Type = "USB";
               break;
            case "3":
               Type = "Computer";
               break;
            case "5":
               Type = "BIOS";
               break;
            case "6":
               Type = "Account";
               break;
            case "8":
               Type = "VM";
               break;
            case "9":
               Type = "MAC";
               break;
            default:
               Type = "USB";
               Drive = txtSignatureID.Text;
               break;
         }
         DialogResult = true;
      }

      private void Window_ContentRendered(object sender, EventArgs e)
      {
         txtSignatureID.Focus();
      }
      public string SignatureID { get; set; }

      public string Type { get; private set; }
      public string Drive { get; private set; }
      /// <summary>
      /// Matches any single character outside ASCII letters and digits.
      /// </summary>
      private static readonly Regex _regex = new Regex("[^0-9a-zA-Z]");   //regex that matches disallowed text

      private static bool IsTextAllowed(string text)
      {
         return !_regex.IsMatch(text);
      }

      private void TxtSignatureID_PreviewTextInput(object sender, TextCompositionEventArgs e)
      {
         e.Handled = !IsTextAllowed(e.Text);
      }

      /// <summary>
      /// A paste holding any disallowed character, or holding no text, is cancelled entirely rather
      /// than cleaned.
      /// </summary>
      private void TxtSignatureID_DataObjectPasting(object sender, DataObjectPastingEventArgs e)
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

      /// <summary>
      /// Whitespace-only text counts as empty, so OK stays disabled.
      /// </summary>
      private void TxtSignatureID_TextChanged(object sender, TextChangedEventArgs e)
      {
         btnDialogOk.IsEnabled = (String.IsNullOrWhiteSpace(txtSignatureID.Text)) ? false : true;
      }
   }
}
