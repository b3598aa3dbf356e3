/*
 * Shared string constants for placeholder values, path tokens and a Unicode direction mark.
 */
using System.Diagnostics.Eventing.Reader;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace SyviZa.ViewModel
{
	/*****************************************************************************
	* GlobalConstants
	*****************************************************************************/
	public static class GL
	{
		/// <summary>
		/// KEY_NONE and VALUE_NONE hold identical text, so comparing a value against either gives
		/// the same result; NONE has no parentheses.
		/// </summary>
		public const string KEY_NONE = "(None)";
		public const string VALUE_NONE = "(None)";
		public const string NONE = "None";
		public const string VALUE_DEFAULT = "(Default)";

		public const string TOKEN_PROJECT_PATH = "<ProjectPath>";
		public const string TOKEN_SESSION_NAME = "<SessionName>";

		public const string DUMMY_40 = "0000000000000000000000000000000000000000";

		/// <summary>
		/// Built from U+200E, the Unicode left-to-right mark, as a one-character string.
		/// </summary>
		public static readonly string LEFT_TO_RIGHT = '\u200E'.ToString();
	}
}
