// Stand-in for the device's registry defaults (run with Mono's csharp before EvneRio starts):
// the power timeouts that Engine saves and zeroes, and the PC's address for USB connections
// (DTPTSRV_ADDR), here this machine's loopback address.
using Microsoft.Win32;
using (RegistryKey timeouts = Registry.LocalMachine.CreateSubKey(@"System\CurrentControlSet\Control\Power\Timeouts"))
{
    timeouts.SetValue("ACSuspendTimeout", 600, RegistryValueKind.DWord);
    timeouts.SetValue("BattSuspendTimeout", 180, RegistryValueKind.DWord);
    timeouts.SetValue("BattUserIdle", 60, RegistryValueKind.DWord);
    timeouts.SetValue("ACUserIdle", 120, RegistryValueKind.DWord);
    timeouts.SetValue("ACToDoOnDeviceOff", 30, RegistryValueKind.DWord);
    timeouts.SetValue("BattToDoOnDeviceOff", 30, RegistryValueKind.DWord);
}
using (RegistryKey dtpt = Registry.LocalMachine.CreateSubKey(@"Comm\DTPT"))
{
    dtpt.SetValue("DTPTSRV_ADDR", "127.0.0.1", RegistryValueKind.String);
}
