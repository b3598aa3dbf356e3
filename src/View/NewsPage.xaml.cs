/*
 * Hosts two child pages, one in NewsFrame and one in BlogFrame, and puts the main window into news
 * mode while it is shown. On load it builds both pages with separate NewsInsertPage_VM instances
 * sharing the main window's zoom. It also marks itself as the selected page, registers with the
 * Navigator, and hides the session list after saving whether it was open. On unload it restores
 * that saved state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SyviZa.ViewModel;

namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for NewsPage.xaml
    /// </summary>
    public partial class NewsPage : Page
    {
        #region Fileds and Properties

        // ######################################## Fileds and Properties ########################################
        private NewsPage_VM _newsPage_VM;
        public BlogInsertPage BlogInsertPage { get; set; }
        public NewsInsertPage NewsInsertPage { get; set; }

        #endregion
        #region Methods
        // ############################################# Methods #############################################
        public NewsPage(NewsPage_VM newsPage_VM)
        {
            InitializeComponent();

            _newsPage_VM = newsPage_VM;
            this.DataContext = _newsPage_VM;
        }

        private void NewsPage_Loaded(object sender, RoutedEventArgs e)
        {
            // (1) Create Pages of News Container
            NewsInsertPage_VM news_model = new NewsInsertPage_VM(_newsPage_VM.MainWindow_VM.Zoom, true);
            NewsInsertPage = new NewsInsertPage(news_model);
            this.NewsFrame.Content = NewsInsertPage;

            // The only difference from the news page's view model is the second argument: false
            // here, true above.
            NewsInsertPage_VM blog_model = new NewsInsertPage_VM(_newsPage_VM.MainWindow_VM.Zoom, false);
            this.BlogInsertPage = new BlogInsertPage(blog_model);
            this.BlogFrame.Content = BlogInsertPage;

            // Set this view as active
            _newsPage_VM.MainWindow_VM.SetSelectedPage("NewsPage");
            Navigator.Get().Add(this, _newsPage_VM.MainWindow_VM.SelectedSession, -1);
            // The open state is saved before ShowSessionList hides the list, because
            // NewsPage_Unloaded reads it back to restore the list.
            _newsPage_VM.MainWindow_VM.SavSessionListIsOpen = _newsPage_VM.MainWindow_VM.SessionListIsOpen;
            _newsPage_VM.MainWindow_VM.ShowSessionList(false, true, false);
        }

        private void NewsPage_Unloaded(object sender, RoutedEventArgs e)
        {
            _newsPage_VM.MainWindow_VM.ShowSessionList(_newsPage_VM.MainWindow_VM.SavSessionListIsOpen, true, false);
        }
        #endregion
    }
}
