/*
 * Loads a saved session's settings file into this view model, section by section: App, Source,
 * Filter, Modify, Target, PDF and AiFilter. ReadSessionIniFile parses the file once through
 * IniFileReader. It may rename the session folder to match the stored name and settles the session
 * UID. It then maps each key onto a bound property, checking license availability keys and
 * file-manager dictionaries so that unavailable formats or unknown files fall back to None or
 * "(None)". Order matters: the source and target formats are resolved before the token, filter and
 * fields settings that depend on them, and any exception not caught by an inner handler stops
 * reading silently.
 */
using System;
using System.IO;

using SyviZa.Model;
using MVVM;

namespace SyviZa.ViewModel
{
    public partial class SessionSettings : Base_VM
    {
        /// <summary>
        /// Reads the session settings file and applies its values to this session.
        /// </summary>
        /// <param name="UID">Session identifier; when empty, it is read from the settings file.</param>
        /// <returns>True when the session name differs from the settings file name and the session folder was renamed.</returns>
        public bool ReadSessionIniFile(string UID = "")
        {
            // Returned to the caller. It becomes true only after the folder rename below, and it
            // keeps its current value if a later step throws, because the outer catch falls
            // through to the return.
            bool regenerateConstantsValuesFile = false;

            // The whole read sits in one try block with an empty catch. A failure at any step
            // leaves the earlier properties already assigned and the later ones at their previous
            // values, and nothing is reported to the caller.
            try
            {
                // Any asterisk in the stored settings path is replaced by App.SpecialDuplicateChar
                // before the existence check, so the file looked up on disk uses the substituted
                // name, not the raw SettingsFilePath.
                string sessionIniFile = _session.SettingsFilePath.Replace("*", App.SpecialDuplicateChar);
                if (!File.Exists(sessionIniFile))
                {
                    // Without a settings file nothing is changed and false is returned, so a
                    // caller cannot tell a missing file from an unchanged name.
                    return regenerateConstantsValuesFile;
                }

                IniFileReader iniFileReader = new IniFileReader(sessionIniFile);
                // The file is parsed once here. Every Read call below queries the parsed content,
                // and a false return from Read means the key is absent, which is what drives each
                // default branch.
                iniFileReader.ReadSettingsIniFile();

                string value;
                if (iniFileReader.Read("App", "SessionName", out value))
                {
                    _session.Name = value;

                    // The previous name is the file name with the settings extension cut off by
                    // length: for a file named Report followed by App.SettingsIniExt, previousName
                    // becomes Report. The cut relies on the name ending with that extension; a
                    // shorter name makes Remove throw, which the outer catch absorbs.
                    string previousName = Path.GetFileName(sessionIniFile);
                    previousName = previousName.Remove(previousName.Length - App.SettingsIniExt.Length);

                    // When the stored SessionName differs from the file's base name, the folder is
                    // renamed first and the session paths are then rebuilt from the new name. The
                    // paths must follow the rename so that later lookups point at the moved
                    // folder. The change is reported to the caller through the return value.
                    if (previousName != _session.Name)
                    {
                        _session.RenameSessionFolder(_session.Name);
                        _session.UpdateSessionPaths(_session.Name);

                        regenerateConstantsValuesFile = true;
                    }
                }

                // The file's SessionUID is used only when the caller passed no UID, so a non-empty
                // UID argument always wins. When the key is missing and no UID was passed, the
                // session ends up with an empty UID.
                if (UID == "" && iniFileReader.Read("App", "SessionUID", out value))
                {
                    // An empty stored UID is replaced by one from the query console, but only if
                    // Run succeeds and GetSessionUID reports ErrorCode 0. Otherwise value stays
                    // empty.
                    if (value == "")
                    {
                        A4MQueryConsoleModel console = A4MQueryConsoleModel.Get(false);
                        if (console.Run())
                        {
                            SessionUIDArgs sessionUIDArgs = console.GetSessionUID();
                            if (sessionUIDArgs.ErrorCode == 0)
                            {
                                value = sessionUIDArgs.Result;
                            }
                        }
                    }

                    // UID takes the stored value, or the console's UID when the stored one was
                    // empty and the console succeeded. It can still be empty here.
                    UID = value;
                }

                // Assigned unconditionally, so the session UID is always overwritten at this
                // point, even with an empty string.
                _session.UID = UID;

                // Source...
                if (iniFileReader.Read("Source", "Format", typeof(MailFormat), out Enum enumValue))
                {
                    // Runs only when Source Format parses as a MailFormat. When the key is absent,
                    // SourceMailFormat and the popup flag keep their earlier values. The license
                    // key is built from the enum name, so PST checks
                    // Result.sections.Source.settings.Format.values.PST.available.
                    try
                    {
                        // Cleared before the checks so that only the MAPI branch, and only when
                        // that format is licensed, turns the remote-store option back on.
                        ShowMapiOpenRemoteStore = false;

                        string availableKey = "Result.sections.Source.settings.Format.values." + ((MailFormat)enumValue).ToString() + ".available";

                        if (_session.MainWindow_VM.A4MLicense.IsAvailable(availableKey))
                        {
                            // The MAPI-backed variants collapse onto their file formats: Msg and
                            // MapiMsg both become Msg, and PST and MapiPst both become PST. The
                            // Outlook option is what keeps each pair apart, and it is offered for
                            // the Mapi variants only when Outlook is installed.
                            if ((MailFormat)enumValue == MailFormat.Msg)
                            {
                                SourceMailFormat = MailFormat.Msg;
                                SourceHasOutlookOption = false;
                            }
                            else if ((MailFormat)enumValue == MailFormat.MapiMsg)
                            {
                                SourceMailFormat = MailFormat.Msg;
                                SourceHasOutlookOption = App.IsOutlookInstalled;
                            }
                            else if ((MailFormat)enumValue == MailFormat.PST)
                            {
                                SourceMailFormat = MailFormat.PST;
                                SourceHasOutlookOption = false;
                            }
                            else if ((MailFormat)enumValue == MailFormat.MapiPst)
                            {
                                SourceMailFormat = MailFormat.PST;
                                SourceHasOutlookOption = App.IsOutlookInstalled;
                            }
                            else
                            {
                                // Outlook365 is stored as Microsoft365. The license check above
                                // still used the Outlook365 name, because the key was built before
                                // this remap.
                                if ((MailFormat)enumValue == MailFormat.Outlook365)
                                {
                                    enumValue = MailFormat.Microsoft365;
                                }
                                else if ((MailFormat)enumValue == MailFormat.MAPI)
                                {
                                    ShowMapiOpenRemoteStore = true;
                                }

                                SourceMailFormat = (MailFormat)enumValue;
                                // A licensed format that has no entry in the main window's source
                                // format dictionary is reset to None, so the selection never
                                // points at a format the list cannot show.
                                if (!_session.MainWindow_VM.SourceMailFormatDictionary.ContainsKey(SourceMailFormat))
                                {
                                    SourceMailFormat = MailFormat.None;
                                }
                                SourceHasOutlookOption = App.IsOutlookInstalled;
                            }
                        }
                        else if ((MailFormat)enumValue == MailFormat.MapiMsg)
                        {
                            // When the stored format itself is not licensed, its counterpart's
                            // license key is tried: MapiMsg tries Msg, Msg tries MapiMsg, MapiPst
                            // tries PST, and PST tries MapiPst. If the counterpart is licensed,
                            // the file format is kept; otherwise the result is None.
                            availableKey = "Result.sections.Source.settings.Format.values.Msg.available";
                            if (_session.MainWindow_VM.A4MLicense.IsAvailable(availableKey))
                            {
                                SourceMailFormat = MailFormat.Msg;
                                SourceHasOutlookOption = false;
                            }
                            else
                            {
                                SourceMailFormat = MailFormat.None;
                            }
                        }
                        else if ((MailFormat)enumValue == MailFormat.Msg)
                        {
                            // For an unlicensed Msg, a licensed MapiMsg keeps the format as Msg,
                            // and the Outlook option is set from the main window's
                            // IsMsgSourceOutlookOptionAvailable flag as written.
                            availableKey = "Result.sections.Source.settings.Format.values.MapiMsg.available";
                            if (_session.MainWindow_VM.A4MLicense.IsAvailable(availableKey))
                            {
                                SourceMailFormat = MailFormat.Msg;
                                SourceHasOutlookOption = !_session.MainWindow_VM.IsMsgSourceOutlookOptionAvailable;
                            }
                            else
                            {
                                SourceMailFormat = MailFormat.None;
                            }
                        }
                        else if ((MailFormat)enumValue == MailFormat.MapiPst)
                        {
                            availableKey = "Result.sections.Source.settings.Format.values.PST.available";
                            if (_session.MainWindow_VM.A4MLicense.IsAvailable(availableKey))
                            {
                                SourceMailFormat = MailFormat.PST;
                                SourceHasOutlookOption = false;
                            }
                            else
                            {
                                SourceMailFormat = MailFormat.None;
                            }
                        }
                        else if ((MailFormat)enumValue == MailFormat.PST)
                        {
                            // For an unlicensed PST, a licensed MapiPst keeps the format as PST,
                            // and the Outlook option is set from
                            // IsPstSourceOutlookOptionAvailable.
                            availableKey = "Result.sections.Source.settings.Format.values.MapiPst.available";
                            if (_session.MainWindow_VM.A4MLicense.IsAvailable(availableKey))
                            {
                                SourceMailFormat = MailFormat.PST;
                                SourceHasOutlookOption = !_session.MainWindow_VM.IsPstSourceOutlookOptionAvailable;
                            }
                            else
                            {
                                SourceMailFormat = MailFormat.None;
                            }
                        }
                        else
                        {
                            // Any other unlicensed format has no counterpart and is cleared to
                            // None.
                            SourceMailFormat = MailFormat.None;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception while resolving the format, for example from the license
                        // lookup, clears the source format.
                        SourceMailFormat = MailFormat.None;
                    }
                    // Evaluated after the format is settled, including None, so the folder-or-file
                    // popup matches the final source format rather than the raw stored one.
                    _session.ShowSourceFolderOrFilePopup = MailFormatHelper.AcceptsPathOrFileName(SourceMailFormat, true);
                }

                // valueRead records whether an accepted value was assigned; if it is still false
                // after the try, the property gets the "(None)" marker. The same pattern is reused
                // for the filter script, the modifier script and the target IMAP, token and fields
                // files.
                bool valueRead = false;
                try
                {
                    if (iniFileReader.Read("Source", "ImapConfig", out value) && value != "")
                    {
                        // Only the file-name part of the stored path is kept, and it is accepted
                        // only if the file manager lists that name for source IMAP configuration.
                        // A full path into another folder therefore matches by name alone.
                        string fileName = Path.GetFileName(value);
                        if (_session.MainWindow_VM.A4MFileManager.SourceImapFileDictionary.ContainsKey(fileName))
                        {
                            SourceImapFullFileName = fileName;
                            valueRead = true;
                        }
                    }
                }
                catch (Exception) { }
                if (!valueRead)
                {
                    SourceImapFullFileName = "(None)";
                }
                // Called whatever the outcome, so the IMAP log path follows the configuration just
                // chosen, including "(None)".
                _session.UpdateSourceImapLogFilePath();

                // Reset up front because this block has no valueRead flag. Any rejection, missing
                // key or exception leaves this marker in place.
                SourceOAuthTokenFullFileName = "(None)";
                try
                {
                    if (iniFileReader.Read("Source", "AuthTokenFile", out value) && value != "")
                    {
                        string fileName = Path.GetFileName(value);
                        // The token must also be of the type that GetA4MFileTypeFromMailFormat
                        // derives from SourceMailFormat. That is why this block runs after the
                        // format is resolved, and why a token file saved for another format is
                        // dropped.
                        if (_session.MainWindow_VM.A4MFileManager.SourceOAuthTokenFileDictionary.ContainsKey(fileName) &&
                            (A4MFileManager.GetOAuthTokenType(fileName) == A4MFileManager.GetA4MFileTypeFromMailFormat(SourceMailFormat))) // Makes sure the proper authentication type is used
                        {
                            SourceOAuthTokenFullFileName = fileName;
                        }
                    }
                }
                catch (Exception) { }

                if (iniFileReader.Read("Source", "MapiProfile", out value))
                {
                    // An empty or missing profile falls back to the localized default text, and to
                    // an empty string when that localized entry is null. The store and namespace
                    // below follow the same rule.
                    DelayedSourceMapiProfile = (value != "") ? value : (App.Localized["strDefaultMapiProfile"] ?? "");
                }
                else
                {
                    DelayedSourceMapiProfile = App.Localized["strDefaultMapiProfile"] ?? "";
                }

                if (iniFileReader.Read("Source", "MapiStore", out value))
                {
                    DelayedSourceMapiStore = (value != "") ? value : (App.Localized["strDefaultMapiStore"] ?? "");
                }
                else
                {
                    DelayedSourceMapiStore = App.Localized["strDefaultMapiStore"] ?? "";
                }

                // A missing MapiOpenRemoteStore key defaults to true, unlike the other Source
                // booleans in this section, which default to false.
                if (iniFileReader.Read("Source", "MapiOpenRemoteStore", out bool readBoolParam))
                {
                    MapiOpenRemoteStore = readBoolParam;
                }
                else
                {
                    MapiOpenRemoteStore = true;
                }

                // SourceMimecastDownload, SourceHasNamespace and SourceHasDelegateAddress reset to
                // false when their keys are missing, whereas several Filter booleans further down
                // keep their previous values instead.
                if (iniFileReader.Read("Source", "MimecastDownload", out readBoolParam))
                {
                    SourceMimecastDownload = readBoolParam;
                }
                else
                {
                    SourceMimecastDownload = false;
                }

                if (iniFileReader.Read("Source", "HasNamespace", out readBoolParam))
                {
                    SourceHasNamespace = readBoolParam;
                }
                else
                {
                    SourceHasNamespace = false;
                }

                if (iniFileReader.Read("Source", "Namespace", out value))
                {
                    DelayedSourceNamespace = (value != "") ? value : (App.Localized["strDefaultNamespace"] ?? "");
                }
                else
                {
                    DelayedSourceNamespace = App.Localized["strDefaultNamespace"] ?? "";
                }

                if (iniFileReader.Read("Source", "HasDelegateAddress", out readBoolParam))
                {
                    SourceHasDelegateAddress = readBoolParam;
                }
                else
                {
                    SourceHasDelegateAddress = false;
                }

                // UserEmailAddress fills the delegate address and clears it to empty when the key
                // is absent.
                if (iniFileReader.Read("Source", "UserEmailAddress", out value))
                {
                    SourceDelegateAddress = value;
                }
                else
                {
                    SourceDelegateAddress = "";
                }

                // RootLocation is checked first; only when it is absent are the MapiPst and
                // FileStore keys consulted. Each accepted location is also passed to
                // SaveLastSourceMailLocationFromFormat.
                if (iniFileReader.Read("Source", "RootLocation", out value))
                {
                    SourceMailLocation = value;
                    SaveLastSourceMailLocationFromFormat(value);
                }
                else
                {
                    // The two older keys are checked independently. If both exist, the FileStore
                    // value is assigned last and wins, along with the password read for it.
                    if (iniFileReader.Read("Source", "MapiPst", out value))
                    {
                        SourceMailLocation = value;
                        SaveLastSourceMailLocationFromFormat(value);

                        // The Password key takes precedence over PstPassword. The stored text goes
                        // through the console's StringEncryptDecrypt, and SourcePstPassword
                        // changes only when ErrorCode is 0, so a failed conversion keeps the
                        // previous password.
                        if (iniFileReader.Read("Source", "Password", out value))
                        {
                            StringEncryptDecryptArgs args = A4MQueryConsoleModel.Get(false).StringEncryptDecrypt(false, value, false);
                            if (args.ErrorCode == 0)
                            {
                                SourcePstPassword = args.Result;
                            }
                        }
                        else if (iniFileReader.Read("Source", "PstPassword", out value))
                        {
                            StringEncryptDecryptArgs args = A4MQueryConsoleModel.Get(false).StringEncryptDecrypt(false, value, false);
                            if (args.ErrorCode == 0)
                            {
                                SourcePstPassword = args.Result;
                            }
                        }
                    }

                    if (iniFileReader.Read("Source", "FileStore", out value))
                    {
                        SourceMailLocation = value;
                        SaveLastSourceMailLocationFromFormat(value);

                        if (iniFileReader.Read("Source", "Password", out value))
                        {
                            StringEncryptDecryptArgs args = A4MQueryConsoleModel.Get(false).StringEncryptDecrypt(false, value, false);
                            if (args.ErrorCode == 0)
                            {
                                SourcePstPassword = args.Result;
                            }
                        }
                        else if (iniFileReader.Read("Source", "PstPassword", out value))
                        {
                            StringEncryptDecryptArgs args = A4MQueryConsoleModel.Get(false).StringEncryptDecrypt(false, value, false);
                            if (args.ErrorCode == 0)
                            {
                                SourcePstPassword = args.Result;
                            }
                        }
                    }
                }

                // Zip passwords are read only for Proofpoint sources. Both keys are tried in
                // order, so when both convert successfully the Password key's result overwrites
                // the ZipPassword result.
                if (SourceMailFormat == MailFormat.Proofpoint)
                {
                    if (iniFileReader.Read("Source", "ZipPassword", out value))
                    {
                        StringEncryptDecryptArgs args = A4MQueryConsoleModel.Get(false).StringEncryptDecrypt(false, value, false);
                        if (args.ErrorCode == 0)
                        {
                            SourceZipPassword = args.Result;
                        }
                    }
                    if (iniFileReader.Read("Source", "Password", out value))
                    {
                        StringEncryptDecryptArgs args = A4MQueryConsoleModel.Get(false).StringEncryptDecrypt(false, value, false);
                        if (args.ErrorCode == 0)
                        {
                            SourceZipPassword = args.Result;
                        }
                    }
                }

                if (iniFileReader.Read("Source", "CollectCloudAttachments", out readBoolParam))
                {
                    CollectCloudAttachments = readBoolParam;
                }
                else
                {
                    CollectCloudAttachments = false;
                }
                // Collecting cloud attachments, or a GoogleVault source, turns both cloud file
                // selectors on. Nothing in this method turns them off, so otherwise they keep
                // whatever they held before.
                if (CollectCloudAttachments || (SourceMailFormat == MailFormat.GoogleVault))
                {
                    _session.ShowSourceMicrosoftV6 = true;
                    _session.ShowSourceGoogleV6 = true;
                }

                // The Google file name is kept only if it is non-empty and
                // CheckIfGoogleV6FileExists confirms it. An empty value, an unknown file or a
                // missing key all give "(None)", and the Microsoft block below follows the same
                // rule.
                if (iniFileReader.Read("Source", "CloudGoogle", out value))
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        SourceGoogleV6FileName = "(None)";
                    }
                    else if (!A4MFileManager.Get().CheckIfGoogleV6FileExists(value))
                    {
                        SourceGoogleV6FileName = "(None)";
                    }
                    else
                    {
                        SourceGoogleV6FileName = value;
                    }
                }
                else
                {
                    SourceGoogleV6FileName = "(None)";
                }

                if (iniFileReader.Read("Source", "CloudMicrosoft", out value))
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        SourceMicrosoftV6FileName = "(None)";
                    }
                    else if (!A4MFileManager.Get().CheckIfMicrosoftV6FileExists(value))
                    {
                        SourceMicrosoftV6FileName = "(None)";
                    }
                    else
                    {
                        SourceMicrosoftV6FileName = value;
                    }
                }
                else
                {
                    SourceMicrosoftV6FileName = "(None)";
                }

