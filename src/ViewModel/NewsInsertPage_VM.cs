/*
 * Backs a page that lists news entries as NewsItem_VM objects, with a zoom and a preselect flag
 * passed in. AddNews wraps each model item and appends it, and ResetNews replaces the list. The
 * error text and the two error-visibility properties notify on change but are never set by this
 * class. Palette and title come from MainWindow_VM.Get() on every read.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Windows;
using SyviZa.Tools;
using SyviZa.Model;
using Newtonsoft.Json;
using MVVM;
using System.Windows.Threading;

namespace SyviZa.ViewModel {
    public class NewsInsertPage_VM: Base_VM {
        /// <summary>
        /// No reference is stored here. Each read goes through the static accessor.
        /// </summary>
        public Palette Palette { get { return MainWindow_VM.Get().Palette; } }
        public string MainWindowTitle { get { return MainWindow_VM.Get().MainWindowTitle; } }
        /// <summary>
        /// Plain properties without notification. Preselect is fixed by the constructor argument
        /// unless other code sets it.
        /// </summary>
        public int SelectedIndex { get; set; }
        public bool Preselect { get; set; }

        public ObservableCollection<NewsItem_VM> News { get; private set; }

        public NewsInsertPage_VM(double zoom, bool preselect) {
            Zoom = zoom;
            Preselect = preselect;
            ResetNews();
        }

        public void AddNews(NewsItem newsItem) {
            // Any exception while building the entry, including one from the date or license
            // handling in NewsItem_VM, is swallowed, and that item is skipped.
            try {
                var newsItemVM = new NewsItem_VM(newsItem);
                News.Add(newsItemVM);
            }
            catch (Exception) {
            }
        }

        public ObservableCollection<NewsItem_VM> ResetNews() {
            // The old instance is cleared before it is replaced, so views still bound to it empty
            // out. The new one is returned for rebinding.
            News?.Clear();
            News = new ObservableCollection<NewsItem_VM>();

            return News;
        }

        private string _newsErrorDescription;
        public string NewsErrorDescription {
            get { return _newsErrorDescription; }
            set {
                if (_newsErrorDescription!=value) {
                    _newsErrorDescription = value;
                    NotifyPropertyChanged("NewsErrorDescription");
                }
            }
        }

        /// <summary>
        /// Kept apart from IsNewsErrorVisible. Nothing in this class keeps the two in step.
        /// </summary>
        private Visibility _newsErrorVisibility;
        public Visibility NewsErrorVisibility {
            get { return _newsErrorVisibility; }
            set {
                if (_newsErrorVisibility!=value) {
                    _newsErrorVisibility = value;
                    NotifyPropertyChanged("NewsErrorVisibility");
                }
            }
        }

        private bool _isNewsErrorVisible;
        public bool IsNewsErrorVisible {
            get { return _isNewsErrorVisible; }
            set {
                if (_isNewsErrorVisible!=value) {
                    _isNewsErrorVisible = value;
                    NotifyPropertyChanged("IsNewsErrorVisible");
                }
            }
        }

        private double _zoom;
        public double Zoom {
            get { return _zoom; }
            private set {
                if (_zoom!=value) {
                    _zoom = value;
                    NotifyPropertyChanged("Zoom");
                }
            }
        }
    }
}
