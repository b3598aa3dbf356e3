/*
 * Lets the user check a target folder in a tree bound to MainWindow_VM and optionally type a
 * subfolder name, then builds SelectedPath from them on OK. The last checked node is read from
 * TargetFolderTree_VM.LastCheckedFolderTree_VM: a checked root yields the subfolder text alone,
 * and any other node yields its path joined to the text with a backslash. Characters matching
 * _invalidCharPattern are blocked when typed and stripped when pasted. Space, a click on a row and
 * a click on a checkbox keep the tree's checked and selected states in step.
 */
using SyviZa.Tools;
using SyviZa.ViewModel;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyviZa.View
{
   public partial class SelectIMAPFolderDlg : Window
   {
      private MainWindow_VM _mainWindow_VM;
      /// <summary>
      /// One character class, so both the typing and the pasting checks reject or remove single
      /// characters such as colon, asterisk or percent.
      /// </summary>
      private string _invalidCharPattern = @"[\\/:*?""<>+%]";

      public string Caption { get; set; }
      public string SelectedPath { get; set; }

      /// <summary>
      /// DataContext is set before InitializeComponent, so the XAML bindings find the view model on
      /// load; preselectedPath only seeds SelectedPath until OK overwrites it.
      /// </summary>
      public SelectIMAPFolderDlg(MainWindow_VM mainWindow_VM, Window window, string caption, string preselectedPath = "")
      {
         _mainWindow_VM = mainWindow_VM;
         DataContext = _mainWindow_VM;
         Caption = caption;
         SelectedPath = preselectedPath;
         InitializeComponent();
         Title = Caption;
         // Routes pastes into the subfolder box through DataFolderPasteHandler, because
         // PreviewTextInput does not see pasted text.
         DataObject.AddPastingHandler(tbxSubfolder, DataFolderPasteHandler);
         Owner = window;
         ShowInTaskbar = false;
      }

      protected override void OnSourceInitialized(EventArgs e)
      {
         IconHelper.RemoveIcon(this);
         IconHelper.RemoveMinMaxIcons(this);
         DarkModeHelper.InitCaptionDarkMode(this);
      }

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         _ = tvTargetFolderTreeView.Focus();
      }

      /// <summary>
      /// For a checked node with path Inbox and text Archive, the result is Inbox\Archive, and the
      /// text \Archive gives the same; with no node checked, the path starts as null, so Archive
      /// becomes \Archive.
      /// </summary>
      private void btnOK_Click(object sender, RoutedEventArgs e)
      {
         if (TargetFolderTree_VM.LastCheckedFolderTree_VM?.IsRoot == true)
         {
            SelectedPath = tbxSubfolder.Text;
         }
         else
         {
            SelectedPath = TargetFolderTree_VM.LastCheckedFolderTree_VM?.Path;
            if (tbxSubfolder.Text != "")
            {
               if (tbxSubfolder.Text.StartsWith("\\"))
               {
                  SelectedPath += tbxSubfolder.Text;
               }
               else
               {
                  SelectedPath = $"{SelectedPath}\\{tbxSubfolder.Text}";
               }
            }
         }
         DialogResult = true;
      }

      private void btnCancel_Click(object sender, RoutedEventArgs e)
      {
      }

      private void Window_KeyDown(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.Escape)
         {
            Close();
         }
      }

      /// <summary>
      /// Space flips the selected node between checked and unchecked, and an indeterminate null
      /// state stays null.
      /// </summary>
      private void TvTargetFolderTreeView_KeyUp(object sender, KeyEventArgs e)
      {
         if (e.Key == Key.Space && tvTargetFolderTreeView.SelectedItem != null)
         {
            ((FolderTree_VM)tvTargetFolderTreeView.SelectedItem).IsChecked = ((FolderTree_VM)tvTargetFolderTreeView.SelectedItem).IsChecked == null ? (bool?)null : !((FolderTree_VM)tvTargetFolderTreeView.SelectedItem).IsChecked;
         }
      }

      /// <summary>
      /// Null counts as invalid; any other text is valid only if no character matches the pattern.
      /// </summary>
      private bool ValidateTextInput(string textInput)
      {
         if (textInput == null) return false;  // Important: return false for null
         return !Regex.Match(textInput, _invalidCharPattern).Success;
      }

      /// <summary>
      /// Removes every matching character, for example a/b becomes ab, and turns null into an empty
      /// string.
      /// </summary>
      private string CleanTextInput(string textInput)
      {
         if (textInput == null) return "";
         var re = new Regex(_invalidCharPattern);
         textInput = re.Replace(textInput, "");

         return textInput;
      }

      private void tbxSubfolder_PreviewTextInput(object sender, TextCompositionEventArgs e)
      {
         // Block the input if validation fails
         e.Handled = !ValidateTextInput(e.Text);
      }

      /// <summary>
      /// Swaps the pasted data for its cleaned text, so the paste still happens without the
      /// rejected characters; data without text cancels the paste.
      /// </summary>
      private void DataFolderPasteHandler(object sender, DataObjectPastingEventArgs e)
      {
         if (e.DataObject.GetDataPresent(typeof(String)))
         {
            e.DataObject = new DataObject(DataFormats.Text, CleanTextInput((string)e.DataObject.GetData(typeof(String))));
         }
         else
         {
            e.CancelCommand();
         }
      }

      /// <summary>
      /// Releasing the mouse on a row checks the node that is currently selected in the tree.
      /// </summary>
      private void StackPanel_MouseUp(object sender, MouseButtonEventArgs e)
      {
         ((FolderTree_VM)tvTargetFolderTreeView.SelectedItem).IsChecked = true;
      }

      /// <summary>
      /// Clicking a checkbox selects the node bound to its parent row, keeping selection and
      /// checking on the same item.
      /// </summary>
      private void CheckBox_Click(object sender, RoutedEventArgs e)
      {
         (((sender as CheckBox)?.Parent as StackPanel)?.DataContext as FolderTree_VM).IsSelected = true;
      }
   }
}
