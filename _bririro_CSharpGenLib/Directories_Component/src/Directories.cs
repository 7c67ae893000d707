using System;
using System.IO;

namespace _bririro_CSharpGenLib.Directories_Component {

    /// <summary>This class provides access to specific program data directories.  Each property
    /// builds and returns the current directory path under the common application data folder,
    /// at the time it is read.  The returned path can be used for building full file paths.
    /// </summary>
    public static class Directories {
        public static class CommonProgramData {
            public static String TORTAVIK_SUPPORT_FILES {
                get {
                    // Every path ends in a backslash, so a caller can append a file name directly;
                    // dropping the trailing separator would make callers' string concatenation run
                    // the folder and file names together.
                    return Path.Combine(TORTAVIK_METROLOGY, "Tortavik Support Files\\");
                }
            }

            public static String TORTAVIK_METROLOGY {
                get {
                    String newPathFromApplicationData = "Tortavik Metrology\\";
                    // Read on every access, so nothing is cached; CommonApplicationData is the
                    // machine-wide folder shared by all users, not a per-user one.
                    String myapplicationDataPath = System.Environment.GetFolderPath
                            (System.Environment.SpecialFolder.CommonApplicationData);
                    return Path.Combine(myapplicationDataPath, newPathFromApplicationData);
                }
            }
            /// <summary>
            /// Each of these nests one level under TORTAVIK_SUPPORT_FILES, so changing that folder
            /// name moves all three.
            /// </summary>
            public static class TortavikSupportFiles {
                public static String CONFIGURATION {
                    get {
                        return Path.Combine(CommonProgramData.TORTAVIK_SUPPORT_FILES, "Configuration\\");
                    }
                }
                public static String DATABASES {
                    get {
                        return Path.Combine(CommonProgramData.TORTAVIK_SUPPORT_FILES, "Databases\\");
                    }
                }
                public static String FIRMWARE {
                    get {
                        return Path.Combine(CommonProgramData.TORTAVIK_SUPPORT_FILES, "Firmware\\");

                    }
                }
            }
        }
    }
}
