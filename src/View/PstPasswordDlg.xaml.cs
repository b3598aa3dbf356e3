/*
 * Modal dialog that shows a password box pre-filled with the given PST password and closes with a
 * true result on OK.
 */
using System;
using System.Windows;
using System.Text.RegularExpressions;

namespace SyviZa.View
{
	public partial class PstPasswordDlg : Window
	{
		private static readonly Regex _regex = new Regex("[^0-9]+");
		private string _pstPassword;

		private static bool IsTextAllowed(string text)
		{
			return !_regex.IsMatch(text);
		}

		public PstPasswordDlg(Window window, string pstPassword)
		{
			InitializeComponent();
			_pstPassword = pstPassword;
			Owner = window;
			ShowInTaskbar = false;
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			Tools.IconHelper.RemoveIcon(this);
			Tools.IconHelper.RemoveMinMaxIcons(this);
			Tools.DarkModeHelper.InitCaptionDarkMode(this);
		}

		private void btnDialogOk_Click(object sender, RoutedEventArgs e)
		{			
			DialogResult = true;
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			// Filled in once the content has rendered, then focused so typing goes straight into
			// the box.
			pwdPstFile.Password = _pstPassword;
			pwdPstFile.Focus();
		}
	}
}
