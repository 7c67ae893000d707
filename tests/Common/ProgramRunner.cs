/*
 * Loads an assembly by name, calls its entry point and captures Console.Out in a StringWriter. The
 * writer is swapped back in finally, so output is kept even when Main throws. Because Console.Out
 * is shared by the whole process, test parallelization is disabled.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tortavik.Tests {
    /// <summary>Runs a program's own Main in this process and captures what it prints.</summary>
    internal static class ProgramRunner {
        public static int Run(string assemblyName, out string output, params string[] args) {
            MethodInfo main = Assembly.Load(assemblyName).EntryPoint;
            TextWriter previous = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try {
                // Arguments are passed only when Main declares a parameter. A void Main returns
                // null, which counts as exit code 0.
                object rc = main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { args });
                return rc == null ? 0 : (int)rc;
            } finally {
                Console.SetOut(previous);
                output = writer.ToString();
            }
        }

        public static string NewTempFolder() {
            // Each call gets a new GUID-named folder, and nothing here deletes it.
            string path = Path.Combine(Path.GetTempPath(), "tortavik-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
