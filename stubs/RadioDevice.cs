// Stand-in for the device's radio API (RadioDeviceManager, RadioDevice): one WiFi radio.
using System;

/// <summary>
/// The device's radios.
/// </summary>
internal class RadioDeviceManager : IDisposable
{
    private static RadioDevice wifi_ = new RadioDevice();

    public RadioDevice WiFiDevice
    {
        get { return wifi_; }
    }

    /// <summary>
    /// Name of the WiFi device, or "" when there is none.
    /// </summary>
    public string IsRadioDevicesAvailable
    {
        get { return wifi_.Name; }
    }

    public void Dispose()
    {
    }
}

/// <summary>
/// One radio.
/// </summary>
internal class RadioDevice
{
    public string Name = "WLAN1";
    public bool On;

    public void ChangeState(bool enable)
    {
        On = enable;
    }
}
