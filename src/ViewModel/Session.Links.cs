/*
 * Holds the part of the session view model that the settings page binds to for error messages,
 * link enablement and folder-tree status text. Nearly every property is a backing field plus a
 * setter that calls NotifyPropertyChanged only when the value actually changes, so bindings
 * refresh only on real changes. The Update_ methods recompute each Enable flag from
 * IsConsoleRunning, the session settings and, in places, live controls read through
 * _mainWindow_VM; Update_StatusLinks runs them all at once. The Close...Console methods route
 * through _CloseConsole, which picks Kill or Quit. Each Run_BackgroundWorker_ method swaps in a
 * fresh ExBackgroundWorker instead of reusing the old one, and a one-shot DispatcherTimer posts
 * the "loading folder tree" message.
 */
using System;
using System.Collections.Generic;
using MVVM;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using SyviZa;
using System.Security.Cryptography;
using System.Windows.Threading;
using WFDialogs = System.Windows.Forms;
using System.ComponentModel;
using SyviZa.ViewModel;
using SyviZa.Model;
using SyviZa.View;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security;
using System.Security.Principal;
using System.Windows.Documents;
using System.Diagnostics.Eventing.Reader;
using System.Security.Policy;
using static SyviZa.ViewModel.Session;

namespace SyviZa.ViewModel
{
    public partial class Session : Base_VM
    {
        /// <summary>
        /// Error text for the target folder path template. It is paired with a Visibility property
        /// below, and each such pair is set separately. The setter compares strings by value, so
        /// assigning the same text again raises no PropertyChanged event.
        /// </summary>
        public string TargetFolderPathTemplateErrorDescription {
            get
            {
                return _targetFolderPathTemplateErrorDescription;
            }
            set
            {
                // String inequality here is ordinal value comparison, so null and "" count as
                // different values and switching between them does raise a notification.
                if (_targetFolderPathTemplateErrorDescription != value)
                {
                    _targetFolderPathTemplateErrorDescription = value;
                    NotifyPropertyChanged("TargetFolderPathTemplateErrorDescription");
                }
            }
        }

        /// <summary>
        /// Visibility of the target folder path template error. Visibility is an enum, so the guard
        /// is a plain value comparison and re-assigning Collapsed while already Collapsed notifies
        /// nothing.
        /// </summary>
        public Visibility TargetFolderPathTemplateErrorVisibility {
            get
            {
                return _targetFolderPathTemplateErrorVisibility;
            }
            set
            {
                if (_targetFolderPathTemplateErrorVisibility != value)
                {
                    _targetFolderPathTemplateErrorVisibility = value;
                    NotifyPropertyChanged("TargetFolderPathTemplateErrorVisibility");
                }
            }
        }

        /// <summary>
        /// Error text for the target file name template. Like the other description/visibility
        /// pairs, nothing here ties the two together: callers set the text and the Visibility one
        /// after the other.
        /// </summary>
        public string TargetFileNameTemplateErrorDescription {
            get
            {
                return _targetFileNameTemplateErrorDescription;
            }
            set
            {
                if (_targetFileNameTemplateErrorDescription != value)
                {
                    _targetFileNameTemplateErrorDescription = value;
                    NotifyPropertyChanged("TargetFileNameTemplateErrorDescription");
                }
            }
        }

        /// <summary>
        /// Visibility paired with TargetFileNameTemplateErrorDescription. The notification name
        /// passed below must match the property name exactly, or WPF bindings will not refresh.
        /// </summary>
        public Visibility TargetFileNameTemplateErrorVisibility {
            get
            {
                return _targetFileNameTemplateErrorVisibility;
            }
            set
            {
                if (_targetFileNameTemplateErrorVisibility != value)
                {
                    _targetFileNameTemplateErrorVisibility = value;
                    NotifyPropertyChanged("TargetFileNameTemplateErrorVisibility");
                }
            }
        }

        /// <summary>
        /// Error text for the target fields file name, with its own Visibility flag just below.
        /// </summary>
        public string TargetFieldsFileNameErrorDescription {
            get
            {
                return _targetFieldsFileNameErrorDescription;
            }
            set
            {
                if (_targetFieldsFileNameErrorDescription != value)
                {
                    _targetFieldsFileNameErrorDescription = value;
                    NotifyPropertyChanged("TargetFieldsFileNameErrorDescription");
                }
            }
        }

        public Visibility TargetFieldsFileNameErrorVisibility {
            get
            {
                return _targetFieldsFileNameErrorVisibility;
            }
            set
            {
                if (_targetFieldsFileNameErrorVisibility != value)
                {
                    _targetFieldsFileNameErrorVisibility = value;
                    NotifyPropertyChanged("TargetFieldsFileNameErrorVisibility");
                }
            }
        }

        /// <summary>
        /// Error text for the native date setting. This one and the From/To pairs that follow raise
        /// one notification each, so a binding on one of them never refreshes because another
        /// changed.
        /// </summary>
        public string NativeDateErrorDescription {
            get
            {
                return _nativeDateErrorDescription;
            }
            set
            {
                if (_nativeDateErrorDescription != value)
                {
                    _nativeDateErrorDescription = value;
                    NotifyPropertyChanged("NativeDateErrorDescription");
                }
            }
        }

        public Visibility NativeDateErrorVisibility {
            get
            {
                return _nativeDateErrorVisibility;
            }
            set
            {
                if (_nativeDateErrorVisibility != value)
                {
                    _nativeDateErrorVisibility = value;
                    NotifyPropertyChanged("NativeDateErrorVisibility");
                }
            }
        }

        /// <summary>
        /// Error text for the lower bound of the native date range.
        /// </summary>
        public string NativeDateFromErrorDescription {
            get
            {
                return _nativeDateFromErrorDescription;
            }
            set
            {
                if (_nativeDateFromErrorDescription != value)
                {
                    _nativeDateFromErrorDescription = value;
                    NotifyPropertyChanged("NativeDateFromErrorDescription");
                }
            }
        }
        /// <summary>
        /// Visibility for the lower native date bound error.
        /// </summary>
        public Visibility NativeDateFromErrorVisibility {
            get
            {
                return _nativeDateFromErrorVisibility;
            }
            set
            {
                if (_nativeDateFromErrorVisibility != value)
                {
                    _nativeDateFromErrorVisibility = value;
                    NotifyPropertyChanged("NativeDateFromErrorVisibility");
                }
            }
        }

