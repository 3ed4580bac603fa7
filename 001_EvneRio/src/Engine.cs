using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.Reflection;
using System.Security.Cryptography;
using System.Collections;
using System.Resources;  // Use to add support for translations

namespace EvneRio
{
	/// <summary>
	/// Runs the client process and talks to it through shared memory. Also keeps settings, PIN hash
	/// and power timeouts in the registry. When a hook is given, process start and state queries go
	/// to the hook.
	/// </summary>
	public class Engine
	{
        private const int MEM_BUFFER_SIZE = 512;                                                    // PocketPC Shared Memory buffer size for status update messages
        private const string TAG_PROCESS_NAME = "\\RPMServices.exe";                                // Path + name of client service to start
        private const string TAG_CONNECT_REG_PATH = @"SOFTWARE\Renvanor\EvneRio\";				// For saving parameter states (on/off)
		private const string TAG_DTPT_REG_PATH = "Comm\\DTPT\\";                 				// Path to DTPT Registry key
        private const string TAG_DTPTSRV_REG_NAME = "DTPTSRV_ADDR";                                 // DTPT server address Registry key
        private const string TAG_STARTUP_FOLDER = "\\Windows\\StartUp\\EvneRio.lnk";          // Start Up Folder + shortcut
        private const string TAG_STARTUP_CMD = "\\Program Files\\Connect\\RPMServices.exe";         // Client service process start parameters
        private const string TAG_REG_TIMEOUTS_NAME = @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Control\Power\Timeouts";					// Full Registry path for power timeouts
        private const string TAG_CONNECT_REG_NAME = @"HKEY_LOCAL_MACHINE\SOFTWARE\Renvanor\EvneRio\";								// Full Registry path for Desktop connect(backlit)
		private const string TAG_REG_BACKLIGHT_NAME = @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Control\Power\State\BacklightOff";	// For backlight setting
        // Power timeout Registry keys to change    
        private string[] tagkeynames = new string[] {"ACSuspendTimeout", "BattSuspendTimeout",
                                                    "BattUserIdle", "ACUserIdle", 
													"ACToDoOnDeviceOff", "BattToDoOnDeviceOff" };

		private Hashtable currentTicks;

		private IEngineHook engineHook;
		private ResourceManager errResource;
		private string applicationPath;

