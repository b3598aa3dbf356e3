/*
 * Log entries carry text that is fixed at construction. The two subclasses add nothing but their
 * type, which lets consumers tell progress lines from error lines.
 */
namespace SyviZa.ViewModel
{
    public abstract class LogLine
    {
        public LogLine(string text)
        {
            Text = text;
        }
        private string _text;
        public string Text
        {
            get { return _text; }
            private set
            {
                if (_text != value)
                {
                    _text = value;
                }
            }
        }
    }

    public class ProgressLogLine : LogLine
    {
        public ProgressLogLine(string text) : base(text) { }
    }

    public class ErrorLogLine : LogLine
    {
        public ErrorLogLine(string text) : base(text) { }
    }
}