        /// <summary>
        /// Error text for the upper bound of the native date range.
        /// </summary>
        public string NativeDateToErrorDescription {
            get
            {
                return _nativeDateToErrorDescription;
            }
            set
            {
                if (_nativeDateToErrorDescription != value)
                {
                    _nativeDateToErrorDescription = value;
                    NotifyPropertyChanged("NativeDateToErrorDescription");
                }
            }
        }

        /// <summary>
        /// Visibility for the upper native date bound error.
        /// </summary>
        public Visibility NativeDateToErrorVisibility {
            get
            {
                return _nativeDateToErrorVisibility;
            }
            set
            {
                if (_nativeDateToErrorVisibility != value)
                {
                    _nativeDateToErrorVisibility = value;
                    NotifyPropertyChanged("NativeDateToErrorVisibility");
                }
            }
        }

        /// <summary>
        /// Error text for the date setting. The Date pairs mirror the NativeDate pairs above but
        /// use separate backing fields, so each can be shown or hidden on its own.
        /// </summary>
        public string DateErrorDescription {
            get
            {
                return _dateErrorDescription;
            }
            set
            {
                if (_dateErrorDescription != value)
                {
                    _dateErrorDescription = value;
                    NotifyPropertyChanged("DateErrorDescription");
                }
            }
        }

        public Visibility DateErrorVisibility {
            get
            {
                return _dateErrorVisibility;
            }
            set
            {
                if (_dateErrorVisibility != value)
                {
                    _dateErrorVisibility = value;
                    NotifyPropertyChanged("DateErrorVisibility");
                }
            }
        }
        /// <summary>
        /// Error text for the lower bound of the date range.
        /// </summary>
        public string DateFromErrorDescription {
            get
            {
                return _dateFromErrorDescription;
            }
            set
            {
                if (_dateFromErrorDescription != value)
                {
                    _dateFromErrorDescription = value;
                    NotifyPropertyChanged("DateFromErrorDescription");
                }
            }
        }
        /// <summary>
        /// Visibility for the lower date bound error.
        /// </summary>
        public Visibility DateFromErrorVisibility {
            get
            {
                return _dateFromErrorVisibility;
            }
            set
            {
                if (_dateFromErrorVisibility != value)
                {
                    _dateFromErrorVisibility = value;
                    NotifyPropertyChanged("DateFromErrorVisibility");
                }
            }
        }
        /// <summary>
        /// Error text for the upper bound of the date range.
        /// </summary>
        public string DateToErrorDescription {
            get
            {
                return _dateToErrorDescription;
            }
            set
            {
                if (_dateToErrorDescription != value)
                {
                    _dateToErrorDescription = value;
                    NotifyPropertyChanged("DateToErrorDescription");
                }
            }
        }
        /// <summary>
        /// Visibility for the upper date bound error.
        /// </summary>
        public Visibility DateToErrorVisibility {
            get
            {
                return _dateToErrorVisibility;
            }
            set
            {
                if (_dateToErrorVisibility != value)
                {
                    _dateToErrorVisibility = value;
                    NotifyPropertyChanged("DateToErrorVisibility");
                }
            }
        }
        
        /// <summary>
        /// Read-only access to the owning main window view model. The Update_ methods below also
        /// use its SessionSettingsPage to read live control state, such as combo box indexes and
        /// unsaved text.
        /// </summary>
        public MainWindow_VM MainWindow_VM {
            get
            {
                return _mainWindow_VM;
            }
        }
        #region Console.
        /// <summary>
        /// Shared close routine for every console model. A null model is ignored, so the Close
        /// methods can be called before their console exists. Kill is used when it is requested
        /// explicitly or when the model has not finished initializing; only an initialized model
        /// gets Quit.
        /// </summary>
        private void _CloseConsole(A4MConsoleModel a4MConsoleModel, ClosingMode closingMode)
        {
            if (a4MConsoleModel != null)
            {
                if (closingMode==ClosingMode.Kill)
                {
                    a4MConsoleModel.Kill();
                }
                else if (!a4MConsoleModel.IsInitialized)
                {
                    // In this case, SyviZa.exe has been executed, but has not finished initializing. Theoretically, there could be some leftovers to remove. Let's play it safe and use Kill (even if there are no leftovers).
                    a4MConsoleModel.Kill();
                }
                else
                {
                    // Quit receives true only for ClosingMode.BackgroundQuit; any other non-Kill
                    // mode passes false.
                    a4MConsoleModel.Quit(closingMode == ClosingMode.BackgroundQuit);
                }
            }
        }

        /// <summary>
        /// Closes the session console with the given mode.
        /// </summary>
        public void CloseSessionConsole(ClosingMode closingMode)
        {
            _CloseConsole(A4MSessionConsoleModel, closingMode);
        }
        public void CloseSourceFolderTreeConsole(ClosingMode closingMode)
        {
            _CloseConsole(A4MSourceFolderTreeConsoleModel, closingMode);
            // No need to dispose since it is re-usable.
        }
        public void CloseTargetFolderTreeConsole(ClosingMode closingMode)
        {
            _CloseConsole(A4MTargetFolderTreeConsoleModel, closingMode);
            // No need to dispose since it is re-usable.
        }
        public void CloseSourceNamespaceConsole(ClosingMode closingMode)
        {
            _CloseConsole(A4MSourceNamespaceConsoleModel, closingMode);
        }
        public void CloseTargetNamespaceConsole(ClosingMode closingMode)
        {
            _CloseConsole(A4MTargetNamespaceConsoleModel, closingMode);
        }
        /// <summary>
        /// Apart from closing the console, drops the worker that builds the source MAPI profile
        /// list. Setting the field to null makes IsSourceMapiProfileListLoading report false. The
        /// counter is decremented on every call, whether or not a worker existed.
        /// </summary>
        public void CloseSourceMapiProfileConsole(ClosingMode closingMode)
        {
            _CloseConsole(A4MSourceMapiProfileConsoleModel, closingMode);
            // The null-conditional call lets this run when no worker was ever created.
            _BackgroundWorker_BuildSourceMapiProfileList?.Dispose();
            _BackgroundWorker_BuildSourceMapiProfileList = null;
            _backgroundWorker_BuildSourceMapiProfileList_Counter--;
        }
        public void CloseTargetMapiProfileConsole(ClosingMode closingMode)
        {
            _CloseConsole(A4MTargetMapiProfileConsoleModel, closingMode);
            // No need to dispose since it is re-usable.
        }
        /// <summary>
        /// Same pattern as the source MAPI profile case: close the console, dispose and clear the
        /// store-list worker, and decrement its counter.
        /// </summary>
        public void CloseSourceMapiStoreConsole(ClosingMode closingMode)
        {
            _CloseConsole(A4MSourceMapiStoreConsoleModel, closingMode);
            _BackgroundWorker_BuildSourceMapiStoreList?.Dispose();
            _BackgroundWorker_BuildSourceMapiStoreList = null;
            _backgroundWorker_BuildSourceMapiStoreList_Counter--;
        }
        public void CloseTargetMapiStoreConsole(ClosingMode closingMode)
        {
            _CloseConsole(A4MTargetMapiStoreConsoleModel, closingMode);
            // No need to dispose since it is re-usable.
        }
        #endregion

