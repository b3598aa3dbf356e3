/*
 * Runs a dialog for building a named, ordered list of email fields. The left list holds available
 * fields and the right list holds the chosen fields in order. Each item carries an IsChecked flag:
 * checking items drives adding, removing and reordering, all done through the view model, after
 * which the collection views are refreshed. Button, link and label states are recomputed from item
 * counts and checked flags whenever the lists, the check boxes or the text boxes change. On load
 * the name, description and right-list order are recorded, so closing without saving can ask
 * before discarding edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using SyviZa.Tools;
using SyviZa.ViewModel;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.Specialized;

namespace SyviZa.View
{
    public partial class EmailFieldListDlg : Window
    {
        public string Caption { get; set; }

        /// <summary>
        /// View model backing both lists and the save; also the DataContext, so XAML bindings and
        /// this code-behind share the same collections.
        /// </summary>
        EmailFieldList_VM _emailFieldList_VM;

        /// <summary>
        /// Baseline captured on Loaded; a null value means the baseline has not been taken yet, and
        /// _HasUnsavedChanges then reports no changes.
        /// </summary>
        private List<string> _initialRightFields;
        private string _initialName;
        private string _initialDescription;

        /// <summary>
        /// DataContext is assigned before InitializeComponent, so bindings created while the XAML
        /// loads already see the view model. The handlers are attached to the ItemCollections,
        /// which raise CollectionChanged for the rows each ListView shows.
        /// </summary>
        public EmailFieldListDlg(
            EmailFieldList_VM emailFieldList_VM,
            Window window)
        {
            this._emailFieldList_VM = emailFieldList_VM;
            DataContext = _emailFieldList_VM;

            InitializeComponent();
            Owner = window;
            ShowInTaskbar = false;

            ((INotifyCollectionChanged)lvLeftEmailFields.Items).CollectionChanged += _ListViewCollectionChanged;
            ((INotifyCollectionChanged)lvRightEmailFields.Items).CollectionChanged += _ListViewCollectionChanged;
        }

        /// <summary>
        /// Runs once the native window handle exists, which the icon-removal and dark-caption
        /// helpers work on.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
            IconHelper.RemoveMinMaxIcons(this);
            DarkModeHelper.InitCaptionDarkMode(this);
        }

        /// <summary>
        /// The baseline is taken here, after the bound lists have been populated, so it reflects
        /// the configuration as opened rather than empty controls.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _CaptureInitialState();
            tbxConfigurationName.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Asks before closing only when the dialog was not accepted, something actually changed
        /// and the owner is a MainWindow; answering No cancels the close, and Button2 makes No the
        /// default.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult == true)
                return;
            if (!_HasUnsavedChanges())
                return;

            var mainWindow = Owner as MainWindow;
            if (mainWindow is null)
                return;

            if (mainWindow.ShowMessage(
                    "You have unsaved changes. Discard them?",
                        _emailFieldList_VM.EditorName,
                        MessageBoxDlgButtons.YesNo,
                        System.Drawing.SystemIcons.Warning,
                        MessageBoxDefaultButton.Button2,
                        false,
                        null) == MessageBoxDlgResult.No)
            {
                e.Cancel = true;
            }
        }

        private void _CaptureInitialState()
        {
            _initialRightFields = _GetCurrentRightFields();
            _initialName = tbxConfigurationName.Text;
            _initialDescription = tbxConfigurationDescription.Text;
        }

        /// <summary>
        /// Captures each right-list row's ToString text in display order, so comparisons and the
        /// saved list depend on what the item type returns from ToString.
        /// </summary>
        private List<string> _GetCurrentRightFields()
        {
            var fields = new List<string>();
            for (int i = 0; i < lvRightEmailFields.Items.Count; i++)
            {
                fields.Add(lvRightEmailFields.Items[i].ToString());
            }
            return fields;
        }

        /// <summary>
        /// Order counts: with a baseline of [A, B] and current rows [B, A], the counts match but
        /// index 0 differs, so the result is true. Name and description are checked first because
        /// they are cheaper than rebuilding the list.
        /// </summary>
        private bool _HasUnsavedChanges()
        {
            if (_initialRightFields is null) return false;

            if (tbxConfigurationName.Text != _initialName) return true;
            if (tbxConfigurationDescription.Text != _initialDescription) return true;

            var current = _GetCurrentRightFields();
            if (current.Count != _initialRightFields.Count) return true;
            for (int i = 0; i < current.Count; i++)
            {
                if (current[i] != _initialRightFields[i]) return true;
            }
            return false;
        }

        private void BtnAddToRightEmailFields_Click(object sender, RoutedEventArgs e)
        {
            // ToList takes the checked names before any change, so the loop works on a fixed
            // snapshot instead of enumerating the live left collection while the view model alters
            // the lists.
            List<string> emailFields = _emailFieldList_VM.LeftEmailFields
                .Where(x => x.IsChecked)
                .Select(x => x.Name)
                .ToList();

            foreach (string emailField in emailFields)
            {
                _emailFieldList_VM.RightEmailFieldsAdd(emailField);
            }

            // Both views are refreshed because adding to the right side can change what either
            // list displays.
            _RefreshLeftEmailFields();
            _RefreshRightEmailFields();

            _EnableSaveButton();
        }

        /// <summary>
        /// Shared by both lists, so any add or remove on either side re-evaluates every dependent
        /// control.
        /// </summary>
        private void _ListViewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _EnableSelectAllLinks();
            _EnableMoveButtons();
            _EnableAddButton();
            _EnableRemoveButton();
        }

        private void _EnableSelectAllLinks()
        {
            hlkLeftEmailFieldsSelectAll.IsEnabled = lvLeftEmailFields.Items.Count > 0;
            hlkRightEmailFieldsSelectAll.IsEnabled = lvRightEmailFields.Items.Count > 0;

            _UpdateLeftCheckAllLabel();
            _UpdateRightCheckAllLabel();
        }

        /// <summary>
        /// Shows "Uncheck all" only when the list is non-empty and every item is checked; an empty
        /// list shows "Check all".
        /// </summary>
        private void _UpdateLeftCheckAllLabel()
        {
            // TextBlock may be null during early initialization (collection events
            // can fire while controls are still being constructed).
            if (tbkLeftCheckAll is null) return;

            bool allChecked = _emailFieldList_VM.LeftEmailFields.Count > 0 &&
                _emailFieldList_VM.LeftEmailFields.All(x => x.IsChecked);
            tbkLeftCheckAll.Text = allChecked ? "Uncheck all" : "Check all";
        }

        private void _UpdateRightCheckAllLabel()
        {
            if (tbkRightCheckAll is null) return;

            bool allChecked = _emailFieldList_VM.RightEmailFields.Count > 0 &&
                _emailFieldList_VM.RightEmailFields.All(x => x.IsChecked);
            tbkRightCheckAll.Text = allChecked ? "Uncheck all" : "Check all";
        }

        /// <summary>
        /// Reordering needs at least two rows and at least one checked row on the right; all four
        /// move buttons share that one condition.
        /// </summary>
        private void _EnableMoveButtons()
        {
            var isChecked = lvRightEmailFields.Items.Count > 1 && 
                _emailFieldList_VM.RightEmailFields.Any(x => x.IsChecked);

            btnMoveToTopRightEmailField.IsEnabled = isChecked;
            btnUpRightEmailField.IsEnabled = isChecked;
            btnDownRightEmailField.IsEnabled = isChecked;
            btnMoveToBottomRightEmailField.IsEnabled = isChecked;
        }

        private void _EnableAddButton()
        {
            var isChecked = _emailFieldList_VM.LeftEmailFields.Any(x => x.IsChecked);
            btnAddToRightEmailFields.IsEnabled = isChecked;
        }

        private void _EnableRemoveButton()
        {
            var isChecked = _emailFieldList_VM.RightEmailFields.Any(x => x.IsChecked);
            btnRemoveFromRightEmailFields.IsEnabled = isChecked;
        }

        /// <summary>
        /// Saving requires a non-empty name and at least one chosen field; the description does not
        /// affect it.
        /// </summary>
        private void _EnableSaveButton()
        {
            btnSave.IsEnabled = tbxConfigurationName.Text != "" && lvRightEmailFields.Items.Count > 0;
        }

        private void BtnRemoveFromRightEmailFields_Click(object sender, RoutedEventArgs e)
        {
            // Names are collected before removing, for the same reason as in the add handler.
            var emailFields = _emailFieldList_VM.RightEmailFields.Where(x => x.IsChecked).Select(x => x.Name).ToList();

            foreach (var emailField in emailFields)
            {
                _emailFieldList_VM.RightEmailFieldsRemove(emailField);
            }

            // Sorting runs before the refreshes so the left list redisplays in name order once
            // fields return to it.
            SortLeftEmailFields();
            _RefreshLeftEmailFields();
            _RefreshRightEmailFields();

            _EnableSaveButton();
        }

        /// <summary>
        /// Applies an ascending sort on the Name property to the default view over the left list's
        /// ItemsSource; the view sorts for display and leaves the source order unchanged.
        /// </summary>
        public void SortLeftEmailFields()
        {
            System.Windows.Data.CollectionViewSource.
                GetDefaultView(lvLeftEmailFields.ItemsSource).SortDescriptions.Add
                    (new System.ComponentModel.SortDescription("Name",
                        System.ComponentModel.ListSortDirection.Ascending));
        }

        private void _RefreshLeftEmailFields()
        {
            System.Windows.Data.CollectionViewSource.
                GetDefaultView(lvLeftEmailFields.ItemsSource).
                Refresh();
        }

        private void _RefreshRightEmailFields()
        {
            System.Windows.Data.CollectionViewSource.
                GetDefaultView(lvRightEmailFields.ItemsSource).
                Refresh();
        }
        private void BtnMoveUpRightEmailField_Click(object sender, RoutedEventArgs e)
        {
            // The guard rules out a checked top row. That keeps the first checked index at 1 or
            // more, so itemIndex - 1 below is a valid row.
            if (_emailFieldList_VM.RightEmailFields.Any(x => x.IsChecked) && !_emailFieldList_VM.RightEmailFields[0].IsChecked)
            {
                int itemIndex = 0;

                var isFirstChecked = true;

                // Scans top-down and passes each checked index to MoveUp. itemIndex keeps the
                // first checked position so the row above it can be scrolled into view.
                for (int i = 0; i < lvRightEmailFields.Items.Count; i++)
                {
                    if (_emailFieldList_VM.RightEmailFields[i].IsChecked)
                    {
                        if (isFirstChecked)
                        {
                            isFirstChecked = false;
                            itemIndex = i;
                        }
                        _emailFieldList_VM.MoveUp(i);
                    }
                }

                _RefreshRightEmailFields();

                lvRightEmailFields.ScrollIntoView(lvRightEmailFields.Items[itemIndex - 1]);
                _EnableSaveButton();
            }
        }

        private void BtnMoveDownRightEmailField_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of the move-up case: the bottom row must be unchecked, so itemIndex + 1 stays
            // within the list.
            if (_emailFieldList_VM.RightEmailFields.Any(x => x.IsChecked) && 
                !_emailFieldList_VM.RightEmailFields[lvRightEmailFields.Items.Count - 1].IsChecked)
            {
                int itemIndex = 0;
                var isFirstChecked = true;

                // Scans bottom-up so each checked row is handled before any checked row above it;
                // itemIndex records the lowest checked position.
                for (int i = lvRightEmailFields.Items.Count - 1; i >= 0; i--)
                {
                    if (_emailFieldList_VM.RightEmailFields[i].IsChecked)
                    {
                        if (isFirstChecked)
                        {
                            isFirstChecked = false;
                            itemIndex = i;
                        }
                        _emailFieldList_VM.MoveDown(i);
                    }
                }

                _RefreshRightEmailFields();

                lvRightEmailFields.ScrollIntoView(lvRightEmailFields.Items[itemIndex + 1]);
                _EnableSaveButton();
            }
        }

        private void BtnMoveToTopRightEmailField_Click(object sender, RoutedEventArgs e)
        {
            if (_emailFieldList_VM.RightEmailFields.Any(x => x.IsChecked) && 
                !_emailFieldList_VM.RightEmailFields[0].IsChecked)
            {
                int emailFieldIndex = 0;
                int itemIndex = 0;
                var isFirstChecked = true;

                // Checked rows get target indices 0, 1, 2 in top-to-bottom order. For example,
                // with rows 2 and 4 checked, the calls are MoveTo(2, 0) then MoveTo(4, 1).
                for (int i = 0; i < lvRightEmailFields.Items.Count; i++)
                {
                    if (_emailFieldList_VM.RightEmailFields[i].IsChecked)
                    {
                        if (isFirstChecked)
                        {
                            isFirstChecked = false;
                            itemIndex = i;
                        }
                        _emailFieldList_VM.MoveTo(i, emailFieldIndex++);
                    }
                }

                _RefreshRightEmailFields();

                lvRightEmailFields.ScrollIntoView(lvRightEmailFields.Items[itemIndex - 1]);
                _EnableSaveButton();
            }
        }

        private void BtnMoveToBottomRightEmailField_Click(object sender, RoutedEventArgs e)
        {
            if (_emailFieldList_VM.RightEmailFields.Any(x => x.IsChecked) && 
                !_emailFieldList_VM.RightEmailFields[lvRightEmailFields.Items.Count - 1].IsChecked)
            {
                // Targets count down from the last index. With five rows and rows 1 and 3 checked,
                // the calls are MoveTo(3, 4) then MoveTo(1, 3).
                int emailFieldIndex = lvRightEmailFields.Items.Count - 1;
                int itemIndex = 0;
                var isFirstChecked = true;

                for (int i = lvRightEmailFields.Items.Count - 1; i >= 0; i--)
                {
                    if (_emailFieldList_VM.RightEmailFields[i].IsChecked)
                    {
                        if (isFirstChecked)
                        {
                            isFirstChecked = false;
                            itemIndex = i;
                        }
                        _emailFieldList_VM.MoveTo(i, emailFieldIndex--);
                    }
                }

                _RefreshRightEmailFields();

                lvRightEmailFields.ScrollIntoView(lvRightEmailFields.Items[itemIndex + 1]);
                _EnableSaveButton();
            }
        }

        /// <summary>
        /// A check box change on the left affects only the add button and the left label; counts
        /// are unchanged, so the collection handler does not fire.
        /// </summary>
        private void LeftItem_CheckChanged(object sender, RoutedEventArgs e)
        {
            _EnableAddButton();
            _UpdateLeftCheckAllLabel();
        }

        private void LvLeftEmailFields_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space toggles the selected row's check box. Marking the event handled stops the
            // ListView's own Space handling for that key press.
            if (e.Key == Key.Space)
            {
                var tag = lvLeftEmailFields.SelectedItem as CheckableEmailField;
                if (tag != null)
                {
                    tag.IsChecked = !tag.IsChecked;
                    e.Handled = true;
                }
            }
        }

        private void HlkLeftEmailFieldsSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // If every item is already checked, all are unchecked; otherwise all are checked. An
            // empty list gives All() == true, but the loop has nothing to change.
            var isChecked = _emailFieldList_VM.LeftEmailFields.All(x => x.IsChecked);

            foreach (var emailField in _emailFieldList_VM.LeftEmailFields)
            {
                emailField.IsChecked = !isChecked;
            }

            _EnableAddButton();
            _UpdateLeftCheckAllLabel();
        }

        /// <summary>
        /// Right-side checks feed the remove button, the move buttons and the right label.
        /// </summary>
        private void RightItem_CheckChanged(object sender, RoutedEventArgs e)
        {
            _EnableRemoveButton();
            _EnableMoveButtons();
            _UpdateRightCheckAllLabel();
        }

        private void LvRightEmailFields_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                var tag = lvRightEmailFields.SelectedItem as CheckableEmailField;
                if (tag != null)
                {
                    tag.IsChecked = !tag.IsChecked;
                    e.Handled = true;
                }
            }
        }

        private void HlkRightEmailFieldsSelectAll_Click(object sender, RoutedEventArgs e)
        {
            var isChecked = _emailFieldList_VM.RightEmailFields.All(x => x.IsChecked);

            foreach (var emailField in _emailFieldList_VM.RightEmailFields)
            {
                emailField.IsChecked = !isChecked;
            }

            _EnableRemoveButton();
            _EnableMoveButtons();
            _UpdateRightCheckAllLabel();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            var emailFields = new List<string>();

            // The rows are read from the ListView in display order, so the saved order matches
            // what the user arranged.
            for (int i = 0; i < lvRightEmailFields.Items.Count; i++)
            {
                emailFields.Add(lvRightEmailFields.Items[i].ToString());
            }

            _emailFieldList_VM.SaveEmailFieldList(tbxConfigurationName.Text, tbxConfigurationDescription.Text, 
                ref emailFields);

            // Setting DialogResult closes a window shown with ShowDialog, and Window_Closing
            // returns early for true, so no discard prompt appears after saving.
            DialogResult = true;
        }

        private void TbxConfigurationName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            _EnableSaveButton();
        }

        private void TbxConfigurationDescription_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            _EnableSaveButton();
        }

        /// <summary>
        /// Selection changes re-run the move-button check alongside the check-box handlers.
        /// </summary>
        private void LvRightEmailFields_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            _EnableMoveButtons();
        }

        /// <summary>
        /// Sets link and label state once the list is loaded, since collection events may fire
        /// before every control exists.
        /// </summary>
        private void LvLeftEmailFields_Loaded(object sender, RoutedEventArgs e)
        {
            _EnableSelectAllLinks();
        }

        private void LvRightEmailFields_Loaded(object sender, RoutedEventArgs e)
        {
            _EnableSelectAllLinks();
        }

        /// <summary>
        /// Preview handler at window level, so F1 works whichever child control has focus.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                ShowHelp();
            }
        }

        private void ShowHelp()
        {
            // The help topic comes from the view model rather than from this dialog.
            HelpProvider.ShowHelpTopicId(_emailFieldList_VM.HelpTopicId);
        }
    }
}
