using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using EvneRio;
using Microsoft.Win32;
using Transport;
using Xunit;

public class EvneRioTests : IDisposable
{
    const string Timeouts = @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Control\Power\Timeouts";
    Engine engine_ = new Engine();
    StateMessenger messenger_ = new StateMessenger();
    MainForm form_;

    public EvneRioTests()
    {
        engine_.SaveSettings("ID", "-1");
        messenger_.SendStateToUI("4");
        messenger_.SetStateTo("");
        engine_.StorePin("Disabled");
    }

    public void Dispose()
    {
        if (form_ != null) form_.Invoke(new MethodInvoker(form_.Close));
    }

    string State()
    {
        return Ui.On(form_, () => Ui.Field<Label>(form_, "label_State").Text);
    }

    SettingsForm Settings(bool wlan, bool autoConnect)
    {
        SettingsForm settings = new SettingsForm(engine_, new System.Resources.ResourceManager("EvneRio.Properties.Resources", typeof(Engine).Assembly));
        Ui.Field<ComboBox>(settings, "comboBox_Connection").SelectedIndex = wlan ? 1 : 0;
        Ui.Field<TextBox>(settings, "textBox_IpAddressWLAN").Text = "127.0.0.9";
        Ui.Field<CheckBox>(settings, "checkBox_AutoConnect").Checked = autoConnect;
        return settings;
    }

    [Fact]
    public void StartShowsTitleVersionAndOffline()
    {
        form_ = Ui.Start();
        Assert.Equal("EvneRio", Ui.On(form_, () => form_.Text));
        Assert.Equal("(c) Renvanor", Ui.On(form_, () => Ui.Field<Label>(form_, "label_Copyright").Text));
        Assert.Equal("v1.0.0", Ui.On(form_, () => Ui.Field<Label>(form_, "label_Version").Text));
        Ui.WaitFor(form_, () => State() == "Offline");
    }

    [Fact]
    public void ConnectStartsTheServiceAndDisconnectEndsIt()
    {
        Peer pc = Peer.Start();
        form_ = Ui.Start();
        Ui.Click(form_, "menuItem_Connect");
        Form settings = Ui.Dialog(form_, "SettingsForm");
        Assert.Equal("127.0.0.1", Ui.On(form_, () => Ui.Field<TextBox>(settings, "textBox_IpAddressUSB").Text));
        Ui.On(form_, () => { Ui.Field<CheckBox>(settings, "checkBox_AutoReboot").Checked = true; Ui.Field<MenuItem>(settings, "menuItem_OK").PerformClick(); return 0; });

        pc.Expect("HELO");
        pc.Expect("REG_ FileAccess");
        pc.Expect("REG_ DebugAccess");
        Ui.WaitFor(form_, () => State() == "Connected");
        Process service = Process.GetProcessById(int.Parse(engine_.ReadSettings("ID")));
        Assert.Equal("True", engine_.ReadSettings("AutoReboot"));
        Assert.Equal("0", engine_.ReadSettings("Connection"));
        pc.Expect("ALIV");

        // A second copy quits at once
        Process second = Process.Start("mono", "\"" + typeof(Main.Program).Assembly.Location + "\"");
        Assert.True(second.WaitForExit(10000));
        Assert.False(service.HasExited);

        Ui.Click(form_, "menuItem_Disconnect");
        pc.Expect("OUT_");
        Assert.True(service.WaitForExit(10000));
        Assert.Equal("Offline", State());
        Assert.Equal("4", engine_.GetMessage());
    }

    [Fact]
    public void StatusDisplayFollowsTheServiceState()
    {
        form_ = Ui.Start();
        // Focus lost and at once regained: the new worker takes over from the old one
        Thread worker = Ui.Field<Thread>(form_, "thread");
        form_.Invoke(new MethodInvoker(delegate { Ui.Invoke(form_, "MainForm_LostFocus"); Ui.Invoke(form_, "MainForm_Activated"); }));
        Assert.True(worker.Join(2000));
        string[,] states = { { "1", "Connecting..." }, { "2", "Connected" }, { "3", "Connected, in use" }, { "4", "Offline" } };
        for (int i = 0; i < 4; i++)
        {
            messenger_.SendStateToUI(states[i, 0]);
            Ui.WaitFor(form_, () => State() == states[i, 1] && Ui.Field<string>(form_, "currentState") == states[i, 0]);
        }
    }

