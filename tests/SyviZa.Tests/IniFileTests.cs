/*
 * Tests the INI settings reader and writer, the key file reader and the enum-to-string converters
 * used for size settings. Each settings test writes a file into a private temporary folder, reads
 * it back with IniFileReader or KeyFileReader, and asserts on the lookups. ReadIniFile or ReadFile
 * must run before Read. The tests pin lookup rules: case, first match, quoting, comment lines and
 * malformed section headers.
 */
using SyviZa.ViewModel;
using Xunit;

namespace SyviZa.Tests
{
    public class IniFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder, and Dispose
        /// deletes it with its contents.
        /// </summary>
        readonly string _dir = Directory.CreateTempSubdirectory("syviza-ini-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void SettingsWrittenAreReadBackBySectionAndKey()
        {
            string path = Path.Combine(_dir, "s.settings.ini");
            var writer = new IniFileWriter(path);
            writer.AddSection("Source");
            writer.AddLine("Format", MailFormat.PST);
            writer.AddLine("RootLocation", @"C:\mail\box.pst");
            writer.AddSection("Filter");
            writer.AddLine("Duplicates", true);
            writer.AddLine("MaxSearchSize", 25);
            Assert.Equal(0, writer.WriteFile());

            var reader = new IniFileReader(path);
            Assert.Equal(0, reader.ReadIniFile());
            // The section and key are given in different case from how they were written, yet the
            // lookup succeeds.
            Assert.True(reader.Read("source", "ROOTLOCATION", out string location));
            Assert.Equal(@"C:\mail\box.pst", location);
            Assert.True(reader.Read("Filter", "Duplicates", out bool duplicates));
            Assert.True(duplicates);
            Assert.True(reader.Read("Filter", "MaxSearchSize", out int size));
            Assert.Equal(25, size);
            // This overload takes the enum type and returns the parsed value as Enum.
            Assert.True(reader.Read("Source", "Format", typeof(MailFormat), out Enum format));
            Assert.Equal(MailFormat.PST, format);
            // An absent section makes Read return false and set the output to an empty string.
            Assert.False(reader.Read("Target", "Format", out string missing));
            Assert.Equal("", missing);
        }

        [Fact]
        public void FirstKeyWinsAndCommentsAndBadSectionsAreSkipped()
        {
            string path = Path.Combine(_dir, "a.ini");
            // The lines are a comment, a quoted value, a repeated key, an unclosed header and two
            // keys below it.
            File.WriteAllLines(path, new[] { "[App]", "; CacheFolder=commented", "CacheFolder=\"C:\\cache\"", "CacheFolder=second", "[Broken", "TempFolder=t", "Flag=no" });

            var reader = new IniFileReader(path);
            reader.ReadIniFile();
            Assert.True(reader.Read("App", "CacheFolder", out string cache));
            // The surrounding quotes are removed, and the repeated second value is ignored.
            Assert.Equal(@"C:\cache", cache);
            // Since "[Broken" is not a valid header, TempFolder still falls under App.
            Assert.True(reader.Read("App", "TempFolder", out string temp));
            Assert.Equal("t", temp);
            // The text "no" reads as false while Read still reports success.
            Assert.True(reader.Read("App", "Flag", out bool flag));
            Assert.False(flag);
        }

        [Fact]
        public void KeyFileGivesTheFirstEditionLineAndSkipsComments()
        {
            string path = Path.Combine(_dir, "a4m.key.full");
            File.WriteAllLines(path, new[] { ";Edition=SyviZa Converter", "Licensee=Someone", "Edition=SyviZa Enterprise", "Edition=SyviZa Investigator" });

            var reader = new KeyFileReader(path);
            Assert.Equal(0, reader.ReadFile());
            Assert.True(reader.Read("Edition", out string edition));
            Assert.Equal("SyviZa Enterprise", edition);
            // Key file lookups are case-sensitive, unlike the INI reader.
            Assert.False(reader.Read("edition", out string _));
        }

        [Fact]
        public void KeyFileThatDoesNotExistIsRefused()
        {
            // The constructor itself throws for a missing file, before ReadFile is called.
            Assert.Throws<IOException>(() => new KeyFileReader(Path.Combine(_dir, "none.key")));
        }
    
        [Fact]
        public void SizeSettingsReadBackAsTheyAreWritten()
        {
            // Each value of each size enum must survive a round trip through its string form.
            foreach (MaxSearchSize size in Enum.GetValues<MaxSearchSize>())
            {
                Assert.Equal(size, EnumIniConverter.ConvertStringToMaxSearchSize(size.ConvertMaxSearchSizeToString()));
            }
            foreach (MinImageSize size in Enum.GetValues<MinImageSize>())
            {
                Assert.Equal(size, EnumIniConverter.ConvertStringToMinImageSize(size.ConvertMinImageSizeToString()));
            }
            foreach (LimitPstFileSize size in Enum.GetValues<LimitPstFileSize>())
            {
                Assert.Equal(size, EnumIniConverter.ConvertStringToLimitPstFileSize(size.ConvertLimitPstFileSizeToString()));
            }
            Assert.Equal(PdfFileStandard.PDF_A, EnumIniConverter.ConvertStringToPdfFileStandard(PdfFileStandard.PDF_A.ConvertPdfFileStandardToString()));
        }
    }
}
