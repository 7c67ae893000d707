using System;
using FetchFolderDirectories;
using Microsoft.Deployment.WindowsInstaller;

namespace FetchFolderDirectoriesExample {
    /// <summary>
    /// Does Windows Installer's part for the custom action: makes a Session from a handle, runs
    /// the action and reads the property back.
    /// </summary>
    internal static class Program {
        private static void Main() {
            using(Session session = Session.FromHandle((IntPtr)1, false)) {
                ActionResult result = CustomActions.Directory_TemporaryFolder(session);
                Console.WriteLine("ActionResult: " + result);
                Console.WriteLine("Directory_TemporaryFolder: " + session["Directory_TemporaryFolder"]);
            }
        }
    }
}
