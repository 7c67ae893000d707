/*
 * Windows Installer custom action that reads the process's temp environment variable into an
 * installer session property of the same name as the action.
 */
using System;
using System.Security.Principal;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;

namespace FetchFolderDirectories
{
    public class CustomActions
    {
        [CustomAction]
        public static ActionResult Directory_TemporaryFolder(Session session)
        {
            // The value comes from this process's environment, so it depends on the account and
            // context the action runs under.
            session["Directory_TemporaryFolder"] = Environment.GetEnvironmentVariable("temp");
            return ActionResult.Success;
        }
    }
}
