using System;
using System.Collections.Generic;
using System.Windows;

using MVVM;

namespace SyviZa.ViewModel
{
    /// <summary>
    /// Session settings
    /// </summary>
    public partial class SessionSettings : Base_VM
    {
        /// <summary>
        /// Gets the set of unique AI provider IDs referenced by the current AI model selections.
        /// </summary>
        /// <returns>
        /// A HashSet of provider IDs used by the selected models.
        /// </returns>
        private HashSet<string> _GetRequiredAiProviders()
        {
            // Provider IDs are collected case-insensitively, so two models naming the same
            // provider in different casing yield one entry.
            HashSet<string> providersToLoad = new(StringComparer.OrdinalIgnoreCase);

            // Get all model values from project settings
            A4MAiData a4mAiData = A4MAiData.Get();
            ProjectSettings_VM projectSettingsVM = ProjectSettings_VM.Get();

            // Only the filter, classify and analyze models are considered; an empty result means
            // no provider needs loading.
            string[] allSelectedModels =
            [
                projectSettingsVM.AiFilterModel,
                projectSettingsVM.AiClassifyModel,
                projectSettingsVM.AiAnalyzeModel
            ];

            // Models absent from ModelDictionary are skipped silently rather than failing.
            foreach (string model in allSelectedModels)
            {
                // Skip null or empty models
                if (string.IsNullOrEmpty(model) || model == "(None)")
                    continue;

                // Normalize model name (type comparer) for dictionary lookup
                string modelNormalized = model.ToLower();

                // Model found in dictionary
                if (a4mAiData.ModelDictionary.TryGetValue(modelNormalized, out (string Description, string ProviderId) value))
                {
                    providersToLoad.Add(value.ProviderId);
                }
            }

            // The set may be empty when every model is unset, "(None)" or unknown.
            return providersToLoad;
        }

