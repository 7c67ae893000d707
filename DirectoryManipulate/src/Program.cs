namespace DirectoryManipulate {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;

    /// <summary>
    ///     Main program class of Directory Manipulate.
    /// </summary>
    internal class Program {
        /// <summary>
        ///     Main entry point.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        /// <returns>Return a <see cref="ReturnCode"/>.</returns>
        private static int Main(string[] args) {
            // NotExecuted is only the initial value: the try block sets Success and its catch
            // Failed.
            int rc = (int)ReturnCode.NotExecuted;

            // Display the command line arguments:
            Console.WriteLine("args:");
            for(int i = 0; i < args.Count(); i++) {
                Console.WriteLine("[" + i.ToString() + "] \"" + args[i] + "\"");
            }

            // Split a new line.
            Console.Write("\n");

            try {
                // Attempt the action assigned to arguments.
                DirectoryManipulateCommands command = DirectoryManipulateCommands.NoCommand;

                try {
                    // With no arguments, args[0] throws IndexOutOfRangeException here, and the
                    // catch then reads args[0] again. That second throw goes to the outer handler,
                    // so the tool still returns Failed. Enum.Parse is case-sensitive and also
                    // accepts numeric strings, so "0" through "4" select a command; other numbers
                    // are refused like unknown names.
                    command = (DirectoryManipulateCommands)Enum.Parse(typeof(DirectoryManipulateCommands), args[0]);
                    if(!Enum.IsDefined(typeof(DirectoryManipulateCommands), command)) {
                        throw new ArgumentException(args[0]);
                    }
                } catch(Exception) {
                    // Probalby not an acceptable action.

                    string possibilities = "";

                    foreach(string name in Enum.GetNames(typeof(DirectoryManipulateCommands))) {
                        possibilities = possibilities + "- " + name + "\n";
                    }

                    // Listing every enum name, NoCommand included, gives the user the full set of
                    // valid actions in the exception message that the outer handler prints.
                    throw new ArgumentException("Action command \"" + args[0] +
                        " \" is not valid!\nValid commands:\n" + possibilities);
                }

                // Perform action and return success.
                switch(command) {
                case DirectoryManipulateCommands.NoCommand:
                    Console.WriteLine("No action!");

                    break;
                case DirectoryManipulateCommands.InheritSecurityAttributesToChildren:
                    InheritSecurityAttributesToChildren(args);

                    break;
                case DirectoryManipulateCommands.ShallowCopy:
                    ShallowCopy(args);

                    break;
                case DirectoryManipulateCommands.DeleteDirectories:
                    DeleteDirectories(args);

                    break;
                case DirectoryManipulateCommands.DeleteFiles:
                    DeleteFiles(args);

                    break;
                }

                Console.WriteLine("Success!");
                // This is also reached for NoCommand, so an explicit "NoCommand" argument exits
                // with 0.
                rc = (int)ReturnCode.Success;
            } catch(Exception ex) {
                Console.WriteLine("\nEXCEPTION!\n" + ex.Message);
                // Every failure maps to a single code, and only the exception message is shown,
                // not the exception type or stack trace.
                rc = (int)ReturnCode.Failed;
            }

            return rc;
        }

        /// <summary>
        ///     Make every file in the given directories inherit its security
        /// attributes from its parent folder.
        /// </summary>
        /// <param name="args">Commands arguments list.</param>
        private static void InheritSecurityAttributesToChildren(string[] args) {
            // Only the first directory is checked before work starts. A later missing directory
            // fails inside getAllFiles after earlier directories have already been changed.
            if(!Directory.Exists(args[1])) {
                throw new DirectoryNotFoundException("Source directory \"" +
                    args[1] + "\" could not be found!");
            }

            // The loop starts at 1 because args[0] is the command name.
            for(int i = 1; i < args.Count(); i++) {
                Console.WriteLine("Processign directory \"" + args[i] + "\"...");

                // Any failure while reading or writing an ACL stops the whole run. Files already
                // processed keep their new permissions.
                foreach(string file in getAllFiles(args[i])) {
                    Console.WriteLine("Processing \"{0}\"", Path.GetFileName(file));

                    FileInfo fileInfo = new FileInfo(file);

                    // Get the file's ACL.
                    FileSecurity acl = fileInfo.GetAccessControl();

                    // Enable inheritance from the parent folder.
                    acl.SetAccessRuleProtection(false, false);

                    // Explicit rules only (true, false), so inherited entries are left in place.
                    // The SetAccessRuleProtection call above must come first so that removing the
                    // explicit rules leaves the file with the parent's rules rather than an empty
                    // list.
                    AuthorizationRuleCollection rules = acl.GetAccessRules(true, false, typeof(NTAccount));

                    // Remove every rule, leaving only the one inherited from the parent folder.
                    foreach (FileSystemAccessRule rule in rules) {
                        acl.RemoveAccessRule(rule);
                    }

                    // Set the updated permissions.
                    fileInfo.SetAccessControl(acl);
                }
            }

            Console.WriteLine("Security inheritance complete!");
        }

        /// <summary>
        ///     Retrieve all the files of a directory and its sub-directories.
        /// </summary>
        /// <param name="currentDirectory">Directory path to gather files from.</param>
        /// <returns>Returns the files gathered from all the sub-directories.</returns>
        private static string[] getAllFiles(string currentDirectory) {
            // Files of the current directory come before the files of its subdirectories, depth
            // first. Every path is collected before processing starts, so an error anywhere in the
            // tree aborts before any file is changed.
            List<string> ret = new List<string>();

            foreach (string file in Directory.GetFiles(currentDirectory)) {
                ret.Add(file);
            }

            foreach (string dir in Directory.GetDirectories(currentDirectory)) {
                ret.AddRange(getAllFiles(dir));
            }

            return ret.ToArray();
        }

        /// <summary>
        ///     Copy all the files at on directorym to another, the sub-directories
        /// are NOT copied.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        private static void ShallowCopy(string[] args) {
            if(!Directory.Exists(args[1])) {
                throw new DirectoryNotFoundException("Source directory \"" +
                    args[1] + "\" could not be found!");
            }

            // CreateDirectory also creates any missing parent directories of the destination.
            if(!Directory.Exists(args[2])) {
                Console.WriteLine("Creating destination directory \"{0}\".", args[2]);

                Directory.CreateDirectory(args[2]);
            }

            // An empty source directory prints nothing and still counts as success. The
            // destination may already have been created at this point.
            if(Directory.GetFiles(args[1]).Count() > 0) {
                Console.WriteLine("Copying files...");

                foreach(string file in Directory.GetFiles(args[1])) {
                    Console.WriteLine("- " + Path.GetFileName(file));

                    // The final true overwrites files of the same name in the destination. Files
                    // already in the destination that are absent from the source are left
                    // untouched.
                    File.Copy(file, Path.Combine(args[2],
                        Path.GetFileName(file)), true);
                }

                Console.WriteLine("Copying complete!");
            }
        }

        /// <summary>
        ///     Delete one or more directories from the file system.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        private static void DeleteDirectories(string[] args) {
            for(int i = 1; i < args.Count(); i++) {
                // Missing paths are skipped silently, so deleting something that does not exist
                // still succeeds.
                if(Directory.Exists(args[i])) {
                    Console.WriteLine("Removing directory \"" + args[i] + " \".");
                    // The recursive delete removes all contents. A read-only file inside the tree
                    // makes it throw, which stops the remaining arguments.
                    Directory.Delete(args[i], true);
                }
            }
        }

        /// <summary>
        ///     Delete one or more files from the file system.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        private static void DeleteFiles(string[] args) {
            for(int i = 1; i < args.Count(); i++) {
                // As with directories, a missing file is not an error. A path that names a
                // directory fails File.Exists and is skipped.
                if(File.Exists(args[i])) {
                    Console.WriteLine("Removing file \"" + Path.GetFileName(args[i]) + " \".");
                    File.Delete(args[i]);
                }
            }
        }

        /// <summary>
        ///     Possible directory manipultion actions.
        /// </summary>
        public enum DirectoryManipulateCommands {
            /// <summary>
            ///     No command, user is probably asking for help.
            /// </summary>
            NoCommand = 0,

            /// <summary>
            ///     Make the files of one or more directories inherit their
            /// security attributes from their parent folders.
            /// </summary>
            InheritSecurityAttributesToChildren,

            /// <summary>
            ///     Copy the files of a directory to another, sub-directories
            /// are NOT copied.
            /// </summary>
            ShallowCopy,

            /// <summary>
            ///     Remove directories from the file system.
            /// </summary>
            DeleteDirectories,

            /// <summary>
            ///     Remove files from the file system.
            /// </summary>
            DeleteFiles
        }

        /// <summary>
        ///     Possible code return values for the main function.
        /// </summary>
        public enum ReturnCode {
            /// <summary>
            ///     Outmost normal code, means that all went as planed.
            /// </summary>
            Success = 0,

            /// <summary>
            ///     Action was not executed. Probably not an acceptable action given.
            /// </summary>
            NotExecuted = 100,

            /// <summary>
            ///     Failed to execute, an exception occured.
            /// </summary>
            Failed = 1
        }
    }
}
