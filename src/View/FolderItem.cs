/*
 * Plain data holder for a folder entry: name, full path, project flag and icon.
 */
using System.Windows.Media;

namespace SyviZa.View
{
	public class FolderItem
	{
		public string Name { get; set; }
		public string FullPath { get; set; }
		public bool IsProject { get; set; }
		public ImageSource Icon { get; set; }
	}
}
