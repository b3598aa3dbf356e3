/*
 * Builds the main window's edition-dependent menu flags, its session-list display options and the
 * status and check filters of the session list. UpdateUI_EditionMenuItems turns the A4MLicense
 * edition flags into Show/Check properties whose setters raise change notifications only on a real
 * change. SetSessionFilter stores the filter key in _activeFilter, which holds "" when no filter
 * is active, and calls ApplySessionFilter, which installs a snapshot set of matching sessions as
 * the default collection view's filter. Status filters also hook every session's PropertyChanged
 * so that ShortStatus changes rebuild the snapshot on the dispatcher.
 * NotifySessionFilterAvailability separately scans the sessions to decide which filter buttons
 * have anything to show.
 */
using SyviZa.Tools;
using SyviZa.View;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using SyviZa.Interfaces;
using MVVM;
using Application = System.Windows.Application;
using Window = System.Windows.Window;

namespace SyviZa.ViewModel
{
    public partial class MainWindow_VM : Base_VM, INavigatorObserver
    {
        #region Edition UI

        /// <summary>
        /// Each Show/Check pair follows one pattern: Show controls whether an edition item is
        /// visible and has a private setter, so only UpdateUI_EditionMenuItems changes it; Check
        /// marks the item as the current edition and can also be set from outside, for example by a
        /// binding. Every setter raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool ShowTestInvestigatorTrial
        {
            get => _showTestInvestigatorTrial;
            private set
            {
                if (_showTestInvestigatorTrial != value)
                {
                    _showTestInvestigatorTrial = value;
                    NotifyPropertyChanged(nameof(ShowTestInvestigatorTrial));
                }
            }
        }

        public bool CheckTestInvestigatorTrial
        {
            get => _checkTestInvestigatorTrial;
            set
            {
                if (_checkTestInvestigatorTrial != value)
                {
                    _checkTestInvestigatorTrial = value;
                    NotifyPropertyChanged(nameof(CheckTestInvestigatorTrial));
                }
            }
        }

        public bool ShowTestInvestigator
        {
            get => _showTestInvestigator;
            private set
            {
                if (_showTestInvestigator != value)
                {
                    _showTestInvestigator = value;
                    NotifyPropertyChanged(nameof(ShowTestInvestigator));
                }
            }
        }

        public bool CheckTestInvestigator
        {
            get => _checkTestInvestigator;
            set
            {
                if (_checkTestInvestigator != value)
                {
                    _checkTestInvestigator = value;
                    NotifyPropertyChanged(nameof(CheckTestInvestigator));
                }
            }
        }

        public bool ShowTestInvestigatorLight
        {
            get => _showTestInvestigatorLight;
            private set
            {
                if (_showTestInvestigatorLight != value)
                {
                    _showTestInvestigatorLight = value;
                    NotifyPropertyChanged(nameof(ShowTestInvestigatorLight));
                }
            }
        }

        public bool CheckTestInvestigatorLight
        {
            get => _checkTestInvestigatorLight;
            set
            {
                if (_checkTestInvestigatorLight != value)
                {
                    _checkTestInvestigatorLight = value;
                    NotifyPropertyChanged(nameof(CheckTestInvestigatorLight));
                }
            }
        }

        public bool ShowTestConverterTrial
        {
            get => _showTestConverterTrial;
            private set
            {
                if (_showTestConverterTrial != value)
                {
                    _showTestConverterTrial = value;
                    NotifyPropertyChanged(nameof(ShowTestConverterTrial));
                }
            }
        }

        public bool CheckTestConverterTrial
        {
            get => _checkTestConverterTrial;
            set
            {
                if (_checkTestConverterTrial != value)
                {
                    _checkTestConverterTrial = value;
                    NotifyPropertyChanged(nameof(CheckTestConverterTrial));
                }
            }
        }

        public bool ShowTestConverter
        {
            get => _showTestConverter;
            private set
            {
                if (_showTestConverter != value)
                {
                    _showTestConverter = value;
                    NotifyPropertyChanged(nameof(ShowTestConverter));
                }
            }
        }

        public bool CheckTestConverter
        {
            get => _checkTestConverter;
            set
            {
                if (_checkTestConverter != value)
                {
                    _checkTestConverter = value;
                    NotifyPropertyChanged(nameof(CheckTestConverter));
                }
            }
        }

        public bool ShowTestConverterLight
        {
            get => _showTestConverterLight;
            private set
            {
                if (_showTestConverterLight != value)
                {
                    _showTestConverterLight = value;
                    NotifyPropertyChanged(nameof(ShowTestConverterLight));
                }
            }
        }

        public bool CheckTestConverterLight
        {
            get => _checkTestConverterLight;
            set
            {
                if (_checkTestConverterLight != value)
                {
                    _checkTestConverterLight = value;
                    NotifyPropertyChanged(nameof(CheckTestConverterLight));
                }
            }
        }

        public bool ShowProxySettings
        {
            get => _showProxySettings;
            private set
            {
                if (_showProxySettings != value)
                {
                    _showProxySettings = value;
                    NotifyPropertyChanged(nameof(ShowProxySettings));
                }
            }
        }

        public bool ShowMSOutlookInfo
        {
            get => _showMSOutlookInfo;
            private set
            {
                if (_showMSOutlookInfo != value)
                {
                    _showMSOutlookInfo = value;
                    NotifyPropertyChanged(nameof(ShowMSOutlookInfo));
                }
            }
        }

