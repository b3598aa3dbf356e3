/*
 * Code-behind for a WPF page that shows the project's session list beside a settings area, and
 * turns clicks, context menus, keys and drags into calls on the shared window view model.
 * Reordering sessions by drag and importing session files dropped from Explorer share a set of
 * fields: the highlighted target session, the session showing the insertion line, a watchdog timer
 * that clears that line, and a flag that blocks nested drags. Context menus are rebuilt on each
 * open, then enabled or hidden by matching each item's Name against the selected session's state.
 * Keyboard focus is routed by hand between the list, its checkboxes, the column splitter and the
 * right panel. A zoom combo box and a max-width constraint on the settings area keep the layout in
 * step with zoom and with splitter moves.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using SyviZa.ViewModel;
using System.Windows.Media;
using SyviZa.Tools;

namespace SyviZa.View
{
  public partial class MainPage : Page, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
  {
    /// <summary>
    /// The view model handed in at construction. Every handler reads session state from it and
    /// delegates actions to it, and it is dereferenced without null checks throughout.
    /// </summary>
    private MainWindow_VM _mainWindow_VM;

    /// <summary>
    /// InitializeComponent must run first, because named elements such as gridMainPage and
    /// SessionListBox are null until it has run.
    /// </summary>
    public MainPage(MainWindow_VM mainWindow_VM)
    {
      InitializeComponent();

      _mainWindow_VM = mainWindow_VM;
      // Bindings declared in XAML resolve against the view model once it is the DataContext.
      this.DataContext = _mainWindow_VM;

      // Update element visibility when the session list column is resized.
      DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(ColumnDefinition.WidthProperty, typeof(ItemsControl));
      // Fires whenever the first grid column's Width changes and recomputes the width thresholds
      // in UpdateElementsVisibilityWhenUIRearranged.
      descriptor.AddValueChanged(gridMainPage.ColumnDefinitions[0], _SessionListWidthChanged);

      // The list shows the live Project.Sessions collection, so Move and insert calls on it appear
      // at once. The selection is copied over only after ItemsSource is set, because SelectedIndex
      // needs items to point at.
      SessionListBox.ItemsSource = _mainWindow_VM.Project.Sessions;
      SetListBoxSelectedIndex();

      // Watchdog: clears the external drop line if no further DragOver arrives.
      // Starts in _SetExternalDropLine and stops when the line is cleared.
      _dropLineWatchdog = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(UiConstants.DropLineWatchdogMs) };
      // Each tick clears the drop line and also stops the timer, so one Start gives at most one
      // tick.
      _dropLineWatchdog.Tick += _DropLineWatchdog_Tick;
    }

    #region session drag drop

    /// <summary>
    /// True while DragDrop.DoDragDrop runs. That call blocks inside a nested message loop, so
    /// another mouse-down reaching this handler during it must not start a second drag.
    /// </summary>
    private bool _isDragInProgress;

    /// <summary>
    /// Chooses between four outcomes: let a checkbox click through, leave Ctrl multi-selection to
    /// the list, show a "no entry" pseudo-drag in filter or console mode, or start a real Move
    /// drag. UpdateBoundSources runs first so pending settings edits are committed before the
    /// selection can change.
    /// </summary>
    private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      _mainWindow_VM.SessionSettingsPage?.UpdateBoundSources();

      // If the click landed on the checkbox, let the checkbox's own handler
      // toggle it without starting a drag.
      for (DependencyObject d = e.OriginalSource as DependencyObject;
           d != null && !(d is ListBoxItem);
           d = VisualTreeHelper.GetParent(d))
      {
        // The upward walk stops at the ListBoxItem, so only a CheckBox inside this item's own
        // template causes the early return.
        if (d is CheckBox)
          return;
      }

      // Only the left Ctrl key is tested here; a right Ctrl press goes on to the drag logic.
      if (Keyboard.IsKeyDown(Key.LeftCtrl))
      { // let the listbox handle multiple selection with Ctrl
        e.Handled = true;
        return;
      }

      ListBoxItem draggedItem = sender as ListBoxItem;
      if (draggedItem == null)
        return;

      // Nothing is captured on mouse-down. Capture and the cursor change start only in moveHandler
      // once the pointer has moved, so a click with no movement still selects the item normally.
      if (_mainWindow_VM.IsSessionFilterActive || _mainWindow_VM.HasConsoleRunning)
      {
        // Drag-drop is disabled in these modes, but show a "no entry" cursor
        // on MouseMove. Capture the mouse lazily so a plain click on the
        // session item still works.
        Point startPos = e.GetPosition(draggedItem);
        Window window = Window.GetWindow(draggedItem);

        // The three handlers are declared as null first so each lambda can capture the others'
        // variables and unsubscribe all three from whichever one ends the gesture.
        MouseEventHandler moveHandler = null;
        MouseButtonEventHandler cancelHandler = null;
        MouseEventHandler lostCaptureHandler = null;

        // Runs when the item loses capture, whether cancelHandler released it or something else
        // took it. It resets the cursor and detaches every handler, so the pseudo-drag ends
        // exactly once.
        lostCaptureHandler = (s, ev) =>
        {
          Mouse.OverrideCursor = null;
          draggedItem.LostMouseCapture -= lostCaptureHandler;
          if (window != null)
          {
            window.PreviewMouseMove -= moveHandler;
            window.PreviewMouseLeftButtonUp -= cancelHandler;
            window.PreviewMouseRightButtonDown -= cancelHandler;
          }
        };

        // Nothing happens until the pointer passes the system drag distance on either axis from
        // startPos. Past that point the No cursor is shown and the item takes capture, checking
        // Captured first so it does not capture repeatedly on every move.
        moveHandler = (s, ev) =>
        {
          Point pos = ev.GetPosition(draggedItem);
          if (Math.Abs(pos.X - startPos.X) > SystemParameters.MinimumHorizontalDragDistance ||
              Math.Abs(pos.Y - startPos.Y) > SystemParameters.MinimumVerticalDragDistance)
          {
            Mouse.OverrideCursor = Cursors.No;
            if (Mouse.Captured != draggedItem)
              Mouse.Capture(draggedItem);
          }
        };

        // If capture was taken, releasing it raises LostMouseCapture, and lostCaptureHandler does
        // the cleanup. If the button went up before any movement, no capture event will follow, so
        // the same cleanup is done inline.
        cancelHandler = (s, ev) =>
        {
          if (Mouse.Captured == draggedItem)
            draggedItem.ReleaseMouseCapture();
          else
          {
            Mouse.OverrideCursor = null;
            draggedItem.LostMouseCapture -= lostCaptureHandler;
            if (window != null)
            {
              window.PreviewMouseMove -= moveHandler;
              window.PreviewMouseLeftButtonUp -= cancelHandler;
              window.PreviewMouseRightButtonDown -= cancelHandler;
            }
          }
        };

        // The move and cancel handlers go on the window's Preview events so that pointer movement
        // anywhere in the window is tracked. With no window, only the capture handler is attached.
        draggedItem.LostMouseCapture += lostCaptureHandler;
        if (window != null)
        {
          window.PreviewMouseMove += moveHandler;
          window.PreviewMouseLeftButtonUp += cancelHandler;
          window.PreviewMouseRightButtonDown += cancelHandler;
        }
      }
      else
      {
        if (_mainWindow_VM.HasSessionRunning)
          return; // ignore when a running session is selected

        // Guard against concurrent DoDragDrop calls
        if (_isDragInProgress)
          return;

        // The flag is set before the try block and cleared in finally, so it is reset whether the
        // drag ends normally, a COMException is absorbed, or another exception propagates.
        _isDragInProgress = true;
        try
        {
          // Select the item visually first
          draggedItem.IsSelected = true;
          // DoDragDrop does not return until the drop or cancel. SessionListBox_Drop performs the
          // actual move during this call.
          draggedItem.Focus();

          // Pass the DataContext (Session object) as drag data.
          DragDrop.DoDragDrop(draggedItem,
                                draggedItem.DataContext,
                                DragDropEffects.Move);

          // Clear the drag target highlight.
          if (_dragTargetSession != null)
          {
            // Drops outside the list and cancelled drags never reach SessionListBox_Drop, so the
            // highlight left by ListBoxItem_DragOver is cleared here as well.
            _dragTargetSession.IsDragTarget = false;
            _dragTargetSession = null;
          }

          // Restore selection after drag ends
          draggedItem.IsSelected = true;
          draggedItem.Focus();

          // Prevent the click event from firing after drag ends
          e.Handled = true;
        }
        catch (System.Runtime.InteropServices.COMException)
        {
          // COM failure during drag: absorb it silently.
        }
        finally
        {
          _isDragInProgress = false;
        }
      }

      if (Keyboard.IsKeyDown(Key.LeftCtrl))
      { // let the listbox handle multiple selection with Ctrl
        e.Handled = true;
        return;
      }
    }

    /// <summary>
    /// Commits pending settings edits before a right-click can change the selection or open a menu.
    /// A Ctrl right-click is marked handled and goes no further.
    /// </summary>
    private void ListBoxItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      _mainWindow_VM.SessionSettingsPage?.UpdateBoundSources();

      if (Keyboard.IsKeyDown(Key.LeftCtrl))
      {  // let the listbox handle multiple selection with Ctrl
        e.Handled = true;
        return;
      }
    }

    // -------------------- External session drag-drop from Explorer --------------------
    // Dropping one or more session files onto the session list imports each
    // dropped file as a new session at the drop position.

    private Session _dragTargetSession;

    /// <summary>
    /// True only for a file-list drag in which at least one path ends with App.SettingsIniExt,
    /// compared case-insensitively. For example, a drop of "a.txt" plus one session file qualifies;
    /// a drop of "a.txt" alone does not.
    /// </summary>
    private static bool _HasSessionFiles(DragEventArgs e)
    {
      if (!e.Data.GetDataPresent(DataFormats.FileDrop))
        return false;
      string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
      return files != null && files.Any(f => f.EndsWith(App.SettingsIniExt, StringComparison.OrdinalIgnoreCase));
    }

    #region external drop line (visual feedback)

    /// <summary>
    /// The single session that currently carries the insertion-line flags for an external file
    /// drop, or null when no line is shown.
    /// </summary>
    private Session _externalDropSession;
    private DispatcherTimer _dropLineWatchdog;

    /// <summary>
    /// A different target first clears the flags on the previous session. A null target only clears
    /// the line, which is how a disallowed drag removes it. atEnd false sets IsInsertAbove and
    /// atEnd true sets IsDropAtEnd, never both. DragOver repeats while the pointer hovers, and each
    /// call restarts the watchdog, so the line stays only as long as those events keep coming.
    /// </summary>
    private void _SetExternalDropLine(Session target, bool atEnd)
    {
      if (_externalDropSession != null && _externalDropSession != target)
        _ClearExternalDropLine();

      if (target == null)
        return;

      target.IsInsertAbove = !atEnd;
      target.IsDropAtEnd = atEnd;
      _externalDropSession = target;

      // Reset watchdog: if no DragOver comes for 400ms, clear the line.
      _dropLineWatchdog.Stop();
      _dropLineWatchdog.Start();
    }

    /// <summary>
    /// Stops the watchdog and resets both flags on the marked session. When no line is shown, only
    /// the timer stop has any effect.
    /// </summary>
    private void _ClearExternalDropLine()
    {
      _dropLineWatchdog?.Stop();

      if (_externalDropSession != null)
      {
        _externalDropSession.IsInsertAbove = false;
        _externalDropSession.IsDropAtEnd = false;
        _externalDropSession = null;
      }
    }

    private void _DropLineWatchdog_Tick(object sender, EventArgs e)
    {
      _ClearExternalDropLine();
    }

    #endregion

    /// <summary>
    /// For a file drag, decides whether import is allowed and draws the line above the hovered
    /// item. For an internal drag, it moves the IsDragTarget highlight from the previous session to
    /// the hovered one, touching the flags only when the target actually changes.
    /// </summary>
    private void ListBoxItem_DragOver(object sender, DragEventArgs e)
    {
      Session targetSession = (sender as ListBoxItem)?.DataContext as Session;

      if (_HasSessionFiles(e))
      {
        // Import needs the feature enabled, no session filter and no running session. Otherwise a
        // null target clears the line and the None effect shows the forbidden cursor.
        bool allowed = App.ImportSessionFromExplorerEnabled
                       && !_mainWindow_VM.IsSessionFilterActive
                       && !_mainWindow_VM.HasSessionRunning;
        _SetExternalDropLine(allowed ? targetSession : null, false);
        e.Effects = allowed ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
        return;
      }

      if (targetSession != _dragTargetSession)
      {
        if (_dragTargetSession != null)
          _dragTargetSession.IsDragTarget = false;
        _dragTargetSession = targetSession;
        if (_dragTargetSession != null)
          _dragTargetSession.IsDragTarget = true;
      }
    }

    /// <summary>
    /// Tunnels before the item handlers. When import is allowed it sets Copy but leaves the event
    /// unhandled, so the item or list DragOver can still draw the line. When import is not allowed
    /// it marks the event handled, which also marks the paired bubbling DragOver, so the None
    /// effect stands.
    /// </summary>
    private void SessionListBox_PreviewDragOver(object sender, DragEventArgs e)
    {
      // Catch file drags that don't land on a child ListBoxItem (e.g. below the
      // last item).
      if (!_HasSessionFiles(e))
        return;

      if (App.ImportSessionFromExplorerEnabled
          && !_mainWindow_VM.IsSessionFilterActive
          && !_mainWindow_VM.HasSessionRunning)
      {
        e.Effects = DragDropEffects.Copy;
      }
      else
      {
        e.Effects = DragDropEffects.None;
        e.Handled = true;
      }
    }

    private void SessionListBox_DragOver(object sender, DragEventArgs e)
    {
      if (_HasSessionFiles(e))
      {
        // Fallback: empty area below the last item — show the insertion line at the end.
        bool allowed = App.ImportSessionFromExplorerEnabled
                       && !_mainWindow_VM.IsSessionFilterActive
                       && !_mainWindow_VM.HasSessionRunning;
        // On an empty session list LastOrDefault gives null, so no line is drawn, although Copy
        // may still be reported.
        _SetExternalDropLine(allowed ? _mainWindow_VM.Project.Sessions.LastOrDefault() : null, true);
        e.Effects = allowed ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
        return;
      }

      // Cleanup when dragging over the container box but not over any item
      if (_dragTargetSession != null)
      {
        _dragTargetSession.IsDragTarget = false;
        _dragTargetSession = null;
      }
    }

    /// <summary>
    /// sender is either a ListBoxItem or the list itself, and the target session is read from its
    /// DataContext. Both kinds of visual feedback are cleared before branching, so no early return
    /// can leave a line or highlight behind.
    /// </summary>
    private void SessionListBox_Drop(object sender, DragEventArgs e)
    {
      // Clean up the drop line before any early return / move logic.
      if (_dragTargetSession != null)
      {
        _dragTargetSession.IsDragTarget = false;
        _dragTargetSession = null;
      }
      _ClearExternalDropLine();

      if (App.ImportSessionFromExplorerEnabled
          && !_mainWindow_VM.IsSessionFilterActive
          && e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        // The full path array is passed on without filtering by extension, and this branch does
        // not check for a running session.
        string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

        // Insert the dropped sessions into the session list at the drop position.
        Session target = (sender as ListBoxItem)?.DataContext as Session;
        int targetIndex = target != null ? _mainWindow_VM.Project.Sessions.IndexOf(target) : -1;
        // The drop line shows above the target item, so place the import there.
        // No target -> append at the end.
        int insertIndex = targetIndex >= 0 ? targetIndex - 1 : _mainWindow_VM.Project.Sessions.Count - 1;
        _mainWindow_VM.ImportSessionFiles(files, insertIndex);

        e.Handled = true;
        return;
      }

      // Reads the drag data by type Session, which matches the DataContext that DoDragDrop passed
      // in. Data that is not a Session, or a drop with no item target, gives IndexOf -1 and
      // nothing moves.
      Session OriginalSession = e.Data.GetData(typeof(Session)) as Session;
      Session TargetSession = (sender as ListBoxItem)?.DataContext as Session;

      int draggedIndex = _mainWindow_VM.Project.Sessions.IndexOf(OriginalSession);
      int targetIndex2 = _mainWindow_VM.Project.Sessions.IndexOf(TargetSession);

      // Only move if source and target are different
      if (draggedIndex != targetIndex2 && draggedIndex >= 0 && targetIndex2 >= 0)
      {
        // ObservableCollection.Move takes the item out and reinserts it at the target index.
        // Dragging index 2 onto index 0 gives the order 2, 0, 1 for the first three.
        _mainWindow_VM.Project.Sessions.Move(draggedIndex, targetIndex2);
      }
    }

    #endregion session drag drop

    #region session buttons

    private void Add_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.NewSession();
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
      // Saves only the view model's currently selected session, not the item the menu was opened
      // on.
      _mainWindow_VM.SelectedSession.SaveSessionIniFile(true);
    }

    private void Duplicate_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.DuplicateSession();
    }

    private void Delete_Click(object sender, RoutedEventArgs e)
    {
      // Passes the full runtime type name of the event source, for example the MenuItem type when
      // the call comes from the context menu, so the view model can tell where the request came
      // from.
      _mainWindow_VM.DeleteSelectedSession(e.Source.GetType().ToString());
    }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.ResetSelectedSession();
    }

    private void SelectSession_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.SelectSession();
    }

    private void MoveUp_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.MoveSelectedSessionUp();
    }

    private void MoveDown_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.MoveSelectedSessionDown();
    }

    private void MoveToTop_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.MoveSelectedSessionToTop();
    }

    private void MoveToBottom_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.MoveSelectedSessionToBottom();
    }

    private void Run_Click(object sender, RoutedEventArgs e)
    {
      // The settings page's source mail location text box is read directly and applied before
      // running, so text that has not been committed yet is still used. The settings page must
      // exist, because it is dereferenced without a null check.
      _mainWindow_VM.SessionSettingsPage.ChangeSourceMailLocation(_mainWindow_VM.SessionSettingsPage.tbxSourceMailLocation.Text);
      _mainWindow_VM.RunSelectedSession();
    }

    /// <summary>
    /// Any exception from the view model is shown as a message dialog instead of propagating out of
    /// the click handler. Stop, ForceStop and the All handlers below follow the same pattern.
    /// </summary>
    private void Pause_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _mainWindow_VM.PauseSelectedSession();
      }
      catch (Exception ex)
      {
        _mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, null, MessageBoxDefaultButton.Button1);
      }
    }

    private void Stop_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _mainWindow_VM.StopSelectedSession();
      }
      catch (Exception ex)
      {
        _mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, null, MessageBoxDefaultButton.Button1);
      }
    }

    private void ForceStop_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _mainWindow_VM.ForceStopSelectedSession();
      }
      catch (Exception ex)
      {
        _mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, null, MessageBoxDefaultButton.Button1);
      }
    }

    private void SessionCheckbox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      // Toggle the session check state here; e.Handled prevents the
      // checkbox's default toggle from running as well.
      var checkbox = sender as CheckBox;
      if (checkbox == null)
        return;
      var session = checkbox.DataContext as Session;
      if (session == null)
        return;
      // Flips the model's flag directly. Marking the event handled stops the CheckBox's own
      // toggle, so the state changes only once per click.
      session.IsChecked = !session.IsChecked;
      e.Handled = true;
    }

    private void RunAll_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _mainWindow_VM.RunAllSessions();
      }
      catch (Exception ex)
      {
        _mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, null, MessageBoxDefaultButton.Button1);
      }
    }

    private void PauseAll_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _mainWindow_VM.PauseAllSessions();
      }
      catch (Exception ex)
      {
        _mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, null, MessageBoxDefaultButton.Button1);
      }
    }

    private void ResumeAll_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _mainWindow_VM.ResumeAllSessions();
      }
      catch (Exception ex)
      {
        _mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, null, MessageBoxDefaultButton.Button1);
      }
    }

    private void StopAll_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        _mainWindow_VM.StopAllSessions();
      }
      catch (Exception ex)
      {
        _mainWindow_VM.MainWindow.ShowMessage(ex.Message, App.SyviZa, MessageBoxDlgButtons.OK, null, MessageBoxDefaultButton.Button1);
      }
    }

    #endregion session buttons

    #region right column buttons

    /// <summary>
    /// The unsaved-proxy gate runs first, so a Save chosen in its prompt happens before
    /// ApplyAppAndProjectSettings and before navigation. The same order is kept in
    /// btnPrevious_Click and btnNext_Click.
    /// </summary>
    private void SessionSettings_Click(object sender, RoutedEventArgs e)
    {
      if (!CanLeaveSettingsPage()) return;

      _mainWindow_VM.ApplyAppAndProjectSettings();
      _mainWindow_VM.OpenLastSessionSettingsTab();
    }

    private void ProjectSettings_Click(object sender, RoutedEventArgs e)
    {
      if (!CanLeaveSettingsPage()) return;

      _mainWindow_VM.ProjectSettings_Click();
    }

    private void Options_Click(object sender, RoutedEventArgs e)
    {
      if (!CanLeaveSettingsPage()) return;

      _mainWindow_VM.Options_Click();
    }

    #endregion right column buttons

    #region left column buttons

    private void PreviousSession_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.SelectPreviousSession();
    }

    private void NextSession_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.SelectNextSession();
    }

    private void btnPrevious_Click(object sender, RoutedEventArgs e)
    {
      if (!CanLeaveSettingsPage()) return;

      _mainWindow_VM.ApplyAppAndProjectSettings();
      _mainWindow_VM.BackwardNav();
    }

    private void btnNext_Click(object sender, RoutedEventArgs e)
    {
      if (!CanLeaveSettingsPage()) return;

      _mainWindow_VM.ApplyAppAndProjectSettings();
      _mainWindow_VM.ForwardNav();
    }

    /// <summary>
    /// Prompts only when a proxy page is selected, has changes and its save button is enabled. Yes
    /// saves and allows leaving, No discards and allows leaving, and any other result, including
    /// closing the dialog, keeps the page. The HTTP page is checked before the IMAP page and each
    /// branch returns, so at most one prompt appears. Both branches save through the same Proxy_VM
    /// instance.
    /// </summary>
    public bool CanLeaveSettingsPage()
    {
      if (_mainWindow_VM.IsProxySettingsHttpPage_Selected && _mainWindow_VM.ProxySettingsHttpPage.IsChanged && _mainWindow_VM.ProxySettingsHttpPage.btnSaveProxySettings.IsEnabled)
      {
        var result = _mainWindow_VM.MainWindow.ShowMessage(App.Localized["qstUnsavedChangesCloseSettings"] ?? "", "HTTP Proxy Settings", MessageBoxDlgButtons.SaveDiscardCancel, System.Drawing.SystemIcons.Question);
        if (result == MessageBoxDlgResult.Yes)
        { // Save
          Proxy_VM.Get().SaveProxySettings();
          return true;
        }
        else if (result == MessageBoxDlgResult.No)
        { // Discard
          return true;
        }
        else
        { // Cancel
          return false;
        }
      }
      if (_mainWindow_VM.IsProxySettingsImapPage_Selected && _mainWindow_VM.ProxySettingsImapPage.IsChanged && _mainWindow_VM.ProxySettingsImapPage.btnSaveProxySettings.IsEnabled)
      {
        var result = _mainWindow_VM.MainWindow.ShowMessage(App.Localized["qstUnsavedChangesCloseSettings"] ?? "", "IMAP Proxy Settings", MessageBoxDlgButtons.SaveDiscardCancel, System.Drawing.SystemIcons.Question);
        if (result == MessageBoxDlgResult.Yes)
        { // Save
          Proxy_VM.Get().SaveProxySettings();
          return true;
        }
        else if (result == MessageBoxDlgResult.No)
        { // Discard
          return true;
        }
        else
        { // Cancel
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Copies the view model's index into the list; -1 clears the selection. Focus moves only if
    /// the item container has been generated. A virtualized item that is off screen has none, and
    /// focus then stays where it was.
    /// </summary>
    public void SetListBoxSelectedIndex()
    {
      SessionListBox.SelectedIndex = _mainWindow_VM.SelectedSessionIndex;

      if (SessionListBox.SelectedItem != null)
      {
        ListBoxItem lbItem = (ListBoxItem)SessionListBox.ItemContainerGenerator.ContainerFromItem(SessionListBox.SelectedItem);

        if (lbItem != null)
          lbItem.Focus();
      }
    }

    private void btnSwitchSessionListVisibility_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.SwitchSessionListVisibility();
    }

    private void FilterSessionButton_Click(object sender, RoutedEventArgs e)
    {
      var button = sender as Button;
      // The button's Tag text is the filter key, and a null Tag passes null.
      if (button != null)
        _mainWindow_VM.SetSessionFilter(button.Tag?.ToString());
    }

    #endregion left column buttons

    #region session settings, progress, progresslog, errorlog buttons

    private void btnSettings_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.LoadSessionSettingsPage();
    }

    private void btnProgress_Click(object sender, RoutedEventArgs e)
    {
      // Commits pending edits on the settings page before it is replaced by a progress or log
      // page. btnProgressLog_Click and btnErrorLog_Click do the same.
      _mainWindow_VM.SessionSettingsPage?.UpdateBoundSources();
      _mainWindow_VM.LoadSessionProgressPage();
    }

    private void btnProgressLog_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.SessionSettingsPage?.UpdateBoundSources();
      _mainWindow_VM.LoadSessionProgressLogPage();
    }

    private void btnErrorLog_Click(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.SessionSettingsPage?.UpdateBoundSources();
      _mainWindow_VM.LoadSessionErrorLogPage();
    }

    /// <summary>
    /// The unsaved-changes gate is skipped when the view model has no MainPage. In new-project mode
    /// the project is closed instead of applying settings. Otherwise settings are applied, then the
    /// last session tab opens if a project is open, or the home page if not.
    /// </summary>
    private void CloseSettings_Click(object sender, RoutedEventArgs e)
    {
      if (_mainWindow_VM.MainPage != null && !CanLeaveSettingsPage()) return;

      if (_mainWindow_VM.IsNewProjectMode)
        _mainWindow_VM.CloseProject();
      else
      {
        _mainWindow_VM.ApplyAppAndProjectSettings();

        if (_mainWindow_VM.HasProjectOpened)
          _mainWindow_VM.OpenLastSessionSettingsTab();
        else
          _mainWindow_VM.LoadHomePage();
      }
    }

    #endregion session settings, progress, progresslog, errorlog buttons

    #region MainPage

    /// <summary>
    /// The right panel's first tab stop, used to spot Shift+Tab leaving the panel. Tab from the
    /// splitter sets it, or DkpRightSide_ShiftTabToSplitter computes it once on first use.
    /// </summary>
    private UIElement _firstDkpRightSideFocused;

    /// <summary>
    /// Runs after layout, so the ActualWidth values read by
    /// UpdateElementsVisibilityWhenUIRearranged are real here, which they would not be in the
    /// constructor.
    /// </summary>
    private void MainPage_Loaded(object sender, RoutedEventArgs e)
    {
      _mainWindow_VM.UpdateMainWindowTitle();
      _mainWindow_VM.ShowStartMenu = false;
      _mainWindow_VM.ShowStandardMenu = true;
      _mainWindow_VM.ShowF1HintIfNeeded();

      _mainWindow_VM.EnsureSelectedSessionVisible();

      UpdateElementsVisibilityWhenUIRearranged();

      JumpFocusHelper.TrackListBoxNavigation(SessionListBox);
      JumpFocusHelper.TrackButtonPanelNavigation(dkpLeftToolBar);
      JumpFocusHelper.TrackButtonPanelNavigation(mainStatusBar);

      // Settings menu panel (right column title bar) is nested in a Border
      if (btnSettings.Parent is UIElement menuPanel)
        JumpFocusHelper.TrackButtonPanelNavigation(menuPanel);

      // The focus rectangle appears only when the splitter was reached by keyboard, so clicking or
      // dragging it with the mouse shows no rectangle.
      gridPageSeparator.GotKeyboardFocus += (s, ev) =>
      {
        if (InputManager.Current.MostRecentInputDevice is KeyboardDevice)
          JumpFocusHelper.SetShowFocusRect(gridPageSeparator, true);
      };

      // Checkbox: Tab leaves the ListBox and moves to the draggable column separator.
      // ListBox item content is lazily created, so attach to the ListBox and use
      // VisualTreeHelper to find the checkbox at the time Tab is pressed.
      SessionListBox.PreviewKeyDown += SessionListBox_TabToSplitter;

      // Right settings panel: Shift+Tab from the first focusable element goes to the splitter
      DkpRightSide.PreviewKeyDown += DkpRightSide_ShiftTabToSplitter;
    }

    /// <summary>
    /// Tab without Shift inside the list: from a checkbox it goes to the splitter; from an item it
    /// goes to that item's enabled, visible checkbox, otherwise to the splitter. So one Tab on an
    /// item lands on its checkbox and a second reaches the splitter. If the splitter is disabled or
    /// not focusable, the event stays unhandled and normal Tab navigation applies.
    /// </summary>
    private void SessionListBox_TabToSplitter(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.Tab || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
        return;

      DependencyObject current = e.OriginalSource as DependencyObject;

      if (e.OriginalSource is CheckBox)
      {
        if (gridPageSeparator.IsEnabled && gridPageSeparator.Focusable)
        {
          gridPageSeparator.Focus();
          e.Handled = true;
        }
        return;
      }

      // Otherwise find the container ListBoxItem and its checkbox
      DependencyObject p = current;
      // The loop has an empty body; it climbs to the enclosing ListBoxItem. When focus sits on the
      // ListBox itself, the result is null and Tab goes straight to the splitter.
      for (; p != null && !(p is ListBoxItem); p = VisualTreeHelper.GetParent(p)) { }

      ListBoxItem lbi = p as ListBoxItem;

      CheckBox cb = lbi != null ? lbi.GetVisualChild<CheckBox>() : null;
      if (cb != null && cb.IsEnabled && cb.IsVisible)
      { // Tab from the ListBoxItem: move to its checkbox
        cb.Focus();
        e.Handled = true;
        return;
      }

      // No checkbox in the selected session: Tab straight to the splitter
      if (gridPageSeparator.IsEnabled && gridPageSeparator.Focusable)
      {
        gridPageSeparator.Focus();
        e.Handled = true;
      }
    }

    /// <summary>
    /// Only Shift+Tab from the panel's first tab stop is redirected to the splitter. From any other
    /// element, normal backward navigation applies.
    /// </summary>
    private void DkpRightSide_ShiftTabToSplitter(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.Tab || !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) || !gridPageSeparator.IsEnabled)
        return;

      // Cache the first focusable element in the panel.
      if (_firstDkpRightSideFocused == null)
        _firstDkpRightSideFocused = _FindFirstTabStop(DkpRightSide);

      if (_firstDkpRightSideFocused != null && Keyboard.FocusedElement == _firstDkpRightSideFocused)
      {
        gridPageSeparator.Focus();
        e.Handled = true;
      }
    }

    /// <summary>
    /// Depth-first, pre-order search: each child is tested before its descendants, in visual child
    /// order, ignoring TabIndex. A child that fails the test, even an invisible or disabled one, is
    /// still searched inside.
    /// </summary>
    private static UIElement _FindFirstTabStop(DependencyObject root)
    {
      int count = VisualTreeHelper.GetChildrenCount(root);
      for (int i = 0; i < count; i++)
      {
        var child = VisualTreeHelper.GetChild(root, i);
        if (child is UIElement el && el.Focusable && KeyboardNavigation.GetIsTabStop(el) && el.IsVisible && el.IsEnabled)
          return el;

        var inner = _FindFirstTabStop(child);
        if (inner != null) return inner;
      }
      return null;
    }

    /// <summary>
    /// Returns null when nothing is selected or the selected item's container has not been
    /// generated.
    /// </summary>
    private CheckBox FindCheckBoxInSelectedSession()
    {
      if (SessionListBox.SelectedItem == null)
        return null;

      if (!(SessionListBox.ItemContainerGenerator.ContainerFromItem(SessionListBox.SelectedItem) is ListBoxItem lbi))
        return null;

      return lbi.GetVisualChild<CheckBox>();
    }

    /// <summary>
    /// Focus() returns false when the item cannot take focus. In that case, and when there is no
    /// container, the list itself is focused.
    /// </summary>
    private void FocusSelectedSessionItem()
    {
      if (SessionListBox.SelectedItem != null &&
          SessionListBox.ItemContainerGenerator.ContainerFromItem(SessionListBox.SelectedItem) is ListBoxItem lbi &&
          lbi.Focus())
        return;

      // Item container not available or Focus rejected: focus the ListBox instead.
      SessionListBox.Focus();
    }

    private void ListBoxItem_LostFocus(object sender, RoutedEventArgs e)
    {
      // Keeps the folder tree's vertical scroll offset on the selected session when focus leaves
      // an item. The settings page is dereferenced without a null check.
      ScrollViewer scrollViewer = _mainWindow_VM.SessionSettingsPage.gridFolderTree.GetVisualChild<ScrollViewer>();
      if (scrollViewer != null)
        _mainWindow_VM.SelectedSession.ScrollViewerVerticalOffset = scrollViewer.VerticalOffset;
    }

    private void ListBoxItem_GotFocus(object sender, RoutedEventArgs e)
    {
      // While the settings page is shown, focus entering the list stores all fields, so edits are
      // saved against the current session before the selection can move. The two handlers below do
      // the same for their panels.
      if (_mainWindow_VM.IsSessionSettingsPageSelected)
        _mainWindow_VM.SessionSettingsPage.SaveAllFields();
    }

    private void StackPanel_GotFocus(object sender, RoutedEventArgs e)
    {
      if (_mainWindow_VM.IsSessionSettingsPageSelected)
        _mainWindow_VM.SessionSettingsPage.SaveAllFields();
    }

    private void BrdLeftToolBar_GotFocus(object sender, RoutedEventArgs e)
    {
      if (_mainWindow_VM.IsSessionSettingsPageSelected)
        _mainWindow_VM.SessionSettingsPage.SaveAllFields();
    }

    #endregion

    #region UI element visibility

    private void _SessionListWidthChanged(object sender, EventArgs e)
    {
      UpdateElementsVisibilityWhenUIRearranged();
    }

    /// <summary>
    /// Thresholds are in device-independent units. A settings area wider than 500 shows the
    /// horizontal stats, and a left side wider than 220 shows the status column, so a left side of
    /// 200 hides that column.
    /// </summary>
    public void UpdateElementsVisibilityWhenUIRearranged()
    {
      _mainWindow_VM.ShowHorizontalStatView = mainPageSettings.ActualWidth > 500;
      _mainWindow_VM.ShowStatusSessionColumn = _mainWindow_VM.MainPage.DkpLeftSide.ActualWidth > 220;
    }

    /// <summary>
    /// All four tab buttons are reset to white, then the one for the given tab gets the highlight
    /// color. A value outside the four cases leaves all of them white.
    /// </summary>
    public void UpdateSettingsPageTabs(SettingsPageTabs settingsPageTabs)
    {
      btnSettings.BorderBrush = new SolidColorBrush(Colors.White);
      btnProgress.BorderBrush = new SolidColorBrush(Colors.White);
      btnProgressLog.BorderBrush = new SolidColorBrush(Colors.White);
      btnErrorLog.BorderBrush = new SolidColorBrush(Colors.White);

      switch (settingsPageTabs)
      {
        case SettingsPageTabs.Settings: btnSettings.BorderBrush = new SolidColorBrush(Color.FromRgb(0x0F, 0x74, 0xBD)); break;
        case SettingsPageTabs.Progress: btnProgress.BorderBrush = new SolidColorBrush(Color.FromRgb(0x0F, 0x74, 0xBD)); break;
        case SettingsPageTabs.ProgressLog: btnProgressLog.BorderBrush = new SolidColorBrush(Color.FromRgb(0x0F, 0x74, 0xBD)); break;
        case SettingsPageTabs.ErrorLog: btnErrorLog.BorderBrush = new SolidColorBrush(Color.FromRgb(0x0F, 0x74, 0xBD)); break;
      }
    }

    /// <summary>
    /// A right-click whose visual ancestors include a ListBoxItem is left to that item's own
    /// context menu. The walk stops at the list, so only clicks on its empty area open this menu at
    /// the pointer.
    /// </summary>
    private void SessionListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      for (DependencyObject d = e.OriginalSource as DependencyObject; d != null; d = VisualTreeHelper.GetParent(d))
      {
        if (d is ListBoxItem)
          return;
        if (d == SessionListBox)
          break;
      }

      e.Handled = true;
      ContextMenu contextMenu = BuildEmptyAreaContextMenu();
      contextMenu.PlacementTarget = SessionListBox;
      contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
      contextMenu.IsOpen = true;
    }

    /// <summary>
    /// Built fresh for each open, with enabled states read from the view model at build time. The
    /// check, uncheck and invert entries appear only when session checkboxes are shown.
    /// </summary>
    private ContextMenu BuildEmptyAreaContextMenu()
    {
      ContextMenu contextMenu = new ContextMenu();
      _ApplyContextMenuTheme(contextMenu);

      MenuItem addItem = new MenuItem { Header = App.Localized["mnuSessionAdd"] ?? "", Name = "menuItem_Add" };
      addItem.Click += Add_Click;
      contextMenu.Items.Add(addItem);

      if (_mainWindow_VM.ShowSessionCheckboxes)
      {
        contextMenu.Items.Add(new Separator());

        MenuItem checkAllItem = new MenuItem { Header = "_Check all sessions", IsEnabled = _mainWindow_VM.CanSelectAllSessions };
        checkAllItem.Click += (s, ev) => _mainWindow_VM.SelectAllSessions(true);
        contextMenu.Items.Add(checkAllItem);

        MenuItem uncheckAllItem = new MenuItem { Header = "_Uncheck all sessions", IsEnabled = _mainWindow_VM.CanDeselectAllSessions };
        uncheckAllItem.Click += (s, ev) => _mainWindow_VM.SelectAllSessions(false);
        contextMenu.Items.Add(uncheckAllItem);

        MenuItem invertItem = new MenuItem { Header = "_Invert selection", Name = "menuItem_InvertSelection", IsEnabled = _mainWindow_VM.CanInvertSessionSelection };
        invertItem.Click += (s, ev) => _mainWindow_VM.InvertSessionSelection();
        contextMenu.Items.Add(invertItem);
      }

      return contextMenu;
    }

    /// <summary>
    /// Marking the event handled cancels the default opening. A new menu is built, adjusted and
    /// then opened by hand. When the item is not under the mouse, for example when opened by
    /// keyboard, the menu is anchored at the item's centre: an item 200 by 30 gets offsets 100 and
    /// 15.
    /// </summary>
    private void ListBoxItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      FrameworkElement itemSender = e.Source as FrameworkElement;
      e.Handled = true;
      itemSender.ContextMenu = BuildListBoxItemContextMenu();
      ApplyContextMenuProperties(itemSender.ContextMenu);

      // When the menu is not opened by a right-click on the item (e.g. Menu key
      // or Shift+F10), anchor it to the item itself.
      FrameworkElement containerItem = sender as FrameworkElement;
      if (containerItem != null && !containerItem.IsMouseOver)
      {
        itemSender.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
        itemSender.ContextMenu.PlacementTarget = containerItem;
        itemSender.ContextMenu.HorizontalOffset = containerItem.ActualWidth / 2.0;
        itemSender.ContextMenu.VerticalOffset = containerItem.ActualHeight / 2.0;
      }

      itemSender.ContextMenu.IsOpen = true;
    }

    /// <summary>
    /// Builds the menu for the view model's selected session. A stopping session gets only Force
    /// stop. Run and Resume both call Run_Click; which of them shows is decided later by Name in
    /// ApplyContextMenuProperties, so these Name strings must match the ones tested there.
    /// </summary>
    private ContextMenu BuildListBoxItemContextMenu()
    {
      _mainWindow_VM.Project.HasSessionActive();

      ContextMenu contextMenu = new ContextMenu();
      _ApplyContextMenuTheme(contextMenu);

      if (_mainWindow_VM.SelectedSession.IsStopping)
      {
        MenuItem forceStopItem = new MenuItem { Header = "Force stop", Name = "menuItem_ForceStop" };
        forceStopItem.Click += ForceStop_Click;
        contextMenu.Items.Add(forceStopItem);
      }
      else
      {
        if (_mainWindow_VM.SelectedSession.IsUnsaved)
        {
          MenuItem saveItem = new MenuItem { Header = "Save", Name = "menuItem_Save" };
          saveItem.Click += Save_Click;
          contextMenu.Items.Add(saveItem);
          Separator separator0 = new Separator();
          contextMenu.Items.Add(separator0);
        }

        MenuItem runItem = new MenuItem { Header = "Run", Name = "menuItem_Run" };
        runItem.Click += Run_Click;
        contextMenu.Items.Add(runItem);

        MenuItem resumeItem = new MenuItem { Header = "Resume", Name = "menuItem_Resume" };
        resumeItem.Click += Run_Click;
        contextMenu.Items.Add(resumeItem);

        MenuItem pauseItem = new MenuItem { Header = "Pause", Name = "menuItem_Pause" };
        pauseItem.Click += Pause_Click;
        contextMenu.Items.Add(pauseItem);

        MenuItem stopItem = new MenuItem { Header = "Stop", Name = "menuItem_Stop" };
        stopItem.Click += Stop_Click;
        contextMenu.Items.Add(stopItem);

        Separator separator = new Separator();
        contextMenu.Items.Add(separator);

        MenuItem duplicateItem = new MenuItem { Header = "Duplicate", Name = "menuItem_Duplicate" };
        duplicateItem.Click += Duplicate_Click;
        contextMenu.Items.Add(duplicateItem);

        MenuItem deleteItem = new MenuItem { Header = "Delete", Name = "menuItem_Delete" };
        deleteItem.Click += Delete_Click;
        contextMenu.Items.Add(deleteItem);

        MenuItem resetItem = new MenuItem { Header = "Reset", Name = "menuItem_Reset" };
        resetItem.Click += Reset_Click;
        contextMenu.Items.Add(resetItem);

        if (App.SaveAsTemplateEnabled)
        {
          contextMenu.Items.Add(new Separator());

          MenuItem saveAsTemplateItem = new MenuItem { Header = "Save as template…", Name = "menuItem_SaveAsTemplate", IsEnabled = _mainWindow_VM.EnableAddFromTemplateMenu };
          saveAsTemplateItem.Click += (s, e) => _mainWindow_VM.ShowDlgSaveAsTemplate();
          contextMenu.Items.Add(saveAsTemplateItem);
        }

        Separator separator2 = new Separator();
        contextMenu.Items.Add(separator2);

        bool canMove = _mainWindow_VM.CanMoveSession;

        // The Move parent and each of its four children are disabled together whenever
        // CanMoveSession is false.
        var menuItemMoveSession = new MenuItem { Header = App.Localized["mnuSessionMove"] ?? "", Name = "menuItem_Move", IsEnabled = canMove };

        var menuItemMoveSessionUp = new MenuItem { Header = App.Localized["mnuSessionMoveUp"] ?? "", Name = "menuItem_MoveUp", IsEnabled = canMove };
        menuItemMoveSessionUp.Click += MoveUp_Click;
        menuItemMoveSession.Items.Add(menuItemMoveSessionUp);

        var menuItemMoveSessionDown = new MenuItem { Header = App.Localized["mnuSessionMoveDown"] ?? "", Name = "menuItem_MoveDown", IsEnabled = canMove };
        menuItemMoveSessionDown.Click += MoveDown_Click;
        menuItemMoveSession.Items.Add(menuItemMoveSessionDown);

        var menuItemMoveSessionToTop = new MenuItem { Header = App.Localized["mnuSessionMoveToTop"] ?? "", Name = "menuItem_MoveToTop", IsEnabled = canMove };
        menuItemMoveSessionToTop.Click += MoveToTop_Click;
        menuItemMoveSession.Items.Add(menuItemMoveSessionToTop);

        var menuItemMoveSessionToBottom = new MenuItem { Header = App.Localized["mnuSessionMoveToBottom"] ?? "", Name = "menuItem_MoveToBottom", IsEnabled = canMove };
        menuItemMoveSessionToBottom.Click += MoveToBottom_Click;
        menuItemMoveSession.Items.Add(menuItemMoveSessionToBottom);

        contextMenu.Items.Add(menuItemMoveSession);

        if (_mainWindow_VM.ShowSessionCheckboxes)
        {
          Separator separatorCheck = new Separator();
          contextMenu.Items.Add(separatorCheck);

          MenuItem checkAllItem = new MenuItem { Header = "_Check all sessions", Name = "menuItem_CheckAll" };
          checkAllItem.Click += (s, e) => _mainWindow_VM.SelectAllSessions(true);
          contextMenu.Items.Add(checkAllItem);

          MenuItem uncheckAllItem = new MenuItem { Header = "_Uncheck all sessions", Name = "menuItem_UncheckAll" };
          uncheckAllItem.Click += (s, e) => _mainWindow_VM.SelectAllSessions(false);
          contextMenu.Items.Add(uncheckAllItem);
        }
      }

      return contextMenu;
    }

    private static void _ApplyContextMenuTheme(ContextMenu contextMenu)
    {
      // The style is looked up application-wide; when it is missing, the menu keeps its default
      // style.
      if (Application.Current.TryFindResource("DarkContextMenuStyle") is Style darkStyle)
        contextMenu.Style = darkStyle;
    }

    /// <summary>
    /// Flags are refreshed first so that HasSessionActive and the other checks are current. Only
    /// top-level items are visited and matched by Name, so the Move submenu children are not
    /// touched here. For a running, unpaused session only Pause is visible; for a paused one only
    /// Resume; for an idle session only Run.
    /// </summary>
    private void ApplyContextMenuProperties(ContextMenu contextMenu)
    {
      _mainWindow_VM.UpdateMainSessionFlags();

      foreach (object ob in contextMenu.Items)
      {
        // Separators are skipped; only menu items are updated.
        MenuItem childItem = null;
        try { childItem = ob as MenuItem; }
        catch (Exception) { }
        if (childItem == null) continue;

        if (childItem.Name == "menuItem_Run")
        {
          childItem.Visibility = _mainWindow_VM.SelectedSession.IsRunning ? Visibility.Collapsed : Visibility.Visible;
        }
        else if (childItem.Name == "menuItem_Resume")
        {
          childItem.Visibility = _mainWindow_VM.SelectedSession.IsPaused ? Visibility.Visible : Visibility.Collapsed;
        }
        else if (childItem.Name == "menuItem_Pause")
        {
          childItem.Visibility = _mainWindow_VM.SelectedSession.IsRunning && !_mainWindow_VM.SelectedSession.IsPaused ? Visibility.Visible : Visibility.Collapsed;
        }
        else if (childItem.Name == "menuItem_Stop")
        {
          // Stop is enabled while the session runs, or while it waits and no other session is
          // active.
          childItem.IsEnabled = _mainWindow_VM.SelectedSession.IsRunning || (_mainWindow_VM.SelectedSession.IsWaiting && !_mainWindow_VM.HasSessionActive);
        }
        else if (childItem.Name == "menuItem_Duplicate")
        {
          childItem.IsEnabled = true;
        }
        else if (childItem.Name == "menuItem_Delete")
        {
          // Delete needs at least two sessions and no console running.
          childItem.IsEnabled = _mainWindow_VM.HasTwoOrMoreSessions && !_mainWindow_VM.HasConsoleRunning;
        }
        else if (childItem.Name == "menuItem_Reset")
        {
          childItem.IsEnabled = !_mainWindow_VM.SelectedSession.IsRunning && !_mainWindow_VM.SelectedSession.IsPaused && !_mainWindow_VM.SelectedSession.IsDefaultState && !_mainWindow_VM.SelectedSession.IsWaiting;
        }
        else if (childItem.Name == "menuItem_CheckAll")
        {
          childItem.IsEnabled = _mainWindow_VM.CanSelectAllSessions;
        }
        else if (childItem.Name == "menuItem_UncheckAll")
        {
          childItem.IsEnabled = _mainWindow_VM.CanDeselectAllSessions;
        }
        else if (childItem.Name == "menuItem_InvertSelection")
        {
          childItem.IsEnabled = _mainWindow_VM.CanInvertSessionSelection;
        }
      }
    }

    /// <summary>
    /// If the window is wider than the left button bar, the splitter and the current MaxWidth
    /// combined, the constraint is released. For example, window 1200 against 60 + 5 + 800 = 865
    /// releases it. Otherwise MaxWidth is pinned to the current ActualWidth.
    /// </summary>
    public void CreateMainPageSettingsMaxWidthConstraint()
    {
      if (_mainWindow_VM.MainWindow.ActualWidth > StpLeftButtonBar.ActualWidth + gridPageSeparator.ActualWidth + mainPageSettings.MaxWidth)
        ReleaseMainPageSettingsMaxWidthConstraint();
      else
        mainPageSettings.MaxWidth = mainPageSettings.ActualWidth;
    }

    public void ReleaseMainPageSettingsMaxWidthConstraint()
    {
      // The virtual screen width spans all monitors, so no window layout reaches this limit.
      mainPageSettings.MaxWidth = SystemParameters.VirtualScreenWidth;
    }

    private void GspMainPage_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
      ReleaseMainPageSettingsMaxWidthConstraint();
      // Releases the constraint so the column can follow the splitter, then lets the view model
      // record the new splitter position.
      _mainWindow_VM.UpdateMementoSplitterState();
    }

    private void GspMainPage_LostMouseCapture(object sender, MouseEventArgs e)
    {
      ReleaseMainPageSettingsMaxWidthConstraint();
    }

    private void GspMainPage_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Left || e.Key == Key.Right)
      {
        ReleaseMainPageSettingsMaxWidthConstraint();

        // Left and Right move the splitter by keyboard. The view model update is queued at
        // Background priority so that it runs after the move has been laid out.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
          _mainWindow_VM.UpdateMementoSplitterState();
        }));
      }
      else if (e.Key == Key.Tab)
      {
        // Tab: go to first element in right panel.
        // Shift+Tab: go to the checkbox of the selected session or its ListBoxItem.
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
        {
          CheckBox cb = FindCheckBoxInSelectedSession();
          if (cb != null && cb.IsEnabled && cb.IsVisible)
            cb.Focus();
          else
            FocusSelectedSessionItem();
        }
        else
        {
          // The element that receives focus here is cached as the panel's first tab stop, so
          // Shift+Tab back from it reaches the splitter.
          DkpRightSide.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
          _firstDkpRightSideFocused = Keyboard.FocusedElement as UIElement;
        }
        // Both Tab directions are handled here, so default Tab navigation never runs from the
        // splitter.
        e.Handled = true;
      }
    }

    #endregion

    #region zoom

    public void ApplyZoom(double zoom)
    {
      cmbZoom.SelectedIndex = _ConvertZoomToIndex(zoom);
    }

    /// <summary>
    /// Maps zoom to a combo index: below 1.1 gives 0, each 0.1 band up to 1.5 gives 1 to 4, and 1.5
    /// or more gives 5. For example, 1.25 gives index 2.
    /// </summary>
    private int _ConvertZoomToIndex(double zoom)
    {
      int result = 0;
      if (zoom < 1.1)
        result = 0;
      else if ((zoom >= 1.1) && (zoom < 1.2))
        result = 1;
      else if ((zoom >= 1.2) && (zoom < 1.3))
        result = 2;
      else if ((zoom >= 1.3) && (zoom < 1.4))
        result = 3;
      else if ((zoom >= 1.4) && (zoom < 1.5))
        result = 4;
      else if ((zoom >= 1.5))
        result = 5;
      return result;
    }

    private void CmbZoom_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (((ComboBox)sender).SelectedItem != null)
      {
        string sel = cmbZoom.SelectedItem.ToString();
        // Drops the last character of the item text and divides by 100, so an item reading "125%"
        // gives 1.25. double.Parse uses the current culture.
        Gui.Get().Zoom = double.Parse(sel.Substring(0, sel.Length - 1)) / 100;
        _EnableZoomMenuItems(_mainWindow_VM.Zoom);
      }

      // Runs even when the selection is cleared. The constraint is released and App.DoEvents is
      // called before the visibility thresholds are read from ActualWidth.
      ReleaseMainPageSettingsMaxWidthConstraint();
      App.DoEvents();
      UpdateElementsVisibilityWhenUIRearranged();
    }

    private void CmbZoom_Loaded(object sender, RoutedEventArgs e)
    {
      // Setting SelectedIndex raises SelectionChanged, which writes the parsed zoom back to Gui
      // and refreshes the zoom menu flags.
      ApplyZoom(_mainWindow_VM.Zoom);
    }

    /// <summary>
    /// Uses the same bounds as _ConvertZoomToIndex: below 1.1 zoom-out is disabled, 1.5 or more
    /// disables zoom-in, and anything in between enables both.
    /// </summary>
    private void _EnableZoomMenuItems(double zoom)
    {
      _mainWindow_VM.IsZoomOutEnabled = true;
      _mainWindow_VM.IsZoomInEnabled = true;

      if (zoom < 1.1)
      {
        _mainWindow_VM.IsZoomOutEnabled = false;
      }
      else if (zoom >= 1.5)
      {
        _mainWindow_VM.IsZoomInEnabled = false;
      }
    }

    #endregion zoom

    #region first button focus

    public void FocusFirstLeftBarButton()
    {
      Button btn = FindFirstVisibleButton(stpActionButtons);
      if (btn != null)
      {
        // The button search runs at once. The focus, focus rectangle and panel tracking are queued
        // at Input priority and run together when the dispatcher reaches them.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Action(() =>
        {
          btn.Focus();
          JumpFocusHelper.SetShowFocusRect(btn, true);
          JumpFocusHelper.TrackButtonPanelNavigation(dkpLeftToolBar);
        }));
      }
    }

    public void FocusFirstStatusBarButton()
    {
      Button btn = FindFirstVisibleButton(mainStatusBar);
      if (btn != null)
      {
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Action(() =>
        {
          btn.Focus();
          JumpFocusHelper.SetShowFocusRect(btn, true);
          JumpFocusHelper.TrackButtonPanelNavigation(mainStatusBar);
        }));
      }
    }

    /// <summary>
    /// Depth-first, in visual child order. Only the Button's own Visibility and Focusable are
    /// tested; non-button children are always searched inside.
    /// </summary>
    private static Button FindFirstVisibleButton(DependencyObject parent)
    {
      int count = VisualTreeHelper.GetChildrenCount(parent);
      for (int i = 0; i < count; i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(parent, i);
        if (child is Button btn && btn.Visibility == Visibility.Visible && btn.Focusable)
          return btn;

        Button nested = FindFirstVisibleButton(child);
        if (nested != null)
          return nested;
      }
      return null;
    }

    #endregion
  }
}
