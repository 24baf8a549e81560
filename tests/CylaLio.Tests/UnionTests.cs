/*
 * Checks Union's static helpers: text to number and bool conversion, field splitting, bit masks,
 * character checks, and file and folder listing and removal under a temporary root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelmeVan;
using Xunit;

namespace CylaLio.Tests
{
    public class UnionTests
    {
        [Fact]
        public void TextConvertsToNumbersAndFlags()
        {
            // Empty text converts to zero rather than throwing, while text that is not a number
            // throws FormatException.
            Assert.Equal(0, Union.ToInt(""));
            Assert.Equal(-42, Union.ToInt("-42"));
            Assert.Equal(42u, Union.ToUInt("42"));
            Assert.Equal(IntPtr.Zero, Union.ToIntPtr(""));
            Assert.Equal(new IntPtr(4096), Union.ToIntPtr("4096"));
            // Five and ten billion lie outside the int and uint range, so these lines check the
            // 64-bit forms.
            Assert.Equal(-5000000000L, Union.ToLong("-5000000000"));
            Assert.Equal(10000000000UL, Union.ToULong("10000000000"));
            Assert.Throws<FormatException>(() => Union.ToInt("abc"));
        }

        [Fact]
        public void ToBoolAcceptsWordsInAnyCaseAndNumbers()
        {
            // Empty text is false. Words match in any case, and numbers are true unless 0, while
            // other words such as yes throw.
            Assert.False(Union.ToBool(""));
            Assert.True(Union.ToBool("TRUE"));
            Assert.False(Union.ToBool("false"));
            Assert.False(Union.ToBool("0"));
            Assert.True(Union.ToBool("-1"));
            Assert.Throws<FormatException>(() => Union.ToBool("yes"));
        }

        [Fact]
        public void GetSplitDataCutsOneFieldAtATime()
        {
            string input = "a,,bc,";
            string field = null;
            var fields = new List<string>();
            // Each call cuts the text before the first separator into field and leaves the rest in
            // input. So "a,,bc," gives "a", then the empty field, then "bc" with input left empty,
            // and the next call returns false.
            while (Union.GetSplitData(ref input, ref field, ","))
            {
                fields.Add(field);
            }
            Assert.Equal(new[] { "a", "", "bc" }, fields);
            Assert.Equal("", input);

            input = "x::y";
            // Separators may be longer than one character.
            Assert.True(Union.GetSplitData(ref input, ref field, "::"));
            Assert.Equal("x", field);
            Assert.Equal("y", input);
        }

        [Fact]
        public void BitSetsTheGivenBit()
        {
            Assert.Equal(1, Union.BIT(0));
            Assert.Equal(8, Union.BIT(3));
            // Bit 31 is the int sign bit.
            Assert.Equal(int.MinValue, Union.BIT(31));
        }

        [Fact]
        public void CheckANCharAllowsLettersDigitsAndTheGivenCharacters()
        {
            // A null set allows letters and digits only. The empty string fails, and so does a
            // space outside the set.
            Assert.True(Union.CheckANChar("abcXYZ09", null));
            Assert.True(Union.CheckANChar("host-name_1", "-_"));
            Assert.False(Union.CheckANChar("", "-"));
            Assert.False(Union.CheckANChar("host name", "-_"));
            Assert.False(Union.CheckANChar("host-name", null));
        }

        [Fact]
        public void FileAndFolderHelpersWorkOnAFolderTree()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            try
            {
                // 0 is returned both for nested folders made in one call and for a folder that
                // already exists.
                Assert.Equal(0, Union.CreateDirectory(Path.Combine(root, "b", "b1")));
                Assert.Equal(0, Union.CreateDirectory(Path.Combine(root, "a")));
                Assert.Equal(0, Union.CreateDirectory(Path.Combine(root, "a")));
                foreach (string name in new[] { "z.csv", "m.CSV", "n.txt", "noext" })
                {
                    File.WriteAllText(Path.Combine(root, name), name);
                }
                // A file in the way is no error to CreateDirectory either.
                Assert.Equal(0, Union.CreateDirectory(Path.Combine(root, "n.txt")));

                // Extensions match in any case. FindFile gives full paths, FindFileName bare names
                // and FindFileNameNoExt names without their extension.
                Assert.Equal(new[] { Path.Combine(root, "m.CSV"), Path.Combine(root, "z.csv") }, Union.FindFile(root, ".csv"));
                Assert.Equal(new[] { "m.CSV", "z.csv" }, Union.FindFileName(root, ".Csv"));
                Assert.Equal(new[] { "m", "z" }, Union.FindFileNameNoExt(root, ".CSV"));
                // An empty extension matches only the file that has none.
                Assert.Equal(new[] { "noext" }, Union.FindFileName(root, ""));

                // GetDirectorys lists subfolders at every depth, b1 included.
                Assert.Equal(new[] { Path.Combine(root, "a"), Path.Combine(root, "b"), Path.Combine(root, "b", "b1") },
                    Union.GetDirectorys(root));

                Union.DeleteFile(Path.Combine(root, "z.csv"));
                Assert.Equal(new[] { "m" }, Union.FindFileNameNoExt(root, ".csv"));

                Union.DeleteDirectory(Path.Combine(root, "b"));
                Assert.False(Directory.Exists(Path.Combine(root, "b")));
                // Deleting a folder that is already gone does not throw.
                Union.DeleteDirectory(Path.Combine(root, "b"));
            }
            finally
            {
                // Removes the whole temporary tree even when an assertion fails.
                Directory.Delete(root, true);
            }
        }
    }
}
