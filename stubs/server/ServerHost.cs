// Stand-in of the central-control servers (HTTP API, web-UI package download, UDP time check): starts and stops them on 127.0.0.1.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace StandInServer;

public static class ServerHost
{
    /// <summary>The client's receive port: the UDP port the app's RecUpd listens on; time answers go there.</summary>
    public const int ClientReceivePort = 16888;

    /// <summary>Starts HTTP on http://127.0.0.1:PORT/ and UDP on 127.0.0.1:PORT; disposing the handle stops both.</summary>
    public static IDisposable Start(int port)
    {
        var api = new Api(port, AppContext.BaseDirectory);
        var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        UdpClient udp;
        try { udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)); }
        catch { http.Close(); throw; }
        var handle = new Handle(http, udp);
        _ = Task.Run(() => HttpLoop(http, api));
        _ = Task.Run(() => UdpLoop(udp, handle));
        return handle;
    }

    private sealed class Handle(HttpListener http, UdpClient udp) : IDisposable
    {
        public volatile bool Stopped;
        public void Dispose()
        {
            if (Stopped) return;
            Stopped = true;
            try { http.Close(); } catch { }
            udp.Dispose();
        }
    }

    private static async Task HttpLoop(HttpListener http, Api api)
    {
        while (http.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await http.GetContextAsync(); }
            catch (Exception) { break; }
            _ = Task.Run(() => Serve(ctx, api));
        }
    }

    private static void Serve(HttpListenerContext ctx, Api api)
    {
        var req = ctx.Request;
        var res = ctx.Response;
        try
        {
            string raw = req.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            string path = Regex.Replace(Uri.UnescapeDataString(q < 0 ? raw : raw[..q]), "/+", "/");
            var form = HttpUtility.ParseQueryString(q < 0 ? "" : raw[(q + 1)..], Encoding.UTF8);
            if (req.HasEntityBody)
            {
                using var reader = new StreamReader(req.InputStream, Encoding.UTF8);
                form.Add(HttpUtility.ParseQueryString(reader.ReadToEnd(), Encoding.UTF8));
            }
            Console.WriteLine($"{req.HttpMethod} {path}");
            Reply reply = api.Handle(path, form);
            res.StatusCode = reply.Status;
            res.ContentType = reply.ContentType;
            res.ContentLength64 = reply.Body.Length;
            res.OutputStream.Write(reply.Body);
        }
        catch (Exception e)
        {
            Console.WriteLine($"HTTP failure: {e.Message}");
            try { res.StatusCode = 500; } catch { }
        }
        finally
        {
            try { res.Close(); } catch { }
        }
    }

    private static async Task UdpLoop(UdpClient udp, Handle handle)
    {
        while (!handle.Stopped)
        {
            UdpReceiveResult got;
            try { got = await udp.ReceiveAsync(); }
            catch (ObjectDisposedException) { break; }
            catch (SocketException) { if (handle.Stopped) break; continue; }
            string text = Encoding.UTF8.GetString(got.Buffer);
            if (text.StartsWith("ralsatia_zk_send_time#"))
            {
                string answer = "ralsatia#checkEndDate#" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                var to = new IPEndPoint(got.RemoteEndPoint.Address, ClientReceivePort);
                Console.WriteLine($"time check from {got.RemoteEndPoint} -> {to}: {answer}");
                try { udp.Send(Encoding.UTF8.GetBytes(answer), to); }
                catch (Exception e) { Console.WriteLine($"UDP send failure: {e.Message}"); }
            }
            else if (text.StartsWith("ralsatia_statistics#"))
            {
                Console.WriteLine("statistics: " + text["ralsatia_statistics#".Length..]);
            }
            else
            {
                Console.WriteLine("udp (ignored): " + text);
            }
        }
    }
}
