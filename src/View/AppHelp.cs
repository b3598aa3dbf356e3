namespace SyviZa.View
{
    /// <summary>
    /// Collection of methods related to launching embedded HTML help.
    /// </summary>
    public static class AppHelp
    {
		/// <summary>
		/// One shared form, never shown, owns the help viewer so any caller can open help without
		/// passing its own window.
		/// </summary>
		internal static readonly System.Windows.Forms.Form frmDummyHost = new System.Windows.Forms.Form(); 	// Used as the host for the CHM viewer.

		/// <summary>
		/// Show embedded HTML help for the current application.
		/// </summary>
		public static void ShowChm(string helpFileName)
		{
			// helpFileName is passed through as is.
			System.Windows.Forms.Help.ShowHelp(frmDummyHost, helpFileName);
		}
	}
}