        public bool ShowFixRegistryForMapi
        {
            get => _showFixRegistryForMapi;
            private set
            {
                if (_showFixRegistryForMapi != value)
                {
                    _showFixRegistryForMapi = value;
                    NotifyPropertyChanged(nameof(ShowFixRegistryForMapi));
                }
            }
        }

        /// <summary>
        /// Recomputes every edition menu flag from the current A4MLicense state, so it has to be
        /// called again whenever the license changes. Check flags mark the edition in use, and Show
        /// flags decide which edition items are offered. Assignments go through the property
        /// setters, so unchanged values raise no notifications.
        /// </summary>
        public void UpdateUI_EditionMenuItems()
        {
            CheckTestEnterpriseTrial = A4MLicense.IsEnterpriseTrialEdition;

            // Shown when the edition is Enterprise trial, when the user has neither Enterprise nor
            // any earlier full edition, or when the earlier full edition was not Enterprise or has
            // expired. Example: the current edition is not Enterprise but an earlier full
            // Enterprise edition has not expired, so every term is false and the item stays
            // hidden; once that edition expires, the last term becomes true and it is shown.
            ShowTestEnterpriseTrial = A4MLicense.IsEnterpriseTrialEdition || !(A4MLicense.IsEnterpriseEdition || A4MLicense.HasPreviousFullEdition) || (!A4MLicense.IsEnterpriseEdition && A4MLicense.HasPreviousFullEdition && (!A4MLicense.IsEnterprisePreviousEdition || A4MLicense.IsPreviousEditionExpired));

            CheckTestEnterprise = A4MLicense.IsEnterpriseEdition && !A4MLicense.IsTrialVersion;

            // && binds tighter than ||, so this reads as (full, non-trial Enterprise) or (an
            // earlier Enterprise edition).
            ShowTestEnterprise = A4MLicense.IsEnterpriseEdition && !A4MLicense.IsTrialVersion || A4MLicense.IsEnterprisePreviousEdition;

            CheckTestInvestigatorTrial = A4MLicense.IsInvestigatorTrialEdition;

            // Same shape as the Enterprise trial rule, plus the Investigator Light edition, which
            // also keeps the trial item visible.
            ShowTestInvestigatorTrial = A4MLicense.IsInvestigatorTrialEdition || A4MLicense.IsInvestigatorLightEdition || !(A4MLicense.IsInvestigatorEdition || A4MLicense.HasPreviousFullEdition) || (!A4MLicense.IsInvestigatorEdition && A4MLicense.HasPreviousFullEdition && (!A4MLicense.IsInvestigatorPreviousEdition || A4MLicense.IsPreviousEditionExpired));

            CheckTestInvestigator = A4MLicense.IsInvestigatorEdition && !A4MLicense.IsTrialVersion;

            // Light editions are excluded from the full Investigator item, but an earlier
            // Investigator edition still shows it.
            ShowTestInvestigator = A4MLicense.IsInvestigatorEdition && !A4MLicense.IsTrialVersion && !A4MLicense.IsLightEdition || A4MLicense.IsInvestigatorPreviousEdition;

            CheckTestInvestigatorLight = A4MLicense.IsInvestigatorLightEdition;

            ShowTestInvestigatorLight = A4MLicense.IsInvestigatorLightEdition || A4MLicense.IsInvestigatorLightPreviousEdition;

            CheckTestConverterTrial = A4MLicense.IsConverterTrialEdition;

            // Converter Light shows the trial item only when there was no earlier Converter
            // edition; the remaining terms mirror the Enterprise and Investigator trial rules.
            ShowTestConverterTrial = A4MLicense.IsConverterTrialEdition || (A4MLicense.IsConverterLightEdition && !A4MLicense.IsConverterPreviousEdition) || !(A4MLicense.IsConverterEdition || A4MLicense.HasPreviousFullEdition) || (!A4MLicense.IsConverterEdition && A4MLicense.HasPreviousFullEdition && (!A4MLicense.IsConverterPreviousEdition || A4MLicense.IsPreviousEditionExpired));

            CheckTestConverter = A4MLicense.IsConverterEdition && !A4MLicense.IsTrialVersion && !A4MLicense.IsLightEdition;

            ShowTestConverter = A4MLicense.IsConverterEdition && !A4MLicense.IsTrialVersion && !A4MLicense.IsLightEdition || A4MLicense.IsConverterPreviousEdition;

            CheckTestConverterLight = A4MLicense.IsConverterLightEdition;

            // Reads the three Show values assigned just above, so this line must stay after them.
            // Example: with Enterprise, Investigator and Converter all hidden, the Converter Light
            // item is shown; if any of the three is visible, it is hidden.
            ShowTestConverterLight = !ShowTestEnterprise && !ShowTestInvestigator && !ShowTestConverter;

            // Display proxy settings is a no go for now as there are too many ways of treating the proxy within
            // the app. Getting it right with all the complications of mapi, exchange, etc is not yet possible.
            // Host them on the versions for which it makes sense.
            ShowProxySettings = !A4MLicense.IsConverterLightEdition;
            // Both the Outlook info item and the MAPI registry item are hidden for either Light
            // edition and shown for every other edition.
            ShowMSOutlookInfo = !A4MLicense.IsConverterLightEdition && !A4MLicense.IsInvestigatorLightEdition;
            ShowFixRegistryForMapi = !A4MLicense.IsConverterLightEdition && !A4MLicense.IsInvestigatorLightEdition;
        }

