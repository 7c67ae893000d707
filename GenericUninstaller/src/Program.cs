using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.Security.Principal;
using System.Diagnostics;

public enum SystemError : int
{
    /// <summary>
    /// ERROR_SUCCESS
    /// </summary>
    ERROR_SUCCESS = 0,

    /// <summary>
    /// ERROR_INVALID_FUNCTION
    /// </summary>
    ERROR_INVALID_FUNCTION = 1,

    /// <summary>
    /// ERROR_NOT_ENOUGH_MEMORY
    /// </summary>
    ERROR_NOT_ENOUGH_MEMORY = 8,

    /// <summary>
    /// ERROR_INVALID_PARAMETER
    /// </summary>
    ERROR_INVALID_PARAMETER = 87,

    /// <summary>
    /// ERROR_NO_MORE_ITEMS
    /// </summary>
    ERROR_NO_MORE_ITEMS = 259,

    /// <summary>
    /// ERROR_BAD_CONFIGURATION
    /// </summary>
    ERROR_BAD_CONFIGURATION = 1610
}

enum MsiInstallLevel : int
{
    Default = 0,
    Minimum = 1,
    Maximum = 0xffff
}
enum MsiInstallState
{
    NotUsed = -7,  // component disabled
    BadConfig = -6,  // configuration data corrupt
    Incomplete = -5,  // installation suspended or in progress
    SourceAbsent = -4,  // run from source, source is unavailable
    MoreData = -3,  // return buffer overflow
    InvalidArg = -2,  // invalid function argument
    Unknown = -1,  // unrecognized product or feature
    Broken = 0,  // broken
    Advertised = 1,  // advertised feature
    /// <summary>
    /// Removed shares the value 1 with Advertised.
    /// </summary>
    Removed = 1,  // component being removed (action state, not settable)
    Absent = 2,  // uninstalled (or action state absent but clients remain)
    Local = 3,  // installed on local drive
    Source = 4,  // run from source, CD or net
    Default = 5,  // use default, local or source
}

public enum GenericUninstallerCommands
{
    NoCommand = 0,
    Uninstall = 1
}

public enum ReturnCode
{
    Success = 0,
    NotExecuted = 100,
    Failed = 1
}

namespace GenericUninstaller
{
    class Program
    {
        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int MsiEnumProducts(int iProductIndex, StringBuilder lpProductBuf);
        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int MsiGetProductInfo(string product, string property, StringBuilder valueBuf, ref int cchValueBuf);
        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int MsiConfigureProduct(string product, MsiInstallLevel installLevel, MsiInstallState state);