		/// <summary>
		/// Constructor for IEngineHook wrapping (tests).
		/// </summary>
		/// <param name="engineHook">IEngineHook implementation to wrap.</param>
		public Engine(IEngineHook engineHook)
		{
			// errResource is not created here. The code that uses it runs only when engineHook is
			// null.
			this.engineHook = engineHook;
			this.applicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		public Engine()
		{
			errResource = new ResourceManager("EvneRio.Properties.Errors", this.GetType().Assembly);
			this.applicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		/// <summary>
		/// Start process handling communication.
		/// </summary>
		public void StartRPM()
		{
			if (engineHook != null)
			{
				engineHook.CallRPMStart();
			}
			else
			{
				bool process = false;
				ProcessStartInfo startInfo = new ProcessStartInfo();
				// GetDirectoryName returns no trailing separator, hence the leading backslash in
				// TAG_PROCESS_NAME.
				startInfo.FileName = this.applicationPath + TAG_PROCESS_NAME;
				Process myProcess = new Process();
				myProcess.StartInfo = startInfo;

				try
				{
					process = myProcess.Start();
				}
				catch (Exception ex)
				{
					MessageBox.Show(errResource.GetString("String_ProcessStart") + ex.Message,
						errResource.GetString("String_ErrorCaption"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning,
						MessageBoxDefaultButton.Button1);
				}

				if (process == true)
				{
					// The id is kept in the registry so GetRPMState can find the process after
					// this UI restarts.
					this.SaveSettings("ID", myProcess.Id.ToString());
				}
				myProcess.Dispose();
			}
		}

		/// <summary>
		/// Process exited?
		/// </summary>
		/// <returns>True if process is NOT running.</returns>
		public bool GetRPMState()
		{
			bool exited = false;

			if (engineHook != null)
			{
				// The hook's result is not used. This path returns false.
				engineHook.CallRPMGetState();
			}
			else
			{
				// A missing ID reads as "-1", and GetProcessById then throws. Any such failure,
				// including a bad parse, reports the process as exited.
				try
				{
					// Get previous process id from registry
					int id = int.Parse(this.ReadSettings("ID"));

					// Check whether it is running
					using (Process myProcess = Process.GetProcessById(id))
					{
						exited = myProcess.HasExited;
					}
				}
				catch
				{
					exited = true;
				}
			}

			return exited;
		}

		#region Shared Memory

		/// <summary>
		/// Get status message from client.
		/// </summary>
		/// <returns>Status message.</returns>
		public string GetMessage()
		{
			byte[] buf;
			// One 512-byte buffer per direction: "RPMtoUI" is read here and "UItoRPM" is written
			// by SetMessage.
			using (var mmf = new MemoryMappedFileStream("RPMtoUI",
						MEM_BUFFER_SIZE, MemoryProtection.PageReadWrite))
			{
				mmf.MapViewToProcessMemory(0, MEM_BUFFER_SIZE);
				buf = new byte[MEM_BUFFER_SIZE];
				mmf.Read(buf, 0, buf.Length);
				mmf.CloseMapHandle();
			}
			string obj = Encoding.ASCII.GetString(buf, 0, buf.Length);
			// The message ends at the first NUL. If the buffer holds none, IndexOf gives -1 and
			// Substring throws ArgumentOutOfRangeException.
			obj = obj.Substring(0, obj.IndexOf('\0'));

			return obj;
		}

		/// <summary>
		/// Send a message to client.
		/// </summary>
		/// <param name="message">Command and parameters.</param>
		public void SetMessage(string message)
		{
			using (var mmf = new MemoryMappedFileStream("UItoRPM",
							MEM_BUFFER_SIZE, MemoryProtection.PageReadWrite))
			{
				mmf.MapViewToProcessMemory(0, MEM_BUFFER_SIZE);
				// ASCII is one byte per character, so Length + 1 counts the text plus the NUL the
				// reader looks for. The whole message must fit in MEM_BUFFER_SIZE, so 511
				// characters at most.
				mmf.Write(Encoding.ASCII.GetBytes(message + '\0'), 0, message.Length + 1);
			}
		}
		#endregion

		#region Save/restore settings
		/// <summary>
		/// Save current setting to registry.
		/// </summary>
		/// <param name="registryName">Key to store for next startup.</param>
		/// <param name="settingsValue">Value of current setting.</param>
		public void SaveSettings(string registryName, string settingsValue)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TAG_CONNECT_REG_PATH))
			{
				// Everything is stored as a string, so numbers read back as text.
				key.SetValue(registryName, settingsValue, RegistryValueKind.String);
				key.Flush();
			}
		}