        #endregion

        #region MainWindow UI
        /// <summary>
        /// Plain view options: setting one only raises PropertyChanged when the value differs;
        /// nothing else in this file reacts to them.
        /// </summary>
        public bool ShowSkipButton
        {
            get => _showSkipButton;
            set
            {
                if (_showSkipButton != value)
                {
                    _showSkipButton = value;
                    NotifyPropertyChanged(nameof(ShowSkipButton));
                }
            }
        }

        public bool ShowStatusSessionColumn
        {
            get => _showStatusSessionColumn;
            set
            {
                if (_showStatusSessionColumn != value)
                {
                    _showStatusSessionColumn = value;
                    NotifyPropertyChanged(nameof(ShowStatusSessionColumn));
                }
            }
        }

        /// <summary>
        /// Turning the checkboxes off while a Checked or Unchecked filter is active first clears
        /// that filter, because those filters would otherwise stay applied with no visible way to
        /// change the checks.
        /// </summary>
        public bool ShowSessionCheckboxes
        {
            get => _showSessionCheckboxes;
            set
            {
                if (_showSessionCheckboxes != value)
                {
                    if (!value && (_activeFilter == "Checked" || _activeFilter == "Unchecked"))
                    {
                        // If we are hiding the checkboxes, we also need to clear the filter bar. Otherwise, we could end up with an empty list
                        // e.g. we have some checked sessions, user filters them, then hides checkboxes
                        SetSessionFilter("");
                    }

                    // The run labels and the HasChecked/HasUnchecked flags all read
                    // ShowSessionCheckboxes, so they are re-notified together with it.
                    _showSessionCheckboxes = value;
                    NotifyPropertyChanged(nameof(ShowSessionCheckboxes));
                    NotifyPropertyChanged(nameof(RunAllMenuHeader));
                    NotifyPropertyChanged(nameof(RunAllButtonLabel));
                    NotifyPropertyChanged(nameof(HasCheckedSessions));
                    NotifyPropertyChanged(nameof(HasUncheckedSessions));

                    // Checkbox visibility counts as a project change, so toggling it marks an open
                    // project as modified; with no project open, only the UI changes.
                    if (Project != null)
                        Project.IsModified = true;
                }
            }
        }

        /// <summary>
        /// Hiding the filter buttons clears any active filter, so no filter stays applied without a
        /// button to turn it off; turning it back on does not restore the earlier filter.
        /// </summary>
        public bool ShowFilterButtons
        {
            get => _showFilterButtons;
            set
            {
                if (_showFilterButtons != value)
                {
                    // If we are hiding the buttons, we need to clear the filter
                    if (!value && _activeFilter != "")
                    {
                        // Passing "" can never toggle back on: _activeFilter is known to be
                        // non-empty here, so it becomes "" (see the toggle rule in
                        // SetSessionFilter).
                        SetSessionFilter("");
                    }
                    _showFilterButtons = value;
                    NotifyPropertyChanged(nameof(ShowFilterButtons));
                    // ShowFilterButtonsVisible is derived from this flag, so it must be notified
                    // with it.
                    NotifyPropertyChanged(nameof(ShowFilterButtonsVisible));

                    // As with the checkboxes, filter-button visibility is saved as project state.
                    if (Project != null)
                        Project.IsModified = true;
                }
            }
        }

        /// <summary>
        /// The buttons appear only when the option is on and the session list is both allowed and
        /// open.
        /// </summary>
        public bool ShowFilterButtonsVisible => _showFilterButtons && ShowButton_ShowSessionList && SessionListIsOpen;

        /// <summary>
        /// Switching between compact and full layout rebuilds the item containers, which can scroll
        /// the selected session out of view.
        /// </summary>
        public bool CompactSessionView
        {
            get => _compactSessionView;
            set
            {
                if (_compactSessionView != value)
                {
                    _compactSessionView = value;

                    NotifyPropertyChanged(nameof(CompactSessionView));

                    // Ensure the selected item is still visible after the view flips between full/compact
                    if (MainPage != null && SelectedSession != null)
                    {
                        // Need to defer until after WPF finished recomputing the children and bindings
                        Application.Current?.Dispatcher.BeginInvoke(
                            DispatcherPriority.Background,
                            new Action(() => { MainPage.SessionListBox.ScrollIntoView(SelectedSession); }));
                    }
                }
            }
        }

        /// <summary>
        /// The dark-mode menu is hidden in Windows high-contrast mode.
        /// </summary>
        public bool ShowDarkModeMenu => !HighContrastHelper.Instance.IsHighContrast;

        /// <summary>
        /// The separator is drawn only when the dark-mode menu is visible and the filter menu
        /// section is not.
        /// </summary>
        public bool ShowDarkModeMenuSeparator => ShowDarkModeMenu && !ShowFilterMenuSection;