                // TryParseCustom returns a success flag together with the parsed value. An
                // unparsable value leaves MaxCloudFileSize unchanged; only a missing key resets it
                // to NoLimit.
                if (iniFileReader.Read("Source", "MaxCloudFileSize", out value))
                {
                    (bool valid, MaxCloudFileSize items) = EnumIniConverter.TryParseCustom<MaxCloudFileSize>(value);
                    if (valid)
                    {
                        MaxCloudFileSize = items;
                    }
                }
                else
                {
                    MaxCloudFileSize = MaxCloudFileSize.NoLimit;
                }

                if (iniFileReader.Read("Source", "MatchCloudFileVersion", out readBoolParam))
                {
                    MatchCloudFileVersion = readBoolParam;
                }
                else
                {
                    MatchCloudFileVersion = false;
                }

                // Filter...
                IsChecked_ProcessAllFolders = false;
                // The three folder options are cleared first so that exactly one of them is set
                // below, whichever branch runs.
                IsChecked_SelectInFolderTree = false;
                IsChecked_FolderSearchQuery = false;
                if (iniFileReader.Read("Filter", "FolderSearch", out value))
                {
                    FolderSearch = value;
                    // FolderSearch is matched case-insensitively by lowering it. folderlist also
                    // copies the reader's folder list into FilterFolderList. folderscript selects
                    // the query option only when the license allows showing it and falls back to
                    // all folders otherwise, and any other value, nativescript included, processes
                    // all folders.
                    if (FolderSearch.ToLower() == "folderlist")
                    {
                        IsChecked_SelectInFolderTree = true;
                        iniFileReader.CopyFilterFolderList(ref FilterFolderList);
                    }
                    else if (FolderSearch.ToLower() == "folderscript")
                    {
                        IsChecked_ProcessAllFolders = !_session.MainWindow_VM.A4MLicense.CanShowFolderSearchQuery;
                        IsChecked_FolderSearchQuery = _session.MainWindow_VM.A4MLicense.CanShowFolderSearchQuery;
                    }
                    else // Defaults to "All", including NativeSearch
                    {
                        IsChecked_ProcessAllFolders = true;
                    }
                }
                else
                {
                    IsChecked_ProcessAllFolders = true;
                }

