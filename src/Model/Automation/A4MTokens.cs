// The program names A4MTokens from SyviZa, SyviZa.ViewModel and SyviZa.View without importing this
// namespace.
global using A4MTokens = SyviZa.Model.Automation.A4MTokens;

using System.Collections.Generic;
using SyviZa.ViewModel;

namespace SyviZa.Model.Automation
{
    /// <summary>
    /// The tokens that the "Insert token" popups offer for the target folder and file name
    /// templates, by category. The dictionaries keep their instances when reloaded, so a popup
    /// that holds one sees the new content.
    /// </summary>
    public class A4MTokens
    {
        static A4MTokens _a4mTokens;

        public static Dictionary<string, List<string>> FolderStructureTokens { get; } = new Dictionary<string, List<string>>();

        public static Dictionary<string, List<string>> FileNameTokens { get; } = new Dictionary<string, List<string>>();

        public static A4MTokens Get()
        {
            if (_a4mTokens == null)
            {
                _a4mTokens = new A4MTokens();
            }

            return _a4mTokens;
        }

        /// <summary>
        /// Fills the dictionaries for the license. A file name token that stands for a file name
        /// format is offered only when the license's configuration makes that format available,
        /// and a category with no token is left out. The "{MIH+}" token is stored as "{MIH_Plus}"
        /// when inserted.
        /// </summary>
        public void LoadTokenDictonaries(A4MLicense a4mLicense)
        {
            FolderStructureTokens.Clear();
            FolderStructureTokens.Add("Account", new List<string> { "{EmailAccount}" });

            var hashTokens = new List<string>();
            var messageTokens = new List<string>();
            foreach (TargetFileNameFormat format in new[] { TargetFileNameFormat.MD5, TargetFileNameFormat.MIH_Plus, TargetFileNameFormat.SHA1, TargetFileNameFormat.FNV1a, TargetFileNameFormat.NativeUID })
            {
                if (a4mLicense.IsAvailable("Result.sections.Modify.settings.TargetFileNameFormat.values." + format + ".available"))
                {
                    string token = format == TargetFileNameFormat.MIH_Plus ? "{MIH+}" : "{" + format + "}";
                    (format == TargetFileNameFormat.NativeUID ? messageTokens : hashTokens).Add(token);
                }
            }

            FileNameTokens.Clear();
            if (hashTokens.Count > 0)
            {
                FileNameTokens.Add("Hash", hashTokens);
            }
            if (messageTokens.Count > 0)
            {
                FileNameTokens.Add("Message", messageTokens);
            }
        }
    }
}
