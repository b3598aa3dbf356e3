using System.Windows.Controls;

namespace SyviZa.Controls
{
    /// <summary>
    /// The text box of ProjectSettingsPage's AI values (tbxAiValues). The page sets no placeholder
    /// text on it, so it behaves as a plain TextBox.
    /// </summary>
    public class TextBoxWithPlaceholder : TextBox
    {
    }
}