        /// <summary>
        /// ThemeMode and DarkMode both read and write the shared settings object; each setter
        /// notifies both names, because changing one can change the other.
        /// </summary>
        public ThemeMode ThemeMode
        {
            get => SyviZaSettings_VM.Get().ThemeMode;
            set
            {
                SyviZaSettings_VM.Get().ThemeMode = value;
                NotifyPropertyChanged(nameof(ThemeMode));
                NotifyPropertyChanged(nameof(DarkMode));
            }
        }

        public bool DarkMode
        {
            get => SyviZaSettings_VM.Get().DarkMode;
            set
            {
                SyviZaSettings_VM.Get().DarkMode = value;
                NotifyPropertyChanged(nameof(DarkMode));
                NotifyPropertyChanged(nameof(ThemeMode));
            }
        }

        /// <summary>
        /// Shows "Run _checked" only when checkboxes are visible and at least one session is
        /// unchecked; the underscore marks the menu access key. With checkboxes hidden, it always
        /// shows "Run _all".
        /// </summary>
        public string RunAllMenuHeader
        {
            get
            {
                var anyUnchecked = ShowSessionCheckboxes && (Project != null && Project.Sessions.Any(s => !s.IsChecked));
                return anyUnchecked ? "Run _checked" : "Run _all";
            }
        }

        /// <summary>
        /// Same rule as RunAllMenuHeader, without the access-key underscore, for the button.
        /// </summary>
        public string RunAllButtonLabel
        {
            get
            {
                var anyUnchecked = ShowSessionCheckboxes && (Project != null && Project.Sessions.Any(s => !s.IsChecked));
                return anyUnchecked ? "Run checked" : "Run all";
            }
        }

        /// <summary>
        /// Checks or unchecks every session regardless of the current filter, then refreshes the
        /// selection-dependent flags; does nothing when no project is open.
        /// </summary>
        public void SelectAllSessions(bool selected)
        {
            if (Project == null) return;
            foreach (var session in Project.Sessions)
                session.IsChecked = selected;
            NotifySessionSelectionChanged();
        }

        /// <summary>
        /// Flips each session's check, hidden ones included; for example three checked and two
        /// unchecked become two checked and three unchecked.
        /// </summary>
        public void InvertSessionSelection()
        {
            if (Project == null) return;
            foreach (var session in Project.Sessions)
                session.IsChecked = !session.IsChecked;
            NotifySessionSelectionChanged();
        }

        /// <summary>
        /// Call this after any change to IsChecked, so the menu states, labels and the run-all
        /// button follow the checks.
        /// </summary>
        public void NotifySessionSelectionChanged()
        {
            NotifyPropertyChanged(nameof(CanSelectAllSessions));
            NotifyPropertyChanged(nameof(CanDeselectAllSessions));
            NotifyPropertyChanged(nameof(CanInvertSessionSelection));
            NotifyPropertyChanged(nameof(RunAllMenuHeader));
            NotifyPropertyChanged(nameof(RunAllButtonLabel));
            NotifyPropertyChanged(nameof(HasCheckedSessions));
            NotifyPropertyChanged(nameof(HasUncheckedSessions));
            // Run all stays enabled while checkboxes are hidden; otherwise it needs at least one
            // checked session and no session running, because CanDeselectAllSessions also requires
            // !HasSessionRunning. Example: checkboxes shown, zero checked, so it is disabled.
            EnableRunAllButton = !ShowSessionCheckboxes || CanDeselectAllSessions;
        }

        /// <summary>
        /// Selection commands are disabled while any session runs, and each one also needs
        /// something to change: an unchecked session to select, a checked one to deselect, or any
        /// session to invert.
        /// </summary>
        public bool CanSelectAllSessions =>
            Project != null && !HasSessionRunning && Project.Sessions.Any(s => !s.IsChecked);

        public bool CanDeselectAllSessions =>
            Project != null && !HasSessionRunning && Project.Sessions.Any(s => s.IsChecked);

        public bool CanInvertSessionSelection =>
            Project != null && !HasSessionRunning && Project.Sessions.Any();

        /// <summary>
        /// These cached flags are only updated by NotifySessionFilterAvailability; they do not
        /// rescan the sessions when read.
        /// </summary>
        public bool HasEditingSessions => _hasEditingSessions;
        public bool HasStoppedSessions => _hasStoppedSessions;
        public bool HasCompletedSessions => _hasCompletedSessions;
        public bool HasActiveSessions => _hasActiveSessions;
        public bool HasReadySessions => _hasReadySessions;
        /// <summary>
        /// Both are false while checkboxes are hidden, even if sessions carry checks, so
        /// check-based UI stays off until the checkboxes are shown.
        /// </summary>
        public bool HasCheckedSessions =>
            ShowSessionCheckboxes && Project?.Sessions != null && Project.Sessions.Any(s => s.IsChecked);
        public bool HasUncheckedSessions =>
            ShowSessionCheckboxes && Project?.Sessions != null && Project.Sessions.Any(s => !s.IsChecked);

        // True when the ready queue is running, all filters should stay available so users
        // can monitor transitions as sessions move through collecting → processing → completed.
        public bool IsRunInProgress => App.AllFiltersSelectableDuringRun && (_hasSessionActive || _hasSessionWaiting);
        /// <summary>
        /// A filter button is enabled when at least one session is in its status group, or while a
        /// run is in progress even if the group is empty.
        /// </summary>
        public bool FilterEditingEnabled => _hasEditingSessions || IsRunInProgress;
        public bool FilterReadyEnabled => _hasReadySessions || IsRunInProgress;
        public bool FilterActiveEnabled => _hasActiveSessions || IsRunInProgress;
        public bool FilterStoppedEnabled => _hasStoppedSessions || IsRunInProgress;
        public bool FilterCompletedEnabled => _hasCompletedSessions || IsRunInProgress;

