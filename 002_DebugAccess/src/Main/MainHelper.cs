/*
 * Keeps this program's settings under one key in HKLM and reads and writes them there. It stores
 * the current process id, reads the IP address for the configured connection type, and reads the
 * auto-connect and auto-reboot flags. A named mutex stops a second instance from starting. The
 * Connection value decides both which IP value is read and whether the WiFi radio is switched on.
 * Registry reads fall back to an empty string or false when the key or value is missing.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Main
{
    public static class MainHelper
    {
        /// <summary>
        /// Registry key definations
        /// </summary>
        private const string REG_CLIENT_FOLDER = "SOFTWARE\\Renvanor\\EvneRio\\";
        private const string REG_ID = "ID";
        private const string REG_AUTO_CONNECT = "AutoConnect";
        private const string REG_AUTO_REBOOT = "AutoReboot";
        private const string REG_IPWLAN = "IpAddressWLAN";
        private const string REG_IPUSB = "IpAddressUSB";
        private const string REG_CONNECTION = "Connection";

        /// <summary>
        /// Connection value of the WLAN connection
        /// </summary>
        private const int CONNECTION_WLAN = 1;

        /// <summary>
        /// Mutex error define
        /// </summary>
        private const int ERROR_ALREADY_EXISTS = 183;

        /// <summary>
        /// Saves the current process id to registry.
        /// </summary>
        internal static void SaveProcessId()
        {
            Process p = System.Diagnostics.Process.GetCurrentProcess();

            // CreateSubKey opens the key for writing and creates it if it does not exist yet, so
            // this works on first run but needs write access to HKLM.
            using (RegistryKey path = Registry.LocalMachine.CreateSubKey(REG_CLIENT_FOLDER))
            {
                path.SetValue(REG_ID, p.Id.ToString(), RegistryValueKind.String);
                // Flush commits the value at once, so a process that reads the id later sees it
                // without waiting for the key to close.
                path.Flush();
            }
        }

        /// <summary>
        /// Check that if application is already running.
        /// </summary>
        /// <returns></returns>
        internal static IntPtr IsInstanceRunning()
        {
            // The mutex is named and created owned, so every process asking for this name shares
            // one kernel object.
            IntPtr handle = NativeMethods.CreateMutex(IntPtr.Zero, true, "RPMServices_124f3548-1a9c-4917-bc45-d500d7528402");
            if (handle == IntPtr.Zero)
            {
                throw new ApplicationException("Unable to start RPMServices. For possible solution, please try to reboot the device");
            }
            else if (Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS)
            {
                // When the name already exists, CreateMutex still returns a handle but sets last
                // error 183; returning IntPtr.Zero tells the caller another instance runs.
                return IntPtr.Zero; // Already exists
            }

            // Only the first instance gets here, and the mutex lives while this handle stays open,
            // so the caller must keep it for the process lifetime.
            return handle;
        }

        /// <summary>
        /// Gets Ipaddress from registry
        /// </summary>
        /// <returns></returns>
        internal static string GetIPAddress()
        {
            string ipAddress = "";

            try
            {
                // GetConnection returns an empty string on failure, and int.Parse then throws
                // inside this try, so the result stays empty. For example, Connection "1" reads
                // IpAddressWLAN, while "2" reads IpAddressUSB.
                if (int.Parse(GetConnection()) == CONNECTION_WLAN)
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_CLIENT_FOLDER))
                    {
                        // A missing key gives null from OpenSubKey and a missing value gives null
                        // from GetValue; either throws here and is caught.
                        ipAddress = key.GetValue(REG_IPWLAN).ToString();
                    }
                }
                else
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_CLIENT_FOLDER))
                    {
                        ipAddress = key.GetValue(REG_IPUSB).ToString();
                    }
                }
            }
            catch
            {
                // Ignore error
            }

            return ipAddress;
        }

        /// <summary>
        /// Gets autoconnect from registry
        /// </summary>
        /// <returns></returns>
        internal static bool GetAutoConnect()
        {
            string autoConnect = string.Empty;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_CLIENT_FOLDER))
                {
                    autoConnect = key.GetValue(REG_AUTO_CONNECT).ToString();
                }
            }
            catch
            {
                // Ignore error
            }

            // bool.Parse accepts only "True" or "False" in any case; other text such as "1" throws
            // FormatException outside the try and reaches the caller.
            if (!string.IsNullOrEmpty(autoConnect) && bool.Parse(autoConnect))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the connection from registry.
        /// </summary>
        /// <returns></returns>
        private static string GetConnection()
        {
            string connection = "";

            try
            {
                // Shared by GetIPAddress and EnableWiFi, both of which parse this string as an
                // int.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_CLIENT_FOLDER))
                {
                    connection = key.GetValue(REG_CONNECTION).ToString();
                }
            }
            catch
            {
                // Ignore error
            }

            return connection;
        }

        /// <summary>
        /// Enables the WiFi.
        /// </summary>
        internal static void EnableWiFi()
        {
            // Enable WiFi device from registry
            try
            {
                // An unreadable or non-WLAN connection leaves the radio as it is.
                if (int.Parse(GetConnection()) == CONNECTION_WLAN)
                {
                    using (RadioDeviceManager deviceManager = new RadioDeviceManager())
                    {
                        RadioDevice wifi = deviceManager.WiFiDevice;
                        // A device with no WiFi radio skips the state change without error.
                        if (wifi != null)
                        {
                            wifi.ChangeState(true);
                        }
                    }
                }
            }
            catch
            {
                // Ignore error
            }
        }

        /// <summary>
        /// Gets auto reboot from registry
        /// </summary>
        /// <returns></returns>
        internal static bool GetAutoReboot()
        {
            string autoReboot = string.Empty;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_CLIENT_FOLDER))
                {
                    autoReboot = key.GetValue(REG_AUTO_REBOOT).ToString();
                }
            }
            catch
            {
                // Ignore error
            }

            // Same parsing rule as GetAutoConnect: missing value gives false, unparsable text
            // throws.
            if (!string.IsNullOrEmpty(autoReboot) && bool.Parse(autoReboot))
            {
                return true;
            }

            return false;
        }
    }
}