        #region Source Objects Selection.

        #region Source Folder Tree.
        /// <summary>
        /// The setter compares list references, not contents. Adding or removing items in the
        /// current list raises no notification; a new list instance must be assigned for bindings
        /// to refresh.
        /// </summary>
        public List<FolderTree_VM> SourceFolderTreeView {
            get
            {
                return _sourceFolderTreeView;
            }
            set
            {
                if (_sourceFolderTreeView != value)
                {
                    _sourceFolderTreeView = value;
                    NotifyPropertyChanged("SourceFolderTreeView");
                }
            }
        }

        #region TargetFolderTreeView.
        /// <summary>
        /// Target counterpart of SourceFolderTreeView, with the same reference-equality rule for
        /// change notification.
        /// </summary>
        public List<FolderTree_VM> TargetFolderTreeView {
            get
            {
                return _targetFolderTreeView;
            }
            set
            {
                if (_targetFolderTreeView != value)
                {
                    _targetFolderTreeView = value;
                    NotifyPropertyChanged("TargetFolderTreeView");
                }
            }
        }
        #endregion

        /// <summary>
        /// String property with change notification, bound by the view.
        /// </summary>
        public string DummySubfolder
        {
            get
            {
                return _dummySubfolder;
            }
            set
            {
                if (_dummySubfolder!=value)
                {
                    _dummySubfolder = value;
                    NotifyPropertyChanged("DummySubfolder");
                }
            }
        }
        /// <summary>
        /// Computed on every read from the current worker field. There is no backing field and no
        /// notification from here, so bindings only see a new value when something else raises a
        /// change for this name. Because Run_BackgroundWorker_BuildSourceFolderTree replaces the
        /// field, this reflects only the newest worker.
        /// </summary>
        public bool IsSourceFolderTreeLoading {
            get
            {
                return (_BackgroundWorker_BuildSourceFolderTree != null && _BackgroundWorker_BuildSourceFolderTree.IsBusy);
            }
        }
        #endregion

        #region Source MAPI Profile.
        /// <summary>
        /// True only while a source MAPI profile worker exists and is busy.
        /// CloseSourceMapiProfileConsole nulls the field, which makes this false.
        /// </summary>
        public bool IsSourceMapiProfileListLoading {
            get
            {
                return (_BackgroundWorker_BuildSourceMapiProfileList != null && _BackgroundWorker_BuildSourceMapiProfileList.IsBusy);
            }
        }
        #endregion

        #region Target MAPI Profile.
        /// <summary>
        /// True only while the target MAPI profile worker exists and is busy.
        /// </summary>
        public bool IsTargetMapiProfileListLoading {
            get
            {
                return (_BackgroundWorker_BuildTargetMapiProfileList != null && _BackgroundWorker_BuildTargetMapiProfileList.IsBusy);
            }
        }
        #endregion

        #region Source MAPI Store.
        /// <summary>
        /// True only while a source MAPI store worker exists and is busy.
        /// CloseSourceMapiStoreConsole clears the field.
        /// </summary>
        public bool IsSourceMapiStoreListLoading {
            get
            {
                return (_BackgroundWorker_BuildSourceMapiStoreList != null && _BackgroundWorker_BuildSourceMapiStoreList.IsBusy);
            }
        }
        #endregion

        #region Target MAPI Store.
        /// <summary>
        /// True only while the target MAPI store worker exists and is busy.
        /// </summary>
        public bool IsTargetMapiStoreListLoading {
            get
            {
                return (_BackgroundWorker_BuildTargetMapiStoreList != null && _BackgroundWorker_BuildTargetMapiStoreList.IsBusy);
            }
        }
        #endregion

