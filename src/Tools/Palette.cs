/*
 * Holds the application's color scheme as bindable SolidColorBrush properties on a lazily created
 * shared instance, and rebuilds those brushes whenever the effective theme changes. The effective
 * theme has three inputs: the ThemeMode set through Mode or IsDarkMode, the OS app theme
 * (consulted only in Auto), and the Windows high-contrast setting, which beats both. OS
 * notifications arrive through SystemEvents.UserPreferenceChanged and
 * SystemParameters.StaticPropertyChanged, and the Mode setter and both handlers all go through
 * ApplyResolvedDarkMode. ApplyResolvedDarkMode stores the resolved flag, calls InitColors to
 * reassign the brushes, raises PropertyChanged for the ones that change, and then raises
 * DarkModeChanged. InitColors also updates a shared high-contrast flag and a few application
 * resources, so XAML that looks brushes up by resource key follows the theme too.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using MVVM;

namespace SyviZa.Tools
{
	/// <summary>
	/// Derives from Base_VM, whose NotifyPropertyChanged is called by every setter and by the theme
	/// logic. Bindings learn about a new brush only through those calls, so a value written
	/// straight to a backing field would not reach the UI.
	/// </summary>
	public class Palette : Base_VM
	{
		/// <summary>
		/// Shared instance returned by Instance. It stays null until Instance is first read.
		/// </summary>
		private static Palette _instance;
		
		/// <summary>
		/// Creates the palette on first access. That runs the constructor, which subscribes to the
		/// OS events and builds the initial brushes. The constructor is public, so Instance is not
		/// the only way to get a palette, and each new Palette subscribes and builds its own
		/// brushes.
		/// </summary>
		public static Palette Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new Palette();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Backing fields for the brush properties below. In this class they are written only
		/// through the property setters, so every change passes through the reference check and the
		/// PropertyChanged call.
		/// </summary>
		private SolidColorBrush _test;
		/// <summary>
		/// Backs FgNoError. The field name differs from the property name, so search by property
		/// when tracing bindings.
		/// </summary>
		private SolidColorBrush _fgGood;
		/// <summary>
		/// Backs FgError, with the same naming mismatch as the field above.
		/// </summary>
		private SolidColorBrush _fgBad;
		private SolidColorBrush _bgWindow;
		private SolidColorBrush _fgWindow;
		private SolidColorBrush _bgInactiveControl;
		private SolidColorBrush _bgControl;
		private SolidColorBrush _fgControl;
		private SolidColorBrush _bgDialog;
		private SolidColorBrush _bgInfoDialog;
		private SolidColorBrush _fgDialog;
		private SolidColorBrush _activeBorder;
		private SolidColorBrush _inactiveBorder;
		private SolidColorBrush _menuSeparatorBrush;
		private SolidColorBrush _uiSeparatorBrush;
		private SolidColorBrush _uiSeparatorBrushSelected;
		private SolidColorBrush _sessionItemBorderBrush;
		private SolidColorBrush _splitterBrush;
		private SolidColorBrush _hotTrackBrush;
		private SolidColorBrush _popupBorder;
		private SolidColorBrush _popupBorderSoft;
		private SolidColorBrush _windowFrame;
		private SolidColorBrush _bgItemMouseOver;
		private SolidColorBrush _bgInactiveSelectionHighlight;
		private SolidColorBrush _fgInactiveSelectionHighlight;
		private SolidColorBrush _bgEditorInactiveSelection;
		private SolidColorBrush _bgHighlight;
		private SolidColorBrush _fgHighlight;
		private SolidColorBrush _fgSelected;
		private SolidColorBrush _bgMenuBar;
		private SolidColorBrush _grayText;
		private SolidColorBrush _fgMessage;
		private SolidColorBrush _fgErrorMessage;
		private SolidColorBrush _fgInfoText;
		private SolidColorBrush _bgButton;
		private SolidColorBrush _fgButton;
		private SolidColorBrush _bgUnderlinedTab;
		private SolidColorBrush _fgUnderlinedTab;
		private SolidColorBrush _fgTabItemSettings;
		private SolidColorBrush _fgCheckbox;
		private SolidColorBrush _fgCheckboxDisabled;
		private SolidColorBrush _bgTopBar;
		private SolidColorBrush _fgTopBar;
		private SolidColorBrush _topBarTabBorder;
		private SolidColorBrush _topBarTabBorderSelected;
		private SolidColorBrush _bgTopBarTab;
		private SolidColorBrush _fgTopBarTab;
		private SolidColorBrush _bgTopBarTabOver;
		private SolidColorBrush _fgTopBarTabOver;
		private SolidColorBrush _bgTopBarTabSelected;
		private SolidColorBrush _fgTopBarTabSelected;
		private SolidColorBrush _fgTopBarTabDisabled;
		private SolidColorBrush _blueButtonIntroBorder;
		private SolidColorBrush _blueButtonIntroBorderDisabled;
		private SolidColorBrush _bgBlueButtonIntro;
		private SolidColorBrush _fgBlueButtonIntro;
		private SolidColorBrush _bgBlueButtonIntroOver;
		private SolidColorBrush _fgBlueButtonIntroOver;
		private SolidColorBrush _bgBlueButtonIntroPressed;
		private SolidColorBrush _fgBlueButtonIntroPressed;
		private SolidColorBrush _bgBlueButtonIntroFocused;
		private SolidColorBrush _fgBlueButtonIntroFocused;
		private SolidColorBrush _bgBlueButtonIntroDisabled;
		private SolidColorBrush _fgBlueButtonIntroDisabled;
		private SolidColorBrush _grayButtonIntroBorder;
		private SolidColorBrush _grayButtonIntroBorderDisabled;
		private SolidColorBrush _bgGrayButtonIntro;
		private SolidColorBrush _fgGrayButtonIntro;
		private SolidColorBrush _bgGrayButtonIntroOver;
		private SolidColorBrush _fgGrayButtonIntroOver;
		private SolidColorBrush _bgGrayButtonIntroPressed;
		private SolidColorBrush _fgGrayButtonIntroPressed;
		private SolidColorBrush _bgGrayButtonIntroFocused;
		private SolidColorBrush _fgGrayButtonIntroFocused;
		private SolidColorBrush _bgGrayButtonIntroDisabled;
		private SolidColorBrush _fgGrayButtonIntroDisabled;
		private SolidColorBrush _bgStatusBarMessage;
		private SolidColorBrush _statusBarMessageAccent;
		private SolidColorBrush _buttonStatusBarBorder;
		private SolidColorBrush _buttonStatusBarFilterBorder;
		private SolidColorBrush _fgButtonStatusBarFilter;
		private SolidColorBrush _bgButtonStatusBar;
		private SolidColorBrush _fgButtonStatusBar;
		private SolidColorBrush _bgButtonStatusBarOver;
		private SolidColorBrush _fgButtonStatusBarOver;
		private SolidColorBrush _bgButtonStatusBarPressed;
		private SolidColorBrush _fgButtonStatusBarPressed;
		private SolidColorBrush _bgButtonStatusBarFocused;
		private SolidColorBrush _fgButtonStatusBarFocused;
		private SolidColorBrush _bgComboBox;
		private SolidColorBrush _fgComboBox;
		private SolidColorBrush _bgComboBoxOver;
		private SolidColorBrush _fgComboBoxOver;
		private SolidColorBrush _bgComboBoxPressed;
		private SolidColorBrush _fgComboBoxPressed;
		private SolidColorBrush _bgComboBoxFocused;
		private SolidColorBrush _fgComboBoxFocused;
		private SolidColorBrush _bgListBox;
		private SolidColorBrush _fgListBox;
		private SolidColorBrush _bgProjectListBox;
		private SolidColorBrush _fgProjectFolder;
		private SolidColorBrush _bgListBoxOver;
		private SolidColorBrush _fgListBoxOver;
		private SolidColorBrush _bgListBoxOverTempo;
		private SolidColorBrush _fgListBoxOverTempo;
		private SolidColorBrush _bgListBoxSelected;
		private SolidColorBrush _fgListBoxSelected;
		private SolidColorBrush _bgListBoxSelectedOver;
		private SolidColorBrush _fgListBoxSelectedOver;
		private SolidColorBrush _bgNewsListBox;
		private SolidColorBrush _fgNewsListBox;
		private SolidColorBrush _bgListBoxBlog;
		private SolidColorBrush _bgListBoxDownload;
		private SolidColorBrush _bgListBoxWarning;
		private SolidColorBrush _bgListBoxNews;
		private SolidColorBrush _bgNewsListBoxOver;
		private SolidColorBrush _fgNewsListBoxOver;
		private SolidColorBrush _bgNewsListBoxOverTempo;
		private SolidColorBrush _fgNewsListBoxOverTempo;
		private SolidColorBrush _bgNewsListBoxSelected;
		private SolidColorBrush _fgNewsListBoxSelected;
		private SolidColorBrush _bgNewsListBoxSelectedOver;
		private SolidColorBrush _fgNewsListBoxSelectedOver;
		private SolidColorBrush _specialRadioButtonBorderDisabled;
		private SolidColorBrush _bgSpecialRadioButton;
		private SolidColorBrush _fgSpecialRadioButton;
		private SolidColorBrush _bgSpecialRadioButtonOver;
		private SolidColorBrush _bgSpecialRadioButtonSelected;
		private SolidColorBrush _fgFilterButtonSelected;
		private SolidColorBrush _bgSpecialRadioOuter;
		private SolidColorBrush _bgSpecialRadioMedium;
		private SolidColorBrush _bgSpecialRadioMark;
		private SolidColorBrush _bgSelected;
		private SolidColorBrush _fgHyperlink;
		private SolidColorBrush _fgHyperlinkOver;
		private SolidColorBrush _fgHyperlinkInactive;
		private SolidColorBrush _bgText;
		private SolidColorBrush _fgText;
		private SolidColorBrush _fgHomeTitle;
		private SolidColorBrush _fgIntroTitle;
		private SolidColorBrush _fgTagline;
		private SolidColorBrush _fgExpander;
		private SolidColorBrush _fgExpanderDark;
		private SolidColorBrush _bgSectionSidebar;
		private SolidColorBrush _bgTopMenu;
		private SolidColorBrush _bgFormatHeader;
		private SolidColorBrush _fgFormatHeader;
		private SolidColorBrush _bgToolBar;
		private SolidColorBrush _bgButtonBarNav;
		private SolidColorBrush _bgToolBarOver;
		private SolidColorBrush _fgToolBarOver;
		private SolidColorBrush _bgTitleBar;
		private SolidColorBrush _fgTitleBar;
		private SolidColorBrush _bgMainPageTitle;
		private SolidColorBrush _fgMainPageTitle;
		private SolidColorBrush _fgMainPageCross;
		private SolidColorBrush _bgThemeToggleTrack;
		private SolidColorBrush _borderThemeToggle;
		private SolidColorBrush _bgThemeToggleThumb;
		private SolidColorBrush _fgThemeToggleActive;
		private SolidColorBrush _fgThemeToggleInactive;
		private SolidColorBrush _bgStatusBar;
		private SolidColorBrush _fgStatusBar;
		private SolidColorBrush _bgFrame;
		private SolidColorBrush _bgMainPageTab;
		private SolidColorBrush _bgBottomBar;
		private SolidColorBrush _bgInfoBrush;
		private SolidColorBrush _fgInfoBrush;
		private SolidColorBrush _bgDropDownLogicalButton;
		private SolidColorBrush _bgDropDown;
		private SolidColorBrush _bgMenuPopup;
		private SolidColorBrush _bgSessionList;
		private SolidColorBrush _bgSessionListItem;
		private SolidColorBrush _bgSessionListBoxItem;
		private SolidColorBrush _fgSessionListBoxItem;
		private SolidColorBrush _bgSessionListBoxItemOver;
		private SolidColorBrush _fgSessionListBoxItemOver;
		private SolidColorBrush _bgSessionListBoxItemSelected;
		private SolidColorBrush _fgSessionListBoxItemSelected;
		private SolidColorBrush _fgSessionName;
		private SolidColorBrush _fgSessionDisabled;
		private SolidColorBrush _bgStatusReady;
		private SolidColorBrush _bgStatusEditing;
		private SolidColorBrush _bgSessionHoverBar;
		private SolidColorBrush _fgDropInsertionLine;
		private SolidColorBrush _bgTabHoverIndicator;
		private SolidColorBrush _bgTabHeaderBorder;
		/// <summary>
		/// Theme resolved before the high-contrast check. Light gives false, Dark gives true, and
		/// Auto gives whatever the OS reported at the last ApplyResolvedDarkMode. IsDarkMode masks
		/// this with HighContrast, but HideGradient reads it raw.
		/// </summary>
		private bool _isDarkMode;
		// Explicit override. Auto (default) follows the OS theme and reacts live to
		// SystemEvents.UserPreferenceChanged; Light and Dark force the corresponding
		// palette regardless of what the OS is set to.
		private ThemeMode _themeMode = ThemeMode.Auto;

		// Raised after every palette re-init (OS theme change while in Auto,
		// high-contrast change, or Mode being set).
		public event EventHandler DarkModeChanged;

		/// <summary>
		/// Hooks both OS notifications, then builds the first palette, so every brush that
		/// InitColors assigns has a value before any binding reads Instance. DarkModeChanged is
		/// raised during this first build, but no handler can be attached before construction
		/// finishes, so that invocation does nothing.
		/// </summary>
		public Palette()
		{
			// High-contrast toggles arrive as a change of the static HighContrast property and are
			// handled regardless of the theme mode.
			SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
			// OS app-theme switches are picked up here and applied only while the mode is Auto.
			SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
			ApplyResolvedDarkMode();
		}

		/// <summary>
		/// Acts only on General-category preference changes and only in Auto mode; a forced Light
		/// or Dark ignores the OS entirely. When a WPF dispatcher exists and the caller is not on
		/// its thread, the rebuild is queued and this handler returns at once. With no Application,
		/// Application.Current is null, so the rebuild runs inline on whatever thread raised the
		/// event.
		/// </summary>
		private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
		{
			if (e.Category != UserPreferenceCategory.General)
			{
				return;
			}
			if (_themeMode != ThemeMode.Auto)
			{
				return;
			}
			System.Windows.Threading.Dispatcher dispatcher = Application.Current?.Dispatcher;
			if (dispatcher != null && !dispatcher.CheckAccess())
			{
				// Asynchronous: the mode is checked now, but ApplyResolvedDarkMode reads
				// _themeMode again when it runs. If Mode is set to Light or Dark in between, the
				// queued rebuild resolves that forced value rather than the OS theme.
				dispatcher.BeginInvoke(new Action(ApplyResolvedDarkMode));
				return;
			}
			ApplyResolvedDarkMode();
		}

		/// <summary>
		/// Only the HighContrast property matters here; other static SystemParameters changes are
		/// ignored. No mode check is made, because IsDarkMode masks HighContrast under every mode.
		/// The brushes are rebuilt before IsHighContrast is announced, so bindings that react to it
		/// already see the matching palette.
		/// </summary>
		private void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "HighContrast")
			{
				ApplyResolvedDarkMode();
				NotifyPropertyChanged("IsHighContrast");
			}
		}

		/// <summary>
		/// Effective dark mode value. Combines the resolved theme mode with the high-contrast
		/// accessibility override (which always wins).
		/// </summary>
		public bool IsDarkMode
		{
			// Example: with Mode Dark and high contrast on, _isDarkMode is true but this returns
			// false. InitColors then takes the high-contrast branch and removes the
			// ControlBrushKey override. Turning high contrast off brings back true without any
			// change to Mode.
			get
			{
				return _isDarkMode && !SystemParameters.HighContrast;
			}
			// Equivalent to setting Mode.
			set
			{
				// Never selects Auto. Once this is written, OS theme switches are ignored until
				// Mode is set back to Auto.
				Mode = value ? ThemeMode.Dark : ThemeMode.Light;
			}
		}

		/// <summary>
		/// User-selected theme mode. <see cref="ThemeMode.Auto"/> follows the Windows app theme
		/// and re-evaluates live when the OS switches; <see cref="ThemeMode.Light"/> and
		/// <see cref="ThemeMode.Dark"/> override the OS for the rest of the session.
		/// </summary>
		public ThemeMode Mode
		{
			get { return _themeMode; }
			// No equality check: assigning the current mode still rebuilds the brushes and raises
			// IsDarkMode, DarkModeChanged and Mode. Mode's own notification comes last, after
			// ApplyResolvedDarkMode has raised its notifications.
			set
			{
				_themeMode = value;
				ApplyResolvedDarkMode();
				NotifyPropertyChanged(nameof(Mode));
			}
		}

		/// <summary>
		/// Central rebuild step used by the constructor, both OS handlers and the Mode setter. The
		/// default arm covers Auto and any other value held in _themeMode. It asks DarkModeHelper
		/// on every call, so Auto reflects the OS state at that moment rather than a cached answer.
		/// </summary>
		private void ApplyResolvedDarkMode()
		{
			bool resolved;
			switch (_themeMode)
			{
				case ThemeMode.Light:
					resolved = false;
					break;
				case ThemeMode.Dark:
					resolved = true;
					break;
				default:
					resolved = DarkModeHelper.IsWindowsAppsThemeDark();
					break;
			}
			// Must be stored before InitColors runs, because InitColors picks its branch through
			// IsDarkMode, which reads this field. Swapping the two lines would build the previous
			// theme's brushes.
			_isDarkMode = resolved;
			InitColors();
			// Raised even when the resolved value did not change, so IsDarkMode bindings and
			// DarkModeChanged handlers re-read on every rebuild.
			NotifyPropertyChanged(nameof(IsDarkMode));
			DarkModeChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// True in dark mode or in high contrast. It reads the raw _isDarkMode and the
		/// HighContrastHelper flag that InitColors sets, so it reflects the last InitColors run.
		/// Example: Mode Light with high contrast on gives true through the helper flag; Mode Dark
		/// with high contrast off gives true through the field.
		/// </summary>
		public bool HideGradient
		{
			get
			{
				return _isDarkMode || HighContrastHelper.Instance.IsHighContrast;
			}
		}

		/// <summary>
		/// True when the Windows High Contrast accessibility setting is on.
		/// </summary>
		public bool IsHighContrast
		{
			// Reads the live system value each time. Its change notification is raised only by the
			// StaticPropertyChanged handler, after the brushes have been rebuilt.
			get
			{
				return SystemParameters.HighContrast;
			}
		}

		/// <summary>
		/// Rebuilds the brushes in one of three branches, tested in priority order: high contrast,
		/// then dark, then light. IsDarkMode is already false whenever high contrast is on, so the
		/// dark branch runs only with high contrast off. Brushes made by BrushConverter are new
		/// objects on every call, so their setters notify on every rebuild even when the color is
		/// unchanged. It does not re-resolve the mode or raise DarkModeChanged, so calling it
		/// directly refreshes brushes only.
		/// </summary>
		public void InitColors()
		{
			if (SystemParameters.HighContrast)
			{
				// Each branch sets this shared flag first; HideGradient reads it, so it must match
				// the branch taken.
				HighContrastHelper.Instance.IsHighContrast = true;
				// High-contrast branch: most brushes map to SystemColors so they follow the user's
				// contrast scheme, while a handful keep fixed literals.
				Test = SystemColors.HotTrackBrush;
				// BrushConverter accepts #RGB, #ARGB, #RRGGBB and #AARRGGBB, and short forms
				// repeat each digit, so "#0A0" becomes #FF00AA00 at full opacity. ConvertFrom
				// returns object and the cast relies on a SolidColorBrush coming back. A malformed
				// literal throws here and leaves the brushes assigned so far already changed.
				FgNoError = (SolidColorBrush)new BrushConverter().ConvertFrom("#0A0");
				FgError = (SolidColorBrush)new BrushConverter().ConvertFrom("#F77");
				BgWindow = SystemColors.WindowBrush;
				FgWindow = SystemColors.WindowTextBrush;
				BgInactiveControl = SystemColors.WindowBrush;
				BgControl = SystemColors.WindowBrush;
				FgControl = SystemColors.WindowTextBrush;
				BgDialog = SystemColors.WindowBrush;
				BgInfoDialog = SystemColors.WindowBrush;
				ActiveBorder = SystemColors.ActiveBorderBrush;
				InactiveBorder = SystemColors.InactiveBorderBrush;
				MenuSeparatorBrush = SystemColors.InactiveBorderBrush;
				UiSeparatorBrush = SystemColors.InactiveBorderBrush;
				UiSeparatorBrushSelected = SystemColors.InactiveBorderBrush;
				SessionItemBorderBrush = SystemColors.InactiveBorderBrush;
				SplitterBrush = SystemColors.WindowFrameBrush;
				HotTrackBrush = SystemColors.HotTrackBrush;
				PopupBorder = SystemColors.WindowTextBrush;
				PopupBorderSoft = SystemColors.WindowFrameBrush;
				WindowFrame = SystemColors.WindowFrameBrush;
				BgInactiveSelectionHighlight = SystemColors.InactiveSelectionHighlightBrush;
				FgInactiveSelectionHighlight = SystemColors.InactiveSelectionHighlightTextBrush;
				BgEditorInactiveSelection = SystemColors.InactiveSelectionHighlightBrush;
				BgHighlight = SystemColors.HighlightBrush;
				FgHighlight = SystemColors.HighlightTextBrush;
				BgSelected = SystemColors.InactiveSelectionHighlightBrush;
				FgSelected = SystemColors.WindowTextBrush;
				BgMenuBar = SystemColors.MenuBarBrush;
				FgHyperlink = SystemColors.HotTrackBrush;
				FgHyperlinkOver = SystemColors.WindowTextBrush;
				FgHyperlinkInactive = SystemColors.GrayTextBrush;
				FgExpander = SystemColors.HotTrackBrush;
				FgExpanderDark = SystemColors.HotTrackBrush;
				// A fixed literal identical to the light branch's value, so this brush does not
				// follow the contrast scheme.
				BgSectionSidebar = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFE5E5E5");
				BgText = SystemColors.WindowBrush;
				FgText = SystemColors.WindowTextBrush;
				FgHomeTitle = SystemColors.WindowTextBrush;
				FgIntroTitle = SystemColors.WindowTextBrush;
				FgTagline = SystemColors.WindowTextBrush;
				GrayText = SystemColors.GrayTextBrush;
				FgMessage = SystemColors.GrayTextBrush;
				FgErrorMessage = SystemColors.WindowTextBrush;
				FgInfoText = SystemColors.GrayTextBrush;
				BgButton = SystemColors.WindowBrush;
				FgButton = SystemColors.WindowTextBrush;
				BgUnderlinedTab = SystemColors.ControlBrush;
				FgUnderlinedTab = SystemColors.ControlTextBrush;
				FgTabItemSettings = SystemColors.ControlTextBrush;
				FgCheckbox = SystemColors.ControlTextBrush;
				FgCheckboxDisabled = SystemColors.GrayTextBrush;
				BgTopBar = SystemColors.ControlBrush;
				FgTopBar = SystemColors.ControlTextBrush;
				TopBarTabBorder = SystemColors.WindowTextBrush;
				TopBarTabBorderSelected = SystemColors.WindowTextBrush;
				BgTopBarTab = SystemColors.ControlBrush;
				FgTopBarTab = SystemColors.ControlTextBrush;
				BgTopBarTabOver = SystemColors.InactiveSelectionHighlightBrush;
				FgTopBarTabOver = SystemColors.InactiveSelectionHighlightTextBrush;
				BgTopBarTabSelected = SystemColors.InactiveSelectionHighlightBrush;
				FgTopBarTabSelected = SystemColors.InactiveSelectionHighlightTextBrush;
				FgTopBarTabDisabled = SystemColors.GrayTextBrush;
				BlueButtonIntroBorder = SystemColors.ControlTextBrush;
				BlueButtonIntroBorderDisabled = SystemColors.GrayTextBrush;
				BgBlueButtonIntro = SystemColors.ControlBrush;
				FgBlueButtonIntro = SystemColors.ControlTextBrush;
				BgBlueButtonIntroOver = SystemColors.InactiveSelectionHighlightBrush;
				FgBlueButtonIntroOver = SystemColors.InactiveSelectionHighlightTextBrush;
				BgBlueButtonIntroPressed = SystemColors.ControlBrush;
				FgBlueButtonIntroPressed = SystemColors.ControlTextBrush;
				BgBlueButtonIntroFocused = SystemColors.InactiveSelectionHighlightBrush;
				FgBlueButtonIntroFocused = SystemColors.InactiveSelectionHighlightTextBrush;
				BgBlueButtonIntroDisabled = SystemColors.ControlBrush;
				FgBlueButtonIntroDisabled = SystemColors.GrayTextBrush;
				GrayButtonIntroBorder = SystemColors.ControlTextBrush;
				// Fixed #DDD (#FFDDDDDD), the same value light mode uses for this border.
				GrayButtonIntroBorderDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#DDD");
				BgGrayButtonIntro = SystemColors.ControlBrush;
				FgGrayButtonIntro = SystemColors.ControlTextBrush;
				BgGrayButtonIntroOver = SystemColors.InactiveSelectionHighlightBrush;
				FgGrayButtonIntroOver = SystemColors.InactiveSelectionHighlightTextBrush;
				BgGrayButtonIntroPressed = SystemColors.ControlBrush;
				FgGrayButtonIntroPressed = SystemColors.ControlTextBrush;
				BgGrayButtonIntroFocused = SystemColors.InactiveSelectionHighlightBrush;
				FgGrayButtonIntroFocused = SystemColors.InactiveSelectionHighlightTextBrush;
				// The gray intro button's disabled colors are literals here, copied from light
				// mode, while its other states use system brushes.
				BgGrayButtonIntroDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#DDD");
				FgGrayButtonIntroDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#AAA");
				ButtonStatusBarBorder = SystemColors.ControlTextBrush;
				ButtonStatusBarFilterBorder = SystemColors.ControlTextBrush;
				FgButtonStatusBarFilter = SystemColors.ControlTextBrush;
				BgButtonStatusBar = SystemColors.ControlBrush;
				FgButtonStatusBar = SystemColors.ControlTextBrush;
				BgButtonStatusBarOver = SystemColors.InactiveSelectionHighlightBrush;
				FgButtonStatusBarOver = SystemColors.InactiveSelectionHighlightTextBrush;
				BgButtonStatusBarPressed = SystemColors.ControlBrush;
				FgButtonStatusBarPressed = SystemColors.ControlTextBrush;
				BgButtonStatusBarFocused = SystemColors.InactiveSelectionHighlightBrush;
				FgButtonStatusBarFocused = SystemColors.InactiveSelectionHighlightTextBrush;
				BgComboBox = SystemColors.ControlBrush;
				FgComboBox = SystemColors.ControlTextBrush;
				BgComboBoxOver = SystemColors.WindowBrush;
				FgComboBoxOver = SystemColors.InactiveSelectionHighlightTextBrush;
				BgComboBoxPressed = SystemColors.ControlBrush;
				FgComboBoxPressed = SystemColors.ControlTextBrush;
				BgComboBoxFocused = SystemColors.InactiveSelectionHighlightBrush;
				FgComboBoxFocused = SystemColors.InactiveSelectionHighlightTextBrush;
				BgListBox = SystemColors.ControlBrush;
				FgListBox = SystemColors.WindowTextBrush;
				BgProjectListBox = SystemColors.WindowBrush;
				FgProjectFolder = SystemColors.WindowTextBrush;
				BgListBoxOver = SystemColors.InactiveSelectionHighlightBrush;
				// The only list-hover pair in this branch built from literals, the same #FFD8E8FC
				// and #000 that light mode uses.
				BgListBoxOverTempo = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFD8E8FC");
				FgListBoxOverTempo = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				FgListBoxOver = SystemColors.InactiveSelectionHighlightTextBrush;
				BgListBoxSelected = SystemColors.InactiveSelectionHighlightBrush;
				FgListBoxSelected = SystemColors.InactiveSelectionHighlightTextBrush;
				BgListBoxSelectedOver = SystemColors.InactiveSelectionHighlightBrush;
				FgListBoxSelectedOver = SystemColors.InactiveSelectionHighlightTextBrush;
				BgNewsListBox = SystemColors.ControlBrush;
				FgNewsListBox = SystemColors.ControlTextBrush;
				BgListBoxBlog = SystemColors.ControlBrush;
				BgListBoxDownload = SystemColors.ControlBrush;
				BgListBoxWarning = SystemColors.ControlBrush;
				BgListBoxNews = SystemColors.ControlBrush;
				BgNewsListBoxOver = SystemColors.InactiveSelectionHighlightBrush;
				FgNewsListBoxOver = SystemColors.InactiveSelectionHighlightTextBrush;
				BgNewsListBoxSelected = SystemColors.InactiveSelectionHighlightBrush;
				FgNewsListBoxSelected = SystemColors.InactiveSelectionHighlightTextBrush;
				BgNewsListBoxSelectedOver = SystemColors.InactiveSelectionHighlightBrush;
				FgNewsListBoxSelectedOver = SystemColors.InactiveSelectionHighlightTextBrush;
				SpecialRadioButtonBorderDisabled = SystemColors.GrayTextBrush;
				BgSpecialRadioButton = SystemColors.WindowBrush;
				FgSpecialRadioButton = SystemColors.ControlTextBrush;
				BgSpecialRadioButtonOver = SystemColors.ControlBrush;
				BgSpecialRadioButtonSelected = SystemColors.ControlBrush;
				FgFilterButtonSelected = SystemColors.HighlightTextBrush;
				BgSpecialRadioOuter = SystemColors.ControlTextBrush;
				BgSpecialRadioMedium = SystemColors.WindowBrush;
				BgSpecialRadioMark = SystemColors.ControlTextBrush;
				BgTopMenu = SystemColors.MenuBarBrush;
				BgFormatHeader = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDDDDDD");
				FgFormatHeader = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF333333");
				// "#000" is opaque black (#FF000000). BgButtonBarNav and BgBottomBar get the same
				// literal below.
				BgToolBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				BgButtonBarNav = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				// Same literal regardless of the contrast scheme chosen by the user.
				BgToolBarOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFBEE6FD");
				FgToolBarOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				BgTitleBar = SystemColors.WindowBrush;
				FgTitleBar = SystemColors.WindowTextBrush;
				BgMainPageTitle = SystemColors.WindowBrush;
				FgMainPageTitle = SystemColors.WindowTextBrush;
				FgMainPageCross = SystemColors.WindowTextBrush;
				BgThemeToggleTrack = SystemColors.ControlBrush;
				BorderThemeToggle = SystemColors.WindowTextBrush;
				BgThemeToggleThumb = SystemColors.HighlightBrush;
				FgThemeToggleActive = SystemColors.HighlightTextBrush;
				FgThemeToggleInactive = SystemColors.WindowTextBrush;
				BgStatusBar = SystemColors.WindowBrush;
				BgStatusBarMessage = SystemColors.WindowBrush;
				StatusBarMessageAccent = SystemColors.HighlightBrush;
				FgStatusBar = SystemColors.WindowTextBrush;
				BgFrame = SystemColors.WindowBrush;
				BgMainPageTab = SystemColors.WindowBrush;
				BgBottomBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				BgInfoBrush = SystemColors.InfoBrush;
				FgInfoBrush = SystemColors.InfoTextBrush;
				BgDropDownLogicalButton = SystemColors.WindowBrush;
				BgDropDown = SystemColors.WindowBrush;
				BgMenuPopup = SystemColors.WindowBrush;
				BgSessionList = SystemColors.WindowBrush;
				BgSessionListItem = SystemColors.WindowBrush;
				// Fixed #FF111314 for both the normal and hover item background; light mode uses
				// this literal for BgToolBarOver.
				BgSessionListBoxItem = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF111314");
				FgSessionListBoxItem = SystemColors.WindowTextBrush;
				BgSessionListBoxItemOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF111314");
				FgSessionListBoxItemOver = SystemColors.WindowTextBrush;
				BgSessionListBoxItemSelected = SystemColors.WindowBrush;
				FgSessionListBoxItemSelected = SystemColors.WindowTextBrush;
				FgSessionName = SystemColors.WindowTextBrush;
				FgSessionDisabled = SystemColors.GrayTextBrush;
				// Status ready and editing backgrounds repeat the light-branch literals exactly.
				BgStatusReady = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFBCBCB8");
				BgStatusEditing = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFEFEFE");
				// The hover bar, tab hover indicator and tab header border all use the system
				// ControlDarkBrush in this branch.
				BgSessionHoverBar = SystemColors.ControlDarkBrush;
				FgDropInsertionLine = SystemColors.HighlightBrush;
				BgTabHoverIndicator = SystemColors.ControlDarkBrush;
				BgTabHeaderBorder = SystemColors.ControlDarkBrush;
			}
			else if (IsDarkMode)
			{
				// Dark branch: fixed literals for nearly every brush. HotTrackBrush, BgHighlight,
				// FgHighlight and BgEditorInactiveSelection still come from SystemColors, so they
				// keep the OS values even in dark mode.
				HighContrastHelper.Instance.IsHighContrast = false;
				Test = (SolidColorBrush)new BrushConverter().ConvertFrom("#888");
				FgNoError = (SolidColorBrush)new BrushConverter().ConvertFrom("#4EC9B0");
				FgError = (SolidColorBrush)new BrushConverter().ConvertFrom("#F44747");
				// #1E1E1E recurs for BgText, BgFrame, BgUnderlinedTab, BgSessionList and
				// BgTopBarTabSelected. Each is a separate brush, so changing one literal does not
				// move the others.
				BgWindow = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E1E1E");
				FgWindow = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgInactiveControl = (SolidColorBrush)new BrushConverter().ConvertFrom("#252525");
				BgControl = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				FgControl = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgDialog = (SolidColorBrush)new BrushConverter().ConvertFrom("#252525");
				BgInfoDialog = (SolidColorBrush)new BrushConverter().ConvertFrom("#252525");
				ActiveBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#808080");
				InactiveBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#555555");
				MenuSeparatorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#555555");
				UiSeparatorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#4D4D4D");
				UiSeparatorBrushSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#5C5C5C");
				SessionItemBorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#3A3A3A");
				SplitterBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#666666");
				HotTrackBrush = SystemColors.HotTrackBrush;
				PopupBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#808080");
				PopupBorderSoft = (SolidColorBrush)new BrushConverter().ConvertFrom("#808080");
				WindowFrame = (SolidColorBrush)new BrushConverter().ConvertFrom("#555555");
				// #264F78 is shared with BgSelected, BgListBoxOver, BgComboBoxFocused and other
				// hover or selection brushes in this branch, each set separately.
				BgInactiveSelectionHighlight = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				// Reads the system inactive-selection brush rather than a dark literal, unlike
				// BgInactiveSelectionHighlight on the line before.
				BgEditorInactiveSelection = SystemColors.InactiveSelectionHighlightBrush;
				FgInactiveSelectionHighlight = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgHighlight = SystemColors.HighlightBrush;
				FgHighlight = SystemColors.HighlightTextBrush;
				BgSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				FgSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgMenuBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				FgHyperlink = (SolidColorBrush)new BrushConverter().ConvertFrom("#569CD6");
				FgHyperlinkOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#9CDCFE");
				FgHyperlinkInactive = (SolidColorBrush)new BrushConverter().ConvertFrom("#666666");
				FgExpander = (SolidColorBrush)new BrushConverter().ConvertFrom("#2F6B9D");
				FgExpanderDark = (SolidColorBrush)new BrushConverter().ConvertFrom("#2F6B9D");
				BgSectionSidebar = (SolidColorBrush)new BrushConverter().ConvertFrom("#3A3A3A");
				BgText = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E1E1E");
				FgText = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				FgHomeTitle = (SolidColorBrush)new BrushConverter().ConvertFrom("#C586C0");
				FgIntroTitle = (SolidColorBrush)new BrushConverter().ConvertFrom("#569CD6");
				FgTagline = (SolidColorBrush)new BrushConverter().ConvertFrom("#888888");
				GrayText = (SolidColorBrush)new BrushConverter().ConvertFrom("#888888");
				FgMessage = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				FgErrorMessage = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF7A5C");
				FgInfoText = (SolidColorBrush)new BrushConverter().ConvertFrom("#9D9D9D");
				BgButton = (SolidColorBrush)new BrushConverter().ConvertFrom("#3C3C3C");
				FgButton = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgUnderlinedTab = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E1E1E");
				FgUnderlinedTab = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				FgTabItemSettings = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				FgCheckbox = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				FgCheckboxDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#666666");
				BgTopBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#333333");
				FgTopBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				TopBarTabBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#888888");
				TopBarTabBorderSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#D8D8D8");
				BgTopBarTab = (SolidColorBrush)new BrushConverter().ConvertFrom("#252525");
				FgTopBarTab = (SolidColorBrush)new BrushConverter().ConvertFrom("#4FC3F7");
				BgTopBarTabOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				FgTopBarTabOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#4FC3F7");
				BgTopBarTabSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E1E1E");
				FgTopBarTabSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#569CD6");
				FgTopBarTabDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#626262");
				// Border and background share #2F6B9D, so the normal blue intro button shows no
				// separate outline color.
				BlueButtonIntroBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#2F6B9D");
				BlueButtonIntroBorderDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#3C3C3C");
				BgBlueButtonIntro = (SolidColorBrush)new BrushConverter().ConvertFrom("#2F6B9D");
				FgBlueButtonIntro = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgBlueButtonIntroOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#3C3C3C");
				FgBlueButtonIntroOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#569CD6");
				BgBlueButtonIntroPressed = (SolidColorBrush)new BrushConverter().ConvertFrom("#252525");
				FgBlueButtonIntroPressed = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgBlueButtonIntroFocused = (SolidColorBrush)new BrushConverter().ConvertFrom("#1A3F5C");
				FgBlueButtonIntroFocused = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgBlueButtonIntroDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#3C3C3C");
				FgBlueButtonIntroDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#666666");
				GrayButtonIntroBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#555555");
				GrayButtonIntroBorderDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#3C3C3C");
				BgGrayButtonIntro = (SolidColorBrush)new BrushConverter().ConvertFrom("#3C3C3C");
				FgGrayButtonIntro = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgGrayButtonIntroOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#4A4A4A");
				FgGrayButtonIntroOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgGrayButtonIntroPressed = (SolidColorBrush)new BrushConverter().ConvertFrom("#252525");
				FgGrayButtonIntroPressed = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgGrayButtonIntroFocused = (SolidColorBrush)new BrushConverter().ConvertFrom("#1A3F5C");
				FgGrayButtonIntroFocused = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgGrayButtonIntroDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#3C3C3C");
				FgGrayButtonIntroDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#666666");
				ButtonStatusBarBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#2F6B9D");
				ButtonStatusBarFilterBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#4490C8");
				FgButtonStatusBarFilter = (SolidColorBrush)new BrushConverter().ConvertFrom("#4FC3F7");
				BgButtonStatusBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				FgButtonStatusBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgButtonStatusBarOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				FgButtonStatusBarOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgButtonStatusBarPressed = (SolidColorBrush)new BrushConverter().ConvertFrom("#252525");
				FgButtonStatusBarPressed = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgButtonStatusBarFocused = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				FgButtonStatusBarFocused = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgComboBox = (SolidColorBrush)new BrushConverter().ConvertFrom("#3C3C3C");
				FgComboBox = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgComboBoxOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#4A4A4A");
				FgComboBoxOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgComboBoxPressed = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				FgComboBoxPressed = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgComboBoxFocused = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				FgComboBoxFocused = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgListBox = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				FgListBox = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgProjectListBox = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				FgProjectFolder = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF4DA6FF");
				BgListBoxOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				FgListBoxOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgListBoxOverTempo = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				FgListBoxOverTempo = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgListBoxSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				FgListBoxSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgListBoxSelectedOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#1F3F5F");
				FgListBoxSelectedOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgNewsListBox = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				FgNewsListBox = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				BgListBoxBlog = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				BgListBoxDownload = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				BgListBoxWarning = (SolidColorBrush)new BrushConverter().ConvertFrom("#4D1919");
				BgListBoxNews = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				BgNewsListBoxOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				FgNewsListBoxOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgNewsListBoxSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				FgNewsListBoxSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgNewsListBoxSelectedOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#1F3F5F");
				FgNewsListBoxSelectedOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				SpecialRadioButtonBorderDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#666666");
				BgSpecialRadioButton = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				FgSpecialRadioButton = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgSpecialRadioButtonOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				BgSpecialRadioButtonSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#3C3C3C");
				FgFilterButtonSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E1E1E");
				BgSpecialRadioOuter = (SolidColorBrush)new BrushConverter().ConvertFrom("#2F6B9D");
				BgSpecialRadioMedium = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				BgSpecialRadioMark = (SolidColorBrush)new BrushConverter().ConvertFrom("#569CD6");
				BgTopMenu = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				BgFormatHeader = (SolidColorBrush)new BrushConverter().ConvertFrom("#3C3C3C");
				FgFormatHeader = (SolidColorBrush)new BrushConverter().ConvertFrom("#A0A0A0");
				BgToolBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#333333");
				BgButtonBarNav = (SolidColorBrush)new BrushConverter().ConvertFrom("#252525");
				BgToolBarOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#3C3C3C");
				FgToolBarOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgTitleBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#252525");
				FgTitleBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgMainPageTitle = (SolidColorBrush)new BrushConverter().ConvertFrom("#333333");
				FgMainPageTitle = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				FgMainPageCross = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				// ARGB literal: alpha 0x1F is 31 of 255, about 12 percent black, so the track
				// mostly shows what is beneath it.
				BgThemeToggleTrack = (SolidColorBrush)new BrushConverter().ConvertFrom("#1F000000");
				// Alpha 0x33 is 51 of 255, about 20 percent white.
				BorderThemeToggle = (SolidColorBrush)new BrushConverter().ConvertFrom("#33FFFFFF");
				BgThemeToggleThumb = (SolidColorBrush)new BrushConverter().ConvertFrom("#D0D0D0");
				FgThemeToggleActive = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E1E1E");
				FgThemeToggleInactive = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgStatusBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				BgStatusBarMessage = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E3045");
				StatusBarMessageAccent = (SolidColorBrush)new BrushConverter().ConvertFrom("#5EA8FF");
				FgStatusBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgFrame = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E1E1E");
				BgMainPageTab = (SolidColorBrush)new BrushConverter().ConvertFrom("#252525");
				BgBottomBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				BgInfoBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#3C3C3C");
				FgInfoBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgDropDownLogicalButton = (SolidColorBrush)new BrushConverter().ConvertFrom("#3C3C3C");
				BgDropDown = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				BgMenuPopup = (SolidColorBrush)new BrushConverter().ConvertFrom("#2D2D2D");
				BgSessionList = (SolidColorBrush)new BrushConverter().ConvertFrom("#1E1E1E");
				BgSessionListItem = (SolidColorBrush)new BrushConverter().ConvertFrom("#252525");
				BgSessionListBoxItem = (SolidColorBrush)new BrushConverter().ConvertFrom("#252525");
				FgSessionListBoxItem = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgSessionListBoxItemOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#264F78");
				FgSessionListBoxItemOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				BgSessionListBoxItemSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#404040");
				FgSessionListBoxItemSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#D4D4D4");
				FgSessionName = (SolidColorBrush)new BrushConverter().ConvertFrom("#96C28A");
				FgSessionDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#888888");
				BgStatusReady = (SolidColorBrush)new BrushConverter().ConvertFrom("#888888");
				BgStatusEditing = (SolidColorBrush)new BrushConverter().ConvertFrom("#C8C8C8");
				BgSessionHoverBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#5A5A5A");
				// Eight-digit form with explicit alpha FF; "#DDDDDD" would give the same opaque
				// color.
				FgDropInsertionLine = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDDDDDD");
				BgTabHoverIndicator = (SolidColorBrush)new BrushConverter().ConvertFrom("#555555");
				BgTabHeaderBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#4A4A4A");
			}
			else
			{
				// Light branch: literals mixed with SystemColors brushes such as WindowBrush,
				// ControlBrush and InactiveSelectionHighlightBrush, so parts of the light palette
				// follow the OS color settings.
				HighContrastHelper.Instance.IsHighContrast = false;
				Test = (SolidColorBrush)new BrushConverter().ConvertFrom("#999");
				FgNoError = (SolidColorBrush)new BrushConverter().ConvertFrom("#0B0");
				FgError = (SolidColorBrush)new BrushConverter().ConvertFrom("#F33");
				BgWindow = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				FgWindow = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
				BgInactiveControl = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF5F6F7");
				BgControl = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF0F0F0");
				FgControl = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
				BgDialog = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF4F4F4");
				BgInfoDialog = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				ActiveBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF646464");
				InactiveBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#AAA");
				MenuSeparatorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#D7D7D7");
				UiSeparatorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#CCCCCC");
				UiSeparatorBrushSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#C2C2C2");
				SessionItemBorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#BBBBBB");
				SplitterBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF23557F");
				// HotTrackBrush is SystemColors.HotTrackBrush in all three branches.
				HotTrackBrush = SystemColors.HotTrackBrush;
				PopupBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF646464");
				PopupBorderSoft = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF959595");
				WindowFrame = (SolidColorBrush)new BrushConverter().ConvertFrom("#777");
				BgInactiveSelectionHighlight = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFD8E8FC");
				BgEditorInactiveSelection = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFAED4F4");
				FgInactiveSelectionHighlight = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				BgHighlight = SystemColors.HighlightBrush;
				FgHighlight = SystemColors.HighlightTextBrush;
				BgSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF377DB7");
				FgSelected = SystemColors.WindowTextBrush;
				BgMenuBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFEAEBEC");
				FgHyperlink = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF1857E6");
				FgHyperlinkOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF0A2E99");
				FgHyperlinkInactive = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFAAAAAA");
				FgExpander = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF2F6B9D");
				FgExpanderDark = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF153758");
				BgSectionSidebar = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFE5E5E5");
				BgText = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				FgText = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
				FgHomeTitle = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF856D9C");
				FgIntroTitle = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF2F6B9D");
				FgTagline = (SolidColorBrush)new BrushConverter().ConvertFrom("#666");
				GrayText = (SolidColorBrush)new BrushConverter().ConvertFrom("#AAA");
				FgMessage = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
				FgErrorMessage = (SolidColorBrush)new BrushConverter().ConvertFrom("#F00");
				FgInfoText = (SolidColorBrush)new BrushConverter().ConvertFrom("#555");
				BgButton = SystemColors.WindowBrush;
				FgButton = SystemColors.WindowTextBrush;
				BgUnderlinedTab = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				FgUnderlinedTab = SystemColors.ControlTextBrush;
				FgTabItemSettings = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
				FgCheckbox = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
				FgCheckboxDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFAAAAAA");
				BgTopBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF23557F");
				FgTopBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				TopBarTabBorder = SystemColors.ControlTextBrush;
				TopBarTabBorderSelected = SystemColors.ControlTextBrush;
				BgTopBarTab = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFEAEAEA");
				FgTopBarTab = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF153758");
				BgTopBarTabOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				FgTopBarTabOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF153758");
				BgTopBarTabSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				FgTopBarTabSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF153758");
				FgTopBarTabDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#999999");
				BlueButtonIntroBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF3F8DCF");
				BlueButtonIntroBorderDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#DDD");
				BgBlueButtonIntro = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF3F8DCF");
				FgBlueButtonIntro = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				BgBlueButtonIntroOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				FgBlueButtonIntroOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF153758");
				// SystemColors.ControlBrush here is the static system brush, not the
				// ControlBrushKey resource entry that the end of InitColors changes. It is
				// therefore unaffected by that override.
				BgBlueButtonIntroPressed = SystemColors.ControlBrush;
				FgBlueButtonIntroPressed = SystemColors.ControlTextBrush;
				BgBlueButtonIntroFocused = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF23557F");
				FgBlueButtonIntroFocused = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				BgBlueButtonIntroDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#DDD");
				FgBlueButtonIntroDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#AAA");
				GrayButtonIntroBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#DDD");
				GrayButtonIntroBorderDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#DDD");
				BgGrayButtonIntro = (SolidColorBrush)new BrushConverter().ConvertFrom("#EEE");
				FgGrayButtonIntro = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
				BgGrayButtonIntroOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				FgGrayButtonIntroOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
				BgGrayButtonIntroPressed = SystemColors.ControlBrush;
				FgGrayButtonIntroPressed = SystemColors.ControlTextBrush;
				BgGrayButtonIntroFocused = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF23557F");
				FgGrayButtonIntroFocused = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				BgGrayButtonIntroDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#DDD");
				FgGrayButtonIntroDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#AAA");
				ButtonStatusBarBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF23557F");
				ButtonStatusBarFilterBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF4490C8");
				FgButtonStatusBarFilter = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF1A3F5C");
				BgButtonStatusBar = SystemColors.ControlBrush;
				FgButtonStatusBar = SystemColors.ControlTextBrush;
				BgButtonStatusBarOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFE5F1FB");
				FgButtonStatusBarOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
				BgButtonStatusBarPressed = SystemColors.ControlBrush;
				FgButtonStatusBarPressed = SystemColors.ControlTextBrush;
				BgButtonStatusBarFocused = SystemColors.InactiveSelectionHighlightBrush;
				FgButtonStatusBarFocused = SystemColors.InactiveSelectionHighlightTextBrush;
				BgComboBox = SystemColors.ControlBrush;
				FgComboBox = SystemColors.ControlTextBrush;
				BgComboBoxOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF0F0F0");
				FgComboBoxOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
				BgComboBoxPressed = SystemColors.ControlBrush;
				FgComboBoxPressed = SystemColors.ControlTextBrush;
				BgComboBoxFocused = SystemColors.InactiveSelectionHighlightBrush;
				FgComboBoxFocused = SystemColors.InactiveSelectionHighlightTextBrush;
				BgListBox = SystemColors.ControlBrush;
				FgListBox = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				BgProjectListBox = SystemColors.WindowBrush;
				FgProjectFolder = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF005A9E");
				BgListBoxOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFD8E8FC");
				FgListBoxOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				BgListBoxOverTempo = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFD8E8FC");
				FgListBoxOverTempo = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				BgListBoxSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFD8E8FC");
				FgListBoxSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				BgListBoxSelectedOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFC2DDFC");
				FgListBoxSelectedOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				BgNewsListBox = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFD8E8FC");
				FgNewsListBox = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFD8E8FC");
				BgListBoxBlog = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF3F4F5");
				BgListBoxDownload = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF3F4F5");
				BgListBoxWarning = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFDADA");
				BgListBoxNews = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF3F4F5");
				BgNewsListBoxOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFD8E8FC");
				FgNewsListBoxOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				BgNewsListBoxSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFD8E8FC");
				FgNewsListBoxSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				BgNewsListBoxSelectedOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFC2DDFC");
				FgNewsListBoxSelectedOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#000");
				SpecialRadioButtonBorderDisabled = (SolidColorBrush)new BrushConverter().ConvertFrom("#AAA");
				BgSpecialRadioButton = SystemColors.ControlBrush;
				FgSpecialRadioButton = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
				BgSpecialRadioButtonOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFE5F1FB");
				BgSpecialRadioButtonSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				FgFilterButtonSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				BgSpecialRadioOuter = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF3F8DCF");
				BgSpecialRadioMedium = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				BgSpecialRadioMark = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF3F8DCF");
				BgTopMenu = SystemColors.MenuBarBrush;
				BgFormatHeader = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDDDDDD");
				FgFormatHeader = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF333333");
				BgToolBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF23557F");
				BgButtonBarNav = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF1A4070");
				BgToolBarOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF111314");
				FgToolBarOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				BgTitleBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				FgTitleBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
				BgMainPageTitle = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF23557F");
				FgMainPageTitle = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				FgMainPageCross = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				// Alpha 0x2D is 45 of 255, about 18 percent white over the light top-bar color.
				BgThemeToggleTrack = (SolidColorBrush)new BrushConverter().ConvertFrom("#2DFFFFFF");
				// Alpha 0x4D is 77 of 255, about 30 percent white.
				BorderThemeToggle = (SolidColorBrush)new BrushConverter().ConvertFrom("#4DFFFFFF");
				BgThemeToggleThumb = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
				// Six hex digits mean full opacity, so "#23557F" is the same color as the
				// "#FF23557F" used for BgTopBar.
				FgThemeToggleActive = (SolidColorBrush)new BrushConverter().ConvertFrom("#23557F");
				FgThemeToggleInactive = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
				BgStatusBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF0F0F0");
				BgStatusBarMessage = (SolidColorBrush)new BrushConverter().ConvertFrom("#E8F0FB");
				StatusBarMessageAccent = (SolidColorBrush)new BrushConverter().ConvertFrom("#0078D7");
				FgStatusBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#333");
				BgFrame = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				BgMainPageTab = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF8F8F8");
				BgBottomBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF2F2F2");
				BgInfoBrush = SystemColors.InfoBrush;
				FgInfoBrush = SystemColors.InfoTextBrush;
				BgDropDownLogicalButton = (SolidColorBrush)new BrushConverter().ConvertFrom("#EEE");
				BgDropDown = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				BgMenuPopup = SystemColors.MenuBrush;
				BgSessionList = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				BgSessionListItem = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				BgSessionListBoxItem = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF");
				FgSessionListBoxItem = SystemColors.ControlTextBrush;
				BgSessionListBoxItemOver = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFE5F3FB");
				FgSessionListBoxItemOver = SystemColors.ControlTextBrush;
				BgSessionListBoxItemSelected = (SolidColorBrush)new BrushConverter().ConvertFrom("#F0F0F0");
				FgSessionListBoxItemSelected = SystemColors.ControlTextBrush;
				FgSessionName = SystemColors.ControlTextBrush;
				FgSessionDisabled = SystemColors.GrayTextBrush;
				BgStatusReady = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFBCBCB8");
				BgStatusEditing = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFEFEFE");
				BgSessionHoverBar = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDDDDDD");
				FgDropInsertionLine = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF23557F");
				BgTabHoverIndicator = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFE5E5E5");
				BgTabHeaderBorder = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFDDDDDD");
			}
			// HideGradient has no setter, so this is its only change notification in the class. It
			// is raised after the branches have updated the helper flag it reads.
			NotifyPropertyChanged("HideGradient");
			// With no WPF Application, the brush properties are still rebuilt but no application
			// resources are touched.
			if (Application.Current != null)
			{
				// Format banner brushes, kept in step with the active palette.
				Application.Current.Resources["BrushFormatHeader"] = BgFormatHeader;
				// Read back from the properties just assigned, so the resources carry the same
				// brush objects as the bindings.
				Application.Current.Resources["BrushFormatHeaderFg"] = FgFormatHeader;

				// In dark mode SystemColors.ControlBrush is overridden app-wide; otherwise the
				// override is removed so it resolves to the native system value.
				if (IsDarkMode)
				{
					// Stores a new opaque brush of 0x25 in each channel, the same color as the
					// "#252525" used for BgDialog and BgInactiveControl in the dark branch. Only
					// lookups by ControlBrushKey see it; code reading SystemColors.ControlBrush
					// directly still gets the system value. IsDarkMode is false under high
					// contrast, so that case falls to the removal below.
					Application.Current.Resources[SystemColors.ControlBrushKey] =
						new System.Windows.Media.SolidColorBrush(
							System.Windows.Media.Color.FromRgb(0x25, 0x25, 0x25));
				}
				else
				{
					// Lookups by the key fall back to the system brush again. Without the removal,
					// a switch from dark to light or high contrast would keep the dark override.
					Application.Current.Resources.Remove(SystemColors.ControlBrushKey);
				}
			}
		}

		/// <summary>
		/// Setter pattern shared by every brush property below. SolidColorBrush has no == overload,
		/// so != compares references: reassigning the same object does nothing, and any new object
		/// notifies even if its color is equal. The name passed to NotifyPropertyChanged is a
		/// literal and must match the property name exactly, or bindings will not refresh.
		/// </summary>
		public SolidColorBrush Test
		{
			get
			{
				return _test;
			}
			set
			{
				// Example: InitColors assigns a fresh "#999" brush on every light rebuild, so this
				// test passes each time and listeners are notified even though the color is the
				// same.
				if (_test != value)
				{
					_test = value;
					NotifyPropertyChanged("Test");
				}
			}
		}

		/// <summary>
		/// High contrast uses a fixed "#0A0" here rather than a system brush, so this color stays
		/// the same under any contrast scheme.
		/// </summary>
		public SolidColorBrush FgNoError
		{
			get
			{
				return _fgGood;
			}
			set
			{
				if (_fgGood != value)
				{
					_fgGood = value;
					NotifyPropertyChanged("FgNoError");
				}
			}
		}

		/// <summary>
		/// Fixed literals in every branch, including high contrast ("#F77").
		/// </summary>
		public SolidColorBrush FgError
		{
			get
			{
				return _fgBad;
			}
			set
			{
				if (_fgBad != value)
				{
					_fgBad = value;
					NotifyPropertyChanged("FgError");
				}
			}
		}

		/// <summary>
		/// High contrast maps to SystemColors.ActiveBorderBrush; dark and light use fixed grays.
		/// </summary>
		public SolidColorBrush ActiveBorder
		{
			get
			{
				return _activeBorder;
			}
			set
			{
				if (_activeBorder != value)
				{
					_activeBorder = value;
					NotifyPropertyChanged("ActiveBorder");
				}
			}
		}

		/// <summary>
		/// In high contrast this shares SystemColors.InactiveBorderBrush with MenuSeparatorBrush,
		/// both UI separator brushes and SessionItemBorderBrush.
		/// </summary>
		public SolidColorBrush InactiveBorder
		{
			get
			{
				return _inactiveBorder;
			}
			set
			{
				if (_inactiveBorder != value)
				{
					_inactiveBorder = value;
					NotifyPropertyChanged("InactiveBorder");
				}
			}
		}

		/// <summary>
		/// In dark mode this equals InactiveBorder and WindowFrame (#555555), but each is built
		/// separately.
		/// </summary>
		public SolidColorBrush MenuSeparatorBrush
		{
			get
			{
				return _menuSeparatorBrush;
			}
			set
			{
				if (_menuSeparatorBrush != value)
				{
					_menuSeparatorBrush = value;
					NotifyPropertyChanged("MenuSeparatorBrush");
				}
			}
		}

		/// <summary>
		/// In high contrast this and UiSeparatorBrushSelected get the same system brush, so the
		/// selected separator looks the same as the normal one.
		/// </summary>
		public SolidColorBrush UiSeparatorBrush
		{
			get
			{
				return _uiSeparatorBrush;
			}
			set
			{
				if (_uiSeparatorBrush != value)
				{
					_uiSeparatorBrush = value;
					NotifyPropertyChanged("UiSeparatorBrush");
				}
			}
		}

		/// <summary>
		/// Dark makes the selected separator lighter than the normal one (#5C5C5C against #4D4D4D);
		/// light makes it darker (#C2C2C2 against #CCCCCC).
		/// </summary>
		public SolidColorBrush UiSeparatorBrushSelected
		{
			get
			{
				return _uiSeparatorBrushSelected;
			}
			set
			{
				if (_uiSeparatorBrushSelected != value)
				{
					_uiSeparatorBrushSelected = value;
					NotifyPropertyChanged("UiSeparatorBrushSelected");
				}
			}
		}

		/// <summary>
		/// High contrast uses InactiveBorderBrush; dark uses #3A3A3A, the literal also used for
		/// dark BgSectionSidebar.
		/// </summary>
		public SolidColorBrush SessionItemBorderBrush
		{
			get
			{
				return _sessionItemBorderBrush;
			}
			set
			{
				if (_sessionItemBorderBrush != value)
				{
				_sessionItemBorderBrush = value;
					NotifyPropertyChanged("SessionItemBorderBrush");
				}
			}
		}

		/// <summary>
		/// Light uses #FF23557F, the same literal as the light BgTopBar, BgToolBar and
		/// BgMainPageTitle. High contrast uses WindowFrameBrush.
		/// </summary>
		public SolidColorBrush SplitterBrush
		{
			get
			{
				return _splitterBrush;
			}
			set
			{
				if (_splitterBrush != value)
				{
					_splitterBrush = value;
					NotifyPropertyChanged("SplitterBrush");
				}
			}
		}

		/// <summary>
		/// Always assigned SystemColors.HotTrackBrush, so it tracks the OS in every mode.
		/// </summary>
		public SolidColorBrush HotTrackBrush
		{
			get
			{
				return _hotTrackBrush;
			}
			set
			{
				if (_hotTrackBrush != value)
				{
					_hotTrackBrush = value;
					NotifyPropertyChanged("HotTrackBrush");
				}
			}
		}

		/// <summary>
		/// High contrast uses WindowTextBrush here and WindowFrameBrush for PopupBorderSoft; in
		/// dark mode both use #808080.
		/// </summary>
		public SolidColorBrush PopupBorder
		{
			get
			{
				return _popupBorder;
			}
			set
			{
				if (_popupBorder != value)
				{
					_popupBorder = value;
					NotifyPropertyChanged("PopupBorder");
				}
			}
		}

		/// <summary>
		/// Light is the only branch where this and PopupBorder are different literals (#FF959595
		/// against #FF646464).
		/// </summary>
		public SolidColorBrush PopupBorderSoft
		{
			get
			{
				return _popupBorderSoft;
			}
			set
			{
				if (_popupBorderSoft != value)
				{
					_popupBorderSoft = value;
					NotifyPropertyChanged("PopupBorderSoft");
				}
			}
		}

		/// <summary>
		/// High contrast uses WindowFrameBrush, the same source as SplitterBrush and
		/// PopupBorderSoft there.
		/// </summary>
		public SolidColorBrush WindowFrame
		{
			get
			{
				return _windowFrame;
			}
			set
			{
				if (_windowFrame != value)
				{
					_windowFrame = value;
					NotifyPropertyChanged("WindowFrame");
				}
			}
		}

		/// <summary>
		/// High contrast uses the system WindowBrush, dark #1E1E1E, and light "#FFF", which is
		/// opaque white.
		/// </summary>
		public SolidColorBrush BgWindow
		{
			get
			{
				return _bgWindow;
			}
			set
			{
				if (_bgWindow != value)
				{
					_bgWindow = value;
					NotifyPropertyChanged("BgWindow");
				}
			}
		}

		/// <summary>
		/// Dark #D4D4D4 is the text literal repeated for most dark foregrounds in InitColors.
		/// </summary>
		public SolidColorBrush FgWindow
		{
			get
			{
				return _fgWindow;
			}
			set
			{
				if (_fgWindow != value)
				{
					_fgWindow = value;
					NotifyPropertyChanged("FgWindow");
				}
			}
		}

		/// <summary>
		/// Light #FFF5F6F7 is set slightly apart from BgControl's #FFF0F0F0.
		/// </summary>
		public SolidColorBrush BgInactiveControl
		{
			get
			{
				return _bgInactiveControl;
			}
			set
			{
				if (_bgInactiveControl != value)
				{
					_bgInactiveControl = value;
					NotifyPropertyChanged("BgInactiveControl");
				}
			}
		}

		/// <summary>
		/// Separate from the ControlBrushKey override: in dark mode this property is #2D2D2D, while
		/// the application's ControlBrush resource becomes #252525.
		/// </summary>
		public SolidColorBrush BgControl
		{
			get
			{
				return _bgControl;
			}
			set
			{
				if (_bgControl != value)
				{
					_bgControl = value;
					NotifyPropertyChanged("BgControl");
				}
			}
		}

		/// <summary>
		/// High contrast uses WindowTextBrush; dark and light match FgWindow's literals.
		/// </summary>
		public SolidColorBrush FgControl
		{
			get
			{
				return _fgControl;
			}
			set
			{
				if (_fgControl != value)
				{
					_fgControl = value;
					NotifyPropertyChanged("FgControl");
				}
			}
		}

		/// <summary>
		/// In dark mode #252525 matches the value stored under ControlBrushKey at the end of
		/// InitColors.
		/// </summary>
		public SolidColorBrush BgDialog
		{
			get
			{
				return _bgDialog;
			}
			set
			{
				if (_bgDialog != value)
				{
					_bgDialog = value;
					NotifyPropertyChanged("BgDialog");
				}
			}
		}
		/// <summary>
		/// Light gives pure white here while BgDialog is #FFF4F4F4. In dark and high contrast the
		/// two come from the same source.
		/// </summary>
		public SolidColorBrush BgInfoDialog
		{
			get
			{
				return _bgInfoDialog;
			}
			set
			{
				if (_bgInfoDialog != value)
				{
					_bgInfoDialog = value;
					NotifyPropertyChanged("BgInfoDialog");
				}
			}
		}
		public SolidColorBrush FgDialog
		{
			get
			{
				return _fgDialog;
			}
			set
			{
				if (_fgDialog != value)
				{
					_fgDialog = value;
					NotifyPropertyChanged("FgDialog");
				}
			}
		}

		public SolidColorBrush BgItemMouseOver
		{
			get
			{
				return _bgItemMouseOver;
			}
			set
			{
				if (_bgItemMouseOver != value)
				{
					_bgItemMouseOver = value;
					NotifyPropertyChanged("BgItemMouseOver");
				}
			}
		}

		/// <summary>
		/// High contrast reads the system inactive-selection brush. Light uses the fixed #FFD8E8FC,
		/// also used for light list hover and selection.
		/// </summary>
		public SolidColorBrush BgInactiveSelectionHighlight
		{
			get
			{
				return _bgInactiveSelectionHighlight;
			}
			set
			{
				if (_bgInactiveSelectionHighlight != value)
				{
					_bgInactiveSelectionHighlight = value;
					NotifyPropertyChanged("BgInactiveSelectionHighlight");
				}
			}
		}

		/// <summary>
		/// Light forces "#000" instead of a system text brush, to pair with its fixed background.
		/// </summary>
		public SolidColorBrush FgInactiveSelectionHighlight
		{
			get
			{
				return _fgInactiveSelectionHighlight;
			}
			set
			{
				if (_fgInactiveSelectionHighlight != value)
				{
					_fgInactiveSelectionHighlight = value;
					NotifyPropertyChanged("FgInactiveSelectionHighlight");
				}
			}
		}

		/// <summary>
		/// Only light uses a literal here (#FFAED4F4); dark and high contrast both read
		/// SystemColors.InactiveSelectionHighlightBrush.
		/// </summary>
		public SolidColorBrush BgEditorInactiveSelection
		{
			get
			{
				return _bgEditorInactiveSelection;
			}
			set
			{
				if (_bgEditorInactiveSelection != value)
				{
					_bgEditorInactiveSelection = value;
					NotifyPropertyChanged("BgEditorInactiveSelection");
				}
			}
		}

		/// <summary>
		/// SystemColors.HighlightBrush in all three branches.
		/// </summary>
		public SolidColorBrush BgHighlight
		{
			get
			{
				return _bgHighlight;
			}
			set
			{
				if (_bgHighlight != value)
				{
					_bgHighlight = value;
					NotifyPropertyChanged("BgHighlight");
				}
			}
		}

		/// <summary>
		/// Always SystemColors.HighlightTextBrush, so it stays paired with BgHighlight from the
		/// same OS scheme.
		/// </summary>
		public SolidColorBrush FgHighlight
		{
			get
			{
				return _fgHighlight;
			}
			set
			{
				if (_fgHighlight != value)
				{
					_fgHighlight = value;
					NotifyPropertyChanged("FgHighlight");
				}
			}
		}

		/// <summary>
		/// High contrast and light take the system window text brush; only dark uses a literal.
		/// </summary>
		public SolidColorBrush FgSelected
		{
			get
			{
				return _fgSelected;
			}
			set
			{
				if (_fgSelected != value)
				{
					_fgSelected = value;
					NotifyPropertyChanged("FgSelected");
				}
			}
		}

		/// <summary>
		/// High contrast uses the system MenuBarBrush; dark #2D2D2D matches dark BgControl.
		/// </summary>
		public SolidColorBrush BgMenuBar
		{
			get
			{
				return _bgMenuBar;
			}
			set
			{
				if (_bgMenuBar != value)
				{
					_bgMenuBar = value;
					NotifyPropertyChanged("BgMenuBar");
				}
			}
		}

		/// <summary>
		/// High contrast uses GrayTextBrush, the same source as FgMessage and FgInfoText there.
		/// </summary>
		public SolidColorBrush GrayText
		{
			get
			{
				return _grayText;
			}
			set
			{
				if (_grayText != value)
				{
					_grayText = value;
					NotifyPropertyChanged("GrayText");
				}
			}
		}

		/// <summary>
		/// In high contrast normal messages use GrayTextBrush while FgErrorMessage uses
		/// WindowTextBrush, so errors get the stronger text color.
		/// </summary>
		public SolidColorBrush FgMessage
		{
			get
			{
				return _fgMessage;
			}
			set
			{
				if (_fgMessage != value)
				{
					_fgMessage = value;
					NotifyPropertyChanged("FgMessage");
				}
			}
		}

		/// <summary>
		/// Light uses "#F00" (#FFFF0000 once expanded); dark uses #FF7A5C.
		/// </summary>
		public SolidColorBrush FgErrorMessage
		{
			get
			{
				return _fgErrorMessage;
			}
			set
			{
				if (_fgErrorMessage != value)
				{
					_fgErrorMessage = value;
					NotifyPropertyChanged("FgErrorMessage");
				}
			}
		}

		/// <summary>
		/// Dark #9D9D9D and light #555 sit apart from the default body text literals.
		/// </summary>
		public SolidColorBrush FgInfoText
		{
			get
			{
				return _fgInfoText;
			}
			set
			{
				if (_fgInfoText != value)
				{
					_fgInfoText = value;
					NotifyPropertyChanged("FgInfoText");
				}
			}
		}

		/// <summary>
		/// Light and high contrast both take SystemColors.WindowBrush; only dark uses a literal
		/// (#3C3C3C).
		/// </summary>
		public SolidColorBrush BgButton
		{
			get
			{
				return _bgButton;
			}
			set
			{
				if (_bgButton != value)
				{
					_bgButton = value;
					NotifyPropertyChanged("BgButton");
				}
			}
		}

		/// <summary>
		/// Light and high contrast use the system window text brush, dark #D4D4D4.
		/// </summary>
		public SolidColorBrush FgButton
		{
			get
			{
				return _fgButton;
			}
			set
			{
				if (_fgButton != value)
				{
					_fgButton = value;
					NotifyPropertyChanged("FgButton");
				}
			}
		}

		/// <summary>
		/// High contrast uses ControlBrush; dark and light use the same literals as BgWindow.
		/// </summary>
		public SolidColorBrush BgUnderlinedTab
		{
			get
			{
				return _bgUnderlinedTab;
			}
			set
			{
				if (_bgUnderlinedTab != value)
				{
					_bgUnderlinedTab = value;
					NotifyPropertyChanged("BgUnderlinedTab");
				}
			}
		}

		/// <summary>
		/// Light uses the system ControlTextBrush, while FgTabItemSettings below uses a fixed #333.
		/// </summary>
		public SolidColorBrush FgUnderlinedTab
		{
			get
			{
				return _fgUnderlinedTab;
			}
			set
			{
				if (_fgUnderlinedTab != value)
				{
					_fgUnderlinedTab = value;
					NotifyPropertyChanged("FgUnderlinedTab");
				}
			}
		}

		/// <summary>
		/// High contrast uses ControlTextBrush; dark and light use the default text literals.
		/// </summary>
		public SolidColorBrush FgTabItemSettings
		{
			get
			{
				return _fgTabItemSettings;
			}
			set
			{
				if (_fgTabItemSettings != value)
				{
					_fgTabItemSettings = value;
					NotifyPropertyChanged("FgTabItemSettings");
				}
			}
		}

		/// <summary>
		/// Follows the same source as FgTabItemSettings in each branch.
		/// </summary>
		public SolidColorBrush FgCheckbox
		{
			get
			{
				return _fgCheckbox;
			}
			set
			{
				if (_fgCheckbox != value)
				{
					_fgCheckbox = value;
					NotifyPropertyChanged("FgCheckbox");
				}
			}
		}

		/// <summary>
		/// High contrast GrayTextBrush, dark #666666, light #FFAAAAAA.
		/// </summary>
		public SolidColorBrush FgCheckboxDisabled
		{
			get
			{
				return _fgCheckboxDisabled;
			}
			set
			{
				if (_fgCheckboxDisabled != value)
				{
					_fgCheckboxDisabled = value;
					NotifyPropertyChanged("FgCheckboxDisabled");
				}
			}
		}

		/// <summary>
		/// Light #FF23557F is also used for BgToolBar, BgMainPageTitle and SplitterBrush, with
		/// white text in FgTopBar.
		/// </summary>
		public SolidColorBrush BgTopBar
		{
			get
			{
				return _bgTopBar;
			}
			set
			{
				if (_bgTopBar != value)
				{
					_bgTopBar = value;
					NotifyPropertyChanged("BgTopBar");
				}
			}
		}

		/// <summary>
		/// Light "#FFF" contrasts with the light top bar's literal background.
		/// </summary>
		public SolidColorBrush FgTopBar
		{
			get
			{
				return _fgTopBar;
			}
			set
			{
				if (_fgTopBar != value)
				{
					_fgTopBar = value;
					NotifyPropertyChanged("FgTopBar");
				}
			}
		}

		/// <summary>
		/// Light and high contrast use system text brushes for both normal and selected tab
		/// borders; only dark has separate literals.
		/// </summary>
		public SolidColorBrush TopBarTabBorder
		{
			get
			{
				return _topBarTabBorder;
			}
			set
			{
				if (_topBarTabBorder != value)
				{
					_topBarTabBorder = value;
					NotifyPropertyChanged("TopBarTabBorder");
				}
			}
		}

		/// <summary>
		/// Dark makes the selected border brighter (#D8D8D8) than the normal one (#888888).
		/// </summary>
		public SolidColorBrush TopBarTabBorderSelected
		{
			get
			{
				return _topBarTabBorderSelected;
			}
			set
			{
				if (_topBarTabBorderSelected != value)
				{
					_topBarTabBorderSelected = value;
					NotifyPropertyChanged("TopBarTabBorderSelected");
				}
			}
		}

		/// <summary>
		/// Top-bar tabs have normal, Over and Selected background and foreground brushes plus
		/// FgTopBarTabDisabled, set in all three branches.
		/// </summary>
		public SolidColorBrush BgTopBarTab
		{
			get
			{
				return _bgTopBarTab;
			}
			set
			{
				if (_bgTopBarTab != value)
				{
					_bgTopBarTab = value;
					NotifyPropertyChanged("BgTopBarTab");
				}
			}
		}

		/// <summary>
		/// Dark uses #4FC3F7 for normal and hover text but #569CD6 when selected.
		/// </summary>
		public SolidColorBrush FgTopBarTab
		{
			get
			{
				return _fgTopBarTab;
			}
			set
			{
				if (_fgTopBarTab != value)
				{
					_fgTopBarTab = value;
					NotifyPropertyChanged("FgTopBarTab");
				}
			}
		}

		/// <summary>
		/// High contrast uses the inactive-selection brush for both hover and selected tab
		/// backgrounds.
		/// </summary>
		public SolidColorBrush BgTopBarTabOver
		{
			get
			{
				return _bgTopBarTabOver;
			}
			set
			{
				if (_bgTopBarTabOver != value)
				{
					_bgTopBarTabOver = value;
					NotifyPropertyChanged("BgTopBarTabOver");
				}
			}
		}

		/// <summary>
		/// Light keeps #FF153758 across normal, hover and selected tab text.
		/// </summary>
		public SolidColorBrush FgTopBarTabOver
		{
			get
			{
				return _fgTopBarTabOver;
			}
			set
			{
				if (_fgTopBarTabOver != value)
				{
					_fgTopBarTabOver = value;
					NotifyPropertyChanged("FgTopBarTabOver");
				}
			}
		}

		/// <summary>
		/// Dark #1E1E1E matches dark BgWindow, so a selected tab shares the window background.
		/// </summary>
		public SolidColorBrush BgTopBarTabSelected
		{
			get
			{
				return _bgTopBarTabSelected;
			}
			set
			{
				if (_bgTopBarTabSelected != value)
				{
					_bgTopBarTabSelected = value;
					NotifyPropertyChanged("BgTopBarTabSelected");
				}
			}
		}

		/// <summary>
		/// High contrast pairs this with InactiveSelectionHighlightTextBrush, matching its
		/// background source.
		/// </summary>
		public SolidColorBrush FgTopBarTabSelected
		{
			get
			{
				return _fgTopBarTabSelected;
			}
			set
			{
				if (_fgTopBarTabSelected != value)
				{
					_fgTopBarTabSelected = value;
					NotifyPropertyChanged("FgTopBarTabSelected");
				}
			}
		}

		/// <summary>
		/// High contrast GrayTextBrush, dark #626262, light #999999.
		/// </summary>
		public SolidColorBrush FgTopBarTabDisabled
		{
			get
			{
				return _fgTopBarTabDisabled;
			}
			set
			{
				if (_fgTopBarTabDisabled != value)
				{
					_fgTopBarTabDisabled = value;
					NotifyPropertyChanged("FgTopBarTabDisabled");
				}
			}
		}

		/// <summary>
		/// The blue and gray intro buttons each get border, background and foreground brushes for
		/// normal, Over, Pressed, Focused and Disabled states, set in all three branches.
		/// </summary>
		public SolidColorBrush BlueButtonIntroBorder
		{
			get
			{
				return _blueButtonIntroBorder;
			}
			set
			{
				if (_blueButtonIntroBorder != value)
				{
					_blueButtonIntroBorder = value;
					NotifyPropertyChanged("BlueButtonIntroBorder");
				}
			}
		}

		/// <summary>
		/// High contrast uses GrayTextBrush for the disabled border while the normal border uses
		/// ControlTextBrush.
		/// </summary>
		public SolidColorBrush BlueButtonIntroBorderDisabled
		{
			get
			{
				return _blueButtonIntroBorderDisabled;
			}
			set
			{
				if (_blueButtonIntroBorderDisabled != value)
				{
					_blueButtonIntroBorderDisabled = value;
					NotifyPropertyChanged("BlueButtonIntroBorderDisabled");
				}
			}
		}

		/// <summary>
		/// Light uses #FF3F8DCF for both this and the border, so the outline merges with the fill.
		/// </summary>
		public SolidColorBrush BgBlueButtonIntro
		{
			get
			{
				return _bgBlueButtonIntro;
			}
			set
			{
				if (_bgBlueButtonIntro != value)
				{
					_bgBlueButtonIntro = value;
					NotifyPropertyChanged("BgBlueButtonIntro");
				}
			}
		}

		/// <summary>
		/// Light "#FFF" text sits on the light blue background literal.
		/// </summary>
		public SolidColorBrush FgBlueButtonIntro
		{
			get
			{
				return _fgBlueButtonIntro;
			}
			set
			{
				if (_fgBlueButtonIntro != value)
				{
					_fgBlueButtonIntro = value;
					NotifyPropertyChanged("FgBlueButtonIntro");
				}
			}
		}

		/// <summary>
		/// Light hover switches to a white background with #FF153758 text.
		/// </summary>
		public SolidColorBrush BgBlueButtonIntroOver
		{
			get
			{
				return _bgBlueButtonIntroOver;
			}
			set
			{
				if (_bgBlueButtonIntroOver != value)
				{
					_bgBlueButtonIntroOver = value;
					NotifyPropertyChanged("BgBlueButtonIntroOver");
				}
			}
		}

		/// <summary>
		/// Dark hover text becomes #569CD6 while the normal text is #D4D4D4.
		/// </summary>
		public SolidColorBrush FgBlueButtonIntroOver
		{
			get
			{
				return _fgBlueButtonIntroOver;
			}
			set
			{
				if (_fgBlueButtonIntroOver != value)
				{
					_fgBlueButtonIntroOver = value;
					NotifyPropertyChanged("FgBlueButtonIntroOver");
				}
			}
		}

		/// <summary>
		/// Light takes SystemColors.ControlBrush directly, so the dark-mode ControlBrushKey
		/// override never applies to it.
		/// </summary>
		public SolidColorBrush BgBlueButtonIntroPressed
		{
			get
			{
				return _bgBlueButtonIntroPressed;
			}
			set
			{
				if (_bgBlueButtonIntroPressed != value)
				{
					_bgBlueButtonIntroPressed = value;
					NotifyPropertyChanged("BgBlueButtonIntroPressed");
				}
			}
		}

		/// <summary>
		/// Light ControlTextBrush pairs with the system ControlBrush background above.
		/// </summary>
		public SolidColorBrush FgBlueButtonIntroPressed
		{
			get
			{
				return _fgBlueButtonIntroPressed;
			}
			set
			{
				if (_fgBlueButtonIntroPressed != value)
				{
					_fgBlueButtonIntroPressed = value;
					NotifyPropertyChanged("FgBlueButtonIntroPressed");
				}
			}
		}

		/// <summary>
		/// Dark #1A3F5C and light #FF23557F also serve as the gray intro button's focused
		/// background.
		/// </summary>
		public SolidColorBrush BgBlueButtonIntroFocused
		{
			get
			{
				return _bgBlueButtonIntroFocused;
			}
			set
			{
				if (_bgBlueButtonIntroFocused != value)
				{
					_bgBlueButtonIntroFocused = value;
					NotifyPropertyChanged("BgBlueButtonIntroFocused");
				}
			}
		}

		/// <summary>
		/// Light "#FFF" text on the focused background literal.
		/// </summary>
		public SolidColorBrush FgBlueButtonIntroFocused
		{
			get
			{
				return _fgBlueButtonIntroFocused;
			}
			set
			{
				if (_fgBlueButtonIntroFocused != value)
				{
					_fgBlueButtonIntroFocused = value;
					NotifyPropertyChanged("FgBlueButtonIntroFocused");
				}
			}
		}

		/// <summary>
		/// High contrast uses ControlBrush, the same as the normal state; only the foreground marks
		/// the button as disabled.
		/// </summary>
		public SolidColorBrush BgBlueButtonIntroDisabled
		{
			get
			{
				return _bgBlueButtonIntroDisabled;
			}
			set
			{
				if (_bgBlueButtonIntroDisabled != value)
				{
					_bgBlueButtonIntroDisabled = value;
					NotifyPropertyChanged("BgBlueButtonIntroDisabled");
				}
			}
		}

		/// <summary>
		/// High contrast GrayTextBrush; dark #666666 and light "#AAA".
		/// </summary>
		public SolidColorBrush FgBlueButtonIntroDisabled
		{
			get
			{
				return _fgBlueButtonIntroDisabled;
			}
			set
			{
				if (_fgBlueButtonIntroDisabled != value)
				{
					_fgBlueButtonIntroDisabled = value;
					NotifyPropertyChanged("FgBlueButtonIntroDisabled");
				}
			}
		}

		/// <summary>
		/// Light uses #DDD for both normal and disabled borders, so the border does not signal the
		/// disabled state.
		/// </summary>
		public SolidColorBrush GrayButtonIntroBorder
		{
			get
			{
				return _grayButtonIntroBorder;
			}
			set
			{
				if (_grayButtonIntroBorder != value)
				{
					_grayButtonIntroBorder = value;
					NotifyPropertyChanged("GrayButtonIntroBorder");
				}
			}
		}

		/// <summary>
		/// High contrast uses a fixed "#DDD" here rather than a system brush.
		/// </summary>
		public SolidColorBrush GrayButtonIntroBorderDisabled
		{
			get
			{
				return _grayButtonIntroBorderDisabled;
			}
			set
			{
				if (_grayButtonIntroBorderDisabled != value)
				{
					_grayButtonIntroBorderDisabled = value;
					NotifyPropertyChanged("GrayButtonIntroBorderDisabled");
				}
			}
		}

		/// <summary>
		/// Light "#EEE" expands to #FFEEEEEE.
		/// </summary>
		public SolidColorBrush BgGrayButtonIntro
		{
			get
			{
				return _bgGrayButtonIntro;
			}
			set
			{
				if (_bgGrayButtonIntro != value)
				{
					_bgGrayButtonIntro = value;
					NotifyPropertyChanged("BgGrayButtonIntro");
				}
			}
		}

		/// <summary>
		/// Dark and light use the default text literals.
		/// </summary>
		public SolidColorBrush FgGrayButtonIntro
		{
			get
			{
				return _fgGrayButtonIntro;
			}
			set
			{
				if (_fgGrayButtonIntro != value)
				{
					_fgGrayButtonIntro = value;
					NotifyPropertyChanged("FgGrayButtonIntro");
				}
			}
		}

		/// <summary>
		/// Dark hover #4A4A4A is the same literal as dark BgComboBoxOver.
		/// </summary>
		public SolidColorBrush BgGrayButtonIntroOver
		{
			get
			{
				return _bgGrayButtonIntroOver;
			}
			set
			{
				if (_bgGrayButtonIntroOver != value)
				{
					_bgGrayButtonIntroOver = value;
					NotifyPropertyChanged("BgGrayButtonIntroOver");
				}
			}
		}

		/// <summary>
		/// Dark and light keep hover text the same as normal text.
		/// </summary>
		public SolidColorBrush FgGrayButtonIntroOver
		{
			get
			{
				return _fgGrayButtonIntroOver;
			}
			set
			{
				if (_fgGrayButtonIntroOver != value)
				{
					_fgGrayButtonIntroOver = value;
					NotifyPropertyChanged("FgGrayButtonIntroOver");
				}
			}
		}

		/// <summary>
		/// Light uses the static system ControlBrush, like the blue intro button's pressed state.
		/// </summary>
		public SolidColorBrush BgGrayButtonIntroPressed
		{
			get
			{
				return _bgGrayButtonIntroPressed;
			}
			set
			{
				if (_bgGrayButtonIntroPressed != value)
				{
					_bgGrayButtonIntroPressed = value;
					NotifyPropertyChanged("BgGrayButtonIntroPressed");
				}
			}
		}

		/// <summary>
		/// Light ControlTextBrush pairs with that system background.
		/// </summary>
		public SolidColorBrush FgGrayButtonIntroPressed
		{
			get
			{
				return _fgGrayButtonIntroPressed;
			}
			set
			{
				if (_fgGrayButtonIntroPressed != value)
				{
					_fgGrayButtonIntroPressed = value;
					NotifyPropertyChanged("FgGrayButtonIntroPressed");
				}
			}
		}

		/// <summary>
		/// Shares its dark and light focus literals with BgBlueButtonIntroFocused.
		/// </summary>
		public SolidColorBrush BgGrayButtonIntroFocused
		{
			get
			{
				return _bgGrayButtonIntroFocused;
			}
			set
			{
				if (_bgGrayButtonIntroFocused != value)
				{
					_bgGrayButtonIntroFocused = value;
					NotifyPropertyChanged("BgGrayButtonIntroFocused");
				}
			}
		}

		/// <summary>
		/// Light "#FFF" text on the focused background literal.
		/// </summary>
		public SolidColorBrush FgGrayButtonIntroFocused
		{
			get
			{
				return _fgGrayButtonIntroFocused;
			}
			set
			{
				if (_fgGrayButtonIntroFocused != value)
				{
					_fgGrayButtonIntroFocused = value;
					NotifyPropertyChanged("FgGrayButtonIntroFocused");
				}
			}
		}

		/// <summary>
		/// High contrast uses a fixed "#DDD" here, matching light.
		/// </summary>
		public SolidColorBrush BgGrayButtonIntroDisabled
		{
			get
			{
				return _bgGrayButtonIntroDisabled;
			}
			set
			{
				if (_bgGrayButtonIntroDisabled != value)
				{
					_bgGrayButtonIntroDisabled = value;
					NotifyPropertyChanged("BgGrayButtonIntroDisabled");
				}
			}
		}

		/// <summary>
		/// High contrast uses fixed "#AAA", the same as light, unlike the blue button's system
		/// GrayTextBrush.
		/// </summary>
		public SolidColorBrush FgGrayButtonIntroDisabled
		{
			get
			{
				return _fgGrayButtonIntroDisabled;
			}
			set
			{
				if (_fgGrayButtonIntroDisabled != value)
				{
					_fgGrayButtonIntroDisabled = value;
					NotifyPropertyChanged("FgGrayButtonIntroDisabled");
				}
			}
		}

		/// <summary>
		/// Dark #2F6B9D and light #FF23557F; high contrast ControlTextBrush.
		/// </summary>
		public SolidColorBrush ButtonStatusBarBorder
		{
			get
			{
				return _buttonStatusBarBorder;
			}
			set
			{
				if (_buttonStatusBarBorder != value)
				{
					_buttonStatusBarBorder = value;
					NotifyPropertyChanged("ButtonStatusBarBorder");
				}
			}
		}

		/// <summary>
		/// Dark "#4490C8" and light "#FF4490C8" are the same opaque color, one written with
		/// explicit alpha.
		/// </summary>
		public SolidColorBrush ButtonStatusBarFilterBorder
		{
			get
			{
				return _buttonStatusBarFilterBorder;
			}
			set
			{
				if (_buttonStatusBarFilterBorder != value)
				{
					_buttonStatusBarFilterBorder = value;
					NotifyPropertyChanged("ButtonStatusBarFilterBorder");
				}
			}
		}

		/// <summary>
		/// Dark #4FC3F7 is the same literal as the dark top-bar tab text.
		/// </summary>
		public SolidColorBrush FgButtonStatusBarFilter
		{
			get
			{
				return _fgButtonStatusBarFilter;
			}
			set
			{
				if (_fgButtonStatusBarFilter != value)
				{
					_fgButtonStatusBarFilter = value;
					NotifyPropertyChanged("FgButtonStatusBarFilter");
				}
			}
		}

		/// <summary>
		/// In light, normal and pressed both use SystemColors.ControlBrush, so only hover and focus
		/// change the background.
		/// </summary>
		public SolidColorBrush BgButtonStatusBar
		{
			get
			{
				return _bgButtonStatusBar;
			}
			set
			{
				if (_bgButtonStatusBar != value)
				{
					_bgButtonStatusBar = value;
					NotifyPropertyChanged("BgButtonStatusBar");
				}
			}
		}

		/// <summary>
		/// Light ControlTextBrush pairs with the system background above.
		/// </summary>
		public SolidColorBrush FgButtonStatusBar
		{
			get
			{
				return _fgButtonStatusBar;
			}
			set
			{
				if (_fgButtonStatusBar != value)
				{
					_fgButtonStatusBar = value;
					NotifyPropertyChanged("FgButtonStatusBar");
				}
			}
		}

		/// <summary>
		/// Light #FFE5F1FB is shared with BgSpecialRadioButtonOver.
		/// </summary>
		public SolidColorBrush BgButtonStatusBarOver
		{
			get
			{
				return _bgButtonStatusBarOver;
			}
			set
			{
				if (_bgButtonStatusBarOver != value)
				{
					_bgButtonStatusBarOver = value;
					NotifyPropertyChanged("BgButtonStatusBarOver");
				}
			}
		}

		/// <summary>
		/// Light "#333" here replaces the system text used in the normal state.
		/// </summary>
		public SolidColorBrush FgButtonStatusBarOver
		{
			get
			{
				return _fgButtonStatusBarOver;
			}
			set
			{
				if (_fgButtonStatusBarOver != value)
				{
					_fgButtonStatusBarOver = value;
					NotifyPropertyChanged("FgButtonStatusBarOver");
				}
			}
		}

		/// <summary>
		/// Dark #252525 is also the pressed background for both intro buttons.
		/// </summary>
		public SolidColorBrush BgButtonStatusBarPressed
		{
			get
			{
				return _bgButtonStatusBarPressed;
			}
			set
			{
				if (_bgButtonStatusBarPressed != value)
				{
					_bgButtonStatusBarPressed = value;
					NotifyPropertyChanged("BgButtonStatusBarPressed");
				}
			}
		}

		/// <summary>
		/// Dark and light keep the normal-state text source when pressed.
		/// </summary>
		public SolidColorBrush FgButtonStatusBarPressed
		{
			get
			{
				return _fgButtonStatusBarPressed;
			}
			set
			{
				if (_fgButtonStatusBarPressed != value)
				{
					_fgButtonStatusBarPressed = value;
					NotifyPropertyChanged("FgButtonStatusBarPressed");
				}
			}
		}

		/// <summary>
		/// Dark uses #264F78 for both hover and focus, so the two states look the same.
		/// </summary>
		public SolidColorBrush BgButtonStatusBarFocused
		{
			get
			{
				return _bgButtonStatusBarFocused;
			}
			set
			{
				if (_bgButtonStatusBarFocused != value)
				{
					_bgButtonStatusBarFocused = value;
					NotifyPropertyChanged("BgButtonStatusBarFocused");
				}
			}
		}

		/// <summary>
		/// High contrast and light both take InactiveSelectionHighlightTextBrush, matching the
		/// background source.
		/// </summary>
		public SolidColorBrush FgButtonStatusBarFocused
		{
			get
			{
				return _fgButtonStatusBarFocused;
			}
			set
			{
				if (_fgButtonStatusBarFocused != value)
				{
					_fgButtonStatusBarFocused = value;
					NotifyPropertyChanged("FgButtonStatusBarFocused");
				}
			}
		}

		/// <summary>
		/// Combo boxes have normal, Over, Pressed and Focused brush pairs. Light and high contrast
		/// both use ControlBrush and ControlTextBrush for the normal state.
		/// </summary>
		public SolidColorBrush BgComboBox
		{
			get
			{
				return _bgComboBox;
			}
			set
			{
				if (_bgComboBox != value)
				{
					_bgComboBox = value;
					NotifyPropertyChanged("BgComboBox");
				}
			}
		}

		/// <summary>
		/// Dark uses the default text literal across all four combo-box states.
		/// </summary>
		public SolidColorBrush FgComboBox
		{
			get
			{
				return _fgComboBox;
			}
			set
			{
				if (_fgComboBox != value)
				{
					_fgComboBox = value;
					NotifyPropertyChanged("FgComboBox");
				}
			}
		}

		/// <summary>
		/// High contrast switches the hover background to WindowBrush while normal uses
		/// ControlBrush.
		/// </summary>
		public SolidColorBrush BgComboBoxOver
		{
			get
			{
				return _bgComboBoxOver;
			}
			set
			{
				if (_bgComboBoxOver != value)
				{
					_bgComboBoxOver = value;
					NotifyPropertyChanged("BgComboBoxOver");
				}
			}
		}

		/// <summary>
		/// High contrast pairs hover with InactiveSelectionHighlightTextBrush even though its
		/// background is WindowBrush.
		/// </summary>
		public SolidColorBrush FgComboBoxOver
		{
			get
			{
				return _fgComboBoxOver;
			}
			set
			{
				if (_fgComboBoxOver != value)
				{
					_fgComboBoxOver = value;
					NotifyPropertyChanged("FgComboBoxOver");
				}
			}
		}

		/// <summary>
		/// Light and high contrast use the static ControlBrush here; the dark-mode resource
		/// override does not affect it.
		/// </summary>
		public SolidColorBrush BgComboBoxPressed
		{
			get
			{
				return _bgComboBoxPressed;
			}
			set
			{
				if (_bgComboBoxPressed != value)
				{
					_bgComboBoxPressed = value;
					NotifyPropertyChanged("BgComboBoxPressed");
				}
			}
		}

		/// <summary>
		/// Dark pressed text keeps #D4D4D4.
		/// </summary>
		public SolidColorBrush FgComboBoxPressed
		{
			get
			{
				return _fgComboBoxPressed;
			}
			set
			{
				if (_fgComboBoxPressed != value)
				{
					_fgComboBoxPressed = value;
					NotifyPropertyChanged("FgComboBoxPressed");
				}
			}
		}
		/// <summary>
		/// Dark #264F78 is the shared dark selection color; light and high contrast read the system
		/// inactive-selection brush.
		/// </summary>
		public SolidColorBrush BgComboBoxFocused
		{
			get
			{
				return _bgComboBoxFocused;
			}
			set
			{
				if (_bgComboBoxFocused != value)
				{
					_bgComboBoxFocused = value;
					NotifyPropertyChanged("BgComboBoxFocused");
				}
			}
		}

		/// <summary>
		/// Follows the same system pairing as its background in light and high contrast.
		/// </summary>
		public SolidColorBrush FgComboBoxFocused
		{
			get
			{
				return _fgComboBoxFocused;
			}
			set
			{
				if (_fgComboBoxFocused != value)
				{
					_fgComboBoxFocused = value;
					NotifyPropertyChanged("FgComboBoxFocused");
				}
			}
		}

		/// <summary>
		/// High contrast and light both use ControlBrush; dark uses #2D2D2D.
		/// </summary>
		public SolidColorBrush BgListBox
		{
			get
			{
				return _bgListBox;
			}
			set
			{
				if (_bgListBox != value)
				{
					_bgListBox = value;
					NotifyPropertyChanged("BgListBox");
				}
			}
		}

		/// <summary>
		/// Light forces "#000" text even though the background is the system ControlBrush.
		/// </summary>
		public SolidColorBrush FgListBox
		{
			get
			{
				return _fgListBox;
			}
			set
			{
				if (_fgListBox != value)
				{
					_fgListBox = value;
					NotifyPropertyChanged("FgListBox");
				}
			}
		}

		/// <summary>
		/// Light and high contrast use SystemColors.WindowBrush, unlike BgListBox's ControlBrush.
		/// </summary>
		public SolidColorBrush BgProjectListBox
		{
			get
			{
				return _bgProjectListBox;
			}
			set
			{
				if (_bgProjectListBox != value)
				{
					_bgProjectListBox = value;
					NotifyPropertyChanged("BgProjectListBox");
				}
			}
		}

		/// <summary>
		/// Dark #FF4DA6FF and light #FF005A9E are written with explicit alpha; high contrast uses
		/// WindowTextBrush.
		/// </summary>
		public SolidColorBrush FgProjectFolder
		{
			get
			{
				return _fgProjectFolder;
			}
			set
			{
				if (_fgProjectFolder != value)
				{
					_fgProjectFolder = value;
					NotifyPropertyChanged("FgProjectFolder");
				}
			}
		}

		/// <summary>
		/// Light #FFD8E8FC is reused for the list box's hover, selected and tempo-hover
		/// backgrounds.
		/// </summary>
		public SolidColorBrush BgListBoxOver
		{
			get
			{
				return _bgListBoxOver;
			}
			set
			{
				if (_bgListBoxOver != value)
				{
					_bgListBoxOver = value;
					NotifyPropertyChanged("BgListBoxOver");
				}
			}
		}

		/// <summary>
		/// Light "#000" pairs with the fixed light hover background.
		/// </summary>
		public SolidColorBrush FgListBoxOver
		{
			get
			{
				return _fgListBoxOver;
			}
			set
			{
				if (_fgListBoxOver != value)
				{
					_fgListBoxOver = value;
					NotifyPropertyChanged("FgListBoxOver");
				}
			}
		}

		/// <summary>
		/// Set from a literal in all three branches, unlike BgListBoxOver, which uses a system
		/// brush in high contrast.
		/// </summary>
		public SolidColorBrush BgListBoxOverTempo
		{
			get
			{
				return _bgListBoxOverTempo;
			}
			set
			{
				if (_bgListBoxOverTempo != value)
				{
					_bgListBoxOverTempo = value;
					NotifyPropertyChanged("BgListBoxOverTempo");
				}
			}
		}

		/// <summary>
		/// "#000" in both light and high contrast.
		/// </summary>
		public SolidColorBrush FgListBoxOverTempo
		{
			get
			{
				return _fgListBoxOverTempo;
			}
			set
			{
				if (_fgListBoxOverTempo != value)
				{
					_fgListBoxOverTempo = value;
					NotifyPropertyChanged("FgListBoxOverTempo");
				}
			}
		}

		/// <summary>
		/// Same literal as hover in dark and light, so hover and selection look alike until a
		/// selected item is hovered.
		/// </summary>
		public SolidColorBrush BgListBoxSelected
		{
			get
			{
				return _bgListBoxSelected;
			}
			set
			{
				if (_bgListBoxSelected != value)
				{
					_bgListBoxSelected = value;
					NotifyPropertyChanged("BgListBoxSelected");
				}
			}
		}

		/// <summary>
		/// Dark and light keep the hover text color.
		/// </summary>
		public SolidColorBrush FgListBoxSelected
		{
			get
			{
				return _fgListBoxSelected;
			}
			set
			{
				if (_fgListBoxSelected != value)
				{
					_fgListBoxSelected = value;
					NotifyPropertyChanged("FgListBoxSelected");
				}
			}
		}

		/// <summary>
		/// Dark uses #1F3F5F and light #FFC2DDFC, setting a hovered selected item apart from plain
		/// selection.
		/// </summary>
		public SolidColorBrush BgListBoxSelectedOver
		{
			get
			{
				return _bgListBoxSelectedOver;
			}
			set
			{
				if (_bgListBoxSelectedOver != value)
				{
					_bgListBoxSelectedOver = value;
					NotifyPropertyChanged("BgListBoxSelectedOver");
				}
			}
		}

		/// <summary>
		/// "#000" in light, #D4D4D4 in dark, system inactive-selection text in high contrast.
		/// </summary>
		public SolidColorBrush FgListBoxSelectedOver
		{
			get
			{
				return _fgListBoxSelectedOver;
			}
			set
			{
				if (_fgListBoxSelectedOver != value)
				{
					_fgListBoxSelectedOver = value;
					NotifyPropertyChanged("FgListBoxSelectedOver");
				}
			}
		}

		/// <summary>
		/// Dark and light reuse the list hover and selection literal; high contrast uses
		/// ControlBrush.
		/// </summary>
		public SolidColorBrush BgNewsListBox
		{
			get
			{
				return _bgNewsListBox;
			}
			set
			{
				if (_bgNewsListBox != value)
				{
					_bgNewsListBox = value;
					NotifyPropertyChanged("BgNewsListBox");
				}
			}
		}

		/// <summary>
		/// In dark and light this gets the same literal as BgNewsListBox.
		/// </summary>
		public SolidColorBrush FgNewsListBox
		{
			get
			{
				return _fgNewsListBox;
			}
			set
			{
				if (_fgNewsListBox != value)
				{
					_fgNewsListBox = value;
					NotifyPropertyChanged("FgNewsListBox");
				}
			}
		}

		/// <summary>
		/// Blog, Download and News backgrounds share one literal per branch. Warning uses its own
		/// dark and light literal (#4D1919, #FFFFDADA) but joins the others on ControlBrush in high
		/// contrast.
		/// </summary>
		public SolidColorBrush BgListBoxBlog
		{
			get
			{
				return _bgListBoxBlog;
			}
			set
			{
				if (_bgListBoxBlog != value)
				{
					_bgListBoxBlog = value;
					NotifyPropertyChanged("BgListBoxBlog");
				}
			}
		}

		/// <summary>
		/// Same value as BgListBoxBlog in every branch.
		/// </summary>
		public SolidColorBrush BgListBoxDownload
		{
			get
			{
				return _bgListBoxDownload;
			}
			set
			{
				if (_bgListBoxDownload != value)
				{
					_bgListBoxDownload = value;
					NotifyPropertyChanged("BgListBoxDownload");
				}
			}
		}

		/// <summary>
		/// The only list-category background that differs from the others in dark and light.
		/// </summary>
		public SolidColorBrush BgListBoxWarning
		{
			get
			{
				return _bgListBoxWarning;
			}
			set
			{
				if (_bgListBoxWarning != value)
				{
					_bgListBoxWarning = value;
					NotifyPropertyChanged("BgListBoxWarning");
				}
			}
		}

		/// <summary>
		/// Same value as BgListBoxBlog in every branch.
		/// </summary>
		public SolidColorBrush BgListBoxNews
		{
			get
			{
				return _bgListBoxNews;
			}
			set
			{
				if (_bgListBoxNews != value)
				{
					_bgListBoxNews = value;
					NotifyPropertyChanged("BgListBoxNews");
				}
			}
		}

		/// <summary>
		/// Mirrors BgListBoxOver's literals in dark and light.
		/// </summary>
		public SolidColorBrush BgNewsListBoxOver
		{
			get
			{
				return _bgNewsListBoxOver;
			}
			set
			{
				if (_bgNewsListBoxOver != value)
				{
					_bgNewsListBoxOver = value;
					NotifyPropertyChanged("BgNewsListBoxOver");
				}
			}
		}

		/// <summary>
		/// Dark and light mirror FgListBoxOver.
		/// </summary>
		public SolidColorBrush FgNewsListBoxOver
		{
			get
			{
				return _fgNewsListBoxOver;
			}
			set
			{
				if (_fgNewsListBoxOver != value)
				{
					_fgNewsListBoxOver = value;
					NotifyPropertyChanged("FgNewsListBoxOver");
				}
			}
		}

		public SolidColorBrush BgNewsListBoxOverTempo
		{
			get
			{
				return _bgNewsListBoxOverTempo;
			}
			set
			{
				if (_bgNewsListBoxOverTempo != value)
				{
					_bgNewsListBoxOverTempo = value;
					NotifyPropertyChanged("BgNewsListBoxOverTempo");
				}
			}
		}

		public SolidColorBrush FgNewsListBoxOverTempo
		{
			get
			{
				return _fgNewsListBoxOverTempo;
			}
			set
			{
				if (_fgNewsListBoxOverTempo != value)
				{
					_fgNewsListBoxOverTempo = value;
					NotifyPropertyChanged("FgNewsListBoxOverTempo");
				}
			}
		}

		/// <summary>
		/// Dark and light use the hover literal, as the plain list box does.
		/// </summary>
		public SolidColorBrush BgNewsListBoxSelected
		{
			get
			{
				return _bgNewsListBoxSelected;
			}
			set
			{
				if (_bgNewsListBoxSelected != value)
				{
					_bgNewsListBoxSelected = value;
					NotifyPropertyChanged("BgNewsListBoxSelected");
				}
			}
		}

		/// <summary>
		/// "#000" in light and #D4D4D4 in dark.
		/// </summary>
		public SolidColorBrush FgNewsListBoxSelected
		{
			get
			{
				return _fgNewsListBoxSelected;
			}
			set
			{
				if (_fgNewsListBoxSelected != value)
				{
					_fgNewsListBoxSelected = value;
					NotifyPropertyChanged("FgNewsListBoxSelected");
				}
			}
		}

		/// <summary>
		/// Reuses the list box's selected-hover literals (#1F3F5F dark, #FFC2DDFC light).
		/// </summary>
		public SolidColorBrush BgNewsListBoxSelectedOver
		{
			get
			{
				return _bgNewsListBoxSelectedOver;
			}
			set
			{
				if (_bgNewsListBoxSelectedOver != value)
				{
					_bgNewsListBoxSelectedOver = value;
					NotifyPropertyChanged("BgNewsListBoxSelectedOver");
				}
			}
		}

		/// <summary>
		/// High contrast uses InactiveSelectionHighlightTextBrush, like the other news list states.
		/// </summary>
		public SolidColorBrush FgNewsListBoxSelectedOver
		{
			get
			{
				return _fgNewsListBoxSelectedOver;
			}
			set
			{
				if (_fgNewsListBoxSelectedOver != value)
				{
					_fgNewsListBoxSelectedOver = value;
					NotifyPropertyChanged("FgNewsListBoxSelectedOver");
				}
			}
		}

		/// <summary>
		/// High contrast GrayTextBrush, dark #666666, light "#AAA".
		/// </summary>
		public SolidColorBrush SpecialRadioButtonBorderDisabled
		{
			get
			{
				return _specialRadioButtonBorderDisabled;
			}
			set
			{
				if (_specialRadioButtonBorderDisabled != value)
				{
					_specialRadioButtonBorderDisabled = value;
					NotifyPropertyChanged("SpecialRadioButtonBorderDisabled");
				}
			}
		}

		/// <summary>
		/// High contrast uses WindowBrush here, while light uses ControlBrush.
		/// </summary>
		public SolidColorBrush BgSpecialRadioButton
		{
			get
			{
				return _bgSpecialRadioButton;
			}
			set
			{
				if (_bgSpecialRadioButton != value)
				{
					_bgSpecialRadioButton = value;
					NotifyPropertyChanged("BgSpecialRadioButton");
				}
			}
		}

		/// <summary>
		/// Dark and light use the default text literals; high contrast uses ControlTextBrush.
		/// </summary>
		public SolidColorBrush FgSpecialRadioButton
		{
			get
			{
				return _fgSpecialRadioButton;
			}
			set
			{
				if (_fgSpecialRadioButton != value)
				{
					_fgSpecialRadioButton = value;
					NotifyPropertyChanged("FgSpecialRadioButton");
				}
			}
		}

		/// <summary>
		/// Light #FFE5F1FB matches BgButtonStatusBarOver.
		/// </summary>
		public SolidColorBrush BgSpecialRadioButtonOver
		{
			get
			{
				return _bgSpecialRadioButtonOver;
			}
			set
			{
				if (_bgSpecialRadioButtonOver != value)
				{
					_bgSpecialRadioButtonOver = value;
					NotifyPropertyChanged("BgSpecialRadioButtonOver");
				}
			}
		}

		/// <summary>
		/// Light uses "#FFF"; high contrast gives the same ControlBrush as hover, so the two are
		/// alike there.
		/// </summary>
		public SolidColorBrush BgSpecialRadioButtonSelected
		{
			get
			{
				return _bgSpecialRadioButtonSelected;
			}
			set
			{
				if (_bgSpecialRadioButtonSelected != value)
				{
					_bgSpecialRadioButtonSelected = value;
					NotifyPropertyChanged("BgSpecialRadioButtonSelected");
				}
			}
		}

		/// <summary>
		/// Dark gives #1E1E1E, light gives "#FFF", and high contrast gives HighlightTextBrush.
		/// </summary>
		public SolidColorBrush FgFilterButtonSelected
		{
			get
			{
				return _fgFilterButtonSelected;
			}
			set
			{
				if (_fgFilterButtonSelected != value)
				{
					_fgFilterButtonSelected = value;
					NotifyPropertyChanged("FgFilterButtonSelected");
				}
			}
		}

		/// <summary>
		/// Light uses #FF3F8DCF for both this and BgSpecialRadioMark, with a "#FFF" middle between
		/// them.
		/// </summary>
		public SolidColorBrush BgSpecialRadioOuter
		{
			get
			{
				return _bgSpecialRadioOuter;
			}
			set
			{
				if (_bgSpecialRadioOuter != value)
				{
					_bgSpecialRadioOuter = value;
					NotifyPropertyChanged("BgSpecialRadioOuter");
				}
			}
		}

		/// <summary>
		/// Dark #2D2D2D; light "#FFF"; high contrast WindowBrush.
		/// </summary>
		public SolidColorBrush BgSpecialRadioMedium
		{
			get
			{
				return _bgSpecialRadioMedium;
			}
			set
			{
				if (_bgSpecialRadioMedium != value)
				{
					_bgSpecialRadioMedium = value;
					NotifyPropertyChanged("BgSpecialRadioMedium");
				}
			}
		}

		/// <summary>
		/// Dark #569CD6 differs from the outer color (#2F6B9D); in light they are the same literal.
		/// </summary>
		public SolidColorBrush BgSpecialRadioMark
		{
			get
			{
				return _bgSpecialRadioMark;
			}
			set
			{
				if (_bgSpecialRadioMark != value)
				{
					_bgSpecialRadioMark = value;
					NotifyPropertyChanged("BgSpecialRadioMark");
				}
			}
		}

		/// <summary>
		/// High contrast uses the inactive-selection brush; dark #264F78; light #FF377DB7.
		/// </summary>
		public SolidColorBrush BgSelected
		{
			get
			{
				return _bgSelected;
			}
			set
			{
				if (_bgSelected != value)
				{
					_bgSelected = value;
					NotifyPropertyChanged("BgSelected");
				}
			}
		}

		/// <summary>
		/// High contrast sets normal links to HotTrackBrush, hover to WindowTextBrush and inactive
		/// links to GrayTextBrush.
		/// </summary>
		public SolidColorBrush FgHyperlink
		{
			get
			{
				return _fgHyperlink;
			}
			set
			{
				if (_fgHyperlink != value)
				{
					_fgHyperlink = value;
					NotifyPropertyChanged("FgHyperlink");
				}
			}
		}

		/// <summary>
		/// Dark hover #9CDCFE is lighter than the normal #569CD6; light hover #FF0A2E99 is darker
		/// than #FF1857E6.
		/// </summary>
		public SolidColorBrush FgHyperlinkOver
		{
			get
			{
				return _fgHyperlinkOver;
			}
			set
			{
				if (_fgHyperlinkOver != value)
				{
					_fgHyperlinkOver = value;
					NotifyPropertyChanged("FgHyperlinkOver");
				}
			}
		}

		/// <summary>
		/// Dark #666666 and light #FFAAAAAA.
		/// </summary>
		public SolidColorBrush FgHyperlinkInactive
		{
			get
			{
				return _fgHyperlinkInactive;
			}
			set
			{
				if (_fgHyperlinkInactive != value)
				{
					_fgHyperlinkInactive = value;
					NotifyPropertyChanged("FgHyperlinkInactive");
				}
			}
		}

		/// <summary>
		/// Same source as BgWindow in each branch.
		/// </summary>
		public SolidColorBrush BgText
		{
			get
			{
				return _bgText;
			}
			set
			{
				if (_bgText != value)
				{
					_bgText = value;
					NotifyPropertyChanged("BgText");
				}
			}
		}

		/// <summary>
		/// Same source as FgWindow in each branch.
		/// </summary>
		public SolidColorBrush FgText
		{
			get
			{
				return _fgText;
			}
			set
			{
				if (_fgText != value)
				{
					_fgText = value;
					NotifyPropertyChanged("FgText");
				}
			}
		}

		/// <summary>
		/// High contrast WindowTextBrush; dark #C586C0 and light #FF856D9C.
		/// </summary>
		public SolidColorBrush FgHomeTitle
		{
			get
			{
				return _fgHomeTitle;
			}
			set
			{
				if (_fgHomeTitle != value)
				{
					_fgHomeTitle = value;
					NotifyPropertyChanged("FgHomeTitle");
				}
			}
		}

		/// <summary>
		/// Light #FF2F6B9D matches light FgExpander and the dark BgBlueButtonIntro literal.
		/// </summary>
		public SolidColorBrush FgIntroTitle
		{
			get
			{
				return _fgIntroTitle;
			}
			set
			{
				if (_fgIntroTitle != value)
				{
					_fgIntroTitle = value;
					NotifyPropertyChanged("FgIntroTitle");
				}
			}
		}

		/// <summary>
		/// Dark #888888 and light "#666".
		/// </summary>
		public SolidColorBrush FgTagline
		{
			get
			{
				return _fgTagline;
			}
			set
			{
				if (_fgTagline != value)
				{
					_fgTagline = value;
					NotifyPropertyChanged("FgTagline");
				}
			}
		}

		/// <summary>
		/// Dark gives both expander brushes #2F6B9D, and high contrast gives both HotTrackBrush;
		/// only light sets them apart.
		/// </summary>
		public SolidColorBrush FgExpander
		{
			get
			{
				return _fgExpander;
			}
			set
			{
				if (_fgExpander != value)
				{
					_fgExpander = value;
					NotifyPropertyChanged("FgExpander");
				}
			}
		}

		/// <summary>
		/// Light #FF153758 is the same literal as the light top-bar tab text.
		/// </summary>
		public SolidColorBrush FgExpanderDark
		{
			get
			{
				return _fgExpanderDark;
			}
			set
			{
				if (_fgExpanderDark != value)
				{
					_fgExpanderDark = value;
					NotifyPropertyChanged("FgExpanderDark");
				}
			}
		}

		/// <summary>
		/// High contrast uses the same fixed #FFE5E5E5 as light rather than a system brush.
		/// </summary>
		public SolidColorBrush BgSectionSidebar
		{
			get
			{
				return _bgSectionSidebar;
			}
			set
			{
				if (_bgSectionSidebar != value)
				{
					_bgSectionSidebar = value;
					NotifyPropertyChanged("BgSectionSidebar");
				}
			}
		}

		/// <summary>
		/// Light and high contrast both use SystemColors.MenuBarBrush; dark uses #2D2D2D.
		/// </summary>
		public SolidColorBrush BgTopMenu
		{
			get
			{
				return _bgTopMenu;
			}
			set
			{
				if (_bgTopMenu != value)
				{
					_bgTopMenu = value;
					NotifyPropertyChanged("BgTopMenu");
				}
			}
		}

		/// <summary>
		/// Mirrored into the application resource "BrushFormatHeader" at the end of InitColors.
		/// High contrast and light share the same literal.
		/// </summary>
		public SolidColorBrush BgFormatHeader
		{
			get
			{
				return _bgFormatHeader;
			}
			set
			{
				if (_bgFormatHeader != value)
				{
					_bgFormatHeader = value;
					NotifyPropertyChanged("BgFormatHeader");
				}
			}
		}

		/// <summary>
		/// Mirrored into "BrushFormatHeaderFg"; high contrast and light share #FF333333.
		/// </summary>
		public SolidColorBrush FgFormatHeader
		{
			get
			{
				return _fgFormatHeader;
			}
			set
			{
				if (_fgFormatHeader != value)
				{
					_fgFormatHeader = value;
					NotifyPropertyChanged("FgFormatHeader");
				}
			}
		}

		/// <summary>
		/// High contrast uses opaque "#000" here, as for BgButtonBarNav and BgBottomBar, instead of
		/// a system brush.
		/// </summary>
		public SolidColorBrush BgToolBar
		{
			get
			{
				return _bgToolBar;
			}
			set
			{
				if (_bgToolBar != value)
				{
					_bgToolBar = value;
					NotifyPropertyChanged("BgToolBar");
				}
			}
		}

		/// <summary>
		/// Light #FF1A4070 sits beside the light toolbar literal.
		/// </summary>
		public SolidColorBrush BgButtonBarNav
		{
			get
			{
				return _bgButtonBarNav;
			}
			set
			{
				if (_bgButtonBarNav != value)
				{
					_bgButtonBarNav = value;
					NotifyPropertyChanged("BgButtonBarNav");
				}
			}
		}

		/// <summary>
		/// High contrast and light set different literals (#FFBEE6FD against #FF111314).
		/// </summary>
		public SolidColorBrush BgToolBarOver
		{
			get
			{
				return _bgToolBarOver;
			}
			set
			{
				if (_bgToolBarOver != value)
				{
					_bgToolBarOver = value;
					NotifyPropertyChanged("BgToolBarOver");
				}
			}
		}

		/// <summary>
		/// "#000" in high contrast, #D4D4D4 in dark, "#FFF" in light.
		/// </summary>
		public SolidColorBrush FgToolBarOver
		{
			get
			{
				return _fgToolBarOver;
			}
			set
			{
				if (_fgToolBarOver != value)
				{
					_fgToolBarOver = value;
					NotifyPropertyChanged("FgToolBarOver");
				}
			}
		}

		/// <summary>
		/// High contrast WindowBrush; dark #252525; light "#FFF".
		/// </summary>
		public SolidColorBrush BgTitleBar
		{
			get
			{
				return _bgTitleBar;
			}
			set
			{
				if (_bgTitleBar != value)
				{
					_bgTitleBar = value;
					NotifyPropertyChanged("BgTitleBar");
				}
			}
		}

		/// <summary>
		/// Follows FgWindow's source in high contrast and reuses the default text literals
		/// elsewhere.
		/// </summary>
		public SolidColorBrush FgTitleBar
		{
			get
			{
				return _fgTitleBar;
			}
			set
			{
				if (_fgTitleBar != value)
				{
					_fgTitleBar = value;
					NotifyPropertyChanged("FgTitleBar");
				}
			}
		}

		/// <summary>
		/// Light uses the top-bar literal #FF23557F with white title text.
		/// </summary>
		public SolidColorBrush BgMainPageTitle
		{
			get
			{
				return _bgMainPageTitle;
			}
			set
			{
				if (_bgMainPageTitle != value)
				{
					_bgMainPageTitle = value;
					NotifyPropertyChanged("BgMainPageTitle");
				}
			}
		}

		/// <summary>
		/// Light "#FFF" text on the light title background.
		/// </summary>
		public SolidColorBrush FgMainPageTitle
		{
			get
			{
				return _fgMainPageTitle;
			}
			set
			{
				if (_fgMainPageTitle != value)
				{
					_fgMainPageTitle = value;
					NotifyPropertyChanged("FgMainPageTitle");
				}
			}
		}

		/// <summary>
		/// Same value as FgMainPageTitle in every branch.
		/// </summary>
		public SolidColorBrush FgMainPageCross
		{
			get
			{
				return _fgMainPageCross;
			}
			set
			{
				if (_fgMainPageCross != value)
				{
					_fgMainPageCross = value;
					NotifyPropertyChanged("FgMainPageCross");
				}
			}
		}

		/// <summary>
		/// Semi-transparent in dark and light (alpha 0x1F and 0x2D). High contrast uses the opaque
		/// system ControlBrush.
		/// </summary>
		public SolidColorBrush BgThemeToggleTrack
		{
			get
			{
				return _bgThemeToggleTrack;
			}
			set
			{
				if (_bgThemeToggleTrack != value)
				{
					_bgThemeToggleTrack = value;
					NotifyPropertyChanged("BgThemeToggleTrack");
				}
			}
		}

		/// <summary>
		/// Dark 0x33 and light 0x4D alpha over white; high contrast WindowTextBrush.
		/// </summary>
		public SolidColorBrush BorderThemeToggle
		{
			get
			{
				return _borderThemeToggle;
			}
			set
			{
				if (_borderThemeToggle != value)
				{
					_borderThemeToggle = value;
					NotifyPropertyChanged("BorderThemeToggle");
				}
			}
		}

		/// <summary>
		/// High contrast uses HighlightBrush, pairing with HighlightTextBrush for the active label.
		/// </summary>
		public SolidColorBrush BgThemeToggleThumb
		{
			get
			{
				return _bgThemeToggleThumb;
			}
			set
			{
				if (_bgThemeToggleThumb != value)
				{
					_bgThemeToggleThumb = value;
					NotifyPropertyChanged("BgThemeToggleThumb");
				}
			}
		}

		/// <summary>
		/// Light "#23557F" is opaque, the same color as the light top bar.
		/// </summary>
		public SolidColorBrush FgThemeToggleActive
		{
			get
			{
				return _fgThemeToggleActive;
			}
			set
			{
				if (_fgThemeToggleActive != value)
				{
					_fgThemeToggleActive = value;
					NotifyPropertyChanged("FgThemeToggleActive");
				}
			}
		}

		/// <summary>
		/// Dark #D4D4D4 and light #FFFFFF; high contrast WindowTextBrush.
		/// </summary>
		public SolidColorBrush FgThemeToggleInactive
		{
			get
			{
				return _fgThemeToggleInactive;
			}
			set
			{
				if (_fgThemeToggleInactive != value)
				{
					_fgThemeToggleInactive = value;
					NotifyPropertyChanged("FgThemeToggleInactive");
				}
			}
		}

		/// <summary>
		/// High contrast WindowBrush; dark #2D2D2D; light #FFF0F0F0.
		/// </summary>
		public SolidColorBrush BgStatusBar
		{
			get
			{
				return _bgStatusBar;
			}
			set
			{
				if (_bgStatusBar != value)
				{
					_bgStatusBar = value;
					NotifyPropertyChanged("BgStatusBar");
				}
			}
		}

		/// <summary>
		/// Dark #1E3045 and light #E8F0FB are six-digit literals, so fully opaque.
		/// </summary>
		public SolidColorBrush BgStatusBarMessage
		{
			get
			{
				return _bgStatusBarMessage;
			}
			set
			{
				if (_bgStatusBarMessage != value)
				{
					_bgStatusBarMessage = value;
					NotifyPropertyChanged("BgStatusBarMessage");
				}
			}
		}

		/// <summary>
		/// High contrast uses HighlightBrush; dark #5EA8FF and light #0078D7.
		/// </summary>
		public SolidColorBrush StatusBarMessageAccent
		{
			get
			{
				return _statusBarMessageAccent;
			}
			set
			{
				if (_statusBarMessageAccent != value)
				{
					_statusBarMessageAccent = value;
					NotifyPropertyChanged("StatusBarMessageAccent");
				}
			}
		}

		/// <summary>
		/// Default text literals in dark and light; WindowTextBrush in high contrast.
		/// </summary>
		public SolidColorBrush FgStatusBar
		{
			get
			{
				return _fgStatusBar;
			}
			set
			{
				if (_fgStatusBar != value)
				{
					_fgStatusBar = value;
					NotifyPropertyChanged("FgStatusBar");
				}
			}
		}

		/// <summary>
		/// Same source as BgWindow in dark and light; WindowBrush in high contrast.
		/// </summary>
		public SolidColorBrush BgFrame
		{
			get
			{
				return _bgFrame;
			}
			set
			{
				if (_bgFrame != value)
				{
					_bgFrame = value;
					NotifyPropertyChanged("BgFrame");
				}
			}
		}

		/// <summary>
		/// Dark #252525 and light #FFF8F8F8.
		/// </summary>
		public SolidColorBrush BgMainPageTab
		{
			get
			{
				return _bgMainPageTab;
			}
			set
			{
				if (_bgMainPageTab != value)
				{
					_bgMainPageTab = value;
					NotifyPropertyChanged("BgMainPageTab");
				}
			}
		}

		/// <summary>
		/// High contrast uses fixed "#000"; dark #2D2D2D and light #FFF2F2F2.
		/// </summary>
		public SolidColorBrush BgBottomBar
		{
			get
			{
				return _bgBottomBar;
			}
			set
			{
				if (_bgBottomBar != value)
				{
					_bgBottomBar = value;
					NotifyPropertyChanged("BgBottomBar");
				}
			}
		}

		/// <summary>
		/// Light and high contrast both use SystemColors.InfoBrush; only dark uses a literal.
		/// </summary>
		public SolidColorBrush BgInfoBrush
		{
			get
			{
				return _bgInfoBrush;
			}
			set
			{
				if (_bgInfoBrush != value)
				{
					_bgInfoBrush = value;
					NotifyPropertyChanged("BgInfoBrush");
				}
			}
		}

		/// <summary>
		/// Light and high contrast use SystemColors.InfoTextBrush; dark #D4D4D4.
		/// </summary>
		public SolidColorBrush FgInfoBrush
		{
			get
			{
				return _fgInfoBrush;
			}
			set
			{
				if (_fgInfoBrush != value)
				{
					_fgInfoBrush = value;
					NotifyPropertyChanged("FgInfoBrush");
				}
			}
		}

		/// <summary>
		/// Dark #3C3C3C and light "#EEE"; high contrast WindowBrush.
		/// </summary>
		public SolidColorBrush BgDropDownLogicalButton
		{
			get
			{
				return _bgDropDownLogicalButton;
			}
			set
			{
				if (_bgDropDownLogicalButton != value)
				{
					_bgDropDownLogicalButton = value;
					NotifyPropertyChanged("BgDropDownLogicalButton");
				}
			}
		}
		
		/// <summary>
		/// Dark #2D2D2D and light "#FFF".
		/// </summary>
		public SolidColorBrush BgDropDown
		{
			get
			{
				return _bgDropDown;
			}
			set
			{
				if (_bgDropDown != value)
				{
					_bgDropDown = value;
					NotifyPropertyChanged("BgDropDown");
				}
			}
		}
		
		/// <summary>
		/// Light uses SystemColors.MenuBrush, while BgTopMenu uses MenuBarBrush.
		/// </summary>
		public SolidColorBrush BgMenuPopup
		{
			get
			{
				return _bgMenuPopup;
			}
			set
			{
				if (_bgMenuPopup != value)
				{
					_bgMenuPopup = value;
					NotifyPropertyChanged("BgMenuPopup");
				}
			}
		}
		
		/// <summary>
		/// Dark #1E1E1E matches the dark window background.
		/// </summary>
		public SolidColorBrush BgSessionList
		{
			get
			{
				return _bgSessionList;
			}
			set
			{
				if (_bgSessionList != value)
				{
					_bgSessionList = value;
					NotifyPropertyChanged("BgSessionList");
				}
			}
		}
		
		/// <summary>
		/// Dark #252525 for items against the #1E1E1E list background.
		/// </summary>
		public SolidColorBrush BgSessionListItem
		{
			get
			{
				return _bgSessionListItem;
			}
			set
			{
				if (_bgSessionListItem != value)
				{
					_bgSessionListItem = value;
					NotifyPropertyChanged("BgSessionListItem");
				}
			}
		}
		
		/// <summary>
		/// Session list items have normal, Over and Selected pairs. High contrast uses fixed
		/// #FF111314 for both normal and hover backgrounds.
		/// </summary>
		public SolidColorBrush BgSessionListBoxItem
		{
			get
			{
				return _bgSessionListBoxItem;
			}
			set
			{
				if (_bgSessionListBoxItem != value)
				{
					_bgSessionListBoxItem = value;
					NotifyPropertyChanged("BgSessionListBoxItem");
				}
			}
		}
		
		/// <summary>
		/// Light uses ControlTextBrush for normal, hover and selected text.
		/// </summary>
		public SolidColorBrush FgSessionListBoxItem
		{
			get
			{
				return _fgSessionListBoxItem;
			}
			set
			{
				if (_fgSessionListBoxItem != value)
				{
					_fgSessionListBoxItem = value;
					NotifyPropertyChanged("FgSessionListBoxItem");
				}
			}
		}
		
		/// <summary>
		/// Dark #264F78 and light #FFE5F3FB.
		/// </summary>
		public SolidColorBrush BgSessionListBoxItemOver
		{
			get
			{
				return _bgSessionListBoxItemOver;
			}
			set
			{
				if (_bgSessionListBoxItemOver != value)
				{
					_bgSessionListBoxItemOver = value;
					NotifyPropertyChanged("BgSessionListBoxItemOver");
				}
			}
		}
		
		/// <summary>
		/// Light ControlTextBrush; dark and high contrast keep the normal text source.
		/// </summary>
		public SolidColorBrush FgSessionListBoxItemOver
		{
			get
			{
				return _fgSessionListBoxItemOver;
			}
			set
			{
				if (_fgSessionListBoxItemOver != value)
				{
					_fgSessionListBoxItemOver = value;
					NotifyPropertyChanged("FgSessionListBoxItemOver");
				}
			}
		}
		
		/// <summary>
		/// Dark #404040 and light "#F0F0F0"; high contrast WindowBrush.
		/// </summary>
		public SolidColorBrush BgSessionListBoxItemSelected
		{
			get
			{
				return _bgSessionListBoxItemSelected;
			}
			set
			{
				if (_bgSessionListBoxItemSelected != value)
				{
					_bgSessionListBoxItemSelected = value;
					NotifyPropertyChanged("BgSessionListBoxItemSelected");
				}
			}
		}
		
		/// <summary>
		/// Same source as FgSessionListBoxItem in dark and light.
		/// </summary>
		public SolidColorBrush FgSessionListBoxItemSelected
		{
			get
			{
				return _fgSessionListBoxItemSelected;
			}
			set
			{
				if (_fgSessionListBoxItemSelected != value)
				{
					_fgSessionListBoxItemSelected = value;
					NotifyPropertyChanged("FgSessionListBoxItemSelected");
				}
			}
		}
		
		/// <summary>
		/// Dark #96C28A; light ControlTextBrush; high contrast WindowTextBrush.
		/// </summary>
		public SolidColorBrush FgSessionName
		{
			get
			{
				return _fgSessionName;
			}
			set
			{
				if (_fgSessionName != value)
				{
					_fgSessionName = value;
					NotifyPropertyChanged("FgSessionName");
				}
			}
		}
		
		/// <summary>
		/// High contrast and light both use GrayTextBrush; dark #888888.
		/// </summary>
		public SolidColorBrush FgSessionDisabled
		{
			get
			{
				return _fgSessionDisabled;
			}
			set
			{
				if (_fgSessionDisabled != value)
				{
					_fgSessionDisabled = value;
					NotifyPropertyChanged("FgSessionDisabled");
				}
			}
		}
		
		/// <summary>
		/// High contrast and light share #FFBCBCB8; dark uses #888888.
		/// </summary>
		public SolidColorBrush BgStatusReady
		{
			get
			{
				return _bgStatusReady;
			}
			set
			{
				if (_bgStatusReady != value)
				{
					_bgStatusReady = value;
					NotifyPropertyChanged("BgStatusReady");
				}
			}
		}
		
		/// <summary>
		/// High contrast and light share #FFFEFEFE; dark uses #C8C8C8.
		/// </summary>
		public SolidColorBrush BgStatusEditing
		{
			get
			{
				return _bgStatusEditing;
			}
			set
			{
				if (_bgStatusEditing != value)
				{
					_bgStatusEditing = value;
					NotifyPropertyChanged("BgStatusEditing");
				}
			}
		}
		
		/// <summary>
		/// High contrast uses ControlDarkBrush; dark #5A5A5A and light #FFDDDDDD.
		/// </summary>
		public SolidColorBrush BgSessionHoverBar
		{
			get
			{
				return _bgSessionHoverBar;
			}
			set
			{
				if (_bgSessionHoverBar != value)
				{
					_bgSessionHoverBar = value;
					NotifyPropertyChanged("BgSessionHoverBar");
				}
			}
		}
		
		/// <summary>
		/// High contrast uses HighlightBrush; light uses the top-bar literal #FF23557F.
		/// </summary>
		public SolidColorBrush FgDropInsertionLine
		{
			get
			{
				return _fgDropInsertionLine;
			}
			set
			{
				if (_fgDropInsertionLine != value)
				{
					_fgDropInsertionLine = value;
					NotifyPropertyChanged("FgDropInsertionLine");
				}
			}
		}
		
		/// <summary>
		/// High contrast ControlDarkBrush; dark #555555 and light #FFE5E5E5.
		/// </summary>
		public SolidColorBrush BgTabHoverIndicator
		{
			get
			{
				return _bgTabHoverIndicator;
			}
			set
			{
				if (_bgTabHoverIndicator != value)
				{
					_bgTabHoverIndicator = value;
					NotifyPropertyChanged("BgTabHoverIndicator");
				}
			}
		}
		
		/// <summary>
		/// High contrast ControlDarkBrush; dark #4A4A4A and light #FFDDDDDD.
		/// </summary>
		public SolidColorBrush BgTabHeaderBorder
		{
			get
			{
				return _bgTabHeaderBorder;
			}
			set
			{
				if (_bgTabHeaderBorder != value)
				{
					_bgTabHeaderBorder = value;
					NotifyPropertyChanged("BgTabHeaderBorder");
				}
			}
		}
	}
}
