using SyviZa.Model;
using SyviZa.Tools.Json;
using Xunit;

namespace SyviZa.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void StartSessionIsOneCompactLineWithTheSettingsPathAndProcessId()
        {
            var command = new A4MCommandStart { Command = "StartSession", Filename = @"C:\p\s.settings.ini", ProcessId = 42 };
            string json = new NetJsonWriter(command).BuildJson();

            Assert.StartsWith("{\"Command\":\"StartSession\"", json);
            Assert.Contains("\"Filename\":\"C:\\\\p\\\\s.settings.ini\"", json);
            Assert.Contains("\"ProcessId\":42", json);
            Assert.DoesNotContain("\n", json);
        }

        [Fact]
        public void AbortCarriesItsMethod()
        {
            string json = new NetJsonWriter(new A4MCommandAbort { Command = "Abort", method = "Immediate", Dummy = "0" }).BuildJson();
            Assert.Equal("{\"Command\":\"Abort\",\"Dummy\":\"0\",\"method\":\"Immediate\"}", json);
        }

        [Fact]
        public void FolderTreeRequestNamesPositionAndFormat()
        {
            string json = new NetJsonWriter(new A4MGetFolderTree { Command = "GetFolderTree", Position = "source", Format = "MapiPst", Location = @"C:\a.pst" }).BuildJson();
            Assert.Contains("\"Format\":\"MapiPst\"", json);
            Assert.Contains("\"Position\":\"source\"", json);
        }

        [Fact]
        public void LicenceReplyIsParsedWithItsErrorCode()
        {
            object args = new LicenseArgs();
            Assert.True(NetJsonReader.ReadObject("{\"Command\":\"GetLicense\",\"ErrorCode\":30,\"ErrorMsg\":\"invalid key\",\"Result\":0}", ref args));
            var licence = (LicenseArgs)args;
            Assert.Equal("GetLicense", licence.Command);
            Assert.Equal(30, licence.ErrorCode);
            Assert.Equal(0, licence.Result);
        }

        [Fact]
        public void ReplyOfTheWrongShapeIsRefusedAndKeepsTheObject()
        {
            object args = new StandardIntArgs();
            object before = args;
            Assert.False(NetJsonReader.ReadObject("{\"Command\":\"GetSessionUID\",\"Result\":\"not a number\"}", ref args));
            Assert.Same(before, args);
        }
    }
}