        #region Source IMAP Token File.
        /// <summary>
        /// Enable flag for the source IMAP token file edit link. It is written by
        /// Update_EditSourceImapTokenFileLink rather than bound two-way.
        /// </summary>
        public bool EnableEditSourceIMAPTokenFileLink {
            get
            {
                return _enableEditSourceIMAPTokenFileLink;
            }
            set
            {
                if (_enableEditSourceIMAPTokenFileLink!=value)
                {
                    _enableEditSourceIMAPTokenFileLink = value;
                    NotifyPropertyChanged("EnableEditSourceIMAPTokenFileLink");
                }
            }
        }
        #endregion
        #region Source MAPI Profile.
        /// <summary>
        /// Enable flag for reloading source MAPI profiles, recomputed by
        /// Update_ReloadSourceMapiProfileLink.
        /// </summary>
        public bool EnableReloadSourceMapiProfileLink {
            get
            {
                return _enableReloadSourceMapiProfileLink;
            }
            set
            {
                if (_enableReloadSourceMapiProfileLink!=value)
                {
                    _enableReloadSourceMapiProfileLink = value;
                    NotifyPropertyChanged("EnableReloadSourceMapiProfileLink");
                }
            }
        }
        #endregion
        #region Source MAPI Store.
        /// <summary>
        /// Enable flag for reloading source MAPI stores, recomputed by
        /// Update_ReloadSourceMapiStoreLink.
        /// </summary>
        public bool EnableReloadSourceMapiStoreLink {
            get
            {
                return _enableReloadSourceMapiStoreLink;
            }
            set
            {
                if (_enableReloadSourceMapiStoreLink!=value)
                {
                    _enableReloadSourceMapiStoreLink = value;
                    NotifyPropertyChanged("EnableReloadSourceMapiStoreLink");
                }
            }
        }
        #endregion
        #region Target IMAP Token File.
        /// <summary>
        /// Enable flag for the target IMAP token file edit link, recomputed by
        /// Update_EditTargetImapTokenFileLink.
        /// </summary>
        public bool EnableEditTargetIMAPTokenFileLink {
            get
            {
                return _enableEditTargetIMAPTokenFileLink;
            }
            set
            {
                if (_enableEditTargetIMAPTokenFileLink!=value)
                {
                    _enableEditTargetIMAPTokenFileLink = value;
                    NotifyPropertyChanged("EnableEditTargetIMAPTokenFileLink");
                }
            }
        }
        #endregion
        #region Target MAPI Profile.
        /// <summary>
        /// Enable flag for reloading target MAPI profiles.
        /// </summary>
        public bool EnableReloadTargetMapiProfileLink {
            get
            {
                return _enableReloadTargetMapiProfileLink;
            }
            set
            {
                if (_enableReloadTargetMapiProfileLink!=value)
                {
                    _enableReloadTargetMapiProfileLink = value;
                    NotifyPropertyChanged("EnableReloadTargetMapiProfileLink");
                }
            }
        }
        #endregion
        #region Target MAPI Store.
        /// <summary>
        /// Enable flag for reloading target MAPI stores.
        /// </summary>
        public bool EnableReloadTargetMapiStoreLink {
            get
            {
                return _enableReloadTargetMapiStoreLink;
            }
            set
            {
                if (_enableReloadTargetMapiStoreLink!=value)
                {
                    _enableReloadTargetMapiStoreLink = value;
                    NotifyPropertyChanged("EnableReloadTargetMapiStoreLink");
                }
            }
        }
        #endregion
        #region ExportSourceFolderTreeLink.
        /// <summary>
        /// Enable flag for exporting the source folder tree. Its rules are in
        /// Update_ExportSourceFolderTreeLink.
        /// </summary>
        public bool EnableExportSourceFolderTreeLink {
            get
            {
                return _enableExportSourceFolderTreeLink;
            }
            set
            {
                if (_enableExportSourceFolderTreeLink != value)
                {
                    _enableExportSourceFolderTreeLink = value;
                    NotifyPropertyChanged("EnableExportSourceFolderTreeLink");
                }
            }
        }
        #endregion
        #region ReloadSourceFolderTreeLink.
        /// <summary>
        /// Enable flag for reloading the source folder tree. Its rules are in
        /// Update_ReloadSourceFolderTreeLink.
        /// </summary>
        public bool EnableReloadSourceFolderTreeLink {
            get
            {
                return _enableReloadSourceFolderTreeLink;
            }
            set
            {
                if (_enableReloadSourceFolderTreeLink != value)
                {
                    _enableReloadSourceFolderTreeLink = value;
                    NotifyPropertyChanged("EnableReloadSourceFolderTreeLink");
                }
            }
        }
        #endregion
        #region ShowHideEmptyFoldersLink.
        /// <summary>
        /// Enable flag for the show/hide empty folders link. It depends on a count of empty folder
        /// items computed in Update_ShowHideEmptyFoldersLink.
        /// </summary>
        public bool EnableShowHideEmptyFoldersLink {
            get
            {
                return _enableShowHideEmptyFoldersLink;
            }
            set
            {
                if (_enableShowHideEmptyFoldersLink != value)
                {
                    _enableShowHideEmptyFoldersLink = value;
                    NotifyPropertyChanged("EnableShowHideEmptyFoldersLink");
                }
            }
        }
        #endregion
        #region FolderSearchClearLink.
        /// <summary>
        /// Enable flag for clearing the folder search. It is always set together with the validate
        /// flag below.
        /// </summary>
        public bool EnableFolderSearchClearLink {
            get
            {
                return _enableFolderSearchClearLink;
            }
            set
            {
                if (_enableFolderSearchClearLink != value)
                {
                    _enableFolderSearchClearLink = value;
                    NotifyPropertyChanged("EnableFolderSearchClearLink");
                }
            }
        }
        #endregion
        #region FolderSearchValidateLink.
        public bool EnableFolderSearchValidateLink {
            get
            {
                return _enableFolderSearchValidateLink;
            }
            set
            {
                if (_enableFolderSearchValidateLink != value)
                {
                    _enableFolderSearchValidateLink = value;
                    NotifyPropertyChanged("EnableFolderSearchValidateLink");
                }
            }
        }
        /// <summary>
        /// Both folder search links get the same value. They are false while a console runs or
        /// while FolderSearchCriteria is exactly "". Otherwise they are true unless
        /// forceDisableValidateLink is set, which despite its name also turns off the Clear link.
        /// Example: console idle, criteria "abc", force false gives both true; the same with force
        /// true gives both false.
        /// </summary>
        public void Update_EnableFolderSearchLinks(bool forceDisableValidateLink = false)
        {
            bool enabled;
            enabled = !IsConsoleRunning;
            if (!enabled)
            {
                EnableFolderSearchClearLink = false;
                EnableFolderSearchValidateLink = false;
            }
            else
            {
                // Only an exactly empty string counts as no criteria, so whitespace-only text
                // still enables the links.
                if (SessionSettings.FolderSearchCriteria == "")
                {
                    EnableFolderSearchClearLink = false;
                    EnableFolderSearchValidateLink = false;
                }
                else
                {
                    // enabled is always true on this branch, so the outcome depends only on
                    // forceDisableValidateLink.
                    EnableFolderSearchClearLink = !forceDisableValidateLink && enabled;
                    EnableFolderSearchValidateLink = !forceDisableValidateLink && enabled;
                }
            }
        }
        #endregion
        #region ItemSearchClearLink.
        /// <summary>
        /// Enable flag for clearing the item search, set together with
        /// EnableItemSearchValidateLink.
        /// </summary>
        public bool EnableItemSearchClearLink {
            get
            {
                return _enableItemSearchClearLink;
            }
            set
            {
                if (_enableItemSearchClearLink != value)
                {
                    _enableItemSearchClearLink = value;
                    NotifyPropertyChanged("EnableItemSearchClearLink");
                }
            }
        }
        #endregion
        #region ItemSearchValidateLink.
        public bool EnableItemSearchValidateLink {
            get
            {
                return _enableItemSearchValidateLink;
            }
            set
            {
                if (_enableItemSearchValidateLink != value)
                {
                    _enableItemSearchValidateLink = value;
                    NotifyPropertyChanged("EnableItemSearchValidateLink");
                }
            }
        }
        /// <summary>
        /// Mirror of Update_EnableFolderSearchLinks for ItemSearchCriteria, with the same rules. A
        /// running console or an exactly empty criteria string disables both links, and
        /// forceDisableValidateLink disables both as well.
        /// </summary>
        public void Update_EnableItemSearchLinks(bool forceDisableValidateLink = false)
        {
            bool enabled;
            enabled = !IsConsoleRunning;
            if (!enabled)
            {
                EnableItemSearchClearLink = false;
                EnableItemSearchValidateLink = false;
            }
            else
            {
                if (SessionSettings.ItemSearchCriteria == "")
                {
                    EnableItemSearchClearLink = false;
                    EnableItemSearchValidateLink = false;
                }
                else
                {
                    EnableItemSearchClearLink = !forceDisableValidateLink && enabled;
                    EnableItemSearchValidateLink = !forceDisableValidateLink && enabled;
                }
            }
        }
        #endregion
        #endregion

