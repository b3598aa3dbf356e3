/*
 * Code-behind for a WPF page where the user picks a licence edition or goes on to activation,
 * proxy settings or the main page. The constructor binds the page to the shared MainWindow_VM and
 * builds a read-only rich text sentence whose middle part is a hyperlink to the store URL.
 * Hovering over or focusing a named button writes that button's localized title and text into the
 * view model's read-more properties, and ResetLocalHelp restores the defaults only while
 * StackPanelDefault is visible. Clicks hand the work to the view model: SetLicense for an edition,
 * or one of its Load methods to switch pages.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Diagnostics;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Media;
using SyviZa.ViewModel;

namespace SyviZa.View
{
    /// <summary>
    /// Interaction logic for IntroLicenseSelectionPage.xaml
    /// </summary>
    public partial class IntroLicenseSelectionPage : Page
    {
        /// <summary>
        /// Shared view model that is also the DataContext, and every handler on this page writes to
        /// it.
        /// </summary>
        private MainWindow_VM _mainWindow_VM;

        public IntroLicenseSelectionPage(MainWindow_VM mainWindow_VM)
        {
            InitializeComponent();

            _mainWindow_VM = mainWindow_VM;
            // XAML bindings resolve against the view model, so changing its read-more properties
            // updates what the page shows.
            DataContext = _mainWindow_VM;

            _mainWindow_VM.ShowSkipButton = false;

            // IsDocumentEnabled lets the Hyperlink inside the RichTextBox respond to clicks, while
            // read-only and non-focusable keep the text from being edited or getting a caret.
            richtextboxLicenseActivation.IsDocumentEnabled = true;
            richtextboxLicenseActivation.IsReadOnly = true;
            richtextboxLicenseActivation.Focusable = false;

            // The sentence is built as text, link, text, and each localized part falls back to an
            // empty string when its key lookup returns null.
            Paragraph p = new Paragraph() { Padding = new Thickness(0), Margin = new Thickness(0) };
            p.Inlines.Add(App.Localized["txtActivateLicense_1"] ?? "");
            Hyperlink link = new Hyperlink() { IsEnabled = true };
            link.Inlines.Add(App.Localized["txtActivateLicense_2"] ?? "");
            // A click is routed to Link_RequestNavigate, which starts a process for the URI set
            // below.
            link.RequestNavigate += (sender, e) => Link_RequestNavigate(sender, e);
            // The Uri(string) constructor throws if the store setting is null or is not an
            // absolute URI.
            link.NavigateUri = new Uri(App.SyviZaWebsiteStore);
            link.Cursor = System.Windows.Input.Cursors.Hand;
            link.ForceCursor = true;
            // With no text decorations the default underline is removed, so the forced hand cursor
            // is the only sign that the text can be clicked.
            link.TextDecorations = null;
            p.Inlines.Add(link);
            p.Inlines.Add(App.Localized["txtActivateLicense_3"] ?? "");
            richtextboxLicenseActivation.Document.Blocks.Add(p);
        }

        private void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Process.Start(string, string?)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'Process.Start(string, string?)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            // Marking the event handled stops it from being processed further by the page's host.
            e.Handled = true;
        }

        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            _Button_Focus(sender);
        }

        private void Button_GotFocus(object sender, RoutedEventArgs e)
        {
            _Button_Focus(sender);
        }

        /// <summary>
        /// Mouse entry and keyboard focus share this method, so both show the same help text. It
        /// dispatches on the button's XAML Name, and a name not listed leaves the text unchanged.
        /// The cast throws if the sender is not a Button.
        /// </summary>
        private void _Button_Focus(object sender)
        {
            switch (((Button)sender).Name)
            {
                case "buttonConverterLight":
                    _mainWindow_VM.IntroLicenseSelectionPageReadMoreTitle = App.Localized["lblIntroLicenseSelectionPageConverterLight"] ?? "";
                    _mainWindow_VM.IntroLicenseSelectionPageReadMoreContent = App.Localized["txtIntroLicenseSelectionPageConverterLight"] ?? "";
                    break;
                case "buttonConverter":
                    _mainWindow_VM.IntroLicenseSelectionPageReadMoreTitle = App.Localized["lblIntroLicenseSelectionPageConverter"] ?? "";
                    _mainWindow_VM.IntroLicenseSelectionPageReadMoreContent = App.Localized["txtIntroLicenseSelectionPageConverter"] ?? "";
                    break;
                case "buttonEnterprise":
                    _mainWindow_VM.IntroLicenseSelectionPageReadMoreTitle = App.Localized["lblIntroLicenseSelectionPageEnterprise"] ?? "";
                    _mainWindow_VM.IntroLicenseSelectionPageReadMoreContent = App.Localized["txtIntroLicenseSelectionPageEnterprise"] ?? "";
                    break;
                case "buttonInvestigator":
                    _mainWindow_VM.IntroLicenseSelectionPageReadMoreTitle = App.Localized["lblIntroLicenseSelectionPageInvestigator"] ?? "";
                    _mainWindow_VM.IntroLicenseSelectionPageReadMoreContent = App.Localized["txtIntroLicenseSelectionPageInvestigator"] ?? "";
                    break;
                case "buttonGotoActivatePanel":
                    _mainWindow_VM.IntroLicenseSelectionPageReadMoreTitle = App.Localized["lblIntroLicenseSelectionPageActivateLicense"] ?? "";
                    _mainWindow_VM.IntroLicenseSelectionPageReadMoreContent = App.Localized["txtIntroLicenseSelectionPageActivateLicense"] ?? "";
                    break;
            }
        }

        private void ResetLocalHelp(object sender, MouseEventArgs e)
        {
            // When the default panel is hidden, the text from the last button stays in place.
            if (StackPanelDefault.Visibility == Visibility.Visible)
            {
                _mainWindow_VM.IntroLicenseSelectionPageReadMoreTitle = App.Localized["lblDefaultIntroLicenseSelectionPageReadMoreTitle"] ?? "";
                _mainWindow_VM.IntroLicenseSelectionPageReadMoreContent = App.Localized["txtDefaultIntroLicenseSelectionPageReadMoreContent"] ?? "";
            }
        }

        /// <summary>
        /// Example: clicking buttonConverter on a server edition only shows the warning and sets no
        /// licence, while buttonEnterprise has no server check and sets its edition in every case.
        /// Each edition is created with both flags false and passed with two empty strings.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "buttonConverterLight":
                    if (App.IsServerEdition)
                    { _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgWindowsServer"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false); }
                    else
                    { _mainWindow_VM.SetLicense(new A4MEdition(Edition.ConverterLight, false, false), "", ""); }
                    break;
                case "buttonConverter":
                    if (App.IsServerEdition)
                    { _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgWindowsServer"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false); }
                    else
                    { _mainWindow_VM.SetLicense(new A4MEdition(Edition.Converter, false, false), "", ""); }
                    break;
                case "buttonEnterprise":
                    _mainWindow_VM.SetLicense(new A4MEdition(Edition.Enterprise, false, false), "", "");
                    break;
                case "buttonInvestigator":
                    if (App.IsServerEdition)
                    { _mainWindow_VM.MainWindow.ShowMessage(App.Localized["msgWindowsServer"] ?? "", App.SyviZa, MessageBoxDlgButtons.OK, System.Drawing.SystemIcons.Warning, MessageBoxDefaultButton.Button1, false); }
                    else
                    { _mainWindow_VM.SetLicense(new A4MEdition(Edition.Investigator, false, false), "", ""); }
                    break;
                case "buttonGotoActivatePanel":
                    // The activate button changes the page instead of setting a licence.
                    _mainWindow_VM.LoadIntroActivationLicensePage();
                    break;

            }
        }

        private void buttonShowProxySettingsPage_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.LoadProxySettings_IntroPage();
        }

        /// <summary>
        /// Continuing the trial and skipping both lead to the main page.
        /// </summary>
        private void ButtonContinueTrial_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.LoadMainPage();
        }

        private void ButtonSkip_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow_VM.LoadMainPage();
        }

        private void IntroLicenseSelectionPage_Loaded(object sender, RoutedEventArgs e)
        {
            // This page shows the start menu in place of the standard one; a licence is asked for
            // here, so Create license signature is shown too (it stays shown afterwards).
            _mainWindow_VM.ShowStartMenu = true;
            _mainWindow_VM.ShowCreateLicenseSignatureMenuItem = true;
            _mainWindow_VM.ShowStandardMenu = false;
            // Focus goes to the page grid so that keyboard input starts inside this page.
            gdIntroLicenseSelectionPage.Focus();
        }

        private void HlkComparisonTable_Click(object sender, RoutedEventArgs e)
        {
            // The comparison table link is opened through the view model's OpenURL and not through
            // RequestNavigate.
            _mainWindow_VM.OpenURL(App.SyviZaWebsiteComparisonTable);
        }
    }
}
