/*
 * Keeps two lists of field names, left and right, and moves names between them; only the right
 * list can be reordered by index. Moving a name to one side creates a fresh unchecked item there
 * and removes every item of that name from the other side. The constructor takes zoom from the
 * main window view model and picks the editor title and help topic from the mail format.
 * SaveEmailFieldList writes a name, description and field list to a file and records its path, or
 * null on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Interop;

namespace SyviZa.ViewModel
{
    public class EmailFieldList_VM : MVVM.Base_VM
	{
		#region Properties
		public string FilePath
		{
			get { return _filePath; }
			private set
			{
				if (_filePath != value)
				{
					_filePath = value;
					NotifyPropertyChanged("FilePath");
				}
			}
		}
		#endregion

		#region Properties
		public string EditorName { get; set; }

		private string _title;
		public string Title
		{
			get { return _title; }
			private set
			{
				if (_title != value)
				{
					_title = value;
					NotifyPropertyChanged("Title");
				}
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Plain lists: adding, removing and reordering through the methods below raises no change
		/// notification for them.
		/// </summary>
		public List<CheckableEmailField> LeftEmailFields { get; private set; }
		public List<CheckableEmailField> RightEmailFields { get; private set; }

		private MainWindow_VM _mainWindow_VM;
		#endregion

		#region Properties
		public string EmailFieldListFilePath { get; set; } // Saved last email field list file path

		public string HelpTopicId { get; set; }
		#endregion

		#region Constructor
		/// <summary>
		/// Zoom is copied once, so later zoom changes on the main window view model don't reach
		/// this instance.
		/// </summary>
		public EmailFieldList_VM(MainWindow_VM mainWindow_VM, MailFormat mailFormat, string filePath = null)
		{
			_mainWindow_VM = mainWindow_VM;
			Zoom = _mainWindow_VM.Zoom;

			LeftEmailFields = new List<CheckableEmailField>();
			RightEmailFields = new List<CheckableEmailField>();

			EditorName = GetEmailFieldsTitle(mailFormat, false);
			HelpTopicId = GetHelpTopicId(mailFormat);
			UpdateTitle();
		}

		/// <summary>
		/// Title is refreshed only here, so after setting EditorName this must be called for Title
		/// to follow.
		/// </summary>
		public void UpdateTitle()
		{
			Title = EditorName;
		}

		/// <summary>
		/// Formats outside the three groups fall through and yield an empty string. Example: TSV
		/// with isLabel true gives "Column configuration", with false "Column Configuration
		/// Editor".
		/// </summary>
		public static string GetEmailFieldsTitle(MailFormat mailFormat, bool isLabel)
		{
			string title = "";

			switch (mailFormat)
			{
				case MailFormat.CSV:
				case MailFormat.CsvExcel:
				case MailFormat.TSV:
				case MailFormat.TsvExcel:
					title = isLabel ? "Column configuration" : "Column Configuration Editor";
					break;

				case MailFormat.JSON:
				case MailFormat.XML:
					title = isLabel ? "Content configuration" : "Content Configuration Editor";
					break;

				case MailFormat.FreeForm:
				case MailFormat.HTML:
				case MailFormat.PDF:
				case MailFormat.PlainText:
					title = isLabel ? "Email header configuration" : "Email Header Configuration Editor";
					break;
			}

			return title;
		}

		/// <summary>
		/// Formats not named in the switch keep the default topic id.
		/// </summary>
		public static string GetHelpTopicId(MailFormat mailFormat)
		{
			string topic = "139"; // Default fallback

			switch (mailFormat)
			{
				case MailFormat.CSV:
				case MailFormat.CsvExcel:
				case MailFormat.TSV:
				case MailFormat.TsvExcel:
					topic = "261";
					break;

				case MailFormat.JSON:
				case MailFormat.XML:
					topic = "261";
					break;

				case MailFormat.FreeForm:
				case MailFormat.HTML:
				case MailFormat.PDF:
				case MailFormat.PlainText:
					topic = "260";
					break;
			}

			return topic;
		}
		#endregion

		#region Email fields methods
		public void LeftEmailFieldsAdd(string emailField)
		{
			LeftEmailFields.Add(new CheckableEmailField(emailField));
		}

		/// <summary>
		/// The new item is appended at the end of the right list and starts unchecked; the left
		/// removal uses exact, case-sensitive name equality and drops all duplicates.
		/// </summary>
		public void RightEmailFieldsAdd(string emailField)
		{
			RightEmailFields.Add(new CheckableEmailField(emailField));
			LeftEmailFields.RemoveAll(x => x.Name == emailField);
		}

		/// <summary>
		/// Mirror of RightEmailFieldsAdd: the name is appended to the left list before every right
		/// item with that name is removed.
		/// </summary>
		public void RightEmailFieldsRemove(string emailField)
		{
			LeftEmailFields.Add(new CheckableEmailField(emailField));
			RightEmailFields.RemoveAll(x => x.Name == emailField);
		}

		/// <summary>
		/// srcIndex 0 is ignored; srcIndex must be below Count. Example: [A,B,C] with 2 becomes
		/// [A,C,B].
		/// </summary>
		public void MoveUp(int srcIndex)
		{
			if (srcIndex > 0)
			{
				var item = RightEmailFields[srcIndex];
				RightEmailFields.RemoveAt(srcIndex);
				RightEmailFields.Insert(srcIndex - 1, item);
			}
		}

		/// <summary>
		/// The last index is ignored; srcIndex must be zero or more, since the check only bounds it
		/// from above.
		/// </summary>
		public void MoveDown(int srcIndex)
		{
			if (srcIndex + 1 < RightEmailFields.Count)
			{
				var item = RightEmailFields[srcIndex];
				RightEmailFields.RemoveAt(srcIndex);
				RightEmailFields.Insert(srcIndex + 1, item);
			}
		}

		/// <summary>
		/// No bounds checks. dstIndex counts positions in the list after removal, so it ranges from
		/// 0 to Count-1. Example: [A,B,C] with (0,2) gives [B,C,A]; (2,0) gives [C,A,B].
		/// </summary>
		public void MoveTo(int srcIndex, int dstIndex)
		{
			var item = RightEmailFields[srcIndex];
			RightEmailFields.RemoveAt(srcIndex);
			RightEmailFields.Insert(dstIndex, item);
		}

		public int RightEmailFieldsCount()
		{
			return RightEmailFields.Count;
		}

        #endregion

        #region UI Properties
        private string _configurationName;
		public string ConfigurationName
		{
			get { return _configurationName; }
			set
			{
				if (_configurationName != value)
				{
					_configurationName = value;
					NotifyPropertyChanged("ConfigurationName");
				}
			}
		}
		#endregion

		#region UI Properties
		private string _configurationDescription;
		public string ConfigurationDescription
		{
			get { return _configurationDescription; }
			set
			{
				if (_configurationDescription != value)
				{
					_configurationDescription = value;
					NotifyPropertyChanged("ConfigurationDescription");
				}
			}
		}
		#endregion

		#region UI Properties
		private string _filePath;

		private double _zoom;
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

		#region UI Properties
        /// <summary>
        /// Writes name plus the target format's fields extension into the user Fields folder,
        /// overwriting without backup. When the file can't be written, EmailFieldListFilePath is
        /// cleared, so the caller doesn't select a file that was never written.
        /// </summary>
        public void SaveEmailFieldList(string name, string description, ref List<string> selectedEmailFields)
        {
			// The extension lookup sits outside the try, so an exception from it reaches the
			// caller instead of clearing EmailFieldListFilePath.
			string A4MSettingsSessionExt = _mainWindow_VM.A4MFileManager.GetA4MFieldsFileExt( _mainWindow_VM.SelectedSession.SessionSettings.TargetMailFormat);
			try
            {
				// Path is assigned before writing, since the writer is built on it.
				EmailFieldListFilePath = System.IO.Path.Combine(App.UserTemplatesFolderPath, App.FieldsFolderName, name + A4MSettingsSessionExt);
				IniFileWriter iniFileWriter = new IniFileWriter(EmailFieldListFilePath);
				// Resulting layout: an Info section holding Description, then a Fields section
				// with one AddLine call per selected field, in list order.
				iniFileWriter.AddSectionWithoutNewLine("Info");
				iniFileWriter.AddLine("Description", description);

				iniFileWriter.AddSection("Fields");
				for (int i = 0; i < selectedEmailFields.Count; i++)
				{
					iniFileWriter.AddLine(selectedEmailFields[i]);
				}

				var withBackup = false;
				// Any nonzero result from WriteFile is treated as failure.
				if (iniFileWriter.WriteFile(withBackup) != 0)
				{
					EmailFieldListFilePath = null;
				}
			}
			catch (Exception)
            {
				// Any exception while building or writing the file clears the path just like a
				// failed write.
				EmailFieldListFilePath = null;
            }
		}
		#endregion
	}
}
