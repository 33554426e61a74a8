/*
 * Unit tests of ApmSecureString searching, appending, disposal and equality, of PathHelper naming,
 * listing and comparing safe files, and of UserInputCreatedEventArgs defaults. Each test builds
 * its own inputs, and the file tests work in folders from TestLogging.TempFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Apm;
using Help;
using Xunit;

namespace Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void ApmSecureStringSearches()
        {
            var text = new ApmSecureString("Passw0rdSafe", false);

            // Contains is case-sensitive: "W0RD" fails even though "w0rd" is in the text, and a
            // needle one character longer than the text fails.
            Assert.True(text.Contains("w0rd"));
            Assert.True(text.Contains("Safe"));
            Assert.True(text.Contains("s"));
            Assert.False(text.Contains("w0rds"));
            Assert.False(text.Contains("W0RD"));
            Assert.False(text.Contains("Passw0rdSafe!"));
            // ContainsIgnoreCase matches "W0RDsAFE" against the tail "w0rdSafe" of the text.
            Assert.True(text.ContainsIgnoreCase("W0RDsAFE"));
            Assert.False(text.ContainsIgnoreCase("Safes"));
            // The second argument of StartsWith selects case-insensitive comparison: "pass" fails
            // with false, and "pASS" passes with true.
            Assert.True(text.StartsWith("Pass", false));
            Assert.False(text.StartsWith("pass", false));
            Assert.True(text.StartsWith("pASS", true));
            Assert.False(text.StartsWith("Passw0rdSafe!", true));
        }

        [Fact]
        public void ApmSecureStringAppendsAndGivesTextOnlyWhenEncrypted()
        {
            // An empty SecureString makes IsEmpty true. The two appends then give "abcdef" in
            // order, whatever the second constructor argument of each appended string.
            var text = new ApmSecureString(new SecureString(), true);
            Assert.True(text.IsEmpty());

            text.Append(new ApmSecureString("abc", false));
            text.Append(new ApmSecureString("def", true));

            Assert.False(text.IsEmpty());
            Assert.Equal("abcdef", text.ToString());
            // ToString gives the text for an instance made with true and throws SecurityException
            // for one made with false.
            Assert.Throws<SecurityException>(() => new ApmSecureString("abc", false).ToString());
            var owned = new ApmSecureString("abc", false);
            // Disposing the owner also disposes the SecureString it handed out, so reading Length
            // through the kept reference throws.
            var secureString = owned.SecureString;
            owned.Dispose();
            Assert.Throws<ObjectDisposedException>(() => secureString.Length);
        }

        [Fact]
        public void ApmSecureStringEqualsComparesTheCharacters()
        {
            var text = new ApmSecureString("abc", false);

            // Equals compares only the characters: a different second argument still counts as
            // equal, while a changed last character or a shorter text does not.
            Assert.True(text.Equals(new ApmSecureString("abc", true)));
            Assert.False(text.Equals(new ApmSecureString("abd", false)));
            Assert.False(text.Equals(new ApmSecureString("ab", false)));
        }

        [Fact]
        public void PathHelperNamesSafeFilesUniquely()
        {
            var folder = TestLogging.TempFile("");

            // Spaces and the slash become underscores and .aps is added. Each name already taken
            // by a file gets the next suffix, _1 and then _2.
            var first = PathHelper.GetPathToFile(folder, "my safe/1").LocalPath;
            File.WriteAllText(first, "");
            var second = PathHelper.GetPathToFile(folder, "my safe/1").LocalPath;
            File.WriteAllText(second, "");
            var third = PathHelper.GetPathToFile(folder, "my safe/1").LocalPath;

            Assert.Equal(Path.Combine(folder, "my_safe_1.aps"), first);
            Assert.Equal(Path.Combine(folder, "my_safe_1_1.aps"), second);
            Assert.Equal(Path.Combine(folder, "my_safe_1_2.aps"), third);
        }

        [Fact]
        public void PathHelperListsAndComparesSafeFiles()
        {
            var folder = TestLogging.TempFile("");
            Directory.CreateDirectory(folder);
            var safe = Path.Combine(folder, "a.aps");
            var sameContent = Path.Combine(folder, "b.txt");
            var sameSize = Path.Combine(folder, "c.txt");
            var longer = Path.Combine(folder, "d.txt");
            File.WriteAllText(safe, "content");
            File.WriteAllText(sameContent, "content");
            File.WriteAllText(sameSize, "CONTENT");
            File.WriteAllText(longer, "content!");

            // Of the four files, only the .aps one is listed.
            Assert.Equal(new[] { safe }, PathHelper.GetAllSafeFileNames(folder).Select(uri => uri.LocalPath));
            // Equal content counts as equal. The same length with other letters, or one extra
            // character, does not.
            Assert.True(PathHelper.FilesDoEqual(new FileInfo(safe), new FileInfo(sameContent)));
            Assert.False(PathHelper.FilesDoEqual(new FileInfo(safe), new FileInfo(sameSize)));
            Assert.False(PathHelper.FilesDoEqual(new FileInfo(safe), new FileInfo(longer)));
            using (new FileStream(safe, FileMode.Open, FileAccess.Read))
            {
                // The file being read elsewhere must not make it look equal to another.
                Assert.False(PathHelper.FilesDoEqual(new FileInfo(safe), new FileInfo(sameSize)));
            }
            using (new FileStream(sameSize, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // A file that can't be hashed is not equal to another of its size.
                Assert.False(PathHelper.FilesDoEqual(new FileInfo(safe), new FileInfo(sameSize)));
            }
        }

        [Fact]
        public void PathIsSafeFileOnlyForNamedApsFiles()
        {
            // The extension check ignores case, and a path needs a name before .aps: ".aps" alone
            // and the empty string both fail.
            Assert.True(PathHelper.PathIsSafeFile("a safe.aps"));
            Assert.True(PathHelper.PathIsSafeFile("SAFE.APS"));
            Assert.False(PathHelper.PathIsSafeFile("notes.txt"));
            Assert.False(PathHelper.PathIsSafeFile("x"));
            Assert.False(PathHelper.PathIsSafeFile(".aps"));
            Assert.False(PathHelper.PathIsSafeFile(""));
        }

        [Fact]
        public void UserInputCreatedEventArgsKeepsInputFieldsOnlyWithAViewModel()
        {
            var fields = new Dictionary<string, Type> { { "Name", typeof(string) } };
            var viewModel = new ViewModelBase();

            var withoutModel = new UserInputCreatedEventArgs(true, null, fields);
            var withModel = new UserInputCreatedEventArgs(false, viewModel, fields);
            var withoutFields = new UserInputCreatedEventArgs(true, viewModel);

            // Without a view model, the arguments still give a non-null DataModel and drop the
            // given fields. IsInputValid follows the first argument.
            Assert.NotNull(withoutModel.DataModel);
            Assert.Empty(withoutModel.InputFields);
            Assert.True(withoutModel.IsInputValid);
            Assert.Same(viewModel, withModel.DataModel);
            Assert.Same(fields, withModel.InputFields);
            Assert.False(withModel.IsInputValid);
            // The two-argument constructor leaves InputFields empty instead of null.
            Assert.Empty(withoutFields.InputFields);
        }
    }
}
