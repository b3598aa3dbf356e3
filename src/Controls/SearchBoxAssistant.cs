/*
 * Holds the state behind a search box: whether its drop-down is open, the search term being built,
 * an optional binary Boolean operator placed before it, and the display text built from both. The
 * constructor runs InitializeCollections, which builds the phrase tables and parameter lists.
 * InitSearchOperators must then be called so the operator registry exists before any lookup or
 * preset term is used. A term comes from an operator, from a preset common term, or from a display
 * string matched against both. Each path replaces SearchTerm, whose setter listens to the new term
 * and recomputes Text, and every change is reported through INotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;


namespace SyviZa.Controls
{
    /// <summary>
    /// After construction, SearchOperators and all six category lists are still null. They are
    /// created only by InitSearchOperators, so FindSearchOperator and the CommonSearchTerm overload
    /// of SetSearchTerm fail until that call has run.
    /// </summary>
    public class SearchBoxAssistant : INotifyPropertyChanged
    {
        private string _text = "";
        private bool _isOpen;
        private SearchTerm _searchTerm;
        private BooleanOperator _booleanBinaryOperator;
        /// <summary>
        /// True only while the current term came from a preset CommonSearchTerm that the switch in
        /// SetSearchTerm handles. An operator-based term or an unhandled preset leaves it false.
        /// </summary>
        private bool _usingCommonSearchTerm;

        public SearchBoxAssistant()
        {
            // No handler can be attached yet, so these setters raise no events here. The
            // SearchTerm and BooleanBinaryOperator setters still run UpdateText, which leaves Text
            // as "".
            this.Text = "";
            this.SearchTerm = null;
            this.BooleanBinaryOperator = BooleanOperator.None;
            this.UsingCommonSearchTerm = false;
            // This must come before InitSearchOperators, because the operator templates built
            // there read the phrase tables and parameter lists created here. Calling it from the
            // constructor guarantees that order.
            InitializeCollections();
        }


        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Registration comes first because CategorizeSearchOperators looks each operator up in
        /// SearchOperators by key. includeColorCategory only changes which parameter list the
        /// Category operator offers: nine entries or four. A second call builds a fresh registry
        /// and fresh lists, so operators obtained earlier are no longer part of them.
        /// </summary>
        public void InitSearchOperators(bool includeColorCategory)
        {
            SetSearchOperators(includeColorCategory);
            CategorizeSearchOperators();
        }


        #region Public Properties

        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            // Only Open and Close change this value, and each of them then clears the term and the
            // joining operator through Reset.
            private set
            {
                _isOpen = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsOpen"));
                }
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            // Three notifications are raised because TextIsEmpty and HasText are computed from
            // Text and have no setters of their own. A value assigned here from outside lasts only
            // until the next UpdateText, which overwrites it.
            set
            {
                _text = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Text"));
                    PropertyChanged(this, new PropertyChangedEventArgs("TextIsEmpty"));
                    PropertyChanged(this, new PropertyChangedEventArgs("HasText"));
                }
            }
        }

        public bool TextIsEmpty
        {
            get
            {
                // A null value and "" both count as empty, so HasText is false for either.
                return string.IsNullOrEmpty(Text);
            }
        }

        public bool HasText
        {
            get
            {
                return !TextIsEmpty;
            }
        }

        public SearchTerm SearchTerm
        {
            get
            {
                return _searchTerm;
            }
            // The setter subscribes to the new term, so each "Text" change the term reports is
            // passed on through SearchTerm_PropertyChanged. Assigning null stores null, and
            // UpdateText then sets Text to "".
            private set
            {
                _searchTerm = value;
                if (_searchTerm != null)
                {
                    _searchTerm.PropertyChanged += SearchTerm_PropertyChanged;
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SearchTerm"));
                }
                // This runs after the "SearchTerm" notification, so listeners see the new term
                // before Text is recomputed.
                UpdateText();
            }
        }

        public BooleanOperator BooleanBinaryOperator
        {
            get
            {
                return _booleanBinaryOperator;
            }
            set
            {
                // Assigning NOT is dropped silently: the field keeps its previous value, no event
                // is raised and Text is not rebuilt.
                if ( value != BooleanOperator.NOT )   // NOT cannot be a binary operator.
                {
                    _booleanBinaryOperator = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("BooleanBinaryOperator"));
                        PropertyChanged(this, new PropertyChangedEventArgs("HasBooleanBinaryOperator"));
                    }
                    // For example, with AND set and a term whose Text is "X", Text becomes "AND
                    // X". With None it becomes just "X".
                    UpdateText();
                }
            }
        }

        public bool HasBooleanBinaryOperator
        {
            get
            {
                // This is computed, not stored. The BooleanBinaryOperator setter raises its
                // notification alongside its own.
                return BooleanBinaryOperator != BooleanOperator.None;
            }
        }

        public bool UsingCommonSearchTerm
        {
            get
            {
                return _usingCommonSearchTerm;
            }
            set
            {
                _usingCommonSearchTerm = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UsingCommonSearchTerm"));
                }
            }
        }

        public List<BooleanOperator> BooleanBinaryOperators { get; private set; }
        /// <summary>
        /// Each negation table maps None to the positive wording and NOT to the negated wording.
        /// The five tables differ only in verb form ("is", "contains", "contain", "includes",
        /// "include"), and each operator is given the one that fits its field.
        /// </summary>
        public Dictionary<BooleanOperator, string> NegationPhrases_Is { get; private set; }
        public Dictionary<BooleanOperator, string> NegationPhrases_Contains { get; private set; }
        public Dictionary<BooleanOperator, string> NegationPhrases_Contain { get; private set; }
        public Dictionary<BooleanOperator, string> NegationPhrases_Includes { get; private set; }
        public Dictionary<BooleanOperator, string> NegationPhrases_Include { get; private set; }
        /// <summary>
        /// Both comparison tables cover the same six comparison operators, each shown with a symbol
        /// and a wording. ComparisonOperator.None has no entry in either.
        /// </summary>
        public Dictionary<ComparisonOperator, string> TimeComparisonPhrases { get; private set; }
        public Dictionary<ComparisonOperator, string> SizeComparisonPhrases { get; private set; }
        /// <summary>
        /// The keys are one-letter unit codes and the values are their labels. The key is what an
        /// operator's DefaultUnit holds, for example "y" for year(s) or "M" for MB.
        /// </summary>
        public Dictionary<string, string> TimeUnits { get; private set; }
        public Dictionary<string, string> FileSizeUnits { get; private set; }
        /// <summary>
        /// These are the display texts that SetSearchTerm(string) and FindCommonSearchTerm match.
        /// Separator_1 and Separator_2 both map to "Separator".
        /// </summary>
        public Dictionary<CommonSearchTerm, string> CommonSearchTerms { get; private set; }

        /// <summary>
        /// Each list holds the fixed choices for one operator, and its first entry becomes that
        /// operator's DefaultPredifinedParameter.
        /// </summary>
        public List<string> InOperatorParameters { get; private set; }
        public List<string> ImportanceOperatorParameters { get; private set; }
        public List<string> TypeOperatorParameters { get; private set; }
        public List<string> ColorCategoryOperatorParameters { get; private set; }
        public List<string> CategoryOperatorParameters { get; private set; }
        public List<string> ContentOperatorParameters { get; private set; }

        /// <summary>
        /// The keys are the operator Name values, not their DisplayName values. Look-ups by what
        /// the user sees go through FindSearchOperator.
        /// </summary>
        public Dictionary<string, SearchOperator> SearchOperators { get; private set; }
        /// <summary>
        /// The category lists hold the same instances as SearchOperators, so a change to an
        /// operator shows in both places.
        /// </summary>
        public List<SearchOperator> FolderSearchOperators { get; private set; }
        public List<SearchOperator> SenderRecipientSearchOperators { get; private set; }
        public List<SearchOperator> DateTimeSearchOperators { get; private set; }
        public List<SearchOperator> EmailSectionSearchOperators { get; private set; }
        public List<SearchOperator> EmailAttributeSearchOperators { get; private set; }
        public List<SearchOperator> EmailIdSearchOperators { get; private set; }

        #endregion


        #region Public Methods

        public void Open()
        {
            IsOpen = true;
            // Reset runs after the flag changes, so every opening and closing starts with no term
            // and no joining operator.
            Reset();
        }

        public void Close()
        {
            IsOpen = false;
            Reset();
        }

        /// <summary>
        /// The operator is cleared first, then the term. Each setter runs UpdateText, and the final
        /// Text is "".
        /// </summary>
        public void Reset()
        {
            BooleanBinaryOperator = BooleanOperator.None;
            SearchTerm = null;
        }

        /// <summary>
        /// Replaces the term with a new one and copies the operator's defaults into it. A null
        /// operator leaves an empty term with no operator. For Size the new term gets GreaterThan,
        /// input "10" and SelectedParameter "M". For In it gets SelectedParameter "Inbox" and no
        /// input text.
        /// </summary>
        public void SetSearchTerm(SearchOperator searchOperator)
        {
            // The term is assigned before its fields are filled, so UpdateText first sees an empty
            // term. The later field changes reach Text only if the term raises "Text" for them.
            SearchTerm = new SearchTerm();
            if (searchOperator != null)
            {
                SearchTerm.SearchOperator = searchOperator;
                SearchTerm.NegationOperator = searchOperator.DefaultNegationOperator;
                SearchTerm.ComparisonOperator = searchOperator.DefaultComparisonOperator;
                SearchTerm.UserInputText = searchOperator.DefaultInputText;
                // SelectedParameter holds either a predefined choice or a unit code. An operator
                // with neither, such as Subject, gets its DefaultUnit, which is "".
                if (searchOperator.UsesPredifinedParameters)
                {
                    SearchTerm.SelectedParameter = searchOperator.DefaultPredifinedParameter;
                }
                else
                {
                    SearchTerm.SelectedParameter = searchOperator.DefaultUnit;
                }
            }
            // The flag is cleared last, so it stays false even if an earlier step changed it.
            UsingCommonSearchTerm = false;
        }

        /// <summary>
        /// Builds a preset term from fixed values. This needs InitSearchOperators to have run, and
        /// each key used here must be registered, or the indexer throws. Only NegationOperator,
        /// SearchOperator and UserInputText are set, so the comparison operator and
        /// SelectedParameter keep whatever a new SearchTerm starts with.
        /// </summary>
        public void SetSearchTerm( CommonSearchTerm commonSearchTerm )
        {
            SearchTerm = new SearchTerm();
            // The flag is set before the switch, and only the default branch turns it back off.
            UsingCommonSearchTerm = true;
            SearchOperator searchOperator;

            switch( commonSearchTerm )
            {
                case CommonSearchTerm.SkipDuplicates:
                    // Each Skip preset sets NOT. The Include presets leave negation at the new
                    // term's starting value.
                    SearchTerm.NegationOperator = BooleanOperator.NOT;
                    searchOperator = SearchOperators["Type"];
                    SearchTerm.SearchOperator = searchOperator;
                    SearchTerm.UserInputText = "Duplicate";
                    break;

                case CommonSearchTerm.SkipUnpurged:
                    SearchTerm.NegationOperator = BooleanOperator.NOT;
                    searchOperator = SearchOperators["Type"];
                    SearchTerm.SearchOperator = searchOperator;
                    SearchTerm.UserInputText = "Unpurged";
                    break;

                case CommonSearchTerm.SkipSpamTrash:
                    SearchTerm.NegationOperator = BooleanOperator.NOT;
                    searchOperator = SearchOperators["In"];
                    SearchTerm.SearchOperator = searchOperator;
                    // Both folder names go into a single input value, separated by a vertical bar.
                    SearchTerm.UserInputText = "Spam|Trash";
                    break;

                case CommonSearchTerm.SkipInvalidSentdates:
                    SearchTerm.NegationOperator = BooleanOperator.NOT;
                    searchOperator = SearchOperators["Sent"];
                    SearchTerm.SearchOperator = searchOperator;
                    SearchTerm.UserInputText = "Bad";
                    break;

                case CommonSearchTerm.SkipPersonalMail:
                    SearchTerm.NegationOperator = BooleanOperator.NOT;
                    searchOperator = SearchOperators["Type"];
                    SearchTerm.SearchOperator = searchOperator;
                    SearchTerm.UserInputText = "Personal";
                    break;

                case CommonSearchTerm.IncludeOnlyUnpurgedMail:
                    searchOperator = SearchOperators["Type"];
                    SearchTerm.SearchOperator = searchOperator;
                    SearchTerm.UserInputText = "Unpurged";
                    break;

                case CommonSearchTerm.IncludeOnlyInvalidSentDates:
                    searchOperator = SearchOperators["Sent"];
                    SearchTerm.SearchOperator = searchOperator;
                    SearchTerm.UserInputText = "Bad";
                    break;

                case CommonSearchTerm.IncludeOnlyPersonalMail:
                    searchOperator = SearchOperators["Type"];
                    SearchTerm.SearchOperator = searchOperator;
                    SearchTerm.UserInputText = "Personal";
                    break;

                case CommonSearchTerm.IncludeLastYear:
                    searchOperator = SearchOperators["NewerThan"];
                    SearchTerm.SearchOperator = searchOperator;
                    // The number and the unit letter go together into UserInputText, for example
                    // "1y". SetSearchTerm(SearchOperator) splits the same operator's default into
                    // input "1" and unit "y".
                    SearchTerm.UserInputText = "1y";
                    break;

                case CommonSearchTerm.IncludeLastMonth:
                    searchOperator = SearchOperators["NewerThan"];
                    SearchTerm.SearchOperator = searchOperator;
                    SearchTerm.UserInputText = "1m";
                    break;

                case CommonSearchTerm.IncludeLastDay:
                    searchOperator = SearchOperators["NewerThan"];
                    SearchTerm.SearchOperator = searchOperator;
                    SearchTerm.UserInputText = "1d";
                    break;

                // Separator_1, Separator_2 and any unhandled value land here. The empty term
                // created above stays in place, with no operator.
                default:
                    UsingCommonSearchTerm = false;
                    break;
            }
        }

        /// <summary>
        /// Preset texts are checked first, so a display text found in both tables resolves to the
        /// preset. "Skip duplicates" gives the SkipDuplicates preset, and "Folder name" gives the
        /// FolderName operator. An unknown string makes FindSearchOperator return null, which
        /// yields an empty term. "Separator" reaches the default branch of the CommonSearchTerm
        /// overload.
        /// </summary>
        public void SetSearchTerm(string displayText)
        {
            CommonSearchTerm commonSearchTerm = FindCommonSearchTerm( displayText );
            // -1 cast to the enum is the not-found value returned by FindCommonSearchTerm.
            if (commonSearchTerm == (CommonSearchTerm)(-1))
            {
                SearchOperator searchOperator = FindSearchOperator(displayText);
                SetSearchTerm(searchOperator);
            }
            else
            {
                SetSearchTerm(commonSearchTerm);
            }
        }

        /// <summary>
        /// Scans a copy of the registry values and returns the first operator whose DisplayName
        /// matches exactly, with case counted, or null when none does. "Folder name" finds the
        /// FolderName operator, but "FolderName" finds nothing. This throws if InitSearchOperators
        /// has not run.
        /// </summary>
        public SearchOperator FindSearchOperator(string displayName)
        {
            List<SearchOperator> operatorList = new List<SearchOperator>( SearchOperators.Values );
            return operatorList.Find( x => x.DisplayName == displayName );
        }

        /// <summary>
        /// The loop does not stop at a match, so when several entries share a text, the one
        /// enumerated last is returned. "Separator" matches both separator entries. If nothing
        /// matches, the result stays -1 cast to the enum.
        /// </summary>
        public CommonSearchTerm FindCommonSearchTerm(string displayName)
        {
            CommonSearchTerm result = (CommonSearchTerm)(-1);
            foreach( KeyValuePair<CommonSearchTerm,string> item in CommonSearchTerms )
            {
                if( item.Value == displayName )
                {
                    result = item.Key;
                }
            }
            return result;
        }
        #endregion


        #region Private Methods

        /// <summary>
        /// Text is rebuilt from the joining operator and the term. If there is no term, or the term
        /// has no text, Text becomes "" even when an operator is set. OR with a term reading
        /// "Subject contains x" gives "OR Subject contains x".
        /// </summary>
        private void UpdateText()
        {
            string boolText = "";
            if (SearchTerm != null && SearchTerm.HasText)
            {
                // ToString gives the enum member name, so the prefix is the word AND, OR or XOR.
                boolText = HasBooleanBinaryOperator ? BooleanBinaryOperator.ToString() : "";
                // A space is added only after an operator word, so a term without one gets no
                // leading blank.
                boolText += boolText == "" ? "" : " ";
                boolText += SearchTerm.Text;
            }
            Text = boolText;
        }

        /// <summary>
        /// The dictionaries and lists built here are shared by reference with every operator that
        /// uses them. Editing one after InitSearchOperators changes what all of those operators
        /// offer.
        /// </summary>
        private void InitializeCollections()
        {
            // Boolean operators
            BooleanBinaryOperators = new List<BooleanOperator>() { BooleanOperator.AND, BooleanOperator.OR, BooleanOperator.XOR };

            NegationPhrases_Is = new Dictionary<BooleanOperator, string>()
            {
                { BooleanOperator.None, "is" },
                { BooleanOperator.NOT, "is not" },
            };

            NegationPhrases_Contains = new Dictionary<BooleanOperator, string>()
            {
                { BooleanOperator.None, "contains" },
                { BooleanOperator.NOT, "does not contain" },
            };

            NegationPhrases_Contain = new Dictionary<BooleanOperator, string>()
            {
                { BooleanOperator.None, "contain" },
                { BooleanOperator.NOT, "do not contain" },
            };

            NegationPhrases_Includes = new Dictionary<BooleanOperator, string>()
            {
                { BooleanOperator.None, "includes" },
                { BooleanOperator.NOT, "does not include" },
            };

            NegationPhrases_Include = new Dictionary<BooleanOperator, string>()
            {
                { BooleanOperator.None, "include" },
                { BooleanOperator.NOT, "do not include" },
            };


            TimeComparisonPhrases = new Dictionary<ComparisonOperator, string>()
            {
                { ComparisonOperator.GreaterThan, "> (after)" },
                { ComparisonOperator.LessThan, "< (before)" },
                { ComparisonOperator.EqualTo, "= (on)" },
                { ComparisonOperator.NotEqualTo, "<> (not on)" },
                { ComparisonOperator.AtLeast, "≥ (no earlier than)" },
                { ComparisonOperator.AtMost, "≤ (no later than)" },
            };

            SizeComparisonPhrases = new Dictionary<ComparisonOperator, string>()
            {
                { ComparisonOperator.GreaterThan, "> (is greater than)" },
                { ComparisonOperator.LessThan, "< (is less than)" },
                { ComparisonOperator.EqualTo, "= (is equal to)" },
                { ComparisonOperator.NotEqualTo, "<> (is not equal to)" },
                { ComparisonOperator.AtLeast, "≥ (is at least)" },
                { ComparisonOperator.AtMost, "≤ (is at most)" },
            };

            TimeUnits = new Dictionary<string, string>()
            {
                { "d", "day(s)" },
                { "m", "month(s)" },
                { "y", "year(s)" }
            };

            FileSizeUnits = new Dictionary<string, string>()
            {
                { "B", "bytes" },
                { "K", "KB" },
                { "M", "MB" },
                { "G", "GB" }
            };

            CommonSearchTerms = new Dictionary<CommonSearchTerm, string>()
            {
                { CommonSearchTerm.SkipDuplicates,             "Skip duplicates" },
                { CommonSearchTerm.SkipUnpurged,               "Skip unpurged mail" },
                { CommonSearchTerm.SkipSpamTrash,              "Skip spam and trash" },
                { CommonSearchTerm.SkipInvalidSentdates,       "Skip invalid sent dates" },
                { CommonSearchTerm.SkipPersonalMail,           "Skip personal mail" },
                { CommonSearchTerm.Separator_1,                "Separator" },
                { CommonSearchTerm.IncludeOnlyInvalidSentDates,"Include only invalid sent dates" },
                { CommonSearchTerm.IncludeOnlyUnpurgedMail,    "Include only unpurged mail" },
                { CommonSearchTerm.IncludeOnlyPersonalMail,    "Include only personal mail" },
                { CommonSearchTerm.Separator_2,                "Separator" },
                { CommonSearchTerm.IncludeLastYear,            "Newer than 1 year" },
                { CommonSearchTerm.IncludeLastMonth,           "Newer than 1 month" },
                { CommonSearchTerm.IncludeLastDay,             "Newer than 1 day" },
            };

            // Both category lists start with "Social", so the Category operator defaults to
            // "Social" whichever list includeColorCategory selects.
            InOperatorParameters = new List<string>() { "Inbox", "Sent", "Drafts", "Outbox", "Spam", "Trash", "Starred", "Important", "Archive", "Calendar", "Contacts", "Journal", "Notes", "Tasks", "Chats", "RssFeeds" };
            ImportanceOperatorParameters = new List<string>() { "Highest", "High", "Medium", "Low", "Lowest" };
            TypeOperatorParameters = new List<string>() { "Calendar", "Chat", "Contact", "Deleted", "Draft", "Duplicate", "Encrypted", "Filtered", "Forwarded", "Important", "Journal", "Journaled", "List", "News", "Note", "Notification", "Notify", "Offline", "Partial", "Personal", "Read", "Received", "Redirected", "Replied", "Sent", "Spam", "Starred", "Task", "Unpurged", "Unread", "Unsent" };
            ColorCategoryOperatorParameters = new List<string>() { "Social", "Promotions", "Updates", "Forums", "Blue", "Green", "Yellow", "Pink", "White" };
            CategoryOperatorParameters = new List<string>() { "Social", "Promotions", "Updates", "Forums" };
            ContentOperatorParameters = new List<string>() { "Archive", "Attachment", "Audio", "CloudAttachment", "Database", "Document", "Email", "Excel", "GoogleDrive", "Image", "Jpeg", "Multimedia", "OneDrive", "Pdf", "Powerpoint", "Presentation", "Sharepoint", "SourceCode", "Spreadsheet", "Video", "Word" };
        }

        /// <summary>
        /// Each block configures one template, registers it under its first name and registers
        /// clones under the others. Operators with the same settings thus get separate instances
        /// with their own Name and DisplayName, while sharing phrase tables and lists. Registering
        /// one instance twice would make AddSearchOperator overwrite the earlier entry's names.
        /// </summary>
        private void SetSearchOperators(bool includeColorCategory)
        {
            // A new dictionary is made on every call, so a repeated call does not collide with
            // earlier keys in Add.
            SearchOperators = new Dictionary<string, SearchOperator>();

            SearchOperator searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.AfterSearchOperator,
                NegationOperatorPhrases = NegationPhrases_Contains,
                HintText = "Enter text",
            };
            AddSearchOperator( searchOperator, "FolderName" );
            AddSearchOperator( searchOperator.Clone(), "Label" );
            AddSearchOperator( searchOperator.Clone(), "CC" );
            AddSearchOperator( searchOperator.Clone(), "Bcc" );
            AddSearchOperator( searchOperator.Clone(), "ReceivedBy" );
            AddSearchOperator( searchOperator.Clone(), "ReplyTo" );
            AddSearchOperator( searchOperator.Clone(), "DeliveredTo" );
            AddSearchOperator( searchOperator.Clone(), "List" );
            AddSearchOperator( searchOperator.Clone(), "Header" );
            AddSearchOperator( searchOperator.Clone(), "Subject" );
            AddSearchOperator( searchOperator.Clone(), "Text" );
            AddSearchOperator( searchOperator.Clone(), "Raw" );
            // An explicit display name is given where ToSentenceCase would give an odd result.
            // "Rfc822MsgId" would become "Rfc822Msg id", and "MIH_Plus" is shown as "MIH+".
            AddSearchOperator( searchOperator.Clone(), "MessageId", "MessageId" );
            AddSearchOperator( searchOperator.Clone(), "Rfc822MsgId", "Rfc822MsgId" );
            AddSearchOperator( searchOperator.Clone(), "UID", "UID" );
            AddSearchOperator( searchOperator.Clone(), "MD5", "MD5" );
            AddSearchOperator( searchOperator.Clone(), "MIH", "MIH" );
            AddSearchOperator( searchOperator.Clone(), "MIH_Plus", "MIH+" );
            AddSearchOperator( searchOperator.Clone(), "EntryId", "EntryId" );

            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.AfterSearchOperator,
                NegationOperatorPhrases = NegationPhrases_Include,
                HintText = "Enter text",
            };
            AddSearchOperator( searchOperator, "Recipients" );
            AddSearchOperator( searchOperator.Clone(), "Participants" );
            
            // In offers only predefined folder choices, with no hint or default text, so
            // UsesInputText is false for it.
            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.BeforeSearchOperator,
                NegationOperatorPhrases = NegationPhrases_Is,
                PredifinedParameters = InOperatorParameters,
                DefaultPredifinedParameter = InOperatorParameters[0],
            };
            AddSearchOperator( searchOperator, "In" );

            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.BeforeSearchOperator,
                NegationOperatorPhrases = NegationPhrases_Is,
                HintText = "name@domain.com",
            };
            AddSearchOperator( searchOperator, "From" );
            // ToSentenceCase would turn "FromIP" into "From iP", so the display text is supplied.
            AddSearchOperator( searchOperator.Clone(), "FromIP", "From IP" );
            AddSearchOperator(searchOperator.Clone(), "To");

            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.AfterSearchOperator,
                NegationOperatorPhrases = NegationPhrases_Is,
                HintText = "name@domain.com",
            };
            AddSearchOperator( searchOperator, "Sender" );

            // Date-like operators compare instead of offering a negation choice. Their location is
            // None, the comparison defaults to GreaterThan, and the hint shows the expected
            // format.
            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.None,
                NegationOperatorPhrases = NegationPhrases_Is,
                ComparisonOperatorPhrases = TimeComparisonPhrases,
                DefaultComparisonOperator = ComparisonOperator.GreaterThan,
                HintText = "YYYY-MM-DD",
            };
            AddSearchOperator( searchOperator, "Date" );
            AddSearchOperator( searchOperator.Clone(), "Sent" );
            AddSearchOperator( searchOperator.Clone(), "Received" );
            AddSearchOperator( searchOperator.Clone(), "Stored" );
            AddSearchOperator( searchOperator.Clone(), "Modified" );
            AddSearchOperator( searchOperator.Clone(), "Deleted" );

            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.None,
                NegationOperatorPhrases = NegationPhrases_Is,
                ComparisonOperatorPhrases = TimeComparisonPhrases,
                DefaultComparisonOperator = ComparisonOperator.GreaterThan,
                HintText = "day of week",
            };
            AddSearchOperator( searchOperator, "SentDay" );

            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.None,
                NegationOperatorPhrases = NegationPhrases_Is,
                ComparisonOperatorPhrases = TimeComparisonPhrases,
                DefaultComparisonOperator = ComparisonOperator.GreaterThan,
                HintText = "HH:MM",
            };
            AddSearchOperator( searchOperator, "SentTime" );

            // With unit "y" and input "1", a new OlderThan or NewerThan term starts as one year.
            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.BeforeSearchOperator,
                NegationOperatorPhrases = NegationPhrases_Is,
                UnitPhrases = TimeUnits,
                DefaultUnit = "y",
                DefaultInputText = "1",
            };
            AddSearchOperator( searchOperator, "OlderThan" );
            AddSearchOperator( searchOperator.Clone(), "NewerThan" );


            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.AfterSearchOperator,
                NegationOperatorPhrases = NegationPhrases_Contain,
                HintText = "Enter text",
            };
            AddSearchOperator( searchOperator, "References" );
            AddSearchOperator( searchOperator.Clone(), "Message" );
            AddSearchOperator( searchOperator.Clone(), "SenderMessage" );
            AddSearchOperator( searchOperator.Clone(), "FileText" );
            AddSearchOperator( searchOperator.Clone(), "FileMetadata" );
            AddSearchOperator( searchOperator.Clone(), "AttachmentNames" );
            AddSearchOperator( searchOperator.Clone(), "FileNames" );
            AddSearchOperator( searchOperator.Clone(), "MapiCategories" );

            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.AfterSearchOperator,
                NegationOperatorPhrases = NegationPhrases_Is,
                PredifinedParameters = ImportanceOperatorParameters,
                DefaultPredifinedParameter = ImportanceOperatorParameters[0],
            };
            AddSearchOperator( searchOperator, "Importance" );

            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.AfterSearchOperator,
                NegationOperatorPhrases = NegationPhrases_Is,
                PredifinedParameters = TypeOperatorParameters,
                DefaultPredifinedParameter = TypeOperatorParameters[0],
            };
            AddSearchOperator( searchOperator, "Type" );

            // includeColorCategory chooses between the nine-entry and the four-entry list, and
            // both lists start with "Social".
            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.AfterSearchOperator,
                NegationOperatorPhrases = NegationPhrases_Is,
                PredifinedParameters = includeColorCategory ? ColorCategoryOperatorParameters : CategoryOperatorParameters,
                DefaultPredifinedParameter = includeColorCategory ? ColorCategoryOperatorParameters[0] : CategoryOperatorParameters[0],
            };
            AddSearchOperator( searchOperator, "Category" );

            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.AfterSearchOperator,
                NegationOperatorPhrases = NegationPhrases_Includes,
                PredifinedParameters = ContentOperatorParameters,
                DefaultPredifinedParameter = ContentOperatorParameters[0],
            };
            AddSearchOperator( searchOperator, "Has" );

            // Size combines a comparison with a unit, so a new term starts as GreaterThan, input
            // "10" and unit "M".
            searchOperator = new SearchOperator()
            {
                NegationOperatorLocation = NegationOperatorLocation.None,
                NegationOperatorPhrases = NegationPhrases_Is,
                ComparisonOperatorPhrases = SizeComparisonPhrases,
                DefaultComparisonOperator = ComparisonOperator.GreaterThan,
                UnitPhrases = FileSizeUnits,
                DefaultUnit = "M",
                DefaultInputText = "10",
            };
            AddSearchOperator( searchOperator, "Size" );
        }

        /// <summary>
        /// Each list picks operators from the registry by key, and an unregistered key throws
        /// KeyNotFoundException. Every registered operator except Deleted appears in exactly one of
        /// the six lists.
        /// </summary>
        private void CategorizeSearchOperators()
        {
            FolderSearchOperators = new List<SearchOperator>()
            {
                SearchOperators["FolderName"],
                SearchOperators["Label"],
                SearchOperators["In"],
                SearchOperators["Category"]
            };

            SenderRecipientSearchOperators = new List<SearchOperator>()
            {
                SearchOperators["From"],
                SearchOperators["FromIP"],
                SearchOperators["To"],
                SearchOperators["CC"],
                SearchOperators["Bcc"],
                SearchOperators["ReplyTo"],
                SearchOperators["Sender"],
                SearchOperators["ReceivedBy"],
                SearchOperators["Recipients"],
                SearchOperators["Participants"],
                SearchOperators["DeliveredTo"],
                SearchOperators["List"],
            };

            DateTimeSearchOperators = new List<SearchOperator>()
            {
                SearchOperators["Date"],
                SearchOperators["Sent"],
                SearchOperators["SentDay"],
                SearchOperators["SentTime"],
                SearchOperators["Received"],
                SearchOperators["Stored"],
                SearchOperators["Modified"],
                SearchOperators["OlderThan"],
                SearchOperators["NewerThan"],
            };

            EmailSectionSearchOperators = new List<SearchOperator>()
            {
                SearchOperators["Header"],
                SearchOperators["References"],
                SearchOperators["Subject"],
                SearchOperators["Message"],
                SearchOperators["SenderMessage"],
                SearchOperators["Text"],
                SearchOperators["Raw"],
                SearchOperators["FileText"],
                SearchOperators["FileMetadata"],
                SearchOperators["AttachmentNames"],
                SearchOperators["FileNames"],
                SearchOperators["MapiCategories"],
            };

            EmailAttributeSearchOperators = new List<SearchOperator>()
            {
                SearchOperators["Importance"],
                SearchOperators["Type"],
                SearchOperators["Has"],
                SearchOperators["Size"],
            };

            EmailIdSearchOperators = new List<SearchOperator>()
            {
                SearchOperators["MessageId"],
                SearchOperators["Rfc822MsgId"],
                SearchOperators["UID"],
                SearchOperators["MD5"],
                SearchOperators["MIH"],
                SearchOperators["MIH_Plus"],
                SearchOperators["EntryId"],
            };
        }

        /// <summary>
        /// Sets the operator's Name and stores it under that name. Dictionary.Add throws on a name
        /// already present. A null or empty displayName is derived from the name, so "ReceivedBy"
        /// is shown as "Received by".
        /// </summary>
        private void AddSearchOperator( SearchOperator searchOperator, string name, string displayName=null )
        {
            searchOperator.Name = name;
            searchOperator.DisplayName = string.IsNullOrEmpty( displayName ) ? ToSentenceCase(name)  : displayName;
            SearchOperators.Add( name, searchOperator );
        }

        /// <summary>
        /// Each lowercase letter followed by an uppercase letter gets a space between them, and the
        /// capital is lowercased. Runs of capitals are not split. "SentTime" becomes "Sent time",
        /// "MessageId" becomes "Message id", and "CC" is unchanged.
        /// </summary>
        private static string ToSentenceCase(string s)
        {
            return Regex.Replace(s, @"[a-z][A-Z]", m => string.Format("{0} {1}", m.Value[0], char.ToLower(m.Value[1])));
        }

        private void SearchTerm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "Text" changes on the term are passed on. Changes to its other properties do
            // not rebuild this Text.
            if (e.PropertyName == "Text")
            {
                UpdateText();
            }
        }

        #endregion
    }
}