        #region Source/Target Objects Selection.

        #region Source IMAP Token File.
        /// <summary>
        /// Reads the selected index of the source IMAP address combo box directly from the settings
        /// page, so it reflects the live selection rather than saved settings. Index 0 disables the
        /// edit link, as does a running console.
        /// </summary>
        public void Update_EditSourceImapTokenFileLink()
        {
            if (IsConsoleRunning)
            {
                EnableEditSourceIMAPTokenFileLink = false;
            }
            else
            {
                EnableEditSourceIMAPTokenFileLink = (_mainWindow_VM.SessionSettingsPage.cbxSourceImapAddress.SelectedIndex != 0);
            }
        }
        #endregion

        #region Target IMAP Token File.
        /// <summary>
        /// Target counterpart: the edit link is enabled only when no console is running and
        /// cbxTargetImapAddress has an index other than 0.
        /// </summary>
        public void Update_EditTargetImapTokenFileLink()
        {
            if (IsConsoleRunning)
            {
                EnableEditTargetIMAPTokenFileLink = false;
            }
            else
            {
                EnableEditTargetIMAPTokenFileLink = (_mainWindow_VM.SessionSettingsPage.cbxTargetImapAddress.SelectedIndex != 0);
            }
        }
        #endregion

        #region Source MAPI Profile.
        /// <summary>
        /// Reloading source MAPI profiles is offered only after they have been loaded once and
        /// while no console runs.
        /// </summary>
        public void Update_ReloadSourceMapiProfileLink()
        {
            if (IsConsoleRunning)
            {
                EnableReloadSourceMapiProfileLink = false;
            }
            else
            {
                EnableReloadSourceMapiProfileLink = IsSourceMapiProfilesLoaded;
            }
        }
        #endregion
        #region Source MAPI Store.
        /// <summary>
        /// Same rule for source MAPI stores, driven by IsSourceMapiStoresLoaded.
        /// </summary>
        public void Update_ReloadSourceMapiStoreLink()
        {
            if (IsConsoleRunning)
            {
                EnableReloadSourceMapiStoreLink = false;
            }
            else
            {
                EnableReloadSourceMapiStoreLink = IsSourceMapiStoresLoaded;
            }
        }
        #endregion
        #region Target MAPI Profile.
        /// <summary>
        /// Same rule for target MAPI profiles, driven by IsTargetMapiProfilesLoaded.
        /// </summary>
        public void Update_ReloadTargetMapiProfileLink()
        {
            if (IsConsoleRunning)
            {
                EnableReloadTargetMapiProfileLink = false;
            }
            else
            {
                EnableReloadTargetMapiProfileLink = IsTargetMapiProfilesLoaded;
            }
        }
        #endregion
        #region Target MAPI Store.
        /// <summary>
        /// Same rule for target MAPI stores, driven by IsTargetMapiStoresLoaded.
        /// </summary>
        public void Update_ReloadTargetMapiStoreLink()
        {
            if (IsConsoleRunning)
            {
                EnableReloadTargetMapiStoreLink = false;
            }
            else
            {
                EnableReloadTargetMapiStoreLink = IsTargetMapiStoresLoaded;
            }
        }
        #endregion

