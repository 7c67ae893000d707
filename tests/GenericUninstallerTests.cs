/*
 * Runs the built GenericUninstaller.exe as a child process in a fresh temporary folder for each
 * test. The folder holds a products list file and an on-disk registry folder, and a stub msi
 * folder is put first on PATH. Each test calls Run with command-line switches and checks three
 * things: the exit code, the printed output, and what changed on disk. A change on disk is either
 * a line gone from the products file or a marker file touched by a generated shell script.
 * AddUninstallEntry and Script must prepare the registry entry and scripts before Run is called.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tortavik.Tests {
    public class GenericUninstallerTests {
        /// <summary>
        /// Each line of the products file is one of these codes, a space, then the product's
        /// display name.
        /// </summary>
        private const string Widget = "{11111111-2222-3333-4444-555555555555}";
        private const string Other = "{AAAAAAAA-2222-3333-4444-555555555555}";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, products
        /// file and registry.
        /// </summary>
        private readonly string _folder = ProgramRunner.NewTempFolder();
        private readonly string _products;

        public GenericUninstallerTests() {
            _products = Path.Combine(_folder, "products.txt");
            File.WriteAllText(_products, Widget + " Widget Suite\n" + Other + " Other Thing\n");
        }

        /// <summary>
        /// Returns the program's exit code. The variables point the program at this instance's
        /// products file and registry folder, and put the msi stubs folder ahead of the inherited
        /// PATH so programs it starts are looked up there first.
        /// </summary>
        private int Run(string arguments, out string output) {
            Dictionary<string, string> environment = new Dictionary<string, string> {
                { "MSI_PRODUCTS_FILE", _products },
                { "MONO_REGISTRY_PATH", Path.Combine(_folder, "registry") },
                { "PATH", Path.Combine(ProcessRunner.Root, "stubs", "msi") + ":" + System.Environment.GetEnvironmentVariable("PATH") },
            };
            return ProcessRunner.Run(ProcessRunner.Built("GenericUninstaller", "GenericUninstaller.exe"), arguments, environment, out output);
        }

        private void AddUninstallEntry(string displayName, string uninstallString) {
            // Mirrors a LocalMachine uninstall key as nested folders with one fixed leaf, so a
            // second call replaces the earlier entry's values.xml rather than adding a new entry.
            string key = Path.Combine(_folder, "registry", "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", "entry");
            Directory.CreateDirectory(key);
            // Both values are written as string-typed elements named DisplayName and
            // UninstallString.
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"DisplayName\" type=\"string\">" + displayName +
                "</value>\n<value name=\"UninstallString\" type=\"string\">" + uninstallString + "</value>\n</values>\n");
        }

        /// <summary>
        /// Writes an sh script that creates an empty file named after the marker in the test
        /// folder, so a test can tell from that file whether the script ran.
        /// </summary>
        private string Script(string marker) {
            string script = Path.Combine(_folder, marker + ".sh");
            File.WriteAllText(script, "#!/bin/sh\ntouch '" + Path.Combine(_folder, marker) + "'\n");
            // Waits for chmod to finish so the script is executable before any Run can start it.
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
            return script;
        }

        [Fact]
        public void UninstallsAnInstallerProductByName() {
            // The name matches in spite of case: "widget suite" removes the "Widget Suite" line
            // and leaves only the Other line.
            Assert.Equal(0, Run("-n \"widget suite\"", out string output));
            Assert.Contains("Success!", output);
            Assert.Equal(Other + " Other Thing\n", File.ReadAllText(_products));
        }

        [Fact]
        public void RunsTheRegistryUninstallStringWhenNoProductHasTheName() {
            // No product is named Demo App, so the registry entry is used; its MsiExec /X command
            // for Other leaves only the Widget line.
            AddUninstallEntry("Demo App", "MsiExec.exe /X" + Other);
            Assert.Equal(0, Run("-n \"Demo App\"", out string output));
            Assert.Contains("Success!", output);
            Assert.Equal(Widget + " Widget Suite\n", File.ReadAllText(_products));
            // A quoted program followed by its arguments.
            AddUninstallEntry("Quoted App", "\"" + Script("quoted-ran") + "\" /S");
            // This call replaces the Demo App entry; the marker file shows that the quoted path
            // was started as the program.
            Assert.Equal(0, Run("-n \"Quoted App\"", out output));
            Assert.True(File.Exists(Path.Combine(_folder, "quoted-ran")), output);
        }

        [Fact]
        public void RunsTheFallbackCommandWhenNothingIsFound() {
            string script = Script("fallback-ran");
            // -u gives a command for the case where neither a product nor a registry entry carries
            // the name.
            Assert.Equal(0, Run("-n Nothing -u \"" + script + "\"", out string output));
            Assert.True(File.Exists(Path.Combine(_folder, "fallback-ran")), output);
        }

        [Fact]
        public void FailsWhenNothingIsFoundOrNoNameIsGiven() {
            // With no match and no -u, the exit code is 1.
            Assert.Equal(1, Run("-n Nothing", out string output));
            Assert.Contains("Process failed!", output);
            // -u without -n also fails, and the fallback script is never started.
            Assert.Equal(1, Run("-u \"" + Script("not-run") + "\"", out output));
            Assert.False(File.Exists(Path.Combine(_folder, "not-run")));
        }
    }
}
