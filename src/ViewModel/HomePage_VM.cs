/*
 * Holds the home page's recent-project list as ProjectItem_VM entries, plus a flag that tells
 * whether the list is empty. The constructor copies the window's zoom once and starts with an
 * empty list. AddProject appends one entry per project folder and clears the flag, while
 * ResetProjects swaps in a fresh collection and sets the flag again. Palette and window title are
 * read through the owning MainWindow_VM.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.IO;
using SyviZa.Tools;
using SyviZa.Model;
using MVVM;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Windows;

namespace SyviZa.ViewModel {
    public class HomePage_VM: Base_VM {
        public MainWindow_VM MainWindow_VM { get; set; }
        /// <summary>
        /// Read on every access and never stored, so no change notification is raised here.
        /// MainWindow_VM must be set before the view reads either value.
        /// </summary>
        public Palette Palette { get { return MainWindow_VM.Palette; } }
        public string MainWindowTitle { get { return MainWindow_VM.MainWindowTitle; } }
        /// <summary>
        /// Plain auto-properties without notification, so the view only sees the values present
        /// when it reads them.
        /// </summary>
        public string SelectProjectFilePath { get; set; }
        public int SelectedIndex { get; set; }

        public ObservableCollection<ProjectItem_VM> Projects { get; private set; }

        public HomePage_VM(MainWindow_VM mainWindow_VM) {
            MainWindow_VM = mainWindow_VM;
            Zoom = mainWindow_VM.Zoom;
            ResetProjects();
        }

        public void AddProject(string projectFullPath) {
            // Any exception while building the entry is swallowed. That project is left out of the
            // list and the empty flag keeps its previous value.
            try {
                string projectIniFullPath = $"{projectFullPath}{Path.DirectorySeparatorChar}{App.A4MProjectIniName}";
                // The name is the last path segment, so a path that ends in a separator gives an
                // empty name.
                string projectName = Path.GetFileName(projectFullPath);
                var displayPath = Helpers.ShortenPathname(projectFullPath, 100);

                // The description is read from the project's ini file inside the folder. A failure
                // here jumps to the catch before anything is added.
                var projectDescription = Project.ReadProjectDescription($"{projectFullPath}{Path.DirectorySeparatorChar}{App.A4MProjectIniName}");
                var projectItem = new ProjectItem_VM(projectName, projectFullPath, displayPath, projectDescription);
                Projects.Add(projectItem);

                // Set only after a successful Add, so the flag stays true while every attempted
                // project has failed.
                IsRecentProjectListEmpty = false;
            }
            catch (Exception) {
            }
        }

        public ObservableCollection<ProjectItem_VM> ResetProjects() {
            // The old instance is emptied before it is replaced, so anything still bound to it
            // empties too. The new instance is returned so callers can rebind to it.
            Projects?.Clear();
            Projects = new ObservableCollection<ProjectItem_VM>();
            IsRecentProjectListEmpty = true;

            return Projects;
        }

        private bool _isRecentProjectListEmpty;
        public bool IsRecentProjectListEmpty {
            get { return _isRecentProjectListEmpty; }
            set {
                if (_isRecentProjectListEmpty!=value) {
                    _isRecentProjectListEmpty = value;
                    NotifyPropertyChanged("IsRecentProjectListEmpty");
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
