/*
 * Fills a list view with news entries fetched through the main window view model. It keeps only
 * the entries whose version rule matches the running executable's file version and whose type is
 * not "Blog". ReloadNews drives the flow: it clears the view model's list and fetches the news. On
 * failure it shows an error message; otherwise it converts each kept entry into a NewsItem, adds
 * it to the view model, and binds the view model's News collection to lvNews. Loading the list
 * triggers a reload and can preselect the first entry. Clicking the link opens the selected
 * entry's link, and keyboard focus on an item selects it so the click reads that entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using SyviZa.Model;
using SyviZa.ViewModel;

namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for NewsInsertPage.xaml
    /// </summary>
    public partial class NewsInsertPage : Page
    {
        #region Fileds and Properties
        // ######################################## Fileds and Properties ########################################
        private NewsInsertPage_VM _newsInsertPage_VM;
        #endregion

        #region Methods
        // ############################################# Methods #############################################
        public NewsInsertPage(NewsInsertPage_VM newsInsertPage_VM)
        {
            // Initializes the component.
            InitializeComponent();

            // Assign Properties of the view model to the fields.
            _newsInsertPage_VM = newsInsertPage_VM;

            // Assign the view model to the data context.
            DataContext = _newsInsertPage_VM; 
        }

        /// <summary>
        /// Runs each time the list loads, so the news is fetched again on every load. The first
        /// entry is selected only when the view model asks for preselection and the reload left
        /// nothing selected.
        /// </summary>
        private void LvNews_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadNews();

            if (_newsInsertPage_VM.Preselect && lvNews.SelectedIndex < 0)
            {
                lvNews.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Rebinds the list to whatever collection the view model's ResetNews returns, without
        /// fetching anything from the server.
        /// </summary>
        public void ResetNews()
        {
            lvNews.ItemsSource = _newsInsertPage_VM.ResetNews();
        }

        public void ReloadNews()
        {
            // (1) Create an empty News List, but keep the App News
            _newsInsertPage_VM.ResetNews();
            // The list stays unbound until one of the two exits below binds it again to the view
            // model's News.
            lvNews.ItemsSource = null;

            // (2) Retrieve News from the server
            GetAppNewsArgs getAppNewsArgs = MainWindow_VM.Get().GetAppNewsArgs();

            // A nonzero error code and a missing result both count as failure. The list is then
            // bound to News as ResetNews left it, the message is shown, and no entries are added.
            if (getAppNewsArgs.ErrorCode != 0 || getAppNewsArgs.Result == null)
            {
                _newsInsertPage_VM.NewsErrorDescription = "Unable to collect news from server. Check your Internet connection or your HTTP proxy settings.";
                _newsInsertPage_VM.IsNewsErrorVisible = true;
                lvNews.ItemsSource = _newsInsertPage_VM.News;
                return;
            }

            // Clearing these on success hides a message left by an earlier failed reload.
            _newsInsertPage_VM.NewsErrorDescription = "";
            _newsInsertPage_VM.IsNewsErrorVisible = false;


            // (3) Read and format the SyviZa version
            int a4mVersion;
            try
            {
                string[] subParts = System.Diagnostics.FileVersionInfo.GetVersionInfo(App.A4M32ExeName).FileVersion.Split('.');
                string part = subParts[0].PadLeft(2, '0'); ;
                string subPart = subParts[1].PadLeft(2, '0'); ;
                string subSubPart = subParts[2].PadLeft(2, '0'); ;
                string subSubSubPart = subParts[3].PadLeft(4, '0'); ;
                a4mVersion = int.Parse(part + subPart + subSubPart + subSubSubPart);
            }
            catch (Exception)
            {
                // Any failure to read or parse the version lands here. With 0, entries with no
                // rule still pass, "<" rules pass for any nonzero version, and ">" rules never
                // pass.
                a4mVersion = 0;
            }

            // (4) Iterate over the news list that has been retrieved, and filter entries depending on their validity feature
            if (getAppNewsArgs.Result.Data != null && getAppNewsArgs.Result.Data.Items.Count > 0)
            {
                for (int i = 0; i < getAppNewsArgs.Result.Data.Items.Count; i++)
                {
                    // (4.1) Determine whether the News should be included or not
                    bool add = true;
                    string validity = getAppNewsArgs.Result.Data.Items[i].Validity;

                    // An entry without a validity rule is always kept, subject only to the type
                    // check below.
                    if (validity != null)
                    {
                        // A leading "<" or ">" selects a less-than or greater-than test and is
                        // stripped. With any other first character, the whole string is the
                        // version and must equal the app version exactly.
                        string comparisonOperator = validity.Substring(0, 1);
                        if (comparisonOperator == "<" || comparisonOperator == ">")
                        {
                            validity = validity.Substring(1);
                        }
                        string[] subParts = validity.Split('.');
                        string part = subParts[0].PadLeft(2, '0');
                        string subPart = subParts[1].PadLeft(2, '0');
                        string subSubPart = subParts[2].PadLeft(2, '0');
                        string subSubSubPart = subParts[3].PadLeft(4, '0');
                        validity = part + subPart + subSubPart + subSubSubPart;
                        int newsVers = int.Parse(validity);
                        if ((comparisonOperator == "<" && a4mVersion < newsVers) ||
                            (comparisonOperator == ">" && a4mVersion > newsVers) ||
                            (comparisonOperator != "<" && comparisonOperator != ">" && a4mVersion == newsVers)
                        )
                        {
                            add = true;
                        }
                        else
                        {
                            add = false;
                        }
                    }

                    // (4.2) Add News
                    string newsType = getAppNewsArgs.Result.Data.Items[i].Type;
                    // "Blog" entries are never added here, whatever their rule says.
                    if (add && newsType != "Blog")
                    {
                        NewsItem newsItem = new Model.NewsItem()
                        {
                            Type = newsType,
                            Date = getAppNewsArgs.Result.Data.Items[i].Date,
                            License = getAppNewsArgs.Result.Data.Items[i].License,
                            Title = getAppNewsArgs.Result.Data.Items[i].Title,
                            Info = getAppNewsArgs.Result.Data.Items[i].Info,
                            LinkText = getAppNewsArgs.Result.Data.Items[i].LinkText,
                            Link = getAppNewsArgs.Result.Data.Items[i].Link
                        };
                        _newsInsertPage_VM.AddNews(newsItem);
                    }
                }
            }

            // Binding happens only after all additions, so the list shows the full filtered set at
            // once.
            lvNews.ItemsSource = _newsInsertPage_VM.News;
        }
        #endregion

        #region EventHandler
        // ########################################## EventHandler ###########################################
        private void HlkLatestNews_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast throws when nothing is selected or the selection is not a NewsItem_VM.
                // The empty catch turns that, and any failure to start the process, into no
                // action.
                string link = ((NewsItem_VM)lvNews.SelectedItem).Link;
                // Only absolute http or https addresses are passed on; other schemes and relative
                // links are ignored.
                if (Uri.TryCreate(link, UriKind.Absolute, out Uri uri) &&
                    (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(uri.AbsoluteUri);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Selecting the item that receives keyboard focus keeps SelectedItem, which
        /// HlkLatestNews_Click reads, in step with the focused entry.
        /// </summary>
        private void ListBoxItem_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ListBoxItem lbi = sender as ListBoxItem;
            lbi.IsSelected = true;
        }
        #endregion
    }
}
