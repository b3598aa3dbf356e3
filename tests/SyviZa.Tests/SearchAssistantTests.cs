/*
 * Drives SearchBoxAssistant from outside: after InitSearchOperators, SetSearchTerm picks an
 * operator and the assistant's Text is rebuilt from that term, either from a chosen predefined
 * parameter or from typed input.
 */
using SyviZa.Controls;
using Xunit;

namespace SyviZa.Tests
{
    public class SearchAssistantTests
    {
        [Fact]
        public void OperatorWithPredefinedValuesOffersThemAndTheChosenOneEndsTheQuery()
        {
            var assistant = new SearchBoxAssistant();
            assistant.InitSearchOperators(false);
            assistant.Open();
            // The operator is found again by its display name, so the lookup from shown text to
            // operator is tested along with the dictionary.
            assistant.SetSearchTerm(assistant.FindSearchOperator(assistant.SearchOperators["Importance"].DisplayName));

            Assert.True(assistant.IsOpen);
            Assert.True(assistant.SearchTerm.SearchOperator.UsesPredifinedParameters);
            Assert.Contains("Low", assistant.SearchTerm.SearchOperator.PredifinedParameters);
            assistant.SearchTerm.SelectedParameter = "Low";
            Assert.Equal("Importance:Low", assistant.Text);

            assistant.Close();
            Assert.False(assistant.IsOpen);
            // Closing clears Text, not just the open state.
            Assert.Equal("", assistant.Text);
        }

        [Fact]
        public void OperatorWithoutPredefinedValuesOffersNoneAndQuotesTypedText()
        {
            var assistant = new SearchBoxAssistant();
            assistant.InitSearchOperators(false);
            assistant.SetSearchTerm(assistant.SearchOperators["Subject"]);

            Assert.False(assistant.SearchTerm.SearchOperator.UsesPredifinedParameters);
            assistant.SearchTerm.UserInputText = "quarterly report";
            // Typed input holding a space is wrapped in quotes after the colon.
            Assert.Equal("Subject:\"quarterly report\"", assistant.Text);
        }
    }
}
