/*
 * Keeps GUI settings that persist between sessions on one lazily created shared object, and moves
 * them between the view models and the .ini file at App.GuiIniPath. ReadGuiIniFile parses the file
 * with IniFileReader and pushes each value it finds into MainWindow_VM, A4MEditor_VM,
 * SyviZaSettings_VM and ProjectSettings_VM, using fixed defaults for some keys. SaveGuiIniFile
 * loads the existing file into an IniFileReaderWriter, lets _MergeGuiIniFileLines update or insert
 * keys section by section while other lines stay, and then writes it back. The merge takes window
 * and expander state from the live UI on the dispatcher thread. Exceptions are swallowed, so a
 * failure leaves the settings unchanged.
 */
namespace SyviZa.ViewModel;

#region Using statements

using SyviZa.Singletons;
using SyviZa.Tools;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using WinInterop = System.Windows.Interop;

#endregion

/// <summary>
/// This is a singleton for Gui user interface settings that have to be saved from session to session.
/// </summary>
public sealed class Gui : MVVM.Base_VM
{
    /// <summary>
    /// Lazy&lt;T&gt; built with only a factory is thread-safe by default. The first Get call from
    /// any thread runs the Gui constructor exactly once, and every later call returns that same
    /// object.
    /// </summary>
    private static readonly Lazy<Gui> lazy = new(() => new Gui());
    /// <summary>
    /// Returns the shared instance. Values loaded by ReadGuiIniFile, such as Zoom and
    /// F1HintDisplayCount, are held on this object, and SaveGuiIniFile writes them back from it.
    /// </summary>
    public static Gui Get() => lazy.Value;

    /// <summary>
    /// Set once in the constructor. Inside the dispatcher call, the merge reads MainWindow and
    /// SessionSettingsPage through this field, while the other members call MainWindow_VM.Get()
    /// directly each time.
    /// </summary>
    MainWindow_VM _mainWindow_VM;

    /// <summary>
    /// Used to save the original number count shown for displaying the txtSubjectFilter cue experience.
    /// </summary>
    public int F1HintDisplayCount { get; set; }

    bool _isSourceSettingsExpandedOnStart;
    /// <summary>
    /// Raises the change notification only when the value really changes, so loading the same value
    /// again refreshes nothing. ReadGuiIniFile sets it from the UI section, but the merge saves the
    /// live source expander's IsExpanded rather than this property.
    /// </summary>
    public bool IsSourceSettingsExpandedOnStart
    {
        get => _isSourceSettingsExpandedOnStart;
        set
        {
            if (_isSourceSettingsExpandedOnStart != value)
            {
                _isSourceSettingsExpandedOnStart = value;
                NotifyPropertyChanged("IsSourceSettingsExpandedOnStart");
            }
        }
    }

    bool _isTargetSettingsExpandedOnStart;
    /// <summary>
    /// Same change-only notification as the source flag. The saved value comes from the target
    /// expander on the session settings page at save time, not from this property.
    /// </summary>
    public bool IsTargetSettingsExpandedOnStart
    {
        get => _isTargetSettingsExpandedOnStart;
        set
        {
            if (_isTargetSettingsExpandedOnStart != value)
            {
                _isTargetSettingsExpandedOnStart = value;
                NotifyPropertyChanged("IsTargetSettingsExpandedOnStart");
            }
        }
    }

    bool _isFilterSettingsExpandedOnStart;
    /// <summary>
    /// Loaded from IsFilterSettingsExpandedOnStart in the UI section. Like the other two flags, it
    /// can be overwritten by InitExpanders if any of the three keys is missing.
    /// </summary>
    public bool IsFilterSettingsExpandedOnStart
    {
        get => _isFilterSettingsExpandedOnStart;
        set
        {
            if (_isFilterSettingsExpandedOnStart != value)
            {
                _isFilterSettingsExpandedOnStart = value;
                NotifyPropertyChanged("IsFilterSettingsExpandedOnStart");
            }
        }
    }

    /// <summary>
    /// Construct the object.
    /// </summary>
    public Gui()
    {
        // Taken before the Init calls. _MergeGuiIniFileLines later reaches the main window and the
        // settings page only through this cached reference.
        _mainWindow_VM = MainWindow_VM.Get();

        // Gives the expander flags valid starting values, so they are defined even if
        // ReadGuiIniFile is never called or stops early on an exception.
        InitExpanders();
        // The _zoom field starts at 0, so setting 1.0 here counts as a change and is forwarded to
        // MainWindow_VM.Get().Zoom while the object is being built.
        InitZoom();
    }

    /// <summary>
    /// Default layout: source and target open, filter closed. ReadGuiIniFile calls this again when
    /// any of the three UI expander keys is missing, so the three flags are replaced as a group
    /// rather than one by one.
    /// </summary>
    public void InitExpanders()
    {
        IsSourceSettingsExpandedOnStart = true;
        IsTargetSettingsExpandedOnStart = true;
        IsFilterSettingsExpandedOnStart = false;
    }

    /// <summary>
    /// Sets both the live zoom and SavZoom to 100%. The file stores zoom as a whole percent, so 1.0
    /// here corresponds to a stored 100.
    /// </summary>
    public void InitZoom()
    {
        Zoom = 1.0;
        SavZoom = 1.0;
    }

