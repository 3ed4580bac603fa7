using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EvneRio;
using PcStandIn;
using Xunit;

/// <summary>
/// The PC on loopback (the PC stand-in), with what it prints gathered line by line.
/// </summary>
public class Peer : TextWriter
{
    static Peer instance_;
    BlockingCollection<string> lines_ = new BlockingCollection<string>();
    public Pc Pc;

    public override Encoding Encoding { get { return Encoding.UTF8; } }
    public override void WriteLine(string value) { lines_.Add(value); }

    /// <summary>
    /// The one PC listener, with what it printed so far dropped.
    /// </summary>
    public static Peer Start()
    {
        if (instance_ == null)
        {
            instance_ = new Peer();
            instance_.Pc = new Pc(instance_);
            instance_.Pc.Listen();
        }
        string dropped;
        while (instance_.lines_.TryTake(out dropped)) { }
        return instance_;
    }

    /// <summary>
    /// Waits for a printed line that starts with the text, passing over others.
    /// </summary>
    public string Expect(string start, int seconds = 10)
    {
        string line;
        Printed.Clear();
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (lines_.TryTake(out line, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
        {
            if (line.StartsWith(start)) return line;
            Printed.Add(line);
        }
        throw new Xunit.Sdk.XunitException("the PC did not print " + start);
    }

    /// <summary>
    /// Sends a typed request and waits for its reply; Printed has what came before it.
    /// </summary>
    public string Request(string command, string reply, int seconds = 10)
    {
        Pc.Command(command);
        return Expect(reply, seconds);
    }

    public List<string> Printed = new List<string>();
}

/// <summary>
/// MainForm running on its own UI thread, and its private parts.
/// </summary>
public static class Ui
{
    public static MainForm Start()
    {
        MainForm form = null;
        ManualResetEvent shown = new ManualResetEvent(false);
        Thread thread = new Thread(delegate ()
        {
            form = new MainForm();
            form.Shown += delegate { shown.Set(); };
            Application.Run(form);
        });
        thread.Start();
        shown.WaitOne();
        // Activated as the device's shell does (no window manager here)
        form.Invoke(new MethodInvoker(delegate { Invoke(form, "MainForm_Activated"); }));
        return form;
    }

    /// <summary>
    /// True when the screen shows the offline cross's red at the form's centre.
    /// </summary>
    public static bool CrossShown(Form form)
    {
        byte[] screen = new ScreenAccess.ScreenCapturer().CaptureScreen();
        System.Drawing.Point centre = form.PointToScreen(new System.Drawing.Point(form.Width / 2, form.Height / 2));
        int at = (centre.Y * Screen.PrimaryScreen.Bounds.Width + centre.X) * 4;
        return screen[at] == 0 && screen[at + 1] == 0 && screen[at + 2] == 205;
    }

    public static void Invoke(object owner, string method)
    {
        owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, new object[] { owner, EventArgs.Empty });
    }

    public static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    public static T On<T>(Control control, Func<T> action)
    {
        return (T)control.Invoke(action);
    }

    /// <summary>
    /// Clicks a menu item; a dialog it opens keeps running.
    /// </summary>
    public static void Click(Form form, string menuItem)
    {
        form.BeginInvoke(new MethodInvoker(Field<MenuItem>(form, menuItem).PerformClick));
    }

    /// <summary>
    /// Waits until the condition holds (on the UI thread).
    /// </summary>
    public static void WaitFor(Control control, Func<bool> condition, int seconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!On(control, condition))
        {
            Assert.True(DateTime.Now < end, "timed out");
            Thread.Sleep(100);
        }
    }

    /// <summary>
    /// Waits for an open form of the type name.
    /// </summary>
    public static Form Dialog(Control control, string typeName)
    {
        Form found = null;
        WaitFor(control, delegate
        {
            foreach (Form open in Application.OpenForms)
            {
                if (open.GetType().Name == typeName) found = open;
            }
            return found != null;
        });
        return found;
    }
}

/// <summary>
/// RPMServices' session as the program runs it, connected to the PC on loopback.
/// </summary>
public class Session : IDisposable
{
    public Peer Pc = Peer.Start();
    Thread thread_;

    public Session()
    {
        new Transport.StateMessenger().SetStateTo("");
        thread_ = new Thread(delegate () { Main.Program.RunSession(new Transport.TcpTransport("127.0.0.1", Main.Program.Port), new Transport.StateMessenger()); });
        thread_.Start();
        Pc.Expect("REG_ DebugAccess");
    }

    public void Dispose()
    {
        new Transport.StateMessenger().SetStateTo("Kill");
        thread_.Join();
        new Transport.StateMessenger().SetStateTo("");
    }
}