    [Fact]
    public void DisconnectAsksForThePinAndRefusesAWrongOne()
    {
        engine_.StorePin("1234");
        form_ = Ui.Start();
        messenger_.SendStateToUI("2");
        Ui.WaitFor(form_, () => State() == "Connected");
        foreach (string pin in new[] { "9999", "1234" })
        {
            Ui.Click(form_, "menuItem_Disconnect");
            InputBox input = (InputBox)Ui.Dialog(form_, "InputBox");
            Assert.Equal("Enter PIN-code:", Ui.On(form_, () => input.Question));
            Ui.On(form_, () => { input.Answer = pin; Ui.Field<MenuItem>(input, "menuItem_OK").PerformClick(); return 0; });
            if (pin == "9999")
            {
                Form message = Ui.Dialog(form_, "MessageBoxForm");
                Assert.NotEqual("Kill", messenger_.GetStateFromUI());
                form_.Invoke(new MethodInvoker(message.Close));
            }
        }
        Ui.WaitFor(form_, () => State() == "Offline");
        Assert.Equal("Kill", messenger_.GetStateFromUI());
    }

    [Fact]
    public void HideMinimizesTheWindow()
    {
        // Minimizing takes a window manager
        Process windowManager = Process.Start("matchbox-window-manager", "-use_titlebar no");
        Thread.Sleep(1000);
        try
        {
            form_ = Ui.Start();
            Ui.WaitFor(form_, () => Ui.CrossShown(form_));
            Ui.Click(form_, "menuItem_Hide");
            Ui.WaitFor(form_, () => !Ui.CrossShown(form_));
        }
        finally
        {
            windowManager.Kill();
        }
    }

    [Fact]
    public void BacklightOnZeroesThePowerTimeoutsAndOffRestoresThem()
    {
        Registry.SetValue(Timeouts, "BattUserIdle", 60, RegistryValueKind.DWord);
        engine_.SaveSettings("Backlight", "0");
        engine_.SetBacklight(1);
        engine_.SetBacklight(1);
        Assert.Equal(0, Registry.GetValue(Timeouts, "BattUserIdle", -1));
        Assert.Equal("60", engine_.ReadSettings("BattUserIdle"));
        engine_.SetBacklight(0);
        Assert.Equal(60, Registry.GetValue(Timeouts, "BattUserIdle", -1));
    }

    [Fact]
    public void AutoConnectCreatesAndRemovesTheStartupShortcut()
    {
        string shortcut = @"\Windows\StartUp\EvneRio.lnk";
        Ui.Invoke(Settings(false, true), "menuItem_OK_Click");
        Assert.Equal("True", engine_.ReadSettings("AutoConnect"));
        Assert.EndsWith("#\"\\Program Files\\Connect\\RPMServices.exe\"", File.ReadAllText(shortcut));
        Ui.Invoke(Settings(false, false), "menuItem_OK_Click");
        Assert.False(File.Exists(shortcut));
    }

    [Fact]
    public void WlanIsOfferedForTheWifiDeviceAndPicksTheServiceAddress()
    {
        SettingsForm settings = Settings(true, false);
        Assert.Equal("WLAN (WLAN1)", Ui.Field<ComboBox>(settings, "comboBox_Connection").Text);
        Ui.Invoke(settings, "menuItem_OK_Click");
        Assert.Equal("1", engine_.ReadSettings("Connection"));
        Assert.Equal("127.0.0.9", Main.MainHelper.GetIPAddress());
        Ui.Invoke(Settings(false, false), "menuItem_OK_Click");
        Assert.Equal("127.0.0.1", Main.MainHelper.GetIPAddress());
    }

    [Fact]
    public void PinRules()
    {
        Assert.True(engine_.VerifyPin("Disabled"));
        engine_.StorePin("1234");
        Assert.True(engine_.VerifyPin("1234"));
        Assert.False(engine_.VerifyPin("4321"));
        Assert.False(engine_.VerifyPin("Disabled"));
    }
}