        /// <summary>
        /// The empty panel appears only during a run; outside a run, a status filter that empties
        /// is cleared by the status-change handler instead.
        /// </summary>
        public bool ShowEmptyFilterPanel =>
            IsSessionFilterActive && IsRunInProgress && (_filteredSessions != null && _filteredSessions.Count == 0);

        /// <summary>
        /// Picks the empty-list text for the active status filter; Checked, Unchecked and any other
        /// key fall to the generic message.
        /// </summary>
        public string EmptyFilterMessage
        {
            get
            {
                switch (_activeFilter)
                {
                    case "Completed": return "No sessions have completed yet.";
                    case "Active":    return "No sessions are currently running.";
                    case "Stopped":   return "No sessions have been stopped.";
                    case "Ready":     return "No sessions are currently queued.";
                    case "Editing":   return "No sessions are in editing mode.";
                    default:          return "No sessions match the current filter.";
                }
            }
        }

        /// <summary>
        /// "" is the no-filter value of _activeFilter everywhere in this file.
        /// </summary>
        public bool IsSessionFilterActive => _activeFilter != "";
        /// <summary>
        /// Importing needs an open project and is blocked while any filter is active, as well as
        /// while run-all graying blocks the list commands.
        /// </summary>
        public bool EnableImportSessionMenu => HasProjectOpened && !IsSessionFilterActive && !AreSessionListCommandsBlockedByRunAllGraying;
        /// <summary>
        /// Unlike import, adding from a template is still allowed while a filter is active.
        /// </summary>
        public bool EnableAddFromTemplateMenu => HasProjectOpened && !AreSessionListCommandsBlockedByRunAllGraying;
        public bool ShowSaveAsTemplateMenu => App.SaveAsTemplateEnabled;
        public bool ShowDeleteSessionTemplateMenu => App.SeparateSessionTemplateDeleteEnabled && App.SaveAsTemplateEnabled;

        /// <summary>
        /// Rescans all sessions to find which status groups are non-empty and caches the result in
        /// the _has*Sessions flags used by the filter buttons.
        /// </summary>
        public void NotifySessionFilterAvailability()
        {
            bool hasEditing = false, hasStopped = false, hasCompleted = false, hasActive = false, hasReady = false;

            if (Project?.Sessions != null)
            {
                foreach (var s in Project.Sessions)
                {
                    // These groups must match SessionMatchesCurrentFilter: for example, Error
                    // counts as Editing and Aborted counts as Stopped. Statuses not listed set no
                    // flag.
                    switch (s.ShortStatus)
                    {
                        case "Editing":
                        case "Error":
                            hasEditing = true; break;
                        case "Stopped":
                        case "Aborted":
                        case "Failed":
                            hasStopped = true; break;
                        case "Successful":
                        case "Completed":
                            hasCompleted = true; break;
                        case "Paused":
                        case "Collecting":
                        case "Processing":
                        case "Initializing":
                        case "Stopping":
                            hasActive = true; break;
                        case "Waiting":
                        case "Ready":
                            hasReady = true; break;
                    }

                    // Stops scanning early once all five groups are found, since further sessions
                    // cannot change the result.
                    if (hasEditing && hasStopped && hasCompleted && hasActive && hasReady) break;
                }
            }

            // Each flag raises notifications only when it changes, for both the Has* property and
            // its Filter*Enabled partner.
            if (_hasEditingSessions != hasEditing)   { _hasEditingSessions   = hasEditing;   NotifyPropertyChanged(nameof(HasEditingSessions));   NotifyPropertyChanged(nameof(FilterEditingEnabled));   }
            if (_hasStoppedSessions != hasStopped)   { _hasStoppedSessions   = hasStopped;   NotifyPropertyChanged(nameof(HasStoppedSessions));   NotifyPropertyChanged(nameof(FilterStoppedEnabled));   }
            if (_hasCompletedSessions != hasCompleted) { _hasCompletedSessions = hasCompleted; NotifyPropertyChanged(nameof(HasCompletedSessions)); NotifyPropertyChanged(nameof(FilterCompletedEnabled)); }
            if (_hasActiveSessions != hasActive)     { _hasActiveSessions    = hasActive;    NotifyPropertyChanged(nameof(HasActiveSessions));    NotifyPropertyChanged(nameof(FilterActiveEnabled));    }
            if (_hasReadySessions != hasReady)       { _hasReadySessions     = hasReady;     NotifyPropertyChanged(nameof(HasReadySessions));     NotifyPropertyChanged(nameof(FilterReadyEnabled));     }
        }

        /// <summary>
        /// Exactly one of these is true at a time, since each compares the single _activeFilter
        /// key.
        /// </summary>
        public bool FilterAll => _activeFilter == "";
        public bool FilterChecked => _activeFilter == "Checked";
        public bool FilterUnchecked => _activeFilter == "Unchecked";
        public bool FilterEditing => _activeFilter == "Editing";
        public bool FilterStopped => _activeFilter == "Stopped";
        public bool FilterCompleted => _activeFilter == "Completed";
        public bool FilterActive => _activeFilter == "Active";
        public bool FilterReady => _activeFilter == "Ready";

