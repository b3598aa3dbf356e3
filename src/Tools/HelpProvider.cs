using System;
using System.IO;

namespace SyviZa.Tools
{
  /// <summary>
  /// Context help (F1 and help links). Not System.Windows.Forms.HelpProvider: a file that imports
  /// both namespaces must qualify the name.
  /// </summary>
  public static class HelpProvider
  {
    /// <summary>
    /// The compiled help file installed next to the program.
    /// </summary>
    public static readonly string HelpFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyviZa.chm");

    /// <summary>
    /// Opens the help file at the topic with this numeric id (the help file's topic map).
    /// </summary>
    public static void ShowHelpTopicId(string topicId)
    {
      System.Windows.Forms.Help.ShowHelp(View.AppHelp.frmDummyHost, HelpFilePath, System.Windows.Forms.HelpNavigator.TopicId, topicId);
    }
  }
}
