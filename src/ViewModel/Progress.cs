/*
 * Keeps the counters, sizes, rates and names of a processing run as bindable properties, turns
 * them into display text, and saves them to or restores them from the session's progress INI file.
 * Each setter stores its value and announces its own name, and sometimes its formatted twin. A
 * handler on the object's own PropertyChanged event then announces the texts that depend on
 * several values. Byte sizes and rates are scaled by powers of 1000 to a SizeUnit chosen from the
 * value, or from the total in "x of y" text. ReadProgressIniFile and SaveProgressIniFile both work
 * on a "Progress" section, and the constructor runs Clear so every counter starts at zero.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.IO;

using SyviZa.Tools;
using MVVM;

namespace SyviZa.ViewModel
{
	public class Progress : Base_VM
	{
		/// <summary>
		/// Supplies ProgressFilePath for both load and save, and the Status, ExitCodeMessage and
		/// TargetMailLocationLink that saving writes out; saving can also change its Status.
		/// </summary>
		Session _session;

		/// <summary>
		/// Whole-run totals; SourceSize and BytesProcessed are byte counts that BytesSoFar shows
		/// together in the unit chosen for SourceSize.
		/// </summary>
		int _totalItems;
		long _sourceSize;
		int _percentProcessed;
		long _bytesProcessed;
		string _itemName;

		double _itemsPerSecond;

		int _itemsProcessed;
		int _itemsCompleted;
		int _itemsSkipped;
		int _itemsFailed;

		/// <summary>
		/// State of the current folder only; FolderBytesProcessed is shown against FolderSize in
		/// FrmtFolderBytesProcessed.
		/// </summary>
		string _folderName;
		long _folderSize;
		int _folderItems;
		int _folderProcessed;
		int _folderPercent;
		long _folderBytesProcessed;

		int _foldersProcessed;
		int _foldersCompleted;
		int _foldersFailed;

		/// <summary>
		/// Skip and failure counts are kept separately for folders and for items, and each has its
		/// own key in the progress file.
		/// </summary>
		int _foldersSkipped;
		int _foldersSkippedFilter;
		int _foldersSkippedIncremental;
		int _foldersSkippedInvalid;
		int _foldersSkippedUnprocessed;

		int _itemsSkippedFilter;
		int _itemsSkippedIncremental;
		int _itemsSkippedInvalid;
		int _itemsSkippedUnprocessed;

		int _skippedUnprocessed;

		int _errorSource;
		int _errorTarget;
		int _errorOther;

		/// <summary>
		/// Held in seconds, since ElapsedTimeToString converts it with TimeSpan.FromSeconds;
		/// _secondsRemaining is plain text that is stored and shown unchanged.
		/// </summary>
		int _elapsedTime;
		string _secondsRemaining;
		double _bytesPerSecond;

		/// <summary>
		/// A value of zero or below hides the token display through ShowTotalTokensUsed.
		/// </summary>
		int _totalTokensUsed;

		string _mailStoreName;

		/// <summary>
		/// Plain fields with no change notification; in this class only ReadProgressIniFile sets
		/// them, while saving writes the session's own Status and ExitCodeMessage instead of these.
		/// </summary>
		public SessionStatus SessionStatus;
		public string ExitCodeMessage;

		public Progress(Session session)
		{
			_session = session;

			// The handler is attached before Clear so that the resets Clear performs already raise
			// the notifications for the derived texts.
			PropertyChanged += Progress_PropertyChanged;

			Clear();
		}

		public int TotalItems
		{
			get { return _totalItems; }
			// The total decides whether FrmtItemsSoFar shows an "of N" part, so that text is
			// announced here as well.
			set { _totalItems = value; NotifyPropertyChanged("TotalItems"); NotifyPropertyChanged("FrmtItemsSoFar"); }
		}

		public long SourceSize
		{
			get { return _sourceSize; }
			set { _sourceSize = value; NotifyPropertyChanged("SourceSize"); }
		}

		public int PercentProcessed
		{
			get { return _percentProcessed; }
			set { _percentProcessed = value; NotifyPropertyChanged("PercentProcessed"); }
		}

		public long BytesProcessed
		{
			get { return _bytesProcessed; }
			set { _bytesProcessed = value; NotifyPropertyChanged("BytesProcessed"); }
		}

		public int ItemsProcessed
		{
			get { return _itemsProcessed; }
			// Progress_PropertyChanged adds BytesSoFar and FrmtItemsSoFar on top of these two
			// names, so both texts refresh whenever the item count moves.
			set { _itemsProcessed = value; NotifyPropertyChanged("ItemsProcessed"); NotifyPropertyChanged("FrmtItemsProcessed"); }
		}

		public string FrmtItemsProcessed
		{
			// The "#,##0" pattern groups thousands with the current culture's separator and prints
			// zero as "0", e.g. 1234567 gives "1,234,567" under en-US; every Frmt property below
			// uses the same pattern.
			get { return $"{_itemsProcessed:#,##0}"; }
		}

		public int ItemsCompleted
		{
			get { return _itemsCompleted; }
			set { _itemsCompleted = value; NotifyPropertyChanged("ItemsCompleted"); NotifyPropertyChanged("FrmtItemsCompleted"); }
		}

		public string FrmtItemsCompleted
		{
			get { return $"{_itemsCompleted:#,##0}"; }
		}

		public int ItemsSkipped
		{
			get { return _itemsSkipped; }
			set { _itemsSkipped = value; NotifyPropertyChanged("ItemsSkipped"); NotifyPropertyChanged("FrmtItemsSkipped"); }
		}

		public string FrmtItemsSkipped
		{
			get { return $"{_itemsSkipped:#,##0}"; }
		}
		
		public int ItemsSkippedIncremental
		{
			get { return _itemsSkippedIncremental; }
			set { _itemsSkippedIncremental = value; NotifyPropertyChanged("ItemsSkippedIncremental"); NotifyPropertyChanged("FrmtItemsSkippedIncremental"); }
		}

		public string FrmtItemsSkippedIncremental
		{
			get { return $"{_itemsSkippedIncremental:#,##0}"; }
		}

		public int ItemsSkippedInvalid
		{
			get { return _itemsSkippedInvalid; }
			set { _itemsSkippedInvalid = value; NotifyPropertyChanged("ItemsSkippedInvalid"); NotifyPropertyChanged("FrmtItemsSkippedInvalid"); }
		}

		public string FrmtItemsSkippedInvalid
		{
			get { return $"{_itemsSkippedInvalid:#,##0}"; }
		}

		public int ItemsSkippedUnprocessed
		{
			get { return _itemsSkippedUnprocessed; }
			set { _itemsSkippedUnprocessed = value; NotifyPropertyChanged("ItemsSkippedUnprocessed"); NotifyPropertyChanged("FrmtItemsSkippedUnprocessed"); }
		}

		public string FrmtItemsSkippedUnprocessed
		{
			get { return $"{_itemsSkippedUnprocessed:#,##0}"; }
		}

		public int ItemsFailed
		{
			get { return _itemsFailed; }
			set { _itemsFailed = value; NotifyPropertyChanged("ItemsFailed"); NotifyPropertyChanged("FrmtItemsFailed"); }
		}

		public string FrmtItemsFailed
		{
			get { return $"{_itemsFailed:#,##0}"; }
		}

		public int FoldersProcessed
		{
			get { return _foldersProcessed; }
			set { _foldersProcessed = value; NotifyPropertyChanged("FoldersProcessed"); NotifyPropertyChanged("FrmtFoldersProcessed"); }
		}

		public string FrmtFoldersProcessed
		{
			get { return $"{_foldersProcessed:#,##0}"; }
		}

		public int FoldersCompleted
		{
			get { return _foldersCompleted; }
			set { _foldersCompleted = value; NotifyPropertyChanged("FoldersCompleted"); NotifyPropertyChanged("FrmtFoldersCompleted"); }
		}

		public string FrmtFoldersCompleted
		{
			get { return $"{_foldersCompleted:#,##0}"; }
		}

		public int FoldersSkipped
		{
			get { return _foldersSkipped; }
			set { _foldersSkipped = value; NotifyPropertyChanged("FoldersSkipped"); NotifyPropertyChanged("FrmtFoldersSkipped"); }
		}

		public string FrmtFoldersSkipped
		{
			get { return $"{_foldersSkipped:#,##0}"; }
		}

		public int FoldersFailed
		{
			get { return _foldersFailed; }
			set { _foldersFailed = value; NotifyPropertyChanged("FoldersFailed"); NotifyPropertyChanged("FrmtFoldersFailed"); }
		}

		public string FrmtFoldersFailed
		{
			get { return $"{_foldersFailed:#,##0}"; }
		}

		public int FoldersSkippedFilter
		{
			get { return _foldersSkippedFilter; }
			set { _foldersSkippedFilter = value; NotifyPropertyChanged("FoldersSkippedFilter"); NotifyPropertyChanged("FrmtFoldersSkippedFilter"); }
		}

		public string FrmtFoldersSkippedFilter
		{
			get { return $"{_foldersSkippedFilter:#,##0}"; }
		}
		
		public int FoldersSkippedIncremental
		{
			get { return _foldersSkippedIncremental; }
			set { _foldersSkippedIncremental = value; NotifyPropertyChanged("FoldersSkippedIncremental"); NotifyPropertyChanged("FrmtFoldersSkippedIncremental"); }
		}

		public string FrmtFoldersSkippedIncremental
		{
			get { return $"{_foldersSkippedIncremental:#,##0}"; }
		}

		public int FoldersSkippedInvalid
		{
			get { return _foldersSkippedInvalid; }
			set { _foldersSkippedInvalid = value; NotifyPropertyChanged("FoldersSkippedInvalid"); NotifyPropertyChanged("FrmtFoldersSkippedInvalid"); }
		}

		public string FrmtFoldersSkippedInvalid
		{
			get { return $"{_foldersSkippedInvalid:#,##0}"; }
		}

		public int FoldersSkippedUnprocessed
		{
			get { return _foldersSkippedUnprocessed; }
			set { _foldersSkippedUnprocessed = value; NotifyPropertyChanged("FoldersSkippedUnprocessed"); NotifyPropertyChanged("FrmtFoldersSkippedUnprocessed"); }
		}

		public string FrmtFoldersSkippedUnprocessed
		{
			get { return $"{_foldersSkippedUnprocessed:#,##0}"; }
		}

		public int ItemsSkippedFilter
		{
			get { return _itemsSkippedFilter; }
			set { _itemsSkippedFilter = value; NotifyPropertyChanged("ItemsSkippedFilter"); NotifyPropertyChanged("FrmtItemsSkippedFilter"); }
		}

		public string FrmtItemsSkippedFilter
		{
			get { return $"{_itemsSkippedFilter:#,##0}"; }
		}

		public int SkippedUnprocessed
		{
			get { return _skippedUnprocessed; }
			set { _skippedUnprocessed = value; NotifyPropertyChanged("SkippedUnprocessed"); NotifyPropertyChanged("FrmtSkippedUnprocessed"); }
		}

		public string FrmtSkippedUnprocessed
		{
			get { return $"{_skippedUnprocessed:#,##0}"; }
		}

		public int ErrorSource
		{
			get { return _errorSource; }
			set { _errorSource = value; NotifyPropertyChanged("ErrorSource"); NotifyPropertyChanged("FrmtErrorSource"); }
		}

		public string FrmtErrorSource
		{
			get { return $"{_errorSource:#,##0}"; }
		}

		public int ErrorTarget
		{
			get { return _errorTarget; }
			set { _errorTarget = value; NotifyPropertyChanged("ErrorTarget"); NotifyPropertyChanged("FrmtErrorTarget"); }
		}

		public string FrmtErrorTarget
		{
			get { return $"{_errorTarget:#,##0}"; }
		}

		public int ErrorOther
		{
			get { return _errorOther; }
			set { _errorOther = value; NotifyPropertyChanged("ErrorOther"); NotifyPropertyChanged("FrmtErrorOther"); }
		}

		public string FrmtErrorOther
		{
			get { return $"{_errorOther:#,##0}"; }
		}

		public int TotalTokensUsed
		{
			get { return _totalTokensUsed; }
			// ShowTotalTokensUsed flips when the count crosses zero, so it is announced with every
			// change.
			set { _totalTokensUsed = value; NotifyPropertyChanged("TotalTokensUsed"); NotifyPropertyChanged("FrmtTotalTokensUsed"); NotifyPropertyChanged("ShowTotalTokensUsed"); }
		}

		public string FrmtTotalTokensUsed
		{
			get { return $"{_totalTokensUsed:#,##0}"; }
		}

		public bool ShowTotalTokensUsed
		{
			get { return _totalTokensUsed > 0; }
		}

		/// <summary>
		/// With 1234 processed and 5000 total this gives "1,234 of 5,000 items"; when TotalItems is
		/// 0 the total is dropped, giving "1,234 items".
		/// </summary>
		public string FrmtItemsSoFar
		{
			get
			{
				string itemsSoFar = String.Format("{0:#,##0}", ItemsProcessed);
				if (TotalItems != 0)
				{
					string total = String.Format("{0:#,##0}", TotalItems);
					itemsSoFar += " of " + total.ToString();
				}
				itemsSoFar += " items";
				return itemsSoFar;
			}
		}

		/// <summary>
		/// Same shape as FrmtFolderItemsProcessed but without grouping, e.g. "1234 of 5000 items";
		/// both are refreshed only when FolderProcessed changes, not when FolderItems alone
		/// changes.
		/// </summary>
		public string FolderItemsProcessed
		{
			get
			{
				string itemsProcessed = "";

				itemsProcessed = FolderProcessed.ToString();
				if (FolderItems != 0)
				{
					itemsProcessed += " of " + FolderItems.ToString();
				}
				itemsProcessed += " items";
				return itemsProcessed;
			}
		}

		public string FrmtFolderItemsProcessed
		{
			get
			{
				string itemsProcessed = String.Format("{0:#,##0}", FolderProcessed);
				if (FolderItems != 0)
				{
					string total = String.Format("{0:#,##0}", FolderItems);
					itemsProcessed += " of " + total.ToString();
				}
				itemsProcessed += " items";
				return itemsProcessed;
			}
		}
		/// <summary>
		/// The unit comes from FolderSize, so both figures share it; the handler refreshes this
		/// text when FolderProcessed changes, and the FolderBytesProcessed setter refreshes it too.
		/// </summary>
		public string FrmtFolderBytesProcessed
		{
			get { return FormatSizeSubset(FolderBytesProcessed, FolderSize); }
		}

		public int ElapsedTime
		{
			get { return _elapsedTime; }
			// Only the text form is announced; bindings to ElapsedTime itself get no notice from
			// this setter.
			set { _elapsedTime = value; NotifyPropertyChanged("ElapsedTimeToString"); }
		}

		public string ElapsedTimeToString
		{
			get
			{
				return Helpers.ConvertTimeSpanToString(TimeSpan.FromSeconds(_elapsedTime));
			}
		}

		public string SecondsRemaining
		{
			get { return _secondsRemaining; }
			set { _secondsRemaining = value; NotifyPropertyChanged("SecondsRemaining"); }
		}

		public double ItemsPerSecond
		{
			get { return _itemsPerSecond; }
			set { _itemsPerSecond = value; NotifyPropertyChanged("ItemsPerSecond"); }
		}

		public string ItemsPerSecondToString
		{
			get
			{
				// If rounding to two decimals leaves the value unchanged, it takes the
				// whole-number branch, e.g. 4.0 gives "4 items/s"; otherwise 3.14159 gives "3.14
				// items/s".
				double rounded = Math.Round(_itemsPerSecond, 2);
				if (rounded == _itemsPerSecond)
				{
					return Math.Round(_itemsPerSecond).ToString("N0") + " items/s";
				}
				else
				{
					return rounded.ToString("N2") + " items/s";
				}
			}
		}

		public double BytesPerSecond
		{
			get { return _bytesPerSecond; }
			set { _bytesPerSecond = value; NotifyPropertyChanged("BytesPerSecond"); NotifyPropertyChanged("BytesPerSecondToString"); }
		}

		public string BytesPerSecondToString
		{
			get
			{
				// Example: 1,500,000 passes the 1 and 1000 thresholds and the 1,000,000 one, so
				// the index is 2 if the enum reaches 2, the divisor is 10^6, and the text is
				// "1.50" followed by the member name at index 2 and "/s".
				SizeUnit sizeUnit = GetSizeUnit(_bytesPerSecond);
				int unitIndex = (int)sizeUnit;
				double bytesPerSecond = _bytesPerSecond / (Math.Pow(1000, unitIndex));

				// At index 0 the rate is whole bytes and the label is the literal "bytes" rather
				// than the enum name.
				string frmtDec = ((int)sizeUnit == 0) ? "N0" : "N2";
				string unitDesc = ((int)sizeUnit == 0) ? "bytes" : sizeUnit.ToString();

				return Math.Round(bytesPerSecond, 2).ToString(frmtDec) + " " + unitDesc + "/s";
			}
		}

		/// <summary>
		/// Refreshed through the handler when ItemsProcessed changes, so a BytesProcessed change
		/// alone does not update bindings to this text.
		/// </summary>
		public string BytesSoFar
		{
			get
			{
				return FormatSizeSubset(BytesProcessed, SourceSize);
			}
		}

		/// <summary>
		/// Widens to double and defers to the double overload.
		/// </summary>
		SizeUnit GetSizeUnit(int sizeInBytes)
		{
			return GetSizeUnit((double)sizeInBytes);
		}

		/// <summary>
		/// Finds the largest index i, from 0 up to the highest SizeUnit value, for which the size
		/// is at least 1000^i.
		/// </summary>
		SizeUnit GetSizeUnit(double sizeInBytes)
		{
			int unitIndex = 0;
			// Enum.GetValues returns members ordered by value, so Last gives the highest numeric
			// value, which bounds the loop.
			int maxUnitIndex = Enum.GetValues(typeof(SizeUnit)).Cast<int>().Last();

			for (int i = 0; i <= maxUnitIndex; i++)
			{
				// Thresholds are 1, 1000, 1,000,000 and so on; the first failing threshold ends
				// the loop, so the last passing index wins. Values below 1, including 0 and
				// negatives, stay at index 0.
				if (sizeInBytes >= Math.Pow(1000, i))
				{
					unitIndex = i;
				}
				else
				{
					break;
				}
			}

			return (SizeUnit)unitIndex;
		}

		/// <summary>
		/// Formats a part and its whole in one unit taken from the whole, e.g. 250,000 of 3,200,000
		/// at index 2 gives "0.25 of 3.20" plus the unit name, and 512 of 800 gives "512 of 800
		/// bytes".
		/// </summary>
		string FormatSizeSubset(long subsetBytes, long totalBytes)
		{
			const int decimals = 2;

			// Choosing the unit from the total keeps both numbers comparable; a total of 0 falls
			// to index 0 and "bytes".
			SizeUnit unit = GetSizeUnit(totalBytes);
			double divisor = Math.Pow(1000, (int)unit);
			double subset = (double)subsetBytes / divisor;
			double total = (double)totalBytes / divisor;

			string frmtNum = ((int)unit == 0) ? "N0" : "N2";
			string frmtStr = ((int)unit == 0) ? "bytes" : unit.ToString();

			return Math.Round(subset, decimals).ToString(frmtNum) + " of " +
					Math.Round(total, decimals).ToString(frmtNum) + " " + frmtStr;
		}

		public string MailStoreName
		{
			get { return _mailStoreName; }
			set { _mailStoreName = value; NotifyPropertyChanged("MailStoreName"); }
		}

		public string FolderName
		{
			get { return _folderName; }
			set { _folderName = value; NotifyPropertyChanged("FolderName"); }
		}

		public long FolderSize
		{
			get { return _folderSize; }
			set { _folderSize = value; NotifyPropertyChanged("FolderSize"); }
		}

		public int FolderItems
		{
			get { return _folderItems; }
			set { _folderItems = value; NotifyPropertyChanged("FolderItems"); }
		}

		public int FolderProcessed
		{
			get { return _folderProcessed; }
			set { _folderProcessed = value; NotifyPropertyChanged("FolderProcessed"); }
		}

		public int FolderPercent
		{
			get { return _folderPercent; }
			set { _folderPercent = value; NotifyPropertyChanged("FolderPercent"); }
		}

		public long FolderBytesProcessed
		{
			get { return _folderBytesProcessed; }
			set { _folderBytesProcessed = value; NotifyPropertyChanged("FolderBytesProcessed"); NotifyPropertyChanged("FrmtFolderBytesProcessed"); }
		}

		public string ItemName
		{
			get { return _itemName; }
			set { _itemName = value; NotifyPropertyChanged("ItemName"); }
		}

		/// <summary>
		/// Zeroes every counter and empties every name, raising a notification for each through the
		/// setters; the SessionStatus and ExitCodeMessage fields are left as they are.
		/// </summary>
		public void Clear()
		{
			TotalItems = 0;
			SourceSize = 0;
			PercentProcessed = 0;
			BytesProcessed = 0;

			ItemsProcessed = 0;
			ItemsCompleted = 0;
			ItemsSkipped = 0;
			ItemsFailed = 0;

			ItemsSkippedIncremental = 0;
			ItemsSkippedFilter = 0;
			ItemsSkippedInvalid = 0;
			ItemsSkippedUnprocessed = 0;

			FoldersProcessed = 0;
			FoldersCompleted = 0;
			FoldersSkipped = 0;
			FoldersFailed = 0;

			FoldersSkippedFilter = 0;
			FoldersSkippedIncremental = 0;
			FoldersSkippedInvalid = 0;
			FoldersSkippedUnprocessed = 0;

			SkippedUnprocessed = 0;

			ErrorSource = 0;
			ErrorTarget = 0;
			ErrorOther = 0;

			ElapsedTime = 0;
			SecondsRemaining = "";
			ItemsPerSecond = 0;
			BytesPerSecond = 0;

			MailStoreName = "";

			FolderName = "";
			FolderSize = 0;
			FolderItems = 0;
			FolderProcessed = 0;
			FolderPercent = 0;
			FolderBytesProcessed = 0;

			ItemName = "";

			TotalTokensUsed = 0;
		}

		/// <summary>
		/// Fans a raw property change out to the formatted properties computed from it.
		/// </summary>
		void Progress_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The names announced inside these cases match no case label, so the handler does not
			// re-enter itself; adding a case for one of them would start a notification loop.
			switch (e.PropertyName)
			{
				case "ItemsProcessed":
					{
						NotifyPropertyChanged("BytesSoFar");
						NotifyPropertyChanged("FrmtItemsSoFar");
						break;
					}
				
				case "FolderProcessed":
					{
						NotifyPropertyChanged("FolderItemsProcessed");
						NotifyPropertyChanged("FrmtFolderItemsProcessed");
						NotifyPropertyChanged("FrmtFolderBytesProcessed");
						break;
					}

				// Either rate refreshes both texts. BytesPerSecond's setter already announces its
				// text, so that name is raised twice for one change.
				case "ItemsPerSecond":
				case "BytesPerSecond":
					{
						NotifyPropertyChanged("ItemsPerSecondToString");
						NotifyPropertyChanged("BytesPerSecondToString");
						break;
					}
			}
		}

		/// <summary>
		/// Returns false without changing anything when the progress file is absent, and true once
		/// every key has been handled.
		/// </summary>
		public bool ReadProgressIniFile()
		{
			if (File.Exists(_session.ProgressFilePath) == false)
			{
				return false;
			}

			bool success = true;

			try
			{
				var iniFile = new IniFileReader(_session.ProgressFilePath);

				// This is called before any keyed Read on the same reader.
				iniFile.ReadProgressIniFile();

				int value;
				long sizeValue;

				// Each key is either loaded or reset to zero or empty, so a key missing from the
				// file never leaves a value from an earlier run or from Clear in place. For
				// example, a file without "FolderSize" yields FolderSize 0.
				if (iniFile.Read("Progress", "TotalItems", out value))
				{
					TotalItems = value;
				}
				else
				{
					TotalItems = 0;
				}

				if (iniFile.Read("Progress", "SourceSize", out sizeValue))
				{
					SourceSize = sizeValue;
				}
				else
				{
					SourceSize = 0;
				}

				if (iniFile.Read("Progress", "PercentProcessed", out value))
				{
					PercentProcessed = value;
				}
				else
				{
					PercentProcessed = 0;
				}

				if (iniFile.Read("Progress", "BytesProcessed", out sizeValue))
				{
					BytesProcessed = sizeValue;
				}
				else
				{
					BytesProcessed = 0;
				}

				string strValue;

				if (iniFile.Read("Progress", "ItemName", out strValue))
				{
					ItemName = strValue;
				}
				else
				{
					ItemName = "";
				}

				double dblValue;

				if (iniFile.Read("Progress", "ItemsPerSecond", out dblValue))
				{
					ItemsPerSecond = dblValue;
				}
				else
				{
					ItemsPerSecond = 0;
				}

				if (iniFile.Read("Progress", "ItemsProcessed", out value))
				{
					ItemsProcessed = value;
				}
				else
				{
					ItemsProcessed = 0;
				}

				if (iniFile.Read("Progress", "ItemsCompleted", out value))
				{
					ItemsCompleted = value;
				}
				else
				{
					ItemsCompleted = 0;
				}

				if (iniFile.Read("Progress", "ItemsSkipped", out value))
				{
					ItemsSkipped = value;
				}
				else
				{
					ItemsSkipped = 0;
				}

				if (iniFile.Read("Progress", "ItemsFailed", out value))
				{
					ItemsFailed = value;
				}
				else
				{
					ItemsFailed = 0;
				}

				if (iniFile.Read("Progress", "FolderName", out strValue))
				{
					FolderName = strValue;
				}
				else
				{
					FolderName = "";
				}

				if (iniFile.Read("Progress", "FolderSize", out sizeValue))
				{
					FolderSize = sizeValue;
				}
				else
				{
					FolderSize = 0;
				}

				if (iniFile.Read("Progress", "FolderItems", out value))
				{
					FolderItems = value;
				}
				else
				{
					FolderItems = 0;
				}

				if (iniFile.Read("Progress", "FolderProcessed", out value))
				{
					FolderProcessed = value;
				}
				else
				{
					FolderProcessed = 0;
				}

				if (iniFile.Read("Progress", "FolderPercent", out value))
				{
					FolderPercent = value;
				}
				else
				{
					FolderPercent = 0;
				}

				if (iniFile.Read("Progress", "FolderBytesProcessed", out sizeValue))
				{
					FolderBytesProcessed = sizeValue;
				}
				else
				{
					FolderBytesProcessed = 0;
				}

				if (iniFile.Read("Progress", "FoldersProcessed", out value))
				{
					FoldersProcessed = value;
				}
				else
				{
					FoldersProcessed = 0;
				}

				if (iniFile.Read("Progress", "FoldersCompleted", out value))
				{
					FoldersCompleted = value;
				}
				else
				{
					FoldersCompleted = 0;
				}

				if (iniFile.Read("Progress", "FoldersFailed", out value))
				{
					FoldersFailed = value;
				}
				else
				{
					FoldersFailed = 0;
				}

				if (iniFile.Read("Progress", "FoldersSkipped", out value))
				{
					FoldersSkipped = value;
				}
				else
				{
					FoldersSkipped = 0;
				}

				if (iniFile.Read("Progress", "FoldersSkippedFilter", out value))
				{
					FoldersSkippedFilter = value;
				}
				else
				{
					FoldersSkippedFilter = 0;
				}

				if (iniFile.Read("Progress", "FoldersSkippedIncremental", out value))
				{
					FoldersSkippedIncremental = value;
				}
				else
				{
					FoldersSkippedIncremental = 0;
				}

				if (iniFile.Read("Progress", "FoldersSkippedInvalid", out value))
				{
					FoldersSkippedInvalid = value;
				}
				else
				{
					FoldersSkippedInvalid = 0;
				}

				if (iniFile.Read("Progress", "FoldersSkippedUnprocessed", out value))
				{
					FoldersSkippedUnprocessed = value;
				}
				else
				{
					FoldersSkippedUnprocessed = 0;
				}

				if (iniFile.Read("Progress", "ItemsSkippedFilter", out value))
				{
					ItemsSkippedFilter = value;
				}
				else
				{
					ItemsSkippedFilter = 0;
				}

				if (iniFile.Read("Progress", "ItemsSkippedIncremental", out value))
				{
					ItemsSkippedIncremental = value;
				}
				else
				{
					ItemsSkippedIncremental = 0;
				}

				if (iniFile.Read("Progress", "ItemsSkippedInvalid", out value))
				{
					ItemsSkippedInvalid = value;
				}
				else
				{
					ItemsSkippedInvalid = 0;
				}

				if (iniFile.Read("Progress", "ItemsSkippedUnprocessed", out value))
				{
					ItemsSkippedUnprocessed = value;
				}
				else
				{
					ItemsSkippedUnprocessed = 0;
				}

				if (iniFile.Read("Progress", "SkippedUnprocessed", out value))
				{
					SkippedUnprocessed = value;
				}
				else
				{
					SkippedUnprocessed = 0;
				}

				if (iniFile.Read("Progress", "ErrorSource", out value))
				{
					ErrorSource = value;
				}
				else
				{
					ErrorSource = 0;
				}

				if (iniFile.Read("Progress", "ErrorTarget", out value))
				{
					ErrorTarget = value;
				}
				else
				{
					ErrorTarget = 0;
				}

				if (iniFile.Read("Progress", "ErrorOther", out value))
				{
					ErrorOther = value;
				}
				else
				{
					ErrorOther = 0;
				}

				if (iniFile.Read("Progress", "ElapsedTime", out value))
				{
					ElapsedTime = value;
				}
				else
				{
					ElapsedTime = 0;
				}

				if (iniFile.Read("Progress", "SecondsRemaining", out strValue))
				{
					SecondsRemaining = strValue;
				}
				else
				{
					SecondsRemaining = "";
				}

				if (iniFile.Read("Progress", "BytesPerSecond", out dblValue))
				{
					BytesPerSecond = dblValue;
				}
				else
				{
					BytesPerSecond = 0;
				}

				if (iniFile.Read("Progress", "MailStoreName", out strValue))
				{
					MailStoreName = strValue;
				}
				else
				{
					MailStoreName = "";
				}

				if (iniFile.Read("Progress", "TotalTokensUsed", out value))
				{
					TotalTokensUsed = value;
				}
				else
				{
					TotalTokensUsed = 0;
				}

				// The stored integer is cast straight back to SessionStatus, mirroring the (int)
				// cast on save; a missing key gives NotReady.
				if (iniFile.Read("Progress", "SessionStatus", out value))
				{
					SessionStatus = (SessionStatus)value;
				}
				else
				{
					SessionStatus = SessionStatus.NotReady;
				}

				if (iniFile.Read("Progress", "ExitCodeMessage", out strValue))
				{
					ExitCodeMessage = strValue;
				}
				else
				{
					ExitCodeMessage = "";
				}
			}
			catch (Exception)
			{
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Writes the current progress to the session's progress file and returns whether the write
		/// succeeded; force is handed unchanged to WriteFile.
		/// </summary>
		public bool SaveProgressIniFile(bool force = false)
		{
			bool success;

			try
			{
				string filePath = _session.ProgressFilePath;

				// The folder and an empty file are created first when missing, so the
				// reader/writer is always opened on an existing path.
				if (File.Exists(filePath) == false)
				{
					string folder = Path.GetDirectoryName(filePath);
					if (Directory.Exists(folder) == false)
					{
						Directory.CreateDirectory(folder);
					}

					// Close releases the handle File.Create opens, so the file is not held open
					// while it is written.
					File.Create(filePath).Close();
				}

				var reader = new IniFileReaderWriter(filePath);
				_WriteProgressIniFileLines(ref reader);
				success = reader.WriteFile(force);
			}
			catch (Exception)
			{
				// Exceptions from creating the path, building the lines, or writing all come here
				// and turn into false.
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Lays out the "Progress" section line by line from current values and session state; the
		/// keys match those ReadProgressIniFile looks for.
		/// </summary>
		private void _WriteProgressIniFileLines(ref IniFileReaderWriter iniFileReaderWriter)
		{
			try
			{
				// Starting at -1 makes the first pre-increment 0: a blank line at 0, the section
				// header at 1, and each key at the next index, so call order is file order.
				int i = -1;

				iniFileReaderWriter.InsertBlankLine(++i);
				int section = ++i;
				iniFileReaderWriter.InsertSectionLine(section, "Progress");

				iniFileReaderWriter.InsertLine(++i, "progress.totalitems", "TotalItems", TotalItems);
				iniFileReaderWriter.InsertLine(++i, "progress.sourcesize", "SourceSize", SourceSize);
				iniFileReaderWriter.InsertLine(++i, "progress.percentprocessed", "PercentProcessed", PercentProcessed);
				iniFileReaderWriter.InsertLine(++i, "progress.bytesprocessed", "BytesProcessed", BytesProcessed);

				iniFileReaderWriter.InsertLine(++i, "progress.itemsprocessed", "ItemsProcessed", ItemsProcessed);
				iniFileReaderWriter.InsertLine(++i, "progress.itemscompleted", "ItemsCompleted", ItemsCompleted);
				iniFileReaderWriter.InsertLine(++i, "progress.itemsskipped", "ItemsSkipped", ItemsSkipped);
				iniFileReaderWriter.InsertLine(++i, "progress.itemsfailed", "ItemsFailed", ItemsFailed);

				iniFileReaderWriter.InsertLine(++i, "progress.itemsskippedincremental", "ItemsSkippedIncremental", ItemsSkippedIncremental);
				iniFileReaderWriter.InsertLine(++i, "progress.itemsskippedfilter", "ItemsSkippedFilter", ItemsSkippedFilter);
				iniFileReaderWriter.InsertLine(++i, "progress.itemsskippedinvalid", "ItemsSkippedInvalid", ItemsSkippedInvalid);
				iniFileReaderWriter.InsertLine(++i, "progress.itemsskippedunprocessed", "ItemsSkippedUnprocessed", ItemsSkippedUnprocessed);

				iniFileReaderWriter.InsertLine(++i, "progress.foldersprocessed", "FoldersProcessed", FoldersProcessed);
				iniFileReaderWriter.InsertLine(++i, "progress.folderscompleted", "FoldersCompleted", FoldersCompleted);
				iniFileReaderWriter.InsertLine(++i, "progress.foldersskipped", "FoldersSkipped", FoldersSkipped);
				iniFileReaderWriter.InsertLine(++i, "progress.foldersfailed", "FoldersFailed", FoldersFailed);

				iniFileReaderWriter.InsertLine(++i, "progress.foldersskippedfilter", "FoldersSkippedFilter", FoldersSkippedFilter);
				iniFileReaderWriter.InsertLine(++i, "progress.foldersskippedincremental", "FoldersSkippedIncremental", FoldersSkippedIncremental);
				iniFileReaderWriter.InsertLine(++i, "progress.foldersskippedinvalid", "FoldersSkippedInvalid", FoldersSkippedInvalid);
				iniFileReaderWriter.InsertLine(++i, "progress.foldersskippedunprocessed", "FoldersSkippedUnprocessed", FoldersSkippedUnprocessed);

				iniFileReaderWriter.InsertLine(++i, "progress.skippedunprocessed", "SkippedUnprocessed", SkippedUnprocessed);

				iniFileReaderWriter.InsertLine(++i, "progress.errorsource", "ErrorSource", ErrorSource);
				iniFileReaderWriter.InsertLine(++i, "progress.errortarget", "ErrorTarget", ErrorTarget);
				iniFileReaderWriter.InsertLine(++i, "progress.errorother", "ErrorOther", ErrorOther);

				iniFileReaderWriter.InsertLine(++i, "progress.elapsedtime", "ElapsedTime", ElapsedTime);
				iniFileReaderWriter.InsertLine(++i, "progress.secondsremaining", "SecondsRemaining", SecondsRemaining);
				iniFileReaderWriter.InsertLine(++i, "progress.itemspersecond", "ItemsPerSecond", ItemsPerSecond);
				iniFileReaderWriter.InsertLine(++i, "progress.bytespersecond", "BytesPerSecond", BytesPerSecond);

				// FolderName, ItemName, ExitCodeMessage and TargetMailLocationLink pass through
				// IniFileIOBase.AddQuotes, while MailStoreName and SecondsRemaining are written as
				// they are.
				iniFileReaderWriter.InsertLine(++i, "progress.mailstorename", "MailStoreName", (MailStoreName));
				iniFileReaderWriter.InsertLine(++i, "progress.foldername", "FolderName", IniFileIOBase.AddQuotes(FolderName));
				iniFileReaderWriter.InsertLine(++i, "progress.folderiize", "FolderSize", FolderSize);
				iniFileReaderWriter.InsertLine(++i, "progress.folderitems", "FolderItems", FolderItems);
				iniFileReaderWriter.InsertLine(++i, "progress.folderprocessed", "FolderProcessed", FolderProcessed);
				iniFileReaderWriter.InsertLine(++i, "progress.folderpercent", "FolderPercent", FolderPercent);
				iniFileReaderWriter.InsertLine(++i, "progress.folderbytesprocessed", "FolderBytesProcessed", FolderBytesProcessed);

				iniFileReaderWriter.InsertLine(++i, "progress.itemname", "ItemName", IniFileIOBase.AddQuotes(ItemName));

				iniFileReaderWriter.InsertLine(++i, "progress.totaltokensused", "TotalTokensUsed", TotalTokensUsed);

				// A running or paused session is recorded as Stopped. This also changes the live
				// session's Status, so each save has that side effect.
				if ((_session.Status == SessionStatus.Paused)
					|| (_session.Status == SessionStatus.Processing))
				{
					_session.Status = SessionStatus.Stopped;
				}
				// Written as the enum's integer value; ReadProgressIniFile casts it back.
				iniFileReaderWriter.InsertLine(++i, "progress.sessionstatus", "SessionStatus", (int)_session.Status);
				iniFileReaderWriter.InsertLine(++i, "progress.exitcodemessage", "ExitCodeMessage", IniFileIOBase.AddQuotes(_session.ExitCodeMessage));

				// Taken from the session settings; ReadProgressIniFile reads no such key.
				iniFileReaderWriter.InsertLine(++i, "progress.targetmaillocationlink", "TargetMailLocationLink", IniFileIOBase.AddQuotes(_session.SessionSettings.TargetMailLocationLink));
			}
			catch (Exception rs)
			{
				throw rs;
			}
		}
	}
}
