/*
 * Folder node for the target tree that allows at most one checked folder among all instances,
 * through a static reference they share.
 */
namespace SyviZa.ViewModel
{
    public class TargetFolderTree_VM : FolderTree_VM
    {
        private bool? _isChecked = false;
        public static TargetFolderTree_VM LastCheckedFolderTree_VM = null;

        public TargetFolderTree_VM(Session session, string path, string name, int flags, int size, bool isRoot = false) : base(session,path, name, flags, size, isRoot)
        {
        }

        public override bool? IsChecked 
        { 
            get { return _isChecked; }
            set { SetIsChecked(value, false, false); }
        }

        /// <summary>
        /// The update flags are not used. Checking a folder unchecks the one checked before it.
        /// Unchecking leaves the reference set, so a later check finds that folder already
        /// unchecked.
        /// </summary>
        public override void SetIsChecked(bool? value, bool updateChildren, bool updateParent, bool updateSession = true)
        {
            if (value == _isChecked)
            {
                return; // Same as current value
            }

            if ((LastCheckedFolderTree_VM != null) && (true == value))
            {
                LastCheckedFolderTree_VM.IsChecked = false;
            }
            _isChecked = value;
            if (true == value)
            {
                LastCheckedFolderTree_VM = this;
            }
            NotifyPropertyChanged(nameof(IsChecked));
        }
    }
}
