/*
 * Builds the About dialog's rich-text content when the window loads: a version line, a link,
 * license details, a divider and a legal paragraph. The version comes from the file version of two
 * executables, keeping whichever parses to the higher sortable number, and shows "???" when
 * neither can be read. License lines appear only for non-trial licenses that are not both
 * converter and light edition. OK or Escape close the window.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using SyviZa.Tools;
using SyviZa.ViewModel;

namespace SyviZa.View
{
    public partial class AboutDlg : Window
    {
        /// <summary>
        /// Read by the load handler for license details; also the data context for the XAML
        /// bindings.
        /// </summary>
        private MainWindow_VM _mainWindow_VM;

        public AboutDlg(MainWindow_VM mainWindow_VM, Window window)
        {
            _mainWindow_VM = mainWindow_VM;

            // Set before InitializeComponent so markup bindings resolve against the view model as
            // soon as elements are created.
            DataContext = _mainWindow_VM;

            InitializeComponent();

            Owner = window;
            ShowInTaskbar = false;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Runs here because the native window handle exists only once the source is
            // initialized.
            DarkModeHelper.InitCaptionDarkMode(this);
        }

        /// <summary>
        /// Called when navigating to a hyperlink.
        /// </summary>
        private void Link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Starts the link's absolute URI as a process and marks the event handled so no
            // in-window navigation follows.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void BtnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The tuple names do not match the returned order: the first item is everything before the
        /// last dot, the second is the last part. For "6.3.2.1103" that gives "6.3.2", "1103" and
        /// 603021103, built from "06"+"03"+"02"+"1103".
        /// </summary>
        private (string version, string build, int number) ParseVersion(string filePath)
        {
            // Parse versions like "6.3.2.1103"
            string strVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(filePath).FileVersion;
            var i = strVersion.LastIndexOf(".");
            var strBuild = strVersion.Substring(0, i);
            var strLast = strVersion.Substring(i + 1);

            string[] sVersion = strVersion.Split('.');
            // Pads parts to 2, 2, 2 and 4 digits so the number sorts like the version. Fewer than
            // four parts, a non-numeric part or a value beyond int range throws, and the callers
            // catch it.
            int iSortedNumber = int.Parse(sVersion[0].PadLeft(2, '0') + sVersion[1].PadLeft(2, '0') + sVersion[2].PadLeft(2, '0') + sVersion[3].PadLeft(4, '0'));


            return (strBuild, strLast, iSortedNumber);
        }


        private void AboutDlg_Loaded(object sender, RoutedEventArgs e)
        {
            // Hyperlinks inside a RichTextBox react to clicks only when the document is enabled.
            richtextboxLink.IsDocumentEnabled = true;
            richtextboxLink.IsReadOnly = true;
            richtextboxLink.Focusable = true;

            Paragraph paragraph = new() { Padding = new Thickness(0), Margin = new Thickness(0) };

            string strVersion = "???";
            string strBuild = "???";
            // Stays 0 if the first file can't be parsed, so any readable second version replaces
            // the placeholders.
            int iSortedNumber = 0;

            #region First, try to get the version from A4M32.exe            
            try
            {
                (strVersion, strBuild, iSortedNumber) = ParseVersion(App.A4M32ExeName);
            }
            catch (Exception)
            {
                // ignore if process module can't be found, just fallback to 4M5
            }
            #endregion

            #region Second, try to get the version from A4M5.exe and see if it's more updated than the one for A4M32.
            try
            {
                var (strVersionAs5, strBuildAs5, iSortedNumberAs5) = ParseVersion(App.A4M5GuiExeName);                
                // Only a strictly higher number wins; on a tie the first file's strings stay.
                if (iSortedNumberAs5 > iSortedNumber)
                {
                    strVersion = strVersionAs5;
                    strBuild = strBuildAs5;
                }
            }
            catch (Exception)
            {
                // ignore if process module can't be found.
            }
            #endregion

            string strParagraph;
            strParagraph = App.Localized["strAbout_Part_1"] + strVersion + " (build " + strBuild + ")";
            paragraph.Inlines.Add(strParagraph + Environment.NewLine);

            paragraph.Inlines.Add(App.Localized["strAbout_Part_2"] + Environment.NewLine + Environment.NewLine);

            strParagraph = App.Localized["strAbout_Part_3"] + " ";
            paragraph.Inlines.Add(strParagraph);

            Hyperlink syvizaweb = new Hyperlink() { IsEnabled = true };
            syvizaweb.Inlines.Add(App.Localized["strAbout_Part_4"] ?? "");
            syvizaweb.RequestNavigate += (link_sender, link_e) => { this.Link_RequestNavigate(link_sender, link_e); };
            syvizaweb.NavigateUri = new Uri(App.SyviZaWebsite);
            syvizaweb.Cursor = Cursors.Hand;
            syvizaweb.ForceCursor = true;
            // FindResource throws if this key is missing from the application resources.
            syvizaweb.Style = (Style)Application.Current.FindResource("AccessibleHyperlinkResource");
            paragraph.Inlines.Add(syvizaweb);
            paragraph.Inlines.Add(Environment.NewLine + Environment.NewLine);


            if (!_mainWindow_VM.A4MLicense.IsTrialVersion)
            {
                // Skipped only when both flags are set; either edition flag alone still shows the
                // details.
                if (!(_mainWindow_VM.A4MLicense.IsConverterEdition && _mainWindow_VM.A4MLicense.IsLightEdition))
                {
                    // Activation code
                    if (!(String.IsNullOrEmpty(_mainWindow_VM.A4MLicense.ActivationCode)))
                    {
                        paragraph.Inlines.Add("Activation code: " + _mainWindow_VM.A4MLicense.ActivationCode + Environment.NewLine);
                    }

                    // License issued to...
                    if (!(String.IsNullOrEmpty(_mainWindow_VM.A4MLicense.Licensee)))
                    {
                        paragraph.Inlines.Add("Licensed to " + _mainWindow_VM.A4MLicense.Licensee + Environment.NewLine);
                    }

                    // License expiration date
                    if (_mainWindow_VM.A4MLicense.DateEnd != null)
                    {
                        // Reads fixed positions: four year digits, a separator, two month digits,
                        // a separator, two day digits. Only the parse and date construction sit
                        // inside the try, so an impossible date just omits the line.
                        var strYear = _mainWindow_VM.A4MLicense.DateEnd.Substring(0, 4);
                        var strMonth = _mainWindow_VM.A4MLicense.DateEnd.Substring(5, 2);
                        var strDay = _mainWindow_VM.A4MLicense.DateEnd.Substring(8, 2);
                        try
                        {
                            DateTime dt = new(int.Parse(strYear), int.Parse(strMonth), int.Parse(strDay));
                            paragraph.Inlines.Add("License expires on " + dt.ToShortDateString() + Environment.NewLine);
                        }
                        catch (Exception) { }
                    }
                }
            }


            // Source code/legal
            richtextboxLink.Document.Blocks.Add(paragraph);

            // Divider line between 2 paragraphs
            // Paragraph element doesn't have a BorderBrush and BorderThickness property,
            // so we have to wrap it inside an element that does, such as BlockUIContainer, 
            // which we can then add to the RichTextBox document.
            richtextboxLink.Document.Blocks.Add(new BlockUIContainer(new Border
            {
                BorderBrush = (SystemParameters.HighContrast
                                    ? SystemColors.WindowTextBrush
                                    : Palette.Instance.IsDarkMode
                                        ? Palette.Instance.UiSeparatorBrush
                                        : Brushes.LightGray),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Margin = new Thickness(0, 0, 0, 12)
            }));

            // The legal text gets its own paragraph so it sits below the divider's top border.
            Paragraph paragraphLegal = new() { Padding = new Thickness(0), Margin = new Thickness(0) };
            paragraphLegal.Inlines.Add(App.Localized["strAbout_Part_5"] ?? "");
            richtextboxLink.Document.Blocks.Add(paragraphLegal);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