		/// <summary>
		/// Restore setting from registry.
		/// </summary>
		/// <param name="registryName">Key which stored previously.</param>
		/// <returns>Value of key.</returns>
		public string ReadSettings(string registryName)
		{
			string value = "";
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TAG_CONNECT_REG_PATH))
				{
					// A missing key or value gives null here, and the exception is caught below.
					value = key.GetValue(registryName).ToString();
				}
			}
			catch
			{
				value = "-1";		// Mark as failed
			}
			return value;
		}

		#endregion

		#region System registry

		/// <summary>
		/// Read from registry.
		/// </summary>
		/// <returns>Value of key.</returns>
		public string ReadDTPTSettings()
		{
			string value = "";
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TAG_DTPT_REG_PATH))
				{
					// Returns "" on any failure, whereas ReadSettings returns "-1".
					value = key.GetValue(TAG_DTPTSRV_REG_NAME).ToString();
				}
			}
			catch { }
			return value;
		}

		/// <summary>
		/// Read power setting from registry.
		/// </summary>
		private string ReadPowerSetting(string registryKey)
		{
			string value = "";
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
                    TAG_REG_TIMEOUTS_NAME))
				{
					value = key.GetValue(registryKey).ToString();
				}
			}
			catch { }
			return value;
		}

		/// <summary>
		/// Write power setting to registry (overriden when timed out).
		/// </summary>
		/// <param name="registryName">Registry key name.</param>
		/// <param name="settingsValue">Value to write.</param>
		private void WritePowerSetting(string registryName, int settingsValue)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
                TAG_REG_TIMEOUTS_NAME, true))
			{
				try
				{
					// Failures are dropped. A missing key leaves key null, and SetValue throws
					// inside this try.
					key.SetValue(registryName, settingsValue, RegistryValueKind.DWord);
					key.Flush();
				}
				catch { }
			}
		}
		#endregion

		#region System services
		/// <summary>
		/// Powers up WiFi chip in real WM devices.
		/// </summary>
		/// <param name="enable">On/off.</param>
		public void EnableWiFi(bool enable)
		{
			using (RadioDeviceManager rdm = new RadioDeviceManager())
			{
				RadioDevice rd = rdm.WiFiDevice;

				if (rd != null) rd.ChangeState(enable);
			}
		}

		/// <summary>
		/// Return WiFi device.
		/// </summary>
		/// <returns>Name of WiFi device.</returns>
		public string DiscoverWifiDevice()
		{
			string devicename;
			using (RadioDeviceManager rdm = new RadioDeviceManager())
			{
				RadioDevice rd = rdm.WiFiDevice;
				devicename = rdm.IsRadioDevicesAvailable;	// If no WiFi dev, var=""
			}

			return devicename;
		}

		/// <summary>
		/// Creates a shortcut to Startup folder to autorun the client service.
		/// </summary>
		public void CreateAutoStartShortcut()
		{
			// Quoted because the path contains a space.
			NativeMethods.SHCreateShortcut(TAG_STARTUP_FOLDER, "\"" + TAG_STARTUP_CMD + "\"");
		}

		/// <summary>
		/// Remove the shortcut from Startup folder (not run at startup).
		/// </summary>
		public void RemoveAutoStartShortcut()
		{
			bool autostart = File.Exists(TAG_STARTUP_FOLDER);

			// Remove the shortcut (no auto-run)
			if (autostart == true)
			{
				File.Delete(TAG_STARTUP_FOLDER);
			}
		}
		#endregion

		#region System power management
		/// <summary>
		/// Generates MD5 hash from input so that it will be secure to save in registry.
		/// </summary>
		/// <param name="pin">PIN-code to hash.</param>
		/// <returns>String of Hash.</returns>
		public string GenerateHash(string pin)
		{
			MD5 md5 = MD5.Create();

			// Encoding.Default follows the device code page, so a non-ASCII PIN can hash
			// differently on another code page.
			byte[] data = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(pin));
			StringBuilder sBuilder = new StringBuilder();

			for (int i = 0; i < data.Length; i++)
			{
				// Two lowercase hex digits per byte: MD5's 16 bytes give 32 characters.
				sBuilder.Append(data[i].ToString("x2"));
			}

			return sBuilder.ToString();
		}

        /// <summary>
        /// Store PIN-code to registry. Store only MD5 hash.
        /// </summary>
        /// <param name="pin">PIN-code to store.</param>
        public void StorePin(string pin)
		{
			string hash = this.GenerateHash(pin);
			this.SaveSettings("ClassId", hash);
		}

        /// <summary>
		/// Verifies input PIN-code with stored PIN-code. Comparison made with MD5 hashes.
		/// </summary>
		/// <param name="input">PIN-code to check.</param>
		/// <returns>True if PIN-code was correct.</returns>
		public bool VerifyPin(string input)
		{
			string hash = this.GenerateHash(input);
			// Case-insensitive, so a stored hash in either hex case matches. With no stored hash,
			// ReadSettings gives "-1", which never matches.
			StringComparer comparer = StringComparer.OrdinalIgnoreCase;
			string stored = this.ReadSettings("ClassId");

            if (comparer.Compare(hash, stored) == 0)
            {
                return true;
            }

			return false;
		}

		/// <summary>
		/// Set backlight on/off.
		/// </summary>
		/// <param name="backlightSetting">0=>backlight off   1=>backlight on</param>
		public void SetBacklight(int backlightSetting)
		{
			try
			{
				if (backlightSetting == 0)
				{
					// Set Off (writes 4 in registry)
					// Keep on if connected and turn off only if user turns it off.
					Registry.SetValue(
                        TAG_REG_BACKLIGHT_NAME, "BKL1:", 4, RegistryValueKind.DWord);

					// Restore power settings
					this.RestorePowerSettings();
				}
				else if (backlightSetting == 1)
				{
					// Sets power settings to zero so that backlight stays on; the settings from before are stored only once
					if (this.ReadSettings("Backlight") != "1")
					{
						// Otherwise the zeros written by an earlier call would be stored as the
						// values to restore.
						this.SetPowerSettings();
					}

					// Set On (writes 0 in registry)
					Registry.SetValue(
                        TAG_REG_BACKLIGHT_NAME, "BKL1:", 0, RegistryValueKind.DWord);
				}

			}
			catch { }
			finally
			{
				// Save current backlight state to restore when next connected
				this.SaveSettings("Backlight", backlightSetting.ToString());
			}
		}

		/// <summary>
		/// Restore power settings to state before connecting.
		/// </summary>
		private void RestorePowerSettings()
		{
			// Get currect power timeout values from registry
			this.GetTimerKeys(TAG_CONNECT_REG_NAME);

			// Restore stored values to system
			this.RestoreTimerKeys(TAG_REG_TIMEOUTS_NAME);

			// Do quick autoreset event that client is reading settings
			this.DoAutoResetEvent();
		}

		/// <summary>
		/// Cancel power management settings when connected.
		/// </summary>
		private void SetPowerSettings()
		{
			// Get currect power timeout values from registry
			this.GetTimerKeys(TAG_REG_TIMEOUTS_NAME);

			// Store current setting Timeout values to registry
			this.StoreCurrentPowerSetting();

			// Set all Timeout values to zero
			this.ZeroTimerKeys();

			// Do quick autoreset event that client is reading settings
			this.DoAutoResetEvent();
		}

		/// <summary>
		/// Save current power settings to registry so that they can be restored on connect sequence.
		/// </summary>
		private void StoreCurrentPowerSetting()
		{
			// currentTicks must first be filled by GetTimerKeys.
			foreach (DictionaryEntry timeOutKey in currentTicks)
			{
				this.SaveSettings(timeOutKey.Key.ToString(), timeOutKey.Value.ToString());
			}
		}

		/// <summary>
		/// Gets current power settings values from registry so that they can be stored to registry on connect.
		/// </summary>
		/// <param name="keyName">Key from registry</param>
		private void GetTimerKeys(string keyName)
		{
			// A fresh table each call. Add throws on a duplicate name, so tagkeynames must stay
			// unique. A missing value reads as 0.
			currentTicks = new Hashtable();
			int defaultValue = 0;

			foreach (string tag in tagkeynames)
			{
				currentTicks.Add(tag, Registry.GetValue(keyName, tag, defaultValue));
			}
		}

		/// <summary>
		/// Set all power management settings to zero.
		/// </summary>
		private void ZeroTimerKeys()
		{
			foreach (DictionaryEntry timeOutKey in currentTicks)
			{
				Registry.SetValue(TAG_REG_TIMEOUTS_NAME, timeOutKey.Key.ToString(), 0, RegistryValueKind.DWord);
			}
		}

		/// <summary>
		/// Restore power management settings from registry.
		/// </summary>
		/// <param name="keyName">Key with value from registry.</param>
		private void RestoreTimerKeys(string keyName)
		{
			foreach (DictionaryEntry timeOutKey in currentTicks)
			{
				Registry.SetValue(keyName, timeOutKey.Key.ToString(), timeOutKey.Value, RegistryValueKind.DWord);
			}
		}

		/// <summary>
		/// Indicate that settings has change so that client will reread setting.
		/// </summary>
		private void DoAutoResetEvent()
		{
			string eventPulse = "PowerManager/ReloadActivityTimeouts";

			// Creates or opens the named auto-reset event, initially unset. SET signals whoever
			// waits on that name, and the handle is closed right after.
			IntPtr eventHandle = NativeMethods.CreateEvent(IntPtr.Zero, false, false, eventPulse);
			NativeMethods.EventModify(eventHandle, (int)AutoResetEventPulse.SET);
			NativeMethods.CloseHandle(eventHandle);
		}
		#endregion

		/// <summary>
		/// Event modification actions.
		/// </summary>
		[Flags]
		private enum AutoResetEventPulse : int
		{
			/// <summary>
			/// Action codes passed to EventModify as int.
			/// </summary>
			PULSE = 1,
			RESET = 2,
			SET = 3,
		}
	}
}
