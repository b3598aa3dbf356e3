/*
 * Folder node for the source tree whose check state marks the session as modified and cascades
 * down the subtree.
 */
using System.Windows.Input;

namespace SyviZa.ViewModel
{
    public class SourceFolderTree_VM : FolderTree_VM
    {
        private bool? _isChecked = false;

        public SourceFolderTree_VM(Session session, string path, string name, int flags, int size, bool isRoot = false) : base(session,path, name, flags, size, isRoot)
        {
        }

        public override bool? IsChecked 
        { 
            get { return _isChecked; }
            // Holding the left Ctrl key while checking changes this folder alone, without its
            // children.
            set { SetIsChecked(value, !Keyboard.IsKeyDown(Key.LeftCtrl), true, true); }
        }

        /// <summary>
        /// Children are set with updateSession false, so the whole subtree changes but the session
        /// label is refreshed once, by the top call. A null value is stored but not passed down. A
        /// child already holding the value returns early, which leaves its own subtree as it is.
        /// </summary>
        public override void SetIsChecked(bool? value, bool updateChildren, bool updateParent, bool updateSession = true)
        {
            if (value == _isChecked)
            {
                return; // Same as current value
            }

            _isChecked = value;
            if (_session.SessionSettings.CanChange_IsSourceFolderTreeModified_Flag)
            {
                _session.SessionSettings.IsSourceFolderTreeModified = true;
                _session.SessionSettings.IsModified = true;
            }

            if (updateChildren && _isChecked.HasValue)
            {
                _children.ForEach(c => c.SetIsChecked(_isChecked, true, false, false));
            }

            NotifyPropertyChanged(nameof(IsChecked));
            if (updateSession)
            {
                if (_session.SessionSettings.CanChange_IsSourceFolderTreeModified_Flag)
                {
                    _session.SessionSettings.Notify_FilterIsOnText();
                }
                _session.UpdateSelectedFoldersLabel();
            }
        }
    }
}
