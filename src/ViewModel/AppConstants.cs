namespace SyviZa.ViewModel
{
    public static class AppConstants
    {
        /// <summary>
        /// The "no selection" key of the account and file combo boxes.
        /// </summary>
        public const string NoneInParenthesis = GL.KEY_NONE;
    }
}
