/*
 * Holds four text values and a zoom factor for an information dialog; each setter raises a change
 * notification only when the value differs.
 */
using System;

namespace SyviZa.ViewModel
{
	public class MSOutlookInfoDlg_VM : MVVM.Base_VM
	{
		private string _location;
		private string _version;
		private string _bitness;
		private string _pstMaxSize;
		private double _zoom;

		/// <summary>
		/// Public field with no change notification; nothing here assigns it.
		/// </summary>
		public MessageBoxDlgResult Result;

		#region Constructor
		/// <summary>
		/// Zoom is copied once from the main window view model; the four text properties start null
		/// until set.
		/// </summary>
		public MSOutlookInfoDlg_VM(MainWindow_VM mainWindow_VM)
		{
			Zoom = mainWindow_VM.Zoom;
		}

		#endregion

		#region Properties

		public string Location
		{
			get { return _location; }
			set
			{
				if (_location != value)
				{
					_location = value;
					NotifyPropertyChanged("Location");
				}
			}
		}

		public string Version
		{
			get { return _version; }
			set
			{
				if (_version != value)
				{
					_version = value;
					NotifyPropertyChanged("Version");
				}
			}
		}

		public string Bitness
		{
			get { return _bitness; }
			set
			{
				if (_bitness != value)
				{
					_bitness = value;
					NotifyPropertyChanged("Bitness");
				}
			}
		}

		public string PstMaxSize
		{
			get { return _pstMaxSize; }
			set
			{
				if (_pstMaxSize != value)
				{
					_pstMaxSize = value;
					NotifyPropertyChanged("PstMaxSize");
				}
			}
		}

		public double Zoom
		{
			get { return _zoom; }
			set
			{
				if (_zoom != value)
				{
					_zoom = value;
					NotifyPropertyChanged("Zoom");
				}
			}
		}
		#endregion
	}
}