        /// <summary>
        /// Inserts the FilterFolderList section into an existing INI file.
        ///
        /// If resetFilterFolderList or IsCheckedFilterFolderTreeView is false, remove the existing RunFilter.FilterFolderList section.
        /// Otherwise,
        ///     - If matches the filter.folderlist to existing or inserts a new FolderList definition
        ///     - Inserts the FilterFolderList section.
        ///
        /// Notes:
        ///     - The update or insert occurs after the [Filter] section.
        /// </summary>
        /// <param name="iniFileReaderWriter">The INI file reader/writer to use.</param>
        /// <param name="resetFilterFolderList">Flag to reset the filter folder list.</param>
        private void _InsertFilterFolderList(IniFileReaderWriter iniFileReaderWriter, bool resetFilterFolderList = false)
        {
            int index;
            // Stays -1 when no [Filter] key exists, so later inserts then go to index -1 as the
            // position.
            int filterFolderListIndex = -1;

            // Find the index of the [Filter] section
            if ((index = iniFileReaderWriter.FindFullKey("filter", 0)) >= 0)
            {
                // Start scanning on the line after the Filter key; the first blank, section or end
                // line marks where new Filter lines are inserted.
                index++;

                // Find the index where the Filter section ends
                while (iniFileReaderWriter.Lines[index].lineType != LINE_TYPE.BLANK &&
                    iniFileReaderWriter.Lines[index].lineType != LINE_TYPE.END &&
                    iniFileReaderWriter.Lines[index].lineType != LINE_TYPE.SECTION)
                    index++;

                // Insertion point for new filter.* lines and the FilterFolderList section; it is
                // advanced with ++ as lines are inserted so output stays in order.
                filterFolderListIndex = index;
            }

            // Delete the existing RunFile.FilterFolderList section if requested
            if (resetFilterFolderList || !IsChecked_SelectInFolderTree)
            {
                // The section is removed when the tree option is off or a reset is asked for, so a
                // stale folder list never survives a mode change.
                iniFileReaderWriter.DeleteSection("filterfolderlist");
            }

            if (IsChecked_SelectInFolderTree)
            {
                // Session folder tree loaded
                if (_session.IsSourceFolderTreeLoaded)
                {
                    // Remove the preceding RunFiler.FilterFolderList section
                    int selected = 0;
                    // Selected starts at 1 below to exclude the root node; unselected counts the
                    // root only when it is checked.
                    int unselected = 0;

                    // The old section is rewritten only when the tree loaded without error and has
                    // a root; otherwise only FolderSearch is updated.
                    if (_session.HasSourceFolderTreeError == false &&
                        _session.SourceFolderTreeView.Count > 0)
                    {
                        iniFileReaderWriter.DeleteSection("filterfolderlist");
                        selected++;  // Don't count the ROOT node itself

                        // Does the ROOT node has an explicit isChecked value
                        if (_session.SourceFolderTreeView[0].IsChecked == true)
                            unselected++;

                        // Count the number of selected and unselected folders
                        _session.ManageFolderTree.CountCheckedFolderTreeItems(_session.SourceFolderTreeView[0], ref selected, ref unselected);

                        // Whichever state is smaller gets listed: e.g. 10 selected and 3
                        // unselected gives process=true (3 <= 5), so checked folders are written
                        // as "Process"; 10 and 6 gives "Skip" with unchecked folders listed.
                        bool process = unselected <= selected / 2;
                        // Found index must be above 0; a match on line 0 is treated as not found
                        // and a new line is inserted.
                        if ((index = iniFileReaderWriter.FindFullKey("filter.folderlist", 0)) > 0)
                            iniFileReaderWriter.ModifyValue(index, process ? resetFilterFolderList ? "Skip" : "Process" : "Skip", true);  // Keep quoted value
                        else
                            iniFileReaderWriter.InsertLine(filterFolderListIndex, "filter.folderlist", "FolderList", process ? resetFilterFolderList ? "Skip" : "Process" : "Skip");

                        // Insert the list of checked or unchecked folders
                        iniFileReaderWriter.InsertSectionLine(++filterFolderListIndex, "FilterFolderList");

                        // On reset the section is written empty, and FolderList is set to "Skip"
                        // above.
                        if (!resetFilterFolderList)
                        {
                            // The root is written as the "[ROOT]" token rather than its path when
                            // its state matches the listed state.
                            if (_session.SourceFolderTreeView[0].IsChecked == process)
                            {
                                string path = _session.SourceFolderTreeView[0].Path;
                                iniFileReaderWriter.InsertValueLine(++filterFolderListIndex, IniFileIOBase.AddQuotesInList("[ROOT]"));
                            }

                            // Index is passed by ref so each child line lands after the previous
                            // one.
                            _SavePathFolderTreeChildren(iniFileReaderWriter, ref filterFolderListIndex, _session.SourceFolderTreeView[0], process);
                        }

                        // Blank line closes the FilterFolderList section so the next section stays
                        // separate.
                        iniFileReaderWriter.InsertBlankLine(++filterFolderListIndex);
                    }

                    // Update the FolderSearch entry
                    if ((index = iniFileReaderWriter.FindFullKey("filter.foldersearch", 0)) > 0)
                        iniFileReaderWriter.ModifyValue(index, "FolderList", true);   // Keep quoted value
                    else
                        iniFileReaderWriter.InsertLine(++filterFolderListIndex, "filter.foldersearch", "FolderSearch", "FolderList");
                }
            }
            else
            if (IsChecked_FolderSearchQuery)
            {
                // Sync with FilterFolderQuery() or Session.FolderSearch

                // Update or insert the FolderSearch entry
                if ((index = iniFileReaderWriter.FindFullKey("filter.foldersearch", 0)) > 0)
                {
                    // Later inserts follow the existing FolderSearch line so FolderSearchCriteria
                    // sits next to it.
                    filterFolderListIndex = index; // Remember the index
                    iniFileReaderWriter.ModifyValue(filterFolderListIndex, "FolderScript", true);   // Keep quoted value
                }
                else
                {
                    iniFileReaderWriter.InsertLine(filterFolderListIndex, "filter.foldersearch", "FolderSearch", "FolderScript");
                }

                // Update or insert the FolderSearchCriteria
                if ((index = iniFileReaderWriter.FindFullKey("filter.foldersearchcriteria", 0)) > 0)
                {
                    filterFolderListIndex = index; // Remember the index
                    iniFileReaderWriter.ModifyValue(filterFolderListIndex, IniFileIOBase.AddQuotes(FolderSearchCriteria), true);   // Keep quoted value
                }
                else
                {
                    iniFileReaderWriter.InsertLine(++filterFolderListIndex, "filter.foldersearchcriteria", "FolderSearchCriteria",
                        IniFileIOBase.AddQuotes(FolderSearchCriteria));
                }

                // For formats without a native filter section, an existing native criteria line is
                // marked SKIP instead of deleted, so only the script query applies.
                if (!MailFormatHelper.AcceptsNativeFilterSection(SourceMailFormat, SourceHasOutlookOption))
                {
                    // For PST merger only process Script
                    if ((index = iniFileReaderWriter.FindFullKey("filter.nativesearchcriteria", 0)) > 0)
                    {
                        iniFileReaderWriter.ModifyType(index, LINE_TYPE.SKIP);
                    }
                }
            }
            else
            if (IsChecked_ProcessAllFolders)
            {
                // Update or insert the FolderSearch entry
                if ((index = iniFileReaderWriter.FindFullKey("filter.foldersearch", 0)) > 0)
                {
                    // Recorded for symmetry with the query branch; nothing after it in this branch
                    // uses the index.
                    filterFolderListIndex = index; // Remember the index
                    iniFileReaderWriter.ModifyValue(filterFolderListIndex, "ProcessAll", true);   // Keep quoted value
                }
                else
                    iniFileReaderWriter.InsertLine(filterFolderListIndex, "filter.foldersearch", "FolderSearch", "ProcessAll");

                if (!MailFormatHelper.AcceptsNativeFilterSection(SourceMailFormat, SourceHasOutlookOption))
                {
                    // For PST merger only process Script
                    if ((index = iniFileReaderWriter.FindFullKey("filter.nativesearchcriteria", 0)) > 0)
                    {
                        iniFileReaderWriter.ModifyType(index, LINE_TYPE.SKIP);
                    }
                }
            }
        }

