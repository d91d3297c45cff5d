/*
 * Controls the firmware application process named by Firmware_App_Name. It checks whether the
 * process is running by looking it up by name in a Toolhelp process snapshot through
 * Process.GetProcess. It launches executables through the native CreateProcess and terminates the
 * firmware by PID. Version text comes from a ConfigurationReader that is created on first use and
 * kept in a static field.
 */
using System;
using System.Runtime.InteropServices;
using Velbero.FT.Manager.Configuration;
using System.Diagnostics;
using System.Threading;

namespace Velbero.FT.Manager
{
    public class Firmware
    {
        #region SDK Imports

        [DllImport("coredll.dll", EntryPoint="CreateProcess", SetLastError=true)]
        private static extern bool CreateProcess(string lpApplicationName, string lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, int bInheritHandles, int dwCreationFlags, IntPtr lpEnvironment, IntPtr lpCurrentDirectory, IntPtr lpStartupInfo, Firmware.ProcessInfo pi); 
	
        [DllImport("coredll.dll", EntryPoint="CloseHandle", SetLastError=true)]
        private static extern int CloseHandle(IntPtr h);
        #endregion

        public const string Firmware_App_Name = "Velbero.FT.exe";

        private static ConfigurationReader mReader;
        

        /// <summary>
        /// Sequential layout lets the marshaller fill the fields in the native PROCESS_INFORMATION
        /// order: process handle, thread handle, process id and thread id.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private sealed class ProcessInfo
        {
            public IntPtr hProcess = IntPtr.Zero;
            public IntPtr hThread = IntPtr.Zero;
            public int dwProcessID = 0;
            public int dwThreadID = 0;
        } 
	
        /// <summary>
        /// GetProcess throws when no snapshot can be created, so this property can throw instead of
        /// returning false.
        /// </summary>
        public static bool IsFirmwareRunning
        {
            get 
            {
                Process process = Process.GetProcess(Firmware.Firmware_App_Name);
                if (process == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public static string FirmwareVersionInfo
        {
            get
            {
                // The reader is created on the first access and reused on every later call.
                if (mReader == null)
                {
                    mReader = new ConfigurationReader();
                }

                return mReader.VersionInfo;
            }
        }

        public static void StartApplication(string executable, string arguments)
        {
            ProcessInfo pi = new ProcessInfo();
            // No inheritance, creation flags, environment, directory or startup info are passed.
            // The process handle is closed at once, so no handle to the new process is kept.
            CreateProcess(executable, arguments, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, pi);
            CloseHandle(pi.hProcess);
        }
        public static void KillProcess()
        {
            Process process = Process.GetProcess(Firmware.Firmware_App_Name);
            if (process != null)
            {
                // Kill opens the process using the PID stored in Handle and calls TerminateProcess
                // on it. The 500 ms sleep then delays this method's return.
                process.Kill();
                Thread.Sleep(500);
            }
        }
    }
}
