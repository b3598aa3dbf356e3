/*
 * Keeps one shared instance's lists of installable files (scripts, IMAP settings, OAuth tokens,
 * fields files, stemming, tokenization and search lists) and installs new files into place. Each
 * list is a dictionary from a file name to the name left once its compound extension is stripped.
 * Every Load method rebuilds one list through _LoadDictionary, which scans the folders for that
 * type and filters token files by their first characters, then raises the property change so bound
 * views refresh. InstallA4MFile copies a file, or hands stemming files to the query console, and
 * reloads the list for its type. The static helpers map mail formats and file names to types,
 * extensions, display names and file-dialog filters, mostly by case-sensitive suffix matching.
 */
using SyviZa;
using SyviZa.Model;
using SyviZa.ViewModel;
using MVVM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SyviZa.ViewModel
{
	/// <summary>
	/// Get hands out one shared instance, created on the first call and kept afterwards. The
	/// constructor is public, so an instance built directly has its own dictionaries, separate from
	/// the shared ones.
	/// </summary>
	public class A4MFileManager : Base_VM
	{
		/// <summary>
		/// GetA4MFileType never returns OAuthToken, the V6 members, StemmingFile, TokenizationFile,
		/// SearchListFile or the AI prompt types, so callers must pass those types explicitly
		/// wherever they are needed. The V6 members only select a signature-checked token listing
		/// in _LoadDictionary.
		/// </summary>
		public enum A4MFileType
		{
			None,
			FilterScript,
			ImapFile,
			ModifierScript,
			OAuthToken,
			GoogleOAuthToken,
			GoogleOAuthTokenV6,
			MicrosoftOAuthToken,
			MicrosoftOAuthTokenV6,
			FieldsFile,
			CsvFieldsFile,
			FreeformFieldsFile,
			HtmlFieldsFile,
			JsonFieldsFile,
			PdfFieldsFile,
			TextFieldsFile,
			TsvFieldsFile,
			XmlFieldsFile,
			AiFilterPromptFile,
			AiClassifyPromptFile,
			AiAnalyzePromptFile,
			StemmingFile,
			TokenizationFile,
			SearchListFile,
		};

		/// <summary>
		/// Extensions are matched with EndsWith on the whole name, so compound ones such as
		/// ".flt.py" tell apart files that share a final extension. ".auth" is a suffix of the
		/// Google, IMAP and Microsoft token extensions, so a search for it finds all three kinds.
		/// </summary>
		public static readonly string FilterScriptFileExt		= ".flt.py";
		public static readonly string ModifierScriptFileExt	= ".mod.py";
		public static readonly string CsvFieldsFileExt		= ".csv.ini";
		public static readonly string HtmlFieldsFileExt		= ".html.ini";
		public static readonly string JsonFieldsFileExt		= ".json.ini";
		public static readonly string PdfFieldsFileExt		= ".pdf.ini";
		public static readonly string TextFieldsFileExt		= ".txt.ini";
		public static readonly string TsvFieldsFileExt		= ".tsv.ini";
		public static readonly string XmlFieldsFileExt		= ".xml.ini";
		public static readonly string OAuthTokenFileExt		= ".auth";
		public static readonly string GoogleOAuthTokenFileExt	= ".Google.auth";
		public static readonly string IMAPOAuthTokenFileExt	= ".IMAP.auth";
		public static readonly string MicrosoftOAuthTokenFileExt = ".Microsoft.auth";
		public static readonly string AiFilterPromptFileExt	= ".filter.ai";
		public static readonly string AiClassifyPromptFileExt	= ".classify.ai";
		public static readonly string AiAnalyzePromptFileExt	= ".analyze.ai";
		public static readonly string StemmingFileExt		= ".stm";
		public static readonly string TokenizationFileExt		= ".tkn";
		public static readonly string SearchListFileExt		= ".txt";
		public static readonly string MarkdownFileExt			= ".md";
		public static readonly string PdfFileExt				= ".pdf";

		/// <summary>
		/// Stays null until the first call to Get.
		/// </summary>
		private static A4MFileManager _A4MFileManager = null;

		/// <summary>
		/// Creates the instance on the first call and returns that same object afterwards, so every
		/// caller of Get sees the same dictionaries and the same change notifications.
		/// </summary>
		public static A4MFileManager Get()
		{
			if (_A4MFileManager == null)
			{
				_A4MFileManager = new A4MFileManager();
			}

			return _A4MFileManager;
		}

		#region Member variables

		/// <summary>
		/// Every dictionary maps a file name with its extension (the key) to the display name left
		/// once the extension is stripped (the value). Each starts empty. After a Load call it
		/// holds a "(None)" entry first, followed by any files found. A load replaces the whole
		/// object rather than editing it.
		/// </summary>
		private Dictionary<string, string>	_sourceOAuthTokenFileDictionary	= new Dictionary<string, string>();
		/// <summary>
		/// Source and target token lists come from the same OAuthToken scan, but as separate
		/// objects, so a change to one leaves the other alone.
		/// </summary>
		private Dictionary<string, string>	_targetOAuthTokenFileDictionary	= new Dictionary<string, string>();

		private Dictionary<string, string>	_sourceImapFileDictionary			= new Dictionary<string, string>();
		private Dictionary<string, string>	_targetImapFileDictionary			= new Dictionary<string, string>();

		/// <summary>
		/// Filled only by LoadMicrosoftV6Dictionary and LoadGoogleV6Dictionary. These list token
		/// files that pass a first-characters check rather than every file in the folder.
		/// </summary>
		private Dictionary<string, string>	_sourceMicrosoftV6FileDictionary	= new Dictionary<string, string>();
		private Dictionary<string, string>	_sourceGoogleV6FileDictionary		= new Dictionary<string, string>();

		private Dictionary<string, string>	_filterScriptDictionary				= new Dictionary<string, string>();
		private Dictionary<string, string>	_modifierScriptDictionary			= new Dictionary<string, string>();

		/// <summary>
		/// One dictionary serves every fields format. Each load for a format replaces it, so it
		/// reflects only the format loaded last.
		/// </summary>
		private Dictionary<string, string>	_fieldsFileDictionary				= new Dictionary<string, string>();

		/// <summary>
		/// The stemming list is filled from App.UserDictionariesFolderPath and then
		/// App.DictionariesFolderPath. InstallA4MFile reloads it after a successful stemming
		/// import.
		/// </summary>
		private Dictionary<string, string>	_stemmingFileDictionary				= new Dictionary<string, string>();
		private Dictionary<string, string>	_tokenizationFileDictionary			= new Dictionary<string, string>();
		private Dictionary<string, string>	_searchListFileDictionary			= new Dictionary<string, string>();

		#endregion

		/// <summary>
		/// Starts with empty dictionaries; nothing is read from disk until a Load method runs.
		/// </summary>
		public A4MFileManager()
		{
		}

		#region Accessor functions

		/// <summary>
		/// Each setter notifies only when it is handed a different dictionary object. Filling or
		/// editing the current one in place raises nothing, which is why the Load methods notify on
		/// their own after swapping the field.
		/// </summary>
		public Dictionary<string, string> SourceOAuthTokenFileDictionary
		{
			get
			{
				return _sourceOAuthTokenFileDictionary;
			}
			set
			{
				if (_sourceOAuthTokenFileDictionary != value)
				{
					_sourceOAuthTokenFileDictionary = value;
					NotifyPropertyChanged("SourceOAuthTokenFileDictionary");
				}
			}
		}

		public Dictionary<string, string> TargetOAuthTokenFileDictionary
		{
			get
			{
				return _targetOAuthTokenFileDictionary;
			}
			set
			{
				if (_targetOAuthTokenFileDictionary != value)
				{
					_targetOAuthTokenFileDictionary = value;
					NotifyPropertyChanged("TargetOAuthTokenFileDictionary");
				}
			}
		}

		public Dictionary<string, string> SourceImapFileDictionary
		{
			get
			{
				return _sourceImapFileDictionary;
			}
			set
			{
				if (_sourceImapFileDictionary != value)
				{
					_sourceImapFileDictionary = value;
					NotifyPropertyChanged("SourceImapFileDictionary");
				}
			}
		}

		public Dictionary<string, string> SourceMicrosoftV6FileDictionary
		{
			get
			{
				return _sourceMicrosoftV6FileDictionary;
			}
			set
			{
				if (_sourceMicrosoftV6FileDictionary != value)
				{
					_sourceMicrosoftV6FileDictionary = value;
					NotifyPropertyChanged("SourceMicrosoftV6FileDictionary");
				}
			}
		}

		public Dictionary<string, string> SourceGoogleV6FileDictionary
		{
			get
			{
				return _sourceGoogleV6FileDictionary;
			}
			set
			{
				if (_sourceGoogleV6FileDictionary != value)
				{
					_sourceGoogleV6FileDictionary = value;
					NotifyPropertyChanged("SourceGoogleV6FileDictionary");
				}
			}
		}

		public Dictionary<string, string> TargetImapFileDictionary
		{
			get
			{
				return _targetImapFileDictionary;
			}
			set
			{
				if (_targetImapFileDictionary != value)
				{
					_targetImapFileDictionary = value;
					NotifyPropertyChanged("TargetImapFileDictionary");
				}
			}
		}

		public Dictionary<string, string> FilterScriptDictionary
		{
			get
			{
				return _filterScriptDictionary;
			}
			set
			{
				if (_filterScriptDictionary != value)
				{
					_filterScriptDictionary = value;
					NotifyPropertyChanged("FilterScriptDictionary");
				}
			}
		}

		public Dictionary<string, string> ModifierScriptDictionary
		{
			get
			{
				return _modifierScriptDictionary;
			}
			set
			{
				if (_modifierScriptDictionary != value)
				{
					_modifierScriptDictionary = value;
					NotifyPropertyChanged("ModifierScriptDictionary");
				}
			}
		}

		public Dictionary<string, string> FieldsFileDictionary
		{
			get
			{
				return _fieldsFileDictionary;
			}
			set
			{
				if (_fieldsFileDictionary != value)
				{
					_fieldsFileDictionary = value;
					NotifyPropertyChanged("FieldsFileDictionary");
				}
			}
		}

		public Dictionary<string, string> StemmingFileDictionary
		{
			get
			{
				return _stemmingFileDictionary;
			}
			set
			{
				if (_stemmingFileDictionary != value)
				{
					_stemmingFileDictionary = value;
					NotifyPropertyChanged("StemmingFileDictionary");
				}
			}
		}

		public Dictionary<string, string> TokenizationFileDictionary
		{
			get
			{
				return _tokenizationFileDictionary;
			}
			set
			{
				if (_tokenizationFileDictionary != value)
				{
					_tokenizationFileDictionary = value;
					NotifyPropertyChanged("TokenizationFileDictionary");
				}
			}
		}

		public Dictionary<string, string> SearchListFileDictionary
		{
			get
			{
				return _searchListFileDictionary;
			}
			set
			{
				if (_searchListFileDictionary != value)
				{
					_searchListFileDictionary = value;
					NotifyPropertyChanged("SearchListFileDictionary");
				}
			}
		}

		#endregion

		#region Public function

		/// <summary>
		/// Returns true only when the file was put in place and its list was reloaded. With
		/// a4MFileType left at None, the type comes from the source name's extension. Any name
		/// GetA4MFileType does not recognise, such as a search list's ".txt", stays None, so
		/// nothing is copied and false is returned.
		/// </summary>
		public bool InstallA4MFile(string srcFilePath, string dstFilePath, A4MFileType a4MFileType = A4MFileType.None)
		{
			bool ok = false;

			if (a4MFileType == A4MFileType.None)
			{
				a4MFileType = GetA4MFileType(srcFilePath);
			}

			// Stemming files ignore dstFilePath entirely. The query console must start (Run)
			// before ImportStemmingFile is tried, because && stops at the first false, and the
			// stemming list is reloaded only when both succeed.
			if (a4MFileType == A4MFileType.StemmingFile)
			{
				// Stemming files are installed through the query console.

				A4MQueryConsoleModel a4mQueryConsole = A4MQueryConsoleModel.Get(false);

				if (a4mQueryConsole.Run() && a4mQueryConsole.ImportStemmingFile(srcFilePath))
				{
					LoadStemmingFileDictionary();
					ok = true;
				}
			}
			else if (a4MFileType != A4MFileType.None)
			{
				try
				{
					// dstFilePath needs a folder part. For a bare name such as "a.flt.py",
					// GetDirectoryName gives an empty string, Directory.Exists reports false,
					// CreateDirectory throws, and the catch turns that into false.
					string dstFileFolderPath = Path.GetDirectoryName(dstFilePath);

					if (!Directory.Exists(dstFileFolderPath))
					{
						Directory.CreateDirectory(dstFileFolderPath);
					}

					// Overwrites any file already at dstFilePath.
					File.Copy(srcFilePath, dstFilePath, true);

					// Reloads only the lists tied to the type. Google and Microsoft token types
					// are copied but reload nothing. If a reload throws, the result is still false
					// even though the copy has already happened.
					switch (a4MFileType)
					{
						case A4MFileType.FilterScript		: LoadFilterScriptDictionary();
																	break;
						// IMAP and OAuth token files feed both a source and a target list, so both
						// are rebuilt from the same folder.
						case A4MFileType.ImapFile			: LoadSourceImapFileDictionary();
																	LoadTargetImapFileDictionary();
																	break;
						case A4MFileType.ModifierScript	: LoadModifierScriptDictionary();
																	break;
						case A4MFileType.OAuthToken		: LoadSourceOAuthTokenDictionary();
																	LoadTargetOAuthTokenDictionary();
																	break;
						case A4MFileType.CsvFieldsFile		:
						case A4MFileType.HtmlFieldsFile	:
						case A4MFileType.JsonFieldsFile	:
						case A4MFileType.PdfFieldsFile		:
						case A4MFileType.TextFieldsFile	:
						case A4MFileType.TsvFieldsFile		:
						case A4MFileType.XmlFieldsFile		:
																	_LoadFieldsFileDictionary(a4MFileType);
																	break;
						case A4MFileType.TokenizationFile	: LoadTokenizationFileDictionary();
																	break;
						case A4MFileType.SearchListFile	: LoadSearchListFileDictionary();
																	break;
					}

					// Set only after the copy and the reload both finish. Any exception skips it,
					// and the empty catch below drops the error, so callers see only false.
					ok = true;
				}
				catch (Exception)
				{
				}
			}

			return ok;
		}

		/// <summary>
		/// Each Load method rebuilds its field through _LoadDictionary by ref, then notifies under
		/// the property's name, because that assignment bypasses the setter.
		/// </summary>
		public void LoadSourceOAuthTokenDictionary()
		{
			_LoadDictionary(ref _sourceOAuthTokenFileDictionary, A4MFileType.OAuthToken);
			NotifyPropertyChanged("SourceOAuthTokenFileDictionary");
		}

		public void LoadTargetOAuthTokenDictionary()
		{
			// Uses the same folder and extension as the source list, so both lists hold equal
			// contents right after a reload.
			_LoadDictionary(ref _targetOAuthTokenFileDictionary, A4MFileType.OAuthToken);
			NotifyPropertyChanged("TargetOAuthTokenFileDictionary");
		}

		public void LoadSourceImapFileDictionary()
		{
			_LoadDictionary(ref _sourceImapFileDictionary, A4MFileType.ImapFile);
			NotifyPropertyChanged("SourceImapFileDictionary");
		}

		/// <summary>
		/// Looks up keys, so the argument must be the file name with its extension, not the display
		/// name. Before LoadSourceImapFileDictionary runs, the dictionary is empty and this returns
		/// false. After any load, "(None)" is always a key.
		/// </summary>
		public bool CheckIfImapFileExists(string imapFile)
		{
			return _sourceImapFileDictionary.ContainsKey(imapFile);
		}

		public void LoadTargetImapFileDictionary()
		{
			_LoadDictionary(ref _targetImapFileDictionary, A4MFileType.ImapFile);
			NotifyPropertyChanged("TargetImapFileDictionary");
		}

		/// <summary>
		/// Lists .Microsoft.auth files in the token folder that begin with "{6}", or all of them
		/// when the settings are in app-only mode.
		/// </summary>
		public void LoadMicrosoftV6Dictionary()
		{
			_LoadDictionary(ref _sourceMicrosoftV6FileDictionary, A4MFileType.MicrosoftOAuthTokenV6);
			NotifyPropertyChanged("SourceMicrosoftV6FileDictionary");
		}

		/// <summary>
		/// Same key rule as CheckIfImapFileExists, checked against the last Microsoft V6 listing.
		/// </summary>
		public bool CheckIfMicrosoftV6FileExists(string microsoftV6File)
		{
			return _sourceMicrosoftV6FileDictionary.ContainsKey(microsoftV6File);
		}

		/// <summary>
		/// Lists .Google.auth files that begin with "{6}", then .IMAP.auth files that begin with
		/// "{G}" and whose display name is not already listed.
		/// </summary>
		public void LoadGoogleV6Dictionary()
		{
			_LoadDictionary(ref _sourceGoogleV6FileDictionary, A4MFileType.GoogleOAuthTokenV6);
			NotifyPropertyChanged("SourceGoogleV6FileDictionary");
		}

		public bool CheckIfGoogleV6FileExists(string googleV6File)
		{
			return _sourceGoogleV6FileDictionary.ContainsKey(googleV6File);
		}

		public void LoadFilterScriptDictionary()
		{
			_LoadDictionary(ref _filterScriptDictionary, A4MFileType.FilterScript);
			NotifyPropertyChanged("FilterScriptDictionary");
		}

		public void LoadModifierScriptDictionary()
		{
			_LoadDictionary(ref _modifierScriptDictionary, A4MFileType.ModifierScript);
			NotifyPropertyChanged("ModifierScriptDictionary");
		}

		/// <summary>
		/// Gmail and Microsoft365 map to token types, and formats without a case map to None.
		/// _LoadDictionary returns at once for those, leaving the current fields list as it is, yet
		/// a change is still announced.
		/// </summary>
		public void LoadFieldsFileDictionary(MailFormat mailFormat)
		{
			A4MFileType a4MFileType = GetA4MFileTypeFromMailFormat(mailFormat);
			_LoadFieldsFileDictionary(a4MFileType);
		}

		/// <summary>
		/// Also reached from InstallA4MFile with the installed file's fields type, so installing a
		/// CSV fields file switches the shared list to CSV files.
		/// </summary>
		private void _LoadFieldsFileDictionary(A4MFileType a4MFileType)
		{
			_LoadDictionary(ref _fieldsFileDictionary, a4MFileType);
			NotifyPropertyChanged("FieldsFileDictionary");
		}

		public void LoadStemmingFileDictionary()
		{
			_LoadDictionary(ref _stemmingFileDictionary, A4MFileType.StemmingFile);
			NotifyPropertyChanged("StemmingFileDictionary");
		}

		public void LoadTokenizationFileDictionary()
		{
			_LoadDictionary(ref _tokenizationFileDictionary, A4MFileType.TokenizationFile);
			NotifyPropertyChanged("TokenizationFileDictionary");
		}

		public void LoadSearchListFileDictionary()
		{
			_LoadDictionary(ref _searchListFileDictionary, A4MFileType.SearchListFile);
			NotifyPropertyChanged("SearchListFileDictionary");
		}

		/// <summary>
		/// Formats with no case give None. Gmail and Microsoft365 give token types, not fields
		/// types.
		/// </summary>
		public static A4MFileType GetA4MFileTypeFromMailFormat(MailFormat mailFormat)
		{
			A4MFileType a4MFileType = A4MFileType.None;

			switch (mailFormat)
			{
				case MailFormat.Gmail			: a4MFileType = A4MFileType.GoogleOAuthToken; break;
				case MailFormat.CSV				:
				case MailFormat.CsvExcel		: a4MFileType = A4MFileType.CsvFieldsFile; break;
				case MailFormat.HTML			: a4MFileType = A4MFileType.HtmlFieldsFile; break;
				case MailFormat.JSON			: a4MFileType = A4MFileType.JsonFieldsFile; break;
				case MailFormat.Microsoft365	: a4MFileType = A4MFileType.MicrosoftOAuthToken; break;
				case MailFormat.PDF				: a4MFileType = A4MFileType.PdfFieldsFile; break;
				case MailFormat.PlainText		: a4MFileType = A4MFileType.TextFieldsFile; break;
				case MailFormat.TSV				:
				case MailFormat.TsvExcel		: a4MFileType = A4MFileType.TsvFieldsFile; break;
				case MailFormat.XML				: a4MFileType = A4MFileType.XmlFieldsFile; break;
			}

			return a4MFileType;
		}

		/// <summary>
		/// Checks only the Google and Microsoft suffixes; an ".IMAP.auth" or plain ".auth" name
		/// gives None.
		/// </summary>
		public static A4MFileType GetOAuthTokenType(string fullFilename)
		{
			A4MFileType				a4MFileType		= A4MFileType.None;

			if (fullFilename.EndsWith(GoogleOAuthTokenFileExt))
			{
				a4MFileType								= A4MFileType.GoogleOAuthToken;
			}
			else if (fullFilename.EndsWith(MicrosoftOAuthTokenFileExt))
			{
				a4MFileType								= A4MFileType.MicrosoftOAuthToken;
			}

			return a4MFileType;
		}

		/// <summary>
		/// Appends the format's fields extension unless the file-name part already ends with it.
		/// For example, CSV with "templates\orders" gives "templates\orders.csv.ini", while
		/// "orders.csv.ini" comes back unchanged. Formats without a case, such as Gmail, return the
		/// input as is.
		/// </summary>
		public static string CompleteFieldsFileName(MailFormat mailFormat, string fieldFileName)
		{
			switch (mailFormat)
			{
				case MailFormat.CSV	:
				case MailFormat.CsvExcel		: if (!Path.GetFileName(fieldFileName).EndsWith(CsvFieldsFileExt))	{ fieldFileName += CsvFieldsFileExt; } break;
				case MailFormat.HTML			: if (!Path.GetFileName(fieldFileName).EndsWith(HtmlFieldsFileExt))	{ fieldFileName += HtmlFieldsFileExt; } break;
				case MailFormat.JSON			: if (!Path.GetFileName(fieldFileName).EndsWith(JsonFieldsFileExt))	{ fieldFileName += JsonFieldsFileExt; } break;
				case MailFormat.PDF				: if (!Path.GetFileName(fieldFileName).EndsWith(PdfFieldsFileExt))	{ fieldFileName += PdfFieldsFileExt; } break;
				case MailFormat.PlainText		: if (!Path.GetFileName(fieldFileName).EndsWith(TextFieldsFileExt))	{ fieldFileName += TextFieldsFileExt; } break;
				case MailFormat.TSV				:
				case MailFormat.TsvExcel		: if (!Path.GetFileName(fieldFileName).EndsWith(TsvFieldsFileExt))	{ fieldFileName += TsvFieldsFileExt; } break;
				case MailFormat.XML				: if (!Path.GetFileName(fieldFileName).EndsWith(XmlFieldsFileExt))	{ fieldFileName += XmlFieldsFileExt; } break;
			}

			return fieldFileName;
		}

		/// <summary>
		/// Builds a file-dialog filter of description and pattern pairs joined by '|'. The stemming
		/// filter holds two pairs, so the dialog offers both .txt and .stm. Any type without a
		/// case, including None and the V6 types, falls back to all files.
		/// </summary>
		public string GetFilter(A4MFileType a4MFileType)
		{
			string filter = string.Empty;

			switch (a4MFileType)
			{
				case A4MFileType.FilterScript				: filter = "Filter Script (*" + FilterScriptFileExt + ") | *" + FilterScriptFileExt; break;
				case A4MFileType.ModifierScript			: filter = "Modifier Script (*" + ModifierScriptFileExt + ") | *" + ModifierScriptFileExt; break;
				case A4MFileType.OAuthToken				: filter = "Token File (*" + OAuthTokenFileExt + ") | *" + OAuthTokenFileExt; break;
				case A4MFileType.GoogleOAuthToken			: filter = "Token File (*" + GoogleOAuthTokenFileExt + ") | *" + GoogleOAuthTokenFileExt; break;
				case A4MFileType.MicrosoftOAuthToken		: filter = "Token File (*" + MicrosoftOAuthTokenFileExt + ") | *" + MicrosoftOAuthTokenFileExt; break;
				case A4MFileType.ImapFile					: filter = "IMAP Settings (*" + App.ImapIniExt + ") | *" + App.ImapIniExt; break;
				case A4MFileType.CsvFieldsFile			: filter = "CSV Settings (*" + CsvFieldsFileExt + ") | *" + CsvFieldsFileExt; break;
				case A4MFileType.HtmlFieldsFile			: filter = "Html Settings (*" + HtmlFieldsFileExt + ") | *" + HtmlFieldsFileExt; break;
				case A4MFileType.JsonFieldsFile			: filter = "JSON Settings (*" + JsonFieldsFileExt + ") | *" + JsonFieldsFileExt; break;
				case A4MFileType.PdfFieldsFile			: filter = "PDF Settings (*" + PdfFieldsFileExt + ") | *" + PdfFieldsFileExt; break;
				case A4MFileType.TextFieldsFile			: filter = "Text Settings (*" + TextFieldsFileExt + ") | *" + TextFieldsFileExt; break;
				case A4MFileType.TsvFieldsFile			: filter = "TSV Settings (*" + TsvFieldsFileExt + ") | *" + TsvFieldsFileExt; break;
				case A4MFileType.XmlFieldsFile			: filter = "XML Settings (*" + XmlFieldsFileExt + ") | *" + XmlFieldsFileExt; break;
				case A4MFileType.AiFilterPromptFile		: filter = "Filter prompts (*" + AiFilterPromptFileExt + ") | *" + AiFilterPromptFileExt; break;
				case A4MFileType.AiClassifyPromptFile	: filter = "Classify prompts (*" + AiClassifyPromptFileExt + ") | *" + AiClassifyPromptFileExt; break;
				case A4MFileType.AiAnalyzePromptFile	: filter = "Analyze prompts (*" + AiAnalyzePromptFileExt + ") | *" + AiAnalyzePromptFileExt; break;
				case A4MFileType.StemmingFile				: filter = "Lemmatization File (*.txt) | *.txt|Stemming Dictionary (*.stm) | *.stm"; break;
				case A4MFileType.TokenizationFile		: filter = "Tokenization File (*.tkn) | *.tkn"; break;
				case A4MFileType.SearchListFile			: filter = "Search List File (*.txt) | *.txt"; break;
				default											: filter = "All Files (*.*) | *.*"; break;
			}

			return filter;
		}

		#endregion

		#region Private functions

		/// <summary>
		/// Rebuilds one list in four steps. First it picks a folder, an extension and the two
		/// "(None)" labels. Next it scans that user folder, then scans a second, type-specific
		/// source. Last it relabels "(None)" when nothing was found. Types that reach the early
		/// return leave the caller's dictionary untouched. An exception inside a scan ends that
		/// scan but keeps the entries added so far.
		/// </summary>
		private void _LoadDictionary(ref Dictionary<string, string> dictionary, A4MFileType a4MFileType)
		{
			string				searchFolderPath;
			string				searchFileExt;
			string				noneFilename;
			string				defaultFilename;

			// noneFilename becomes the "(None)" value when files were found, and defaultFilename
			// when none were. Only the fields types differ: a fields list with files reads
			// "(Default)", and an empty one reads "(None)".
			switch (a4MFileType)
			{
				case A4MFileType.FilterScript:			searchFolderPath		= App.UserScriptsFolderPath;
																searchFileExt			= FilterScriptFileExt;
																noneFilename			= "(None)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.ModifierScript:			searchFolderPath		= App.UserScriptsFolderPath;
																searchFileExt			= ModifierScriptFileExt;
																noneFilename			= "(None)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.OAuthToken:				searchFolderPath		= App.OAuthTokensFolderPath;
																searchFileExt			= OAuthTokenFileExt;
																noneFilename			= "(None)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.MicrosoftOAuthTokenV6:	searchFolderPath		= App.OAuthTokensFolderPath;
																searchFileExt			= MicrosoftOAuthTokenFileExt;
																noneFilename			= "(None)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.GoogleOAuthTokenV6:		searchFolderPath		= App.OAuthTokensFolderPath;
																// The Google V6 branch below names its own
																// extensions, so searchFileExt is not used for this
																// type.
																searchFileExt			= null;
																noneFilename			= "(None)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.ImapFile:					searchFolderPath		= App.ImapFilesFolderPath;
																searchFileExt			= App.ImapIniExt;
																noneFilename			= "(None)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.CsvFieldsFile:			searchFolderPath		= Path.Combine(App.UserTemplatesFolderPath, App.FieldsFolderName);
																searchFileExt			= CsvFieldsFileExt;
																noneFilename			= "(Default)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.HtmlFieldsFile:			searchFolderPath		= Path.Combine(App.UserTemplatesFolderPath, App.FieldsFolderName);
																searchFileExt			= HtmlFieldsFileExt;
																noneFilename			= "(Default)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.JsonFieldsFile:			searchFolderPath		= Path.Combine(App.UserTemplatesFolderPath, App.FieldsFolderName);
																searchFileExt			= JsonFieldsFileExt;
																noneFilename			= "(Default)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.PdfFieldsFile:			searchFolderPath		= Path.Combine(App.UserTemplatesFolderPath, App.FieldsFolderName);
																searchFileExt			= PdfFieldsFileExt;
																noneFilename			= "(Default)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.TextFieldsFile:			searchFolderPath		= Path.Combine(App.UserTemplatesFolderPath, App.FieldsFolderName);
																searchFileExt			= TextFieldsFileExt;
																noneFilename			= "(Default)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.TsvFieldsFile:			searchFolderPath		= Path.Combine(App.UserTemplatesFolderPath, App.FieldsFolderName);
																searchFileExt			= TsvFieldsFileExt;
																noneFilename			= "(Default)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.XmlFieldsFile:			searchFolderPath		= Path.Combine(App.UserTemplatesFolderPath, App.FieldsFolderName);
																searchFileExt			= XmlFieldsFileExt;
																noneFilename			= "(Default)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.StemmingFile:			searchFolderPath		= App.UserDictionariesFolderPath;
																searchFileExt			= StemmingFileExt;
																noneFilename			= "(None)";
																defaultFilename		= "(None)";
																break;
				// A null first folder skips the first scan, so tokenization and search-list files
				// come only from their App folders further down.
				case A4MFileType.TokenizationFile:		searchFolderPath		= null;
																searchFileExt			= TokenizationFileExt;
																noneFilename			= "(None)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.SearchListFile:			searchFolderPath		= null;
																searchFileExt			= SearchListFileExt;
																noneFilename			= "(None)";
																defaultFilename		= "(None)";
																break;
				case A4MFileType.GoogleOAuthToken		:
				case A4MFileType.MicrosoftOAuthToken	:
				case A4MFileType.FieldsFile			:
				case A4MFileType.FreeformFieldsFile	:
				case A4MFileType.AiFilterPromptFile		:
				case A4MFileType.AiClassifyPromptFile	:
				case A4MFileType.AiAnalyzePromptFile	:
				default:								return;
			}

			// "(None)" goes in first, so every rebuilt list has a no-choice entry even when every
			// scan fails.
			dictionary = new Dictionary<string, string>() { { "(None)", noneFilename } };
			string[]				files;
			string				file;
			string				personalityName = "";

			// The V6 types are left out here because their own branches scan the token folder with
			// signature checks.
			if (searchFolderPath != null && a4MFileType != A4MFileType.MicrosoftOAuthTokenV6 && a4MFileType != A4MFileType.GoogleOAuthTokenV6)
			{
				// A missing user folder is created and, being empty, is not scanned.
				// CreateDirectory sits outside the try, so its exceptions reach the caller.
				if (!Directory.Exists(searchFolderPath))
				{
					Directory.CreateDirectory(searchFolderPath);
				}
				else
				{
					try
					{
						// A name that ends in no known extension yields an empty display name and
						// is skipped. For example, a plain "x.auth" found by the OAuthToken search
						// is dropped, leaving only Google, IMAP and Microsoft token files.
						files = Directory.GetFiles(searchFolderPath, "*" + searchFileExt);

						foreach (string fullFilename in files)
						{
							if ((personalityName = ExtractA4MFileNameWithoutExtension(fullFilename)) != string.Empty)
							{
								// Non-token types always pass. Token files are all kept in
								// app-only mode; otherwise a file whose first four characters are
								// a double quote followed by "{6}" is left out.
								if (a4MFileType != A4MFileType.OAuthToken || SyviZaSettings_VM.Get().Microsoft365_AppOnlyMode || !IsFakeOAuthTokenV6(fullFilename))
								{
									file = Path.GetFileName(fullFilename);
									// Add throws on a repeated key, but the file names from one
									// folder are distinct.
									dictionary.Add(file, personalityName);
								}
							}
						}
					}
					catch (Exception)
					{
					}
				}
			}

			if (a4MFileType == A4MFileType.MicrosoftOAuthTokenV6)
			{
				try
				{
					files = Directory.Exists(App.OAuthTokensFolderPath) ?
								Directory.GetFiles(App.OAuthTokensFolderPath, "*" + searchFileExt) :
								new string[] { };
					// Outside app-only mode, only files whose first three characters are "{6}" are
					// listed. A file shorter than three characters fails the check, and one that
					// cannot be opened throws and ends the loop.
					char[] signature = new char[] { '{', '6', '}' };

					foreach (string fullFilename in files)
					{
						if (SyviZaSettings_VM.Get().Microsoft365_AppOnlyMode || _IsValidFileSignature(fullFilename, new List<char[]>() { signature }))
						{
							if ((personalityName = ExtractA4MFileNameWithoutExtension(fullFilename)) != string.Empty)
							{
								file = Path.GetFileName(fullFilename);
								dictionary.Add(file, personalityName);
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
			else if (a4MFileType == A4MFileType.GoogleOAuthTokenV6)
			{
				try
				{
					// Google token files are listed only when they begin with "{6}"; app-only mode
					// has no effect on this branch.
					files = Directory.Exists(App.OAuthTokensFolderPath) ?
								Directory.GetFiles(App.OAuthTokensFolderPath, "*" + GoogleOAuthTokenFileExt) :
								new string[] { };
					char[] api6Signature = new char[] { '{', '6', '}' };

					foreach (string fullFilename in files)
					{
						if (_IsValidFileSignature(fullFilename, new List<char[]>() { api6Signature }))
						{
							if ((personalityName = ExtractA4MFileNameWithoutExtension(fullFilename)) != string.Empty)
							{
								file = Path.GetFileName(fullFilename);
								dictionary.Add(file, personalityName);
							}
						}
					}

					// IMAP token files come second and are added only when no entry already has
					// the same display name. So "work.Google.auth" and "work.IMAP.auth" yield just
					// the Google entry.
					files = Directory.Exists(App.OAuthTokensFolderPath)
								? Directory.GetFiles(App.OAuthTokensFolderPath, "*" + IMAPOAuthTokenFileExt) :
								new string[] {};
					List<char[]> apiGSignatures = new List<char[]> { new char[] { '{', 'G', '}' } };

					foreach (string fullFilename in files)
					{
						if (_IsValidFileSignature(fullFilename, apiGSignatures))
						{
							if ((personalityName = ExtractA4MFileNameWithoutExtension(fullFilename)) != string.Empty)
							{
								file = Path.GetFileName(fullFilename);

								if (!dictionary.ContainsValue(personalityName))
								{
									dictionary.Add(file, personalityName);
								}
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
			else if (a4MFileType == A4MFileType.FilterScript || a4MFileType == A4MFileType.ModifierScript)
			{
				try
				{					
					// Built-in scripts from App.ScriptsFolderPath come after the user's own. One
					// whose display name is already listed is skipped, so a same-named user script
					// keeps its place, and skipping by value also keeps Add from meeting a
					// repeated key.
					files = Directory.Exists(App.ScriptsFolderPath) ?
										Directory.GetFiles(App.ScriptsFolderPath, "*" + searchFileExt) :
										new string[] { };

					foreach (string fullFilename in files)
					{
						personalityName = ExtractA4MFileNameWithoutExtension(fullFilename);

						if (personalityName != String.Empty && !dictionary.ContainsValue(personalityName))
						{
							file = Path.GetFileName(fullFilename);
							dictionary.Add(file, personalityName);
						}
					}
				}
				catch (Exception)
				{
				}
			}
			else if (a4MFileType == A4MFileType.CsvFieldsFile    ||
						a4MFileType == A4MFileType.HtmlFieldsFile   ||
						a4MFileType == A4MFileType.JsonFieldsFile   ||
						a4MFileType == A4MFileType.PdfFieldsFile    ||
						a4MFileType == A4MFileType.TextFieldsFile   ||
						a4MFileType == A4MFileType.TsvFieldsFile    ||
						a4MFileType == A4MFileType.XmlFieldsFile)
			{
				try
				{
					// Same rule for the shared fields folder: a user fields file hides a shared
					// one with the same name.
					string templatesFieldsFolderPath = Path.Combine(App.TemplatesFolderPath, App.FieldsFolderName);

					files = Directory.Exists(templatesFieldsFolderPath) ? Directory.GetFiles(templatesFieldsFolderPath, "*" + searchFileExt) : new string[] { };

					foreach (string fullFilename in files)
					{
						personalityName = ExtractA4MFileNameWithoutExtension(fullFilename);

						if (personalityName != String.Empty && !dictionary.ContainsValue(personalityName))
						{
							file = Path.GetFileName(fullFilename);
							dictionary.Add(file, personalityName);
						}
					}
				}
				catch (Exception)
				{
				}
			}
			else
			{
				if (a4MFileType == A4MFileType.StemmingFile)
				{
					try
					{
						// Same rule for the shared dictionaries folder: a user stemming file hides
						// a shared one with the same name.
						files = Directory.Exists(App.DictionariesFolderPath) ? Directory.GetFiles(App.DictionariesFolderPath, "*" + searchFileExt) : new string[] { };

						foreach (string fullFilename in files)
						{
							personalityName = ExtractA4MFileNameWithoutExtension(fullFilename);

							if (personalityName != String.Empty && !dictionary.ContainsValue(personalityName))
							{
								file = Path.GetFileName(fullFilename);
								dictionary.Add(file, personalityName);
							}
						}
					}
					catch (Exception)
					{
					}
				}
				else if (a4MFileType == A4MFileType.TokenizationFile)
				{
					try
					{
						// Tokenization and search-list files come from a single folder each, so no
						// duplicate check is made before Add.
						files = Directory.Exists(App.TokenizationFolderPath) ? Directory.GetFiles(App.TokenizationFolderPath, "*" + searchFileExt) : new string[] { };

						foreach (string fullFilename in files)
						{
							if ((personalityName = ExtractA4MFileNameWithoutExtension(fullFilename)) != string.Empty)
							{
								file = Path.GetFileName(fullFilename);
								dictionary.Add(file, personalityName);
							}
						}
					}
					catch (Exception)
					{
					}
				}
				else if (a4MFileType == A4MFileType.SearchListFile)
				{
					try
					{
						files = Directory.Exists(App.SearchListsFolderPath) ? Directory.GetFiles(App.SearchListsFolderPath, "*" + searchFileExt) : new string[] { };

						foreach (string fullFilename in files)
						{
							if ((personalityName = ExtractA4MFileNameWithoutExtension(fullFilename)) != string.Empty)
							{
								file = Path.GetFileName(fullFilename);
								dictionary.Add(file, personalityName);
							}
						}
					}
					catch (Exception)
					{
					}
				}
			}

			// Only "(None)" is present when no file was found, and its label then switches to
			// defaultFilename. For example, an empty CSV fields list shows "(None)" instead of
			// "(Default)".
			if (dictionary.Count == 1)
			{
				dictionary["(None)"] = defaultFilename;
			}
		}

		/// <summary>
		/// Compares the first three decoded characters against each candidate. The reader skips a
		/// leading byte order mark, so a BOM-prefixed "{6}" still matches. Files under three
		/// characters give false. Errors from opening the file are not caught here and go to the
		/// caller.
		/// </summary>
		private static bool _IsValidFileSignature(string filePath, IEnumerable<char[]> signatureList)
		{
			using (StreamReader sr = new StreamReader(filePath, new UTF8Encoding(false)))
			{
				char[] signature = new char[3];

				if (sr.Read(signature, 0, 3) < 3)
				{
					return false;
				}

				foreach (char[] listedSignature in signatureList)
				{
					if (signature[0] == listedSignature[0] &&
						signature[1] == listedSignature[1] &&
						signature[2] == listedSignature[2])
					{
						return true;
					}
				}

				return false;
			}
		}
		/// <summary>
		/// A missing file gives false before any read is tried; only "{6}" counts as a match.
		/// </summary>
		public static bool IsValidMicrosoftOAuthTokenV6(string filePath)
		{
			if (!File.Exists(filePath))
			{
				return false;
			}

			return _IsValidFileSignature(filePath, new List<char[]>() { new char[] { '{', '6', '}' } });
		}

		/// <summary>
		/// Accepts either "{6}" or "{G}", so an IMAP-style token also passes here.
		/// LoadGoogleV6Dictionary instead checks each suffix against its own single signature.
		/// </summary>
		public static bool IsValidGoogleOAuthTokenV6(string filePath)
		{
			if (!File.Exists(filePath))
			{
				return false;
			}

			return _IsValidFileSignature(filePath, new List<char[]>() { new char[] { '{', '6', '}' }, new char[] { '{', 'G', '}' } });
		}

		/// <summary>
		/// Reads four characters and returns true only for a double quote followed by "{6}". A file
		/// starting with "{6}" itself is not matched, and files under four characters give false.
		/// </summary>
		public static bool IsFakeOAuthTokenV6(string filePath)
		{
			if (!File.Exists(filePath))
			{
				return false;
			}

			using (StreamReader sr = new StreamReader(filePath, new UTF8Encoding(false)))
			{
				char[] signature = new char[4];

				if (sr.Read(signature, 0, 4) < 4)
				{
					return false;
				}

				return signature[0] == '"' && signature[1] == '{' && signature[2] == '6' && signature[3] == '}';
			}
		}

		/// <summary>
		/// Tests the suffix on the full path but strips the extension from the file-name part,
		/// using the first extension in the list that matches. A name that matches none gives an
		/// empty string, which callers treat as skip. Replace removes the extension wherever it
		/// occurs in the name, not only at the end. Matching is case-sensitive.
		/// </summary>
		public static string ExtractA4MFileNameWithoutExtension(string filePath)
		{
			string				personalityName = "";

			if (filePath.EndsWith(GoogleOAuthTokenFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(GoogleOAuthTokenFileExt, "");
			}
			else if (filePath.EndsWith(IMAPOAuthTokenFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(IMAPOAuthTokenFileExt, "");
			}
			else if (filePath.EndsWith(MicrosoftOAuthTokenFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(MicrosoftOAuthTokenFileExt, "");
			}
			else if (filePath.EndsWith(App.ImapIniExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(App.ImapIniExt, "");
			}
			else if (filePath.EndsWith(FilterScriptFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(FilterScriptFileExt, "");
			}
			else if (filePath.EndsWith(ModifierScriptFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(ModifierScriptFileExt, "");
			}
			else if (filePath.EndsWith(CsvFieldsFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(CsvFieldsFileExt, "");
			}
			else if (filePath.EndsWith(HtmlFieldsFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(HtmlFieldsFileExt, "");
			}
			else if (filePath.EndsWith(JsonFieldsFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(JsonFieldsFileExt, "");
			}
			else if (filePath.EndsWith(PdfFieldsFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(PdfFieldsFileExt, "");
			}
			else if (filePath.EndsWith(TextFieldsFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(TextFieldsFileExt, "");
			}
			else if (filePath.EndsWith(TsvFieldsFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(TsvFieldsFileExt, "");
			}
			else if (filePath.EndsWith(XmlFieldsFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(XmlFieldsFileExt, "");
			}
			else if (filePath.EndsWith(StemmingFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(StemmingFileExt, "");
			}
			else if (filePath.EndsWith(TokenizationFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(TokenizationFileExt, "");
			}
			else if (filePath.EndsWith(SearchListFileExt))
			{
				personalityName = Path.GetFileName(filePath).Replace(SearchListFileExt, "");
			}

			return personalityName;
		}

		/// <summary>
		/// Suffixes are checked in order and the first match wins. IMAP token, stemming,
		/// tokenization, search-list and prompt files all give None, which makes InstallA4MFile
		/// refuse them unless the caller passes the type.
		/// </summary>
		public A4MFileType GetA4MFileType(string filePath)
		{
			A4MFileType			fileType		= A4MFileType.None;

			if (filePath.EndsWith(GoogleOAuthTokenFileExt))
			{
				fileType						= A4MFileType.GoogleOAuthToken;
			}
			else if (filePath.EndsWith(MicrosoftOAuthTokenFileExt))
			{
				fileType						= A4MFileType.MicrosoftOAuthToken;
			}
			else if (filePath.EndsWith(App.ImapIniExt))
			{
				fileType						= A4MFileType.ImapFile;
			}
			else if (filePath.EndsWith(FilterScriptFileExt))
			{
				fileType						= A4MFileType.FilterScript;
			}
			else if (filePath.EndsWith(ModifierScriptFileExt))
			{
				fileType						= A4MFileType.ModifierScript;
			}
			else if (filePath.EndsWith(CsvFieldsFileExt))
			{
				fileType						= A4MFileType.CsvFieldsFile;
			}
			else if (filePath.EndsWith(HtmlFieldsFileExt))
			{
				fileType						= A4MFileType.HtmlFieldsFile;
			}
			else if (filePath.EndsWith(JsonFieldsFileExt))
			{
				fileType						= A4MFileType.JsonFieldsFile;
			}
			else if (filePath.EndsWith(PdfFieldsFileExt))
			{
				fileType						= A4MFileType.PdfFieldsFile;
			}
			else if (filePath.EndsWith(TextFieldsFileExt))
			{
				fileType						= A4MFileType.TextFieldsFile;
			}
			else if (filePath.EndsWith(TsvFieldsFileExt))
			{
				fileType						= A4MFileType.TsvFieldsFile;
			}
			else if (filePath.EndsWith(XmlFieldsFileExt))
			{
				fileType						= A4MFileType.XmlFieldsFile;
			}

			return fileType;
		}

		/// <summary>
		/// Stemming and tokenization types also accept ".txt". OAuthToken, the V6 types, None and
		/// the other unlisted types are never compatible.
		/// </summary>
		public bool IsFileCompatibleWithA4MFileType(string filePath, A4MFileType a4MFileType)
		{
			bool			compatible		= false;

			switch (a4MFileType)
			{
				case A4MFileType.GoogleOAuthToken	: compatible				=  filePath.EndsWith(GoogleOAuthTokenFileExt); break;
				case A4MFileType.MicrosoftOAuthToken: compatible				=  filePath.EndsWith(MicrosoftOAuthTokenFileExt); break;
				case A4MFileType.ImapFile			: compatible				=  filePath.EndsWith(App.ImapIniExt); break;
				case A4MFileType.FilterScript		: compatible				=  filePath.EndsWith(FilterScriptFileExt); break;
				case A4MFileType.ModifierScript	: compatible				=  filePath.EndsWith(ModifierScriptFileExt); break;
				case A4MFileType.CsvFieldsFile		: compatible				=  filePath.EndsWith(CsvFieldsFileExt); break;
				case A4MFileType.HtmlFieldsFile		: compatible				=  filePath.EndsWith(HtmlFieldsFileExt); break;
				case A4MFileType.JsonFieldsFile		: compatible				=  filePath.EndsWith(JsonFieldsFileExt); break;
				case A4MFileType.PdfFieldsFile		: compatible				=  filePath.EndsWith(PdfFieldsFileExt); break;
				case A4MFileType.TextFieldsFile		: compatible				=  filePath.EndsWith(TextFieldsFileExt); break;
				case A4MFileType.TsvFieldsFile		: compatible				=  filePath.EndsWith(TsvFieldsFileExt); break;
				case A4MFileType.XmlFieldsFile		: compatible				=  filePath.EndsWith(XmlFieldsFileExt); break;
				case A4MFileType.AiFilterPromptFile	: compatible				=  filePath.EndsWith(AiFilterPromptFileExt); break;
				case A4MFileType.AiClassifyPromptFile	: compatible				=  filePath.EndsWith(AiClassifyPromptFileExt); break;
				case A4MFileType.AiAnalyzePromptFile	: compatible				=  filePath.EndsWith(AiAnalyzePromptFileExt); break;
				case A4MFileType.StemmingFile		: compatible				=  filePath.EndsWith(StemmingFileExt) || filePath.EndsWith(".txt"); break;
				case A4MFileType.TokenizationFile	: compatible				=  filePath.EndsWith(TokenizationFileExt) || filePath.EndsWith(".txt"); break;
				case A4MFileType.SearchListFile		: compatible				=  filePath.EndsWith(SearchListFileExt); break;
			}

			return compatible;
		}

		/// <summary>
		/// Returns null, not an empty string, for formats without a fields extension, such as
		/// Gmail.
		/// </summary>
		public string GetA4MFieldsFileExt(MailFormat mailFormat)
		{
			string fileExt = null;

			switch (mailFormat)
			{
				case MailFormat.CSV	:
				case MailFormat.CsvExcel			: fileExt = CsvFieldsFileExt; break;
				case MailFormat.HTML				: fileExt = HtmlFieldsFileExt; break;
				case MailFormat.JSON				: fileExt = JsonFieldsFileExt; break;
				case MailFormat.PDF					: fileExt = PdfFieldsFileExt; break;
				case MailFormat.PlainText			: fileExt = TextFieldsFileExt; break;
				case MailFormat.TSV					:
				case MailFormat.TsvExcel			: fileExt = TsvFieldsFileExt; break;
				case MailFormat.XML					: fileExt = XmlFieldsFileExt; break;
			}

			return fileExt;
		}

		/// <summary>
		/// Both lookups go through the property, so they see the list from the last fields load.
		/// Keys are file names with their extension; values are display names.
		/// </summary>
		public bool FieldsFileDictionaryContainsKey(string key)
		{
			return FieldsFileDictionary.ContainsKey(key);
		}

		public bool FieldsFileDictionaryContainsValue(string value)
		{
			return FieldsFileDictionary.ContainsValue(value);
		}

		#endregion
	}
} // namespace SyviZa.ViewModel
