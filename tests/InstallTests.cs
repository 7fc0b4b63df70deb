/*
 * Tests the install and settings-update flows against a local HTTP server on 127.0.0.1. Each test
 * saves the server address in PlayerPrefs before opening the scene, types a code into the input
 * field and clicks a script method through the console. It then waits on the real clock for the
 * log, the info text, files in the data folder or saved prefs. Other tests cover an unknown or
 * empty code, an unreachable server, a package download that returns 404, the settings panel,
 * web-view sizing and a skin shipped in the package.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InstallTests : SceneTest
{
    const string Server = "http://127.0.0.1:18100";

    /// <summary>
    /// The server address must be saved before Open, because the scene is opened here and start-up
    /// reads it. The server is returned so that `using` stops it after the test.
    /// </summary>
    System.IDisposable Serve()
    {
        PlayerPrefs.SetString("serverurl", Server);
        var server = StandInServer.ServerHost.Start(18100);
        Open();
        return server;
    }

    [Fact]
    public void InstallsTheWebUiFromTheCode()
    {
        using (Serve())
        {
            // "inputield" is the input field's name as the scene spells it. The text after it is
            // typed into that field.
            Do("type inputield ABC123");
            Do("click script click");
            // The install is done when the web view loads the unpacked index page from the test's
            // own data folder.
            Assert.True(Logged("webview load: file://" + data + "/main/index.html"));
            Assert.Equal("downloaded....................................", TextOf("info"));
            // The package must have been unpacked into main, skin files included, not just
            // downloaded.
            Assert.True(File.Exists(data + "/main/skin/main/color.xml"));
            // One more 0.1 s of frames before checking that the background is shown.
            Frames.Step(0.1f);
            Assert.True(Shown("backbg"));
            Assert.Equal("ABC123", PlayerPrefs.GetString("activecode"));
        }
    }

    [Fact]
    public void UpdatesTheSpaceSettingsFromTheCode()
    {
        using (Serve())
        {
            Do("type inputield XYZ789");
            Do("click script click_updatesetting");
            // The info text is compared whole, server address included. Frames.Until is needed
            // because the reply arrives over the network.
            Assert.True(Frames.Until(() => TextOf("info") == "P002_127.0.0.1:18100_" + Server + ",参数更新完成。"));
            // The four saved settings are joined into one string so that a single assertion checks
            // them all. They are the values the test expects the server to return for XYZ789.
            Assert.Equal(Server + " 18100 1280 800", string.Join(" ", PlayerPrefs.GetString("space_url"), PlayerPrefs.GetString("server_port"),
                PlayerPrefs.GetFloat("resolution_ratio_w"), PlayerPrefs.GetFloat("resolution_ratio_h")));
        }
    }

    // Install and update alike: an unknown code shows the server's message, an empty one asks for a proper one; nothing is kept.
    [Fact]
    public void WrongCodesShowTheServersMessage()
    {
        using (Serve())
        {
            // Both methods run on the same opened scene, so the info text has to change again for
            // each assertion.
            foreach (var method in new[] { "click", "click_updatesetting" })
            {
                Do("type inputield NOPE");
                Do("click script " + method);
                Assert.True(Frames.Until(() => TextOf("info") == "激活码不存在"));
                // A trailing space and nothing after it types an empty code.
                Do("type inputield ");
                Do("click script " + method);
                Assert.True(Frames.Until(() => TextOf("info") == "数据为空请输入正常的参数"));
            }
            // GetString returns "" for a missing key, so the joined string is empty only if
            // neither value was kept.
            Assert.Equal("", PlayerPrefs.GetString("activecode") + PlayerPrefs.GetString("space_url"));
            Assert.False(File.Exists(data + "/main/main.zip"));
        }
    }

    // Install and update alike: with the server unreachable, the request's error is shown.
    [Fact]
    public void UnreachableServerShowsTheError()
    {
        PlayerPrefs.SetString("serverurl", "http://127.0.0.1:18199");
        Open();
        foreach (var method in new[] { "click", "click_updatesetting" })
        {
            // The info text is cleared before each click. Otherwise the second method could pass
            // on the first method's error text.
            Get<Text>("info").text = "";
            Do("click script " + method);
            Assert.True(Frames.Until(() => TextOf("info").Contains("Connection refused")));
        }
    }

    // A failed package download can be tried again, from the same package address.
    [Fact]
    public void FailedDownloadCanBeTriedAgain()
    {
        PlayerPrefs.SetString("serverurl", "http://127.0.0.1:18102");
        PlayerPrefs.SetString("apino", "1");
        var gets = new ConcurrentQueue<string>();
        // This listener answers every non-GET request with a JSON path "pkg/X". It answers every
        // GET with an empty 404 and records the path, so each package download fails.
        using (var http = new HttpListener())
        {
            http.Prefixes.Add("http://127.0.0.1:18102/");
            http.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var ctx = http.GetContext();
                        var body = Encoding.UTF8.GetBytes("{\"msg\":\"ok\",\"data\":[{\"path\":\"pkg/X\"}]}");
                        if (ctx.Request.HttpMethod == "GET")
                        {
                            gets.Enqueue(ctx.Request.Url.AbsolutePath);
                            ctx.Response.StatusCode = 404;
                            body = new byte[0];
                        }
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            Open();
            Do("type inputield ABC123");
            for (int i = 1; i <= 2; i++)
            {
                Do("click script click");
                // Splitting on the text gives one piece more than the number of times it occurs.
                // Length > i therefore means the i-th 404 has been logged; for example, after the
                // first click Length is 2.
                Assert.True(Frames.Until(() => Log.Split("404 Not Found").Length > i));
            }
            // Both attempts must ask for the same address: /ralsatia_zk/ plus the returned path
            // plus /main.zip.
            Assert.Equal(new[] { "/ralsatia_zk/pkg/X/main.zip", "/ralsatia_zk/pkg/X/main.zip" }, gets);
        }
    }

    // apino 1: the path is relative to the server's package folder, built afresh for each install.
    [Fact]
    public void ApiNumberOneBuildsThePackageAddressOnTheServer()
    {
        PlayerPrefs.SetString("apino", "1");
        using (Serve())
        {
            Do("type inputield ABC123");
            for (int i = 1; i <= 2; i++)
            {
                Do("click script click");
                // The click is repeated only after the previous install has reached "open
                // webview".
                Assert.True(Frames.Until(() => Log.Split("open webview").Length > i));
            }
            // Three pieces means the GET line was logged exactly twice, once per install.
            Assert.Equal(3, Log.Split("GET /ralsatia_zk/pkg/ABC123/main.zip").Length);
        }
    }

    [Fact]
    public void SettingsPanelSavesRebuildsTheUrlsAndScalesTheWebView()
    {
        Installed();
        PlayerPrefs.SetFloat("resolution_ratio_w", 1024);
        PlayerPrefs.SetFloat("resolution_ratio_h", 768);
        PlayerPrefs.SetString("apino", "2");
        Open();
        Do("click script click_openSetting");
        Frames.Step(0.1f);
        // The panel shows the apino saved before start-up.
        Assert.Equal("2", Get<InputField>("apino").text);
        Do("type serverurl http://127.0.0.1:18101");
        Do("type apino 1");
        Do("type sizeease 2.5");
        Do("type issize true");
        Do("click SettingPlane click_save");
        Frames.Step(0.1f);
        Assert.False(Shown("SettingPlane(Clone)"));
        Assert.Equal("http://127.0.0.1:18101 1 true 2.5", string.Join(" ", PlayerPrefs.GetString("serverurl"), PlayerPrefs.GetString("apino"),
            PlayerPrefs.GetString("issize"), PlayerPrefs.GetFloat("sizeease")));
        // After saving, the path URL and the remote URL are rebuilt from the new serverurl.
        Assert.Contains("url:http://127.0.0.1:18101/czm/zfacepublic/GetPath", Log);
        Assert.Contains("remoteurl:http://127.0.0.1:18101/ralsatia_zk/", Log);
        // The test expects no second web view to exist after saving.
        Assert.Throws<ArgumentException>(() => TabletConsole.Find("webview#2"));
        var frame = Get<UniWebView>("webview").m_frame;
        // The frame is the saved resolution times sizeease: 1024×2.5 = 2560 and 768×2.5 = 1920.
        Assert.Equal(new[] { 0f, 0f, 2560f, 1920f }, new[] { frame.x, frame.y, frame.width, frame.height });
        Assert.Contains("webview add js: function scaleDom", Log);
        // A page this large is scaled down, so a factor below one is sent to the page.
        Assert.Contains("webview js: scaleDom(0.8332", Log);
    }

    // The page takes the space's resolution times sizeease, and is scaled down only when larger than the screen.
    [Fact]
    public void ScaledWebViewFollowsTheResolutionAtStartUp()
    {
        Installed();
        PlayerPrefs.SetString("issize", "true");
        PlayerPrefs.SetFloat("sizeease", 2.5f);
        PlayerPrefs.SetFloat("resolution_ratio_w", 512);
        PlayerPrefs.SetFloat("resolution_ratio_h", 320);
        Open();
        // 512×2.5 = 1280 wide, small enough that no scaleDom call is made.
        Assert.Equal(1280f, Get<UniWebView>("webview").m_frame.width);
        Assert.DoesNotContain("webview js: scaleDom", Log);
        // The player is reset so the scene starts again with the new resolution.
        Player.Reset();
        PlayerPrefs.SetFloat("resolution_ratio_w", 1280);
        PlayerPrefs.SetFloat("resolution_ratio_h", 400);
        Open();
        // 400×2.5 = 1000 high and 1280×2.5 = 3200 wide. This larger page gets scaleDom(0.8).
        Assert.Equal(1000f, Get<UniWebView>("webview").m_frame.height);
        Assert.Contains("webview js: scaleDom(0.8)", Log);
    }

    [Fact]
    public void SkinFromThePackageStylesTheBackgroundWhenShown()
    {
        Installed();
        string skin = data + "/main/skin/main/";
        Directory.CreateDirectory(skin);
        // The files come from the package folder copied next to the test binaries. They are placed
        // where an unpacked package keeps its skin.
        foreach (var f in new[] { "bg.png", "color.xml" }) File.Copy(System.AppContext.BaseDirectory + "package/skin/main/" + f, skin + f);
        Open();
        // The sprite is loaded after the scene opens, so the test waits for it on the real clock.
        Assert.True(Frames.Until(() => Get<Image>("backbg").sprite != null));
        Assert.Equal(64, Get<Image>("backbg").sprite.texture.width);
        var color = Get<Text>("info").color;
        // Colour channels are floats from 0 to 1. They are scaled to 0–255 and rounded so that
        // they compare as whole numbers.
        Assert.Equal(new[] { 255, 136, 0, 255 }, new[] { color.r, color.g, color.b, color.a }.Select(c => (int)System.Math.Round(c * 255)));
    }
}
