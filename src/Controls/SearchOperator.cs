/*
 * Describes one searchable field: how its negation is worded and where it goes, which comparisons,
 * fixed choices or units it offers, and the default values copied into a new term when it is
 * picked. The Uses properties are derived from whether the matching collection is non-null, or the
 * default or hint text is non-empty. Assigning or clearing that collection or text therefore turns
 * the feature on or off. Clone copies every setting except the two names and shares the
 * collections by reference.
 */
using System.Collections.Generic;

namespace SyviZa.Controls
{
    public class SearchOperator
    {
        private BooleanOperator _defaultNegationOperator;
        private string _displayName = "";


        public SearchOperator()
        {
            Name = "";
            DisplayName = "";
            NegationOperatorLocation = NegationOperatorLocation.None;
            NegationOperatorPhrases = null;     
            DefaultNegationOperator = BooleanOperator.None;
            ComparisonOperatorPhrases = null;
            DefaultComparisonOperator = ComparisonOperator.None;
            PredifinedParameters = null;
            DefaultPredifinedParameter = "";
            UnitPhrases = null;
            DefaultUnit = "";
            DefaultInputText = "";
            HintText = "";
        }


        public string Name { get; set; }

        /// <summary>
        /// Assigning null or "" makes the getter fall back to Name, so an operator with a Name
        /// always shows a label.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(_displayName))
                {
                    return _displayName;
                }
                return Name;
            }
            set
            {
                _displayName = value;
            }
        }

        public NegationOperatorLocation NegationOperatorLocation { get; set; }

        public Dictionary<BooleanOperator,string> NegationOperatorPhrases { get; set; }

        // Possible return values:
        //      BooleanOperator.None    - Indicates search term operator is Positive
        //      BooleanOperator.NOT     - Indicates search term operator is Negative
        public BooleanOperator DefaultNegationOperator
        {
            get
            {
                return _defaultNegationOperator;
            }
            // Values other than None and NOT are dropped without error, and the previous value is
            // kept.
            set
            {
                if ((value == BooleanOperator.None) || (value == BooleanOperator.NOT))
                {
                    _defaultNegationOperator = value;
                }
            }
        }

        public bool UsesNegationOperator
        {
            get
            {
                // This depends only on the phrase table, not on NegationOperatorLocation.
                return NegationOperatorPhrases != null;
            }
        }

        public Dictionary<ComparisonOperator, string> ComparisonOperatorPhrases { get; set; }

        public ComparisonOperator DefaultComparisonOperator { get; set; }

        public bool UsesComparisonOperator
        {
            get
            {
                return ComparisonOperatorPhrases != null;
            }
        }

        public List<string> PredifinedParameters { get; set; }

        public string DefaultPredifinedParameter { get; set; }

        public bool UsesPredifinedParameters
        {
            get
            {
                return PredifinedParameters != null;
            }
        }

        public Dictionary<string,string> UnitPhrases { get; set; }

        public string DefaultUnit { get; set; }

        public bool UsesUnits
        {
            get
            {
                return UnitPhrases != null;
            }
        }

        public string DefaultInputText { get; set; }

        public string HintText { get; set; }

        public bool UsesInputText
        {
            get
            {
                // A default value or a hint is enough. "Enter text" or "10" makes this true, while
                // an operator with only predefined parameters reports false.
                return (DefaultInputText != "") || (HintText != "");
            }
        }


        /// <summary>
        /// The names are cleared, so the caller must set them, as AddSearchOperator does. Phrase
        /// dictionaries and parameter lists stay the same instances, so editing one affects the
        /// source and every clone.
        /// </summary>
        public SearchOperator Clone()
        {
            return new SearchOperator()
            {
                Name = "",
                DisplayName = "",
                NegationOperatorLocation = this.NegationOperatorLocation,
                NegationOperatorPhrases = this.NegationOperatorPhrases,
                DefaultNegationOperator = this.DefaultNegationOperator,
                ComparisonOperatorPhrases = this.ComparisonOperatorPhrases,
                DefaultComparisonOperator = this.DefaultComparisonOperator,
                PredifinedParameters = this.PredifinedParameters,
                DefaultPredifinedParameter = this.DefaultPredifinedParameter,
                UnitPhrases = this.UnitPhrases,
                DefaultUnit = this.DefaultUnit,
                DefaultInputText = this.DefaultInputText,
                HintText = this.HintText,
            };
        }
    }
}