        /// <summary>
        /// Recursive function to save the relevant checked FolderTreeViewer folders to a session FilterFolderList section
        /// </summary>
        /// <param name="iniFileReaderWriter">IniFileReaderWriter</param>
        /// <param name="index">Index of the section to save each FolderTreeViewer folder</param>
        /// <param name="folderTree_VM">A FolderTreeViewer folder</param>
        /// <param name="process">True to process checked folders, false to process unchecked folders</param>
        private void _SavePathFolderTreeChildren(IniFileReaderWriter iniFileReaderWriter,
            ref int index, FolderTree_VM folderTree_VM, bool process)
        {
            // Check all children
            for (int i = 0; i < folderTree_VM.Children.Count; i++)
            {
                // Save the IsChecked state of a folder
                if (folderTree_VM.Children[i].IsChecked == process)
                {
                    string path = folderTree_VM.Children[i].Path;

                    // Every descendant is visited, so a matching folder under a non-matching
                    // parent is still listed.
                    iniFileReaderWriter.InsertValueLine(++index, IniFileIOBase.AddQuotesInList(path));
                }

                // Recursion runs regardless of the child's state, covering the whole subtree
                // depth-first.
                _SavePathFolderTreeChildren(iniFileReaderWriter, ref index, folderTree_VM.Children[i], process);
            }
        }

        /// <summary>
        /// Resets the delegate address properties to their default values.
        /// </summary>
        public void ResetDelegateAddress()
        {
            SourceHasDelegateAddress = false;
            // An empty string, not null, is the reset value for the address.
            SourceDelegateAddress = "";
        }

        /// <summary>
        /// Reset the default session settings
        /// </summary>
        public void ResetDefaultTargetSettings(MailFormat mailFormat)
        {
            // Settings::Filter
            ExportAllToASingleFile = false;

            // Settings::Target
            if (mailFormat == MailFormat.PDF)
                AppendMail = false;
        }
    }
}