                // This test uses FolderSearch as it stands after the read above, which is the
                // earlier value when the key was missing. For nativescript, the criteria come from
                // FolderSearchCriteria if present, else from NativeSearchCriteria, and both land
                // in NativeSearchCriteria; otherwise each key fills its own property.
                if (FolderSearch.ToLower() == "nativescript")
                {
                    if (iniFileReader.Read("Filter", "FolderSearchCriteria", out value))
                    {
                        NativeSearchCriteria = value;
                    }
                    else if (iniFileReader.Read("Filter", "NativeSearchCriteria", out value))
                    {
                        NativeSearchCriteria = value;
                    }
                }
                else
                {
                    if (iniFileReader.Read("Filter", "FolderSearchCriteria", out value))
                    {
                        FolderSearchCriteria = value;
                    }
                    if (iniFileReader.Read("Filter", "NativeSearchCriteria", out value))
                    {
                        NativeSearchCriteria = value;
                    }
                }

                // The native filter section is offered only for formats that MailFormatHelper
                // accepts with the current Outlook option, and then only if the license allows it.
                // ShowNativeSearchQuery is updated only inside this branch.
                if (MailFormatHelper.AcceptsNativeFilterSection(SourceMailFormat, SourceHasOutlookOption))
                {
                    ShowNativeFilterSection = _session.MainWindow_VM.A4MLicense.CanShowNativeFilterSection;
                    ShowNativeSearchQuery = MailFormatHelper.AcceptsNativeSearchQuery(SourceMailFormat, SourceHasOutlookOption);
                }
                else
                {
                    ShowNativeFilterSection = false;
                }

