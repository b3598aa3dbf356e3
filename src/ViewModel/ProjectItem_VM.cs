/*
 * Holds one recent-project entry: the folder name, the full path, a shortened display path and the
 * description, each bindable with change notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using SyviZa.Tools;
using Newtonsoft.Json;
using MVVM;
using System.Windows.Threading;

namespace SyviZa.ViewModel {
    public class ProjectItem_VM: Base_VM {
        private string _name;
        private string _fullPath;
        private string _displayPath;
        private string _description;

        /// <summary>
        /// The constructor writes the fields directly, so building an item raises no
        /// PropertyChanged. Later assignments through the setters notify only when the value
        /// differs.
        /// </summary>
        public ProjectItem_VM(string name, string fullPath, string displayPath, string description) {
            _name = name;
            _fullPath = fullPath;
            _displayPath = displayPath;
            _description = description;
        }

        public string Name {
            get { return _name; }
            set {
                if (_name!=value) {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// FullPath and DisplayPath are independent, so changing one does not update the other.
        /// </summary>
        public string FullPath {
            get { return _fullPath; }
            set {
                if (_fullPath!=value) {
                    _fullPath = value;
                    NotifyPropertyChanged("FullPath");
                }
            }
        }

        public string DisplayPath {
            get { return _displayPath; }
            set {
                if (_displayPath!=value) {
                    _displayPath = value;
                    NotifyPropertyChanged("DisplayPath");
                }
            }
        }

        /// <summary>
        /// May be whatever the project file reading returned, including null. It is passed through
        /// unchanged.
        /// </summary>
        public string Description {
            get { return _description; }
            set {
                if (_description!=value) {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }
    }
}
