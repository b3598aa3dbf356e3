/*
 * Checks the JSON protocol with the engine in both directions: NetJsonWriter turns command objects
 * into one-line JSON, and NetJsonReader fills a reply or progress object passed by ref. It returns
 * false and leaves that reference alone when a value has the wrong type. The exact expected
 * strings fix property order and escaping.
 */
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
            // Each backslash of the path is escaped as two in the JSON, which the C# literal
            // writes as four.
            Assert.Contains("\"Filename\":\"C:\\\\p\\\\s.settings.ini\"", json);
            Assert.Contains("\"ProcessId\":42", json);
            // No newline may appear, so the command stays one compact line.
            Assert.DoesNotContain("\n", json);
        }

        [Fact]
        public void AbortCarriesItsMethod()
        {
            string json = new NetJsonWriter(new A4MCommandAbort { Command = "Abort", method = "Immediate", Dummy = "0" }).BuildJson();
            // Dummy comes before method in the output, so fields are not written in the order the
            // initializer sets them.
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
            // The reply carries a nonzero ErrorCode next to Result 0, and both must land in their
            // typed fields, not only Command.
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
            // Result is a string where StandardIntArgs expects a number, so the read fails, and
            // Assert.Same shows the ref argument still points at the original object.
            Assert.False(NetJsonReader.ReadObject("{\"Command\":\"GetSessionUID\",\"Result\":\"not a number\"}", ref args));
            Assert.Same(before, args);
        }
    
        [Fact]
        public void ItemProgressLineGivesTheTotalsAndLeavesMissingCountsEmpty()
        {
            object args = new ItemReadEventArgs();
            Assert.True(NetJsonReader.ReadObject("{\"ProgressType\":\"Item\",\"ItemName\":\"Re: plan\",\"ItemsPercent\":40,\"ItemsProcessed\":4,\"ItemsFailed\":1,\"ElapsedTime\":12,\"ThroughputBytes\":2048.5}", ref args));
            var item = (ItemReadEventArgs)args;
            Assert.Equal("Re: plan", item.ItemName);
            Assert.Equal(40, item.ItemsPercent);
            Assert.Equal(4, item.ItemsProcessed);
            Assert.Equal(1, item.ItemsFailed);
            // ThroughputBytes keeps its fraction, 2048.5, so it is read as a floating value.
            Assert.Equal(2048.5, item.ThroughputBytes);
            // TotalItems and EstimatedTimeLeft are absent from the line and must stay null, so a
            // missing count differs from zero.
            Assert.Null(item.TotalItems);
            Assert.Null(item.EstimatedTimeLeft);
        }

        [Fact]
        public void FinishedLineCarriesItsStatusAndBatesNumber()
        {
            object args = new FinishedEventArgs();
            Assert.True(NetJsonReader.ReadObject("{\"ProgressType\":\"Finished\",\"Status\":\"Ended\",\"ItemsPercent\":100,\"TotalItems\":3,\"FoldersFailed\":2,\"BatesNumber\":1203}", ref args));
            var finished = (FinishedEventArgs)args;
            Assert.Equal("Ended", finished.Status);
            Assert.Equal(3, finished.TotalItems);
            Assert.Equal(2, finished.FoldersFailed);
            Assert.Equal(1203, finished.BatesNumber);
        }

        [Fact]
        public void NewsRequestAndReplyTravelThroughTheirClasses()
        {
            // The exact expected JSON holds only Command and GuiVersion, with the version sent as
            // a string.
            Assert.Equal("{\"Command\":\"GetAppNews\",\"GuiVersion\":\"6.1.0.0\"}", new NetJsonWriter(new A4MCommandGetAppNews { Command = "GetAppNews", GuiVersion = "6.1.0.0" }).BuildJson());

            object args = new GetAppNewsArgs();
            // The reply nests Result, Data and an Items array, and the reader must build each
            // level down to a bool per item.
            Assert.True(NetJsonReader.ReadObject("{\"Command\":\"GetAppNews\",\"ErrorCode\":0,\"Result\":{\"App\":\"SyviZa\",\"Data\":{\"Items\":[{\"Title\":\"New release\",\"Pinned\":true}]}}}", ref args));
            var news = (GetAppNewsArgs)args;
            Assert.Equal("New release", news.Result.Data.Items.Single().Title);
            Assert.True(news.Result.Data.Items[0].Pinned);
        }

        [Fact]
        public void ProxyWithoutPortTravelsAsNull()
        {
            string json = new NetJsonWriter(new A4MCommandProxy { Command = "SetProxy", ProxyType = "http", Server = "proxy.local", Port = null }).BuildJson();
            // A null Port is written as an explicit JSON null rather than left out.
            Assert.Contains("\"Port\":null", json);

            object args = new ProxyArgs();
            Assert.True(NetJsonReader.ReadObject("{\"Command\":\"GetProxy\",\"ErrorCode\":0,\"ProxyType\":\"http\",\"Enabled\":true,\"Server\":\"proxy.local\",\"Port\":null}", ref args));
            var proxy = (ProxyArgs)args;
            Assert.True(proxy.Enabled);
            // Reading the null back gives a null Port, so the property is nullable.
            Assert.Null(proxy.Port);
        }
    }
}