                // The item options are cleared first so that exactly one of the three ends up set.
                IsChecked_ProcessAllItems = false;
                IsChecked_BasicSearch = false;
                IsChecked_ItemSearchQuery = false;
                // Unlike FolderSearch, ItemSearch is compared case-sensitively. ItemScript selects
                // the query, ItemSkip selects basic search, and any other value or a missing key
                // selects processing all items.
                if (iniFileReader.Read("Filter", "ItemSearch", out value))
                {
                    ItemSearch = value;
                    if (ItemSearch == "ItemScript")
                    {
                        IsChecked_ItemSearchQuery = true;
                    }
                    else if (ItemSearch == "ItemSkip")
                    {
                        IsChecked_BasicSearch = true;
                    }
                    else // Identifies "ProcessAll"
                    {
                        IsChecked_ProcessAllItems = true;
                    }
                }
                else
                {
                    IsChecked_ProcessAllItems = true;
                }

                // DateFrom and DateTo are read into the native date fields whatever the source
                // format. The non-native branch below reads the same keys again into DateFrom and
                // DateTo.
                if (iniFileReader.Read("Filter", "DateFrom", out value))
                {
                    NativeDateFrom = value;
                }
                if (iniFileReader.Read("Filter", "DateTo", out value))
                {
                    NativeDateTo = value;
                }