    /// <summary>
    /// Save the GUI .ini file.
    /// </summary>
    public void SaveGuiIniFile()
    {
        try
        {
            // The writer is opened on the same path that ReadGuiIniFile reads. Its Lines list is
            // the structure the merge edits in place before WriteFile puts it back on disk.
            IniFileReaderWriter iniFileReaderWriter = new(App.GuiIniPath);

            // Read the .ini file to merge with what we have.
            iniFileReaderWriter.ReadGuiIniFile();

            // The merge has its own catch blocks, so a failure partway through still lets
            // WriteFile run and save whatever lines were already changed. Only exceptions from
            // construction, reading or writing reach the catch below, and they are dropped with no
            // report.
            _MergeGuiIniFileLines(ref iniFileReaderWriter);

            // Write the .ini file.
            iniFileReaderWriter.WriteFile(false);
        }

        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Merge in any .ini file lines and then modify the .ini file lines to reflect any new or modified values.
    /// </summary>
    void _MergeGuiIniFileLines(ref IniFileReaderWriter iniFileReaderWriter)
    {
        // Create the defaults.
        bool isSourceSettingsExpandedOnStart = true;
        bool isTargetSettingsExpandedOnStart = false;
        bool isFilterSettingsExpandedOnStart = false;
        bool compactSessionView = false;
        bool showFilterButtons = false;
        bool duplicateIncludeData = false;
        bool duplicateOpenAfterDuplicate = true;
        // If the dispatcher step below fails or there is no Application, these values are what
        // gets written. That means window bounds of 0, Normal state, and the flag defaults set
        // above.
        double mainWindow_Left = 0;
        double mainWindow_Top = 0;
        double mainWindow_Width = 0;
        double mainWindow_Height = 0;
        WindowState windowState = WindowState.Normal;

        try
        {
            // WPF elements may only be read on the thread that owns them, so the reads run inside
            // Dispatcher.Invoke. Invoke is synchronous and blocks until the lambda has filled the
            // locals, so the file edits further down see the captured values. When
            // Application.Current is null, the ?. skips the call and the defaults stay.
            Application.Current?.Dispatcher.Invoke(new Action(() =>
            {
                // In Normal state the window's current Left, Top, Width and Height are saved. In
                // any other state, the WindowLeftAtStart/TopAtStart/WidthAtStart/HeightAtStart
                // values held by MainWindow are saved instead.
                if (_mainWindow_VM.MainWindow.WindowState == WindowState.Normal)
                {
                    mainWindow_Left = _mainWindow_VM.MainWindow.Left;
                    mainWindow_Top = _mainWindow_VM.MainWindow.Top;
                    mainWindow_Width = _mainWindow_VM.MainWindow.Width;
                    mainWindow_Height = _mainWindow_VM.MainWindow.Height;
                }

                else
                {
                    mainWindow_Left = _mainWindow_VM.MainWindow.WindowLeftAtStart;
                    mainWindow_Top = _mainWindow_VM.MainWindow.WindowTopAtStart;
                    mainWindow_Width = _mainWindow_VM.MainWindow.WindowWidthAtStart;
                    mainWindow_Height = _mainWindow_VM.MainWindow.WindowHeightAtStart;
                }

                // The state is saved as it stands. A maximized window is therefore written as
                // Maximized together with the AtStart bounds taken in the else branch.
                windowState = _mainWindow_VM.MainWindow.WindowState;
                // Expander state comes from the live expanders on the session settings page, not
                // from this class's IsXxxExpandedOnStart properties. Whatever the user left open
                // at save time is what the next ReadGuiIniFile loads.
                isSourceSettingsExpandedOnStart = _mainWindow_VM.SessionSettingsPage.expanderSourceSettings.IsExpanded;
                isTargetSettingsExpandedOnStart = _mainWindow_VM.SessionSettingsPage.expanderTargetSettings.IsExpanded;
                isFilterSettingsExpandedOnStart = _mainWindow_VM.SessionSettingsPage.expanderFilterSettings.IsExpanded;
                // CompactSessionView, ShowFilterButtons and the two duplicate options are copied
                // from MainWindow_VM here, because their properties are read in the same UI-thread
                // call as the window values.
                compactSessionView = _mainWindow_VM.CompactSessionView;
                showFilterButtons = _mainWindow_VM.ShowFilterButtons;
                duplicateIncludeData = _mainWindow_VM.DuplicateIncludeData;
                duplicateOpenAfterDuplicate = _mainWindow_VM.DuplicateOpenAfterDuplicate;
            }));
        }

        catch (Exception)  // This can happen when shutting down.
        { }

        // A separate try keeps the file edits apart from the UI read. A failure on the UI thread
        // only leaves the defaults in place, and the lines are still merged.
        try
        {
            // INI
            bool inserted = false;

            // When given a bare section name, FindFullKey is used here as a header lookup: a
            // result of 0 or more is the index of the header line, and a negative result means the
            // section is absent.
            int section = iniFileReaderWriter.FindFullKey("ini", 0);
            // lastLine is the insertion cursor shared by every section below, and each insert uses
            // ++lastLine, so a new line lands right after the last one placed. Starting at -1 puts
            // a missing INI section at the very top: a blank line at 0, the header at 1,
            // FileVersion at 2 and a closing blank at 3.
            int lastLine = -1;

            if (section >= 0)
            {
                // Worked case: the header is at 4, keys are at 5 and 6, and a blank line is at 7.
                // The loop sets lastLine to 5 and then 6, and stops at 7, so a new key is inserted
                // at 7 and pushes the blank line down to 8.
                lastLine = section;
                section++;

                // The walk needs a BLANK, END or SECTION line after the section's keys to stop. If
                // the index ever ran past the list, the exception would end the rest of the merge
                // through the catch at the bottom.
                while ((iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.BLANK) &&
                       (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.END) &&
                       (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.SECTION))
                {
                    lastLine = section++;
                }
            }

            else
            {
                // inserted records that this pass created the section, so a closing blank line is
                // added after its keys at the end of the block. A section that already existed
                // keeps its own spacing.
                inserted = true;
                // When the section is missing, lastLine still points at the last line placed for
                // the previous section, or -1 for INI. The new section is therefore placed
                // directly after it: first a separating blank line, then the header.
                iniFileReaderWriter.InsertBlankLine(++lastLine);
                iniFileReaderWriter.InsertSectionLine(++lastLine, "INI");
            }

            // Each key is looked up just before it is changed. Because of that, the index is
            // current even though earlier insertions have shifted the lines below them.
            int lineIndex = iniFileReaderWriter.FindFullKey("ini.fileversion", 0);

            // Most keys up to the end of the UI section follow this shape. A missing key is
            // inserted at the cursor with its lowercase full key and display name. A key that is
            // present only has its value replaced where it stands, so its position in the file
            // does not change.
            if (lineIndex < 0)
            {
                // App.CurrentVersionGuiIni is written on every save, whatever version number the
                // file held before.
                iniFileReaderWriter.InsertLine(++lastLine, "ini.fileversion", "FileVersion", App.CurrentVersionGuiIni);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, App.CurrentVersionGuiIni);
            }

            // Adds the closing blank line only for a section created in this pass, so that the
            // next section stays separated from this one.
            if (inserted)
            {
                iniFileReaderWriter.InsertBlankLine(++lastLine);
            }

            // APP
            inserted = false;

            // From here on, each block reuses section, lineIndex, lastLine and inserted. inserted
            // is cleared at the start of each block so that one section's creation does not add a
            // blank line after the next.
            section = iniFileReaderWriter.FindFullKey("app", 0);

            if (section >= 0)
            {
                lastLine = section;
                section++;

                // Same walk as for INI. It moves lastLine to the last key line of App, so that new
                // keys stay inside that section.
                while ((iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.BLANK) &&
                       (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.END) &&
                       (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.SECTION))
                {
                    lastLine = section++;
                }
            }

            else
            {
                inserted = true;
                iniFileReaderWriter.InsertBlankLine(++lastLine);
                iniFileReaderWriter.InsertSectionLine(++lastLine, "App");
            }

            lineIndex = iniFileReaderWriter.FindFullKey("app.hasrestarted", 0);

            if (lineIndex < 0)
            {
                // Written from App's static HasRestarted. ReadGuiIniFile restores App.HasRestarted
                // from this key and sets it to false when the key is absent.
                iniFileReaderWriter.InsertLine(++lastLine, "app.hasrestarted", "HasRestarted",
                    App.HasRestarted);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, App.HasRestarted);
            }

            if (inserted)
            {
                iniFileReaderWriter.InsertBlankLine(++lastLine);
            }

            // EDITOR
            inserted = false;

            // The Editor block stores the font family, the size and the wrap flag, all read from
            // A4MEditor_VM's editor format at save time.
            section = iniFileReaderWriter.FindFullKey("editor", 0);

            if (section >= 0)
            {
                lastLine = section;
                section++;

                while ((iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.BLANK) &&
                       (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.END) &&
                       (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.SECTION))
                {
                    lastLine = section++;
                }
            }

            else
            {
                inserted = true;
                iniFileReaderWriter.InsertBlankLine(++lastLine);
                iniFileReaderWriter.InsertSectionLine(++lastLine, "Editor");
            }

            lineIndex = iniFileReaderWriter.FindFullKey("editor.fontname", 0);

            if (lineIndex < 0)
            {
                // The family is stored as its ToString text. ReadGuiIniFile rebuilds it with new
                // FontFamily(name), so the text written here is exactly what the constructor
                // receives on the next start.
                iniFileReaderWriter.InsertLine(++lastLine, "editor.fontname", "FontName",
                     A4MEditor_VM.Get().Editor_VM.Format.Family.ToString());
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex,
                    A4MEditor_VM.Get().Editor_VM.Format.Family.ToString());
            }


