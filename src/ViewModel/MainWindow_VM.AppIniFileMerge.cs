/*
 * Merges the application's current settings into the INI lines held by an IniFileReaderWriter, one
 * section at a time: INI, App, Bates, Filter, Options, PDF, the AI sections, then RecentProjects.
 * For each section it either finds the existing header and moves a shared insertion cursor to the
 * section's last contiguous entry, or inserts a blank line and a new header right after the cursor
 * left by the previous block, so sections created from scratch come out in this fixed order. Most
 * keys are then looked up by their lowercase dotted full key and either updated in place or
 * inserted at the cursor. Optional or license-gated keys are inserted only when they have a value
 * and are marked SKIP when found but no longer wanted. Retired keys are marked SKIP, obsolete
 * sections are deleted, and API keys are stored in the form returned by StringEncryptDecrypt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Security.Principal;


using MVVM;
using SyviZa.Interfaces;
using SyviZa.View;
using SyviZa.Model;
using SyviZa.Tools;

using WForms = System.Windows.Forms;
using Point = System.Windows.Point;
using WpfApp = System.Windows.Application;
using Microsoft.Win32;
using System.ComponentModel.Design;
using System.Data.Common;

namespace SyviZa.ViewModel
{
    public partial class MainWindow_VM : Base_VM, INavigatorObserver
	{

#region[---- IniFile Support ----]
		/// <summary>
		/// Merges the current application settings with the IniFile lines already present in the IniFileReaderWriter passed.
		/// </summary>
		/// <param name="iniFileReaderWriter">The IniFileReaderWriter instance passed by reference.</param>
		/// <param name="recentProjectPaths">The List of recently opened projects.</param>
		/// <param name="startNumber">The Starting number for Bates Numbering.</param>
		private void _MergeAppIniFileLines(ref IniFileReaderWriter iniFileReaderWriter,
									 List<string> recentProjectPaths,
										   long startNumber)
		{
			// Everything runs inside one try whose catch is empty, so an exception from any step,
			// such as an index running past the end of Lines, ends the merge at that point while
			// the edits already made to the line list stay in place.
			try
			{
				// Reset at the start of each block; it records whether that block created its own
				// header, so the block knows to close the new section with a trailing blank line.
				bool insertSection;
				// Holds the index returned by the latest FindFullKey call; a negative value means
				// the key or header was not found.
				int idx;
				// The insertion cursor shared by every block: each insert uses ++lineNumber, so
				// new lines go right after the last line the merge placed. Starting at -1 makes
				// the first insert into an empty document land at index 0.
				int lineNumber = -1;

				{	// INI

					insertSection = false;

					// A bare section name without a dot is looked up the same way as the dotted
					// section.key names below, and a non-negative result is the header's index.
					if ((idx = iniFileReaderWriter.FindFullKey("ini", 0)) >= 0)
					{   // Section stub exists.
						// Anchoring the cursor on the header means a section with no entries still
						// receives its new keys directly under it.
						lineNumber = idx;
						idx++;

						// Walks forward over the section's contiguous entries and stops at the
						// first blank line, end marker or next header, leaving lineNumber on the
						// last entry. Example: header at 3, entries at 4 and 5, blank at 6 gives
						// lineNumber 5, so the next insert lands at 6. One of those three line
						// types must appear before Lines runs out.
						while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
							iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
							iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
						{
							lineNumber = idx++;
						}
					}
					else
					{
						// With no [INI] header, a blank separator and the header go in after the
						// cursor; in an empty document the cursor moves from -1 to 0 for the blank
						// and to 1 for the header, so FileVersion lands at 2.
						insertSection = true;
						iniFileReaderWriter.InsertBlankLine(++lineNumber);
						iniFileReaderWriter.InsertSectionLine(++lineNumber, "INI");
					}

					// The key is searched for again instead of being assumed inside the walked
					// range, so an existing line anywhere in the file is updated in place and the
					// cursor does not move; only inserts advance it.
					if ((idx = iniFileReaderWriter.FindFullKey("ini.fileversion", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "ini.fileversion", "FileVersion", App.CurrentVersionA4MIni);
					else
						iniFileReaderWriter.ModifyValue(idx, App.CurrentVersionA4MIni, true); // quoted

					// A section created in this block is closed with a blank line after its last
					// inserted key; an existing section keeps its own separator.
					if (insertSection)
						iniFileReaderWriter.InsertBlankLine(++lineNumber);
				}

				{   // App

					insertSection = false;

					// Same header search and walk as for [INI]; if [App] is missing, its new
					// header follows the cursor left by the [INI] block, which keeps new sections
					// in block order.
					if ((idx = iniFileReaderWriter.FindFullKey("app", 0)) >= 0)
					{	// Section stub exists.
						lineNumber = idx;
						idx++;

						while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
							iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
							iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
						{
							lineNumber = idx++;
						}
					}
					else
					{
						insertSection = true;
						iniFileReaderWriter.InsertBlankLine(++lineNumber);
						iniFileReaderWriter.InsertSectionLine(++lineNumber, "App");
					}

					// From here each key follows one pattern: look up the dotted lowercase full
					// key, insert a line with the mixed-case display name at the cursor when it is
					// absent, otherwise overwrite the value of the existing line. The index is
					// fetched anew per key because every insert shifts later lines down by one.
					if ((idx = iniFileReaderWriter.FindFullKey("app.abortonbaderror", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "app.abortonbaderror", "AbortOnBadError", SyviZaSettings_VM.Get().AbortOnBadError);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().AbortOnBadError, true);

					// Optional key: a line is only added when a cache folder is set, and the value
					// is wrapped by IniFileIOBase.AddQuotes before it is stored.
					if ((idx = iniFileReaderWriter.FindFullKey("app.cachefolder", 0)) < 0)
					{   // This key does not have to be present in A4M.ini. Only insert if really needed.
						if (!String.IsNullOrEmpty(SyviZaSettings_VM.Get().CacheFolder))
							iniFileReaderWriter.InsertLine(++lineNumber, "app.cachefolder", "CacheFolder", IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().CacheFolder));
					}
					else
					{   // No packaged version should have this key, so if we find it we don't want to just leave it
						// When the line exists but the setting is now empty, the line is marked
						// with LINE_TYPE.SKIP instead of being updated, so an empty cache folder
						// is never written back.
						if (String.IsNullOrEmpty(SyviZaSettings_VM.Get().CacheFolder))
							iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);
						else
							iniFileReaderWriter.ModifyValue(idx, IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().CacheFolder), true);
					}

					if ((idx = iniFileReaderWriter.FindFullKey("app.checkappupdate", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "app.checkappupdate", "CheckAppUpdate", SyviZaSettings_VM.Get().CheckAppUpdate);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().CheckAppUpdate, true);

					if ((idx = iniFileReaderWriter.FindFullKey("app.reopenlastprojectonstartup", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "app.reopenlastprojectonstartup", "ReopenLastProjectOnStartup", SyviZaSettings_VM.Get().ReopenLastProjectOnStartup);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().ReopenLastProjectOnStartup, true);

					// DarkMode is retired: an existing line is marked SKIP and nothing is inserted
					// when it is absent.
					if ((idx = iniFileReaderWriter.FindFullKey("app.darkmode", 0)) >= 0)
					{
						iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);
					}

					if ((idx = iniFileReaderWriter.FindFullKey("app.showsessionlistbydefault", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "app.showsessionlistbydefault", "ShowSessionListByDefault", SyviZaSettings_VM.Get().ShowSessionListByDefault);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().ShowSessionListByDefault, true);

					if ((idx = iniFileReaderWriter.FindFullKey("app.createbackuponfailure", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "app.createbackuponfailure", "CreateBackupOnFailure", SyviZaSettings_VM.Get().CreateBackupOnFailure);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().CreateBackupOnFailure, true);

					// The DisplayDate text comes from a single flag: true gives "Sent", false
					// gives "Received".
					var displayDate = SyviZaSettings_VM.Get().SentIsPreferredDate ? "Sent" : "Received";

					if ((idx = iniFileReaderWriter.FindFullKey("app.displaydate", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "app.displaydate", "DisplayDate", displayDate);
					else
						iniFileReaderWriter.ModifyValue(idx, displayDate, true);

					if ((idx = iniFileReaderWriter.FindFullKey("app.logsilentexceptions", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "app.logsilentexceptions", "LogSilentExceptions", SyviZaSettings_VM.Get().LogSilentExceptions);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().LogSilentExceptions, true);

					if ((idx = iniFileReaderWriter.FindFullKey("app.emailhashvalue", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "app.emailhashvalue", "EmailHashValue", SyviZaSettings_VM.Get().EmailHashValue);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().EmailHashValue);

					if ((idx = iniFileReaderWriter.FindFullKey("app.licensevaliditywarning", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "app.licensevaliditywarning", "LicenseValidityWarning", SyviZaSettings_VM.Get().LicenseValidityWarning);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().LicenseValidityWarning, true);

					// TempFolder uses the same optional pattern as CacheFolder: inserted only when
					// set, marked SKIP when found but empty, otherwise updated with its quoted
					// path.
					if ((idx = iniFileReaderWriter.FindFullKey("app.tempfolder", 0)) < 0)
					{   // This key does not have to be present in A4M.ini. Only insert if really needed.
						if (!String.IsNullOrEmpty(SyviZaSettings_VM.Get().TempFolder))
							iniFileReaderWriter.InsertLine(++lineNumber, "app.tempfolder", "TempFolder", IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().TempFolder));
					}
					else
					{   // No packaged version should have this key, so if we find it we don't want to just leave it
						if (String.IsNullOrEmpty(SyviZaSettings_VM.Get().TempFolder))
							iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);
						else
							iniFileReaderWriter.ModifyValue(idx, IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().TempFolder), true);
					}

					// An empty ProjectsFolderPath setting falls back to App.ProjectsFolderPath, so
					// this key is written even when the setting itself is blank.
					string projectsFolderPath = SyviZaSettings_VM.Get().ProjectsFolderPath;
					if (String.IsNullOrEmpty(projectsFolderPath))
						projectsFolderPath = App.ProjectsFolderPath;

					// The Projects folder is relative to the SyviZa application folder, so write the project path as relative if the app is running off USB key
					if (App.OnUsbKey)
						projectsFolderPath = Helpers.GetRelativePath(AppDomain.CurrentDomain.BaseDirectory, projectsFolderPath, true);

					// Unlike CacheFolder and TempFolder this key is not optional: it is inserted
					// or updated on every merge that reaches this point.
					if ((idx = iniFileReaderWriter.FindFullKey("app.projectsfolderpath", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "app.projectsfolderpath", "ProjectsFolderPath", IniFileIOBase.AddQuotes(projectsFolderPath));
					else
						iniFileReaderWriter.ModifyValue(idx, IniFileIOBase.AddQuotes(projectsFolderPath), true);

					// The alternate projects folder uses the optional pattern too; its value is
					// quoted but, unlike ProjectsFolderPath above, not made relative when running
					// from a USB key.
					if ((idx = iniFileReaderWriter.FindFullKey("app.alternateprojectsfolderpath", 0)) < 0)
					{   // This key does not have to be present in A4M.ini. Only insert if really needed.
						if (!String.IsNullOrEmpty(SyviZaSettings_VM.Get().AlternateProjectsFolderPath))
							iniFileReaderWriter.InsertLine(++lineNumber, "app.alternateprojectsfolderpath", "AlternateProjectsFolderPath", IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().AlternateProjectsFolderPath));
					}
					else
					{   // No packaged version should have this key, so if we find it we don't want to just leave it
						if (String.IsNullOrEmpty(SyviZaSettings_VM.Get().AlternateProjectsFolderPath))
							iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);
						else
							iniFileReaderWriter.ModifyValue(idx, IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().AlternateProjectsFolderPath), true);
					}

					// The 64-bit mode flag and both Python folder keys are handled only on a
					// 64-bit OS; on a 32-bit OS any existing lines for them are left exactly as
					// they were, neither updated nor marked SKIP.
					if (Is64BitOS)
					{
						if ((idx = iniFileReaderWriter.FindFullKey("app.use64bitmode", 0)) < 0)
							iniFileReaderWriter.InsertLine(++lineNumber, "app.use64bitmode", "Use64BitMode", SyviZaSettings_VM.Get().Use64BitMode);
						else
							iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().Use64BitMode, true);

						if ((idx = iniFileReaderWriter.FindFullKey("app.python32", 0)) < 0)
						{   // This key does not have to be present in A4M.ini. Only insert if really needed.
							// The Python keys test IsNullOrWhiteSpace, so a path made only of
							// spaces counts as unset, whereas the folder keys above use
							// IsNullOrEmpty.
							if (!String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().Python32DllFolderPath))
								iniFileReaderWriter.InsertLine(++lineNumber, "app.python32", "Python32", IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().Python32DllFolderPath));
						}
						else
						{   // No packaged version should have this key, so if we find it we don't want to just leave it
							if (String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().Python32DllFolderPath))
								iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);
							else
								iniFileReaderWriter.ModifyValue(idx, IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().Python32DllFolderPath), true);
						}

						if ((idx = iniFileReaderWriter.FindFullKey("app.python64", 0)) < 0)
						{   // This key does not have to be present in A4M.ini. Only insert if really needed.
							if (!String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().Python64DllFolderPath))
								iniFileReaderWriter.InsertLine(++lineNumber, "app.python64", "Python64", IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().Python64DllFolderPath));
						}
						else
						{   // No packaged version should have this key, so if we find it we don't want to just leave it
							if (String.IsNullOrWhiteSpace(SyviZaSettings_VM.Get().Python64DllFolderPath))
								iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);
							else
								iniFileReaderWriter.ModifyValue(idx, IniFileIOBase.AddQuotes(SyviZaSettings_VM.Get().Python64DllFolderPath), true);
						}
					}

					if ((idx = iniFileReaderWriter.FindFullKey("app.usefoldermapping", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "app.usefoldermapping", "UseFolderMapping", SyviZaSettings_VM.Get().UseFolderMapping);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().UseFolderMapping, true);

					if ((idx = iniFileReaderWriter.FindFullKey("app.hidemodelswithoutapikey", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "app.hidemodelswithoutapikey", "HideModelsWithoutApiKey", SyviZaSettings_VM.Get().HideModelsWithoutApiKey);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().HideModelsWithoutApiKey, true);

					// VersionLatest is tested against null rather than for empty text; when set,
					// its ToString() text is what gets inserted or stored.
					if ((idx = iniFileReaderWriter.FindFullKey("app.versionlatest", 0)) < 0)
						{   // This key does not have to be present in A4M.ini. Only insert if really needed.
							if (SyviZaSettings_VM.Get().VersionLatest != null)
								iniFileReaderWriter.InsertLine(++lineNumber, "app.versionlatest", "VersionLatest", SyviZaSettings_VM.Get().VersionLatest.ToString());
						}
						else
						{   // No packaged version should have this key, so if we find it we don't want to just leave it
							if (SyviZaSettings_VM.Get().VersionLatest == null)
								iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);
							else
								iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().VersionLatest.ToString(), true);
						}

					if (insertSection)
						iniFileReaderWriter.InsertBlankLine(++lineNumber);

				}

				{	// Bates

					insertSection = false;

					// The whole Bates block, header included, runs only when the license allows
					// Bates numbering; otherwise an existing [Bates] section is left untouched and
					// the cursor does not move.
					if (A4MLicense.CanUseBatesNumbering)
					{	// Bates Numbering
						// As with the other sections, lineNumber starts at the header index, so
						// new keys go under [Bates] even if the section has no entries.
						if ((idx = iniFileReaderWriter.FindFullKey("bates", 0)) >= 0)
						{	// Section stub exists.
							lineNumber = idx;
							idx++;

							while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
							{
								lineNumber = idx++;
							}
						}
						else
						{
							insertSection = true;
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
							iniFileReaderWriter.InsertSectionLine(++lineNumber, "Bates");
						}

						// The scope text comes from the first true flag in the order Global,
						// Project, Session; with none of them set, an empty string is written.
						string batesScopeStr = "";
						if (SyviZaSettings_VM.Get().IsGlobalBatesNumberingScope)
							batesScopeStr = "Global";
						else if (SyviZaSettings_VM.Get().IsProjectBatesNumberingScope)
							batesScopeStr = "Project";
						else if (SyviZaSettings_VM.Get().IsSessionBatesNumberingScope)
							batesScopeStr = "Session";
						if ((idx = iniFileReaderWriter.FindFullKey("bates.batesnumberingscope", 0)) < 0)
							iniFileReaderWriter.InsertLine(++lineNumber, "bates.batesnumberingscope", "BatesNumberingScope", batesScopeStr);
						else
							iniFileReaderWriter.ModifyValue(idx, batesScopeStr, true);

						// StartNumber is only managed for the Global scope; with Project or
						// Session scope an existing bates.startnumber line is neither updated nor
						// marked SKIP.
						if (SyviZaSettings_VM.Get().IsGlobalBatesNumberingScope)
						{
							if ((idx = iniFileReaderWriter.FindFullKey("bates.startnumber", 0)) < 0)
							{   // Some packaged versions will not use this key, so only insert if really needed.
								// A negative startNumber such as -1 means no start number, so
								// nothing is inserted; 0 counts as a real value and is written.
								if (startNumber >= 0)
									iniFileReaderWriter.InsertLine(++lineNumber, "bates.startnumber", "StartNumber", startNumber);
							}
							else
							{   // Some packaged version should have this key, so if we find it then try updating it. If we don't need it don't just leave it
								// An existing line takes the new number when it is non-negative
								// and is marked SKIP otherwise.
								if (startNumber >= 0)
									iniFileReaderWriter.ModifyValue(idx, startNumber);
								else
									iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);
							}
						}
					}

					if (insertSection)
						iniFileReaderWriter.InsertBlankLine(++lineNumber);
				}

				{	// Filter

					insertSection = false;

					// [Filter] gets the same header search and walk; if it is missing, the new
					// header goes right after the cursor left by whichever earlier block last
					// moved it.
					if ((idx = iniFileReaderWriter.FindFullKey("filter", 0)) >= 0)
					{	// Section stub exists.
						lineNumber = idx;
						idx++;

						while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
							iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
							iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
						{
							lineNumber = idx++;
						}
					}
					else
					{
						insertSection = true;
						iniFileReaderWriter.InsertBlankLine(++lineNumber);
						iniFileReaderWriter.InsertSectionLine(++lineNumber, "Filter");
					}

					// Section [Filter] standard items

					if ((idx = iniFileReaderWriter.FindFullKey("filter.duplicates", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "filter.duplicates", "Duplicates", SyviZaSettings_VM.Get().Duplicates);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().Duplicates);

					if ((idx = iniFileReaderWriter.FindFullKey("filter.includeemptyfolders", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "filter.includeemptyfolders", "IncludeEmptyFolders", SyviZaSettings_VM.Get().IncludeEmptyFolders);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().IncludeEmptyFolders, true);

					if ((idx = iniFileReaderWriter.FindFullKey("filter.saveincrementaldata", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "filter.saveincrementaldata", "SaveIncrementalData", SyviZaSettings_VM.Get().SaveIncrementalData);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().SaveIncrementalData, true);

					// ProcessOnlyEmails can appear only while ShowProcessOnlyEmails is true: the
					// line is added when that flag is on, and an existing line is marked SKIP when
					// it is off.
					if ((idx = iniFileReaderWriter.FindFullKey("filter.processonlyemails", 0)) < 0)
					{   // This key does not have to be present in A4M.ini. Only insert if really needed.
						if (SyviZaSettings_VM.Get().ShowProcessOnlyEmails)
							iniFileReaderWriter.InsertLine(++lineNumber, "filter.processonlyemails", "ProcessOnlyEmails", SyviZaSettings_VM.Get().ProcessOnlyEmails);
					}
					else
					{	// License must match. No packaged version should have this key, so if we find it we don't want to just leave it
						if (!SyviZaSettings_VM.Get().ShowProcessOnlyEmails)
							iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);
						else
							iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().ProcessOnlyEmails, true);
					}

					// The size settings pass through EnumIniConverter, so the INI holds their
					// converted text rather than the raw setting value.
					if ((idx = iniFileReaderWriter.FindFullKey("filter.maxsearchsize", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "filter.maxsearchsize", "MaxSearchSize", EnumIniConverter.ConvertMaxSearchSizeToString(SyviZaSettings_VM.Get().MaxSearchSize));
					else
						iniFileReaderWriter.ModifyValue(idx, EnumIniConverter.ConvertMaxSearchSizeToString(SyviZaSettings_VM.Get().MaxSearchSize), true);

					if ((idx = iniFileReaderWriter.FindFullKey("filter.minimagesize", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "filter.minimagesize", "MinImageSize", EnumIniConverter.ConvertMinImageSizeToString(SyviZaSettings_VM.Get().MinImageSize));
					else
						iniFileReaderWriter.ModifyValue(idx, EnumIniConverter.ConvertMinImageSizeToString(SyviZaSettings_VM.Get().MinImageSize), true);

					if ((idx = iniFileReaderWriter.FindFullKey("filter.tokenization", 0)) < 0)
					{   // This key does not have to be present in A4M.ini. Only insert if really needed.
						// Tokenization follows the same flag-gated pattern, with
						// CanUseTokenization deciding whether the key may appear at all.
						if (SyviZaSettings_VM.Get().CanUseTokenization)
							iniFileReaderWriter.InsertLine(++lineNumber, "filter.tokenization", "Tokenization", SyviZaSettings_VM.Get().Tokenization);
					}
					else
					{	// License must match. No packaged version should have this key, so if we find it we don't want to just leave it
						if (!SyviZaSettings_VM.Get().CanUseTokenization)
							iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);
						else
							iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().Tokenization, true);
					}

					if ((idx = iniFileReaderWriter.FindFullKey("filter.smartcasedetection", 0)) < 0)
					{   // This key does not have to be present in A4M.ini. Only insert if really needed.
						if (SyviZaSettings_VM.Get().ShowSmartCaseDetection)
						{
							// SmartCaseDetection stores a boolean derived from the CaseDetection
							// setting: true only when it equals CaseDetection.Auto, false for any
							// other value.
							bool use = SyviZaSettings_VM.Get().CaseDetection == CaseDetection.Auto;
							iniFileReaderWriter.InsertLine(++lineNumber, "filter.smartcasedetection", "SmartCaseDetection", use);
						}
					}
					else
					{	// License must match. No packaged version should have this key, so if we find it we don't want to just leave it
						if (!SyviZaSettings_VM.Get().ShowSmartCaseDetection)
							iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);
						else
						{
							bool use = SyviZaSettings_VM.Get().CaseDetection == CaseDetection.Auto;
							iniFileReaderWriter.ModifyValue(idx, use, true);
						}
					}

					if ((idx = iniFileReaderWriter.FindFullKey("filter.usestrictaccountorigin", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "filter.usestrictaccountorigin", "UseStrictAccountOrigin", SyviZaSettings_VM.Get().UseStrictAccountOrigin);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().UseStrictAccountOrigin, true);

					if (insertSection)
						iniFileReaderWriter.InsertBlankLine(++lineNumber);
				}

				{	// Options

					insertSection = false;

					// [Options] repeats the header search and walk; a missing header is created
					// after the cursor left by the [Filter] block.
					if ((idx = iniFileReaderWriter.FindFullKey("options", 0)) >= 0)
					{	// Section stub exists.
						lineNumber = idx;
						idx++;

						while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
							iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
							iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
						{
							lineNumber = idx++;
						}
					}
					else
					{
						insertSection = true;
						iniFileReaderWriter.InsertBlankLine(++lineNumber);
						iniFileReaderWriter.InsertSectionLine(++lineNumber, "Options");
					}

					// The INI key MaxConcurrentSessions is fed from SavMaxConcurrentSessions.
					if ((idx = iniFileReaderWriter.FindFullKey("options.maxconcurrentsessions", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "options.maxconcurrentsessions", "MaxConcurrentSessions", SyviZaSettings_VM.Get().SavMaxConcurrentSessions);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().SavMaxConcurrentSessions);

					if ((idx = iniFileReaderWriter.FindFullKey("options.mboxext", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "options.mboxext", "MboxExt", SyviZaSettings_VM.Get().MboxExt);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().MboxExt, true);

					// OpenLastProject is retired the same way as DarkMode: marked SKIP when
					// present and never inserted.
					if ((idx = iniFileReaderWriter.FindFullKey("options.openlastproject", 0)) >= 0)
					{
						iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);
					}

					if ((idx = iniFileReaderWriter.FindFullKey("options.preservesourcepst", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "options.preservesourcepst", "PreserveSourcePst", SyviZaSettings_VM.Get().PreserveSourcePst);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().PreserveSourcePst, true);

					if ((idx = iniFileReaderWriter.FindFullKey("options.projectcounterstart", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "options.projectcounterstart", "ProjectCounterStart", SyviZaSettings_VM.Get().ProjectCounterStart);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().ProjectCounterStart);

					if ((idx = iniFileReaderWriter.FindFullKey("options.projectnametemplate", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "options.projectnametemplate", "ProjectNameTemplate", SyviZaSettings_VM.Get().ProjectNameTemplate);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().ProjectNameTemplate, true);

					if ((idx = iniFileReaderWriter.FindFullKey("options.resetsessioncounter", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "options.resetsessioncounter", "ResetSessionCounter", SyviZaSettings_VM.Get().ResetSessionCounter);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().ResetSessionCounter, true);

					if ((idx = iniFileReaderWriter.FindFullKey("options.sessioncounterstart", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "options.sessioncounterstart", "SessionCounterStart", SyviZaSettings_VM.Get().SessionCounterStart);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().SessionCounterStart);

					if ((idx = iniFileReaderWriter.FindFullKey("options.sessionnametemplate", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "options.sessionnametemplate", "SessionNameTemplate", SyviZaSettings_VM.Get().SessionNameTemplate);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().SessionNameTemplate, true);

					if (insertSection)
						iniFileReaderWriter.InsertBlankLine(++lineNumber);
				}

				{   // PDF

					insertSection = false;

					// [PDF] uses the same header search and walk; all its keys below are inserted
					// or updated on every merge, with no optional ones.
					if ((idx = iniFileReaderWriter.FindFullKey("pdf", 0)) >= 0)
					{	// Section stub exists.
						lineNumber = idx;
						idx++;

						while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
							iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
							iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
						{
							lineNumber = idx++;
						}
					}
					else
					{
						insertSection = true;
						iniFileReaderWriter.InsertBlankLine(++lineNumber);
						iniFileReaderWriter.InsertSectionLine(++lineNumber, "PDF");
					}

					if ((idx = iniFileReaderWriter.FindFullKey("pdf.allowembeddedattachments", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "pdf.allowembeddedattachments", "AllowEmbeddedAttachments", SyviZaSettings_VM.Get().AllowEmbeddedAttachments);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().AllowEmbeddedAttachments, true);

					if ((idx = iniFileReaderWriter.FindFullKey("pdf.allowembeddedfonts", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "pdf.allowembeddedfonts", "AllowEmbeddedFonts", SyviZaSettings_VM.Get().AllowEmbeddedFonts);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().AllowEmbeddedFonts, true);

					if ((idx = iniFileReaderWriter.FindFullKey("pdf.compression", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "pdf.compression", "Compression", SyviZaSettings_VM.Get().Compression);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().Compression);

					if ((idx = iniFileReaderWriter.FindFullKey("pdf.displaymode", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "pdf.displaymode", "DisplayMode", SyviZaSettings_VM.Get().DisplayMode);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().DisplayMode);

					// The FontName key is fed from StoredFontName.
					if ((idx = iniFileReaderWriter.FindFullKey("pdf.fontname", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "pdf.fontname", "FontName", SyviZaSettings_VM.Get().StoredFontName);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().StoredFontName, true);

					// Substring(1) writes the FontSize text without its first character; a text
					// shorter than one character would make Substring throw, and the outer catch
					// would end the merge here.
					if ((idx = iniFileReaderWriter.FindFullKey("pdf.fontsize", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "pdf.fontsize", "FontSize", SyviZaSettings_VM.Get().FontSize.ToString().Substring(1));
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().FontSize.ToString().Substring(1), true);

					if ((idx = iniFileReaderWriter.FindFullKey("pdf.margins", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "pdf.margins", "Margins", SyviZaSettings_VM.Get().PageMargins);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().PageMargins);

					if ((idx = iniFileReaderWriter.FindFullKey("pdf.pageorientation", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "pdf.pageorientation", "PageOrientation", SyviZaSettings_VM.Get().PageOrientation);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().PageOrientation);

					if ((idx = iniFileReaderWriter.FindFullKey("pdf.papersize", 0)) < 0)
						iniFileReaderWriter.InsertLine(++lineNumber, "pdf.papersize", "PaperSize", SyviZaSettings_VM.Get().PaperSize);
					else
						iniFileReaderWriter.ModifyValue(idx, SyviZaSettings_VM.Get().PaperSize);

					if (insertSection)
						iniFileReaderWriter.InsertBlankLine(++lineNumber);
				}

				// Each AI section is gated by A4MLicense.CanUseAi; without that license every AI
				// section already in the file is left as it is.
				if (A4MLicense.CanUseAi)
				{   // [AiApiKeys]

					insertSection = false;

					// Walks the existing [AiApiKeys] entries so that new provider lines are placed
					// after the last contiguous one.
					if ((idx = iniFileReaderWriter.FindFullKey("aiapikeys", 0)) >= 0)
					{   // Section stub exists.
						idx++;

						while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
							iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
							iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
						{
							lineNumber = idx++;
						}
					}
					else
					{
						insertSection = true;
						iniFileReaderWriter.InsertBlankLine(++lineNumber);
						iniFileReaderWriter.InsertSectionLine(++lineNumber, "AiApiKeys");
					}

					// Snapshot keys to avoid InvalidOperationException
					var providers = SyviZaSettings_VM.Get().ProviderPasswords.Keys.ToList();

					// The loop runs over the snapshot list, so assigning into ApiKeyDictionary
					// inside it does not disturb the iteration.
					for (int i = 0; i < providers.Count; i++)
					{
						// Each provider id becomes the full key aiapikeys.<providerId>, and the
						// stored password text selects one of three outcomes below.
						string providerId = providers[i];
						// Silently ignore deprecated providers
						if (A4MAiData.Get().ApiKeyDictionary.ContainsKey(providerId))
						{	// Update Dictionary
							// info is the (Name, value) tuple held for the provider; its Name is
							// kept whenever the value part is replaced below.
							var info = A4MAiData.Get().ApiKeyDictionary[providerId];
							string pw = SyviZaSettings_VM.Get().ProviderPasswords[providerId];
							string sectionKey = "aiapikeys." + providerId;

							if (String.IsNullOrEmpty(pw))
							{
								// An empty password removes the key from the file entirely, rather
								// than marking it SKIP as the [App] keys do.
								iniFileReaderWriter.DeleteKey(sectionKey);
							}
							else if (pw == "(Available)")
							{   // Silent Mode
								// The "(Available)" marker is stored as-is in both
								// ApiKeyDictionary and the file, without passing through
								// StringEncryptDecrypt.
								A4MAiData.Get().ApiKeyDictionary[providerId] = (info.Name, "(Available)");
								if ((idx = iniFileReaderWriter.FindFullKey(sectionKey, 0)) < 0)
									iniFileReaderWriter.InsertLine(++lineNumber, sectionKey, info.Name, "(Available)");
								else
									iniFileReaderWriter.ModifyValue(idx, "(Available)", true);
							}
							else
							{
								// Any other password goes through StringEncryptDecrypt with true
								// as its first argument, and the returned Result is what both
								// ApiKeyDictionary and the file keep, so the password text from
								// ProviderPasswords is not written itself.
								var res = A4MQueryConsoleModel.Get(false).StringEncryptDecrypt(true, pw);
								// When ErrorCode is not 0 nothing is written: an existing line for
								// the provider keeps its old value and ApiKeyDictionary is not
								// changed.
								if (res.ErrorCode == 0)
								{
									string encryptedPw = res.Result;
									A4MAiData.Get().ApiKeyDictionary[providerId] = (info.Name, encryptedPw);
									if ((idx = iniFileReaderWriter.FindFullKey(sectionKey, 0)) < 0)
										iniFileReaderWriter.InsertLine(++lineNumber, sectionKey, info.Name, encryptedPw);
									else
										iniFileReaderWriter.ModifyValue(idx, encryptedPw, true);
								}
							}
						}
					}

					// Runs once, after every provider has been handled, so it sees [AiApiKeys]
					// with all of this pass's inserts, updates and deletions applied.
					iniFileReaderWriter.DeleteEmptyEntriesInSection("aiapikeys");

					if (insertSection)
						iniFileReaderWriter.InsertBlankLine(++lineNumber);
				}

				if (A4MLicense.CanUseAi)
				{   // [AiApiEndpoints]

					// The endpoint section is touched only when at least one endpoint is known;
					// with an empty EndpointDictionary no header is created and any existing lines
					// stay as they are.
					if (A4MAiData.Get().EndpointDictionary.Count > 0)
					{
						insertSection = false;

						if ((idx = iniFileReaderWriter.FindFullKey("aiapiendpoints", 0)) >= 0)
						{   // Section stub exists.
							idx++;

							while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
							{
								lineNumber = idx++;
							}
						}
						else
						{
							insertSection = true;
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
							iniFileReaderWriter.InsertSectionLine(++lineNumber, "AiApiEndpoints");
						}

						foreach (var entry in A4MAiData.Get().EndpointDictionary)
						{   // Update Dictionary
							var providerId = entry.Key;
							var endpoint = entry.Value;

							// Empty endpoints are skipped, not deleted, so a line already in the
							// file for that provider keeps its old value.
							if (!String.IsNullOrEmpty(endpoint))
							{
								// The provider's Name from ApiKeyDictionary goes into the
								// display-name slot of a new line; a provider with no entry there
								// falls back to its raw id.
								string comment = providerId;
								if (A4MAiData.Get().ApiKeyDictionary.TryGetValue(providerId, out var info))
									comment = info.Name;
								if ((idx = iniFileReaderWriter.FindFullKey("aiapiendpoints." + providerId, 0)) < 0)
									iniFileReaderWriter.InsertLine(++lineNumber, "aiapiendpoints." + providerId, comment, endpoint);
								else
									iniFileReaderWriter.ModifyValue(idx, endpoint, true);
							}
						}

						if (insertSection)
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
					}
				}


				if (A4MLicense.CanUseAi)
				{   // [AiProviderRegions]

					// [AiProviderRegions] repeats the endpoint logic for RegionDictionary: written
					// only when the dictionary has entries, empty regions skipped, display name
					// taken from ApiKeyDictionary when available.
					if (A4MAiData.Get().RegionDictionary.Count > 0)
					{
						insertSection = false;

						if ((idx = iniFileReaderWriter.FindFullKey("aiproviderregions", 0)) >= 0)
						{   // Section stub exists.
							idx++;

							while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
							{
								lineNumber = idx++;
							}
						}
						else
						{
							insertSection = true;
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
							iniFileReaderWriter.InsertSectionLine(++lineNumber, "AiProviderRegions");
						}

						foreach (var entry in A4MAiData.Get().RegionDictionary)
						{   // Update Dictionary
							var providerId = entry.Key;
							var region = entry.Value;

							if (!String.IsNullOrEmpty(region))
							{
								string comment = providerId;
								if (A4MAiData.Get().ApiKeyDictionary.TryGetValue(providerId, out var info))
									comment = info.Name;
								if ((idx = iniFileReaderWriter.FindFullKey("aiproviderregions." + providerId, 0)) < 0)
									iniFileReaderWriter.InsertLine(++lineNumber, "aiproviderregions." + providerId, comment, region);
								else
									iniFileReaderWriter.ModifyValue(idx, region, true);
							}
						}

						if (insertSection)
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
					}
				}

				if (A4MLicense.CanUseAi)
				{   // [AiProviderProjectIDs]

					// [AiProviderProjectIDs] follows the same rules, driven by
					// ProjectIdDictionary.
					if (A4MAiData.Get().ProjectIdDictionary.Count > 0)
					{
						insertSection = false;

						if ((idx = iniFileReaderWriter.FindFullKey("aiproviderprojectids", 0)) >= 0)
						{   // Section stub exists.
							idx++;

							while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
							{
								lineNumber = idx++;
							}
						}
						else
						{
							insertSection = true;
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
							iniFileReaderWriter.InsertSectionLine(++lineNumber, "AiProviderProjectIDs");
						}

						foreach (var entry in A4MAiData.Get().ProjectIdDictionary)
						{   // Update Dictionary
							var providerId = entry.Key;
							var projectId = entry.Value;

							if (!String.IsNullOrEmpty(projectId))
							{
								string comment = providerId;
								if (A4MAiData.Get().ApiKeyDictionary.TryGetValue(providerId, out var info))
									comment = info.Name;
								if ((idx = iniFileReaderWriter.FindFullKey("aiproviderprojectids." + providerId, 0)) < 0)
									iniFileReaderWriter.InsertLine(++lineNumber, "aiproviderprojectids." + providerId, comment, projectId);
								else
									iniFileReaderWriter.ModifyValue(idx, projectId, true);
							}
						}

						if (insertSection)
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
					}
				}

				if (A4MLicense.CanUseAi)
				{   // [AiProviderResourceNames]

					// [AiProviderResourceNames] follows the same rules, driven by
					// ResourceNameDictionary.
					if (A4MAiData.Get().ResourceNameDictionary.Count > 0)
					{
						insertSection = false;

						if ((idx = iniFileReaderWriter.FindFullKey("aiproviderresourcenames", 0)) >= 0)
						{   // Section stub exists.
							idx++;

							while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
							{
								lineNumber = idx++;
							}
						}
						else
						{
							insertSection = true;
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
							iniFileReaderWriter.InsertSectionLine(++lineNumber, "AiProviderResourceNames");
						}

						foreach (var entry in A4MAiData.Get().ResourceNameDictionary)
						{   // Update Dictionary
							var providerId = entry.Key;
							var resourceName = entry.Value;

							if (!String.IsNullOrEmpty(resourceName))
							{
								string comment = providerId;
								if (A4MAiData.Get().ApiKeyDictionary.TryGetValue(providerId, out var info))
									comment = info.Name;
								if ((idx = iniFileReaderWriter.FindFullKey("aiproviderresourcenames." + providerId, 0)) < 0)
									iniFileReaderWriter.InsertLine(++lineNumber, "aiproviderresourcenames." + providerId, comment, resourceName);
								else
									iniFileReaderWriter.ModifyValue(idx, resourceName, true);
							}
						}

						if (insertSection)
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
					}
				}

				if (A4MLicense.CanUseAi)
				{   // [AiProviderDeploymentNames]

					// [AiProviderDeploymentNames] follows the same rules, driven by
					// DeploymentNameDictionary.
					if (A4MAiData.Get().DeploymentNameDictionary.Count > 0)
					{
						insertSection = false;

						if ((idx = iniFileReaderWriter.FindFullKey("aiproviderdeploymentnames", 0)) >= 0)
						{   // Section stub exists.
							idx++;

							while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
							{
								lineNumber = idx++;
							}
						}
						else
						{
							insertSection = true;
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
							iniFileReaderWriter.InsertSectionLine(++lineNumber, "AiProviderDeploymentNames");
						}

						foreach (var entry in A4MAiData.Get().DeploymentNameDictionary)
						{   // Update Dictionary
							var providerId = entry.Key;
							var deploymentName = entry.Value;

							if (!String.IsNullOrEmpty(deploymentName))
							{
								string comment = providerId;
								if (A4MAiData.Get().ApiKeyDictionary.TryGetValue(providerId, out var info))
									comment = info.Name;
								if ((idx = iniFileReaderWriter.FindFullKey("aiproviderdeploymentnames." + providerId, 0)) < 0)
									iniFileReaderWriter.InsertLine(++lineNumber, "aiproviderdeploymentnames." + providerId, comment, deploymentName);
								else
									iniFileReaderWriter.ModifyValue(idx, deploymentName, true);
							}
						}

						if (insertSection)
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
					}
				}

				if (A4MLicense.CanUseAi)
				{   // [AiKeyFiles]

					// [AiKeyFiles] stores the paths from KeyFileDictionary under the same rules;
					// unlike the folder keys in [App], the paths are not wrapped by AddQuotes
					// before being stored.
					if (A4MAiData.Get().KeyFileDictionary.Count > 0)
					{
						insertSection = false;

						if ((idx = iniFileReaderWriter.FindFullKey("aikeyfiles", 0)) >= 0)
						{   // Section stub exists.
							idx++;

							while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
							{
								lineNumber = idx++;
							}
						}
						else
						{
							insertSection = true;
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
							iniFileReaderWriter.InsertSectionLine(++lineNumber, "AiKeyFiles");
						}

						foreach (var entry in A4MAiData.Get().KeyFileDictionary)
						{   // Update Dictionary
							var providerId = entry.Key;
							var keyFilePath = entry.Value;

							if (!String.IsNullOrEmpty(keyFilePath))
							{
								string comment = providerId;
								if (A4MAiData.Get().ApiKeyDictionary.TryGetValue(providerId, out var info))
									comment = info.Name;
								if ((idx = iniFileReaderWriter.FindFullKey("aikeyfiles." + providerId, 0)) < 0)
									iniFileReaderWriter.InsertLine(++lineNumber, "aikeyfiles." + providerId, comment, keyFilePath);
								else
									iniFileReaderWriter.ModifyValue(idx, keyFilePath, true);
							}
						}

						if (insertSection)
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
					}
				}

				if (A4MLicense.CanUseAi)
				{   // [AiContextLength]

					var aiInfo = A4MAiData.Get();

					// Remove context lengths no longer set for providers that require one
					foreach (var entry in A4MAiData.Get().ProviderInfoDictionary)
					{
						// Stale context lengths are removed first: for every provider whose info
						// sets RequiresContextLength but which has no entry in
						// ContextLengthDictionary, its aicontextlength key is deleted, even when
						// the section is not rewritten below.
						if (entry.Value.RequiresContextLength && !aiInfo.ContextLengthDictionary.ContainsKey(entry.Key))
						{
							string sectionKey = "aicontextlength." + entry.Key;
							iniFileReaderWriter.DeleteKey(sectionKey);
						}
					}

					// The section is written only when at least one context length is set; the
					// deletions above still happen when the dictionary is empty.
					if (aiInfo.ContextLengthDictionary.Count > 0)
					{
						insertSection = false;

						if ((idx = iniFileReaderWriter.FindFullKey("aicontextlength", 0)) >= 0)
						{   // Section stub exists.
							idx++;

							while (iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.BLANK &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.END &&
								iniFileReaderWriter.Lines[idx].lineType != LINE_TYPE.SECTION)
							{
								lineNumber = idx++;
							}
						}
						else
						{
							insertSection = true;
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
							iniFileReaderWriter.InsertSectionLine(++lineNumber, "AiContextLength");
						}

						// Unlike the other AI sections there is no empty check here: every entry
						// is written, its token count turned into text by ToString(), so 8192 is
						// stored as "8192".
						foreach (var entry in A4MAiData.Get().ContextLengthDictionary)
						{   // Update Dictionary
							var providerId = entry.Key;
							var tokens = entry.Value;

							string comment = providerId;
							if (aiInfo.ApiKeyDictionary.TryGetValue(providerId, out var info))
								comment = info.Name;

							if ((idx = iniFileReaderWriter.FindFullKey("aicontextlength." + providerId, 0)) < 0)
								iniFileReaderWriter.InsertLine(++lineNumber, "aicontextlength." + providerId, comment, tokens.ToString());
							else
								iniFileReaderWriter.ModifyValue(idx, tokens.ToString(), true);
						}

						if (insertSection)
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
					}
				}

				// The retired [Project] header and its LastProjectPath key are marked SKIP, not
				// deleted, and nothing new is written for them.
				if ((idx = iniFileReaderWriter.FindFullKey("project", 0)) >= 0)
					iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);

				if ((idx = iniFileReaderWriter.FindFullKey("project.lastprojectpath", 0)) >= 0)
					iniFileReaderWriter.ModifyType(idx, LINE_TYPE.SKIP);

				// Section stubs don't exist, so if we want to write them we have to check them in order or they will be out of order
				// and the next write will create duplicate sections all over again.
				insertSection = false;

				// Section [RecentProjects]
				if (recentProjectPaths != null)
				{
					// A null or empty list leaves any existing [RecentProjects] section untouched.
					int count = recentProjectPaths.Count;
					if (count > 0)
					{								
						if ((idx = iniFileReaderWriter.FindFullKey("recentprojects", 0)) >= 0)
						{   // Section stub exists.
							// For an existing section the cursor is set on the header itself with
							// no walk, so the new paths go directly under the header, ahead of any
							// lines already in the section.
							lineNumber = idx;
						}
						else
						{
							insertSection = true;
							// A new [RecentProjects] header goes in after the cursor left by the
							// last block that moved it.
							iniFileReaderWriter.InsertBlankLine(++lineNumber);
							iniFileReaderWriter.InsertSectionLine(++lineNumber, "RecentProjects");
						}

						// Paths are inserted in list order at successive lines: with the header at
						// 40 and three paths, they occupy 41, 42 and 43.
						for (int i = 0; i < count; i++)
						{
							string path = recentProjectPaths[i];
							// On a USB key each path is made relative to App.ProjectsFolderPath,
							// whereas ProjectsFolderPath in [App] was made relative to the
							// application's base directory.
							if (App.OnUsbKey)
								path = Helpers.GetRelativePath(App.ProjectsFolderPath, path, true);

							// InsertValueLine takes only the path, with no full key or display
							// name, unlike the keyed InsertLine calls used elsewhere.
							iniFileReaderWriter.InsertValueLine(++lineNumber, path);
						}
					}
				}

				// Only a section created just above gets a trailing blank line; insertSection was
				// reset before [RecentProjects], so a value left over from an AI block cannot
				// trigger it.
				if (insertSection)
					iniFileReaderWriter.InsertBlankLine(++lineNumber);

				// Most obsolete sections just get deleted...
				if (iniFileReaderWriter.FindFullKey("gui", 0) >= 0)
					iniFileReaderWriter.DeleteSection("gui");

				// Each obsolete section is checked with FindFullKey first, so DeleteSection is
				// called only when its header is present.
				if (iniFileReaderWriter.FindFullKey("splitter", 0) >= 0)
					iniFileReaderWriter.DeleteSection("splitter");

				if (iniFileReaderWriter.FindFullKey("ui-source", 0) >= 0)
					iniFileReaderWriter.DeleteSection("ui-source");

				if (iniFileReaderWriter.FindFullKey("ui-target", 0) >= 0)
					iniFileReaderWriter.DeleteSection("ui-target");

				// [RecentFiles] is dropped the same way; recent paths are written only to
				// [RecentProjects] above.
				if (iniFileReaderWriter.FindFullKey("recentfiles", 0) >= 0)
					iniFileReaderWriter.DeleteSection("recentfiles");
			}
			catch (Exception)
			{
			}
		}
#endregion
	}
}
