/*
 * Base view model for one folder node in a tree, raising property-change notifications for
 * visibility, selection and the child list. Each node keeps its own Size and a CumulativeSize that
 * starts equal to Size. CumulativeSize grows as descendants are attached through
 * SetParentAndUpdateCumulativeSize, which walks up the _parent links. Initialize rebuilds those
 * links top-down from Children and leaves every size alone. Checking is left to subclasses through
 * IsChecked and SetIsChecked.
 */
using System.Collections.Generic;

namespace SyviZa.ViewModel
{
    public abstract class FolderTree_VM : MVVM.Base_VM
    {
        protected FolderTree_VM _parent = null;
        protected List<FolderTree_VM> _children;

        private bool _isVisible = true;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged(nameof(IsVisible));
                }
            }
        }

        protected readonly Session _session;

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public virtual bool? IsChecked { get; set; }

        public virtual void SetIsChecked(bool? value, bool updateChildren, bool updateParent, bool updateSession = true)
        {
        }

        public string Path { get; private set; }

        public string Name { get; set; }

        public int Flags { get; private set; }

        public bool IsRoot { get; private set; }

        public int Size { get; set; }

        public int CumulativeSize { get; private set; }

        public List<FolderTree_VM> Children
        {
            get { return _children; }
            set
            {
                if (_children != value)
                {
                    _children = value;
                    NotifyPropertyChanged(nameof(Children));
                }
            }
        }

        public FolderTree_VM(Session session, string path, string name, int flags, int size, bool isRoot = false)
        {
            _session = session;
            _parent = null;
            Path = path;
            Name = name;
            Flags = flags;
            Size = size;
            CumulativeSize = size;
            IsRoot = isRoot;
            Children = new List<FolderTree_VM>();
        }

        /// <summary>
        /// Adds this node's own Size, not its CumulativeSize, to every ancestor, so parents must be
        /// attached before their children. With root (Size 0), A (Size 3) attached to root, then B
        /// (Size 5) attached to A, both A and root end at 8. Attaching B to A first leaves root at
        /// 3.
        /// </summary>
        public void SetParentAndUpdateCumulativeSize(FolderTree_VM folderTree_VM)
        {
            _parent = folderTree_VM;

            if (0 < Size)
            {
                var parent = _parent;
                while (null != parent)
                {
                    parent.CumulativeSize += Size;
                    parent = parent._parent;
                }
            }
        }

        public void SetCumulativeSize(int cumulativeSize)
        {
            CumulativeSize = cumulativeSize;
        }

        /// <summary>
        /// Changes only a node without a parent, adding the given amount to its current total.
        /// </summary>
        public void UpdateRootCumulativeSize(int cumulativeSize)
        {
            if (_parent == null)
            {
                CumulativeSize += cumulativeSize;
            }
        }

        /// <summary>
        /// Sets each child's _parent recursively so later upward walks work; call it after Children
        /// is filled.
        /// </summary>
        public void Initialize()
        {
            foreach(var child in Children)
            {
                child._parent = this;
                child.Initialize();
            }
        }
    }
}
