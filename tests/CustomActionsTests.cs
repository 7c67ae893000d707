/*
 * Runs the FetchFolderDirectories example with the environment variable temp set to a new folder,
 * and checks that it succeeds and reports that folder, followed by a newline, as
 * Directory_TemporaryFolder.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tortavik.Tests {
    public class CustomActionsTests {
        [Fact]
        public void DirectoryTemporaryFolderSetsThePropertyToTheProcessTemp() {
            string temp = ProgramRunner.NewTempFolder();
            string exe = ProcessRunner.Built(Path.Combine("FetchFolderDirectories", "example"), "FetchFolderDirectoriesExample.exe");

            Assert.Equal(0, ProcessRunner.Run(exe, "", new Dictionary<string, string> { { "temp", temp } }, out string output));
            Assert.Contains("ActionResult: Success", output);
            Assert.Contains("Directory_TemporaryFolder: " + temp + "\n", output);
        }
    }
}
