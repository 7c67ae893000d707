/*
 * Checks that the machine-wide program data folders form a nested chain under
 * CommonApplicationData, each ending in a backslash.
 */
using System;
using System.IO;
using _bririro_CSharpGenLib.Directories_Component;
using Xunit;

namespace Tortavik.Tests {
    public class DirectoriesTests {
        [Fact]
        public void FoldersNestUnderTheMachineWideApplicationData() {
            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string metrology = Directories.CommonProgramData.TORTAVIK_METROLOGY;
            string support = Directories.CommonProgramData.TORTAVIK_SUPPORT_FILES;

            // Each expectation is built from the constant above it, so the test checks the chain
            // of parents, not only the leaf names.
            Assert.Equal(Path.Combine(common, "Tortavik Metrology\\"), metrology);
            Assert.Equal(Path.Combine(metrology, "Tortavik Support Files\\"), support);
            Assert.Equal(Path.Combine(support, "Configuration\\"), Directories.CommonProgramData.TortavikSupportFiles.CONFIGURATION);
            Assert.Equal(Path.Combine(support, "Databases\\"), Directories.CommonProgramData.TortavikSupportFiles.DATABASES);
            Assert.Equal(Path.Combine(support, "Firmware\\"), Directories.CommonProgramData.TortavikSupportFiles.FIRMWARE);
        }
    }
}
