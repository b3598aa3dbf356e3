/*
 * Read-only dialog that shows four Outlook details from its view model as lines of a single
 * rich-text paragraph. OK closes it, and Copy puts the whole text on the clipboard before closing.
 */
using System;
using System.Windows;
using SyviZa.Tools;
using SyviZa.ViewModel;

namespace SyviZa.View
{
	public partial class MSOutlookInfoDlg : Window
	{
		private MSOutlookInfoDlg_VM _mSOutlookInfoDlg_VM;

		public string Caption { get; set; }

		public MSOutlookInfoDlg(MSOutlookInfoDlg_VM mSOutlookInfoDlg_VM, Window window, string caption)
		{
			_mSOutlookInfoDlg_VM = mSOutlookInfoDlg_VM;
			// Assigned before InitializeComponent so XAML bindings see the view model while
			// loading.
			DataContext = _mSOutlookInfoDlg_VM;
			Caption = caption;
			InitializeComponent();
			// Applied after InitializeComponent so the passed caption replaces any title set in
			// markup.
			Title = Caption;
			Owner = window;
			ShowInTaskbar = false;
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			IconHelper.RemoveIcon(this);
			IconHelper.RemoveMinMaxIcons(this);
			DarkModeHelper.InitCaptionDarkMode(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			rtbxMSOutlookInfo.IsDocumentEnabled = true;
			rtbxMSOutlookInfo.IsReadOnly = true;
			rtbxMSOutlookInfo.Focusable = false;

			var paragraph = new System.Windows.Documents.Paragraph();
			paragraph.Padding = new Thickness(0);
			paragraph.Margin = new Thickness(0);

			// Removes the document's existing blocks so that only the paragraph built here
			// remains.
			rtbxMSOutlookInfo.Document.Blocks.Clear();
			var locationText = "Location: " + _mSOutlookInfoDlg_VM.Location;
			paragraph.Inlines.Add(locationText + Environment.NewLine);
			var versionText = "Version: " + _mSOutlookInfoDlg_VM.Version;
			paragraph.Inlines.Add(versionText + Environment.NewLine);
			var bitnessText = "Bitness: " + _mSOutlookInfoDlg_VM.Bitness;
			paragraph.Inlines.Add(bitnessText + Environment.NewLine);
			var pstMaxSizeText = "PST max. size: " + _mSOutlookInfoDlg_VM.PstMaxSize;
			// The last line gets no trailing newline, which avoids an empty line at the end.
			paragraph.Inlines.Add(pstMaxSizeText);

			rtbxMSOutlookInfo.Document.Blocks.Add(paragraph);

			BtnOk.Focus();
		}

		private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Escape)
			{
				// Closing without setting DialogResult makes ShowDialog return false.
				this.Close();
			}
		}

		private void BtnOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void BtnCopy_Click(object sender, RoutedEventArgs e)
		{
			rtbxMSOutlookInfo.SelectAll();
			rtbxMSOutlookInfo.Copy();
			DialogResult = true;
		}
	}
}
