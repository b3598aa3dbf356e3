/*
 * Models one editable term of a search query and keeps a display string, Text, in step with its
 * parts for WPF data binding. Each setter of SearchOperator, ComparisonOperator, UserInputText and
 * SelectedParameter stores its value and raises PropertyChanged for itself and its Has… companion.
 * It then calls UpdateText, which rebuilds Text from all the parts and raises notices for Text and
 * the flags read from it. NegationOperator does the same, but only for the values it accepts. A
 * term with no SearchOperator renders as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace SyviZa.Controls
{
    public class SearchTerm : INotifyPropertyChanged
    {       
        private SearchOperator _searchOperator;
        private BooleanOperator _negationOperator;
        private ComparisonOperator _comparisonOperator;
        public event PropertyChangedEventHandler PropertyChanged;
        
        public SearchTerm()
        {
            // SearchOperator is set first and to null, so each later setter's UpdateText call
            // produces an empty Text.
            SearchOperator = null;
            NegationOperator = BooleanOperator.None;
            ComparisonOperator = ComparisonOperator.None;
            UserInputText = "";
            SelectedParameter = "";
        }

        // Note: Keep the constructors consistent with any other properties set to empty. In 
        // general, keep consistency between Clear(), all constructors, and when properties are
        // explicitly modified by the caller.
        public SearchTerm(SearchOperator searchOperator)
        {
            // Setting SearchOperator first means each following setter rebuilds Text with the
            // operator present, using field defaults for parts not yet assigned; for example,
            // UserInputText is still "" when the first rebuild calls Punctuate.
            SearchOperator = searchOperator;
            // If the operator's default negation is anything other than None or NOT, the setter
            // ignores it and the field keeps its enum default, None.
            NegationOperator = SearchOperator.DefaultNegationOperator;
            ComparisonOperator = SearchOperator.DefaultComparisonOperator;
            UserInputText = SearchOperator.DefaultInputText;
            // SelectedParameter receives either a predefined parameter or a unit, chosen by the
            // operator; in both cases UpdateText appends it directly after the input text.
            if (SearchOperator.UsesPredifinedParameters)
            {
                SelectedParameter = SearchOperator.DefaultPredifinedParameter;
            }
            else
            {
                SelectedParameter = SearchOperator.DefaultUnit;
            }
        }

        public string Text
        {
            get 
            {
                return _text; 
            }
            // Only UpdateText assigns Text. The extra notices cover IsEmpty, HasText and
            // IsComplete. IsComplete depends on SearchOperator and UserInputText rather than Text,
            // but every change to those rebuilds Text, so bindings to it still refresh.
            private set
            {
                _text = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Text"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsEmpty"));
                    PropertyChanged(this, new PropertyChangedEventArgs("HasText"));
                    PropertyChanged(this, new PropertyChangedEventArgs("IsComplete"));
                }
            }
        }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Text); }
        }

        public bool HasText
        {
            get { return !(IsEmpty); }
        }

        /// <summary>
        /// True when an operator is set and either input text is present or the operator takes no
        /// input text.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return (HasSearchOperator && 
                    (HasUserInputText || ! SearchOperator.UsesInputText));
            }
        }

        public BooleanOperator NegationOperator
        {
            get { return _negationOperator; }
            set 
            {
                // Values other than None and NOT are dropped with no field change, no notification
                // and no Text rebuild.
                if (value == BooleanOperator.None || value == BooleanOperator.NOT)
                {
                    _negationOperator = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("NegationOperator"));
                        PropertyChanged(this, new PropertyChangedEventArgs("HasNegationOperator"));
                    }
                    UpdateText();
                }
            }
        }

        public bool HasNegationOperator
        {
            get { return (NegationOperator != BooleanOperator.None); }
        }

        public ComparisonOperator ComparisonOperator
        {
            get { return _comparisonOperator; }
            set
            {
                _comparisonOperator = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ComparisonOperator"));
                    PropertyChanged(this, new PropertyChangedEventArgs("HasComparisonOperator"));
                }
                UpdateText();
            }
        }

        public bool HasComparisonOperator
        {
            get { return (ComparisonOperator != ComparisonOperator.None); }
        }

        public string UserInputText
        {
            get { return _userInputText; }
            set
            {
                _userInputText = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UserInputText"));
                    PropertyChanged(this, new PropertyChangedEventArgs("HasUserInputText"));
                }
                UpdateText();
            }
        }

        public bool HasUserInputText
        {
            get { return !(string.IsNullOrEmpty(UserInputText)); }
        }

        public string SelectedParameter
        {
            get { return _selectedParameter; }
            set
            {
                _selectedParameter = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedParameter"));
                    PropertyChanged(this, new PropertyChangedEventArgs("HasSelectedParameter"));
                }
                UpdateText();
            }
        }

        public bool HasSelectedParameter
        {
            get { return !(string.IsNullOrEmpty(SelectedParameter)); }
        }

        public SearchOperator SearchOperator 
        {
            get { return _searchOperator; }
            set 
            {
                _searchOperator = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SearchOperator"));
                    PropertyChanged(this, new PropertyChangedEventArgs("HasSearchOperator"));
                }
                UpdateText();
            }
        }

        public bool HasSearchOperator
        {
            get { return SearchOperator != null; }
        }

        /// <summary>
        /// These start as "" rather than null because UpdateText can run during construction before
        /// UserInputText is assigned, and Punctuate calls Trim on the input.
        /// </summary>
        string _text = "";
        string _userInputText = "";
        string _selectedParameter = "";
        /// <summary>
        /// Example: negation NOT, operator name size, AtLeast, input 10 and parameter MB give "NOT
        /// " + "size" + "&gt;=" + "10" + "MB" = "NOT size&gt;=10MB". The separating space is added
        /// only when a negation word was written.
        /// </summary>
        private void UpdateText()
        {
            string s = "";

            if (HasSearchOperator)
            {
                s = ToString(NegationOperator);
                s += (s == "" ? "" : " ");

                s += SearchOperator.Name;
                s += ToString(ComparisonOperator);
                s += Punctuate(UserInputText);
                s += SelectedParameter;
            }

            Text = s;
        }

        /// <summary>
        /// Wraps the input in double quotes only when it still contains a space after trimming and
        /// neither its first nor its last character is a parenthesis, quote, bracket or brace. For
        /// example, red apple comes back quoted, while (red apple and  apple come back unchanged;
        /// the trimmed form of the second has no space.
        /// </summary>
        private string Punctuate(string s)
        {
            if (s.Trim().Contains(" "))
            {
                char c = '"';
                int l = s.Length;

                bool hasParenthesis = s[0] == '(' || s[l - 1] == ')';
                bool hasQuote = s[0] == c || s[l - 1] == c;
                bool hasBracket = s[0] == '[' || s[l - 1] == ']';
                bool hasBrace = s[0] == '{' || s[l - 1] == '}';

                if (!hasParenthesis && !hasQuote && !hasBracket && !hasBrace)
                {
                    s = c + s + c;    // Multi-worded internal parameters with spaces need wrapping in a quote
                }
            }

            return s;
        }

        private string ToString(BooleanOperator value)
        {
            // None yields an empty string, so UpdateText adds no leading word or space; other
            // values use the enum name, such as NOT.
            return (
                value == BooleanOperator.None ?
                "" :
                value.ToString()
                );
        }

        private string ToString(ComparisonOperator value)
        {
            // None maps to a colon, so a term without a comparison renders as name:value. The
            // table is built anew on each call.
            Dictionary<ComparisonOperator, string> dict =
                new Dictionary<ComparisonOperator, string>()
                {
                    { ComparisonOperator.None, ":" },
                    { ComparisonOperator.GreaterThan, ">" },
                    { ComparisonOperator.LessThan, "<" },
                    { ComparisonOperator.EqualTo, "=" },
                    { ComparisonOperator.NotEqualTo, "<>" },
                    { ComparisonOperator.AtLeast, ">=" },
                    { ComparisonOperator.AtMost, "<=" },
                };

            return dict[value];
        }
    }

    public enum CommonSearchTerm
    {
        Separator_1,
        Separator_2,
        SkipDuplicates,
        SkipUnpurged,
        SkipSpamTrash,
        SkipInvalidSentdates,
        SkipPersonalMail,

        IncludeOnlyUnpurgedMail,
        IncludeOnlyInvalidSentDates,
        IncludeOnlyPersonalMail,

        IncludeLastYear,
        IncludeLastMonth,
        IncludeLastDay,
    }

    public enum BooleanOperator { None, AND, OR, XOR, NOT }

    public enum ComparisonOperator { None, GreaterThan, LessThan, EqualTo, NotEqualTo, AtLeast, AtMost };

    public enum NegationOperatorLocation { None, BeforeSearchOperator, AfterSearchOperator };
}
