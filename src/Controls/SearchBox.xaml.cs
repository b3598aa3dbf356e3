/*
 * A search text box paired with an assistant that helps compose one search term at a time. The
 * user picks an operator or common term from SearchOperatorSelector, SearchBoxAssistant holds the
 * term being built, and accepting it appends the assistant's text to the box. The menu is filled
 * on Loaded from the assistant's operator lists, after the assistant is initialized with
 * IncludeColorCategory, so both that property and UseAllSearchOperators take effect only if set
 * before loading. Validation happens in the host: the control raises RequestValidation or
 * RequestValidationReset and reads back TextIsValid and ValidationMessage. The inner content is
 * bound to the control itself, and INotifyPropertyChanged covers the properties that are not
 * dependency properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using SyviZa.Tools;
using SyviZa.ViewModel;

namespace SyviZa.Controls
{
    public partial class SearchBox: UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Registered with no metadata, so it defaults to false; it is read only in
        /// UserControl_Loaded.
        /// </summary>
        public static readonly DependencyProperty IncludeColorCategoryProperty
            = DependencyProperty.Register( "IncludeColorCategory", typeof( bool ), typeof( SearchBox ), null );

        /// <summary>
        /// The change callback keeps HasText in step. The default "" raises no callback, which
        /// matches HasText starting as false.
        /// </summary>
        public static readonly DependencyProperty TextProperty
            = DependencyProperty.Register( "Text", typeof( string ), typeof( SearchBox ), new PropertyMetadata( "", OnTextChanged ) );
        /// <summary>
        /// Nullable with a null default, so ReplaceWithValidatedText does nothing until the value
        /// is set to true.
        /// </summary>
        public static readonly DependencyProperty TextIsValidProperty
            = DependencyProperty.Register( "TextIsValid", typeof( bool? ), typeof( SearchBox ), new PropertyMetadata() );
        public static readonly DependencyProperty ValidationMessageProperty
            = DependencyProperty.Register( "ValidationMessage", typeof( string ), typeof( SearchBox ), new PropertyMetadata( "", OnValidationMessageChanged ) );
        public static readonly DependencyProperty ErrorLocationProperty
            = DependencyProperty.Register( "ErrorLocation", typeof( int ), typeof( SearchBox ), new PropertyMetadata() );

        private bool _hasText = false;
        private string _newText = "";
        private bool _hasValidationMessage = false;
        private bool _useAllSearchOperators = true;

        private SearchBoxAssistant _assistant;

        /// <summary>
        /// Zero-interval timer at ContextIdle priority. Its tick runs only after the dispatcher has
        /// finished work of higher priority, which is what delays the focus call in Focus.
        /// </summary>
        private readonly DispatcherTimer _focusTimer;

        public SearchBox() 
        {
            InitializeComponent();

            // Setting the DataContext of the XAML content to this control lets its bindings reach
            // Assistant and the flag properties below, which is why those properties raise
            // PropertyChanged.
            Assistant = new SearchBoxAssistant();
            ( this.Content as FrameworkElement ).DataContext = this;

            _focusTimer = new DispatcherTimer( DispatcherPriority.ContextIdle, Dispatcher )
            {
                Interval = new TimeSpan( 0, 0, 0, 0, 0 )
            };
        }

        public bool IncludeColorCategory
        {
            get
            {
                return (bool)GetValue( IncludeColorCategoryProperty );
            }
            set
            {
                SetValue( IncludeColorCategoryProperty, value );
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue( TextProperty );
            }
            set
            {
                SetValue( TextProperty, value );
            }
        }

        public bool? TextIsValid
        {
            get
            {
                return (bool?)GetValue( TextIsValidProperty );
            }
            set
            {
                SetValue( TextIsValidProperty, value );
            }
        }

        public string ValidationMessage
        {
            get
            {
                return (string)GetValue( ValidationMessageProperty );
            }
            set
            {
                SetValue( ValidationMessageProperty, value );
            }
        }

        public int ErrorLocation
        {
            get
            {
                return (int)GetValue( ErrorLocationProperty );
            }
            set
            {
                SetValue( ErrorLocationProperty, value );
            }
        }

        private static void OnTextChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (SearchBox)d ).HasText = !string.IsNullOrEmpty( ( (SearchBox)d ).Text );
        }

        private static void OnValidationMessageChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ( (SearchBox)d ).HasValidationMessage = !string.IsNullOrEmpty( ( (SearchBox)d ).ValidationMessage );
        }

        /// <summary>
        /// Changing this only raises PropertyChanged. The menu is built from this value in
        /// BuildMultiLevelComboBox, which runs on Loaded, so a later change does not show until the
        /// next load.
        /// </summary>
        public bool UseAllSearchOperators
        {
            get
            {
                return _useAllSearchOperators;
            }
            set
            {
                if( value != _useAllSearchOperators )
                {
                    _useAllSearchOperators = value;
                    PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "UseAllSearchOperators" ) );
                }
            }
        }

        public bool HasText
        {
            get { return _hasText; }
            private set
            {
                _hasText = value;
                PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "HasText" ) );
            }
        }

        /// <summary>
        /// HasNewText is derived from this value, so its change is announced here as well.
        /// </summary>
        public string NewText
        {
            get { return _newText; }
            private set
            {
                _newText = value;
                PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "NewText" ) );
                PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "HasNewText" ) );
            }
        }

        public bool HasNewText
        {
            get { return !string.IsNullOrEmpty( NewText ); }
        }

        public bool HasValidationMessage
        {
            get { return _hasValidationMessage; }
            private set
            {
                _hasValidationMessage = value;
                PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "HasValidationMessage" ) );
            }
        }

        public SearchBoxAssistant Assistant
        {
            get { return _assistant; }
            private set
            {
                _assistant = value;
                PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "Assistant" ) );
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler RequestValidation;

        public event EventHandler RequestValidationReset;

        /// <summary>
        /// The caret is moved to the end at once; only the focus call itself is deferred.
        /// </summary>
        public void Focus()
        {
            TxtSearchBox.CaretIndex = Text.Length;

            // Control loses focus when a menu sends a click
            // so before doing focus call it delayed 
            // so we avoid calling focus twice.
            // See OnFocusTimerTick below.
            _focusTimer.Tick -= OnFocusTimerTick;
            // Because the handler was just removed, this leaves one subscription however often
            // Focus is called, so each tick focuses the box once.
            _focusTimer.Tick += OnFocusTimerTick;
            _focusTimer.Start();
        }

        private void OnFocusTimerTick( object sender, EventArgs e )
        {
            // Stopping first makes the timer fire once per Start.
            _focusTimer.Stop();
            TxtSearchBox.Focus();
        }

        public void Clear()
        {
            TxtSearchBox.Clear();
            TxtSearchBox.Focus();
        }
    
        /// <summary>
        /// "Select" is the selector's idle header, and it is restored wherever the assistant is
        /// reset, reopened or its term accepted.
        /// </summary>
        public void Reset()
        {
            Assistant.Reset();
            SearchOperatorSelector.Text = "Select";
        }

        public void Open()
        {
            Assistant.Open();
            SearchOperatorSelector.Text = "Select";
            TxtSearchBox.CaretIndex = Text.Length;
            TxtSearchBox.Focus();
        }

        public void Close( bool focus = true )
        {
            Assistant.Close();
            if( focus ) TxtSearchBox.Focus();
        }

        /// <summary>
        /// A complete term is appended to the box and an incomplete one is discarded. With no term,
        /// nothing happens.
        /// </summary>
        public void AcceptEntry()
        {
            if( Assistant.SearchTerm != null )
            {
                if( Assistant.SearchTerm.IsComplete == true )
                {
                    Accept_TxtSearchBox();
                }
                else
                {
                    Assistant.Reset();
                }
            }
        }

        /// <summary>
        /// Rebuilds from scratch, so Loaded firing again does not duplicate entries. In full mode
        /// the named top-level entries are added first because AddChildItem finds parents by name
        /// and drops children whose parent is missing. Common terms whose value is "Separator"
        /// become separators. Otherwise only folder operators are listed, as a flat menu.
        /// </summary>
        private void BuildMultiLevelComboBox()
        {
            SearchOperatorSelector.RemoveAllItems();

            if( UseAllSearchOperators )
            {
                SearchOperatorSelector.AddItem( "Common search terms", "CommonSearchTerms" );
                SearchOperatorSelector.AddSeparator();

                SearchOperatorSelector.AddHeading( "Search operators" );
                SearchOperatorSelector.AddIndentedItem( "Folders", "Folders" );
                SearchOperatorSelector.AddIndentedItem( "Senders/Recipients", "SendersRecipients" );
                SearchOperatorSelector.AddIndentedItem( "Date/Time", "DateTime" );
                SearchOperatorSelector.AddIndentedItem( "Email sections", "EmailSections" );
                SearchOperatorSelector.AddIndentedItem( "Email attributes", "EmailAttributes" );
                SearchOperatorSelector.AddIndentedItem( "Email ID", "EmailId" );

                foreach( KeyValuePair<CommonSearchTerm,string> searchTerm in Assistant.CommonSearchTerms )
                {
                    if( searchTerm.Value == "Separator" )
                    {
                        SearchOperatorSelector.AddChildSeparator( "CommonSearchTerms" );
                    }
                    else
                    {
                        SearchOperatorSelector.AddChildItem( searchTerm.Value, "CommonSearchTerms" );
                    }
                }

                foreach( SearchOperator searchOperator in Assistant.FolderSearchOperators )
                {
                    SearchOperatorSelector.AddChildItem( searchOperator.DisplayName, "Folders" );
                }

                foreach( SearchOperator searchOperator in Assistant.SenderRecipientSearchOperators )
                {
                    SearchOperatorSelector.AddChildItem( searchOperator.DisplayName, "SendersRecipients" );
                }

                foreach( SearchOperator searchOperator in Assistant.DateTimeSearchOperators )
                {
                    SearchOperatorSelector.AddChildItem( searchOperator.DisplayName, "DateTime" );
                }

                foreach( SearchOperator searchOperator in Assistant.EmailSectionSearchOperators )
                {
                    SearchOperatorSelector.AddChildItem( searchOperator.DisplayName, "EmailSections" );
                }

                foreach( SearchOperator searchOperator in Assistant.EmailAttributeSearchOperators )
                {
                    SearchOperatorSelector.AddChildItem( searchOperator.DisplayName, "EmailAttributes" );
                }

                foreach( SearchOperator searchOperator in Assistant.EmailIdSearchOperators )
                {
                    SearchOperatorSelector.AddChildItem( searchOperator.DisplayName, "EmailId" );
                }
            }
            else
            {
                foreach( SearchOperator searchOperator in Assistant.FolderSearchOperators )
                {
                    SearchOperatorSelector.AddItem( searchOperator.DisplayName );
                }
            }
        }

        /// <summary>
        /// Collapses whitespace runs to one space, then trims and lowercases before comparing. So
        /// "abc  OR " becomes "abc or" and matches, while "color" does not, because the connective
        /// must stand alone or follow a space.
        /// </summary>
        private bool EndsWithAndOrXor( String s )
        {
            s = Regex.Replace( s, @"\s+", " " );
            s = s.Trim();
            s = s.ToLower();
            return s == "and" ||
                   s == "or" ||
                   s == "xor" ||
                   s.EndsWith( " and" ) ||
                   s.EndsWith( " or" ) ||
                   s.EndsWith( " xor" );
        }

        /// <summary>
        /// Picks the connective for the new term. With text already in the box and no operator set
        /// on the assistant, AND is implied unless the text already ends with and, or or xor; with
        /// an empty box there is no connective. For example, "abc" gives AND and "abc or" gives
        /// None. An operator already set on the assistant is kept when the box has text. The
        /// display name is then resolved either as a common term or as an operator.
        /// </summary>
        private void ConfigureAssistant( string displayName, bool isCommonSearchTerm )
        {
            if( HasText )
            {
                if( !Assistant.HasBooleanBinaryOperator )
                {
                    if( !EndsWithAndOrXor( Text ) )
                    {
                        Assistant.BooleanBinaryOperator = BooleanOperator.AND;
                    }
                    else
                    {
                        Assistant.BooleanBinaryOperator = BooleanOperator.None;
                    }
                }
            }
            else
            {
                Assistant.BooleanBinaryOperator = BooleanOperator.None;
            }

            if( isCommonSearchTerm )
            {
                CommonSearchTerm commonSearchTerm = Assistant.FindCommonSearchTerm( displayName );
                Assistant.SetSearchTerm( commonSearchTerm );
            }
            else
            {
                SearchOperator searchOperator = Assistant.FindSearchOperator( displayName );
                Assistant.SetSearchTerm( searchOperator );
            }
        }

        /// <summary>
        /// Uses the same connective rule as the overload above, but hands the display text to the
        /// assistant unresolved.
        /// </summary>
        private void ConfigureAssistant( string displayText )
        {
            if( HasText )
            {
                if( !Assistant.HasBooleanBinaryOperator )
                {
                    if( !EndsWithAndOrXor( Text ) )
                    {
                        Assistant.BooleanBinaryOperator = BooleanOperator.AND;
                    }
                    else
                    {
                        Assistant.BooleanBinaryOperator = BooleanOperator.None;
                    }
                }
            }
            else
            {
                Assistant.BooleanBinaryOperator = BooleanOperator.None;
            }

            Assistant.SetSearchTerm( displayText );
        }

        private void Open_Click( object sender, RoutedEventArgs e )
        {
            Open();
        }

        /// <summary>
        /// The sender is this control. Operators must be initialized before the menu is built,
        /// since the menu reads the assistant's lists.
        /// </summary>
        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            Assistant.InitSearchOperators( ( (SearchBox)sender ).IncludeColorCategory );
            BuildMultiLevelComboBox();
        }

        private void UserControl_MouseDown( object sender, MouseButtonEventArgs e )
        {
            TxtSearchBox.Focus();
        }

        private void UserControl_MouseUp( object sender, MouseButtonEventArgs e )
        {
            TxtSearchBox.Focus();
        }

        /// <summary>
        /// Validation itself happens in the RequestValidation handler; this control only reads back
        /// TextIsValid and ValidationMessage as they are set on it.
        /// </summary>
        private void Validate_Click( object sender, RoutedEventArgs e )
        {
            RequestValidation?.Invoke( this, e );
            TxtSearchBox.Focus();
        }

        private void OK_Click( object sender, RoutedEventArgs e )
        {
            Accept_TxtSearchBox();
        }

        /// <summary>
        /// Setting the caret to Text.Length leaves an empty selection at the end, so the
        /// SelectedText assignment appends, which relies on Text tracking the box. A space is
        /// inserted only when both the box and the assistant have text, so "abc" plus "def" gives
        /// "abc def". The caret is then moved past the inserted text, and the assistant is cleared
        /// for the next term.
        /// </summary>
        private void Accept_TxtSearchBox()
        {
            bool hasSearchPhrase = HasText && Assistant.HasText;
            TxtSearchBox.CaretIndex = Text.Length;
            TxtSearchBox.SelectedText = ( hasSearchPhrase ? " " : "" ) + Assistant.Text;
            TxtSearchBox.CaretIndex = Text.Length;
            Assistant.Reset();
            SearchOperatorSelector.Text = "Select";
            TxtSearchBox.Focus();
        }

        /// <summary>
        /// Trailing spaces are cut so that the single space added by Accept_TxtSearchBox is the
        /// only separator. The caret position is put back after the text is replaced.
        /// </summary>
        private void SearchOperatorSelection_SelectionChanged( object sender, EventArgs e )
        {
            int caretIndex = TxtSearchBox.CaretIndex;
            TxtSearchBox.Text = Text.TrimEnd( new char[] { ' ' } );
            TxtSearchBox.CaretIndex = caretIndex;

            string displayName = ( sender as MultiLevelComboBox ).Text;

            ConfigureAssistant( displayName );

            // When the chosen operator takes input, focus moves to the assistant's input, with the
            // caret placed after any text the term starts with.
            if( Assistant.SearchTerm.SearchOperator.UsesInputText )
            {
                AssistantTextInput.Focus();
                AssistantTextInput.CaretIndex = Assistant.SearchTerm.UserInputText.Length;              // To handle inital command text e.g. sort:ascending, where each part has a different colour.
            }
        }

        /// <summary>
        /// Whenever a term is in progress, this returns focus to the assistant's input with the
        /// caret at the end of its text.
        /// </summary>
        private void ComboBox_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            if( Assistant.SearchTerm != null )
            {
                AssistantTextInput.Focus();
                AssistantTextInput.CaretIndex = Assistant.SearchTerm.UserInputText.Length;   // To handle inital command text e.g. sort:ascending, where each part has a different colour.
            }
        }

        private void ValidationImage_MouseDown( object sender, MouseButtonEventArgs e )
        {
            RequestValidationReset?.Invoke( this, e );
            TxtSearchBox.Focus();
        }

        /// <summary>
        /// Any edit of the box asks the host to reset validation, so the shown result does not
        /// outlive the text it was made for.
        /// </summary>
        private void TxtSearchBox_TextChanged( object sender, TextChangedEventArgs e )
        {
            RequestValidationReset?.Invoke( this, e );
        }

        /// <summary>
        /// A press inside the box also requests a reset, and a triple click selects all text.
        /// </summary>
        private void TxtSearchBox_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            RequestValidationReset?.Invoke( this, e );

            if( e.ClickCount == 3 )
            {
                TxtSearchBox.SelectAll();
            }
        }

        private void TxtSearchBox_ClearClick( object sender, RoutedEventArgs e )
        {
            TxtSearchBox.SelectAll();
            TxtSearchBox.SelectedText = "";
        }

        /// <summary>
        /// A double click on the message applies it as the new search text, and any press returns
        /// focus to the box.
        /// </summary>
        private void ValidationMessageOutput_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            if( e.ClickCount == 2 )
            {
                ReplaceWithValidatedText();
            }

            TxtSearchBox.Focus();
        }

        /// <summary>
        /// Refocuses the box on release only while no message is present.
        /// </summary>
        private void ValidationMessageOutput_PreviewMouseUp( object sender, MouseButtonEventArgs e )
        {
            if( !HasValidationMessage )
            {
                TxtSearchBox.Focus();
            }
        }

        private void ValidationMessageOutput_ReplaceClick( object sender, RoutedEventArgs e )
        {
            ReplaceWithValidatedText();
            TxtSearchBox.Focus();
        }

        /// <summary>
        /// The message replaces the whole text only when TextIsValid is exactly true; when it is
        /// false or null, the text stays.
        /// </summary>
        private void ReplaceWithValidatedText()
        {
            if( HasValidationMessage )
            {
                if( TextIsValid == true )
                {
                    TxtSearchBox.SelectAll();
                    TxtSearchBox.SelectedText = ValidationMessage;
                }
            }
        }

        /// <summary>
        /// While the input is empty, its current width becomes its minimum width, so it cannot get
        /// narrower than it is now. A triple click selects all.
        /// </summary>
        private void AssistantTextInput_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            if( AssistantTextInput.Text == "" )
            {
                AssistantTextInput.MinWidth = AssistantTextInput.ActualWidth;
            }

            if( e.ClickCount == 3 )
            {
                AssistantTextInput.SelectAll();
            }
        }
    }
}