                // Only one of the two date models is resolved per read: the native date options
                // when the native section is shown, and the plain date options otherwise.
                if (ShowNativeFilterSection)
                {
                    // All native filter options are cleared first so exactly one ends up checked
                    // below.
                    IsChecked_NativeDateFilter = false;
                    IsChecked_ProcessAll = false;
                    IsChecked_DateRange = false;
                    IsChecked_NativeSearchQuery = false;

                    // NativeSearch chooses the option directly, case-sensitively: DateRange
                    // selects the date filter, NativeScript selects the query, and anything else
                    // processes all.
                    if (iniFileReader.Read("Filter", "NativeSearch", out value))
                    {
                        NativeSearch = value;
                        if (NativeSearch == "DateRange")
                        {
                            IsChecked_NativeDateFilter = true;
                        }
                        else if (NativeSearch == "NativeScript")
                        {
                            IsChecked_NativeSearchQuery = true;
                        }
                        else // Identifies "ProcessAll"
                        {
                            IsChecked_ProcessAll = true;
                        }
                    }
                    else if ((FolderSearch.ToLower() == "nativescript") ||
                             (!string.IsNullOrWhiteSpace(NativeSearchCriteria))) // Backward compatibility: legacy NativeScript in FolderSearchCriteria, or NativeSearchCriteria stored without NativeSearch=NativeScript
                    {
                        // Without a NativeSearch key, older files are interpreted instead. A
                        // nativescript folder search, or any non-blank native criteria, selects
                        // the native query. Otherwise, basic item search with at least one date
                        // selects the date filter, and everything else processes all.
                        IsChecked_NativeSearchQuery = true;
                    }
                    else
                    {
                        // For example, ItemSearch=ItemSkip with only DateTo set selects the native
                        // date filter, while ItemScript with the same date falls to processing
                        // all.
                        if (IsChecked_BasicSearch &&
                            ((!string.IsNullOrWhiteSpace(NativeDateFrom) || (!string.IsNullOrWhiteSpace(NativeDateTo)))))
                        {
                            IsChecked_NativeDateFilter = true;
                        }
                        else
                        {
                            IsChecked_ProcessAll = true;
                        }
                    }

                    IsChecked_NativeAnyDate = false;
                    IsChecked_NativeSpecificDate = false;
                    IsChecked_NativeDateRange = false;
                    // The native date mode works as follows. If both fields are set and equal,
                    // they collapse to a single date, so From and To both holding X give
                    // NativeDate X with both range fields cleared. If both are set but differ, or
                    // only one is set, the mode is a range, and if neither is set it is any date.
                    // Blank here means null, empty or whitespace.
                    if ((!string.IsNullOrWhiteSpace(NativeDateFrom) && (!string.IsNullOrWhiteSpace(NativeDateTo))))
                    {
                        if (NativeDateFrom == NativeDateTo)
                        {
                            IsChecked_NativeSpecificDate = true;
                            NativeDate = NativeDateFrom;
                            NativeDateFrom = "";
                            NativeDateTo = "";
                        }
                        else
                        {
                            IsChecked_NativeDateRange = true;
                        }
                    }
                    else if ((!string.IsNullOrWhiteSpace(NativeDateFrom) || (!string.IsNullOrWhiteSpace(NativeDateTo))))
                    {
                        IsChecked_NativeDateRange = true;
                    }
                    else
                    {
                        IsChecked_NativeAnyDate = true;
                    }
                }
                else
                {
                    // Outside the native section, the same date keys fill DateFrom and DateTo, and
                    // the same three-way choice of any date, specific date or range is made. The
                    // fields keep their prior values when the keys are absent.
                    if (iniFileReader.Read("Filter", "DateFrom", out value))
                    {
                        DateFrom = value;
                    }
                    if (iniFileReader.Read("Filter", "DateTo", out value))
                    {
                        DateTo = value;
                    }

                    IsChecked_AnyDate = false;
                    IsChecked_SpecificDate = false;
                    IsChecked_DateRange = false;
                    if ((!string.IsNullOrWhiteSpace(DateFrom) && (!string.IsNullOrWhiteSpace(DateTo))))
                    {
                        if (DateFrom == DateTo)
                        {
                            IsChecked_SpecificDate = true;
                            Date = DateFrom;
                            DateFrom = "";
                            DateTo = "";
                        }
                        else
                        {
                            IsChecked_DateRange = true;
                        }
                    }
                    else if ((!string.IsNullOrWhiteSpace(DateFrom) || (!string.IsNullOrWhiteSpace(DateTo))))
                    {
                        IsChecked_DateRange = true;
                    }
                    else
                    {
                        IsChecked_AnyDate = true;
                    }
                }

                // The label is the enum name of TokenizationMode.On or Off. When the key is
                // missing, both Tokenization and its label keep their previous values.
                // SmartCaseDetection below is handled the same way with CaseDetection.Auto or
                // Ignore.
                if (iniFileReader.Read("Filter", "Tokenization", out readBoolParam))
                {
                    Tokenization = readBoolParam;
                    TokenizationLabel = Tokenization ? TokenizationMode.On.ToString() : TokenizationMode.Off.ToString();
                }

                // SearchList is matched against the file manager's dictionary as stored, without
                // reducing a path to its file name. An unknown or missing entry gives "(None)".
                if (iniFileReader.Read("Filter", "SearchList", out value))
                {
                    if (_session.MainWindow_VM.A4MFileManager.SearchListFileDictionary.ContainsKey(value))
                    {
                        SearchListFile = value;
                    }
                    else
                    {
                        SearchListFile = "(None)";
                    }
                }
                else
                {
                    SearchListFile = "(None)";
                }

                if (iniFileReader.Read("Filter", "SmartCaseDetection", out readBoolParam))
                {
                    SmartCaseDetection = readBoolParam;
                    CaseDetectionLabel = SmartCaseDetection ? CaseDetection.Auto.ToString() : CaseDetection.Ignore.ToString();
                }
                // These Filter booleans are assigned only when their key is present. A missing key
                // leaves the current value in place rather than resetting it.
                if (iniFileReader.Read("Filter", "SkipDuplicates", out readBoolParam))
                {
                    SkipDuplicates = readBoolParam;
                }
                if (iniFileReader.Read("Filter", "SkipUnpurged", out readBoolParam))
                {
                    SkipUnpurged = readBoolParam;
                }