        /// <summary>
        /// Recomputes every link enable flag in one pass, typically after the console state or
        /// settings change. keepPstTargetMailLocation goes to both PST password updates, making
        /// them use stored settings instead of the page's live text. The two search updates are
        /// called with false, so they never force their links off here.
        /// </summary>
        public void Update_StatusLinks(bool keepPstTargetMailLocation = false)
        {
            Update_EditSourceImapTokenFileLink();
            Update_ReloadSourceMapiProfileLink();
            Update_ReloadSourceMapiStoreLink();
            Update_ExportSourceFolderTreeLink();
            Update_ReloadSourceFolderTreeLink();
            Update_ShowHideEmptyFoldersLink();
            Update_PasswordSourcePstFileLink(keepPstTargetMailLocation);
            Update_EditTargetImapTokenFileLink();
            Update_SelectTargetMailLocationLink();
            // The cloud attachment location link has no separate Update_ method; it depends only
            // on whether a console is running.
            EnableSelectTargetCloudAttachmentLocationLink = !IsConsoleRunning;
            Update_ReloadTargetMapiProfileLink();
            Update_ReloadTargetMapiStoreLink();
            Update_PasswordTargetPstFileLink(keepPstTargetMailLocation);
            Update_EnableFolderSearchLinks(false);
            Update_EnableItemSearchLinks(false);
            Update_ShowHyperlinkProgressLogFilePath();
            Update_ShowHyperlinkErrorLogFilePath();
        }
        #region Source Folder Tree.
        #region Messages.
        /// <summary>
        /// Runs under the same lock as ShowSourceFolderTreeMessage, so a show and a hide from
        /// different threads cannot interleave and leave the message and dummy tree half updated.
        /// ShowSourceFolderTreeError is not reset here, so it keeps its last value until the next
        /// show.
        /// </summary>
        public void HideSourceFolderTreeMessage()
        {
            lock (LockShowHideSourceFolderTreeMessage)
            {
                SourceFolderTreeMessage = "";
                SourceFolderTreeMessageVisibility = Visibility.Collapsed;
                SourceFolderTreeMessageZIndex = 0;
                DummySourceFolderTreeVisibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Sets the text, the error flag, visibility and a ZIndex of 1 (against 0 when hidden), and
        /// shows the dummy tree, all under LockShowHideSourceFolderTreeMessage.
        /// </summary>
        public void ShowSourceFolderTreeMessage(string message, bool isError = false)
        {
            lock (LockShowHideSourceFolderTreeMessage)
            {
                SourceFolderTreeMessage = message;
                ShowSourceFolderTreeError = isError;
                SourceFolderTreeMessageVisibility = Visibility.Visible;
                SourceFolderTreeMessageZIndex = 1;
                DummySourceFolderTreeVisibility = Visibility.Visible;
            }
        }
        #endregion

        #region Export Source Folder Tree.
        /// <summary>
        /// Decision chain for the export link, where each step can only switch it off. A running
        /// console, a MAPI source format, or CheckIfFolderTreeCanBeLoaded returning false disables
        /// it. Otherwise it needs a loaded tree with no load error.
        /// </summary>
        public void Update_ExportSourceFolderTreeLink()
        {
            if (IsConsoleRunning)
            {
                EnableExportSourceFolderTreeLink = false;
            }
            else
            {
                if (SessionSettings.SourceMailFormat == MailFormat.MAPI)
                {
                    EnableExportSourceFolderTreeLink = false;
                }
                else
                {
                    if (!CheckIfFolderTreeCanBeLoaded())
                    {
                        EnableExportSourceFolderTreeLink = false;
                    }
                    else
                    {
                        EnableExportSourceFolderTreeLink = IsSourceFolderTreeLoaded && !HasSourceFolderTreeError;
                    }
                }
            }
        }
        #endregion
        #region Reload Source Folder Tree.
        /// <summary>
        /// Same chain as the export link, except the final step needs only IsSourceFolderTreeLoaded
        /// and ignores HasSourceFolderTreeError. That leaves reload available after a load that
        /// ended in error.
        /// </summary>
        public void Update_ReloadSourceFolderTreeLink()
        {
            if (IsConsoleRunning)
            {
                EnableReloadSourceFolderTreeLink = false;
            }
            else
            {
                if (SessionSettings.SourceMailFormat == MailFormat.MAPI)
                {
                    EnableReloadSourceFolderTreeLink = false;
                }
                else
                {
                    if (!CheckIfFolderTreeCanBeLoaded())
                    {
                        EnableReloadSourceFolderTreeLink=false;
                    }
                    else
                    {
                        EnableReloadSourceFolderTreeLink=IsSourceFolderTreeLoaded;
                    }
                }
            }
        }
        #endregion
        #region ShowHideEmptyFoldersLink.
        /// <summary>
        /// The empty-item count is computed before enable is checked, so it runs even when the link
        /// ends up disabled. Only element 0 of the list is examined. If it is not a root and has
        /// CumulativeSize 0 it counts itself (count starts at 1), and
        /// ManageFolderTree.CountEmptyFolderTreeItems then adds to the same counter through ref.
        /// </summary>
        public void Update_ShowHideEmptyFoldersLink(bool enable = true)
        {
            int countEmptyFolderTreeItems = 0;
            if (_sourceFolderTreeView.Count > 0)
            {
                if ((_sourceFolderTreeView[0].CumulativeSize == 0) && (!_sourceFolderTreeView[0].IsRoot))
                {
                    countEmptyFolderTreeItems++;
                }
                ManageFolderTree.CountEmptyFolderTreeItems(_sourceFolderTreeView[0], ref countEmptyFolderTreeItems);
            }
            // A caller can pass enable = false to force the link off no matter what the tree
            // holds; a running console has the same effect.
            enable = enable && !IsConsoleRunning;
            if (!enable)
            {
                EnableShowHideEmptyFoldersLink = false;
                return;
            }
            else
            {
                // Example: tree loaded, no error, count 3 gives true; count 0 gives false, since
                // there is nothing to show or hide.
                EnableShowHideEmptyFoldersLink = IsSourceFolderTreeLoaded && !HasSourceFolderTreeError && countEmptyFolderTreeItems>0;
            }
        }
        #endregion
        #endregion

        #region Target Folder Tree.
        #region Messages.
        /// <summary>
        /// Clears the target tree message. Unlike the source variant, this takes no lock and has no
        /// dummy tree to toggle.
        /// </summary>
        public void HideTargetFolderTreeMessage()
        {
            TargetFolderTreeMessage = "";
            TargetFolderTreeMessageVisibility = Visibility.Collapsed;
            TargetFolderTreeMessageZIndex = 0;
        }
        /// <summary>
        /// Shows a target tree message with a ZIndex of 1 and records whether it is an error.
        /// ShowTargetFolderTreeError keeps that value after HideTargetFolderTreeMessage.
        /// </summary>
        public void ShowTargetFolderTreeMessage(string message, bool isError = false)
        {
            TargetFolderTreeMessage = message;
            ShowTargetFolderTreeError = isError;
            TargetFolderTreeMessageVisibility = Visibility.Visible;
            TargetFolderTreeMessageZIndex = 1;
        }
        #endregion
        #endregion
        #region SelectTargetMailLocationLink.
        /// <summary>
        /// Enable flag for choosing the target mail location, computed by
        /// Update_SelectTargetMailLocationLink.
        /// </summary>
        public bool EnableSelectTargetMailLocationLink {
            get
            {
                return _enableSelectTargetMailLocationLink;
            }
            set
            {
                if (_enableSelectTargetMailLocationLink != value)
                {
                    _enableSelectTargetMailLocationLink = value;
                    NotifyPropertyChanged("EnableSelectTargetMailLocationLink");
                }
            }
        }
        #endregion

        /// <summary>
        /// Each prerequisite check below returns early with false. The link is enabled only when no
        /// console runs, the target format is not MAPI, and every file the format requires is set.
        /// </summary>
        public void Update_SelectTargetMailLocationLink()
        {
            bool enabled;
            enabled = !IsConsoleRunning;
            if (!enabled)
            {
                EnableSelectTargetMailLocationLink = false;
            }
            else
            {
                if (SessionSettings.TargetMailFormat == MailFormat.MAPI)
                {
                    EnableSelectTargetMailLocationLink = false;
                }
                else
                {
                    // For formats that need an OAuth token file, the literal "(None)" in
                    // TargetOAuthTokenFullFileName means no file is chosen and disables the link.
                    if (MailFormatHelper.NeedsOAuthTokenFile(SessionSettings.TargetMailFormat))
                    {
                        if (SessionSettings.TargetOAuthTokenFullFileName == "(None)")
                        {
                            EnableSelectTargetMailLocationLink = false;
                            return;
                        }
                    }
                    // Same sentinel rule for formats that need an IMAP file. Example:
                    // TargetImapFullFileName == "(None)" disables the link even when every other
                    // check would pass.
                    if (MailFormatHelper.NeedsImapFile(SessionSettings.TargetMailFormat))
                    {
                        if (SessionSettings.TargetImapFullFileName == "(None)")
                        {
                            EnableSelectTargetMailLocationLink = false;
                            return;
                        }
                    }
                    // For PST formats the saved path must be non-empty and exist on disk.
                    // File.Exists queries the file system on every call and returns false for
                    // paths it cannot access.
                    if (MailFormatHelper.IsPstFormat(SessionSettings.TargetMailFormat))
                    {
                        if (SessionSettings.TargetPstFile == "" || !System.IO.File.Exists(SessionSettings.TargetPstFile))
                        {
                            EnableSelectTargetMailLocationLink = false;
                            return;
                        }
                    }
                    // Reached only after every check has passed, and enabled is always true at
                    // this point.
                    EnableSelectTargetMailLocationLink = enabled;
                }
            }
        }
        #region PasswordSourcePstFileLink.
        /// <summary>
        /// Enable flag for the source PST password link, computed by
        /// Update_PasswordSourcePstFileLink.
        /// </summary>
        public bool EnablePasswordSourcePstFileLink {
            get
            {
                return _enablePasswordSourcePstFileLink;
            }
            set
            {
                if (_enablePasswordSourcePstFileLink != value)
                {
                    _enablePasswordSourcePstFileLink = value;
                    NotifyPropertyChanged("EnablePasswordSourcePstFileLink");
                }
            }
        }
        #endregion
        /// <summary>
        /// keepSourceMailLocation picks between the saved SourceMailLocation and the unsaved text
        /// currently on the settings page. The live text is read before the console check, so the
        /// page is accessed even when the result is forced false. Update_StatusLinks passes its
        /// keepPstTargetMailLocation value here.
        /// </summary>
        public void Update_PasswordSourcePstFileLink(bool keepSourceMailLocation = false)
        {
            bool enabled;
            enabled = !IsConsoleRunning;
            string sourceMailLocation = keepSourceMailLocation ? _sessionSettings.SourceMailLocation : _mainWindow_VM.SessionSettingsPage.GetLiveText_SourceMailLocation();
            if (!enabled)
            {
                EnablePasswordSourcePstFileLink = false;
            }
            else
            {
                // The source location must name an existing file, so a path that is typed but does
                // not yet exist keeps the link off.
                if (sourceMailLocation == "" || !System.IO.File.Exists(sourceMailLocation))
                {
                    EnablePasswordSourcePstFileLink = false;
                }
                else
                {
                    // A PST source with the Outlook option turned off disables the link when the
                    // main window reports that option as available. If the option is unavailable,
                    // or the format is not PST, the link follows the checks above.
                    if (SessionSettings.SourceMailFormat == MailFormat.PST && !SessionSettings.SourceHasOutlookOption && _mainWindow_VM.IsPstSourceOutlookOptionAvailable)
                    {
                        EnablePasswordSourcePstFileLink = false;
                    }
                    else
                    {
                        EnablePasswordSourcePstFileLink = enabled;
                    }
                }
            }
        }
        #region PasswordTargetPstFileLink.
        /// <summary>
        /// Enable flag for the target PST password link, computed by
        /// Update_PasswordTargetPstFileLink.
        /// </summary>
        public bool EnablePasswordTargetPstFileLink {
            get
            {
                return _enablePasswordTargetPstFileLink;
            }
            set
            {
                if (_enablePasswordTargetPstFileLink != value)
                {
                    _enablePasswordTargetPstFileLink = value;
                    NotifyPropertyChanged("EnablePasswordTargetPstFileLink");
                }
            }
        }
        #endregion
        /// <summary>
        /// Like the source version, but the target path only has to be non-empty; there is no
        /// File.Exists check. keepTargetPstFile picks the saved TargetPstFile over the live page
        /// text.
        /// </summary>
        public void Update_PasswordTargetPstFileLink(bool keepTargetPstFile = false)
        {
            bool enabled;
            enabled = !IsConsoleRunning;
            string targetPstFile = keepTargetPstFile ? _sessionSettings.TargetPstFile : _mainWindow_VM.SessionSettingsPage.GetLiveText_TargetPstFile();
            if (!enabled)
            {
                EnablePasswordTargetPstFileLink = false;
            }
            else
            {
                if (targetPstFile == "")
                {
                    EnablePasswordTargetPstFileLink = false;
                }
                else
                {
                    // Same Outlook option rule as the source side: a PST target without the
                    // Outlook option is disabled when IsPstTargetOutlookOptionAvailable is true.
                    if (SessionSettings.TargetMailFormat == MailFormat.PST && !SessionSettings.TargetHasOutlookOption && _mainWindow_VM.IsPstTargetOutlookOptionAvailable)
                    {
                        EnablePasswordTargetPstFileLink = false;
                    }
                    else
                    {
                        EnablePasswordTargetPstFileLink = enabled;
                    }
                }
            }
        }
        #endregion

        #region Background Processes.
        /// <summary>
        /// Each call starts a new ExBackgroundWorker that saves the session INI file. A busy
        /// previous worker only gets StopProcess set; it is not awaited. The field then holds the
        /// new instance, so the old worker can still be running while the new one starts.
        /// </summary>
        public void Run_BackgroundWorker_SaveSessionIniFile()
        {
            if (_BackgroundWorker_SaveSessionIniFile == null)
            {
                _BackgroundWorker_SaveSessionIniFile = new ExBackgroundWorker();
                _BackgroundWorker_SaveSessionIniFile.DoWork += _BackgroundWorker_SaveSessionIniFile_DoWork;
                _BackgroundWorker_SaveSessionIniFile.RunWorkerAsync();
            }
            else
            {
                if (_BackgroundWorker_SaveSessionIniFile.IsBusy)
                {
                    _BackgroundWorker_SaveSessionIniFile.StopProcess = true;
                }
                _BackgroundWorker_SaveSessionIniFile = new ExBackgroundWorker();
                _BackgroundWorker_SaveSessionIniFile.DoWork += _BackgroundWorker_SaveSessionIniFile_DoWork;
                _BackgroundWorker_SaveSessionIniFile.RunWorkerAsync();
            }
        }
        /// <summary>
        /// BackgroundWorker raises DoWork on a thread-pool thread, so SaveSessionIniFile runs off
        /// the UI thread here.
        /// </summary>
        private void _BackgroundWorker_SaveSessionIniFile_DoWork(object sender, DoWorkEventArgs e)
        {
            SaveSessionIniFile(false, false);
        }

        /// <summary>
        /// CanProcess is captured once when the worker is created, from the filter expander state
        /// and a non-MAPI source format. Later changes to either do not reach a running worker.
        /// Reading IsExpanded on a WPF control requires the thread that owns the page, so this
        /// method has to be called from the UI thread.
        /// </summary>
        public void Run_BackgroundWorker_BuildSourceFolderTree()
        {
            if (_BackgroundWorker_BuildSourceFolderTree == null)
            {
                _BackgroundWorker_BuildSourceFolderTree = new ExBackgroundWorker()
                {
                    CanProcess = (_mainWindow_VM.SessionSettingsPage.expanderFilterSettings.IsExpanded && SessionSettings.SourceMailFormat!=MailFormat.MAPI)
                };
                _BackgroundWorker_BuildSourceFolderTree.DoWork += _BackgroundWorker_BuildSourceFolderTree_DoWork;
                _BackgroundWorker_BuildSourceFolderTree.RunWorkerAsync();
            }
            else
            {
                // Any previous worker is flagged and replaced rather than reused, since a
                // BackgroundWorker that is still busy cannot be started again.
                if (_BackgroundWorker_BuildSourceFolderTree.IsBusy)
                {
                    _BackgroundWorker_BuildSourceFolderTree.StopProcess = true;
                }
                _BackgroundWorker_BuildSourceFolderTree = new ExBackgroundWorker()
                {
                    CanProcess = (_mainWindow_VM.SessionSettingsPage.expanderFilterSettings.IsExpanded && SessionSettings.SourceMailFormat != MailFormat.MAPI)
                };
                _BackgroundWorker_BuildSourceFolderTree.DoWork += _BackgroundWorker_BuildSourceFolderTree_DoWork;
                _BackgroundWorker_BuildSourceFolderTree.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Passes the worker that raised the event, not the field. A build therefore keeps using
        /// its own instance, with its own StopProcess and CanProcess, even after a newer Run_ call
        /// has replaced the field.
        /// </summary>
        private void _BackgroundWorker_BuildSourceFolderTree_DoWork(object sender, DoWorkEventArgs e)
        {
            ExBackgroundWorker worker = sender as ExBackgroundWorker;
            _BuildSourceFolderTree(ref worker);
        }

        /// <summary>
        /// Target counterpart of the source tree builder. CanProcess comes from the target settings
        /// expander and a non-MAPI target format, and the same UI-thread requirement applies.
        /// </summary>
        public void Run_BackgroundWorker_BuildTargetFolderTree()
        {
            if (_BackgroundWorker_BuildTargetFolderTree == null)
            {
                _BackgroundWorker_BuildTargetFolderTree = new ExBackgroundWorker()
                {
                    CanProcess = (_mainWindow_VM.SessionSettingsPage.expanderTargetSettings.IsExpanded && SessionSettings.TargetMailFormat != MailFormat.MAPI)
                };
                _BackgroundWorker_BuildTargetFolderTree.DoWork += _BackgroundWorker_BuildTargetFolderTree_DoWork;
                _BackgroundWorker_BuildTargetFolderTree.RunWorkerAsync();
            }
            else
            {
                if (_BackgroundWorker_BuildTargetFolderTree.IsBusy)
                {
                    _BackgroundWorker_BuildTargetFolderTree.StopProcess = true;
                }
                _BackgroundWorker_BuildTargetFolderTree = new ExBackgroundWorker()
                {
                    CanProcess = (_mainWindow_VM.SessionSettingsPage.expanderTargetSettings.IsExpanded && SessionSettings.TargetMailFormat != MailFormat.MAPI)
                };
                _BackgroundWorker_BuildTargetFolderTree.DoWork += _BackgroundWorker_BuildTargetFolderTree_DoWork;
                _BackgroundWorker_BuildTargetFolderTree.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Hands the raising worker to _BuildTargetFolderTree, for the same reason as the source
        /// version.
        /// </summary>
        private void _BackgroundWorker_BuildTargetFolderTree_DoWork(object sender, DoWorkEventArgs e)
        {
            ExBackgroundWorker worker = sender as ExBackgroundWorker;
            _BuildTargetFolderTree(ref worker);
        }

        /// <summary>
        /// Subscribing and starting are paired with
        /// _DispatcherTimer_ShowMessageLoadingFolderTree_Stop, which stops the timer and removes
        /// the same handler.
        /// </summary>
        public void _DispatcherTimer_ShowMessageLoadingFolderTree_Start()
        {
            _dispatcherTimer_ShowMessageLoadingFolderTree.Tick += _DispatcherTimer_ShowMessageLoadingFolderTree_Tick;
            _dispatcherTimer_ShowMessageLoadingFolderTree.Start();
        }
        private void _DispatcherTimer_ShowMessageLoadingFolderTree_Stop()
        {
            _dispatcherTimer_ShowMessageLoadingFolderTree.Stop();
            _dispatcherTimer_ShowMessageLoadingFolderTree.Tick -= _DispatcherTimer_ShowMessageLoadingFolderTree_Tick;
        }
        /// <summary>
        /// One-shot tick: the timer is stopped and unsubscribed first, so the message is posted
        /// once per Start. Application.Current can be null during shutdown, and the
        /// null-conditional call then skips the update. Any exception from the dispatched work is
        /// swallowed.
        /// </summary>
        private void _DispatcherTimer_ShowMessageLoadingFolderTree_Tick(object sender, EventArgs e)
        {
            _DispatcherTimer_ShowMessageLoadingFolderTree_Stop();
            try
            {
                Application.Current?.Dispatcher.Invoke(new Action(() =>
                {
                    string message;
                    // Thunderbird sources use a different localized string. A missing resource
                    // falls back to "", which still shows the message panel, just with empty text.
                    if (SessionSettings.SourceMailFormat != MailFormat.Thunderbird)
                    {
                        message = App.Localized["strLoadingFolderTree"] ?? "";
                    }
                    else
                    {
                        message = App.Localized["strLoadingFolderTree_2"] ?? "";
                    }
                    ShowSourceFolderTreeMessage(message, false);
                }));
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
