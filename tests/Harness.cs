// The tests' tablet: a fresh scene in a fresh data folder, the console's lines, and devices played by sockets on 127.0.0.1.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests never run in parallel, because Player, PlayerPrefs, the console and the fixed ports are
/// shared by the whole process.
/// </summary>
public abstract class SceneTest : IDisposable
{
    /// <summary>
    /// Each test gets a new folder, so no installed package or skin carries over from another test.
    /// </summary>
    protected readonly string data = Path.Combine(Path.GetTempPath(), "tablet-" + Guid.NewGuid().ToString("N"));
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected SceneTest()
    {
        Player.Reset();
        // Every console line from here on is kept for Log. Dispose puts the real console back.
        Console.SetOut(TextWriter.Synchronized(log));
        Application.persistentDataPath = data;
        // Prefs are set before Open, since start-up reads them.
        PlayerPrefs.SetString("lookup_ip", "127.0.0.1");
    }

    // An installed web-UI package, so that the web view opens at start-up.
    protected void Installed()
    {
        Directory.CreateDirectory(data + "/main");
        File.WriteAllText(data + "/main/index.html", "<html></html>");
    }

    protected void Open(bool touchTest = false)
    {
        Scene.Open(touchTest);
        // Two frames of 0.05 s, so the work of the first frames has run before the test looks.
        Frames.Step(0.1f);
    }

    protected static void Do(string line) { TabletConsole.Execute(line); }
    protected string Log { get { lock (log) return log.ToString(); } }
    protected static T Get<T>(string name) { return TabletConsole.Find(name).GetComponent<T>(); }
    protected static string TextOf(string name) { return Get<UnityEngine.UI.Text>(name).text; }
    protected static bool Shown(string name) { return GameObject.Find(name) != null; }
    /// <summary>
    /// Runs on real time rather than virtual time, since it waits for what comes over the network.
    /// </summary>
    protected bool Logged(string text, float seconds = 5) { return Frames.Until(() => Log.Contains(text), seconds); }

    public void Dispose()
    {
        Player.Reset();
        Console.SetOut(console);
        // A file still held open must not fail the test, so the folder may be left behind.
        try { Directory.Delete(data, true); } catch (IOException) { }
    }
}

// The player's frames, run by the tests.
public static class Frames
{
    // Runs frames of virtual time without waiting.
    public static void Step(float seconds, float deltaTime = 0.05f)
    {
        // The 0.0001 margin keeps float rounding from adding a frame: 0.1 s at 0.05 runs 2 frames,
        // not 3.
        for (float t = 0; t < seconds - 0.0001f; t += deltaTime) Player.Frame(deltaTime);
    }

    // Runs frames on the real clock until the condition holds or the time is up: for what comes over the network.
    public static bool Until(Func<bool> condition, float seconds = 5f)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        double last = 0;
        while (true)
        {
            double now = clock.Elapsed.TotalSeconds;
            // The first frame gets a near-zero delta. Later frames get the real time since the one
            // before.
            Player.Frame((float)(now - last));
            last = now;
            // The condition is checked after each frame, including one frame past the deadline,
            // before giving up.
            if (condition()) return true;
            if (now > seconds) return false;
            Thread.Sleep(10);
        }
    }
}

// A device on 127.0.0.1 (or another loopback address) that records what reaches it over UDP or TCP.
public sealed class Device : IDisposable
{
    public readonly ConcurrentQueue<byte[]> received = new ConcurrentQueue<byte[]>();
    readonly UdpClient udp;
    readonly TcpListener tcp;
    public TcpClient client;

    public static Device Udp(int port, string ip = "127.0.0.1") { return new Device(port, ip, false); }
    public static Device Tcp(int port) { return new Device(port, "127.0.0.1", true); }

    Device(int port, string ip, bool isTcp)
    {
        var at = new IPEndPoint(IPAddress.Parse(ip), port);
        if (isTcp)
        {
            tcp = new TcpListener(at);
            tcp.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            return;
        }
        udp = new UdpClient();
        // ReuseAddress lets a port be bound again right after an earlier test closed it.
        udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        udp.Client.Bind(at);
        new Thread(() =>
        {
            // Receive throws once Dispose closes the socket, and that ends this thread.
            try { while (true) { var from = new IPEndPoint(IPAddress.Any, 0); received.Enqueue(udp.Receive(ref from)); } }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                var c = tcp.AcceptTcpClient();
                // Only the last accepted connection is kept. Earlier ones still add to received.
                client = c;
                new Thread(() =>
                {
                    var buffer = new byte[4096];
                    var s = c.GetStream();
                    int n;
                    // Each read is one entry, so TCP data may be split or joined differently from
                    // how it was sent.
                    try { while ((n = s.Read(buffer, 0, buffer.Length)) > 0) received.Enqueue(buffer.Take(n).ToArray()); }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Each entry is decoded on its own, so a text split over two reads is not matched.
    /// </summary>
    public string[] Texts { get { return received.Select(b => Encoding.UTF8.GetString(b)).ToArray(); } }
    /// <summary>
    /// All entries joined in arrival order.
    /// </summary>
    public byte[] Bytes { get { return received.SelectMany(b => b).ToArray(); } }

    // Runs the player until a message that contains the text has come.
    public bool Got(string text, float seconds = 5) { return Frames.Until(() => Texts.Any(t => t.Contains(text)), seconds); }

    public static void Send(int port, string text) { Send(port, Encoding.UTF8.GetBytes(text)); }
    public static void Send(int port, byte[] data)
    {
        // A new socket per message, sent from a free port.
        using (var u = new UdpClient()) u.Send(data, data.Length, "127.0.0.1", port);
    }

    public void Dispose()
    {
        if (udp != null) udp.Close();
        if (tcp != null) tcp.Stop();
        if (client != null) client.Close();
    }
}
