/*
 * Turns one NewsItem model into display values: type flags, title, a localized "Published:" date,
 * info, link, link text, and CanShowItem. CanShowItem filters the item by the license of the
 * running program. All conversion happens once in the constructor, which reads the model only
 * there. Every text field that is present has doubled slashes collapsed to single ones.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using SyviZa.Tools;
using SyviZa.Model;
using Newtonsoft.Json;
using MVVM;
using System.Windows.Threading;

namespace SyviZa.ViewModel {
    public class NewsItem_VM: Base_VM {
        private SolidColorBrush _bgNewsItem;
        private string _title;
        private string _date;
        private string _license;
        private string _info;
        private string _link;
        private string _linkText;
        private bool _canShowItem;

        public NewsItem_VM(NewsItem newsItem) {
            string type = newsItem.Type;
            // Exact, case-sensitive matches. An unrecognised type leaves all four flags false.
            IsBlog = type=="Blog";
            IsDownload = type=="Download";
            IsWarning = type=="Warning";
            IsNews = type=="News";
            // Null fields stay null. Replace turns "a//b" into "a/b".
            if (newsItem.Title!=null)
                _title = newsItem.Title.Replace("//", "/");
            if (newsItem.Date!=null) {
                _date = newsItem.Date.Replace("//", "/");
                // Expects year, month and day at fixed offsets 0-3, 5-6 and 8-9, whatever the
                // separators are. A "yyyy-mm-dd" text is parsed and rewritten in the current
                // culture's short date form.
                string year = _date.Substring(0, 4);
                string month = _date.Substring(5, 2);
                string day = _date.Substring(8, 2);
                try {
                    DateTime dt = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
                    _date = dt.ToShortDateString();
                }
                catch (Exception) { }
                // The prefix is added whether or not the reformatting succeeded.
                _date = "Published: "+ _date;
            }

            // Shown by default. Only a non-empty license text below can hide it.
            CanShowItem = true;
            if (newsItem.License!=null) {
                _license = newsItem.License.Replace("//", "/");
                if (!string.IsNullOrEmpty(_license)) {
                    // An item that names Converter, Investigator or Enterprise passes only if its
                    // text also contains the current edition name. One that names none of these
                    // three always passes this gate.
                    if ((!_license.Contains("Converter")&&!_license.Contains("Investigator")&&!_license.Contains("Enterprise"))||
                        _license.Contains(MainWindow_VM.Get().A4MLicense.EditionName)) {
                        // If the text names any of Light, Trial, Full or Debug, the item is shown
                        // only when one of the named kinds matches the running license. For
                        // example, "Trial Full" shows for a trial or a full version and hides for
                        // a light one. Without any of these words the item stays visible.
                        if (_license.Contains("Light")||_license.Contains("Trial")||_license.Contains("Full")||_license.Contains("Debug")) {
                            CanShowItem = false;
                            if (_license.Contains("Light"))
                                CanShowItem = MainWindow_VM.Get().A4MLicense.IsLightEdition;
                            // Each later check runs only while the item is still hidden, so a
                            // match found earlier is never overwritten.
                            if (!CanShowItem&&_license.Contains("Trial"))
                                CanShowItem = MainWindow_VM.Get().A4MLicense.IsTrialVersion;
                            if (!CanShowItem&&_license.Contains("Full"))
                                CanShowItem = MainWindow_VM.Get().A4MLicense.IsFullVersion;
                            if (!CanShowItem&&_license.Contains("Debug"))
                                CanShowItem = MainWindow_VM.Get().A4MLicense.IsDebugVersion;
                        }
                    }
                    else
                        CanShowItem = false;
                }
            }
            if (newsItem.Info!=null)
                _info = newsItem.Info.Replace("//", "/");
            if (newsItem.LinkText!=null)
                _linkText = newsItem.LinkText.Replace("//", "/");
            if (newsItem.Link!=null) {
                _link = newsItem.Link.Replace("//", "/");
                // With no link text, the link itself is used as its text.
                if (_linkText==null)
                    _linkText = _link;
            }
        }

        public SolidColorBrush BgNewsItem {
            get { return _bgNewsItem; }
            set {
                if (_bgNewsItem!=value) {
                    _bgNewsItem = value;
                    NotifyPropertyChanged("BgNewsItem");
                }
            }
        }

        public string Title {
            get { return _title; }
            set {
                if (_title!=value) {
                    _title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        public string Date {
            get { return _date; }
            set {
                if (_date!=value) {
                    _date = value;
                    NotifyPropertyChanged("Date");
                }
            }
        }

        public string Info {
            get { return _info; }
            set {
                if (_info!=value) {
                    _info = value;
                    NotifyPropertyChanged("Info");
                }
            }
        }

        public string Link {
            get { return _link; }
            set {
                if (_link!=value) {
                    _link = value;
                    NotifyPropertyChanged("Link");
                }
            }
        }

        public string LinkText {
            get { return _linkText; }
            set {
                if (_linkText!=value) {
                    _linkText = value;
                    NotifyPropertyChanged("LinkText");
                }
            }
        }

        public bool CanShowItem {
            get { return _canShowItem; }
            set {
                if (_canShowItem!=value) {
                    _canShowItem = value;
                    NotifyPropertyChanged("CanShowItem");
                }
            }
        }

        /// <summary>
        /// Set in the constructor from the item type and never notify.
        /// </summary>
        public bool IsBlog { get; set; }
        public bool IsDownload { get; set; }
        public bool IsWarning { get; set; }
        public bool IsNews { get; set; }
    }
}