                if (iniFileReader.Read("Filter", "ItemSearchCriteria", out value))
                {
                    ItemSearchCriteria = value;
                }
                if (iniFileReader.Read("Filter", "SaveIncrementalData", out readBoolParam))
                {
                    SaveIncrementalData = readBoolParam;
                }
                if (iniFileReader.Read("Filter", "IncludeHiddenFolders", out readBoolParam))
                {
                    IncludeHiddenFolders = readBoolParam;
                }
                if (iniFileReader.Read("Filter", "IncludeUnpurgedFolder", out readBoolParam))
                {
                    IncludeUnpurgedFolder = readBoolParam;
                }
                if (iniFileReader.Read("Filter", "IncrementalProcessing", out readBoolParam))
                {
                    IncrementalProcessing = readBoolParam;
                }
                if (iniFileReader.Read("Filter", "SearchAttachments", out readBoolParam))
                {
                    SearchAttachments = readBoolParam;
                }
                if (iniFileReader.Read("Filter", "SearchInContainers", out readBoolParam))
                {
                    SearchInContainers = readBoolParam;
                }
                if (iniFileReader.Read("Filter", "SearchFileMetadata", out readBoolParam))
                {
                    SearchFileMetadata = readBoolParam;
                }

                // valueRead is reused from the IMAP block and must be reset before each new
                // lookup; otherwise an earlier success would suppress the "(None)" fallback.
                valueRead = false;
                try
                {
                    // A stored script path is reduced to its file name and given the filter script
                    // extension if it lacks it, so Tidy becomes Tidy followed by
                    // FilterScriptFileExt. The extension check is case-sensitive, and the name is
                    // kept only if it is in FilterScriptDictionary.
                    if (iniFileReader.Read("Filter", "Script", out value) && value != "")
                    {
                        string fileName = Path.GetFileName(value);
                        if (!fileName.EndsWith(A4MFileManager.FilterScriptFileExt))
                        {
                            fileName += A4MFileManager.FilterScriptFileExt;
                        }
                        if (_session.MainWindow_VM.A4MFileManager.FilterScriptDictionary.ContainsKey(fileName))
                        {
                            ScriptFileFullName = fileName;
                            valueRead = true;
                        }
                    }
                }
                catch (Exception) { }
                if (!valueRead)
                {
                    ScriptFileFullName = "(None)";
                }

                if (iniFileReader.Read("Filter", "FolderList", out value))
                {
                    FolderList = value;
                }

                // Modify...
                if (iniFileReader.Read("Modify", "AddMetadataToHeader", out readBoolParam))
                {
                    AddMetadataToHeader = readBoolParam;
                }

                // With a GoogleVault source, the cloud attachment location is offered whenever the
                // license permits collection. For other sources, the CollectCloudAttachments
                // setting read above must also be on.
                if (SourceMailFormat == MailFormat.GoogleVault)
                {
                    ShowTargetCloudAttachmentLocation = _session.MainWindow_VM.A4MLicense.CanUseCollectCloudAttachments;
                }
                else
                {
                    ShowTargetCloudAttachmentLocation = _session.MainWindow_VM.A4MLicense.CanUseCollectCloudAttachments && CollectCloudAttachments;
                }

                if (iniFileReader.Read("Modify", "RemoveJournalingEnvelope", out readBoolParam))
                {
                    RemoveJournalingEnvelope = readBoolParam;
                }

                // A stored folder path format is kept only if its license key, built from the enum
                // name, is available. An unlicensed value or an exception falls back to
                // MirrorSource, and a missing key leaves the property as it was.
                if (iniFileReader.Read("Modify", "TargetFolderPathFormat", typeof(TargetFolderPathFormat), out enumValue))
                {
                    try
                    {
                        string availableKey = "Result.sections.Modify.settings.TargetFolderPathFormat.values." + ((TargetFolderPathFormat)enumValue).ToString() + ".available";

                        if (_session.MainWindow_VM.A4MLicense.IsAvailable(availableKey))
                        {
                            TargetFolderPathFormat = (TargetFolderPathFormat)enumValue;
                        }
                        else
                        {
                            TargetFolderPathFormat = TargetFolderPathFormat.MirrorSource;
                        }
                    }
                    catch (Exception)
                    {
                        TargetFolderPathFormat = TargetFolderPathFormat.MirrorSource;
                    }
                }

                // SingleFile is not kept as a folder format: it sets ExportAllToASingleFile and
                // becomes MirrorSource. This runs whether or not the key was present, so it also
                // converts an earlier SingleFile value.
                if (TargetFolderPathFormat == TargetFolderPathFormat.SingleFile)
                {
                    ExportAllToASingleFile = true;
                    TargetFolderPathFormat = TargetFolderPathFormat.MirrorSource;
                }

                if (iniFileReader.Read("Modify", "TargetFolderPathTemplate", out value))
                {
                    TargetFolderPathTemplate = value;
                }

                // The file name format follows the same license rule as the folder format, with
                // MatchSource as the fallback for an unlicensed value or an exception.
                if (iniFileReader.Read("Modify", "TargetFileNameFormat", typeof(TargetFileNameFormat), out enumValue))
                {
                    try
                    {
                        string availableKey = "Result.sections.Modify.settings.TargetFileNameFormat.values." + ((TargetFileNameFormat)enumValue).ToString() + ".available";

                        if (_session.MainWindow_VM.A4MLicense.IsAvailable(availableKey))
                        {
                            TargetFileNameFormat = (TargetFileNameFormat)enumValue;
                        }
                        else
                        {
                            TargetFileNameFormat = TargetFileNameFormat.MatchSource;
                        }
                    }
                    catch (Exception)
                    {
                        TargetFileNameFormat = TargetFileNameFormat.MatchSource;
                    }
                }

                if (iniFileReader.Read("Modify", "TargetFileNameTemplate", out value))
                {
                    FileNameTemplate = value;
                }

