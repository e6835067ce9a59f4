/*
 * Checks a version-specific update folder on a server for patch files and starts an external
 * installer for them. GetAvailableUpdates builds the folder URL from the running version and asks
 * UpdateManager for the admin and client index lists. It parses each line into a PatchFile and
 * chains the patches that lead upward from the current version. The chain and URL live in static
 * fields that InstallAllUpdates reads later, so a check should come first; if nothing is stored
 * yet, installing runs one check itself. Failures are logged or swallowed and reported as false
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace RDMSSystemEngine.Classes
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    using log4net;

    /// <summary>
    /// The update
    /// </summary>
    public static class Update
    {
        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The url.
        /// </summary>
        private static string url;

        /// <summary>
        /// The _app type.
        /// </summary>
        private static bool _appType;

        /// <summary>
        /// The available updates.
        /// </summary>
        private static List<PatchFile> AvailableUpdates = new List<PatchFile>();

        #region Windows API
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(String lpszUsername, String lpszDomain, String lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        private static int LOGON32_LOGON_INTERACTIVE = 2;

        private static int LOGON32_LOGON_NETWORK = 3;

        private static int LOGON32_LOGON_BATCH = 4;

        private static int LOGON32_LOGON_SERVICE = 5;

        private static int LOGON32_LOGON_UNLOCK = 7;

        private static int LOGON32_LOGON_NETWORK_CLEARTEXT = 8; // Win2K or higher

        private static int LOGON32_LOGON_NEW_CREDENTIALS = 9; // Win2K or higher

        private static int LOGON32_PROVIDER_DEFAULT = 0;

        private static int LOGON32_PROVIDER_WINNT35 = 1;

        private static int LOGON32_PROVIDER_WINNT40 = 2;

        private static int LOGON32_PROVIDER_WINNT50 = 3; 
        #endregion

        #region Properties
        /// <summary>
        /// Gets the current version.
        /// </summary>
        private static Version CurrentVersion
        {
            get
            {
                return Global.Version;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is admin app.
        /// </summary>
        public static bool IsAdminApp
        {
            get
            {
                return _appType;
            }
        } 
        #endregion

        /// <summary>
        /// The update available.
        /// </summary>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public static bool UpdateAvailable()
        {
            try
            {
                // Any exception escaping the check becomes "no update", so callers of this method
                // never see it.
                return GetAvailableUpdates();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The get available updates.
        /// </summary>
        /// <returns>
        /// The System.Bool.
        /// </returns>
        private static bool GetAvailableUpdates()
        {
            bool result = false;
            var foundPatches = new List<PatchFile>();
            url = string.Format("updates.example/ProductLite/Updates/V{0}/V{0}-{1}", CurrentVersion.Major, CurrentVersion.Minor);

            // With a single argument the overload without useHttps is chosen, so the address is
            // plain http and the certificate policy is left unchanged.
            var httpCall = new UpdateManager(url);
            // Cleared on every check so results from an earlier call are not kept. Both list reads
            // below append to this same list.
            AvailableUpdates = new List<PatchFile>();

            try
            {
                foundPatches = new List<PatchFile>();
                // The admin list is read before the client list, so admin patches come first in
                // the installer arguments. The result flag is shared, but the return value below
                // depends only on whether anything was appended.
                GetUpdateFileList(ref result, ref foundPatches, httpCall, true);

                foundPatches = new List<PatchFile>();
                GetUpdateFileList(ref result, ref foundPatches, httpCall, false);

                if (AvailableUpdates.Any())
                {
                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                log.Error(exception);
                return false;
            }
        }

        /// <summary>
        /// The get update file list.
        /// </summary>
        /// <param name="result">
        /// The result.
        /// </param>
        /// <param name="foundPatches">
        /// The found patches.
        /// </param>
        /// <param name="httpCall">
        /// The http Call.
        /// </param>
        /// <param name="adminApp">
        /// The admin app.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        private static bool GetUpdateFileList(ref bool result, ref List<PatchFile> foundPatches, UpdateManager httpCall, bool adminApp)
        {
            // An empty list comes back when the index can't be downloaded, which leads to false
            // below.
            var patchFileList = httpCall.GetPatchFileList(adminApp);
            log.Info("Checking updates...");
            foreach (var line in patchFileList)
            {
                try
                {
                    // Lines that don't parse, blank ones included, are logged and skipped, so one
                    // bad entry doesn't hide the others.
                    var patchFile = new PatchFile(line);
                    foundPatches.Add(patchFile);
                    log.Info("Update found:" + patchFile.ServerFile.Name);
                }
                catch (Exception exception)
                {
                    log.Error(exception);
                }
            }

            if (foundPatches.Any())
            {
                {
                    // A chain must start at exactly the running version. Version equality compares
                    // every component, so a patch named from 1.2 does not match a running 1.2.0.
                    if (foundPatches.Any(p => p.oldVersion == CurrentVersion))
                    {
                        var ordered = new List<PatchFile>();
                        OrderPatches(ref foundPatches, CurrentVersion, ref ordered);
                        if (ordered.Any())
                        {
                            // Appending rather than replacing lets the client chain follow the
                            // admin chain in the same list.
                            AvailableUpdates.AddRange(ordered);
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The order patches.
        /// </summary>
        /// <param name="initial">
        /// The initial.
        /// </param>
        /// <param name="startFrom">
        /// The start from.
        /// </param>
        /// <param name="ordered">
        /// The ordered.
        /// </param>
        private static void OrderPatches(ref List<PatchFile> initial, Version startFrom, ref List<PatchFile> ordered)
        {
            // Recursion follows version links. With current 1.0 and patches 1.0 to 1.1, 1.1 to 1.2
            // and 1.3 to 1.4, the result is the first two; 1.3 to 1.4 is dropped because nothing
            // reaches 1.3. If several patches start at one version, the first in list order wins.
            // It stops only when no patch starts at the reached version, so the list must not link
            // back to an earlier version.
            PatchFile toAdd = initial.FirstOrDefault(p => p.oldVersion == startFrom);
            if (toAdd != null)
            {
                ordered.Add(toAdd);
                OrderPatches(ref initial, toAdd.newVersion, ref ordered);
            }
        }

        /// <summary>
        /// The install all updates.
        /// </summary>
        /// <param name="firstTry">
        /// The first try.
        /// </param>
        /// <returns>
        /// The System.Bool.
        /// </returns>
        public static bool InstallAllUpdates(bool firstTry = true)
        {
            bool result;
            try
            {
                if (AvailableUpdates.Any())
                {
                    // The arguments are the admin flag as True or False, the quoted base URL, then
                    // each patch name exactly as listed in the index, quoted and in chain order,
                    // such as False "…/V2/V2-3" "a-1.0-1.1.msp". The installer is looked up in the
                    // current working directory. True here only means it started, since this call
                    // does not wait.
                    result = RunExternalProcess(Directory.GetCurrentDirectory() + "\\UpdateInstaller.exe", IsAdminApp + " \"" + url + "\" " + string.Join(" ", AvailableUpdates.Select(p => "\"" + p.fileName + "\"").ToArray()), false);
                }
                else
                {
                    // Retries only once: the recursive call passes false, so an empty second check
                    // ends here instead of looping.
                    if (firstTry)
                    {
                        GetAvailableUpdates();
                        return InstallAllUpdates(false);
                    }

                    // Nothing to install counts as success.
                    result = true;
                }
            }
            catch (Exception exception)
            {
                log.Error(exception);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// The run external process.
        /// </summary>
        /// <param name="processName">
        /// The process name.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        /// <param name="waitForExit">
        /// The wait for exit.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        private static bool RunExternalProcess(string processName, string arguments, bool waitForExit = true)
        {
            try
            {
                var process = new Process
                              {
                                  StartInfo =
                                  new ProcessStartInfo
                                  {
                                      UseShellExecute = false,
                                      CreateNoWindow = false,
                                      RedirectStandardError = false,
                                      RedirectStandardOutput = false,
                                      ErrorDialog = false,
                                      FileName = processName, 
                                      Arguments = arguments
                                  }
                              };
                
                // Any failure to start, such as a missing executable, returns false through the
                // catch below.
                process.Start();
                if (waitForExit)
                {
                    process.WaitForExit();
                }

                // Dispose releases only this handle; the started process keeps running.
                process.Dispose();

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
