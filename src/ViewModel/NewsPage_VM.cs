/*
 * Supplies the news page with a palette and title read from the owning MainWindow_VM, plus a zoom
 * taken from it once at construction.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using SyviZa.Tools;
using SyviZa.Model;
using Newtonsoft.Json;
using MVVM;
using System.Windows.Threading;

namespace SyviZa.ViewModel {
    public class NewsPage_VM: Base_VM {
        public MainWindow_VM MainWindow_VM { get; set; }
        public Palette Palette { get { return MainWindow_VM.Palette; } }
        public string MainWindowTitle { get { return MainWindow_VM.MainWindowTitle; } }

        public NewsPage_VM(MainWindow_VM mainWindow_VM) {
            MainWindow_VM = mainWindow_VM;
            // Only the constructor sets Zoom, so later zoom changes on the window do not reach
            // this page.
            Zoom = mainWindow_VM.Zoom;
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