        /// <summary>
        /// Applies a filter key, or toggles it off: passing "None" or the already active key clears
        /// the filter. Example: with "Ready" active, SetSessionFilter("Ready") clears it, while
        /// SetSessionFilter("Stopped") switches to Stopped.
        /// </summary>
        public void SetSessionFilter(string filter, bool scrollToSelected = false)
        {
            var toggleOff = (filter == "None") || (_activeFilter == filter);
            _activeFilter = toggleOff ? "" : filter;

            NotifyPropertyChanged(nameof(FilterAll));
            NotifyPropertyChanged(nameof(FilterChecked));
            NotifyPropertyChanged(nameof(FilterUnchecked));
            NotifyPropertyChanged(nameof(FilterEditing));
            NotifyPropertyChanged(nameof(FilterStopped));
            NotifyPropertyChanged(nameof(FilterCompleted));
            NotifyPropertyChanged(nameof(FilterActive));
            NotifyPropertyChanged(nameof(FilterReady));
            // Navigation, import and move availability read the filter state, so bindings are told
            // to re-read them.
            NotifyPropertyChanged(nameof(IsNavToPreviousSessionEnabled));
            NotifyPropertyChanged(nameof(IsNavToNextSessionEnabled));
            NotifyPropertyChanged(nameof(IsSessionFilterActive));
            NotifyPropertyChanged(nameof(EnableImportSessionMenu));
            NotifyPropertyChanged(nameof(CanMoveSession));

            // Applied before notifying ShowEmptyFilterPanel and EmptyFilterMessage, because those
            // read the rebuilt _filteredSessions.
            ApplySessionFilter();

            NotifyPropertyChanged(nameof(ShowEmptyFilterPanel));
            NotifyPropertyChanged(nameof(EmptyFilterMessage));

            // If nothing is selected after filtering, the first item in the list box is selected,
            // when there is one.
            if (SelectedSession == null)
            {
                if (MainPage?.SessionListBox.Items.Count > 0)
                    SelectSession(0);
            }

            // Without scrollToSelected, the method stops here and leaves the scroll position
            // alone.
            if (!scrollToSelected) return;

            // With a filter active, scroll the selected session to the top of the list
            // if it is visible; otherwise select the first visible session.
            if (_activeFilter != "")
            {
                // Keeps the current selection and brings it to the top if it passes the filter;
                // otherwise selects the first remaining item.
                if (_filteredSessions != null && SelectedSession != null
                    && _filteredSessions.Contains(SelectedSession))
                {
                    ScrollSessionToTop(SelectedSession);
                }
                else if (MainPage?.SessionListBox.Items.Count > 0)
                {
                    SelectSession(0);
                }
            }
            else
            {
                // _activeFilter == "": filter cleared. Always scroll to the selected session.
                EnsureSelectedSessionVisible();
            }
        }

