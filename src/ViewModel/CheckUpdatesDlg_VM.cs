/*
 * Holds the bindable state of a message-style dialog with up to two buttons, an optional checkbox
 * and a zoom factor. Each property setter stores the value and raises a change notification
 * through the base class only when the value differs, so assigning the same value again is silent.
 * The constructor fixes the starting layout in order: zoom first, then one visible default button
 * captioned OK, then checkbox visibility.
 */
using System.Drawing;

namespace SyviZa.ViewModel
{
	public class CheckUpdatesDlg_VM : MVVM.Base_VM
	{
		private string _caption;
		private Icon _icon;
		private string _text;
		private string _updateVersion;
		private string _downloadLink;
		private string _whatsNewLink;
		private string _captionButton1;
		private string _captionButton2;
		private bool _isCheckboxVisible;
		private bool _checked;
		private string _checkboxContent;
		private double _zoom;

		/// <summary>
		/// The IsDefault and IsVisible pairs are plain auto-properties with no change notification,
		/// so values set after a view has read them are not reported.
		/// </summary>
		public bool IsDefault1 { get; set; }
		public bool IsDefault2 { get; set; }

		public bool IsVisible1 { get; set; }
		public bool IsVisible2 { get; set; }

		/// <summary>
		/// Public field rather than a property; nothing here assigns it or raises a notification
		/// for it.
		/// </summary>
		public MessageBoxDlgResult Result;

		#region Constructor
		public CheckUpdatesDlg_VM(double zoom, bool isCheckboxVisible = false)
		{
			Zoom = zoom;
			_InitButtons();
			IsCheckboxVisible = isCheckboxVisible;
		}

		/// <summary>
		/// Starts with one visible button, made default and captioned OK; the second button stays
		/// hidden and not default, and its caption stays null until CaptionButton2 is set.
		/// </summary>
		private void _InitButtons()
		{
			IsVisible1 = true;
			IsVisible2 = false;

			CaptionButton1 = "OK";
			IsDefault1 = true;
		}

		#endregion

		#region Properties

		public string Caption
		{
			get { return _caption; }
			set
			{
				if (_caption != value)
				{
					_caption = value;
					NotifyPropertyChanged("Caption");
				}
			}
		}

		/// <summary>
		/// Icon defines no equality operator of its own, so this check compares references:
		/// assigning a different Icon object notifies even if it shows the same image.
		/// </summary>
		public Icon Icon
		{
			get { return _icon; }
			set
			{
				if (_icon != value)
				{
					_icon = value;
					NotifyPropertyChanged("Icon");
				}
			}
		}

		public string Text
		{
			get { return _text; }
			set
			{
				if (_text != value)
				{
					_text = value;
					NotifyPropertyChanged("Text");
				}
			}
		}

		public string UpdateVersion
		{
			get { return _updateVersion; }
			set
			{
				if (_updateVersion != value)
				{
					_updateVersion = value;
					NotifyPropertyChanged("UpdateVersion");
				}
			}
		}

		public string DownloadLink
		{
			get { return _downloadLink; }
			set
			{
				if (_downloadLink != value)
				{
					_downloadLink = value;
					NotifyPropertyChanged("DownloadLink");
				}
			}
		}

		public string WhatsNewLink
		{
			get { return _whatsNewLink; }
			set
			{
				if (_whatsNewLink != value)
				{
					_whatsNewLink = value;
					NotifyPropertyChanged("WhatsNewLink");
				}
			}
		}

		public string CaptionButton1
		{
			get { return _captionButton1; }
			set
			{
				if (_captionButton1 != value)
				{
					_captionButton1 = value;
					NotifyPropertyChanged("CaptionButton1");
				}
			}
		}

		public string CaptionButton2
		{
			get { return _captionButton2; }
			set
			{
				if (_captionButton2 != value)
				{
					_captionButton2 = value;
					NotifyPropertyChanged("CaptionButton2");
				}
			}
		}

		public bool IsCheckboxVisible
		{
			get { return _isCheckboxVisible; }
			set
			{
				if (_isCheckboxVisible != value)
				{
					_isCheckboxVisible = value;
					NotifyPropertyChanged("IsCheckboxVisible");
				}
			}
		}

		public bool Checked
		{
			get { return _checked; }
			set
			{
				if (_checked != value)
				{
					_checked = value;
					NotifyPropertyChanged("Checked");
				}
			}
		}

		public string CheckboxContent
		{
			get { return _checkboxContent; }
			set
			{
				if (_checkboxContent != value)
				{
					_checkboxContent = value;
					NotifyPropertyChanged("CheckboxContent");
				}
			}
		}

		/// <summary>
		/// Exact double comparison: setting 1.0 over 1.0 is silent, while 1.0000001 over 1.0
		/// notifies.
		/// </summary>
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
