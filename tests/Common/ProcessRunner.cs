/*
 * Finds the solution root and build configuration from the test's own output folder and builds
 * paths to other projects' outputs. It runs those programs under mono with optional environment
 * overrides and returns the exit code and the combined output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Tortavik.Tests {
    /// <summary>Runs a built program under Mono, as its users start it, and captures its output.</summary>
    internal static class ProcessRunner {
        public static readonly string Root = FindRoot();
        /// <summary>
        /// The last folder of the base directory names the configuration: ".../bin/Debug/" gives
        /// "Debug" once the trailing slash is trimmed.
        /// </summary>
        public static readonly string Configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Name;

        /// <summary>The output of a project of the solution, e.g. Built("GenericUninstaller", "GenericUninstaller.exe").</summary>
        public static string Built(string projectFolder, string file) {
            // Example: Built("X", "x.exe") gives Root/X/bin/<Configuration>/x.exe.
            return Path.Combine(Root, projectFolder, "bin", Configuration, file);
        }

        public static int Run(string exe, string arguments, IDictionary<string, string> environment, out string output, int timeoutMs = 60000) {
            // --debug makes mono include line numbers in stack traces; the exe path is quoted, and
            // arguments are passed as given.
            ProcessStartInfo info = new ProcessStartInfo("mono", "--debug \"" + exe + "\" " + arguments) {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            if(environment != null) {
                foreach(KeyValuePair<string, string> pair in environment) {
                    info.EnvironmentVariables[pair.Key] = pair.Value;
                }
            }
            using(Process process = Process.Start(info)) {
                string error = null;
                // Stderr is read asynchronously while stdout is read to its end, so neither pipe
                // fills up and stalls the child.
                process.ErrorDataReceived += (s, e) => { if(e.Data != null) error += e.Data + "\n"; };
                process.BeginErrorReadLine();
                output = process.StandardOutput.ReadToEnd();
                // The timeout only starts after stdout closes, because ReadToEnd waits for that.
                if(!process.WaitForExit(timeoutMs)) {
                    process.Kill();
                    throw new TimeoutException(exe + " did not end:\n" + output);
                }
                // The wait without a timeout makes sure all asynchronous stderr events have been
                // delivered before error is read.
                process.WaitForExit();
                // Stderr comes after stdout, not interleaved with it.
                output += error;
                return process.ExitCode;
            }
        }

        private static string FindRoot() {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test output folder until the solution file is found.
            while(!File.Exists(Path.Combine(dir.FullName, "Tortavik.slnx"))) {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }
}
