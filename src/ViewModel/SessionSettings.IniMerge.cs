/*
 * Brings a session INI that is already loaded into an IniFileReaderWriter up to date with the
 * current session, application and project settings, editing its indexed list of typed lines in
 * place. The one method here goes through the sections in a fixed order: INI, App, Source, Filter,
 * Modify, Target and PDF, then the AI sections when the license allows. For each section it finds
 * or creates the header and keeps endLineCounter on the section's last line. For each key it looks
 * up the dotted full key. A missing key that applies is inserted after endLineCounter, an existing
 * key gets its value rewritten, and an existing key that no longer applies is marked SKIP. The
 * Monitor, ui-source, ui-target and AI provider sections are deleted, and the AI provider sections
 * are then rebuilt from A4MAiData.
 */
using SyviZa.Model;

using MVVM;

using Newtonsoft.Json;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace SyviZa.ViewModel
{
    public partial class SessionSettings : MVVM.Base_VM
    {
        #region Private methods
        /// <summary>
        /// Merges the settings into the lines held by iniFileReaderWriter and returns nothing; no
        /// file is read or written here, so the caller must already have loaded the lines. Two
        /// cursors drive the whole method. lineCounter holds the header index of the section being
        /// processed and is where most key lookups begin. endLineCounter holds that section's last
        /// line, so each missing key is inserted at endLineCounter + 1 and then becomes the new
        /// end. Every section walk reads Lines[i] until it meets a BLANK, END or SECTION line, so
        /// the line list must end with such a line.
        /// </summary>
        private void _MergeIniFileLines(IniFileReaderWriter iniFileReaderWriter)
        {
            // The catch block only rethrows with a bare throw, so an exception from the reader,
            // the version lookup, the encryption call or a settings singleton reaches the caller
            // with its original stack trace. Edits already made to the line list before the
            // failure are not rolled back.
            try
            {
                // i holds the result of the latest lookup, negative when the key or section is
                // absent, and doubles as the scan index during section walks; j trails i by one
                // during those walks.
                int lineCounter, i, j;
                // Starting at -1 means that when no INI section exists, endLineCounter + 1 is 0
                // and the new INI header goes at the very top of the line list.
                int endLineCounter = -1;
                // Becomes true only when the current section was created by this method. A created
                // section then gets a blank line after its last key, which separates it from
                // whatever follows.
                bool insertBlank;
                // Reused for each StringEncryptDecrypt call: the source password, the target
                // password and the two PDF passwords. Each check reads the call made just before
                // it, so reordering those blocks would pair a key with the wrong result.
                StringEncryptDecryptArgs stringEncryptDecryptArgs = null;

                // INI.

                insertBlank = false;

                // Section headers are looked up by their lower-case name alone, keys by the
                // lower-case section.key form. A negative result means the header is missing.
                i = iniFileReaderWriter.FindFullKey("ini", 0);

                // The header exists, so the code scans forward from the line after it to find the
                // last line that still belongs to the section.
                if (i >= 0)
                {
                    // If the header is directly followed by a blank, END or another section, the
                    // loop below never runs and the header itself counts as the section's last
                    // line. New keys then go straight under it.
                    endLineCounter = i;

                    j = i;
                    i = j + 1;
                    // lineCounter keeps the header index so the ini.* lookups below start
                    // searching at this section.
                    lineCounter = j;

                    // Example: header at 5, keys at 6 and 7, a blank at 8. The loop visits 6 and 7
                    // and leaves endLineCounter at 7, so the first missing key is inserted at 8,
                    // ahead of the blank, and the blank moves to 9.
                    while (iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.BLANK && 
                        iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.END && 
                        iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.SECTION)
                    {
                        j = i;
                        i = j + 1;
                        // endLineCounter always trails the scan index by one, so it stops on the
                        // last line before the terminator rather than on the terminator itself.
                        endLineCounter = j;
                    }
                }
                else
                {
                    // A section created here has no separator yet; the flag makes the code append
                    // one after its keys.
                    insertBlank = true;

                    // endLineCounter is still -1 on this path, so i becomes 0 and both cursors
                    // point at the new header inserted at the top.
                    i = endLineCounter + 1;
                    endLineCounter = i;
                    lineCounter = i;

                    iniFileReaderWriter.InsertSectionLine(lineCounter, "INI");
                }

                // FileVersion is written whatever the file held before: inserted when missing,
                // otherwise overwritten with App.CurrentVersionSessionIni.
                i = iniFileReaderWriter.FindFullKey("ini.fileversion", lineCounter);

                if (i < 0)
                {
                    // New keys go at endLineCounter + 1 and endLineCounter then advances to them.
                    // Keys added to a section therefore appear in the order this code writes them,
                    // after the lines the section already had.
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "ini.fileversion", "FileVersion", App.CurrentVersionSessionIni);
                }
                else
                {
                    // The existing line is updated in place, so the key keeps its original
                    // position and any surrounding user lines are unaffected.
                    iniFileReaderWriter.ModifyValue(i, App.CurrentVersionSessionIni);
                }

                // FileVersionInfo.GetVersionInfo reads the version resource of App.A4M32ExeName.
                // It throws FileNotFoundException when that file is absent, which the outer catch
                // passes on. FileVersion is null when the file carries no version resource.
                string appVersion = FileVersionInfo.GetVersionInfo(App.A4M32ExeName).FileVersion;
                // AppVersion is refreshed on every merge, so the stored value reflects the
                // executable present when the session is saved.
                i = iniFileReaderWriter.FindFullKey("ini.appversion", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "ini.appversion", "AppVersion", appVersion);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, appVersion);
                }

                // Only a freshly created INI section gets a trailing blank. An existing one keeps
                // whatever separator it already had, because the walk stopped before that
                // separator.
                if (insertBlank)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertBlankLine(endLineCounter);
                }


                // App section.

                insertBlank = false;

                i = iniFileReaderWriter.FindFullKey("app", 0);

                // An existing App section is walked the same way as INI, leaving endLineCounter on
                // its last line.
                if (i >= 0)
                {
                    endLineCounter = i;

                    j = i;
                    i = j + 1;
                    // From here on lineCounter marks the App header, and every app.* lookup below
                    // starts from it.
                    lineCounter = j;

                    // Stops at the first blank, END or section line. Keys separated from the
                    // header by a blank line are therefore outside the range this walk measures.
                    while (iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.BLANK && 
                        iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.END &&
                        iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.SECTION)
                    {
                        j = i;
                        i = j + 1;
                        endLineCounter = j;
                    }
                }
                else
                {
                    insertBlank = true;

                    // A missing App section is placed directly after the last line of the
                    // preceding section, first with a blank line, then with the header, so the
                    // blank separates the two sections.
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertBlankLine(endLineCounter);

                    // Both cursors move onto the new header, so the first app.* key lands on the
                    // line right below it.
                    i = endLineCounter + 1;
                    endLineCounter = i;
                    lineCounter = i;

                    iniFileReaderWriter.InsertSectionLine(lineCounter, "App");
                }

                // AbortOnBadError has no condition attached: it is inserted when missing and
                // overwritten otherwise, from the application-wide SyviZaSettings_VM.
                i = iniFileReaderWriter.FindFullKey("app.abortonbaderror", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "app.abortonbaderror", "AbortOnBadError", SyviZaSettings_VM.Get().AbortOnBadError);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().AbortOnBadError);
                }

                // BatesNumber depends on the license. It is written from
                // ProjectSettings_VM.StartNumber only while CanUseBatesNumbering is true.
                i = iniFileReaderWriter.FindFullKey("app.batesnumber", lineCounter);

                if (i < 0)
                {
                    // Without the license permission a missing key simply stays missing;
                    // endLineCounter does not move.
                    if (_session.MainWindow_VM.A4MLicense.CanUseBatesNumbering)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "app.batesnumber", "BatesNumber", ProjectSettings_VM.Get().StartNumber);
                    }
                }
                else
                {
                    // When the license no longer allows Bates numbering, an existing line is
                    // marked SKIP rather than removed, so the line stays in the list but takes a
                    // different type.
                    if (!_session.MainWindow_VM.A4MLicense.CanUseBatesNumbering)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().StartNumber);
                    }
                }

                // CacheFolder is optional. A null or empty setting leaves the key out, or marks an
                // existing line SKIP; a set folder is written through IniFileIOBase.AddQuotes.
                i = iniFileReaderWriter.FindFullKey("app.cachefolder", lineCounter);

                if (i < 0)
                {
                    if (!string.IsNullOrEmpty(SyviZaSettings_VM.Get().CacheFolder))
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "app.cachefolder", "CacheFolder", IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().CacheFolder));
                    }
                }
                else
                {
                    // The emptiness test here is the inverse of the insert test above. A key
                    // therefore never holds an empty folder: it is either a real folder or SKIP.
                    if (string.IsNullOrEmpty(SyviZaSettings_VM.Get().CacheFolder))
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().CacheFolder));
                    }
                }

                // CreateBackupOnFailure is gated on CanCreateBackupOnFailure, while the stored
                // value comes from the separate CreateBackupOnFailure setting. Example: Can false,
                // value true means the key is left out or skipped.
                i = iniFileReaderWriter.FindFullKey("app.createbackuponfailure", lineCounter);

                if (i < 0)
                {
                    if (SyviZaSettings_VM.Get().CanCreateBackupOnFailure)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "app.createbackuponfailure", "CreateBackupOnFailure", SyviZaSettings_VM.Get().CreateBackupOnFailure);
                    }
                }
                else
                {
                    if (!SyviZaSettings_VM.Get().CanCreateBackupOnFailure)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().CreateBackupOnFailure);
                    }
                }

                // Turns the boolean preference into the word the file stores: SentIsPreferredDate
                // true gives Sent, false gives Received.
                var displayDate = SyviZaSettings_VM.Get().SentIsPreferredDate ? "Sent" : "Received";
                // DisplayDate is unconditional, so every merged file carries one of the two words.
                i = iniFileReaderWriter.FindFullKey("app.displaydate", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "app.displaydate", "DisplayDate", displayDate);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, displayDate);
                }

                // LogSilentExceptions is unconditional and always mirrors the application setting.
                i = iniFileReaderWriter.FindFullKey("app.logsilentexceptions", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "app.logsilentexceptions", "LogSilentExceptions", SyviZaSettings_VM.Get().LogSilentExceptions);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().LogSilentExceptions);
                }

                // EmailHashValue is unconditional and copied from SyviZaSettings_VM whatever its
                // value.
                i = iniFileReaderWriter.FindFullKey("app.emailhashvalue", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "app.emailhashvalue", "EmailHashValue", SyviZaSettings_VM.Get().EmailHashValue);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().EmailHashValue);
                }

                // Python32 and Python64 test with IsNullOrWhiteSpace, so a path made only of
                // spaces counts as absent. CacheFolder and TempFolder use IsNullOrEmpty and would
                // write such a path.
                i = iniFileReaderWriter.FindFullKey("app.python32", lineCounter);

                if (i < 0)
                {
                    if (!String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().Python32DllFolderPath))
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "app.python32", "Python32", IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().Python32DllFolderPath));
                    }
                }
                else
                {
                    // An existing Python32 line is skipped once the folder is cleared, and
                    // rewritten with the quoted path otherwise.
                    if (String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().Python32DllFolderPath))
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().Python32DllFolderPath));
                    }
                }

                // Same rule as Python32, applied to Python64DllFolderPath.
                i = iniFileReaderWriter.FindFullKey("app.python64", lineCounter);

                if (i < 0)
                {
                    if (!String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().Python64DllFolderPath))
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "app.python64", "Python64", IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().Python64DllFolderPath));
                    }
                }
                else
                {
                    if (String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().Python64DllFolderPath))
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().Python64DllFolderPath));
                    }
                }

                // SessionUID is unconditional and always mirrors _session.UID, so the file names
                // the session that last merged it.
                i = iniFileReaderWriter.FindFullKey("app.sessionuid", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "app.sessionuid", "SessionUID", _session.UID);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, _session.UID);
                }

                // TempFolder follows the CacheFolder rule: null or empty means absent, anything
                // else is written quoted.
                i = iniFileReaderWriter.FindFullKey("app.tempfolder", lineCounter);

                if (i < 0)
                {
                    if (!string.IsNullOrEmpty(SyviZaSettings_VM.Get().TempFolder))
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "app.tempfolder", "TempFolder", IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().TempFolder));
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(SyviZaSettings_VM.Get().TempFolder))
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().TempFolder));
                    }
                }


                // Closes a newly created App section with a blank line after its last key.
                if (insertBlank)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertBlankLine(endLineCounter);
                }


                // Source section.

                insertBlank = false;

                i = iniFileReaderWriter.FindFullKey("source", lineCounter);

                // An existing Source section is walked to its last line before any source.* keys
                // are handled.
                if (i >= 0)
                {
                    endLineCounter = i;

                    j = i;
                    i = j + 1;
                    // lineCounter now marks the Source header for the source.* lookups that start
                    // from it.
                    lineCounter = j;

                    while (iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.BLANK &&
                        iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.END &&
                        iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.SECTION)
                    {
                        j = i;
                        i = j + 1;
                        endLineCounter = j;
                    }
                }
                else
                {
                    insertBlank = true;

                    // A missing Source section goes after the App section's last line, preceded by
                    // a blank line.
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertBlankLine(endLineCounter);

                    i = endLineCounter + 1;
                    endLineCounter = i;
                    // Both cursors point at the new Source header before its keys are appended.
                    lineCounter = i;

                    iniFileReaderWriter.InsertSectionLine(lineCounter, "Source");
                }

                // AuthTokenFile is kept only when the source format needs an OAuth token file and
                // a token is chosen; (None) is the no-selection text. Only the file name is
                // stored: Path.GetFileName turns tokens\a.json into a.json.
                i = iniFileReaderWriter.FindFullKey("source.authtokenfile", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.NeedsOAuthTokenFile(SourceMailFormat) && SourceOAuthTokenFullFileName != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.authtokenfile", "AuthTokenFile", Path.GetFileName(SourceOAuthTokenFullFileName));
                    }
                }
                else
                {
                    // Either condition failing, a format without token files or no token chosen,
                    // marks an existing AuthTokenFile line SKIP.
                    if (!MailFormatHelper.NeedsOAuthTokenFile(SourceMailFormat) || SourceOAuthTokenFullFileName == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, Path.GetFileName(SourceOAuthTokenFullFileName));
                    }
                }

                // format is the value stored under Format. Msg becomes MapiMsg and PST becomes
                // MapiPst when SourceHasOutlookOption is set, and any other source format is
                // stored unchanged. The same variable is reassigned later for the target.
                MailFormat format;

                // Example: a Msg source with the Outlook option gives MapiMsg; the same source
                // without it stays Msg.
                if (SourceMailFormat == MailFormat.Msg)
                {
                    if (SourceHasOutlookOption)
                        format = MailFormat.MapiMsg;
                    else
                        format = SourceMailFormat;
                }
                else
                if (SourceMailFormat == MailFormat.PST)
                {
                    if (SourceHasOutlookOption)
                        format = MailFormat.MapiPst;
                    else
                        format = SourceMailFormat;
                }
                else
                    format = SourceMailFormat;

                // Format is unconditional, so the mapped value is always present in the Source
                // section.
                i = iniFileReaderWriter.FindFullKey("source.format", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "source.format", "Format", format);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, format);
                }

                // HasDelegateAddress is kept only for formats where
                // MailFormatHelper.AcceptsDelegateAddress is true, and stores the current checkbox
                // state.
                i = iniFileReaderWriter.FindFullKey("source.hasdelegateaddress", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.AcceptsDelegateAddress(SourceMailFormat))
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.hasdelegateaddress", "HasDelegateAddress", SourceHasDelegateAddress);
                    }
                }
                else
                {
                    if (!MailFormatHelper.AcceptsDelegateAddress(SourceMailFormat))
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SourceHasDelegateAddress);
                    }
                }

                // HasNamespace belongs only to an IMAP source with a chosen IMAP config file;
                // otherwise an existing line is skipped.
                i = iniFileReaderWriter.FindFullKey("source.hasnamespace", lineCounter);

                if (i < 0)
                {
                    if (SourceMailFormat == MailFormat.IMAP && SourceImapFullFileName != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.hasnamespace", "HasNamespace", SourceHasNamespace);
                    }
                }
                else
                {
                    if (SourceMailFormat != MailFormat.IMAP || SourceImapFullFileName == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SourceHasNamespace);
                    }
                }

                // ImapConfig stores just the config file's name, via Path.GetFileName, and only
                // for IMAP with a config chosen.
                i = iniFileReaderWriter.FindFullKey("source.imapconfig", lineCounter);

                if (i < 0)
                {
                    if (SourceMailFormat == MailFormat.IMAP && SourceImapFullFileName != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.imapconfig", "ImapConfig", Path.GetFileName(SourceImapFullFileName));
                    }
                }
                else
                {
                    if (SourceMailFormat != MailFormat.IMAP || SourceImapFullFileName == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, Path.GetFileName(SourceImapFullFileName));
                    }
                }

                // MapiProfile is kept only for a MAPI source with a profile chosen, and is written
                // quoted.
                i = iniFileReaderWriter.FindFullKey("source.mapiprofile", lineCounter);

                if (i < 0)
                {
                    if (SourceMailFormat == MailFormat.MAPI && SourceMapiProfile != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.mapiprofile", "MapiProfile", IniFileIOBase.AddQuotes(SourceMapiProfile));
                    }
                }
                else
                {
                    if (SourceMailFormat != MailFormat.MAPI || SourceMapiProfile == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(SourceMapiProfile));
                    }
                }

                // MapiOpenRemoteStore depends only on the format being MAPI; it is written even
                // when no profile is chosen.
                i = iniFileReaderWriter.FindFullKey("source.mapiopenremotestore", lineCounter);

                if (i < 0)
                {
                    if (SourceMailFormat == MailFormat.MAPI)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.mapiopenremotestore", "MapiOpenRemoteStore", MapiOpenRemoteStore);
                    }
                }
                else
                {
                    if (SourceMailFormat != MailFormat.MAPI)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, MapiOpenRemoteStore);
                    }
                }

                // FileStore and RootLocation both take their value from SourceMailLocation but
                // exclude each other. Formats that accept a file store get FileStore, and formats
                // that need a location but do not accept a file store get RootLocation.
                i = iniFileReaderWriter.FindFullKey("source.filestore", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.AcceptsFileStore(SourceMailFormat))
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.filestore", "FileStore", IniFileIOBase.AddQuotes(SourceMailLocation));
                    }
                }
                else
                {
                    if (!MailFormatHelper.AcceptsFileStore(SourceMailFormat))
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(SourceMailLocation));
                    }
                }

                // Example: for a format where AcceptsFileStore is true, this test fails, so a
                // missing RootLocation is not added and an existing one is marked SKIP.
                i = iniFileReaderWriter.FindFullKey("source.rootlocation", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.NeedsLocation(SourceMailFormat, true) && !MailFormatHelper.AcceptsFileStore(SourceMailFormat))
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.rootlocation", "RootLocation", IniFileIOBase.AddQuotes(SourceMailLocation));
                    }
                }
                else
                {
                    if (!MailFormatHelper.NeedsLocation(SourceMailFormat, true) || MailFormatHelper.AcceptsFileStore(SourceMailFormat))
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(SourceMailLocation));
                    }
                }

                // MapiStore uses the same gate as MapiProfile, MAPI plus a chosen profile, but
                // stores SourceMapiStore.
                i = iniFileReaderWriter.FindFullKey("source.mapistore", lineCounter);

                if (i < 0)
                {
                    if (SourceMailFormat == MailFormat.MAPI && SourceMapiProfile != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.mapistore", "MapiStore", IniFileIOBase.AddQuotes(SourceMapiStore));
                    }
                }
                else
                {
                    if (SourceMailFormat != MailFormat.MAPI || SourceMapiProfile == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(SourceMapiStore));
                    }
                }

                i = iniFileReaderWriter.FindFullKey("source.mimecastdownload", 0);

                if (i < 0)
                {
                    if (SourceMailFormat == MailFormat.Mimecast)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.mimecastdownload", "MimecastDownload", SourceMimecastDownload);
                    }
                }
                else
                {
                    if (SourceMailFormat != MailFormat.Mimecast)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SourceMimecastDownload);
                    }
                }

                // Namespace needs IMAP, a chosen config and SourceHasNamespace.
                i = iniFileReaderWriter.FindFullKey("source.namespace", lineCounter);

                if (i < 0)
                {
                    if (SourceMailFormat == MailFormat.IMAP && SourceImapFullFileName != "(None)" && SourceHasNamespace)
                    {
                        // The localized default-namespace text is the reference; when that
                        // resource lookup returns null, the empty string is used. A namespace
                        // equal to it is inserted as a bare key through InsertKeyLine, with no
                        // value passed.
                        if (SourceNamespace != (App.Localized["strDefaultNamespace"] ?? ""))
                        {
                            endLineCounter = endLineCounter + 1;
                            iniFileReaderWriter.InsertLine(endLineCounter, "source.namespace", "Namespace", IniFileIOBase.AddQuotes(SourceNamespace));
                        }
                        else
                        {
                            endLineCounter = endLineCounter + 1;
                            iniFileReaderWriter.InsertKeyLine(endLineCounter, "Namespace");
                        }
                    }
                }
                else
                {
                    // An existing Namespace line is rewritten with the quoted SourceNamespace
                    // whenever the three conditions hold, even when that equals the default text.
                    // The target section handles this case differently.
                    if (SourceMailFormat != MailFormat.IMAP || SourceImapFullFileName == "(None)" || !SourceHasNamespace)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(SourceNamespace));
                    }
                }

                // PreserveSourcePst requires four things at once: a PST source, the Outlook
                // option, Outlook installed per App.IsOutlookInstalled, and ShowPreserveSourcePst.
                // If any one is false, the line is omitted or skipped.
                i = iniFileReaderWriter.FindFullKey("source.preservesourcepst", lineCounter);

                if (i < 0)
                {
                    if (SourceMailFormat == MailFormat.PST && SourceHasOutlookOption && App.IsOutlookInstalled && SyviZaSettings_VM.Get().ShowPreserveSourcePst)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.preservesourcepst", "PreserveSourcePst", SyviZaSettings_VM.Get().PreserveSourcePst);
                    }
                }
                else
                {
                    if (SourceMailFormat != MailFormat.PST || !SourceHasOutlookOption || !App.IsOutlookInstalled || !SyviZaSettings_VM.Get().ShowPreserveSourcePst)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().PreserveSourcePst);
                    }
                }

                // Any existing PstPassword line is always marked SKIP and never created; the
                // source password goes only under source.password below.
                i = iniFileReaderWriter.FindFullKey("source.pstpassword", lineCounter);

                if (i >= 0)
                {
                    iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                }

                // ZipPassword is handled like PstPassword: found lines are always skipped.
                i = iniFileReaderWriter.FindFullKey("source.zippassword", lineCounter);

                if (i >= 0)
                {
                    iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                }

                // Chooses which password feeds source.password. PST formats, per IsPstFormat, use
                // SourcePstPassword, Proofpoint uses SourceZipPassword, and every other format
                // leaves it empty, so no password line survives.
                string password = "";

                if (MailFormatHelper.IsPstFormat(SourceMailFormat))
                    password = SourcePstPassword;
                else
                if (SourceMailFormat == MailFormat.Proofpoint)
                    password = SourceZipPassword;

                // The password is never stored as typed; it is first passed through
                // StringEncryptDecrypt(true, password, false), and that call's Result is what gets
                // written.
                i = iniFileReaderWriter.FindFullKey("source.password", lineCounter);

                if (i < 0)
                {
                    if (!string.IsNullOrEmpty(password))
                    {
                        // The conversion runs only when there is a password, so formats without
                        // one make no call into A4MQueryConsoleModel.
                        stringEncryptDecryptArgs = A4MQueryConsoleModel.Get().StringEncryptDecrypt(true, password, false);

                        // Both checks are needed: a zero ErrorCode with an empty Result still adds
                        // no line.
                        if (stringEncryptDecryptArgs.ErrorCode == 0 && !string.IsNullOrEmpty(stringEncryptDecryptArgs.Result))
                        {
                            endLineCounter = endLineCounter + 1;
                            iniFileReaderWriter.InsertLine(endLineCounter, "source.password", "Password", IniFileIOBase.AddQuotes(stringEncryptDecryptArgs.Result));
                        }
                    }
                }
                else
                {
                    // An existing Password line keeps a value only when conversion succeeds. An
                    // empty password, a non-zero ErrorCode or an empty Result marks it SKIP
                    // instead of leaving the earlier stored value.
                    if (!string.IsNullOrEmpty(password))
                    {
                        stringEncryptDecryptArgs = A4MQueryConsoleModel.Get().StringEncryptDecrypt(true, password, false);

                        if (stringEncryptDecryptArgs.ErrorCode == 0 && !string.IsNullOrEmpty(stringEncryptDecryptArgs.Result))
                        {
                            iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(stringEncryptDecryptArgs.Result));
                        }
                        else
                        {
                            iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                        }
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                }

                // UserEmailAddress requires a format that accepts a delegate address, the delegate
                // option checked, and Microsoft365_AppOnlyMode off. The address is trimmed before
                // quoting, so surrounding spaces never reach the file.
                i = iniFileReaderWriter.FindFullKey("source.useremailaddress", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.AcceptsDelegateAddress(SourceMailFormat) && SourceHasDelegateAddress && !SyviZaSettings_VM.Get().Microsoft365_AppOnlyMode)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.useremailaddress", "UserEmailAddress", IniFileIOBase.AddQuotes(SourceDelegateAddress.Trim()));
                    }
                }
                else
                {
                    if (!MailFormatHelper.AcceptsDelegateAddress(SourceMailFormat) || !SourceHasDelegateAddress || SyviZaSettings_VM.Get().Microsoft365_AppOnlyMode)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(SourceDelegateAddress.Trim()));
                    }
                }


                // Cloud attachments.

                i = iniFileReaderWriter.FindFullKey("source.collectcloudattachments", lineCounter);

                // CollectCloudAttachments is always written; CloudMicrosoft, CloudGoogle,
                // MaxCloudFileSize and MatchCloudFileVersion below all depend on it.
                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "source.collectcloudattachments", "CollectCloudAttachments", CollectCloudAttachments);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, CollectCloudAttachments);
                }

                // Both flags start true, which allows the matching cloud key. Only Gmail and IMAP
                // sources can clear gwOauth, and only a Microsoft365 source can clear msvOauth;
                // any other format leaves both true.
                var msvOauth = true;
                var gwOauth = true;

                switch (SourceMailFormat)
                {
                    case MailFormat.Gmail:
                        // A Gmail source with a chosen token combines the token name with
                        // App.OAuthTokensFolderPath. If the stored name is already a rooted path,
                        // Path.Combine returns it unchanged.
                        if (!string.IsNullOrEmpty(SourceOAuthTokenFullFileName) && SourceOAuthTokenFullFileName != "(None)")
                        {
                            string tokenFullFileName;

                            tokenFullFileName = Path.Combine(App.OAuthTokensFolderPath, SourceOAuthTokenFullFileName);

                            // gwOauth ends false exactly when the token file passes
                            // IsValidGoogleOAuthTokenV6. Example: Gmail with a valid V6 token
                            // gives gwOauth false, so CloudGoogle is left out or skipped below.
                            gwOauth = !(SourceOAuthTokenFullFileName != "(None)" && A4MFileManager.IsValidGoogleOAuthTokenV6(tokenFullFileName));
                        }
                        break;

                    case MailFormat.IMAP:
                        // For IMAP the guard checks that SourceOAuthTokenFullFileName is set, but
                        // the token path is built from the IMAP config name. Every occurrence of
                        // App.ImapIniExt in it is replaced with
                        // A4MFileManager.IMAPOAuthTokenFileExt before the tokens folder is
                        // prefixed.
                        if (!string.IsNullOrEmpty(SourceOAuthTokenFullFileName) && SourceImapFullFileName != "(None)")
                        {
                            string tokenFullFileName;

                            tokenFullFileName = SourceImapFullFileName.Replace(App.ImapIniExt, A4MFileManager.IMAPOAuthTokenFileExt);
                            tokenFullFileName = Path.Combine(App.OAuthTokensFolderPath, tokenFullFileName);
                            // Only an existing token file is validated; when the derived file is
                            // missing, gwOauth stays true.
                            if (File.Exists(tokenFullFileName))
                            {
                                gwOauth = !(SourceImapFullFileName != "(None)" && A4MFileManager.IsValidGoogleOAuthTokenV6(tokenFullFileName));
                            }
                        }
                        break;

                    case MailFormat.Microsoft365:
                        // A Microsoft365 source checks its token with
                        // IsValidMicrosoftOAuthTokenV6, and a valid one turns msvOauth false.
                        // CloudGoogle is not affected.
                        if (!string.IsNullOrEmpty(SourceOAuthTokenFullFileName) && SourceOAuthTokenFullFileName != "(None)")
                        {
                            string tokenFullFileName;

                            tokenFullFileName = Path.Combine(App.OAuthTokensFolderPath, SourceOAuthTokenFullFileName);

                            msvOauth = !(SourceOAuthTokenFullFileName != "(None)" && A4MFileManager.IsValidMicrosoftOAuthTokenV6(tokenFullFileName));
                        }
                        break;
                }

                i = iniFileReaderWriter.FindFullKey("source.cloudmicrosoft", 0);

                if (i < 0)
                {
                    if (CollectCloudAttachments && msvOauth && SourceMicrosoftV6FileName != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.cloudmicrosoft", "CloudMicrosoft", SourceMicrosoftV6FileName);
                    }
                }
                else
                {
                    // If any of the three conditions fails, an existing CloudMicrosoft line is
                    // marked SKIP.
                    if (!CollectCloudAttachments || !msvOauth || SourceMicrosoftV6FileName == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SourceMicrosoftV6FileName);
                    }
                }

                // CloudGoogle mirrors CloudMicrosoft, using gwOauth and SourceGoogleV6FileName.
                i = iniFileReaderWriter.FindFullKey("source.cloudgoogle", 0);

                if (i < 0)
                {
                    if (CollectCloudAttachments && gwOauth && SourceGoogleV6FileName != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.cloudgoogle", "CloudGoogle", SourceGoogleV6FileName);
                    }
                }
                else
                {
                    if (!CollectCloudAttachments || !gwOauth || SourceGoogleV6FileName == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SourceGoogleV6FileName);
                    }
                }

                // MaxCloudFileSize depends only on CollectCloudAttachments and is formatted with
                // ToStringCustom before writing.
                i = iniFileReaderWriter.FindFullKey("source.maxcloudfilesize", 0);

                if (i < 0)
                {
                    if (CollectCloudAttachments)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.maxcloudfilesize", "MaxCloudFileSize", MaxCloudFileSize.ToStringCustom());
                    }
                }
                else
                {
                    if (!CollectCloudAttachments)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, MaxCloudFileSize.ToStringCustom());
                    }
                }

                // MatchCloudFileVersion also depends only on CollectCloudAttachments.
                i = iniFileReaderWriter.FindFullKey("source.matchcloudfileversion", 0);

                if (i < 0)
                {
                    if (CollectCloudAttachments)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "source.matchcloudfileversion", "MatchCloudFileVersion", MatchCloudFileVersion);
                    }
                }
                else
                {
                    if (!CollectCloudAttachments)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, MatchCloudFileVersion);
                    }
                }

                // Closes a newly created Source section with a blank line.
                if (insertBlank)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertBlankLine(endLineCounter);
                }


                // Filter section.

                insertBlank = false;

                i = iniFileReaderWriter.FindFullKey("filter", 0);

                if (i >= 0)
                {
                    endLineCounter = i;

                    j = i;
                    i = j + 1;
                    // lineCounter now marks the Filter header for the filter.* lookups.
                    lineCounter = j;

                    while (iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.BLANK && 
                        iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.END && 
                        iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.SECTION)
                    {
                        j = i;
                        i = j + 1;
                        endLineCounter = j;
                    }
                }
                else
                {
                    insertBlank = true;

                    endLineCounter = endLineCounter + 1;
                    // A missing Filter section goes after the last line of the Source section,
                    // behind a blank line.
                    iniFileReaderWriter.InsertBlankLine(endLineCounter);

                    i = endLineCounter + 1;
                    endLineCounter = i;
                    lineCounter = i;

                    iniFileReaderWriter.InsertSectionLine(lineCounter, "Filter");
                }

                // DateFrom has two sources. When ShowNativeFilterSection is set, the native date
                // controls apply; otherwise the basic search date controls apply.
                i = iniFileReaderWriter.FindFullKey("filter.datefrom", lineCounter);

                if (i < 0)
                {
                    if (ShowNativeFilterSection)
                    {
                        // A native date is written only if the date filter is on and it holds
                        // either a non-blank specific date or a range with at least one non-blank
                        // end. Example: a range with only NativeDateTo filled still passes.
                        if (IsChecked_NativeDateFilter && (
                            (IsChecked_NativeSpecificDate && !String.IsNullOrWhiteSpace(NativeDate)) ||
                            (IsChecked_NativeDateRange && (!String.IsNullOrWhiteSpace(NativeDateFrom) || !String.IsNullOrWhiteSpace(NativeDateTo)))
                           )
                        )
                        {
                            endLineCounter = endLineCounter + 1;
                            // A specific date wins over a range, and DateTo uses the same rule, so
                            // both keys carry the same day. In the range-only-To example, DateFrom
                            // is inserted with the blank NativeDateFrom.
                            if (IsChecked_NativeSpecificDate && !String.IsNullOrWhiteSpace(NativeDate))
                                iniFileReaderWriter.InsertLine(endLineCounter, "filter.datefrom", "DateFrom", NativeDate);
                            else
                                iniFileReaderWriter.InsertLine(endLineCounter, "filter.datefrom", "DateFrom", NativeDateFrom);
                        }
                    }
                    else
                    {
                        // Without the native section, the basic search checkbox replaces the
                        // native date filter, and Date, DateFrom and DateTo replace their native
                        // counterparts.
                        if (IsChecked_BasicSearch && (
                            (IsChecked_SpecificDate && !String.IsNullOrWhiteSpace(Date)) ||
                            (IsChecked_DateRange && (!String.IsNullOrWhiteSpace(DateFrom) || !String.IsNullOrWhiteSpace(DateTo)))
                           )
                        )
                        {
                            endLineCounter = endLineCounter + 1;
                            if (IsChecked_SpecificDate && !String.IsNullOrWhiteSpace(Date))
                                iniFileReaderWriter.InsertLine(endLineCounter, "filter.datefrom", "DateFrom", Date);
                            else
                                iniFileReaderWriter.InsertLine(endLineCounter, "filter.datefrom", "DateFrom", DateFrom);
                        }
                    }
                }
                else
                {
                    // An existing DateFrom line is rewritten by the same rules, and marked SKIP
                    // when no date condition holds.
                    if (ShowNativeFilterSection)
                    {
                        if (
                            IsChecked_NativeDateFilter && (
                            (IsChecked_NativeSpecificDate && !String.IsNullOrWhiteSpace(NativeDate)) ||
                            (IsChecked_NativeDateRange && (!String.IsNullOrWhiteSpace(NativeDateFrom) || !String.IsNullOrWhiteSpace(NativeDateTo)))
                           )
                        )
                        {
                            if (IsChecked_NativeSpecificDate && !String.IsNullOrWhiteSpace(NativeDate))
                                iniFileReaderWriter.ModifyValue(i, NativeDate);
                            else
                                iniFileReaderWriter.ModifyValue(i, NativeDateFrom);
                        }
                        else
                        {
                            iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                        }
                    }
                    else
                    {
                        if (IsChecked_BasicSearch && (
                            (IsChecked_SpecificDate && !String.IsNullOrWhiteSpace(Date)) ||
                            (IsChecked_DateRange && (!String.IsNullOrWhiteSpace(DateFrom) || !String.IsNullOrWhiteSpace(DateTo)))
                           )
                        )
                        {
                            if (IsChecked_SpecificDate && !String.IsNullOrWhiteSpace(Date))
                                iniFileReaderWriter.ModifyValue(i, Date);
                            else
                                iniFileReaderWriter.ModifyValue(i, DateFrom);
                        }
                        else
                        {
                            iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                        }
                    }
                }

                // DateTo is the counterpart of DateFrom with the same conditions. Only the range
                // value differs: NativeDateTo or DateTo instead of the From fields.
                i = iniFileReaderWriter.FindFullKey("filter.dateto", lineCounter);

                if (i < 0)
                {
                    if (ShowNativeFilterSection)
                    {
                        if (IsChecked_NativeDateFilter && (
                            (IsChecked_NativeSpecificDate && !String.IsNullOrWhiteSpace(NativeDate)) ||
                            (IsChecked_NativeDateRange && (!String.IsNullOrWhiteSpace(NativeDateFrom) || !String.IsNullOrWhiteSpace(NativeDateTo)))
                           )
                        )
                        {
                            endLineCounter = endLineCounter + 1;
                            if (IsChecked_NativeSpecificDate && !String.IsNullOrWhiteSpace(NativeDate))
                                iniFileReaderWriter.InsertLine(endLineCounter, "filter.dateto", "DateTo", NativeDate);
                            else
                                iniFileReaderWriter.InsertLine(endLineCounter, "filter.dateto", "DateTo", NativeDateTo);
                        }
                    }
                    else
                    {
                        if (IsChecked_BasicSearch && (
                            (IsChecked_SpecificDate && !String.IsNullOrWhiteSpace(Date)) ||
                            (IsChecked_DateRange && (!String.IsNullOrWhiteSpace(DateFrom) || !String.IsNullOrWhiteSpace(DateTo)))
                           )
                        )
                        {
                            endLineCounter = endLineCounter + 1;
                            if (IsChecked_SpecificDate && !String.IsNullOrWhiteSpace(Date))
                                iniFileReaderWriter.InsertLine(endLineCounter, "filter.dateto", "DateTo", Date);
                            else
                                iniFileReaderWriter.InsertLine(endLineCounter, "filter.dateto", "DateTo", DateTo);
                        }
                    }
                }
                else
                {
                    // An existing DateTo line follows the same native or basic split as DateFrom,
                    // so the two keys stay either both present or both skipped.
                    if (ShowNativeFilterSection)
                    {
                        if (
                            IsChecked_NativeDateFilter && (
                            (IsChecked_NativeSpecificDate && !String.IsNullOrWhiteSpace(NativeDate)) ||
                            (IsChecked_NativeDateRange && (!String.IsNullOrWhiteSpace(NativeDateFrom) || !String.IsNullOrWhiteSpace(NativeDateTo)))
                           )
                        )
                        {
                            if (IsChecked_NativeSpecificDate && !String.IsNullOrWhiteSpace(NativeDate))
                                iniFileReaderWriter.ModifyValue(i, NativeDate);
                            else
                                iniFileReaderWriter.ModifyValue(i, NativeDateTo);
                        }
                        else
                        {
                            iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                        }
                    }
                    else
                    {
                        if (IsChecked_BasicSearch && (
                            (IsChecked_SpecificDate && !String.IsNullOrWhiteSpace(Date)) ||
                            (IsChecked_DateRange && (!String.IsNullOrWhiteSpace(DateFrom) || !String.IsNullOrWhiteSpace(DateTo)))
                           )
                        )
                        {
                            if (IsChecked_SpecificDate && !String.IsNullOrWhiteSpace(Date))
                                iniFileReaderWriter.ModifyValue(i, Date);
                            else
                                iniFileReaderWriter.ModifyValue(i, DateTo);
                        }
                        else
                        {
                            iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                        }
                    }
                }

                // Duplicates is unconditional and copied from the application setting.
                i = iniFileReaderWriter.FindFullKey("filter.duplicates", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "filter.duplicates", "Duplicates", SyviZaSettings_VM.Get().Duplicates);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().Duplicates);
                }

                // FolderSearch is only ever inserted, with an empty value, when missing. An
                // existing line is never changed or skipped here, whatever it holds.
                i = iniFileReaderWriter.FindFullKey("filter.foldersearch", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "filter.foldersearch", "FolderSearch", "");
                }

                // FolderList is inserted empty when IsChecked_SelectInFolderTree is set. An
                // existing value is kept while that option stays on and marked SKIP when it is
                // off; the list content is not produced in this method.
                i = iniFileReaderWriter.FindFullKey("filter.folderlist", lineCounter);

                if (i < 0)
                {
                    if (IsChecked_SelectInFolderTree)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.folderlist", "FolderList", "");
                    }
                }
                else
                {
                    if (!IsChecked_SelectInFolderTree)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                }

                // FolderSearchCriteria follows the FolderList pattern, gated on
                // ShowFolderSearchQuery and IsChecked_FolderSearchQuery both being true.
                i = iniFileReaderWriter.FindFullKey("filter.foldersearchcriteria", lineCounter);

                if (i < 0)
                {
                    if (ShowFolderSearchQuery && IsChecked_FolderSearchQuery)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.foldersearchcriteria", "FolderSearchCriteria", "");
                    }
                }
                else
                {
                    if (!ShowFolderSearchQuery || !IsChecked_FolderSearchQuery)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                }

                // IncludeEmptyFolders is unconditional.
                i = iniFileReaderWriter.FindFullKey("filter.includeemptyfolders", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "filter.includeemptyfolders", "IncludeEmptyFolders", SyviZaSettings_VM.Get().IncludeEmptyFolders);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().IncludeEmptyFolders);
                }

                // IncludeHiddenFolders needs both the format's support and the license's
                // CanShowIncludeHiddenFoldersOption; losing either one skips an existing line.
                i = iniFileReaderWriter.FindFullKey("filter.includehiddenfolders", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.AcceptsIncludeHiddenFoldersOption(SourceMailFormat) && _session.MainWindow_VM.A4MLicense.CanShowIncludeHiddenFoldersOption)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.includehiddenfolders", "IncludeHiddenFolders", IncludeHiddenFolders);
                    }
                }
                else
                {
                    if (!MailFormatHelper.AcceptsIncludeHiddenFoldersOption(SourceMailFormat) || !_session.MainWindow_VM.A4MLicense.CanShowIncludeHiddenFoldersOption)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IncludeHiddenFolders);
                    }
                }

                // IncludeUnpurgedFolder also passes SourceHasOutlookOption to the format check.
                // The same format can therefore qualify or not depending on the Outlook option.
                i = iniFileReaderWriter.FindFullKey("filter.includeunpurgedfolder", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.AcceptsIncludeUnpurgedFolderOption(SourceMailFormat, SourceHasOutlookOption) && _session.MainWindow_VM.A4MLicense.CanShowIncludeUnpurgedFolderOption)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.includeunpurgedfolder", "IncludeUnpurgedFolder", IncludeUnpurgedFolder);
                    }
                }
                else
                {
                    if (!MailFormatHelper.AcceptsIncludeUnpurgedFolderOption(SourceMailFormat, SourceHasOutlookOption) || !_session.MainWindow_VM.A4MLicense.CanShowIncludeUnpurgedFolderOption)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IncludeUnpurgedFolder);
                    }
                }

                // IncrementalProcessing is unconditional.
                i = iniFileReaderWriter.FindFullKey("filter.incrementalprocessing", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "filter.incrementalprocessing", "IncrementalProcessing", IncrementalProcessing);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, IncrementalProcessing);
                }

                // The native search mode is chosen in priority order. The date filter gives
                // DateRange, else the native query gives NativeScript, else ProcessAll.
                string nativeSearch = "ProcessAll";
                if (IsChecked_NativeDateFilter)
                    nativeSearch = "DateRange";
                else
                if (IsChecked_NativeSearchQuery)
                    nativeSearch = "NativeScript";

                // NativeSearch is kept only when the native section is shown and one of its three
                // options is checked. Example: native section shown with ProcessAll checked writes
                // ProcessAll.
                i = iniFileReaderWriter.FindFullKey("filter.nativesearch", lineCounter);

                if (i < 0)
                {
                    if (ShowNativeFilterSection)
                    {
                        if (IsChecked_ProcessAll || IsChecked_NativeDateFilter || IsChecked_NativeSearchQuery)
                        {
                            endLineCounter = endLineCounter + 1;
                            iniFileReaderWriter.InsertLine(endLineCounter, "filter.nativesearch", "NativeSearch", nativeSearch);
                        }
                    }
                }
                else
                {
                    // With the native section hidden, an existing NativeSearch line is always
                    // skipped, whatever the checkboxes say.
                    if (ShowNativeFilterSection)
                    {
                        if (IsChecked_ProcessAll || IsChecked_NativeDateFilter || IsChecked_NativeSearchQuery)
                        {
                            iniFileReaderWriter.ModifyValue(i, nativeSearch);
                        }
                        else
                        {
                            iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                        }
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                }

                // NativeSearchCriteria needs the native section and the native query option. The
                // criteria text is trimmed, then quoted.
                i = iniFileReaderWriter.FindFullKey("filter.nativesearchcriteria", lineCounter);

                if (i < 0)
                {
                    if (ShowNativeFilterSection && IsChecked_NativeSearchQuery)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.nativesearchcriteria", "NativeSearchCriteria", IniFileIOBase.AddQuotes(NativeSearchCriteria.Trim()));
                    }
                }
                else
                {
                    if (ShowNativeFilterSection && IsChecked_NativeSearchQuery)
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(NativeSearchCriteria.Trim()));
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                }

                // The item search mode is chosen the same way. Basic search gives ItemSkip, else
                // the item query gives ItemScript, else ProcessAll.
                string itemSearch = "ProcessAll";
                if (IsChecked_BasicSearch)
                    itemSearch = "ItemSkip";
                else
                if (IsChecked_ItemSearchQuery)
                    itemSearch = "ItemScript";

                // ItemSearch is kept while any of the three item options is checked, and skipped
                // when none is.
                i = iniFileReaderWriter.FindFullKey("filter.itemsearch", lineCounter);

                if (i < 0)
                {
                    if (IsChecked_ProcessAllItems || IsChecked_BasicSearch || IsChecked_ItemSearchQuery)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.itemsearch", "ItemSearch", itemSearch);
                    }
                }
                else
                {
                    if (IsChecked_ProcessAllItems || IsChecked_BasicSearch || IsChecked_ItemSearchQuery)
                    {
                        iniFileReaderWriter.ModifyValue(i, itemSearch);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                }

                // ItemSearchCriteria needs the license's CanShowItemSearchSection plus the item
                // query option; the text is quoted but not trimmed, unlike NativeSearchCriteria.
                i = iniFileReaderWriter.FindFullKey("filter.itemsearchcriteria", lineCounter);

                if (i < 0)
                {
                    if (_session.MainWindow_VM.A4MLicense.CanShowItemSearchSection && IsChecked_ItemSearchQuery)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.itemsearchcriteria", "ItemSearchCriteria", IniFileIOBase.AddQuotes(ItemSearchCriteria));
                    }
                }
                else
                {
                    if (!_session.MainWindow_VM.A4MLicense.CanShowItemSearchSection || !IsChecked_ItemSearchQuery)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(ItemSearchCriteria));
                    }
                }

                // ProcessOnlyEmails appears only while ShowProcessOnlyEmails is set, and takes its
                // value from the application settings.
                i = iniFileReaderWriter.FindFullKey("filter.processonlyemails", lineCounter);

                if (i < 0)
                {
                    if (SyviZaSettings_VM.Get().ShowProcessOnlyEmails)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.processonlyemails", "ProcessOnlyEmails", SyviZaSettings_VM.Get().ProcessOnlyEmails);
                    }
                }
                else
                {
                    if (!SyviZaSettings_VM.Get().ShowProcessOnlyEmails)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().ProcessOnlyEmails);
                    }
                }

                // MaxSearchSize is unconditional and converted with ConvertMaxSearchSizeToString
                // before writing.
                i = iniFileReaderWriter.FindFullKey("filter.maxsearchsize", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "filter.maxsearchsize", "MaxSearchSize", SyviZaSettings_VM.Get().MaxSearchSize.ConvertMaxSearchSizeToString());
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().MaxSearchSize.ConvertMaxSearchSizeToString());
                }

                // MinImageSize is unconditional and converted with ConvertMinImageSizeToString.
                i = iniFileReaderWriter.FindFullKey("filter.minimagesize", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "filter.minimagesize", "MinImageSize", SyviZaSettings_VM.Get().MinImageSize.ConvertMinImageSizeToString());
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().MinImageSize.ConvertMinImageSizeToString());
                }

                // SaveIncrementalData is unconditional.
                i = iniFileReaderWriter.FindFullKey("filter.saveincrementaldata", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "filter.saveincrementaldata", "SaveIncrementalData", SaveIncrementalData);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, SaveIncrementalData);
                }

                // Script stores the script's name without extension, as returned by
                // ExtractA4MFileNameWithoutExtension; a ScriptFileFullName of (None) means no
                // script and removes or skips the key.
                var script = A4MFileManager.ExtractA4MFileNameWithoutExtension(ScriptFileFullName);
                i = iniFileReaderWriter.FindFullKey("filter.script", lineCounter);

                if (i < 0)
                {
                    if (ScriptFileFullName != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.script", "Script", script);
                    }
                }
                else
                {
                    if (ScriptFileFullName == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, script);
                    }
                }

                // SearchAttachments, SearchFileMetadata and SearchInContainers are unconditional
                // and always mirror this view model.
                i = iniFileReaderWriter.FindFullKey("filter.searchattachments", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "filter.searchattachments", "SearchAttachments", SearchAttachments);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, SearchAttachments);
                }

                // SearchFileMetadata is written or overwritten with no condition.
                i = iniFileReaderWriter.FindFullKey("filter.searchfilemetadata", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "filter.searchfilemetadata", "SearchFileMetadata", SearchFileMetadata);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, SearchFileMetadata);
                }

                // SearchInContainers is written or overwritten with no condition.
                i = iniFileReaderWriter.FindFullKey("filter.searchincontainers", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "filter.searchincontainers", "SearchInContainers", SearchInContainers);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, SearchInContainers);
                }

                // SkipDuplicates is kept when basic search is on or the license reports
                // IsConverterNotLightEdition. Example: basic search off on a light edition skips
                // an existing line.
                i = iniFileReaderWriter.FindFullKey("filter.skipduplicates", lineCounter);

                if (i < 0)
                {
                    if (IsChecked_BasicSearch || _session.MainWindow_VM.A4MLicense.IsConverterNotLightEdition)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.skipduplicates", "SkipDuplicates", SkipDuplicates);
                    }
                }
                else
                {
                    if (!IsChecked_BasicSearch && !_session.MainWindow_VM.A4MLicense.IsConverterNotLightEdition)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SkipDuplicates);
                    }
                }

                // SkipUnpurged depends only on basic search being on.
                i = iniFileReaderWriter.FindFullKey("filter.skipunpurged", lineCounter);

                if (i < 0)
                {
                    if (IsChecked_BasicSearch)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.skipunpurged", "SkipUnpurged", SkipUnpurged);
                    }
                }
                else
                {
                    if (!IsChecked_BasicSearch)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SkipUnpurged);
                    }
                }

                // SmartCaseDetection appears only while ShowSmartCaseDetection is set, with the
                // value from this view model.
                i = iniFileReaderWriter.FindFullKey("filter.smartcasedetection", lineCounter);

                if (i < 0)
                {
                    if (SyviZaSettings_VM.Get().ShowSmartCaseDetection)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.smartcasedetection", "SmartCaseDetection", SmartCaseDetection);
                    }
                }
                else
                {
                    if (!SyviZaSettings_VM.Get().ShowSmartCaseDetection)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SmartCaseDetection);
                    }
                }

                i = iniFileReaderWriter.FindFullKey("filter.stemming", 0);

                if (i < 0)
                {
                    if (ProjectSettings_VM.Get().Stemming != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.stemming", "Stemming", ProjectSettings_VM.Get().Stemming);
                    }
                }
                else
                {
                    if (ProjectSettings_VM.Get().Stemming != "(None)")
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().Stemming);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                }

                // Tokenization needs CanUseTokenization and takes the value from this view model.
                i = iniFileReaderWriter.FindFullKey("filter.tokenization", lineCounter);

                if (i < 0)
                {
                    if (SyviZaSettings_VM.Get().CanUseTokenization)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.tokenization", "Tokenization", Tokenization);
                    }
                }
                else
                {
                    if (!SyviZaSettings_VM.Get().CanUseTokenization)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, Tokenization);
                    }
                }

                // TokenizationFile is independent of Tokenization above; it is governed only by
                // whether a project tokenization file other than (None) is set.
                i = iniFileReaderWriter.FindFullKey("filter.tokenizationfile", 0);

                if (i < 0)
                {
                    if (ProjectSettings_VM.Get().TokenizationFile != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.tokenizationfile", "TokenizationFile", ProjectSettings_VM.Get().TokenizationFile);
                    }
                }
                else
                {
                    if (ProjectSettings_VM.Get().TokenizationFile != "(None)")
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().TokenizationFile);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                }

                // SearchList needs basic search on and a list file other than (None).
                i = iniFileReaderWriter.FindFullKey("filter.searchlist", 0);

                if (i < 0)
                {
                    if (IsChecked_BasicSearch && SearchListFile != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "filter.searchlist", "SearchList", SearchListFile);
                    }
                }
                else
                {
                    if (IsChecked_BasicSearch && SearchListFile != "(None)")
                    {
                        iniFileReaderWriter.ModifyValue(i, SearchListFile);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                }

                // Closes a newly created Filter section with a blank line.
                if (insertBlank)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertBlankLine(endLineCounter);
                }


                // Modify section.

                insertBlank = false;

                i = iniFileReaderWriter.FindFullKey("modify", 0);

                if (i >= 0)
                {
                    endLineCounter = i;

                    j = i;
                    i = j + 1;
                    // lineCounter now marks the Modify header for modify.* lookups.
                    lineCounter = j;

                    while (iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.BLANK 
                        && iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.END &&
                        iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.SECTION)
                    {
                        j = i;
                        i = j + 1;
                        endLineCounter = j;
                    }
                }
                else
                {
                    insertBlank = true;

                    endLineCounter = endLineCounter + 1;
                    // A missing Modify section goes after the Filter section's last line, behind a
                    // blank line.
                    iniFileReaderWriter.InsertBlankLine(endLineCounter);

                    i = endLineCounter + 1;
                    endLineCounter = i;
                    lineCounter = i;

                    iniFileReaderWriter.InsertSectionLine(lineCounter, "Modify");
                }

                // AddMetadataToHeader is unconditional.
                i = iniFileReaderWriter.FindFullKey("modify.addmetadatatoheader", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "modify.addmetadatatoheader", "AddMetadataToHeader", AddMetadataToHeader);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, AddMetadataToHeader);
                }

                // RemoveJournalingEnvelope is unconditional.
                i = iniFileReaderWriter.FindFullKey("modify.removejournalingenvelope", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "modify.removejournalingenvelope", "RemoveJournalingEnvelope", RemoveJournalingEnvelope);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, RemoveJournalingEnvelope);
                }

                // The modifier script is stored by name without extension, and (None) means none,
                // as with the filter script.
                var modifierScript = A4MFileManager.ExtractA4MFileNameWithoutExtension(ModifierScriptFullName);
                i = iniFileReaderWriter.FindFullKey("modify.script", lineCounter);

                if (i < 0)
                {
                    if (ModifierScriptFullName != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "modify.script", "Script", modifierScript);
                    }
                }
                else
                {
                    if (ModifierScriptFullName == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, modifierScript);
                    }
                }

                // TargetFileNameFormat matters only when the target format produces several files
                // and export to a single file is off; otherwise the key is left out or skipped.
                i = iniFileReaderWriter.FindFullKey("modify.targetfilenameformat", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.CreatesMultipleFiles(TargetMailFormat) && !ExportAllToASingleFile)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "modify.targetfilenameformat", "TargetFileNameFormat", TargetFileNameFormat);
                    }
                }
                else
                {
                    if (!MailFormatHelper.CreatesMultipleFiles(TargetMailFormat) || ExportAllToASingleFile)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, TargetFileNameFormat);
                    }
                }

                // TargetFileNameTemplate adds two more conditions: the format must be Template and
                // the template must not be blank. Example: Template selected with a blank template
                // skips the key.
                i = iniFileReaderWriter.FindFullKey("modify.targetfilenametemplate", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.CreatesMultipleFiles(TargetMailFormat) && TargetFileNameFormat == SyviZa.ViewModel.TargetFileNameFormat.Template &&
                        !string.IsNullOrWhiteSpace(FileNameTemplate) && !ExportAllToASingleFile)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "modify.targetfilenametemplate", "TargetFileNameTemplate", FileNameTemplate);
                    }
                }
                else
                {
                    if (!MailFormatHelper.CreatesMultipleFiles(TargetMailFormat) || TargetFileNameFormat != SyviZa.ViewModel.TargetFileNameFormat.Template ||
                        string.IsNullOrWhiteSpace(FileNameTemplate) || ExportAllToASingleFile)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, FileNameTemplate);
                    }
                }

                // The stored folder format is forced to SingleFile when the user chose a single
                // file or the target format only exports to one; otherwise the selected
                // TargetFolderPathFormat is kept.
                var targetFolderFormat = TargetFolderPathFormat;
                if (ExportAllToASingleFile || MailFormatHelper.AcceptsExportOnlyToASingleFile(TargetMailFormat))
                    targetFolderFormat = SyviZa.ViewModel.TargetFolderPathFormat.SingleFile;

                // TargetFolderPathFormat is always written, using the possibly forced value from
                // above.
                i = iniFileReaderWriter.FindFullKey("modify.targetfolderpathformat", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "modify.targetfolderpathformat", "TargetFolderPathFormat", targetFolderFormat);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, targetFolderFormat);
                }

                // TargetFolderPathTemplate tests the unforced TargetFolderPathFormat but also
                // excludes both single-file cases. It is therefore written only when the forced
                // value above would still be Template.
                i = iniFileReaderWriter.FindFullKey("modify.targetfolderpathtemplate", lineCounter);

                if (i < 0)
                {
                    if (!MailFormatHelper.AcceptsExportOnlyToASingleFile(TargetMailFormat) && TargetFolderPathFormat == SyviZa.ViewModel.TargetFolderPathFormat.Template &&
                        !string.IsNullOrEmpty(TargetFolderPathTemplate) && !ExportAllToASingleFile)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "modify.targetfolderpathtemplate", "TargetFolderPathTemplate", TargetFolderPathTemplate);
                    }
                }
                else
                {
                    if (MailFormatHelper.AcceptsExportOnlyToASingleFile(TargetMailFormat) || TargetFolderPathFormat != SyviZa.ViewModel.TargetFolderPathFormat.Template ||
                        string.IsNullOrEmpty(TargetFolderPathTemplate) || ExportAllToASingleFile)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, TargetFolderPathTemplate);
                    }
                }

                // UseFolderMapping needs CanUseFolderMapping, UseFolderMapping itself, and a
                // folder format of MirrorSource, UseDefault or FirstLevel. Template or SingleFile
                // layouts skip it.
                i = iniFileReaderWriter.FindFullKey("modify.usefoldermapping", lineCounter);

                if (i < 0)
                {
                    if (SyviZaSettings_VM.Get().CanUseFolderMapping && SyviZaSettings_VM.Get().UseFolderMapping && 
                        (TargetFolderPathFormat == SyviZa.ViewModel.TargetFolderPathFormat.MirrorSource || 
                        TargetFolderPathFormat == SyviZa.ViewModel.TargetFolderPathFormat.UseDefault ||
                        TargetFolderPathFormat == SyviZa.ViewModel.TargetFolderPathFormat.FirstLevel))
                    {
                        endLineCounter = endLineCounter + 1;
                        // The stored value is UseFolderMapping, which the condition has already
                        // required to be true.
                        iniFileReaderWriter.InsertLine(endLineCounter, "modify.usefoldermapping", "UseFolderMapping", SyviZaSettings_VM.Get().UseFolderMapping);
                    }
                }
                else
                {
                    if (!SyviZaSettings_VM.Get().CanUseFolderMapping || !SyviZaSettings_VM.Get().UseFolderMapping ||
                        (TargetFolderPathFormat != SyviZa.ViewModel.TargetFolderPathFormat.MirrorSource && 
                        TargetFolderPathFormat != SyviZa.ViewModel.TargetFolderPathFormat.UseDefault &&
                        TargetFolderPathFormat != SyviZa.ViewModel.TargetFolderPathFormat.FirstLevel))
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().UseFolderMapping);
                    }
                }

                // UseStrictAccountOrigin is unconditional.
                i = iniFileReaderWriter.FindFullKey("modify.usestrictaccountorigin", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "modify.usestrictaccountorigin", "UseStrictAccountOrigin", SyviZaSettings_VM.Get().UseStrictAccountOrigin);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().UseStrictAccountOrigin);
                }

                // Closes a newly created Modify section with a blank line.
                if (insertBlank)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertBlankLine(endLineCounter);
                }


                // Target section.

                insertBlank = false;

                i = iniFileReaderWriter.FindFullKey("target", 0);

                if (i >= 0)
                {
                    endLineCounter = i;

                    j = i;
                    i = j + 1;
                    // lineCounter now marks the Target header for target.* lookups.
                    lineCounter = j;

                    while (iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.BLANK && 
                        iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.END && 
                        iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.SECTION)
                    {
                        j = i;
                        i = j + 1;
                        endLineCounter = j;
                    }
                }
                else
                {
                    insertBlank = true;

                    endLineCounter = endLineCounter + 1;
                    // A missing Target section gets a blank line after the Modify section's last
                    // line, then its header.
                    iniFileReaderWriter.InsertBlankLine(endLineCounter);

                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertSectionLine(endLineCounter, "Target");
                }

                // CreateIndex exists only for target formats where MailFormatHelper.CanCreateIndex
                // is true.
                i = iniFileReaderWriter.FindFullKey("target.createindex", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.CanCreateIndex(TargetMailFormat))
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.createindex", "CreateIndex", CreateIndex);
                    }
                }
                else
                {
                    if (!MailFormatHelper.CanCreateIndex(TargetMailFormat))
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, CreateIndex);
                    }
                }

                // AppendMail is unconditional.
                i = iniFileReaderWriter.FindFullKey("target.appendmail", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "target.appendmail", "AppendMail", AppendMail);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, AppendMail);
                }

                // The target AuthTokenFile follows the source rule: the format needs a token and
                // one is chosen, and only the file name is stored.
                i = iniFileReaderWriter.FindFullKey("target.authtokenfile", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.NeedsOAuthTokenFile(TargetMailFormat) && TargetOAuthTokenFullFileName != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.authtokenfile", "AuthTokenFile", Path.GetFileName(TargetOAuthTokenFullFileName));
                    }
                }
                else
                {
                    if (!MailFormatHelper.NeedsOAuthTokenFile(TargetMailFormat) || TargetOAuthTokenFullFileName == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, Path.GetFileName(TargetOAuthTokenFullFileName));
                    }
                }

                // An empty result from ExtractA4MFileNameWithoutExtension means no fields file,
                // and the tests below compare against it. The same extraction is repeated in both
                // conditions.
                var fieldsfilename = A4MFileManager.ExtractA4MFileNameWithoutExtension(FieldsFileFullName);
                i = iniFileReaderWriter.FindFullKey("target.fieldsfilename", lineCounter);

                if (i < 0)
                {
                    // FieldsFileName needs a format where NeedsFieldsFileName is true and a
                    // non-empty extracted name; the name is written quoted.
                    if (MailFormatHelper.NeedsFieldsFileName(TargetMailFormat)
                        && A4MFileManager.ExtractA4MFileNameWithoutExtension(FieldsFileFullName) != "")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.fieldsfilename", "FieldsFileName", IniFileIOBase.AddQuotes(fieldsfilename));
                    }
                }
                else
                {
                    if (!MailFormatHelper.NeedsFieldsFileName(TargetMailFormat) || A4MFileManager.ExtractA4MFileNameWithoutExtension(FieldsFileFullName) == "")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(fieldsfilename));
                    }
                }

                // The target Format mapping extends the source one. Besides the Msg and PST MAPI
                // variants, CSV and TSV become CsvExcel and TsvExcel when TargetHasExcelOption is
                // set. Example: CSV without the Excel option stays CSV.
                if (TargetMailFormat == MailFormat.Msg)
                {
                    if (TargetHasOutlookOption)
                        format = MailFormat.MapiMsg;
                    else
                        format = TargetMailFormat;
                }
                else
                if (TargetMailFormat == MailFormat.PST)
                {
                    if (TargetHasOutlookOption)
                        format = MailFormat.MapiPst;
                    else
                        format = TargetMailFormat;
                }
                else
                if (TargetMailFormat == MailFormat.CSV && TargetHasExcelOption)
                    format = MailFormat.CsvExcel;
                else
                if (TargetMailFormat == MailFormat.TSV && TargetHasExcelOption)
                    format = MailFormat.TsvExcel;
                else
                    format = TargetMailFormat;

                // The target Format is unconditional, so this section always records the mapped
                // format.
                i = iniFileReaderWriter.FindFullKey("target.format", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "target.format", "Format", format);
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, format);
                }

                // MboxExt exists only for an Mbox target; the extension comes from the application
                // settings and is quoted.
                i = iniFileReaderWriter.FindFullKey("target.mboxext", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.Mbox)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.mboxext", "MboxExt", IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().MboxExt));
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.Mbox)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().MboxExt));
                    }
                }

                i = iniFileReaderWriter.FindFullKey("target.hasdelegateaddress", 0);

                if (i < 0)
                {
                    if (MailFormatHelper.AcceptsDelegateAddress(TargetMailFormat))
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.hasdelegateaddress", "HasDelegateAddress", TargetHasDelegateAddress);
                    }
                }
                else
                {
                    if (!MailFormatHelper.AcceptsDelegateAddress(TargetMailFormat))
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, TargetHasDelegateAddress);
                    }
                }

                // The target HasNamespace needs IMAP and a chosen target IMAP config.
                i = iniFileReaderWriter.FindFullKey("target.hasnamespace", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.IMAP && TargetImapFullFileName != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.hasnamespace", "HasNamespace", TargetHasNamespace);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.IMAP || TargetImapFullFileName == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, TargetHasNamespace);
                    }
                }

                // The target ImapConfig stores only the config file name.
                i = iniFileReaderWriter.FindFullKey("target.imapconfig", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.IMAP && TargetImapFullFileName != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.imapconfig", "ImapConfig", Path.GetFileName(TargetImapFullFileName));
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.IMAP || TargetImapFullFileName == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, Path.GetFileName(TargetImapFullFileName));
                    }
                }

                // LimitPstFileSize exists for any format where IsPstFormat is true, and is
                // converted with ConvertLimitPstFileSizeToString.
                i = iniFileReaderWriter.FindFullKey("target.limitpstfilesize", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.IsPstFormat(TargetMailFormat))
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.limitpstfilesize", "LimitPstFileSize", LimitPstFileSize.ConvertLimitPstFileSizeToString());
                    }
                }
                else
                {
                    if (!MailFormatHelper.IsPstFormat(TargetMailFormat))
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, LimitPstFileSize.ConvertLimitPstFileSizeToString());
                    }
                }

                // The target MapiProfile needs MAPI and a chosen profile, written quoted.
                i = iniFileReaderWriter.FindFullKey("target.mapiprofile", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.MAPI && TargetMapiProfile != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.mapiprofile", "MapiProfile", IniFileIOBase.AddQuotes(TargetMapiProfile));
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.MAPI || TargetMapiProfile == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(TargetMapiProfile));
                    }
                }

                // An existing MapiPst line is always marked SKIP, and the key is never created.
                i = iniFileReaderWriter.FindFullKey("target.mapipst", lineCounter);

                if (i >= 0)
                {
                    iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                }

                // The target FileStore takes its value from TargetPstFile and needs that to be
                // non-empty, in addition to the format accepting a file store.
                i = iniFileReaderWriter.FindFullKey("target.filestore", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.AcceptsFileStore(TargetMailFormat) && TargetPstFile != "")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.filestore", "FileStore", IniFileIOBase.AddQuotes(TargetPstFile));
                    }
                }
                else
                {
                    if (!MailFormatHelper.AcceptsFileStore(TargetMailFormat) || TargetPstFile == "")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(TargetPstFile));
                    }
                }

                i = iniFileReaderWriter.FindFullKey("target.rootlocation", lineCounter);

                if (i < 0)
                {
                    // Always insert if "[Root]" (default value).

                    if (TargetMailLocation == "[Root]")
                    {
                        endLineCounter = endLineCounter + 1;
                        // InsertKeyLine is given no value, so the default location yields a bare
                        // RootLocation key rather than a quoted [Root].
                        iniFileReaderWriter.InsertKeyLine(endLineCounter, "RootLocation");
                    }
                    else
                    {
                        endLineCounter = endLineCounter + 1;
                        // Any other location is stored quoted through InsertLine.
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.rootlocation", "RootLocation", IniFileIOBase.AddQuotes(TargetMailLocation));
                    }
                }
                else
                {
                    // Never modify if "[Root]" (default value).

                    if (TargetMailLocation != "[Root]")
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(TargetMailLocation));
                    }
                }

                // CloudAttachmentLocation is unconditional and quoted, independent of whether
                // cloud attachments are collected.
                i = iniFileReaderWriter.FindFullKey("target.cloudattachmentlocation", lineCounter);

                if (i < 0)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertLine(endLineCounter, "target.cloudattachmentlocation", "CloudAttachmentLocation", IniFileIOBase.AddQuotes(TargetCloudAttachmentLocation));
                }
                else
                {
                    iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(TargetCloudAttachmentLocation));
                }

                // The target MapiStore uses the profile gate from MapiProfile and stores
                // TargetMapiStore.
                i = iniFileReaderWriter.FindFullKey("target.mapistore", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.MAPI && TargetMapiProfile != "(None)")
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.mapistore", "MapiStore", IniFileIOBase.AddQuotes(TargetMapiStore));
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.MAPI || TargetMapiProfile == "(None)")
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(TargetMapiStore));
                    }
                }

                // The target Namespace is inserted under the same three conditions as the source
                // one, and the localized default, or an empty string when the resource is missing,
                // again yields a bare key.
                i = iniFileReaderWriter.FindFullKey("target.namespace", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.IMAP && TargetImapFullFileName != "(None)" && TargetHasNamespace)
                    {
                        var targetNamespace = TargetNamespace;

                        if (targetNamespace != (App.Localized["strDefaultNamespace"] ?? ""))
                        {
                            endLineCounter = endLineCounter + 1;
                            iniFileReaderWriter.InsertLine(endLineCounter, "target.namespace", "Namespace", IniFileIOBase.AddQuotes(TargetNamespace));
                        }
                        else
                        {
                            endLineCounter = endLineCounter + 1;
                            iniFileReaderWriter.InsertKeyLine(endLineCounter, "Namespace");
                        }
                    }
                }
                else
                {
                    // An existing target Namespace line is skipped when TargetHasNamespace is off
                    // or the namespace equals the default text; only a non-default namespace is
                    // rewritten. The source section instead writes the default value.
                    if (!TargetHasNamespace)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        var targetNamespace = TargetNamespace;

                        if (targetNamespace != (App.Localized["strDefaultNamespace"] ?? ""))
                        {
                            iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(TargetNamespace));
                        }
                        else
                        {
                            iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                        }
                    }
                }

                // Only a PST-family target with a non-empty TargetPstPassword supplies a password.
                // Otherwise the empty string is passed to the conversion, which here runs
                // unconditionally.
                password = "";
                if (MailFormatHelper.IsPstFormat(TargetMailFormat) && !String.IsNullOrEmpty(TargetPstPassword))
                    password = TargetPstPassword;
                stringEncryptDecryptArgs = A4MQueryConsoleModel.Get().StringEncryptDecrypt(true, password, false);

                i = iniFileReaderWriter.FindFullKey("target.password", lineCounter);

                if (i < 0)
                {
                    // Insertion needs a PST format, a non-empty TargetPstFile, a non-blank
                    // password and ErrorCode 0. Unlike the source password, an empty Result is not
                    // tested.
                    if (MailFormatHelper.IsPstFormat(TargetMailFormat) && TargetPstFile != "" && !string.IsNullOrWhiteSpace(TargetPstPassword) && stringEncryptDecryptArgs.ErrorCode == 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.password", "Password", IniFileIOBase.AddQuotes(stringEncryptDecryptArgs.Result));
                    }
                }
                else
                {
                    // Failing any of the four conditions marks an existing Password line SKIP.
                    if (!MailFormatHelper.IsPstFormat(TargetMailFormat) || TargetPstFile == "" || string.IsNullOrWhiteSpace(TargetPstPassword) || stringEncryptDecryptArgs.ErrorCode != 0)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(stringEncryptDecryptArgs.Result));
                    }
                }

                // The target UserEmailAddress needs delegate support and the delegate option; it
                // has no app-only-mode condition, unlike the source key, and the address is
                // trimmed before quoting.
                i = iniFileReaderWriter.FindFullKey("target.useremailaddress", lineCounter);

                if (i < 0)
                {
                    if (MailFormatHelper.AcceptsDelegateAddress(TargetMailFormat) && TargetHasDelegateAddress)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "target.useremailaddress", "UserEmailAddress", IniFileIOBase.AddQuotes(TargetDelegateAddress.Trim()));
                    }
                }
                else
                {
                    if (!MailFormatHelper.AcceptsDelegateAddress(TargetMailFormat) || !TargetHasDelegateAddress)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, IniFileIOBase.AddQuotes(TargetDelegateAddress.Trim()));
                    }
                }

                // Closes a newly created Target section with a blank line.
                if (insertBlank)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertBlankLine(endLineCounter);
                }

                // Monitor.

                if (iniFileReaderWriter.FindFullKey("monitor", 0) >= 0)
                {
                    // Remove Monitor in case it shows due to the conversion.

                    iniFileReaderWriter.DeleteSection("monitor");
                }

                // And now [PDF] section.

                insertBlank = false;

                // The PDF section is handled by target format. For a PDF target it is kept and
                // walked, or created when absent. For any other target an existing section is
                // deleted, and no section is created.
                i = iniFileReaderWriter.FindFullKey("pdf", 0);

                if (i >= 0)
                {
                    // lineCounter is set to the PDF header only when the header already exists.
                    lineCounter = i;
                    i++;

                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        // Walking to the end of the section leaves endLineCounter on its last
                        // line, so missing pdf.* keys are appended inside it.
                        while (iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.BLANK && iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.END &&
                            iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.SECTION)
                        {
                            j = i;
                            i = j + 1;
                            endLineCounter = j;
                        }
                    }
                    else
                    {
                        // If we're not exporting to PDF, remove the PDF section.
                        iniFileReaderWriter.DeleteSection("pdf");
                    }
                }
                else
                {
                    // We needed it and it's not there yet. Output it.
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        insertBlank = true;

                        endLineCounter = endLineCounter + 1;
                        // A new PDF section goes after the Target section's last line, behind a
                        // blank line, and both cursors move to its header.
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);

                        i = endLineCounter + 1;
                        endLineCounter = i;
                        lineCounter = i;

                        iniFileReaderWriter.InsertSectionLine(lineCounter, "PDF");
                    }
                }

                // Every pdf.* key below follows one rule: inserted or rewritten only for a PDF
                // target, otherwise any remaining line is marked SKIP. AllowEmbeddedAttachments
                // comes from this view model.
                i = iniFileReaderWriter.FindFullKey("pdf.allowembeddedattachments", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.allowembeddedattachments", "AllowEmbeddedAttachments", AllowEmbeddedAttachments);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, AllowEmbeddedAttachments);
                    }
                }
                
                // AllowEmbeddedFonts comes from the application-wide SyviZaSettings_VM rather than
                // from the project.
                i = iniFileReaderWriter.FindFullKey("pdf.allowembeddedfonts", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.allowembeddedfonts", "AllowEmbeddedFonts", SyviZaSettings_VM.Get().AllowEmbeddedFonts);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().AllowEmbeddedFonts);
                    }
                }

                // AllowCopying, AllowEditing, AllowPrinting and AllowRemoteContent all come from
                // ProjectSettings_VM.
                i = iniFileReaderWriter.FindFullKey("pdf.allowcopying", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.allowcopying", "AllowCopying", ProjectSettings_VM.Get().AllowCopying);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AllowCopying);
                    }
                }

                // AllowEditing, from the project settings.
                i = iniFileReaderWriter.FindFullKey("pdf.allowediting", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.allowediting", "AllowEditing", ProjectSettings_VM.Get().AllowEditing);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AllowEditing);
                    }
                }

                // AllowPrinting, from the project settings.
                i = iniFileReaderWriter.FindFullKey("pdf.allowprinting", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.allowprinting", "AllowPrinting", ProjectSettings_VM.Get().AllowPrinting);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AllowPrinting);
                    }
                }

                // AllowRemoteContent, from the project settings.
                i = iniFileReaderWriter.FindFullKey("pdf.allowremotecontent", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.allowremotecontent", "AllowRemoteContent", ProjectSettings_VM.Get().AllowRemoteContent);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AllowRemoteContent);
                    }
                }

                // Compression comes from the application settings.
                i = iniFileReaderWriter.FindFullKey("pdf.compression", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.compression", "Compression", SyviZaSettings_VM.Get().Compression);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().Compression);
                    }
                }

                // DisplayMode comes from the application settings.
                i = iniFileReaderWriter.FindFullKey("pdf.displaymode", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.displaymode", "DisplayMode", SyviZaSettings_VM.Get().DisplayMode);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().DisplayMode);
                    }
                }

                // FileStandard comes from this view model and is converted with
                // ConvertPdfFileStandardToString.
                i = iniFileReaderWriter.FindFullKey("pdf.filestandard", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.filestandard", "FileStandard", PdfFileStandard.ConvertPdfFileStandardToString());
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, PdfFileStandard.ConvertPdfFileStandardToString());
                    }
                }

                // FontName is written from StoredFontName in the application settings.
                i = iniFileReaderWriter.FindFullKey("pdf.fontname", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.fontname", "FontName", SyviZaSettings_VM.Get().StoredFontName);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().StoredFontName);
                    }
                }

                // FontSize drops the first character of the setting's ToString() form through
                // Substring(1) before storing it.
                i = iniFileReaderWriter.FindFullKey("pdf.fontsize", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.fontsize", "FontSize", SyviZaSettings_VM.Get().FontSize.ToString().Substring(1));
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().FontSize.ToString().Substring(1));
                    }
                }

                // The four header and footer text keys come from ProjectSettings_VM and are
                // written unquoted, unlike the folder and template values.
                i = iniFileReaderWriter.FindFullKey("pdf.footertextleft", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.footertextleft", "FooterTextLeft", ProjectSettings_VM.Get().FooterTextLeft);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().FooterTextLeft);
                    }
                }

                // FooterTextRight, from the project settings.
                i = iniFileReaderWriter.FindFullKey("pdf.footertextright", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.footertextright", "FooterTextRight", ProjectSettings_VM.Get().FooterTextRight);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().FooterTextRight);
                    }
                }

                // HeaderTextLeft, from the project settings.
                i = iniFileReaderWriter.FindFullKey("pdf.headertextleft", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.headertextleft", "HeaderTextLeft", ProjectSettings_VM.Get().HeaderTextLeft);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().HeaderTextLeft);
                    }
                }

                // HeaderTextRight, from the project settings.
                i = iniFileReaderWriter.FindFullKey("pdf.headertextright", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.headertextright", "HeaderTextRight", ProjectSettings_VM.Get().HeaderTextRight);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().HeaderTextRight);
                    }
                }

                // Margins is written from PageMargins in the application settings.
                i = iniFileReaderWriter.FindFullKey("pdf.margins", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.margins", "Margins", SyviZaSettings_VM.Get().PageMargins);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().PageMargins);
                    }
                }

                // PageOrientation comes from the application settings.
                i = iniFileReaderWriter.FindFullKey("pdf.pageorientation", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.pageorientation", "PageOrientation", SyviZaSettings_VM.Get().PageOrientation);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().PageOrientation);
                    }
                    
                }

                // PaperSize comes from the application settings.
                i = iniFileReaderWriter.FindFullKey("pdf.papersize", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.papersize", "PaperSize", SyviZaSettings_VM.Get().PaperSize);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, SyviZaSettings_VM.Get().PaperSize);
                    }
                }

                // The owner password is converted through StringEncryptDecrypt before its key is
                // handled, and the result is written unquoted.
                stringEncryptDecryptArgs = A4MQueryConsoleModel.Get().StringEncryptDecrypt(true, ProjectSettings_VM.Get().PasswordOwner, false);

                i = iniFileReaderWriter.FindFullKey("pdf.passwordowner", lineCounter);

                if (i < 0)
                {
                    // PasswordOwner needs a PDF target and ErrorCode 0; an empty Result is still
                    // written.
                    if (TargetMailFormat == MailFormat.PDF && stringEncryptDecryptArgs.ErrorCode == 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.passwordowner", "PasswordOwner", stringEncryptDecryptArgs.Result);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF || stringEncryptDecryptArgs.ErrorCode != 0)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, stringEncryptDecryptArgs.Result);
                    }
                }

                // The user password is converted the same way, overwriting
                // stringEncryptDecryptArgs, so the owner result is no longer available after this
                // line.
                stringEncryptDecryptArgs = A4MQueryConsoleModel.Get().StringEncryptDecrypt(true, ProjectSettings_VM.Get().PasswordUser, false);

                i = iniFileReaderWriter.FindFullKey("pdf.passworduser", lineCounter);

                if (i < 0)
                {
                    // PasswordUser checks only for a PDF target, not the ErrorCode, before writing
                    // Result.
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.passworduser", "PasswordUser", stringEncryptDecryptArgs.Result);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, stringEncryptDecryptArgs.Result);
                    }
                }

                // PdfAuthor, PdfKeywords, PdfSubject and PdfTitle are document properties taken
                // from ProjectSettings_VM.
                i = iniFileReaderWriter.FindFullKey("pdf.pdfauthor", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.pdfauthor", "PdfAuthor", ProjectSettings_VM.Get().PdfAuthor);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().PdfAuthor);
                    }
                }

                // PdfKeywords, from the project settings.
                i = iniFileReaderWriter.FindFullKey("pdf.pdfkeywords", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.pdfkeywords", "PdfKeywords", ProjectSettings_VM.Get().PdfKeywords);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().PdfKeywords);
                    }
                }

                // PdfSubject, from the project settings.
                i = iniFileReaderWriter.FindFullKey("pdf.pdfsubject", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.pdfsubject", "PdfSubject", ProjectSettings_VM.Get().PdfSubject);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().PdfSubject);
                    }
                }

                // PdfTitle, from the project settings.
                i = iniFileReaderWriter.FindFullKey("pdf.pdftitle", lineCounter);

                if (i < 0)
                {
                    if (TargetMailFormat == MailFormat.PDF)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "pdf.pdftitle", "PdfTitle", ProjectSettings_VM.Get().PdfTitle);
                    }
                }
                else
                {
                    if (TargetMailFormat != MailFormat.PDF)
                    {
                        iniFileReaderWriter.ModifyType(i, LINE_TYPE.SKIP);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().PdfTitle);
                    }
                }

                // Closes a newly created PDF section with a blank line; insertBlank is only true
                // when the PDF section was created above.
                if (insertBlank)
                {
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertBlankLine(endLineCounter);
                }

                // Each AI block is wrapped in its own CanUseAi check. Without the license, none of
                // the AI sections is read, created, deleted or rebuilt, so existing ones stay as
                // they are.
                if (_session.MainWindow_VM.A4MLicense.CanUseAi)
                {
                    // AiOptions section - insert after PDF section
                    insertBlank = false;

                    i = iniFileReaderWriter.FindFullKey("aioptions", 0);

                    if (i >= 0)
                    {
                        // Only the scan index moves past the header here; lineCounter is not set
                        // to it.
                        i++;

                        // Skip through existing AiOptions section
                        while (iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.BLANK &&
                            iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.END &&
                            iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.SECTION)
                        {
                            j = i;
                            i = j + 1;
                            endLineCounter = j;
                        }
                    }
                    else
                    {
                        // Create AiOptions section
                        insertBlank = true;

                        // A missing AiOptions section is appended after the current endLineCounter
                        // with a blank line and its header.
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);

                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertSectionLine(endLineCounter, "AiOptions");
                    }

                    // MaxFileTextSize is unconditional within the licensed block and comes from
                    // the project settings.
                    i = iniFileReaderWriter.FindFullKey("aioptions.maxfiletextsize", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aioptions.maxfiletextsize", "MaxFileTextSize", ProjectSettings_VM.Get().AiOptionsMaxFileTextSize);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiOptionsMaxFileTextSize);
                    }

                    // Closes a newly created AiOptions section with a blank line.
                    if (insertBlank)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);
                    }
                }

                if (_session.MainWindow_VM.A4MLicense.CanUseAi)
                {
                    // AiFilter section - insert after AiOptions section
                    insertBlank = false;

                    // The AiFilter header is handled with the same find-walk-or-create steps as
                    // AiOptions.
                    i = iniFileReaderWriter.FindFullKey("aifilter", 0);

                    if (i >= 0)
                    {
                        i++;

                        // Skip through existing AiFilter section
                        while (iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.BLANK &&
                            iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.END &&
                            iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.SECTION)
                        {
                            j = i;
                            i = j + 1;
                            endLineCounter = j;
                        }
                    }
                    else
                    {
                        // Create AiFilter section
                        insertBlank = true;

                        // A missing AiFilter section goes after the last line written so far,
                        // normally AiOptions.
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);

                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertSectionLine(endLineCounter, "AiFilter");
                    }

                    // Enabled comes from this view model's EnableAiFiltering; the other AiFilter
                    // keys come from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aifilter.enabled", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aifilter.enabled", "Enabled", EnableAiFiltering);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, EnableAiFiltering);
                    }

                    // Model is always written or overwritten while AI is licensed.
                    i = iniFileReaderWriter.FindFullKey("aifilter.model", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aifilter.model", "Model", ProjectSettings_VM.Get().AiFilterModel);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiFilterModel);
                    }

                    // Prompt is always written or overwritten while AI is licensed.
                    i = iniFileReaderWriter.FindFullKey("aifilter.prompt", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aifilter.prompt", "Prompt", ProjectSettings_VM.Get().AiFilterPrompt);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiFilterPrompt);
                    }

                    // IncludePrimaryDocs, IncludeSecondaryDocs and IncludePhotoMetadata are
                    // unconditional flags from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aifilter.includeprimarydocs", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aifilter.includeprimarydocs", "IncludePrimaryDocs", ProjectSettings_VM.Get().AiFilterIncludePrimaryDocs);
                    }
                    else    
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiFilterIncludePrimaryDocs);
                    }

                    // IncludeSecondaryDocs, from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aifilter.includesecondarydocs", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aifilter.includesecondarydocs", "IncludeSecondaryDocs", ProjectSettings_VM.Get().AiFilterIncludeSecondaryDocs);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiFilterIncludeSecondaryDocs);
                    }

                    // IncludePhotoMetadata, from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aifilter.includephotometadata", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aifilter.includephotometadata", "IncludePhotoMetadata", ProjectSettings_VM.Get().AiFilterIncludePhotoMetadata);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiFilterIncludePhotoMetadata);
                    }

                    // Closes a newly created AiFilter section with a blank line.
                    if (insertBlank)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);
                    }
                }
                
                if (_session.MainWindow_VM.A4MLicense.CanUseAi)
                {
                    // AiClassify section - insert after AiFilter section
                    insertBlank = false;

                    // The AiClassify header uses the same find-walk-or-create steps as the other
                    // AI sections.
                    i = iniFileReaderWriter.FindFullKey("aiclassify", 0);

                    if (i >= 0)
                    {
                        i++;

                        // Skip through existing AiClassify section
                        while (iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.BLANK &&
                            iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.END &&
                            iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.SECTION)
                        {
                            j = i;
                            i = j + 1;
                            endLineCounter = j;
                        }
                    }
                    else
                    {
                        // Create AiClassify section
                        insertBlank = true;

                        // A missing AiClassify section goes after the last line written so far,
                        // normally AiFilter.
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);

                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertSectionLine(endLineCounter, "AiClassify");
                    }

                    // Model, Prompt and Values describe the classification and are always taken
                    // from ProjectSettings_VM.
                    i = iniFileReaderWriter.FindFullKey("aiclassify.model", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aiclassify.model", "Model", ProjectSettings_VM.Get().AiClassifyModel);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiClassifyModel);
                    }

                    // Prompt for classification, from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aiclassify.prompt", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aiclassify.prompt", "Prompt", ProjectSettings_VM.Get().AiClassifyPrompt);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiClassifyPrompt);
                    }

                    // Values holds the classification values, from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aiclassify.values", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aiclassify.values", "Values", ProjectSettings_VM.Get().AiClassifyValues);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiClassifyValues);
                    }

                    // IncludePrimaryDocs for classification, from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aiclassify.includeprimarydocs", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aiclassify.includeprimarydocs", "IncludePrimaryDocs", ProjectSettings_VM.Get().AiClassifyIncludePrimaryDocs);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiClassifyIncludePrimaryDocs);
                    }

                    // IncludeSecondaryDocs for classification, from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aiclassify.includesecondarydocs", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aiclassify.includesecondarydocs", "IncludeSecondaryDocs", ProjectSettings_VM.Get().AiClassifyIncludeSecondaryDocs);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiClassifyIncludeSecondaryDocs);
                    }

                    // IncludePhotoMetadata for classification, from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aiclassify.includephotometadata", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aiclassify.includephotometadata", "IncludePhotoMetadata", ProjectSettings_VM.Get().AiClassifyIncludePhotoMetadata);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiClassifyIncludePhotoMetadata);
                    }

                    // Closes a newly created AiClassify section with a blank line.
                    if (insertBlank)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);
                    }
                }
                
                if (_session.MainWindow_VM.A4MLicense.CanUseAi)
                {
                    // AiAnalyze section - insert after AiClassify section
                    insertBlank = false;

                    // The AiAnalyze header follows the same find-walk-or-create steps.
                    i = iniFileReaderWriter.FindFullKey("aianalyze", 0);

                    if (i >= 0)
                    {
                        i++;

                        // Skip through existing AiAnalyze section
                        while (iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.BLANK &&
                            iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.END &&
                            iniFileReaderWriter.Lines[i].lineType != LINE_TYPE.SECTION)
                        {
                            j = i;
                            i = j + 1;
                            endLineCounter = j;
                        }
                    }
                    else
                    {
                        // Create AiAnalyze section
                        insertBlank = true;

                        // A missing AiAnalyze section goes after the last line written so far,
                        // normally AiClassify.
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);

                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertSectionLine(endLineCounter, "AiAnalyze");
                    }

                    // Model for analysis, from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aianalyze.model", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aianalyze.model", "Model", ProjectSettings_VM.Get().AiAnalyzeModel);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiAnalyzeModel);
                    }

                    // Prompt for analysis, from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aianalyze.prompt", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aianalyze.prompt", "Prompt", ProjectSettings_VM.Get().AiAnalyzePrompt);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiAnalyzePrompt);
                    }

                    // IncludePhotoMetadata for analysis, from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aianalyze.includephotometadata", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aianalyze.includephotometadata", "IncludePhotoMetadata", ProjectSettings_VM.Get().AiAnalyzeIncludePhotoMetadata);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiAnalyzeIncludePhotoMetadata);
                    }

                    // IncludePrimaryDocs for analysis, from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aianalyze.includeprimarydocs", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aianalyze.includeprimarydocs", "IncludePrimaryDocs", ProjectSettings_VM.Get().AiAnalyzeIncludePrimaryDocs);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiAnalyzeIncludePrimaryDocs);
                    }

                    // IncludeSecondaryDocs for analysis, from the project settings.
                    i = iniFileReaderWriter.FindFullKey("aianalyze.includesecondarydocs", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aianalyze.includesecondarydocs", "IncludeSecondaryDocs", ProjectSettings_VM.Get().AiAnalyzeIncludeSecondaryDocs);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiAnalyzeIncludeSecondaryDocs);
                    }

                    // MaxTokens for analysis, from the project settings; AiAnalyze is the only AI
                    // section with this key.
                    i = iniFileReaderWriter.FindFullKey("aianalyze.maxtokens", lineCounter);

                    if (i < 0)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertLine(endLineCounter, "aianalyze.maxtokens", "MaxTokens", ProjectSettings_VM.Get().AiAnalyzeMaxTokens);
                    }
                    else
                    {
                        iniFileReaderWriter.ModifyValue(i, ProjectSettings_VM.Get().AiAnalyzeMaxTokens);
                    }

                    // Closes a newly created AiAnalyze section with a blank line.
                    if (insertBlank)
                    {
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);
                    }
                }

                // AI API Keys section
                if (_session.MainWindow_VM.A4MLicense.CanUseAi)
                {
                    // The provider sections from here on are rebuilt rather than merged, and each
                    // block fetches A4MAiData and the required providers again.
                    var aiData = A4MAiData.Get();
                    // Only providers contained in the collection returned by
                    // _GetRequiredAiProviders contribute lines to the sections below.
                    var requiredProviders = _GetRequiredAiProviders();
                    // Delete existing AiApiKeys section to ensure line-by-line insertion
                    iniFileReaderWriter.DeleteSection("aiapikeys");

                    // After the old section is deleted, AiApiKeys is always recreated, even if no
                    // key line ends up in it. It sits after endLineCounter, behind a blank line.
                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertBlankLine(endLineCounter);

                    endLineCounter = endLineCounter + 1;
                    iniFileReaderWriter.InsertSectionLine(endLineCounter, "AiApiKeys");

                    foreach (var kvp in aiData.ApiKeyDictionary)
                    {
                        var provider = kvp.Key;
                        // Each ApiKeyDictionary value is a pair: the key name written to the file
                        // and the key itself. The sections below reuse the first part as their key
                        // name.
                        var (keyName, apiKey) = kvp.Value;

                        if (requiredProviders.Contains(provider))
                        {
                            // Skip keys for service account based providers - they only use endpoints and key files
                            var providerInfo = aiData.GetProviderInfo(provider);
                            // A provider with no provider info still gets its key written. Only a
                            // known provider whose info sets RequiresServiceAccount is left out.
                            if (providerInfo == null || !providerInfo.RequiresServiceAccount)
                            {
                                endLineCounter = endLineCounter + 1;
                                // This full key lowercases the provider. The endpoint, key file,
                                // region, project ID, resource name, deployment name and context
                                // length sections use the provider string as it is.
                                iniFileReaderWriter.InsertLine(endLineCounter, $"aiapikeys.{provider.ToLower()}", keyName, apiKey);
                            }
                        }
                    }
                }

                // AI API Endpoints section (only for providers that need them)
                if (_session.MainWindow_VM.A4MLicense.CanUseAi)
                {
                    var aiData = A4MAiData.Get();

                    // Always delete the section first if we might need to recreate it
                    var requiredProviders = _GetRequiredAiProviders();
                    // Delete existing AiApiEndpoints section to ensure line-by-line insertion
                    iniFileReaderWriter.DeleteSection("aiapiendpoints");

                    // The AiApiEndpoints section is recreated only if at least one required
                    // provider has a non-empty endpoint. Otherwise it stays deleted and
                    // endLineCounter does not move.
                    var hasEndpoints = aiData.EndpointDictionary.Any(kvp => requiredProviders.Contains(kvp.Key) && !string.IsNullOrEmpty(kvp.Value));

                    if (hasEndpoints)
                    {
                        // Ensure spacing before the section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);

                        // Insert correct array section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertSectionLine(endLineCounter, "AiApiEndpoints");
                        // Lines are written in the order the dictionary enumerates, skipping
                        // providers that are not required or have an empty endpoint.
                        foreach (var kvp in aiData.EndpointDictionary)
                        {
                            var provider = kvp.Key;
                            var endpoint = kvp.Value;

                            if (!string.IsNullOrEmpty(endpoint) && requiredProviders.Contains(provider))
                            {
                                var keyIniEntry = provider;
                                // The key name is the one used for the provider's API key when
                                // ApiKeyDictionary has an entry; otherwise the provider string
                                // itself.
                                if (aiData.ApiKeyDictionary.TryGetValue(provider, out var keyInfo))
                                {
                                    keyIniEntry = keyInfo.Item1;
                                }

                                endLineCounter = endLineCounter + 1;
                                iniFileReaderWriter.InsertLine(endLineCounter, $"aiapiendpoints.{provider}", keyIniEntry, endpoint);
                            }
                        }

                        // Add spacing after this entry
                        endLineCounter = endLineCounter + 1;
                        // Each rebuilt provider section ends with its own blank line; AiApiKeys
                        // above does not.
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);
                    }
                }

                // AI Key Files section (only for providers that need them)
                if (_session.MainWindow_VM.A4MLicense.CanUseAi)
                {
                    var aiData = A4MAiData.Get();

                    // Always delete the section first if we might need to recreate it
                    var requiredProviders = _GetRequiredAiProviders();
                    // Delete existing AiKeyFiles section to ensure line-by-line insertion
                    iniFileReaderWriter.DeleteSection("aikeyfiles");

                    // AiKeyFiles is recreated only when some required provider has a non-empty key
                    // file path.
                    var hasKeyFiles = aiData.KeyFileDictionary.Any(kvp => requiredProviders.Contains(kvp.Key) && !string.IsNullOrEmpty(kvp.Value));

                    if (hasKeyFiles)
                    {
                        // Ensure spacing before the section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);

                        // Insert correct array section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertSectionLine(endLineCounter, "AiKeyFiles");
                        // Key file lines are written only for required providers with a non-empty
                        // path.
                        foreach (var kvp in aiData.KeyFileDictionary)
                        {
                            var provider = kvp.Key;
                            var keyfile = kvp.Value;

                            if (!string.IsNullOrEmpty(keyfile) && requiredProviders.Contains(provider))
                            {
                                var keyIniEntry = provider;
                                // The key name comes from the API key entry when one exists, as
                                // for endpoints.
                                if (aiData.ApiKeyDictionary.TryGetValue(provider, out var keyInfo))
                                {
                                    keyIniEntry = keyInfo.Item1;
                                }

                                endLineCounter = endLineCounter + 1;
                                iniFileReaderWriter.InsertLine(endLineCounter, $"aikeyfiles.{provider}", keyIniEntry, keyfile);
                            }
                        }

                        // Add spacing after this entry
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);
                    }
                }

                // AI Provider Regions section (only for providers that need them)
                if (_session.MainWindow_VM.A4MLicense.CanUseAi)
                {
                    var aiData = A4MAiData.Get();

                    // Always delete the section first if we might need to recreate it
                    var requiredProviders = _GetRequiredAiProviders();
                    // Delete existing AiProviderRegions section to ensure line-by-line insertion
                    iniFileReaderWriter.DeleteSection("aiproviderregions");

                    // AiProviderRegions is recreated only when some required provider has a
                    // non-empty region.
                    var hasRegions = aiData.RegionDictionary.Any(kvp => requiredProviders.Contains(kvp.Key) && !string.IsNullOrEmpty(kvp.Value));

                    if (hasRegions)
                    {
                        // Ensure spacing before the section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);

                        // Insert correct array section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertSectionLine(endLineCounter, "AiProviderRegions");
                        // Region lines are written only for required providers with a non-empty
                        // region.
                        foreach (var kvp in aiData.RegionDictionary)
                        {
                            var provider = kvp.Key;
                            var region = kvp.Value;

                            if (!string.IsNullOrEmpty(region) && requiredProviders.Contains(provider))
                            {
                                var keyIniEntry = provider;
                                if (aiData.ApiKeyDictionary.TryGetValue(provider, out var keyInfo))
                                {
                                    keyIniEntry = keyInfo.Item1;
                                }

                                endLineCounter = endLineCounter + 1;
                                iniFileReaderWriter.InsertLine(endLineCounter, $"aiproviderregions.{provider}", keyIniEntry, region);
                            }
                        }

                        // Add spacing after this entry
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);
                    }
                }

                // AI Provider ProjectIDs section (only for providers that need them)
                if (_session.MainWindow_VM.A4MLicense.CanUseAi)
                {
                    var aiData = A4MAiData.Get();

                    // Always delete the section first if we might need to recreate it
                    var requiredProviders = _GetRequiredAiProviders();
                    // Delete existing AiProviderProjectIDs section to ensure line-by-line insertion
                    iniFileReaderWriter.DeleteSection("aiproviderprojectids");

                    // AiProviderProjectIDs is recreated only when some required provider has a
                    // non-empty project ID.
                    var hasProjectIds = aiData.ProjectIdDictionary.Any(kvp => requiredProviders.Contains(kvp.Key) && !string.IsNullOrEmpty(kvp.Value));

                    if (hasProjectIds)
                    {
                        // Ensure spacing before the section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);

                        // Insert correct array section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertSectionLine(endLineCounter, "AiProviderProjectIDs");
                        // Project ID lines are written only for required providers with a
                        // non-empty value.
                        foreach (var kvp in aiData.ProjectIdDictionary)
                        {
                            var provider = kvp.Key;
                            var projectId = kvp.Value;

                            if (!string.IsNullOrEmpty(projectId) && requiredProviders.Contains(provider))
                            {
                                var keyIniEntry = provider;
                                if (aiData.ApiKeyDictionary.TryGetValue(provider, out var keyInfo))
                                {
                                    keyIniEntry = keyInfo.Item1;
                                }

                                endLineCounter = endLineCounter + 1;
                                iniFileReaderWriter.InsertLine(endLineCounter, $"aiproviderprojectids.{provider}", keyIniEntry, projectId);
                            }
                        }

                        // Add spacing after this entry
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);
                    }
                }

                // AI Provider ResourceNames section (only for providers that need them)
                if (_session.MainWindow_VM.A4MLicense.CanUseAi)
                {
                    var aiData = A4MAiData.Get();

                    // Always delete the section first if we might need to recreate it
                    var requiredProviders = _GetRequiredAiProviders();
                    // Delete existing AiProviderResourceNames section to ensure line-by-line insertion
                    iniFileReaderWriter.DeleteSection("aiproviderresourcenames");

                    // AiProviderResourceNames is recreated only when some required provider has a
                    // non-empty resource name.
                    var hasResourceNames = aiData.ResourceNameDictionary.Any(kvp => requiredProviders.Contains(kvp.Key) && !string.IsNullOrEmpty(kvp.Value));

                    if (hasResourceNames)
                    {
                        // Ensure spacing before the section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);

                        // Insert correct array section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertSectionLine(endLineCounter, "AiProviderResourceNames");
                        // Resource name lines are written only for required providers with a
                        // non-empty value.
                        foreach (var kvp in aiData.ResourceNameDictionary)
                        {
                            var provider = kvp.Key;
                            var resourceName = kvp.Value;

                            if (!string.IsNullOrEmpty(resourceName) && requiredProviders.Contains(provider))
                            {
                                var keyIniEntry = provider;
                                if (aiData.ApiKeyDictionary.TryGetValue(provider, out var keyInfo))
                                {
                                    keyIniEntry = keyInfo.Item1;
                                }

                                endLineCounter = endLineCounter + 1;
                                iniFileReaderWriter.InsertLine(endLineCounter, $"aiproviderresourcenames.{provider}", keyIniEntry, resourceName);
                            }
                        }

                        // Add spacing after this entry
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);
                    }
                }

                // AI Provider DeploymentNames section (only for providers that need them)
                if (_session.MainWindow_VM.A4MLicense.CanUseAi)
                {
                    var aiData = A4MAiData.Get();

                    // Always delete the section first if we might need to recreate it
                    var requiredProviders = _GetRequiredAiProviders();
                    // Delete existing AiProviderDeploymentNames section to ensure line-by-line insertion
                    iniFileReaderWriter.DeleteSection("aiproviderdeploymentnames");

                    // AiProviderDeploymentNames is recreated only when some required provider has
                    // a non-empty deployment name.
                    var hasDeploymentNames = aiData.DeploymentNameDictionary.Any(kvp => requiredProviders.Contains(kvp.Key) && !string.IsNullOrEmpty(kvp.Value));

                    if (hasDeploymentNames)
                    {
                        // Ensure spacing before the section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);

                        // Insert correct array section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertSectionLine(endLineCounter, "AiProviderDeploymentNames");
                        // Deployment name lines are written only for required providers with a
                        // non-empty value.
                        foreach (var kvp in aiData.DeploymentNameDictionary)
                        {
                            var provider = kvp.Key;
                            var deploymentName = kvp.Value;

                            if (!string.IsNullOrEmpty(deploymentName) && requiredProviders.Contains(provider))
                            {
                                var keyIniEntry = provider;
                                if (aiData.ApiKeyDictionary.TryGetValue(provider, out var keyInfo))
                                {
                                    keyIniEntry = keyInfo.Item1;
                                }

                                endLineCounter = endLineCounter + 1;
                                iniFileReaderWriter.InsertLine(endLineCounter, $"aiproviderdeploymentnames.{provider}", keyIniEntry, deploymentName);
                            }
                        }

                        // Add spacing after this entry
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);
                    }
                }

                // AI Context Length section (only for providers that need it)
                if (_session.MainWindow_VM.A4MLicense.CanUseAi)
                {
                    var aiData = A4MAiData.Get();

                    // Always delete the section first if we might need to recreate it
                    var requiredProviders = _GetRequiredAiProviders();
                    // Delete existing AiContextLength section to ensure line-by-line insertion
                    iniFileReaderWriter.DeleteSection("aicontextlength");

                    // Unlike the other provider sections, there is no emptiness test here: any
                    // required provider with an entry in ContextLengthDictionary produces the
                    // section.
                    var hasContextLengths = aiData.ContextLengthDictionary.Any(kvp => requiredProviders.Contains(kvp.Key));

                    if (hasContextLengths)
                    {
                        // Ensure spacing before the section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);

                        // Insert correct array section
                        endLineCounter = endLineCounter + 1;
                        iniFileReaderWriter.InsertSectionLine(endLineCounter, "AiContextLength");
                        foreach (var kvp in aiData.ContextLengthDictionary)
                        {
                            var provider = kvp.Key;
                            var contextLength = kvp.Value;

                            // Each required provider's context length is written whatever its
                            // value.
                            if (requiredProviders.Contains(provider))
                            {
                                var keyIniEntry = provider;
                                if (aiData.ApiKeyDictionary.TryGetValue(provider, out var keyInfo))
                                {
                                    keyIniEntry = keyInfo.Item1;
                                }

                                endLineCounter = endLineCounter + 1;
                                // The context length is stored as its ToString() text.
                                iniFileReaderWriter.InsertLine(endLineCounter, $"aicontextlength.{provider}", keyIniEntry, contextLength.ToString());
                            }
                        }

                        // Add spacing after this entry
                        endLineCounter = endLineCounter + 1;
                        // Ends the AiContextLength section with a blank line, matching the other
                        // rebuilt provider sections.
                        iniFileReaderWriter.InsertBlankLine(endLineCounter);
                    }
                }

                // Remove ui-source and ui-target sections
                i = iniFileReaderWriter.FindFullKey("ui-source", 0);
                // The ui-source section is removed whenever its header is found, whatever the
                // formats or license.
                if (i >= 0)
                {
                    iniFileReaderWriter.DeleteSection("ui-source");
                }

                i = iniFileReaderWriter.FindFullKey("ui-target", 0);
                // The ui-target section is removed the same way as ui-source.
                if (i >= 0)
                {
                    iniFileReaderWriter.DeleteSection("ui-target");
                }
            }
            catch
            {
                // The bare throw preserves the original exception and stack trace for the caller.
                throw;
            }
        }
        #endregion
    }
}
