/*
 * Fills a list with blog news from the server, keeping only items whose validity rule matches the
 * file version of the running executable. ReloadNews resets the view model's news, asks the main
 * window view model for the news, and shows an error text on failure. On success it filters the
 * items with CompareVersions, adds the matching ones and binds the list again. Loading the list
 * triggers a reload, and the hyperlink opens the selected item's link only for http or https
 * addresses.
 */
using SyviZa.ViewModel;
using SyviZa.Model;
using System;
using System.Web;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace SyviZa.View
{
	/// <summary>
	/// Interaction logic for BlogInsertPage.xaml
	/// </summary>
	public partial class BlogInsertPage
	{
		#region [ Declarations ]

		private NewsInsertPage_VM _newsInsertPage_VM;

		#endregion

		#region [ Constructors ]

		public BlogInsertPage(NewsInsertPage_VM newsInsertPage_VM)
		{
			InitializeComponent();

			_newsInsertPage_VM = newsInsertPage_VM;
			// the page VM provides strings to the UIelements like texboxes and labels
			this.DataContext = _newsInsertPage_VM;
		}


		#endregion

		#region [ Public methods ]

		public void ResetNews()
		{
			lvNews.ItemsSource = _newsInsertPage_VM.ResetNews();
		}


		public void ReloadNews()
		{
			_newsInsertPage_VM.ResetNews();
			lvNews.ItemsSource = null;

			// Get the app news from server
			GetAppNewsArgs getAppNewsArgs = MainWindow_VM.Get().GetAppNewsArgs();

			// A nonzero error code or a null result binds the freshly reset News collection, so
			// the list shows no items under the error text.
			if (getAppNewsArgs.ErrorCode != 0 || getAppNewsArgs.Result == null)
			{
				_newsInsertPage_VM.NewsErrorDescription = "Unable to collect news from server.";
				_newsInsertPage_VM.IsNewsErrorVisible = true;
				lvNews.ItemsSource = _newsInsertPage_VM.News;
				return;
			}
			else
			{
				_newsInsertPage_VM.NewsErrorDescription = "";
				_newsInsertPage_VM.IsNewsErrorVisible = false;
			}

			// < or > means 'smaller than' or 'larger than' the current version
			// no operand means 'equel to' current version
			// remove < or > in order to compare version numbers
			int[] version = { 0 };
			try
			{
				version = Array.ConvertAll(FileVersionInfo.GetVersionInfo(App.A4M32ExeName).FileVersion.Split('.'), int.Parse);
			}
			catch (Exception){}

			if (getAppNewsArgs.Result.Data != null && getAppNewsArgs.Result.Data.Items.Count > 0)
			{
				for (int index = 0; index < getAppNewsArgs.Result.Data.Items.Count; index++)
				{
					// check whether items are valid for this version
					bool isValid = true;
					string validity = getAppNewsArgs.Result.Data.Items[index].Validity;
					if (!string.IsNullOrEmpty(validity))
					{
						// A "<" prefix means the item is valid only when the current version is
						// smaller, and ">" only when it is larger. No prefix needs equality. For
						// example, with current 2.0.5 and "<2.1": 2 equals 2, then 0 is less than
						// 1, so cmp is -1 and the item is kept.
						string firstChar = validity.Substring(0, 1);
						if (firstChar == "<" || firstChar == ">")
						{
							validity = validity.Substring(1);
						}
						int[] itemVersion = Array.ConvertAll(validity.Split('.'), int.Parse);
						int cmp = CompareVersions(version, itemVersion);
						isValid = (((firstChar == "<") && (cmp < 0)) || ((firstChar == ">") && (cmp > 0)) ||
							((firstChar != "<") && (firstChar!=">") && (cmp == 0)));
					}

					// Add News
					string type = getAppNewsArgs.Result.Data.Items[index].Type;
					// Items of any type other than "Blog" are dropped, even when their version is
					// valid.
					if (isValid && type == "Blog")
					{
						NewsItem newsItem = new NewsItem
						{
							Type = type,
							Date = getAppNewsArgs.Result.Data.Items[index].Date,
							License = getAppNewsArgs.Result.Data.Items[index].License,
							Title = getAppNewsArgs.Result.Data.Items[index].Title,
							Info = getAppNewsArgs.Result.Data.Items[index].Info,
							LinkText = getAppNewsArgs.Result.Data.Items[index].LinkText,
							Link = getAppNewsArgs.Result.Data.Items[index].Link
						};
						_newsInsertPage_VM.AddNews(newsItem);
					}
				}
			}
			lvNews.ItemsSource = _newsInsertPage_VM.News;
		}

		/// <summary>
		/// Missing components count as 0, so {1,2} equals {1,2,0,0}. The sign of the first
		/// differing component decides the result, so {1,10} is larger than {1,9}.
		/// </summary>
		private static int CompareVersions(int[] a, int[] b)
		{
			for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
			{
				int x = i < a.Length ? a[i] : 0;
				int y = i < b.Length ? b[i] : 0;
				if (x != y)
				{
					return x.CompareTo(y);
				}
			}
			return 0;
		}

		#endregion

		#region [ EventHandlers ]

		#region [ Window events ]

		private void LvNews_Loaded(object sender, RoutedEventArgs e)
		{
			ReloadNews();
			// Selects the first news entry after the reload has bound the list.
			lvNews.SelectedIndex = 0;
		}

		#endregion

		#region [ User events ]


		private void HlkLatestNews_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// With no selection the cast result is null, and the empty catch makes the click
				// do nothing.
				string link = ((NewsItem_VM)lvNews.SelectedItem).Link;
				if (Uri.TryCreate(link, UriKind.Absolute, out Uri uri) &&
					(uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
				{
					Process.Start(uri.AbsoluteUri);
				}
			}
			catch (System.Exception) { }
		}

		#endregion

		#region [ Misc events ]

		private void ListBoxItem_PreviewGotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			// The handler is attached to each list item, so sender is that item.
			ListBoxItem lvi = (ListBoxItem)sender;
			// The ListBoxItem will be selected when it gets keyboard focus
			lvi.IsSelected = true;
		}

		#endregion

		#endregion

	}
}
