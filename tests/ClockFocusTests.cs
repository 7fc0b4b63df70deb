using System;
using System.Text.RegularExpressions;
using StandInServer;
using UnityEngine;
using Xunit;

public class ClockFocusTests : SceneTest
{
    static string Answer(double days) { return "ralsatia#checkEndDate#" + DateTime.Now.AddDays(days).ToString("yyyy-MM-dd HH:mm:ss"); }
    /// <summary>
    /// The text is escaped because texts such as callChangeLineState( contain regex characters.
    /// </summary>
    int Count(string text) { return Regex.Matches(Log, Regex.Escape(text)).Count; }

    void OpenWithServer(string port)
    {
        PlayerPrefs.SetString("server_ip", "127.0.0.1");
        PlayerPrefs.SetString("server_port", port);
        Installed();
        Open();
    }

    [Fact]
    public void ClockCheckPassesWithTheServerAndRemovesTheWebViewADayOff()
    {
        using (ServerHost.Start(18200))
        {
            OpenWithServer("18200");
            Assert.True(Logged("时间相同"));
            Assert.True(Shown("webview(Clone)") && Shown("backbg"));
            Device.Send(16888, Answer(2));
            Assert.True(Logged("该设备时间有问题"));
            Frames.Step(0.1f);
            Assert.False(Shown("webview(Clone)") || Shown("backbg"));
            Assert.True(Shown("ipadDateErrorText"));
        }
    }

    [Fact]
    public void ClockErrorNeedsMoreThanADayEitherWayAndStaysOverANewDay()
    {
        using (var server = Device.Udp(19201))
        {
            OpenWithServer("19201");
            Device.Send(16888, Answer(0.9));
            Device.Send(16888, Answer(-0.9));
            Assert.True(Frames.Until(() => Count("时间相同") == 2));
            Assert.True(Shown("webview(Clone)"));
            Device.Send(16888, Answer(-1.1));
            Assert.True(Logged("该设备时间有问题"));
            // An earlier check_time makes losing focus send a second time request, but with the
            // clock error standing the web view is not loaded again.
            PlayerPrefs.SetString("check_time", "2000-01-01");
            Do("focus false");
            Assert.True(Frames.Until(() => server.Texts.Length == 2));
            Assert.Equal(1, Count("webview load:"));
            Assert.False(Shown("webview(Clone)"));
            Assert.True(Shown("ipadDateErrorText"));
        }
    }

    [Fact]
    public void FocusResetsTheReceiverReloadsOnANewDayAndChecksTheNetwork()
    {
        using (var server = Device.Udp(19200))
        {
            OpenWithServer("19200");
            // The first time request reaches the listener within 1.1 of stepping.
            Frames.Step(1.1f);
            Assert.True(server.Got("ralsatia_zk_send_time#"));
            // On the same day, losing focus neither sends a new request nor reloads the web view.
            Do("focus false");
            Device.Send(16888, Answer(0));
            Assert.True(Logged("时间相同"));
            Assert.Equal(1, Count("webview load:"));
            Assert.Single(server.Texts);

            // On a new day, losing focus requests the time again, reloads the web view and stores
            // today's date as check_time.
            PlayerPrefs.SetString("check_time", "2000-01-01");
            Do("focus false");
            Assert.True(Frames.Until(() => server.Texts.Length == 2));
            Assert.Equal(2, Count("webview load:"));
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), PlayerPrefs.GetString("check_time"));
            Frames.Step(0.1f);
            Assert.True(Shown("webview(Clone)") && Shown("backbg"));

            // Focus coming back runs callChangeLineState once more, but only after a delay between
            // 0.9 and 1.1.
            Assert.Equal(1, Count("callChangeLineState("));
            Do("focus true");
            Frames.Step(0.9f);
            Assert.Equal(1, Count("callChangeLineState("));
            Frames.Step(0.2f);
            Assert.Equal(2, Count("callChangeLineState("));
        }
    }
}
