/*
 * Displays a dialog bound to a view model. The constructor copies caption, icon visibility and
 * checkbox text from the view model and sets the owner. On load, a read-only rich text box is
 * filled with bold message text, a version string and two numbered hyperlinks. A button click maps
 * the button's label to a result stored on the view model.
 */
#pragma warning disable CS8632

using SyviZa.Tools;
using SyviZa.ViewModel;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

namespace SyviZa.View
{
	/// <summary>
	/// Interaction logic for CheckUpdatesDlg.xaml
	/// </summary>
	public partial class CheckUpdatesDlg : Window
	{
		#region Private Fields

		private CheckUpdatesDlg_VM _checkUpdatesDlg_VM;

		#endregion Private Fields

		#region Public Fields

		/// <summary>
		/// Shared by all instances; it is set from IsActive on each activation and deactivation, so
		/// it reflects the instance whose focus changed last.
		/// </summary>
		public static bool IsThereActiveInstance = false;

		#endregion Public Fields

		#region Public Constructors

		public CheckUpdatesDlg(Window window, CheckUpdatesDlg_VM checkUpdatesDlg_VM)
		{
			InitializeComponent();

			_checkUpdatesDlg_VM = checkUpdatesDlg_VM;

			DataContext = _checkUpdatesDlg_VM;

			// The icon panel and the separator are mutually exclusive: when there is no icon, the
			// separator is shown instead.
			stpIcon.Visibility = _checkUpdatesDlg_VM.Icon == null ?
				Visibility.Collapsed : Visibility.Visible;

			stpSeparator.Visibility = _checkUpdatesDlg_VM.Icon == null ?
				Visibility.Visible : Visibility.Collapsed;

			// A null, empty or whitespace caption falls back to the application name.
			Title = string.IsNullOrWhiteSpace(_checkUpdatesDlg_VM.Caption) ?
				App.SyviZa : _checkUpdatesDlg_VM.Caption;

			CheckBox.Content = this._checkUpdatesDlg_VM.CheckboxContent;

			this.Owner = window;

			this.ShowInTaskbar = false;
		}

		#endregion Public Constructors

		#region Private Methods

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Matching uses the displayed label text, so any label not listed here, such as a
			// localized one, yields None.
			switch ((sender as Button).Content.ToString())
			{
				case "OK":
					_checkUpdatesDlg_VM.Result = MessageBoxDlgResult.OK;
					break;

				case "Cancel":
					_checkUpdatesDlg_VM.Result = MessageBoxDlgResult.Cancel;
					break;

				case "Abort":
					_checkUpdatesDlg_VM.Result = MessageBoxDlgResult.Abort;
					break;

				case "Retry":
					_checkUpdatesDlg_VM.Result = MessageBoxDlgResult.Retry;
					break;

				case "Ignore":
					_checkUpdatesDlg_VM.Result = MessageBoxDlgResult.Ignore;
					break;

				case "Yes":
					_checkUpdatesDlg_VM.Result = MessageBoxDlgResult.Yes;
					break;

				case "No":
					_checkUpdatesDlg_VM.Result = MessageBoxDlgResult.No;
					break;

				default:
					_checkUpdatesDlg_VM.Result = MessageBoxDlgResult.None;
					break;
			}

			// Every path, including the default case, closes the dialog with a true DialogResult.
			DialogResult = true;
		}

		private void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Starts a process with the link's absolute URI as its file name; marking the event
			// handled stops further routing.
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}

		protected override void OnActivated(EventArgs e)
		{
			IsThereActiveInstance = IsActive;
		}

		protected override void OnDeactivated(EventArgs e)
		{
			IsThereActiveInstance = IsActive;
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			IconHelper.RemoveIcon(this);
			IconHelper.RemoveMinMaxIcons(this);
			DarkModeHelper.InitCaptionDarkMode(this);
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			// Escape closes the dialog without passing through Button_Click, so Result keeps its
			// earlier value.
			if (e.Key == Key.Escape)
				this.Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// IsDocumentEnabled lets the embedded hyperlinks react to clicks, and turning off
			// focus keeps the read-only box out of keyboard focus.
			richtextboxLink.IsDocumentEnabled = true;
			richtextboxLink.IsReadOnly = true;
			richtextboxLink.Focusable = false;

			var p = new Paragraph()
			{
				Padding = new Thickness(0),
				Margin = new Thickness(0),
			};

			p.Inlines.Add(new Bold(new Run(_checkUpdatesDlg_VM.Text)));
			p.Inlines.Add(Environment.NewLine);

			p.Inlines.Add(_checkUpdatesDlg_VM.UpdateVersion);
			p.Inlines.Add(Environment.NewLine + Environment.NewLine);

			// 1 - What's new.
			var h1 = new Hyperlink()
			{
				IsEnabled = true
			};

			h1.Inlines.Add("1 - ");
			// A missing localized string becomes empty, so only the number prefix remains.
			h1.Inlines.Add(App.Localized["strWhatsNewLink"] ?? "");

			h1.RequestNavigate += (link_sender, link_e) =>
			{
				Link_RequestNavigate(link_sender, link_e);
			};

			// The Uri constructor throws if the link is malformed or relative.
			h1.NavigateUri = new Uri(_checkUpdatesDlg_VM.WhatsNewLink);

			h1.Cursor = Cursors.Hand;
			h1.ForceCursor = true;
			// Null removes the default underline, and the forced hand cursor shows that the link
			// is clickable.
			h1.TextDecorations = null;
			p.Inlines.Add(h1);
			p.Inlines.Add(Environment.NewLine);

			// 2 - Download the update here.
			var h2 = new Hyperlink()
			{
				IsEnabled = true
			};

			h2.Inlines.Add("2 - ");
			h2.Inlines.Add(App.Localized["strDownloadUpdate"] ?? "");

			h2.RequestNavigate += (link_sender, link_e) =>
			{
				Link_RequestNavigate(link_sender, link_e);
			};

			h2.NavigateUri = new Uri(_checkUpdatesDlg_VM.DownloadLink);

			h2.Cursor = Cursors.Hand;
			h2.ForceCursor = true;
			h2.TextDecorations = null;
			p.Inlines.Add(h2);
			p.Inlines.Add(Environment.NewLine + Environment.NewLine);

			richtextboxLink.Document.Blocks.Add(p);
		}

		#endregion Private Methods
	}
}
