namespace SyviZa.ViewModel
{
    /// <summary>
    /// One entry of the stack that the folder tree builders keep while they read the folder list:
    /// the folder's path and the tree item made for it.
    /// </summary>
    public class FolderNode
    {
        public FolderNode(string path, FolderTree_VM folderTree_VM)
        {
            Path = path;
            FolderTree_VM = folderTree_VM;
        }

        public string Path { get; }

        public FolderTree_VM FolderTree_VM { get; }
    }
}
