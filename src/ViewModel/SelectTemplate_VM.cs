/*
 * Builds the session template list for a dialog that either picks or deletes templates.
 * LoadTemplates gathers settings files from the user template folder and, outside delete mode, the
 * install template folder, merges them by name ignoring case with the user copy winning, and sorts
 * them in natural order into _allTemplates. ApplyTemplateFilter then copies those items into a
 * fresh Templates collection, optionally keeping only user templates, hooks each item's check
 * state so HasCheckedTemplates stays current, and clears the selection. RemoveTemplateFile deletes
 * a user template's file and drops the item from both lists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SyviZa.ViewModel
{
    public class TemplateItem : MVVM.Base_VM
    {
        private bool _isChecked;
        public string Name { get; set; }
        public string FullPath { get; set; }
        public bool IsUserTemplate { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    NotifyPropertyChanged("IsChecked");
                }
            }
        }
        /// <summary>
        /// For install templates exactly one of the two icon flags is true, chosen by
        /// App.SeparateSessionTemplateDeleteEnabled; for user templates both are false. Neither
        /// raises a change notification.
        /// </summary>
        public bool ShowSystemLockIcon => !IsUserTemplate && !App.SeparateSessionTemplateDeleteEnabled;
        public bool ShowSystemPlainIcon => !IsUserTemplate && App.SeparateSessionTemplateDeleteEnabled;
    }

    public class SelectTemplate_VM : MVVM.Base_VM
    {
        private readonly MainWindow_VM _mainWindow_VM;
        private double _zoom;
        private string _sessionDescription;
        private bool _userTemplatesOnly;

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);
        /// <summary>
        /// StrCmpLogicalW compares digit runs as numbers, so "Session2" sorts before "Session10";
        /// null names are compared as empty strings.
        /// </summary>
        private static readonly IComparer<string> _NaturalComparer =
            Comparer<string>.Create((a, b) => StrCmpLogicalW(a ?? "", b ?? ""));

        #region Properties

        public ObservableCollection<TemplateItem> Templates { get; private set; }

        public string SelectedTemplateFilePath { get; set; }

        private List<TemplateItem> _allTemplates = new List<TemplateItem>();

        #endregion

        #region Constructor
        public SelectTemplate_VM(MainWindow_VM mainWindow_VM)
        {
            _mainWindow_VM = mainWindow_VM;
            Zoom = _mainWindow_VM.Zoom;

            Templates = new ObservableCollection<TemplateItem>();
        }
        #endregion

        #region Methods

        public void LoadTemplates(bool deleteMode = false)
        {
            IsDeleteMode = deleteMode;
            // The user folder is read first and _AddTemplatesFrom keeps the first item per name,
            // so a user template hides an install template of the same name regardless of case.
            // Example: "Daily" in both folders yields one item pointing at the user file.
            var byName = new Dictionary<string, TemplateItem>(StringComparer.OrdinalIgnoreCase);

            // User session templates are primary and always editable/deletable here.
            _AddTemplatesFrom(App.UserSessionTemplatesFolderPath, isUser: true, byName);

            // Install directory session templates are only included by "New Session".
            if (!deleteMode)
            {
                _AddTemplatesFrom(App.SessionTemplatesFolderPath, isUser: false, byName);
            }

            // Every load builds new TemplateItem objects, so check marks from an earlier load are
            // dropped.
            _allTemplates = byName.Values.OrderBy(t => t.Name, _NaturalComparer).ToList();
            ApplyTemplateFilter();
            NotifyPropertyChanged(nameof(IsDeleteMode));
            NotifyPropertyChanged(nameof(ShowUserTemplatesOnlyFilter));
            NotifyPropertyChanged(nameof(TemplateListLabel));
        }

        private void ApplyTemplateFilter()
        {
            IEnumerable<TemplateItem> query = _allTemplates;
            // The user-only filter is ignored in delete mode, where only user templates were
            // loaded anyway.
            if (!IsDeleteMode && _userTemplatesOnly)
            {
                query = query.Where(t => t.IsUserTemplate);
            }

            Templates = new ObservableCollection<TemplateItem>(query);
            foreach (TemplateItem t in Templates)
            {
                // Items are reused from _allTemplates across filter changes, so the handler is
                // removed before it is added, keeping a single subscription per item.
                t.PropertyChanged -= Template_PropertyChanged;
                t.PropertyChanged += Template_PropertyChanged;
            }

            // Any filter change discards the selection and description, even if the selected
            // template is still listed.
            SelectedTemplateFilePath = null;
            SessionDescription = "";
            NotifyPropertyChanged("Templates");
            NotifyPropertyChanged(nameof(HasTemplates));
            NotifyPropertyChanged(nameof(HasCheckedTemplates));
            NotifyPropertyChanged(nameof(ShowEmptyListMessage));
            NotifyPropertyChanged(nameof(EmptyListMessage));
        }

        public bool IsDeleteMode { get; private set; }
        public bool HasTemplates => Templates.Count > 0;
        public bool HasCheckedTemplates => Templates.Any(t => t.IsChecked);
        public List<TemplateItem> CheckedTemplates => Templates.Where(t => t.IsChecked).ToList();

        /// <summary>
        /// Re-announces HasCheckedTemplates whenever an item's check state changes, since that
        /// property is computed on each read.
        /// </summary>
        private void Template_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TemplateItem.IsChecked))
            {
                NotifyPropertyChanged(nameof(HasCheckedTemplates));
            }
        }

        public bool ShowUserTemplatesOnlyFilter => !IsDeleteMode;

        public bool UserTemplatesOnly
        {
            get { return _userTemplatesOnly; }
            set
            {
                if (_userTemplatesOnly != value)
                {
                    _userTemplatesOnly = value;
                    NotifyPropertyChanged(nameof(UserTemplatesOnly));
                    ApplyTemplateFilter();
                }
            }
        }

        /// <summary>
        /// An empty list outside delete mode with the user-only filter off shows no message.
        /// </summary>
        public bool ShowEmptyListMessage => Templates.Count == 0 && (IsDeleteMode || _userTemplatesOnly);

        public string EmptyListMessage =>
            IsDeleteMode ? "No deletable templates" : "No user templates yet";

        public string TemplateListLabel =>
            IsDeleteMode ? "User session templates:" : "Session templates:";

        private static void _AddTemplatesFrom(string folderPath, bool isUser,
            Dictionary<string, TemplateItem> byName)
        {
            if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
            {
                return;
            }

            // Errors while listing end the scan silently; items added before the error stay in
            // byName.
            try
            {
                foreach (string filePath in Directory.GetFiles(folderPath, "*" + App.SettingsIniExt))
                {
                    string fileName = Path.GetFileName(filePath);
                    // The GetFiles wildcard can also return names with a longer extension, so the
                    // exact suffix is checked again before the name is cut.
                    if (!fileName.EndsWith(App.SettingsIniExt, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Strips the extension: a file named Daily plus App.SettingsIniExt shows as
                    // Daily.
                    string displayName = fileName.Substring(0, fileName.Length - App.SettingsIniExt.Length);
                    if (!byName.ContainsKey(displayName))
                    {
                        byName[displayName] = new TemplateItem
                        {
                            Name = displayName,
                            FullPath = filePath,
                            IsUserTemplate = isUser
                        };
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns false with no message for null or install templates. A file already gone still
        /// counts as success and the item is removed from both lists; when deletion throws, the
        /// lists are unchanged and the exception message is returned.
        /// </summary>
        public bool RemoveTemplateFile(TemplateItem item, out string errorMessage)
        {
            errorMessage = null;
            if (item == null || !item.IsUserTemplate)
            {
                return false;
            }

            try
            {
                if (File.Exists(item.FullPath))
                {
                    File.Delete(item.FullPath);
                }

                Templates.Remove(item);
                _allTemplates.Remove(item);
                NotifyPropertyChanged(nameof(HasTemplates));
                NotifyPropertyChanged(nameof(ShowEmptyListMessage));

                // The selection is cleared only when it names the removed file, compared ignoring
                // case.
                if (string.Equals(SelectedTemplateFilePath, item.FullPath, StringComparison.OrdinalIgnoreCase))
                {
                    SelectedTemplateFilePath = null;
                    SessionDescription = "";
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }
        #endregion

        #region UI Bindings
        /// <summary>
        /// Setting the description also re-announces HasDescription, which is derived from it.
        /// </summary>
        public string SessionDescription
        {
            get { return _sessionDescription; }
            set
            {
                if (_sessionDescription != value)
                {
                    _sessionDescription = value;
                    NotifyPropertyChanged("SessionDescription");
                    NotifyPropertyChanged(nameof(HasDescription));
                }
            }
        }

        public bool HasDescription => !string.IsNullOrEmpty(_sessionDescription);

        /// <summary>
        /// Private setter: zoom is copied once in the constructor.
        /// </summary>
        public double Zoom
        {
            get { return _zoom; }
            private set
            {
                if (_zoom != value)
                {
                    _zoom = value;
                    NotifyPropertyChanged("Zoom");
                }
            }
        }
        #endregion
    }
}
