/*
 * Runs the DirectoryManipulate program through ProgramRunner with a command and its paths. Each
 * test checks the exit code, the file system afterwards and the printed messages, covering shallow
 * copy, deleting directories and files with missing paths skipped, an invalid command, and
 * inheriting security on a missing folder.
 */
using System.IO;
using Xunit;

namespace Tortavik.Tests {
    public class DirectoryManipulateTests {
        /// <summary>
        /// Returns the exit code and gives the output through output; the command comes first in
        /// args.
        /// </summary>
        private static int Run(out string output, params string[] args) {
            return ProgramRunner.Run("DirectoryManipulate", out output, args);
        }

        [Fact]
        public void ShallowCopyCopiesFilesButNotSubfoldersAndCreatesDestination() {
            string root = ProgramRunner.NewTempFolder();
            string source = Path.Combine(root, "source");
            // A subfolder holding a file shows whether the copy recurses.
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "A");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "B");
            // Two levels that do not exist yet check that the destination's parents are created.
            string destination = Path.Combine(root, "new", "destination");

            Assert.Equal(0, Run(out string output, "ShallowCopy", source, destination));

            Assert.Equal("A", File.ReadAllText(Path.Combine(destination, "a.txt")));
            Assert.False(Directory.Exists(Path.Combine(destination, "sub")));
            Assert.Contains("Copying complete!", output);
        }

        [Fact]
        public void DeleteDirectoriesRemovesTreesAndSkipsMissing() {
            string root = ProgramRunner.NewTempFolder();
            string tree = Path.Combine(root, "tree");
            Directory.CreateDirectory(Path.Combine(tree, "sub"));
            File.WriteAllText(Path.Combine(tree, "sub", "f.txt"), "x");

            // A missing path in the list must not fail the command.
            Assert.Equal(0, Run(out _, "DeleteDirectories", tree, Path.Combine(root, "missing")));
            Assert.False(Directory.Exists(tree));
        }

        [Fact]
        public void DeleteFilesRemovesFilesAndSkipsMissingPaths() {
            string root = ProgramRunner.NewTempFolder();
            string file = Path.Combine(root, "f.txt");
            File.WriteAllText(file, "x");

            // The root folder is passed as a file path and must remain, so DeleteFiles leaves
            // directories alone.
            Assert.Equal(0, Run(out string output, "DeleteFiles", Path.Combine(root, "missing.txt"), file, root));
            Assert.False(File.Exists(file));
            Assert.True(Directory.Exists(root));
            Assert.Contains("Success!", output);
        }

        [Fact]
        public void InvalidCommandFailsAndListsTheCommands() {
            Assert.Equal(1, Run(out string output, "Explode"));
            // The space before the closing quote is part of the expected message.
            Assert.Contains("\"Explode \" is not valid!", output);
            // Every valid command must be listed as "- Name".
            foreach(string name in new[] { "NoCommand", "InheritSecurityAttributesToChildren", "ShallowCopy", "DeleteDirectories", "DeleteFiles" }) {
                Assert.Contains("- " + name, output);
            }
        }

        [Fact]
        public void InheritSecurityAttributesOnMissingDirectoryFails() {
            string missing = Path.Combine(ProgramRunner.NewTempFolder(), "missing");
            Assert.Equal(1, Run(out string output, "InheritSecurityAttributesToChildren", missing));
            Assert.Contains("could not be found", output);
        }
    }
}