                valueRead = false;
                try
                {
                    // Same handling as the filter script, using ModifierScriptFileExt and
                    // ModifierScriptDictionary.
                    if (iniFileReader.Read("Modify", "Script", out value) && value != "")
                    {
                        string fileName = Path.GetFileName(value);
                        if (!fileName.EndsWith(A4MFileManager.ModifierScriptFileExt))
                        {
                            fileName += A4MFileManager.ModifierScriptFileExt;
                        }
                        if (_session.MainWindow_VM.A4MFileManager.ModifierScriptDictionary.ContainsKey(fileName))
                        {
                            ModifierScriptFullName = fileName;
                            valueRead = true;
                        }
                    }
                }
                catch (Exception) { }
                if (!valueRead)
                {
                    ModifierScriptFullName = "(None)";
                }

                // Target...
                if (iniFileReader.Read("Target", "Format", typeof(MailFormat), out enumValue))
                {
                    // Target format resolution mirrors the source side, with two extra licensed
                    // cases: CsvExcel and TsvExcel become CSV and TSV with the Excel option on.
                    // Other licensed formats that are missing from TargetMailFormatDictionary
                    // become None. An unlicensed stored format tries its counterpart's license key
                    // in the same pairs as on the source side.
                    try
                    {
                        string availableKey = "Result.sections.Target.settings.Format.values." + ((MailFormat)enumValue).ToString() + ".available";

                        if (_session.MainWindow_VM.A4MLicense.IsAvailable(availableKey))
                        {
                            if ((MailFormat)enumValue == MailFormat.Msg)
                            {
                                TargetMailFormat = MailFormat.Msg;
                                TargetHasOutlookOption = false;
                            }
                            else if ((MailFormat)enumValue == MailFormat.MapiMsg)
                            {
                                TargetMailFormat = MailFormat.Msg;
                                TargetHasOutlookOption = App.IsOutlookInstalled;
                            }
                            else if ((MailFormat)enumValue == MailFormat.PST)
                            {
                                TargetMailFormat = MailFormat.PST;
                                TargetHasOutlookOption = false;
                            }
                            else if ((MailFormat)enumValue == MailFormat.MapiPst)
                            {
                                TargetMailFormat = MailFormat.PST;
                                TargetHasOutlookOption = App.IsOutlookInstalled;
                            }
                            else if ((MailFormat)enumValue == MailFormat.CsvExcel)
                            {
                                TargetMailFormat = MailFormat.CSV;
                                TargetHasExcelOption = true;
                            }
                            else if ((MailFormat)enumValue == MailFormat.TsvExcel)
                            {
                                TargetMailFormat = MailFormat.TSV;
                                TargetHasExcelOption = true;
                            }
                            else
                            {
                                TargetMailFormat = (MailFormat)enumValue;
                                if (!_session.MainWindow_VM.TargetMailFormatDictionary.ContainsKey(TargetMailFormat))
                                {
                                    TargetMailFormat = MailFormat.None;
                                }
                                TargetHasExcelOption = false;
                            }
                        }
                        else if ((MailFormat)enumValue == MailFormat.MapiMsg)
                        {
                            availableKey = "Result.sections.Target.settings.Format.values.Msg.available";

                            if (_session.MainWindow_VM.A4MLicense.IsAvailable(availableKey))
                            {
                                TargetMailFormat = MailFormat.Msg;
                                TargetHasOutlookOption = false;
                            }
                            else
                            {
                                TargetMailFormat = MailFormat.None;
                            }
                        }
                        else if ((MailFormat)enumValue == MailFormat.Msg)
                        {
                            availableKey = "Result.sections.Target.settings.Format.values.MapiMsg.available";

                            if (_session.MainWindow_VM.A4MLicense.IsAvailable(availableKey))
                            {
                                TargetMailFormat = MailFormat.Msg;
                                TargetHasOutlookOption = !_session.MainWindow_VM.IsMsgTargetOutlookOptionAvailable;
                            }
                            else
                            {
                                TargetMailFormat = MailFormat.None;
                            }
                        }
                        else if ((MailFormat)enumValue == MailFormat.MapiPst)
                        {
                            availableKey = "Result.sections.Target.settings.Format.values.PST.available";

                            if (_session.MainWindow_VM.A4MLicense.IsAvailable(availableKey))
                            {
                                TargetMailFormat = MailFormat.PST;
                                TargetHasOutlookOption = false;
                            }
                            else
                            {
                                TargetMailFormat = MailFormat.None;
                            }
                        }
                        else if ((MailFormat)enumValue == MailFormat.PST)
                        {
                            availableKey = "Result.sections.Target.settings.Format.values.MapiPst.available";

                            if (_session.MainWindow_VM.A4MLicense.IsAvailable(availableKey))
                            {
                                TargetMailFormat = MailFormat.PST;
                                TargetHasOutlookOption = !_session.MainWindow_VM.IsPstTargetOutlookOptionAvailable;
                            }
                            else
                            {
                                TargetMailFormat = MailFormat.None;
                            }
                        }
                        else
                        {
                            TargetMailFormat = MailFormat.None;
                        }
                    }
                    catch (Exception)
                    {
                        TargetMailFormat = MailFormat.None;
                    }
                }

                // valueRead is reset again so that only this lookup decides whether the target
                // IMAP file falls back to "(None)".
                valueRead = false;
                try
                {
                    if (iniFileReader.Read("Target", "ImapConfig", out value) && value != "")
                    {
                        string fileName = Path.GetFileName(value);
                        if (_session.MainWindow_VM.A4MFileManager.TargetImapFileDictionary.ContainsKey(fileName))
                        {
                            TargetImapFullFileName = fileName;
                            valueRead = true;
                        }
                    }
                }
                catch (Exception) { }
                if (!valueRead)
                {
                    TargetImapFullFileName = "(None)";
                }
                // Runs after the target IMAP choice so that the log path matches it.
                _session.UpdateTargetImapLogFilePath();

                valueRead = false;
                try
                {
                    if (iniFileReader.Read("Target", "AuthTokenFile", out value) && value != "")
                    {
                        string fileName = Path.GetFileName(value);
                        // The token type must match the type derived from TargetMailFormat, so
                        // this block has to follow the target format read above.
                        if (_session.MainWindow_VM.A4MFileManager.TargetOAuthTokenFileDictionary.ContainsKey(fileName) &&
                            (A4MFileManager.GetOAuthTokenType(fileName) == A4MFileManager.GetA4MFileTypeFromMailFormat(TargetMailFormat))) // Makes sure the proper authentication type is used
                        {
                            TargetOAuthTokenFullFileName = fileName;
                            valueRead = true;
                        }
                    }
                }
                catch (Exception) { }
                if (!valueRead)
                {
                    TargetOAuthTokenFullFileName = "(None)";
                }

