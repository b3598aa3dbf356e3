/*
 * Pins down two MailFormatHelper rules: which formats take a location path on which side of a job,
 * and which format name goes to the engine, where the Outlook flag turns the file stores into MAPI
 * variants.
 */
using SyviZa.ViewModel;
using Xunit;

namespace SyviZa.Tests
{
    public class MailFormatTests
    {
        [Fact]
        public void FileStoresAcceptALocationOnlyAsASource()
        {
            Assert.True(MailFormatHelper.AcceptsLocation(MailFormat.PST, true));
            Assert.False(MailFormatHelper.AcceptsLocation(MailFormat.PST, false));
            Assert.True(MailFormatHelper.AcceptsLocation(MailFormat.EML, false));
            // Gmail refuses a location even as a source, so the second argument alone does not
            // decide it.
            Assert.False(MailFormatHelper.AcceptsLocation(MailFormat.Gmail, true));
        }

        [Fact]
        public void OutlookOptionTurnsMsgAndPstIntoMapiFormatsForTheEngine()
        {
            Assert.Equal("MapiPst", MailFormatHelper.ConvertMailFormatToConsoleMailFormat(MailFormat.PST, true));
            Assert.Equal("PST", MailFormatHelper.ConvertMailFormatToConsoleMailFormat(MailFormat.PST, false));
            Assert.Equal("MapiMsg", MailFormatHelper.ConvertMailFormatToConsoleMailFormat(MailFormat.Msg, true));
            Assert.Equal("Mbox", MailFormatHelper.ConvertMailFormatToConsoleMailFormat(MailFormat.Mbox, true));
        }
    }
}
