/*
 * Turns navigation history entries back into what the main window shows. A state with a session
 * selects that session in the list. A state without one opens a settings page on a given tab. The
 * two log refresh methods post their work to the UI dispatcher and act only when the session given
 * is the selected one. New sessions get a generated, unused name and are added to
 * Project.Sessions, which the selection index, the filter and the move and count properties all
 * read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using SyviZa.Interfaces;
using SyviZa.Tools;
using SyviZa.View;

namespace SyviZa.ViewModel;

public partial class MainWindow_VM : MVVM.Base_VM, INavigatorObserver
{
    #region INavigatorObserver methods

    public void LoadMainSubPageState(PageState pageState)
    {
        // Every push here is matched by the PopBlockAdds posted from the finally block, so an
        // exception while restoring still releases it.
        Navigator.Get().PushBlockAdds();

        try
        {
            // The settings page being shown now is flagged before it is replaced by the restored
            // page.
            if (MainPage?.OverviewFrame.Content == ProjectSettingsPage)
            {
                ProjectSettingsPage.SetIgnoreTabSelection();
            }
            else if (MainPage?.OverviewFrame.Content == SyviZaSettingsPage)
            {
                SyviZaSettingsPage.SetIgnoreTabSelection();
            }

            if (pageState.session != null)
            {
                LoadMainSubPage(pageState.page);

                if (IsSessionFilterActive)
                {
                    // A restored session hidden by the active filter could not be selected, so the
                    // filter is cleared first.
                    if (_filteredSessions == null || !_filteredSessions.Contains(pageState.session))
                    {
                        SetSessionFilter("", false);
                    }
                }

                // Without a filter, DisplayIndex is 1-based, so a session with DisplayIndex 3 maps
                // to index 2. With a filter, the list box position is used, and -1 (not found, or
                // no MainPage) falls back to the DisplayIndex rule below.
                int newIndex = _filteredSessions == null ? pageState.session.DisplayIndex - 1 : MainPage?.SessionListBox.Items.IndexOf(pageState.session) ?? -1;
                if (newIndex < 0)
                {
                    newIndex = pageState.session.DisplayIndex - 1;
                }

                // Assigning only on a change skips the setter when the index already matches.
                if (SelectedSessionIndex != newIndex)
                {
                    SelectedSessionIndex = newIndex;
                }

                if (MainPage != null)
                {
                    MainPage.SessionListBox.ScrollIntoView(SelectedSession);
                    // The container can be null when the list box has not generated the item,
                    // hence the null-conditional Focus.
                    ListBoxItem? lbi = (ListBoxItem) MainPage.SessionListBox.ItemContainerGenerator.ContainerFromItem(MainPage.SessionListBox.SelectedItem);
                    lbi?.Focus();                 
                }
            }
            else
            {
                if (pageState.page == SyviZaSettingsPage)
                {
                    SyviZaSettingsPage.SetIgnoreTabSelection();
                }
                else if (pageState.page == ProjectSettingsPage)
                {
                    ProjectSettingsPage.SetIgnoreTabSelection();
                }
                LoadMainSubPage(pageState.page);

                // Select tab
                if (pageState.tabIndex >= 0)
                {
                    // Stays -1 for any page other than the two settings pages, so the check below
                    // leaves their tabs untouched.
                    int tbcStartIndex = -1;
                    if (pageState.page == SyviZaSettingsPage)
                    {
                        tbcStartIndex = SyviZaSettingsPage.tbcSyviZaSettingsPage.SelectedIndex;
                    }
                    else if (pageState.page == ProjectSettingsPage)
                    {
                        tbcStartIndex = ProjectSettingsPage.tbcProjectSettingsPage.SelectedIndex;
                    }

                    // The tab is changed only when the page reports a valid current selection that
                    // differs from the stored one.
                    if (tbcStartIndex >= 0 && tbcStartIndex != pageState.tabIndex)
                    {
                        if (pageState.page == SyviZaSettingsPage)
                        {
                            SyviZaSettingsPage.tbcSyviZaSettingsPage.SelectedIndex = pageState.tabIndex;
                        }
                        else if (pageState.page == ProjectSettingsPage)
                        {
                            ProjectSettingsPage.tbcProjectSettingsPage.SelectedIndex = pageState.tabIndex;
                        }
                    }
                }
            }
        }
        finally
        {
            // Background priority runs the pop after the selection and layout work already queued
            // at higher priority, so that work still sees the block.
            Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () => 
            { 
                Navigator.Get().PopBlockAdds();
            });
        }
    }

    /// <summary>
    /// Runs on the dispatcher and compares DisplayIndex, so only the selected session reloads;
    /// other sessions keep NewProgressLogDataAvailable set.
    /// </summary>
    public void RefreshProgressLog(Session session)
    {
        Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, () =>
        {
            if (SelectedSession?.DisplayIndex == session.DisplayIndex)
            {
                ReloadProgressLog();
                SelectedSession.NewProgressLogDataAvailable = false;
            }
        });
    }


    /// <summary>
    /// Same pattern as RefreshProgressLog, for the error log.
    /// </summary>
    public void RefreshErrorLog(Session session)
    {
        Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, () =>
        {
            if (SelectedSession?.DisplayIndex == session.DisplayIndex)
            {
                ReloadErrorLog(true);
                SelectedSession.NewErrorLogDataAvailable = false;
            }
        });
    }

    #endregion

    /// <summary>
    /// Matches the enum member names exactly, such as "_12"; any other string, null included,
    /// yields _9.
    /// </summary>
    FontSize _ConvertStringToFontSize(string strSize)
    {
        return strSize switch
        {
            nameof(FontSize._6) => FontSize._6,
            nameof(FontSize._7) => FontSize._7,
            nameof(FontSize._8) => FontSize._8,
            nameof(FontSize._9) => FontSize._9,
            nameof(FontSize._10) => FontSize._10,
            nameof(FontSize._11) => FontSize._11,
            nameof(FontSize._12) => FontSize._12,
            nameof(FontSize._13) => FontSize._13,
            nameof(FontSize._14) => FontSize._14,
            nameof(FontSize._15) => FontSize._15,
            nameof(FontSize._16) => FontSize._16,
            nameof(FontSize._17) => FontSize._17,
            nameof(FontSize._18) => FontSize._18,
            nameof(FontSize._19) => FontSize._19,
            nameof(FontSize._20) => FontSize._20,
            _ => FontSize._9,
        };
    }

    public bool HasTwoOrMoreSessions => Project?.Sessions?.Count > 1;
    /// <summary>
    /// Moving is also blocked while a filter hides sessions or a console is running.
    /// </summary>
    public bool CanMoveSession => Project?.Sessions?.Count > 1 && !IsSessionFilterActive && !HasConsoleRunning;
    #region Sessions

    /// <summary>
    /// During startup UpdateVisibleSections is skipped; the session ini is always saved and the new
    /// session selected.
    /// </summary>
    private void _CreateSession(string projectFolderPath, bool saveProjectIniFile, bool onStartup = false, string UID = "")
    {
        Session session = new Session(this, projectFolderPath, GetNextSessionName(projectFolderPath), UID);
        if (!onStartup)
        {
            session.UpdateVisibleSections();
        }

        AddSession(session, saveProjectIniFile, true, true);

        // Open "Source" expander in "Session Settings" UI
        SessionSettingsPage.OpenSourceExpander(false);
    }

    /// <summary>
    /// Template placeholders: "?" becomes the project name, ":" today's date as yyyy-MM-dd, and "*"
    /// the counter padded by Helpers.PadLeftIndex. The counter rises until the name is neither an
    /// existing session name nor an existing settings ini file in the project folder.
    /// </summary>
    public string GetNextSessionName(string projectFolderPath)
    {
        List<string> sessionNames = [];
        foreach (Session s in Project.Sessions)
        {
            sessionNames.Add(s.Name);
        }

        string template = SyviZaSettings_VM.Get().SessionNameTemplate;

        string findstr = Regex.Escape("?");
        template = Regex.Replace(template, findstr, ProjectSettings_VM.Get().Name);

        DateTime dtNow = DateTime.Now;
        findstr = Regex.Escape(":");
        template = Regex.Replace(template, findstr, dtNow.ToString("yyyy-MM-dd"));
        // Starts at 1 when the counter is reset or the converter edition is active; otherwise it
        // starts at the configured SessionCounterStart.
        int counter = SyviZaSettings_VM.Get().ResetSessionCounter || A4MLicense.IsConverterEdition ? 1 : SyviZaSettings_VM.Get().SessionCounterStart;
        if (template.Contains("*"))
        {
            findstr = Regex.Escape("*");
            string sessionName = Regex.Replace(template, findstr, Helpers.PadLeftIndex(counter, 3));
                       
            while (sessionNames.Contains(sessionName) || File.Exists(projectFolderPath + Path.DirectorySeparatorChar + sessionName + App.SettingsIniExt))
            {
                sessionName = Regex.Replace(template, findstr, Helpers.PadLeftIndex(++counter, 3));
            }
            return sessionName;
        }

        // With no "*" in the template, the padded counter is appended to the end instead.
        while (sessionNames.Contains(template + Helpers.PadLeftIndex(counter, 3))
            || File.Exists(projectFolderPath + Path.DirectorySeparatorChar + template + Helpers.PadLeftIndex(counter, 3) + App.SettingsIniExt))
        {
            counter++;
        }
        return template + Helpers.PadLeftIndex(counter, 3);
    }

    /// <summary>
    /// Returns false, without subscribing or adding, when a session name matches ignoring case.
    /// Otherwise it returns the project ini save result. On a failed save the session has already
    /// been added.
    /// </summary>
    public bool AddSession(Session session, bool saveProjectIniFile, bool saveSessionIniFile, bool selectLastSession)
    {
        // Check if session name already exists
        if (Project.Sessions.Any(s => string.Equals(s.Name, session.Name, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        if (HasConsoleRunning)
        {
            // A session added while a console runs starts unchecked.
            session.IsChecked = false;
        }

        // Handlers are attached before the session joins the list.
        session.Started += Session_Started;
        session.Finished += Session_Finished;
        session.Finalized += Session_Finalized;

        Project.Sessions.Add(session);

        if (saveProjectIniFile)
        {
            // Set only on the path that saves the project ini.
            _selectSessionSettingsPage = true;
        }

        if (selectLastSession)
        {
            SelectLastSession();
        }

        bool isAdded = true;
        if (saveProjectIniFile)
        {
            isAdded = Project.SaveProjectIniFile(false);
        }

        if (saveSessionIniFile && isAdded)
        {
            // Skipped when the project ini save fails.
            session.SaveSessionIniFile(true, false);
        }

        if (!IsLoadingProject)
        {
            // Skipped while a project is loading.
            UpdateUI_SessionsItems();
        }

        return isAdded;
    }
    #endregion
}
