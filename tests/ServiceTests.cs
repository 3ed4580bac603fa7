using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Engine = EvneRio.Engine;
using MainForm = EvneRio.MainForm;
using Main;
using RSF;
using Transport;
using Xunit;

public class ServiceTests : IDisposable
{
    Engine engine_ = new Engine();
    StateMessenger messenger_ = new StateMessenger();
    Thread service_;

    public ServiceTests()
    {
        messenger_.SetStateTo("");
        engine_.SaveSettings("Connection", "0");
        engine_.SaveSettings("AutoConnect", "False");
        engine_.SaveSettings("AutoReboot", "False");
        engine_.SaveSettings("IpAddressUSB", "127.0.0.1");
    }

    public void Dispose()
    {
        messenger_.SetStateTo("Kill");
        if (service_ != null) service_.Join();
        messenger_.SetStateTo("");
    }

    /// <summary>
    /// Runs the service's connections as its Main does.
    /// </summary>
    void StartService()
    {
        service_ = new Thread(delegate () { while (Program.Connect(messenger_)) { } });
        service_.Start();
    }

    void WaitForState(string state)
    {
        for (int i = 0; engine_.GetMessage() != state; i++)
        {
            Assert.True(i < 100, "state " + engine_.GetMessage());
            Thread.Sleep(100);
        }
    }

    [Fact]
    public void NoPcEndsOfflineOrWithAutoConnectWaitsForIt()
    {
        engine_.SaveSettings("IpAddressUSB", "127.0.0.2");
        Assert.False(Program.Connect(messenger_));

        Peer pc = Peer.Start();
        engine_.SaveSettings("AutoConnect", "True");
        StartService();
        Thread.Sleep(1000);
        Assert.Equal("1", engine_.GetMessage());
        engine_.SaveSettings("IpAddressUSB", "127.0.0.1");
        pc.Expect("HELO");
        WaitForState("2");
    }

    [Fact]
    public void PcEndingTheSessionEndsItOrWithAutoRebootConnectsAgain()
    {
        Peer pc = Peer.Start();
        StartService();
        pc.Expect("REG_ DebugAccess");
        pc.Pc.Command("OUT_");
        service_.Join();

        engine_.SaveSettings("AutoReboot", "True");
        StartService();
        pc.Expect("REG_ DebugAccess");
        pc.Pc.Command("OUT_");
        pc.Expect("HELO");
        WaitForState("2");
        Assert.True(service_.IsAlive);
    }

    /// <summary>
    /// Both ends of a connection in memory.
    /// </summary>
    class Loop : ITransport
    {
        public MemoryStream Sent = new MemoryStream();

        public void SendData(byte[] data) { Sent.Write(data, 0, data.Length); }
        public bool ReceiveData(byte[] buffer, int count) { return Sent.Read(buffer, 0, count) == count; }
        public void CloseConnection() { }
    }

    [Fact]
    public void LongDataGoesInPaddedPartsToTheDecoderOfItsChannel()
    {
        Loop loop = new Loop();
        PduEncoder encoder = new PduEncoder(loop);
        RsfSession session = new RsfSession(loop, encoder);
        List<byte[]> first = new List<byte[]>(), second = new List<byte[]>();
        session.RegisterService("FileAccess", first.Add);
        IService debugAccess = session.RegisterService("DebugAccess", second.Add);
        Assert.Equal(2u, debugAccess.Channel);

        byte[] data = new byte[8176 * 2 + 5];
        new Random(1).NextBytes(data);
        long start = loop.Sent.Length;
        session.SendMessage(data, debugAccess);
        Assert.Equal(3 * 16 + 8176 * 2 + 8, loop.Sent.Length - start);

        loop.Sent.Position = 0;
        session.ReadPdus();
        Assert.Empty(first);
        Assert.Equal(new[] { 8176, 8176, 5 }, second.ConvertAll(part => part.Length));
        Assert.Equal(data, second.SelectMany(part => part));
    }

    [Fact]
    public void ScreenCaptureGivesTheScreensPixels()
    {
        engine_.SaveSettings("ID", "-1");
        MainForm form = Ui.Start();
        try
        {
            ScreenAccess.ScreenCapturer capturer = new ScreenAccess.ScreenCapturer();
            Assert.Equal(Screen.PrimaryScreen.Bounds, ScreenAccess.DisplayProperties.PrimaryScreenBounds());
            Assert.Equal(0, ScreenAccess.DisplayProperties.GetScreenOrientation());
            Assert.Equal(capturer.ScreenSize.Width * capturer.ScreenSize.Height * 4, capturer.CaptureScreen().Length);
            Ui.WaitFor(form, () => Ui.CrossShown(form));
        }
        finally
        {
            form.Invoke(new MethodInvoker(form.Close));
        }
    }
}
