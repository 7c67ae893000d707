/*
 * Constructs OrbitGlobalSettings over a new IniBuffer and reports, for two of its properties, only
 * whether each one is null.
 */
using System;
using _bririro_CSharpGenLib.IniReader_Component;

namespace IniReaderExample {
    /// <summary>Builds OrbitGlobalSettings over an IniBuffer and shows its record fields.</summary>
    internal static class Program {
        private static void Main() {
            OrbitGlobalSettings settings = new OrbitGlobalSettings(new IniBuffer());
            Console.WriteLine("OrbitGlobalSettings built over an IniBuffer.");
            // A null property prints as "(not set)" and anything else prints as "set", without
            // showing its contents.
            Console.WriteLine("BaseFirmwareMappings: " + (settings.BaseFirmwareMappings == null ? "(not set)" : "set"));
            Console.WriteLine("UpdateFirmware:       " + (settings.UpdateFirmware == null ? "(not set)" : "set"));
        }
    }
}