            lineIndex = iniFileReaderWriter.FindFullKey("editor.fontsize", 0);

            if (lineIndex < 0)
            {
                // ReadGuiIniFile reads this key as an int and uses 12 when it is missing.
                iniFileReaderWriter.InsertLine(++lastLine, "editor.fontsize", "FontSize",
                     A4MEditor_VM.Get().Editor_VM.Format.Size);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, A4MEditor_VM.Get().Editor_VM.Format.Size);
            }


            lineIndex = iniFileReaderWriter.FindFullKey("editor.formatwrap", 0);

            if (lineIndex < 0)
            {
                // Only Wrap versus anything else is stored. WrapWithOverflow and NoWrap are both
                // saved as false, and false reads back as TextWrapping.NoWrap.
                iniFileReaderWriter.InsertLine(++lastLine, "editor.formatwrap", "FormatWrap",
                    A4MEditor_VM.Get().Editor_VM.Format.Wrap == TextWrapping.Wrap);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex,
                    A4MEditor_VM.Get().Editor_VM.Format.Wrap == TextWrapping.Wrap);
            }

            if (inserted)
            {
                iniFileReaderWriter.InsertBlankLine(++lastLine);
            }

            // GUI
            inserted = false;

            // The GUI section holds the window bounds, the window state and the zoom.
            section = iniFileReaderWriter.FindFullKey("gui", 0);

            if (section >= 0)
            {
                lastLine = section;
                section++;

                while ((iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.BLANK) &&
                       (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.END) &&
                       (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.SECTION))
                {
                    lastLine = section++;
                }
            }

            else
            {
                inserted = true;
                iniFileReaderWriter.InsertBlankLine(++lastLine);
                iniFileReaderWriter.InsertSectionLine(++lastLine, "GUI");
            }

            lineIndex = iniFileReaderWriter.FindFullKey("gui.windowleft", 0);

            if (lineIndex < 0)
            {
                // The four bound values are those captured on the UI thread above. If that step
                // failed, they are the default 0.
                iniFileReaderWriter.InsertLine(++lastLine, "gui.windowleft", "WindowLeft", mainWindow_Left);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, mainWindow_Left);
            }


            lineIndex = iniFileReaderWriter.FindFullKey("gui.windowtop", 0);

            if (lineIndex < 0)
            {
                iniFileReaderWriter.InsertLine(++lastLine, "gui.windowtop", "WindowTop", mainWindow_Top);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, mainWindow_Top);
            }


            lineIndex = iniFileReaderWriter.FindFullKey("gui.windowwidth", 0);

            if (lineIndex < 0)
            {
                iniFileReaderWriter.InsertLine(++lastLine, "gui.windowwidth", "WindowWidth", mainWindow_Width);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, mainWindow_Width);
            }


            lineIndex = iniFileReaderWriter.FindFullKey("gui.windowheight", 0);

            if (lineIndex < 0)
            {
                iniFileReaderWriter.InsertLine(++lastLine, "gui.windowheight", "WindowHeight", mainWindow_Height);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, mainWindow_Height);
            }


            lineIndex = iniFileReaderWriter.FindFullKey("gui.windowstate", 0);

            if (lineIndex < 0)
            {
                // windowState is Normal unless the dispatcher call managed to read the live state.
                iniFileReaderWriter.InsertLine(++lastLine, "gui.windowstate", "WindowState", windowState);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, windowState);
            }

            lineIndex = iniFileReaderWriter.FindFullKey("gui.zoom", 0);

            if (lineIndex < 0)
            {
                // Zoom is stored as a whole percent. Convert.ToInt32 rounds to the nearest integer
                // with ties going to the even value: 1.25 is written as 125, and 1.125 gives
                // 112.5, which becomes 112 and reads back as 1.12.
                iniFileReaderWriter.InsertLine(++lastLine, "gui.zoom", "Zoom", Convert.ToInt32(Zoom * 100));
            }

            else
            {
                // An existing line is updated with the same percent form. ReadGuiIniFile expects
                // that form and accepts only 100 to 250.
                iniFileReaderWriter.ModifyValue(lineIndex, Convert.ToInt32(Zoom * 100));
            }

            if (inserted)
            {
                iniFileReaderWriter.InsertBlankLine(++lastLine);
            }

            // PROJECT
            // The project settings will be saved in individual project files and we don't want to save any project settings
            // in the GUI .ini file.
            lineIndex = iniFileReaderWriter.FindFullKey("project", 0);

            // The Project section header line and its lastprojectpath key are marked SKIP one at a
            // time. Nothing is inserted for Project, so lastLine stays where the GUI section left
            // it.
            if (lineIndex >= 0)
            {
                iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
            }

            lineIndex = iniFileReaderWriter.FindFullKey("project.lastprojectpath", 0);

            if (lineIndex >= 0)
            {
                // The key is found by its full dotted name, so it is marked even if it has drifted
                // away from its header line.
                iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
            }

            if (inserted)
            {
                iniFileReaderWriter.InsertBlankLine(++lastLine);
            }

            // SPLITTER
            inserted = false;

            // The Splitter section takes both widths from the MementoSplitterState singleton at
            // the moment of saving.
            section = iniFileReaderWriter.FindFullKey("splitter", 0);

            if (section >= 0)
            {
                lastLine = section;
                section++;

                while ((iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.BLANK) &&
                       (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.END) &&
                       (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.SECTION))
                {
                    lastLine = section++;
                }
            }

            else
            {
                inserted = true;
                iniFileReaderWriter.InsertBlankLine(++lastLine);
                iniFileReaderWriter.InsertSectionLine(++lastLine, "Splitter");
            }

            lineIndex = iniFileReaderWriter.FindFullKey("splitter.sessionswidth", 0);

            if (lineIndex < 0)
            {
                // The sessions pane width is written as MementoSplitterState holds it, with no
                // rounding or range check here.
                iniFileReaderWriter.InsertLine(++lastLine, "splitter.sessionswidth", "SessionsWidth",
                    MementoSplitterState.Get().SessionsWidth);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, MementoSplitterState.Get().SessionsWidth);
            }


            lineIndex = iniFileReaderWriter.FindFullKey("splitter.settingswidth", 0);

            if (lineIndex < 0)
            {
                // The settings pane width follows the same pattern, placed right after
                // SessionsWidth when the section is new.
                iniFileReaderWriter.InsertLine(++lastLine, "splitter.settingswidth", "SettingsWidth",
                    MementoSplitterState.Get().SettingsWidth);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, MementoSplitterState.Get().SettingsWidth);
            }

            if (inserted)
            {
                iniFileReaderWriter.InsertBlankLine(++lastLine);
            }

            // UI
            inserted = false;

            section = iniFileReaderWriter.FindFullKey("ui", 0);

            if (section >= 0)
            {
                // Worked case: if the UI section exists, the cursor moves to its last key, so any
                // newly added flag such as ThemeMode is appended inside UI rather than after the
                // next header.
                lastLine = section;
                section++;

                while ((iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.BLANK) &&
                       (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.END) &&
                       (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.SECTION))
                {
                    lastLine = section++;
                }
            }

            else
            {
                inserted = true;
                iniFileReaderWriter.InsertBlankLine(++lastLine);
                iniFileReaderWriter.InsertSectionLine(++lastLine, "UI");
            }

            // In a new section the keys appear in the order of these blocks, so the target flag
            // comes after F1HintDisplayCount. In an existing file, present keys keep their old
            // positions because they are only modified in place.
            lineIndex = iniFileReaderWriter.FindFullKey("ui.issourcesettingsexpandedonstart", 0);

            if (lineIndex < 0)
            {
                iniFileReaderWriter.InsertLine(++lastLine, "ui.issourcesettingsexpandedonstart", "IsSourceSettingsExpandedOnStart",
                    isSourceSettingsExpandedOnStart);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, isSourceSettingsExpandedOnStart);
            }


            // Saved from the live filter expander captured earlier. ReadGuiIniFile needs this key
            // and the source and target keys together, or it falls back to InitExpanders.
            lineIndex = iniFileReaderWriter.FindFullKey("ui.isfiltersettingsexpandedonstart", 0);

            if (lineIndex < 0)
            {
                iniFileReaderWriter.InsertLine(++lastLine, "ui.isfiltersettingsexpandedonstart", "IsFilterSettingsExpandedOnStart",
                    isFilterSettingsExpandedOnStart);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, isFilterSettingsExpandedOnStart);
            }


            // These four flags mirror MainWindow_VM properties captured on the UI thread. If that
            // capture failed, the defaults false, false, false and true are written.
            lineIndex = iniFileReaderWriter.FindFullKey("ui.compactsessionview", 0);

            if (lineIndex < 0)
            {
                iniFileReaderWriter.InsertLine(++lastLine, "ui.compactsessionview", "CompactSessionView",
                    compactSessionView);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, compactSessionView);
            }


            lineIndex = iniFileReaderWriter.FindFullKey("ui.showfilterbuttons", 0);

            if (lineIndex < 0)
            {
                iniFileReaderWriter.InsertLine(++lastLine, "ui.showfilterbuttons", "ShowFilterButtons",
                    showFilterButtons);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, showFilterButtons);
            }


            lineIndex = iniFileReaderWriter.FindFullKey("ui.duplicateincludedata", 0);

            if (lineIndex < 0)
            {
                iniFileReaderWriter.InsertLine(++lastLine, "ui.duplicateincludedata", "DuplicateIncludeData",
                    duplicateIncludeData);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, duplicateIncludeData);
            }


            lineIndex = iniFileReaderWriter.FindFullKey("ui.duplicateopenafterduplicate", 0);

            if (lineIndex < 0)
            {
                iniFileReaderWriter.InsertLine(++lastLine, "ui.duplicateopenafterduplicate", "DuplicateOpenAfterDuplicate",
                    duplicateOpenAfterDuplicate);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, duplicateOpenAfterDuplicate);
            }


            lineIndex = iniFileReaderWriter.FindFullKey("ui.f1hintdisplaycount", 0);

            if (lineIndex < 0)
            {
                // Written from this object's property. ReadGuiIniFile sets the property only when
                // the key is found, so the count carries from one session to the next.
                iniFileReaderWriter.InsertLine(++lastLine, "ui.f1hintdisplaycount", "F1HintDisplayCount",
                    F1HintDisplayCount);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, F1HintDisplayCount);
            }

            // This seems to force this lines to forever be skipped and thus removed.
            // Since this key light past had been used, then we want it to now be deleted.
            lineIndex = iniFileReaderWriter.FindFullKey("ui.f1hintshown", 0);

            if (lineIndex >= 0)
            {
                iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
            }

            lineIndex = iniFileReaderWriter.FindFullKey("ui.istargetsettingsexpandedonstart", 0);

            if (lineIndex < 0)
            {
                // Written from the captured target expander state, or from the default false when
                // the UI read did not run.
                iniFileReaderWriter.InsertLine(++lastLine, "ui.istargetsettingsexpandedonstart",
                    "IsTargetSettingsExpandedOnStart", isTargetSettingsExpandedOnStart);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, isTargetSettingsExpandedOnStart);
            }


            lineIndex = iniFileReaderWriter.FindFullKey("ui.thememode", 0);

            if (lineIndex < 0)
            {
                // ThemeMode is taken from SyviZaSettings_VM when saving, while ReadGuiIniFile
                // applies the stored value to MainWindow_VM.ThemeMode.
                iniFileReaderWriter.InsertLine(++lastLine, "ui.thememode", "ThemeMode",
                    SyviZaSettings_VM.Get().ThemeMode);
            }

            else
            {
                iniFileReaderWriter.ModifyValue(lineIndex, SyviZaSettings_VM.Get().ThemeMode);
            }

            // Removed.  Since this key had been used, then we want it to now be deleted.
            lineIndex = iniFileReaderWriter.FindFullKey("ui.darkmode", 0);

            // Once this SKIP line is left out of the written file, the next ReadGuiIniFile finds
            // no darkmode key and goes on to read thememode.
            if (lineIndex >= 0)
            {
                iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
            }

            if (inserted)
            {
                iniFileReaderWriter.InsertBlankLine(++lastLine);
            }

            // UI - MailFormats
            // Delete these older versions of the .ini lines if they are present since they are now stored in the
            // new UI-Source and UI-Target sections.
            foreach (string key in new string[] { "ui.csv", "ui.diskimage", "ui.eml", "ui.emlx", "ui.googlevault",
                "ui.html", "ui.imap", "ui.maildir", "ui.mapi", "ui.mapimsg", "ui.mapipst", "ui.mbox", "ui.mimecast", "ui.msg",
                "ui.olm", "ui.ost", "ui.otherformat", "ui.pdf", "ui.plaintext", "ui.proofpoint", "ui.seamonkey", "ui.takeout",
                "ui.thunderbird", "ui.tsv", "ui.xml"})
            {
                // DeleteKey runs for all twenty-five old keys on every save with no lookup first,
                // so keys that are absent are passed as well.
                iniFileReaderWriter.DeleteKey(key);
            }

            // UI-Source
            if (!App.OnUsbKey)
            {
                // When App.OnUsbKey is true, this block is skipped, so an existing UI-Source
                // section is neither updated nor deleted. The UI-Target and UI-Paths blocks below
                // are guarded the same way.
                inserted = false;

                // The section is kept only if at least one of the sixteen source locations is
                // non-empty. If none is, the else branch deletes the whole section rather than
                // leaving a header with no keys.
                if ((SyviZaSettings_VM.Get().LastSourceMailLocation_DiskImage != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_EML != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_EMLX != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_GoogleVault != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_Maildir != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_Mbox != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_Mimecast != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_Msg != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_OLM != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_OST != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_OtherFormat != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_Proofpoint != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_PST != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_SeaMonkey != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_Takeout != "") ||
                    (SyviZaSettings_VM.Get().LastSourceMailLocation_Thunderbird != ""))
                {
                    // The header lookup and the walk match the earlier sections. The cursor ends
                    // on the last existing UI-Source key, or moves past a newly inserted header.
                    section = iniFileReaderWriter.FindFullKey("ui-source", 0);

                    if (section >= 0)
                    {
                        lastLine = section;
                        section++;

                        while ((iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.BLANK) &&
                               (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.END) &&
                               (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.SECTION))
                        {
                            lastLine = section++;
                        }
                    }

                    else
                    {
                        // Only a newly created UI-Source gets a closing blank line through
                        // inserted. When the section is deleted in the else branch, inserted stays
                        // false.
                        inserted = true;
                        iniFileReaderWriter.InsertBlankLine(++lastLine);
                        iniFileReaderWriter.InsertSectionLine(++lastLine, "UI-Source");
                    }

                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.diskimage", 0);

                    // An absent key is added only when it has a value. A present key whose value
                    // is now empty is marked SKIP, so empty paths are never stored; otherwise it
                    // takes the current value.
                    if (lineIndex < 0)
                    {
                        if (!String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastSourceMailLocation_DiskImage))
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.diskimage", "DiskImage",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_DiskImage);
                        }
                    }

                    else
                    {
                        if (String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastSourceMailLocation_DiskImage))
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_DiskImage);
                        }
                    }


                    // The rest of the source keys use the same three-way rule as DiskImage: insert
                    // only a non-empty value, mark an emptied key SKIP, otherwise update. They
                    // test with == and != "" instead of String.IsNullOrEmpty.
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.eml", 0);
                    
                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_EML != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.eml", "EML",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_EML);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_EML == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_EML);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.emlx", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_EMLX != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.emlx", "EMLX",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_EMLX);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_EMLX == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_EMLX);
                        }
                    }

                    
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.googlevault", 0);
                    
                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_GoogleVault != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.googlevault", "GoogleVault",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_GoogleVault);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_GoogleVault == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_GoogleVault);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.maildir", 0);
                    
                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Maildir != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.maildir", "Maildir",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Maildir);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Maildir == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Maildir);
                        }
                    }
                    

                    // ui-source.mapimsg and ui-source.msg further down are both written from
                    // LastSourceMailLocation_Msg, so after a save the two keys hold the same path.
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.mapimsg", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Msg != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.mapimsg", "MapiMsg",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Msg);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Msg == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Msg);
                        }
                    }


                    // The PST location is stored under the display name MapiPst. That is the
                    // MailFormat.MapiPst member name ReadGuiIniFile uses to look it up.
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.mapipst", 0);
                    
                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_PST != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.mapipst", "MapiPst",
                            SyviZaSettings_VM.Get().LastSourceMailLocation_PST);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_PST == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_PST);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.mbox", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Mbox != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.mbox", "Mbox",
                            SyviZaSettings_VM.Get().LastSourceMailLocation_Mbox);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Mbox == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Mbox);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.mimecast", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Mimecast != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.mimecast", "Mimecast",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Mimecast);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Mimecast == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Mimecast);
                        }
                    }


                    // ReadGuiIniFile reads the Msg location from the key named after
                    // MailFormat.Msg, which is this key's display name.
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.msg", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Msg != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.msg", "Msg",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Msg);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Msg == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Msg);
                        }
                    }

                    
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.olm", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_OLM != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.olm", "OLM",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_OLM);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_OLM == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_OLM);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.ost", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_OST != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.ost", "OST",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_OST);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_OST == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_OST);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.otherformat", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_OtherFormat != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.otherformat", "OtherFormat",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_OtherFormat);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_OtherFormat == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_OtherFormat);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.proofpoint", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Proofpoint != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.proofpoint", "Proofpoint",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Proofpoint);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Proofpoint == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Proofpoint);
                        }
                    }

                    // ui-source.ost was handled above, so this lookup finds the line that block
                    // updated or inserted, and the same value is applied to it again. An empty
                    // location with no existing line inserts nothing in either place.
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.ost", 0);
                    
                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_OST != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.ost", "OST",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_OST);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_OST == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_OST);
                        }
                    }
                    

                    // As with OST, the line is found where the earlier OtherFormat block left it,
                    // so no second OtherFormat line is inserted.
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.otherformat", 0);
                    
                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_OtherFormat != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.otherformat", "OtherFormat",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_OtherFormat);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_OtherFormat == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_OtherFormat);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.seamonkey", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_SeaMonkey != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.seamonkey", "SeaMonkey",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_SeaMonkey);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_SeaMonkey == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_SeaMonkey);
                        }
                    }
                    

                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.takeout", 0);
                    
                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Takeout != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.takeout", "Takeout",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Takeout);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Takeout == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Takeout);
                        }
                    }

                    
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-source.thunderbird", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Thunderbird != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-source.thunderbird", "Thunderbird",
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Thunderbird);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastSourceMailLocation_Thunderbird == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastSourceMailLocation_Thunderbird);
                        }
                    }
                }

                else
                {
                    // Runs only when all sixteen source locations are empty, so a section with
                    // nothing left to store is removed instead of being kept with SKIP lines.
                    iniFileReaderWriter.DeleteSection("ui-source");
                }

                if (inserted)
                {
                    iniFileReaderWriter.InsertBlankLine(++lastLine);
                }
            }

            // UI-Target
            if (!App.OnUsbKey)
            {
                inserted = false;

                // Fourteen target locations decide whether UI-Target is kept. JSON is tested with
                // String.IsNullOrEmpty and the others against "".
                if ((SyviZaSettings_VM.Get().LastTargetMailLocation_CSV != "") ||
                    (SyviZaSettings_VM.Get().LastTargetMailLocation_EML != "") ||
                    (SyviZaSettings_VM.Get().LastTargetMailLocation_HTML != "") ||
                    (SyviZaSettings_VM.Get().LastTargetMailLocation_IMAP != "") ||
                    !String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastTargetMailLocation_JSON) ||
                    (SyviZaSettings_VM.Get().LastTargetMailLocation_MAPI != "") ||
                    (SyviZaSettings_VM.Get().LastTargetMailLocation_Mbox != "") ||
                    (SyviZaSettings_VM.Get().LastTargetMailLocation_Msg != "") ||
                    (SyviZaSettings_VM.Get().LastTargetMailLocation_PDF != "") ||
                    (SyviZaSettings_VM.Get().LastTargetMailLocation_PlainText != "") ||
                    (SyviZaSettings_VM.Get().LastTargetMailLocation_SeaMonkey != "") ||
                    (SyviZaSettings_VM.Get().LastTargetMailLocation_TSV != "") ||
                    (SyviZaSettings_VM.Get().LastTargetMailLocation_Thunderbird != "") ||
                    (SyviZaSettings_VM.Get().LastTargetMailLocation_XML != ""))
                {
                    section = iniFileReaderWriter.FindFullKey("ui-target", 0);

                    if (section >= 0)
                    {
                        lastLine = section;
                        section++;

                        // Same walk as for UI-Source. A new target key lands after the last
                        // UI-Target key, before the blank line or the next header.
                        while ((iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.BLANK) &&
                               (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.END) &&
                               (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.SECTION))
                        {
                            lastLine = section++;
                        }
                    }

                    else
                    {
                        // A newly created UI-Target section goes directly after the cursor left by
                        // UI-Source, or after UI, when UI-Source was neither present nor created.
                        inserted = true;
                        iniFileReaderWriter.InsertBlankLine(++lastLine);
                        iniFileReaderWriter.InsertSectionLine(++lastLine, "UI-Target");
                    }

                    // Each display name here (CSV, EML, HTML and so on) matches the MailFormat
                    // member name that ReadGuiIniFile uses for the same UI-Target key.
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.csv", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_CSV != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.csv", "CSV",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_CSV);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_CSV == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_CSV);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.eml", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_EML != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.eml", "EML",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_EML);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_EML == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_EML);
                        }
                    }

                    
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.html", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_HTML != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.html", "HTML",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_HTML);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_HTML == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_HTML);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.imap", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_IMAP != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.imap", "IMAP",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_IMAP);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_IMAP == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_IMAP);
                        }
                    }

                    
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.json", 0);

                    if (lineIndex < 0)
                    {
                        // JSON uses String.IsNullOrEmpty for both the insert and the SKIP test, so
                        // a null JSON location is handled the same way as an empty one.
                        if (!String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastTargetMailLocation_JSON))
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.json", "JSON",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_JSON);
                        }
                    }

                    else
                    {
                        if (String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastTargetMailLocation_JSON))
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_JSON);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.mapi", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_MAPI != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.mapi", "MAPI",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_MAPI);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_MAPI == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_MAPI);
                        }
                    }
                    

                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.mbox", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_Mbox != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.mbox", "Mbox",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_Mbox);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_Mbox == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_Mbox);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.msg", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_Msg != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.msg", "Msg",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_Msg);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_Msg == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_Msg);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.pdf", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_PDF != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.pdf", "PDF",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_PDF);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_PDF == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_PDF);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.plaintext", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_PlainText != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.plaintext", "PlainText",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_PlainText);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_PlainText == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_PlainText);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.seamonkey", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_SeaMonkey != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.seamonkey", "SeaMonkey",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_SeaMonkey);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_SeaMonkey == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_SeaMonkey);
                        }
                    }

                    
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.tsv", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_TSV != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.tsv", "TSV",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_TSV);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_TSV == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_TSV);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.thunderbird", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_Thunderbird != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.thunderbird", "Thunderbird",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_Thunderbird);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_Thunderbird == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_Thunderbird);
                        }
                    }


                    lineIndex = iniFileReaderWriter.FindFullKey("ui-target.xml", 0);

                    if (lineIndex < 0)
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_XML != "")
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-target.xml", "XML",
                                SyviZaSettings_VM.Get().LastTargetMailLocation_XML);
                        }
                    }

                    else
                    {
                        if (SyviZaSettings_VM.Get().LastTargetMailLocation_XML == "")
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastTargetMailLocation_XML);
                        }
                    }
                }

                else
                {
                    // Removes UI-Target when none of the fourteen target locations has a value.
                    iniFileReaderWriter.DeleteSection("ui-target");
                }

                if (inserted)
                {
                    iniFileReaderWriter.InsertBlankLine(++lastLine);
                }
            }

            // UI-Paths.
            if (!App.OnUsbKey)
            {
                inserted = false;

                // UI-Paths is kept when any of four paths is non-empty: the AI prompts location
                // from ProjectSettings_VM, and three last-used folders from SyviZaSettings_VM.
                if (!String.IsNullOrEmpty(ProjectSettings_VM.Get().LastAiPromptsLocation) ||
                    !String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastImportSessionsFolder) ||
                    !String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastImportKeyFolder) ||
                    !String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastAddFromTemplateFolder))
                {
                    section = iniFileReaderWriter.FindFullKey("ui-paths", 0);

                    if (section >= 0)
                    {
                        lastLine = section;
                        section++;

                        while ((iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.BLANK) &&
                               (iniFileReaderWriter.Lines[section].lineType != LINE_TYPE.END))
                        {
                            lastLine = section++;
                        }
                    }

                    else
                    {
                        // A new UI-Paths section is placed after whatever section last moved the
                        // cursor, which is UI-Target, UI-Source or UI.
                        inserted = true;
                        iniFileReaderWriter.InsertBlankLine(++lastLine);
                        iniFileReaderWriter.InsertSectionLine(++lastLine, "UI-Paths");
                    }

                    lineIndex = iniFileReaderWriter.FindFullKey("ui-paths.aiprompts", 0);

                    if (lineIndex < 0)
                    {
                        // String.IsNullOrEmpty treats a value made only of spaces as non-empty, so
                        // such a path is inserted here.
                        if (!String.IsNullOrEmpty(ProjectSettings_VM.Get().LastAiPromptsLocation))
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-paths.aiprompts", "AiPrompts",
                                ProjectSettings_VM.Get().LastAiPromptsLocation);
                        }
                    }

                    else
                    {
                        // As in UI-Source and UI-Target, an existing key is also updated to the
                        // current value when it is not empty.
                        if (String.IsNullOrEmpty(ProjectSettings_VM.Get().LastAiPromptsLocation))
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                ProjectSettings_VM.Get().LastAiPromptsLocation);
                        }
                    }

                    // The three folder paths are written as they are held, but ReadGuiIniFile
                    // trims them, so spaces around a stored folder are dropped on the next start.
                    lineIndex = iniFileReaderWriter.FindFullKey("ui-paths.lastimportsessionsfolder", 0);

                    if (lineIndex < 0)
                    {
                        if (!String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastImportSessionsFolder))
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-paths.lastimportsessionsfolder", "LastImportSessionsFolder",
                                SyviZaSettings_VM.Get().LastImportSessionsFolder);
                        }
                    }

                    else
                    {
                        if (String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastImportSessionsFolder))
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastImportSessionsFolder);
                        }
                    }

                    lineIndex = iniFileReaderWriter.FindFullKey("ui-paths.lastimportkeyfolder", 0);

                    if (lineIndex < 0)
                    {
                        if (!String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastImportKeyFolder))
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-paths.lastimportkeyfolder", "LastImportKeyFolder",
                                SyviZaSettings_VM.Get().LastImportKeyFolder);
                        }
                    }

                    else
                    {
                        if (String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastImportKeyFolder))
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastImportKeyFolder);
                        }
                    }

                    lineIndex = iniFileReaderWriter.FindFullKey("ui-paths.lastaddfromtemplatefolder", 0);

                    if (lineIndex < 0)
                    {
                        if (!String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastAddFromTemplateFolder))
                        {
                            iniFileReaderWriter.InsertLine(++lastLine, "ui-paths.lastaddfromtemplatefolder", "LastAddFromTemplateFolder",
                                SyviZaSettings_VM.Get().LastAddFromTemplateFolder);
                        }
                    }

                    else
                    {
                        if (String.IsNullOrEmpty(SyviZaSettings_VM.Get().LastAddFromTemplateFolder))
                        {
                            iniFileReaderWriter.ModifyType(lineIndex, LINE_TYPE.SKIP);
                        }

                        else
                        {
                            iniFileReaderWriter.ModifyValue(lineIndex,
                                SyviZaSettings_VM.Get().LastAddFromTemplateFolder);
                        }
                    }
                }

                else
                {
                    // Removes the UI-Paths section once all four paths are empty.
                    iniFileReaderWriter.DeleteSection("ui-paths");
                }

                if (inserted)
                {
                    iniFileReaderWriter.InsertBlankLine(++lastLine);
                }
            }            
        }

        catch (Exception)
        { }
    }
    
    /// <summary>
    /// Read the GUI .ini file and use its values as needed.
    /// </summary>
    public void ReadGuiIniFile()
    {
        // Any exception stops reading at that point. Settings not yet reached keep their current
        // values, which are the constructor defaults if this is the first load.
        try
        {
            // A separate IniFileReader, not the writer type used by SaveGuiIniFile, loads the same
            // App.GuiIniPath file. Each Read call takes a section and a key and reports through
            // its bool result whether a value was obtained.
            IniFileReader iniFileReader = new(App.GuiIniPath);
            iniFileReader.ReadGuiIniFile();

            // APP
            if (iniFileReader.Read("App", "hasrestarted", out bool value))
            {
                App.HasRestarted = value;
            }

            else
            {
                // A missing key resets HasRestarted to false instead of leaving the earlier value.
                App.HasRestarted = false;
            }

            // EDITOR
            if (iniFileReader.Read("Editor", "fontname", out string fontName))
            {
                // The stored family name is passed straight to the FontFamily constructor.
                A4MEditor_VM.Get().Editor_VM.Format.Family = new FontFamily(fontName);
            }

            else
            {
                // Fallbacks for a file without Editor keys: Consolas, size 12 and Wrap, so the
                // editor format is always fully set after a read that gets this far.
                A4MEditor_VM.Get().Editor_VM.Format.Family = new FontFamily("Consolas");
            }


            if (iniFileReader.Read("Editor", "fontsize", out int fontSize))
            {
                A4MEditor_VM.Get().Editor_VM.Format.Size = fontSize;
            }

            else
            {
                A4MEditor_VM.Get().Editor_VM.Format.Size = 12;
            }


            if (iniFileReader.Read("Editor", "formatwrap", out bool formatWrap))
            {
                // true maps to Wrap and false to NoWrap. This matches the merge, which saves true
                // only for TextWrapping.Wrap.
                A4MEditor_VM.Get().Editor_VM.Format.Wrap = formatWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
            }

            else
            {
                A4MEditor_VM.Get().Editor_VM.Format.Wrap = TextWrapping.Wrap;
            }

            // UI
            bool gotAllExpanders = true;

            // gotAllExpanders tracks whether all three expander keys were found. Worked case:
            // source and filter present but target missing sets it to false, and InitExpanders
            // later resets all three to true, true and false, discarding the two values that were
            // read.
            if (iniFileReader.Read("UI", "IsSourceSettingsExpandedOnStart", out bool sourceExpanded))
            {
                IsSourceSettingsExpandedOnStart = sourceExpanded;
            }

            else
            {
                gotAllExpanders = false;
            }

            if (iniFileReader.Read("UI", "IsTargetSettingsExpandedOnStart", out bool targetExpanded))
            {
                IsTargetSettingsExpandedOnStart = targetExpanded;
            }

            else
            {
                gotAllExpanders = false;
            }

            if (iniFileReader.Read("UI", "IsFilterSettingsExpandedOnStart", out bool filterExpanded))
            {
                IsFilterSettingsExpandedOnStart = filterExpanded;
            }

            else
            {
                gotAllExpanders = false;
            }

            // This flag and the ones below have no else branch, so an absent key leaves
            // MainWindow_VM's current value in place.
            if (iniFileReader.Read("UI", "CompactSessionView", out bool compactSessionView))
            {
                MainWindow_VM.Get().CompactSessionView = compactSessionView;
            }

            // Backwards compatibility.
            if (iniFileReader.Read("UI", "darkmode", out bool darkMode))
            {
                // A legacy darkmode key takes precedence, and while it is present thememode is not
                // read at all. The save marks ui.darkmode SKIP, so from the next start only
                // thememode applies.
                MainWindow_VM.Get().DarkMode = darkMode;
            }

            else if(iniFileReader.Read("UI", "thememode", typeof(ThemeMode), out Enum thememodeEnum))
            {
                // The enum overload takes the target type and returns the value as Enum, which is
                // cast back to ThemeMode here.
                MainWindow_VM.Get().ThemeMode = (ThemeMode)thememodeEnum;    
            }

            if (iniFileReader.Read("UI", "ShowFilterButtons", out bool showFilterButtons))
            {
                MainWindow_VM.Get().ShowFilterButtons = showFilterButtons;
            }

            if (iniFileReader.Read("UI", "DuplicateIncludeData", out bool duplicateIncludeData))
            {
                MainWindow_VM.Get().DuplicateIncludeData = duplicateIncludeData;
            }

            if (iniFileReader.Read("UI", "DuplicateOpenAfterDuplicate", out bool duplicateOpenAfterDuplicate))
            {
                MainWindow_VM.Get().DuplicateOpenAfterDuplicate = duplicateOpenAfterDuplicate;
            }

            if (iniFileReader.Read("UI", "F1HintDisplayCount", out int f1hintdisplaycount))
            {
                // Without the key, F1HintDisplayCount keeps its current value, which is 0 on a
                // fresh object.
                F1HintDisplayCount = f1hintdisplaycount;
            }

            // Placed after all the UI reads, so a partial set of expander keys is never mixed with
            // defaults.
            if (gotAllExpanders == false)
            {
                InitExpanders();
            }

            // UI-Source
            if (iniFileReader.Read("UI-Source", MailFormat.DiskImage.ToString(), out string lastSourceMailLocation_DiskImage))
            {
                // Source keys are looked up by MailFormat member names; for example
                // MailFormat.MapiPst.ToString() gives "MapiPst", the display name the merge
                // writes. A missing key leaves the location as it is.
                SyviZaSettings_VM.Get().LastSourceMailLocation_DiskImage = lastSourceMailLocation_DiskImage;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.EML.ToString(), out string lastSourceMailLocation_EML))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_EML = lastSourceMailLocation_EML;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.EMLX.ToString(), out string lastSourceMailLocation_EMLX))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_EMLX = lastSourceMailLocation_EMLX;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.GoogleVault.ToString(), out string lastSourceMailLocation_GoogleVault))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_GoogleVault = lastSourceMailLocation_GoogleVault;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.Maildir.ToString(), out string lastSourceMailLocation_Maildir))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_Maildir = lastSourceMailLocation_Maildir;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.Msg.ToString(), out string lastSourceMailLocation_Msg))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_Msg = lastSourceMailLocation_Msg;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.OtherFormat.ToString(), out string lastSourceMailLocation_OtherFormat))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_OtherFormat = lastSourceMailLocation_OtherFormat;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.MapiPst.ToString(), out string lastSourceMailLocation_PST))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_PST = lastSourceMailLocation_PST;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.Mbox.ToString(), out string lastSourceMailLocation_Mbox))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_Mbox = lastSourceMailLocation_Mbox;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.Mimecast.ToString(), out string lastSourceMailLocation_Mimecast))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_Mimecast = lastSourceMailLocation_Mimecast;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.Msg.ToString(), out string lastSourceMailLocation_Msg00))
            {
                // Reads the same MailFormat.Msg key a second time and assigns the same property,
                // so the result equals the earlier Msg read.
                SyviZaSettings_VM.Get().LastSourceMailLocation_Msg = lastSourceMailLocation_Msg00;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.OLM.ToString(), out string lastSourceMailLocation_OLM))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_OLM = lastSourceMailLocation_OLM;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.OST.ToString(), out string lastSourceMailLocation_OST))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_OST = lastSourceMailLocation_OST;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.OtherFormat.ToString(), out string lastSourceMailLocation_OtherFormat0))
            {
                // Like the Msg case, this repeats the OtherFormat read and leaves
                // LastSourceMailLocation_OtherFormat with the same value.
                SyviZaSettings_VM.Get().LastSourceMailLocation_OtherFormat = lastSourceMailLocation_OtherFormat0;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.Proofpoint.ToString(), out string lastSourceMailLocation_Proofpoint))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_Proofpoint = lastSourceMailLocation_Proofpoint;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.SeaMonkey.ToString(), out string lastSourceMailLocation_SeaMonkey))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_SeaMonkey = lastSourceMailLocation_SeaMonkey;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.Takeout.ToString(), out string lastSourceMailLocation_Takeout))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_Takeout = lastSourceMailLocation_Takeout;
            }

            if (iniFileReader.Read("UI-Source", MailFormat.Thunderbird.ToString(), out string lastSourceMailLocation_Thunderbird))
            {
                SyviZaSettings_VM.Get().LastSourceMailLocation_Thunderbird = lastSourceMailLocation_Thunderbird;
            }

            // UI-Target
            if (iniFileReader.Read("UI-Target", MailFormat.CSV.ToString(), out string lastTargetMailLocation_CSV))
            {
                // Target keys follow the same rule. Each is named by its MailFormat member, and a
                // missing key keeps the current target location.
                SyviZaSettings_VM.Get().LastTargetMailLocation_CSV = lastTargetMailLocation_CSV;
            }

            if (iniFileReader.Read("UI-Target", MailFormat.EML.ToString(), out string lastTargetMailLocation_EML))
            {
                SyviZaSettings_VM.Get().LastTargetMailLocation_EML = lastTargetMailLocation_EML;
            }

            if (iniFileReader.Read("UI-Target", MailFormat.HTML.ToString(), out string lastTargetMailLocation_HTML))
            {
                SyviZaSettings_VM.Get().LastTargetMailLocation_HTML = lastTargetMailLocation_HTML;
            }

            if (iniFileReader.Read("UI-Target", MailFormat.IMAP.ToString(), out string lastTargetMailLocation_IMAP))
            {
                SyviZaSettings_VM.Get().LastTargetMailLocation_IMAP = lastTargetMailLocation_IMAP;
            }

            if (iniFileReader.Read("UI-Target", MailFormat.JSON.ToString(), out string lastTargetMailLocation_JSON))
            {
                SyviZaSettings_VM.Get().LastTargetMailLocation_JSON = lastTargetMailLocation_JSON;
            }

            if (iniFileReader.Read("UI-Target", MailFormat.MAPI.ToString(), out string lastTargetMailLocation_MAPI))
            {
                SyviZaSettings_VM.Get().LastTargetMailLocation_MAPI = lastTargetMailLocation_MAPI;
            }

            if (iniFileReader.Read("UI-Target", MailFormat.Mbox.ToString(), out string lastTargetMailLocation_Mbox))
            {
                SyviZaSettings_VM.Get().LastTargetMailLocation_Mbox = lastTargetMailLocation_Mbox;
            }    

            if (iniFileReader.Read("UI-Target", MailFormat.Msg.ToString(), out string lastTargetMailLocation_Msg))
            {
                SyviZaSettings_VM.Get().LastTargetMailLocation_Msg = lastTargetMailLocation_Msg;
            }    

            if (iniFileReader.Read("UI-Target", MailFormat.PDF.ToString(), out string lastTargetMailLocation_PDF))
            {
                SyviZaSettings_VM.Get().LastTargetMailLocation_PDF = lastTargetMailLocation_PDF;
            }

            if (iniFileReader.Read("UI-Target", MailFormat.PlainText.ToString(), out string lastTargetMailLocation_PlainText))
            {
                SyviZaSettings_VM.Get().LastTargetMailLocation_PlainText = lastTargetMailLocation_PlainText;
            }

            if (iniFileReader.Read("UI-Target", MailFormat.SeaMonkey.ToString(), out string lastTargetMailLocation_SeaMonkey))
            {
                SyviZaSettings_VM.Get().LastTargetMailLocation_SeaMonkey = lastTargetMailLocation_SeaMonkey;
            }

            if (iniFileReader.Read("UI-Target", MailFormat.TSV.ToString(), out string lastTargetMailLocation_TSV))
            {
                SyviZaSettings_VM.Get().LastTargetMailLocation_TSV = lastTargetMailLocation_TSV;
            }

            if (iniFileReader.Read("UI-Target", MailFormat.Thunderbird.ToString(), out string lastTargetMailLocation_Thunderbird))
            {
                SyviZaSettings_VM.Get().LastTargetMailLocation_Thunderbird = lastTargetMailLocation_Thunderbird;
            }

            if (iniFileReader.Read("UI-Target", MailFormat.XML.ToString(), out string lastTargetMailLocation_XML))
            {
                SyviZaSettings_VM.Get().LastTargetMailLocation_XML = lastTargetMailLocation_XML;
            }

            if (iniFileReader.Read("ui-paths", "aiprompts", out string lastAiPromptsLocation))
            {
                // The AI prompts location goes to ProjectSettings_VM untrimmed, while the three
                // folder paths below are trimmed.
                ProjectSettings_VM.Get().LastAiPromptsLocation = lastAiPromptsLocation;
            }

            if (iniFileReader.Read("ui-paths", "lastimportsessionsfolder", out string lastImportSessionsFolder))
            {
                // Trim removes stray spaces around the stored folder before it becomes the
                // last-used import folder.
                SyviZaSettings_VM.Get().LastImportSessionsFolder = lastImportSessionsFolder.Trim();
            }

            if (iniFileReader.Read("ui-paths", "lastimportkeyfolder", out string lastImportKeyFolder))
            {
                SyviZaSettings_VM.Get().LastImportKeyFolder = lastImportKeyFolder.Trim();
            }

            if (iniFileReader.Read("ui-paths", "lastaddfromtemplatefolder", out string lastAddFromTemplateFolder))
            {
                SyviZaSettings_VM.Get().LastAddFromTemplateFolder = lastAddFromTemplateFolder.Trim();
            }

            // GUI
            if (iniFileReader.Read("GUI", "Zoom", out double zoom))
            {
                // The file holds a percent, and only 100 to 250 inclusive is accepted. Worked
                // cases: 150 becomes 1.5, 80 or 300 fall back to 1.0, and a missing or unreadable
                // key also gives 1.0.
                if ((zoom >= 100) && (zoom <= 250))
                {
                    Zoom = zoom / 100.0;
                }

                else
                {
                    Zoom = 1.0;
                }
            }

            else
            {
                Zoom = 1.0;
            }

            // Now that we have it all, let the UI use the latest settings.
            SavZoom = Zoom;
        }

        catch (Exception)
        {}
    }

    // Zoom
    double _zoom;
    /// <summary>
    /// A different value is forwarded straight to MainWindow_VM.Get().Zoom, which is how a loaded
    /// zoom reaches the window. An equal value is ignored, and unlike the expander flags this
    /// property raises no change notification of its own.
    /// </summary>
    public double Zoom
    {
        get => _zoom;

        set
        {
            if (_zoom != value)
            {
                _zoom = value;
                // Calls MainWindow_VM.Get() on each change rather than the cached field, so it
                // works even when called from InitZoom inside the constructor.
                MainWindow_VM.Get().Zoom = _zoom;
            }
        }
    }

    /// <summary>
    /// Set together with Zoom in InitZoom and at the end of ReadGuiIniFile, so after a load it
    /// holds the zoom the window started with.
    /// </summary>
    public double SavZoom { get; set; }
}