        // Scrolls the session list so the given session's top edge aligns with the top of the
        // visible list area. Uses ScrollIntoView first (to ensure the item gets a container),
        // then applies a pixel-accurate second pass via the visual tree on the next layout cycle.
        private void ScrollSessionToTop(Session session)
        {
            // Does nothing when the main page or the session is missing.
            if (MainPage == null || session == null) return;
            var listBox = MainPage.SessionListBox;
            listBox.ScrollIntoView(session);
            // The second pass runs at Loaded priority, after layout has produced the item's
            // container, so the visual tree can be measured.
            MainPage.Dispatcher.BeginInvoke(new Action(() =>
            {
                var scrollViewer = VisualTreeUtilities.GetVisualChild<ScrollViewer>(listBox);
                if (scrollViewer == null) return;
                // Gives up silently when no container was generated for the session, leaving only
                // the ScrollIntoView result.
                if (!(listBox.ItemContainerGenerator.ContainerFromItem(session) is UIElement container)) return;
                // Measures the item's top relative to the scroll viewer and adds it to the current
                // offset. Example: offset 200 with the item 40 below the viewer's top gives 240,
                // so the item's top lines up with the viewer's top.
                var itemY = container.TransformToAncestor(scrollViewer)
                    .Transform(new Point(0, 0)).Y;
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + itemY);
            }), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Decides whether a session belongs to the active filter key; with no filter or an unknown
        /// key it returns false, so callers only use it with a key set.
        /// </summary>
        private bool SessionMatchesCurrentFilter(Session s)
        {
            switch (_activeFilter)
            {
                case "Checked":   return s.IsChecked;
                case "Unchecked": return !s.IsChecked;
                case "Editing":   return s.ShortStatus == "Editing" || s.ShortStatus == "Error";
                case "Stopped":   return s.ShortStatus == "Stopped" || s.ShortStatus == "Aborted" || s.ShortStatus == "Failed";
                case "Completed": return s.ShortStatus == "Successful" || s.ShortStatus == "Completed";
                case "Active":    return s.ShortStatus == "Initializing" || s.ShortStatus == "Collecting"
                                      || s.ShortStatus == "Processing" || s.ShortStatus == "Paused" || s.ShortStatus == "Stopping";
                case "Ready":     return s.ShortStatus == "Waiting" || s.ShortStatus == "Ready";
                default:          return false;
            }
        }

        /// <summary>
        /// Installs the filter for _activeFilter on the default view of Project.Sessions, which the
        /// session list shares; does nothing when there is no project or view.
        /// </summary>
        public void ApplySessionFilter()
        {
            if (Project?.Sessions == null) return;
            var view = CollectionViewSource.GetDefaultView(Project.Sessions);
            if (view == null) return;

            // DeferRefresh batches the filter change and the snapshot swap into a single refresh
            // when the using block ends.
            using (view.DeferRefresh())
            {
                if (_activeFilter == "")
                {
                    _filteredSessions = null;
                    view.Filter = null;
                    UnsubscribeFromActiveFilterUpdates();
                }
                else if (_activeFilter == "Active" || _activeFilter == "Stopped" ||
                         _activeFilter == "Completed" || _activeFilter == "Ready")
                {
                    // Status filters use a snapshot of the matching sessions, which is
                    // rebuilt whenever a session's status changes.
                    _filteredSessions = new HashSet<Session>(
                        Project.Sessions.Where(s => SessionMatchesCurrentFilter(s)));
                    // The view tests membership in the snapshot rather than re-evaluating the
                    // status, so a session moves in or out only when the snapshot is rebuilt.
                    view.Filter = SessionSnapshotFilter;
                    SubscribeToActiveFilterUpdates();
                }
                else
                {
                    // Other filters don't depend on the session status.
                    _filteredSessions = new HashSet<Session>(
                        Project.Sessions.Where(s => SessionMatchesCurrentFilter(s)));
                    view.Filter = SessionSnapshotFilter;
                    // The Checked and Unchecked snapshots are fixed until ApplySessionFilter runs
                    // again; status changes do not rebuild them.
                    UnsubscribeFromActiveFilterUpdates();
                }
            }
        }

        /// <summary>
        /// Items that are not Session objects always pass; sessions pass only when they are in the
        /// current snapshot.
        /// </summary>
        private bool SessionSnapshotFilter(object item)
        {
            var s = item as Session;
            if (s == null) return true;
            return _filteredSessions != null && _filteredSessions.Contains(s);
        }

        /// <summary>
        /// Hooks the session list and every session, so status changes rebuild a status filter.
        /// Unhooking first stops a double subscription when the filter is applied again.
        /// </summary>
        private void SubscribeToActiveFilterUpdates()
        {
            // Unhooks first, so calling this again for the same filter leaves exactly one handler
            // per session and on the collection.
            UnsubscribeFromActiveFilterUpdates();
            Project.Sessions.CollectionChanged += OnActiveFilterSessionsCollectionChanged;
            foreach (Session s in Project.Sessions)
                s.PropertyChanged += OnSessionPropertyChangedForActiveFilter;
        }

        private void UnsubscribeFromActiveFilterUpdates()
        {
            // Removing a handler that was never added has no effect, so this can safely run when
            // no filter was hooked.
            Project.Sessions.CollectionChanged -= OnActiveFilterSessionsCollectionChanged;
            foreach (Session s in Project.Sessions)
                s.PropertyChanged -= OnSessionPropertyChangedForActiveFilter;
        }

        /// <summary>
        /// Keeps the per-session status hook in step with the list: removed sessions are unhooked
        /// and added ones hooked, so new sessions also rebuild the snapshot.
        /// </summary>
        private void OnActiveFilterSessionsCollectionChanged(
            object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (Session s in e.OldItems)
                    s.PropertyChanged -= OnSessionPropertyChangedForActiveFilter;
            if (e.NewItems != null)
                foreach (Session s in e.NewItems)
                    s.PropertyChanged += OnSessionPropertyChangedForActiveFilter;
        }

        /// <summary>
        /// Reacts only to ShortStatus changes while a status filter is active, and merges a burst
        /// of changes into one dispatcher refresh through _activeFilterRefreshPending.
        /// </summary>
        private void OnSessionPropertyChangedForActiveFilter(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Session.ShortStatus)) return;
            if (_activeFilter != "Active" && _activeFilter != "Stopped" &&
                _activeFilter != "Completed" && _activeFilter != "Ready") return;
            if (_activeFilterRefreshPending) return;
            _activeFilterRefreshPending = true;