        static int Main(string[] args)
        {
            bool res = false;
            // NotExecuted is only the initial value, since both the try and the catch overwrite
            // it. The process therefore exits with 0 on success and 1 on any failure or exception.
            int code = (int)ReturnCode.NotExecuted;

            Console.WriteLine("args:");
            for (int i = 0; i < args.Count(); i++)
            {
                Console.WriteLine( "["+i+ "] \"" + args[i] + "\"");
            }
            Console.Write("\n");

            try
            {
                res = Uninstall(args);
                if (res == true)
                {
                    Console.WriteLine("Success!");
                    code = (int)ReturnCode.Success;
                }
                else
                {
                    Console.WriteLine("Process failed!");
                    code = (int)ReturnCode.Failed;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("\nEXCEPTION!\n" + e.Message);
                code = (int)ReturnCode.Failed;
            }
            return code;
        }

        private static bool Uninstall(string[] args)
        {
            string product = null, uninstallString = null;
            for (int i = 0; i < args.Count(); i++)
            {
                // An option given as the last argument takes no value. The index is advanced past
                // each value, so a value equal to "-u" is then also read as an option.
                if (args[i].CompareTo("-n") == 0)
                {
                    if (++i < args.Count())
                    {
                        product = args[i];
                    }
                }
                if (i < args.Count() && args[i].CompareTo("-u") == 0)
                {
                    if (++i < args.Count())
                    {
                        uninstallString = args[i];
                    }
                }
            }
            // A missing -n leaves product null, and UninstallProduct then returns false without
            // trying the -u command.
            return UninstallProduct(product, uninstallString); 
        }

        /// <summary>
        /// A UninstallString may start similar to 
        /// "MsiExec.exe /X{D913C282-AA3C-4222-99CD-54D09E6EC06E}" 
        /// cmdpromt.exe would do weird thing with this format. Thus
        /// we split and handle the two parts separately.
        /// From MSDN
        /// "To ensure the correct behavior when this value is passed to CreateProcess, 
        /// you should surround the executable name (including the path) by quotation marks 
        /// and follow it with a space before the first argument."  
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public static bool ProcessCommand(string command)
        {
            bool res = false;
            Process process = new Process();

            try
            {
                // Arguments become everything after "MsiExec.exe", so an UninstallString such as
                // "MsiExec.exe /X{GUID} /qn" yields "/X{GUID} /qn". The match is case-sensitive.
                // A quoted executable is split from the arguments that follow it.
                if (command.StartsWith("MsiExec.exe"))
                {
                    process.StartInfo.WorkingDirectory = System.Environment.SystemDirectory;
                    process.StartInfo.FileName = "MsiExec.exe";
                    process.StartInfo.Arguments = command.Substring("MsiExec.exe".Length).Trim();
                }
                else if (command.StartsWith("\"") && command.IndexOf('"', 1) > 0)
                {
                    int quoteEnd = command.IndexOf('"', 1);
                    process.StartInfo.FileName = command.Substring(1, quoteEnd - 1);
                    process.StartInfo.Arguments = command.Substring(quoteEnd + 1).Trim();
                }
                else
                {
                    process.StartInfo.FileName = command;
                }
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.CreateNoWindow = true;
                // With UseShellExecute set, the "runas" verb requests elevation.
                process.StartInfo.Verb = "runas";

                res = process.Start();
                if (res)
                {
                    // The wait is capped at 60 seconds. A timeout returns false, but the process
                    // keeps running after Close.
                    res = process.WaitForExit(60000);
                }
                process.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return res;
        }

        private static bool UninstallProduct(string name, string uninstallFilename)
        {
            int iIndex = 0;
            int nLength = 1024;
            string sName;
            string sDisplayName;
            string sUninstallString;
            StringBuilder sbUCode = new StringBuilder(39);
            StringBuilder sbPName = new StringBuilder(nLength);
            bool foundProduct = false;
            bool res = false;

            if (string.IsNullOrEmpty(name))
            {
                return res;
            }

            // Each call fills sbUCode with one product code, a 38-character GUID in braces plus
            // the terminator, hence capacity 39. The loop ends only on ERROR_NO_MORE_ITEMS, so any
            // other error code keeps enumerating with the next index.
            while (MsiEnumProducts(iIndex++, sbUCode) != (int)SystemError.ERROR_NO_MORE_ITEMS)
            {
                // MsiGetProductInfo rewrites nLength with the length it returned, so it must be
                // reset to the buffer size before every call.
                nLength = 1024;
                // The return code is not checked; on failure sbPName keeps the previous product's
                // name, which can then be compared again.
                MsiGetProductInfo(sbUCode.ToString(), "ProductName", sbPName, ref nLength);
                sName = sbPName.ToString().ToUpper();
                if (sName.CompareTo(name.ToUpper()) == 0)
                {
                    foundProduct = true;
                    // Level Default with state Absent asks Windows Installer to remove the whole
                    // product. Only a zero result counts as success, and the loop stops after the
                    // first name match either way.
                    if (MsiConfigureProduct(sbUCode.ToString(), MsiInstallLevel.Default, MsiInstallState.Absent) == (int)SystemError.ERROR_SUCCESS)
                    {
                        res = true;
                    }
                    break;
                }
            }
            // The registry is searched only when no installer product matched the name, even if
            // that match failed to uninstall.
            if (!foundProduct)
            {
                List<string> keysSearch = new List<string>();
                keysSearch.Add(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
                // The WOW6432Node path holds the entries of 32-bit applications on 64-bit Windows.
                keysSearch.Add(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
                RegistryKey regKey = null;

                foreach (string pathKey in keysSearch)
                {
                    regKey = Registry.LocalMachine.OpenSubKey(pathKey);
                    if (regKey != null)
                    {
                        string[] regKeyNames = regKey.GetSubKeyNames();
                        foreach (string subkeyName in regKeyNames)
                        {
                            using (RegistryKey subKey = regKey.OpenSubKey(subkeyName))
                            {
                                // DisplayName may be missing or empty, and such entries are
                                // skipped.
                                sDisplayName = (string)subKey.GetValue("DisplayName");
                                if (!string.IsNullOrEmpty(sDisplayName))
                                {
                                    sName = sDisplayName.ToUpper();
                                    if (sName.CompareTo(name.ToUpper()) == 0)
                                    {
                                        sUninstallString = (string)subKey.GetValue("UninstallString");
                                        // A matching entry without an UninstallString does not
                                        // count as found, so the search goes on.
                                        if (!string.IsNullOrEmpty(sUninstallString))
                                        {
                                            foundProduct = true;
                                           
                                            if (ProcessCommand(sUninstallString))
                                            {
                                                res = true;
                                            }
                                            // This break leaves the current uninstall key's loop;
                                            // the one below stops the search of keysSearch.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        regKey.Close();
                    }
                    if (foundProduct)
                    {
                        break;
                    }
                }
            }
            // The command given with -u runs only when neither search found the product by name.
            if (!foundProduct && !string.IsNullOrEmpty(uninstallFilename))
            {
                res = ProcessCommand(uninstallFilename);
            }
            return res;
        }
    }
}
