/*
 * Walks folder trees of FolderTree_VM nodes depth-first through their Children. Export writes a
 * tab-indented outline and a count summary to a text file. The other methods set visibility or
 * check states across a subtree, or count folders. Every method works on the children of the given
 * node and never on the node itself. Counters passed by ref are added to, not reset, so callers
 * start them at zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SyviZa.ViewModel
{
    public class ManageFolderTree
    {
        /// <summary>
        /// Does nothing for an empty list and uses only its first element as the root. The file is
        /// UTF-8 with a byte order mark, and any existing file is overwritten.
        /// </summary>
        public void Export(List<FolderTree_VM> folderTreeView, int counterFolderTreeItems, bool hideEmptyFolders, string exportLocation)
        {
            if (0 < folderTreeView.Count)
            {
                int level = 0;
                var utf8WithBOM = new UTF8Encoding(true);
                using (TextWriter tw = new StreamWriter(exportLocation, false, utf8WithBOM))
                {
                    var root = folderTreeView[0];
                    // A root with Size 0 is not written and level starts at -1, so its children
                    // are written with no indent. With a positive Size the root line comes first
                    // and its children get one tab.
                    if (0 < root.Size)
                    {
                        tw.WriteLine(root.Name.Replace(GL.LEFT_TO_RIGHT, ""));
                    }
                    else
                    {
                        level = -1;
                    }
                    _Write(root, tw, ref level);
                    tw.WriteLine();

                    string folderCountLabel = "";
                    string itemCountLabel = "";
                    // Counts use group separators and the singular for 1 or fewer: 1234 gives
                    // 1,234 folders, and 0 gives 0 folder.
                    if (1 < counterFolderTreeItems)
                    {
                        folderCountLabel = string.Format("{0:#,##0}", counterFolderTreeItems) + " folders";
                    }
                    else
                    {
                        folderCountLabel = string.Format("{0:#,##0}", counterFolderTreeItems) + " folder";
                    }

                    // Empty folders are those whose CumulativeSize is 0, counted below the root
                    // whatever their visibility. The hidden note appears only when hiding is on
                    // and the count is positive.
                    int counterEmptyFolderTreeItems = 0;
                    _CountEmptyFolderInFolderTree(folderTreeView[0], ref counterEmptyFolderTreeItems);
                    if (hideEmptyFolders && (0 < counterEmptyFolderTreeItems))
                    {
                        folderCountLabel += " (" + string.Format("{0:#,##0}", counterEmptyFolderTreeItems) + " hidden)";
                    }
                    var maxCountLabelLength = folderCountLabel.Length;

                    if (1 < folderTreeView[0].CumulativeSize)
                    {
                        itemCountLabel = string.Format("{0:#,##0}", folderTreeView[0].CumulativeSize) + " items";
                    }
                    else
                    {
                        itemCountLabel = string.Format("{0:#,##0}", folderTreeView[0].CumulativeSize) + " item";
                    }
                    if (maxCountLabelLength < itemCountLabel.Length)
                        maxCountLabelLength = itemCountLabel.Length;

                    // The rule matches the longer label. For example, 12 folders (3 hidden) is 21
                    // characters against 11 for 1,234 items, which gives 21 hyphens.
                    string hyphenLine = new string('-', maxCountLabelLength);
                    tw.WriteLine(hyphenLine);
                    tw.WriteLine(folderCountLabel);
                    tw.WriteLine(itemCountLabel);
                    tw.WriteLine(hyphenLine);
                }
            }
        }

        /// <summary>
        /// level is shared by ref, goes up on entry and down on exit, and so equals the depth of
        /// the children being written. A hidden child is left out, but its descendants are still
        /// visited and are written if visible.
        /// </summary>
        private void _Write(FolderTree_VM folderTree_VM, TextWriter tw, ref int level)
        {
            level++;
            for (int i = 0; i < folderTree_VM.Children.Count; i++)
            {
                string spaces = "";
                for (int j = 0; j < level; j++)
                {
                    spaces += "\t";
                }

                if (folderTree_VM.Children[i].IsVisible)
                {
                    tw.WriteLine(spaces + folderTree_VM.Children[i].Name.Replace(GL.LEFT_TO_RIGHT, ""));
                }
                _Write(folderTree_VM.Children[i], tw, ref level);
            }
            level--;
        }

        private void _CountEmptyFolderInFolderTree(FolderTree_VM folderTree_VM, ref int counterEmptyFolderTreeItems)
        {
            for (int i = 0; i < folderTree_VM.Children.Count; i++)
            {
                if (0 == folderTree_VM.Children[i].CumulativeSize)
                {
                    counterEmptyFolderTreeItems++;
                }
                _CountEmptyFolderInFolderTree(folderTree_VM.Children[i], ref counterEmptyFolderTreeItems);
            }
        }

        /// <summary>
        /// Only an explicit false counts as unchecked, not null. Once the flag is true, every
        /// further call returns at once, so the search stops early.
        /// </summary>
        public void CheckHasUncheckedFolderInFolderTree(FolderTree_VM folderTree_VM, ref bool hasUncheckedFolderInFolderTree)
        {
            if (false == hasUncheckedFolderInFolderTree)
            {
                for (int i = 0; i < folderTree_VM.Children.Count; i++)
                {
                    if (false == folderTree_VM.Children[i].IsChecked)
                    {
                        hasUncheckedFolderInFolderTree = true;
                        break;
                    }
                    CheckHasUncheckedFolderInFolderTree(folderTree_VM.Children[i], ref hasUncheckedFolderInFolderTree);
                }
            }
        }

        /// <summary>
        /// Sets every descendant visible, except that with hiding on, those with CumulativeSize 0
        /// are hidden and counted. A hidden folder's children are still judged on their own sizes.
        /// </summary>
        public void SetVisibilityInFolderTree(FolderTree_VM folderTree_VM, bool hideEmptyFolder, ref int counterHiddenEmptyFolderTreeItems)
        {
            for (int i = 0; i < folderTree_VM.Children.Count; i++)
            {
                if (hideEmptyFolder && (0 == folderTree_VM.Children[i].CumulativeSize))
                {
                    counterHiddenEmptyFolderTreeItems++;
                    folderTree_VM.Children[i].IsVisible = false;
                }
                else
                {
                    folderTree_VM.Children[i].IsVisible = true;
                }

                SetVisibilityInFolderTree(folderTree_VM.Children[i], hideEmptyFolder, ref counterHiddenEmptyFolderTreeItems);
            }
        }

        /// <summary>
        /// Folders whose Path is in the list get !skip and all others get skip, so skip true
        /// unchecks the listed folders and checks the rest. SetIsChecked is told not to cascade, so
        /// this recursion reaches the children instead.
        /// </summary>
        public void CheckFolderTreeItems(FolderTree_VM folderTree_VM, Stack<string> FilterFolderList, bool skip)
        {
            for (int i = 0; i < folderTree_VM.Children.Count; i++)
            {
                if (FilterFolderList.Contains(folderTree_VM.Children[i].Path))
                {
                    folderTree_VM.Children[i].SetIsChecked(!skip, false, false, true);
                }
                else
                {
                    folderTree_VM.Children[i].SetIsChecked(skip, false, false, true);
                }

                CheckFolderTreeItems(folderTree_VM.Children[i], FilterFolderList, skip);
            }
        }

        public void CheckAllFolderTreeItems(FolderTree_VM folderTree_VM)
        {
            for (int i = 0; i < folderTree_VM.Children.Count; i++)
            {
                folderTree_VM.Children[i].SetIsChecked(true, false, false, true);
                CheckAllFolderTreeItems(folderTree_VM.Children[i]);
            }
        }

        /// <summary>
        /// Counts every descendant in the first counter and those whose IsChecked is exactly true
        /// in the second. For a root with three leaf children of which one is checked, the counts
        /// rise by 3 and 1.
        /// </summary>
        public void CountCheckedFolderTreeItems(FolderTree_VM folderTree_VM, ref int counterFolderTreeItems, ref int counterCheckedFolderTreeItems)
        {
            for (int i = 0; i < folderTree_VM.Children.Count; i++)
            {
                counterFolderTreeItems++;

                if (true == folderTree_VM.Children[i].IsChecked)
                {
                    counterCheckedFolderTreeItems++;
                }

                CountCheckedFolderTreeItems(folderTree_VM.Children[i], ref counterFolderTreeItems, ref counterCheckedFolderTreeItems);
            }
        }

        public void CountEmptyFolderTreeItems(FolderTree_VM folderTree_VM, ref int counterEmptyFolderTreeItems)
        {
            for (int i = 0; i < folderTree_VM.Children.Count; i++)
            {
                if (0 == folderTree_VM.Children[i].CumulativeSize)
                {
                    counterEmptyFolderTreeItems++;
                }

                CountEmptyFolderTreeItems(folderTree_VM.Children[i], ref counterEmptyFolderTreeItems);
            }
        }
    }
}