            // Keeps the selection from the time of the change, so it can be restored if the filter
            // is cleared below.
            var capturedSelected = SelectedSession;
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new Action(() =>
                {
                    // The pending flag is reset before any early return, so later status changes
                    // can schedule a new refresh.
                    _activeFilterRefreshPending = false;

                    // Guard against stale callback: filter may have been cleared while this was pending
                    if (_activeFilter != "Active" && _activeFilter != "Stopped" &&
                        _activeFilter != "Completed" && _activeFilter != "Ready") return;
                    if (Project?.Sessions == null) return;

                    // Rebuilds the snapshot from the current statuses, then refreshes the view so
                    // it re-runs SessionSnapshotFilter.
                    _filteredSessions = new HashSet<Session>(
                        Project.Sessions.Where(s => SessionMatchesCurrentFilter(s)));
                    CollectionViewSource.GetDefaultView(Project.Sessions)?.Refresh();

                    // Status changes also change which filter buttons have sessions, so
                    // availability is recomputed at the same time.
                    NotifySessionFilterAvailability();

                    var hasMatchingSessions = _filteredSessions.Count > 0;
                    NotifyPropertyChanged(nameof(ShowEmptyFilterPanel));

                    // An empty result keeps the filter during a run and only updates the message;
                    // outside a run, it clears the filter.
                    if (!hasMatchingSessions)
                    {
                        if (IsRunInProgress)
                        {
                            NotifyPropertyChanged(nameof(EmptyFilterMessage));
                        }
                        else
                        {
                            // _activeFilter is a status key here, so passing "" sets it to ""
                            // instead of toggling.
                            SetSessionFilter("", false);
                            if (capturedSelected != null &&
                                Project?.Sessions != null)
                            {
                                // Re-selects the session that was selected when the change
                                // happened, by its index in the unfiltered list, if it is still in
                                // the project.
                                int idx = Project.Sessions.IndexOf(capturedSelected);
                                if (idx >= 0) SelectSession(idx);
                            }
                        }
                    }
                    else if (SelectedSession == null ||
                             !_filteredSessions.Contains(SelectedSession))
                    {
                        // If the selection fell out of the rebuilt snapshot, the first visible
                        // item is selected instead.
                        var items = MainPage?.SessionListBox.Items;
                        if (items != null && items.Count > 0)
                            SelectSession(0);
                    }
                }));
        }

        /// <summary>
        /// The session toolbar's Show/Enable flags have private setters and notify only on change;
        /// they are set from elsewhere in the class.
        /// </summary>
        public bool ShowAddButton
        {
            get => _showAddButton;
            private set
            {
                if (_showAddButton != value)
                {
                    _showAddButton = value;
                    NotifyPropertyChanged(nameof(ShowAddButton));
                }
            }
        }

        public bool EnableAddButton
        {
            get => _enableAddButton;
            private set
            {
                if (_enableAddButton != value)
                {
                    _enableAddButton = value;
                    NotifyPropertyChanged(nameof(EnableAddButton));
                }
            }
        }

        public bool ShowDuplicateButton
        {
            get => _showDuplicateButton;
            private set
            {
                if (_showDuplicateButton != value)
                {
                    _showDuplicateButton = value;
                    NotifyPropertyChanged(nameof(ShowDuplicateButton));
                }
            }
        }

        public bool EnableDuplicateButton
        {
            get => _enableDuplicateButton;
            private set
            {
                if (_enableDuplicateButton != value)
                {
                    _enableDuplicateButton = value;
                    NotifyPropertyChanged(nameof(EnableDuplicateButton));
                }
            }
        }

        public bool ShowDeleteButton
        {
            get => _showDeleteButton;
            private set
            {
                if (_showDeleteButton != value)
                {
                    _showDeleteButton = value;
                    NotifyPropertyChanged(nameof(ShowDeleteButton));
                }
            }
        }

        public bool EnableDeleteButton
        {
            get => _enableDeleteButton;
            private set
            {
                if (_enableDeleteButton != value)
                {
                    _enableDeleteButton = value;
                    NotifyPropertyChanged(nameof(EnableDeleteButton));
                }
            }
        }

        public bool ShowResetButton
        {
            get => _showResetButton;
            private set
            {
                if (_showResetButton != value)
                {
                    _showResetButton = value;
                    NotifyPropertyChanged(nameof(ShowResetButton));
                }
            }
        }

        public bool EnableResetButton
        {
            get => _enableResetButton;
            private set
            {
                if (_enableResetButton != value)
                {
                    _enableResetButton = value;
                    NotifyPropertyChanged(nameof(EnableResetButton));
                }
            }
        }

        public bool ShowRunSeparator
        {
            get => _showRunSeparator;
            private set
            {
                if (_showRunSeparator != value)
                {
                    _showRunSeparator = value;
                    NotifyPropertyChanged(nameof(ShowRunSeparator));
                }
            }
        }

        public bool ShowRunAllSeparator
        {
            get => _showRunAllSeparator;
            private set
            {
                if (_showRunAllSeparator != value)
                {
                    _showRunAllSeparator = value;
                    NotifyPropertyChanged(nameof(ShowRunAllSeparator));
                }
            }
        }

        public bool ShowRunAllButton
        {
            get => _showRunAllButton;
            private set
            {
                if (_showRunAllButton != value)
                {
                    _showRunAllButton = value;
                    NotifyPropertyChanged(nameof(ShowRunAllButton));
                }
            }
        }

        /// <summary>
        /// Besides any other place that sets it, NotifySessionSelectionChanged recomputes this from
        /// the checkbox state each time the checks change.
        /// </summary>
        public bool EnableRunAllButton
        {
            get => _enableRunAllButton;
            private set
            {
                if (_enableRunAllButton != value)
                {
                    _enableRunAllButton = value;
                    NotifyPropertyChanged(nameof(EnableRunAllButton));
                }
            }
        }

        /// <summary>
        /// Like the other toolbar flags, this raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public bool ShowResumeAllButton
        {
            get => _showResumeAllButton;
            private set
            {
                if (_showResumeAllButton != value)
                {
                    _showResumeAllButton = value;
                    NotifyPropertyChanged(nameof(ShowResumeAllButton));
                }
            }
        }
        #endregion
    }
}
