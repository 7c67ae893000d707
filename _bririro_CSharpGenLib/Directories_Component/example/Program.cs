/*
 * Writes five folder paths from Directories.CommonProgramData to the console, one per line, each
 * after a label padded so the paths start in one column.
 */
using System;
using _bririro_CSharpGenLib.Directories_Component;

namespace DirectoriesExample {
    /// <summary>Prints the machine-wide Tortavik folders.</summary>
    internal static class Program {
        private static void Main() {
            Console.WriteLine("TORTAVIK_METROLOGY:      " + Directories.CommonProgramData.TORTAVIK_METROLOGY);
            Console.WriteLine("TORTAVIK_SUPPORT_FILES:  " + Directories.CommonProgramData.TORTAVIK_SUPPORT_FILES);
            // These three paths come from the nested TortavikSupportFiles class rather than from
            // CommonProgramData itself.
            Console.WriteLine("CONFIGURATION:           " + Directories.CommonProgramData.TortavikSupportFiles.CONFIGURATION);
            Console.WriteLine("DATABASES:               " + Directories.CommonProgramData.TortavikSupportFiles.DATABASES);
            Console.WriteLine("FIRMWARE:                " + Directories.CommonProgramData.TortavikSupportFiles.FIRMWARE);
        }
    }
}
