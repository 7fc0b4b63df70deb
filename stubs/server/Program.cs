// Stand-in of the central-control servers: the console entry, `dotnet run --project stubs/server -- PORT`.
using System.Runtime.InteropServices;

namespace StandInServer;

internal static class Program
{
    public static int Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
        using IDisposable server = ServerHost.Start(port);
        Console.WriteLine($"server stand-in on 127.0.0.1:{port}");

        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
        // Ends on stdin EOF; when stdin is /dev/null (started in the background) only Ctrl+C / SIGTERM end it.
        if (!StdinIsDevNull())
        {
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
        }
        stop.Wait();
        Console.WriteLine("server stand-in stopped");
        return 0;
    }

    private static bool StdinIsDevNull()
    {
        try { return File.ResolveLinkTarget("/proc/self/fd/0", false)?.FullName == "/dev/null"; }
        catch { return false; }
    }
}