                valueRead = false;
                try
                {
                    if (iniFileReader.Read("Target", "FieldsFileName", out value) && value != "")
                    {
                        string fileName = Path.GetFileName(value);
                        // The stored name is first completed for the current target format by
                        // CompleteFieldsFileName. It is accepted if that file exists in the Fields
                        // folder under App.UserTemplatesFolderPath or under
                        // App.TemplatesFolderPath, checked in that order.
                        fileName = A4MFileManager.CompleteFieldsFileName(TargetMailFormat, fileName);
                        if (File.Exists(Path.Combine(App.UserTemplatesFolderPath, App.FieldsFolderName, fileName)) ||
                            File.Exists(Path.Combine(App.TemplatesFolderPath, App.FieldsFolderName, fileName)))
                        {
                            FieldsFileFullName = fileName;
                            valueRead = true;
                        }
                    }
                }
                catch (Exception) { }
                if (!valueRead)
                {
                    FieldsFileFullName = "(None)";
                }

                // For the target, MapiPst is preferred and FileStore is read only when MapiPst is
                // absent; if neither key exists, the path is cleared.
                if (iniFileReader.Read("Target", "MapiPst", out value))
                {
                    TargetPstFile = value;
                }
                else if (iniFileReader.Read("Target", "FileStore", out value))
                {
                    TargetPstFile = value;
                }
                else
                {
                    TargetPstFile = "";
                }

                // Password takes precedence over PstPassword, and the text passes through
                // StringEncryptDecrypt and is used only when ErrorCode is 0. A failed conversion
                // keeps the previous value, while a missing pair of keys clears it.
                if (iniFileReader.Read("Target", "Password", out value))
                {
                    StringEncryptDecryptArgs args = A4MQueryConsoleModel.Get(false).StringEncryptDecrypt(false, value, false);
                    if (args.ErrorCode == 0)
                    {
                        TargetPstPassword = args.Result;
                    }
                }
                else if (iniFileReader.Read("Target", "PstPassword", out value))
                {
                    StringEncryptDecryptArgs args = A4MQueryConsoleModel.Get(false).StringEncryptDecrypt(false, value, false);
                    if (args.ErrorCode == 0)
                    {
                        TargetPstPassword = args.Result;
                    }
                }
                else
                {
                    TargetPstPassword = "";
                }

                // The target MAPI profile, store and namespace follow the same localized-default
                // rule as on the source side.
                if (iniFileReader.Read("Target", "MapiProfile", out value))
                {
                    DelayedTargetMapiProfile = (value != "") ? value : (App.Localized["strDefaultMapiProfile"] ?? "");
                }
                else
                {
                    DelayedTargetMapiProfile = App.Localized["strDefaultMapiProfile"] ?? "";
                }

                if (iniFileReader.Read("Target", "MapiStore", out value))
                {
                    DelayedTargetMapiStore = (value != "") ? value : (App.Localized["strDefaultMapiStore"] ?? "");
                }
                else
                {
                    DelayedTargetMapiStore = App.Localized["strDefaultMapiStore"] ?? "";
                }

                if (iniFileReader.Read("Target", "HasNamespace", out readBoolParam))
                {
                    TargetHasNamespace = readBoolParam;
                }
                else
                {
                    TargetHasNamespace = false;
                }

                if (iniFileReader.Read("Target", "Namespace", out value))
                {
                    DelayedTargetNamespace = (value != "") ? value : (App.Localized["strDefaultNamespace"] ?? "");
                }
                else
                {
                    DelayedTargetNamespace = App.Localized["strDefaultNamespace"] ?? "";
                }

                if (iniFileReader.Read("Target", "HasDelegateAddress", out readBoolParam))
                {
                    TargetHasDelegateAddress = readBoolParam;
                }
                else
                {
                    TargetHasDelegateAddress = false;
                }

                if (iniFileReader.Read("Target", "UserEmailAddress", out value))
                {
                    TargetDelegateAddress = value;
                }
                else
                {
                    TargetDelegateAddress = "";
                }

                // A missing RootLocation leaves TargetMailLocation unchanged, because the target
                // side has no fallback keys here.
                if (iniFileReader.Read("Target", "RootLocation", out value))
                {
                    TargetMailLocation = value;
                    SaveLastTargetMailLocationFromFormat(value);
                }
                // CloudAttachmentLocation, CreateIndex and AppendMail change only when their keys
                // are present.
                if (iniFileReader.Read("Target", "CloudAttachmentLocation", out value))
                {
                    TargetCloudAttachmentLocation = value;
                }
                // LimitPstFileSize is converted from the stored text by EnumIniConverter; a
                // missing key means NoLimit.
                if (iniFileReader.Read("Target", "LimitPstFileSize", out value))
                {
                    LimitPstFileSize = EnumIniConverter.ConvertStringToLimitPstFileSize(value);
                }
                else
                {
                    LimitPstFileSize = LimitPstFileSize.NoLimit;
                }

                if (iniFileReader.Read("Target", "CreateIndex", out readBoolParam))
                {
                    CreateIndex = readBoolParam;
                }

                if (iniFileReader.Read("Target", "AppendMail", out readBoolParam))
                {
                    AppendMail = readBoolParam;
                }

                // When their keys are missing, the PDF options default to no embedded attachments
                // and the Full file standard.
                if (iniFileReader.Read("PDF", "AllowEmbeddedAttachments", out readBoolParam))
                {
                    AllowEmbeddedAttachments = readBoolParam;
                }
                else
                {
                    AllowEmbeddedAttachments = false;
                }
                if (iniFileReader.Read("PDF", "FileStandard", out value))
                {
                    PdfFileStandard = EnumIniConverter.ConvertStringToPdfFileStandard(value);
                }
                else
                {
                    PdfFileStandard = PdfFileStandard.Full;
                }

                // AI filtering changes only when its key is present.
                if (iniFileReader.Read("AiFilter", "Enabled", out readBoolParam))
                {
                    EnableAiFiltering = readBoolParam;
                }
            }
            catch (Exception) { }

            // Reached both after a normal read and after a swallowed exception, returning whatever
            // the rename step decided.
            return regenerateConstantsValuesFile;
        }
    }
}
