/*
 * Exercises the static Validator checks on strings and directories; the directory cases use a
 * temporary directory made per test instance and deleted in Dispose, so one real path exists and a
 * child of it surely does not.
 */
using SyviZa.Tools;
using SyviZa.ViewModel;
using Xunit;

namespace SyviZa.Tests
{
    public class ValidatorTests : IDisposable
    {
        readonly string _dir = Directory.CreateTempSubdirectory("syviza-validator-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void EmailAddressNeedsOneAtAndADomain()
        {
            Assert.True(Validator.IsValidEmailAddress("jo.doe@example.org"));
            // A domain without a dot is refused, as is a space in the local part.
            Assert.False(Validator.IsValidEmailAddress("jo.doe@example"));
            Assert.False(Validator.IsValidEmailAddress("jo doe@example.org"));
        }

        [Fact]
        public void NumbersAcceptOnlyDigitsAndTheExtraCharactersGiven()
        {
            Assert.True(Validator.IsPositiveInteger("250"));
            // The minus sign fails because it is not a digit, and the empty string fails too, so
            // at least one digit is needed.
            Assert.False(Validator.IsPositiveInteger("-1"));
            Assert.False(Validator.IsPositiveInteger(""));
            // The second argument lists extra allowed characters; only '-' is given, so '/' fails.
            Assert.True(Validator.IsIntegerOrAdditionalChars("12-31", "-"));
            Assert.False(Validator.IsIntegerOrAdditionalChars("12/31", "-"));
        }

        [Fact]
        public void DateMustMatchOneOfTheFormats()
        {
            string[] formats = { "yyyy-MM-dd", "yyyy-MM" };
            Assert.True(Validator.IsValidDate("2024-02-29", formats, false));
            Assert.True(Validator.IsValidDate("2024-02", formats, false));
            // 2023 has no 29 February, so this date fails by the calendar although it fits the
            // pattern.
            Assert.False(Validator.IsValidDate("2023-02-29", formats, false));
            Assert.False(Validator.IsValidDate("29/02/2024", formats, false));
            // The third argument lets an empty string pass; without it, empty fails.
            Assert.True(Validator.IsValidDate("", formats, true));
            Assert.False(Validator.IsValidDate("", formats, false));
        }

        [Fact]
        public void FullPathIsADrivePathOrAShare()
        {
            Assert.True(Validator.IsValidFullPath(@"C:\Mail\box.pst"));
            Assert.True(Validator.IsValidFullPath(@"\\server\share\Mail"));
            // A relative path and a '?' in a file name both fail.
            Assert.False(Validator.IsValidFullPath(@"Mail\box.pst"));
            Assert.False(Validator.IsValidFullPath(@"C:\Mail\bo?x.pst"));
        }

        [Fact]
        public void DirectoryChecksTellMissingFromUsable()
        {
            Assert.Equal(DirectoryError.None, Validator.CheckIfDirectoryIsFullyAccessible(_dir));
            Assert.Equal(Validator.AccessResult.Success, Validator.CheckIfDirectoryIsWritable(_dir));
            Assert.Equal(Validator.AccessResult.NotFound, Validator.CheckIfDirectoryIsAccessible(Path.Combine(_dir, "missing")));
            // A missing directory is NotFound in the plain access check but Inaccessible in the
            // full check, while a relative path is Invalid.
            Assert.Equal(DirectoryError.Inaccessible, Validator.CheckIfDirectoryIsFullyAccessible(Path.Combine(_dir, "missing")));
            Assert.Equal(DirectoryError.Invalid, Validator.CheckIfDirectoryIsFullyAccessible("relative"));
        }
    }
}
