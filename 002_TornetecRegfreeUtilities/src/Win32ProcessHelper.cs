/*
 * Finds the processes that hold a file open, through a Restart Manager session that has the file
 * registered as its only resource.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

namespace Tornetec.Regfree.Utilities
{
    internal static class Win32ProcessHelper
    {
        /// <summary>
        /// Returns the running processes that use the file; a process that has ended meanwhile is
        /// left out. Restart Manager errors are thrown as <see cref="Win32Exception" />.
        /// </summary>
        public static List<Process> WhoIsLocking(string path)
        {
            var processes = new List<Process>();
            uint sessionHandle;
            var sessionKey = new StringBuilder(NativeMethods.CCH_RM_SESSION_KEY + 1);

            int result = NativeMethods.RmStartSession(out sessionHandle, 0, sessionKey);
            if (result != 0)
            {
                throw new Win32Exception(result);
            }

            try
            {
                uint processInfoNeeded;
                uint processInfo = 0;
                uint rebootReasons = 0;

                result = NativeMethods.RmRegisterResources(sessionHandle, 1, new[] { path }, 0, null, 0, null);
                if (result != 0)
                {
                    throw new Win32Exception(result);
                }

                result = NativeMethods.RmGetList(sessionHandle, out processInfoNeeded, ref processInfo, null, ref rebootReasons);
                if (result == NativeMethods.ERROR_MORE_DATA)
                {
                    var affectedApplications = new NativeMethods.RM_PROCESS_INFO[processInfoNeeded];
                    processInfo = processInfoNeeded;
                    result = NativeMethods.RmGetList(sessionHandle, out processInfoNeeded, ref processInfo, affectedApplications, ref rebootReasons);
                    if (result == 0)
                    {
                        for (var i = 0; i < processInfo; i++)
                        {
                            try
                            {
                                processes.Add(Process.GetProcessById(affectedApplications[i].Process.dwProcessId));
                            }
                            catch (ArgumentException)
                            {
                                // the process is no longer running
                            }
                        }
                    }
                }

                if (result != 0)
                {
                    throw new Win32Exception(result);
                }
            }
            finally
            {
                NativeMethods.RmEndSession(sessionHandle);
            }

            return processes;
        }
    }
}
