/*
 * Checks the string extensions with xUnit: path normalization, case-insensitive path replacement,
 * GUID formatting and the empty-folder test. Each test passes literals or a temporary folder to
 * one extension method and compares the result.
 */
using System;
using System.IO;
using EmbeddedUI.Extensions;
using Xunit;

namespace EmbeddedUI.Tests
{
    /// <summary>The path and GUID rules that the commit, the installed-folder lookup and the welcome page use.</summary>
    public class StringExtensionsTests
    {
        /// <summary>
        /// With file false the result ends in one backslash; with file true, as in C:\App\.\bin\.
        /// giving C:\App\bin, it has none.
        /// </summary>
        [Theory]
        [InlineData(@"//srv/share/App", false, @"\\srv\share\App\")]
        [InlineData(@"\\.\C:\App\", false, @"\\.\C:\App\")]
        [InlineData(@"C:\App\.\bin\.", true, @"C:\App\bin")]
        [InlineData(@".\App\\", false, @"App\")]
        [InlineData(".", false, "")]
        public void PathNormalizeGivesOneFormPerPath(string path, bool file, string expected)
        {
            Assert.Equal(expected, path.PathNormalize(file));
        }

        [Fact]
        public void PathReplaceMatchesAnyCaseAndDoesNotRescanInsertedText()
        {
            // Both x\ and X\ match, and each inserted x\x\ is skipped rather than matched again.
            Assert.Equal(@"C:\x\x\y\x\x\z", @"C:\x\y\X\z".PathReplace(@"x\", @"x\x\"));
        }

        [Theory]
        [InlineData(" {a1b2c3d4-0000-4000-8000-00000000abcd} ", "{A1B2C3D4-0000-4000-8000-00000000ABCD}")]
        [InlineData("\"a1b2c3d4-0000-4000-8000-00000000abcd\"", "{A1B2C3D4-0000-4000-8000-00000000ABCD}")]
        [InlineData(" ", "")]
        public void NormalizeGuidGivesTheBracedUpperCaseForm(string value, string expected)
        {
            Assert.Equal(expected, value.NormalizeGuid());
        }

        [Fact]
        public void PathIsEmptyDirJudgesTheFolder()
        {
            // A random name means the folder does not exist yet, so a missing folder must count as
            // empty.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Assert.True(dir.PathIsEmptyDir());

            Directory.CreateDirectory(dir);
            Assert.True(dir.PathIsEmptyDir());

            string file = Path.Combine(dir, "app.exe");
            File.WriteAllText(file, "");
            Assert.False(dir.PathIsEmptyDir());
            // A path to a file is never judged an empty folder.
            Assert.False(file.PathIsEmptyDir());

            Directory.Delete(dir, true);
        }
    }
}
