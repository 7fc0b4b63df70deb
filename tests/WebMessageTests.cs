using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class WebMessageTests : SceneTest
{
    /// <summary>
    /// Every test calls this before its first message.
    /// </summary>
    void Ready() { Installed(); Open(); }
    static void Web(string message) { Do("uniwebview://" + message); }
    static byte[] Utf8(string text) { return Encoding.UTF8.GetBytes(text); }

    // The message sends exactly these bytes to the device after what it had.
    static void Sends(Device device, string message, byte[] want)
    {
        int before = device.Bytes.Length;
        Web(message);
        // The count must grow by the whole expected length before the new bytes are compared. For
        // example, 3 earlier bytes and a 2-byte want means waiting for 5 bytes, then comparing
        // bytes 3 and 4.
        Assert.True(Frames.Until(() => device.Bytes.Length >= before + want.Length));
        Assert.Equal(want, device.Bytes.Skip(before).ToArray());
    }

    /// <summary>
    /// The second click runs after the web view is gone and the background has been reactivated
    /// directly, so it checks the case where no web view exists.
    /// </summary>
    [Fact]
    public void CloseRemovesTheWebViewAndBackHidesTheBackgroundWhenNone()
    {
        Ready();
        Do("click script click_backbg");
        Assert.True(Shown("backbg"));
        Web("close");
        Frames.Step(0.1f);
        Assert.False(Shown("webview(Clone)") || Shown("backbg"));
        Main.instance.backbg.SetActive(true);
        Do("click script click_backbg");
        Assert.False(Shown("backbg"));
    }

    [Fact]
    public void SetTimeoutSleepsCountsDownAndAlerts()
    {
        Ready();
        // Sleep mode starts at once. After 2.8 seconds, only the 3 and 2 counts should have
        // appeared and sleep must still be on.
        Web("settimeout?time=3");
        Assert.Contains("webview js: Y_SetSleep('1')", Log);
        Frames.Step(2.8f);
        Assert.Contains("Y_SetInfo('　　　倒计时：3秒。')", Log);
        Assert.Contains("倒计时：2秒", Log);
        Assert.DoesNotContain("Y_SetSleep('0')", Log);
        Frames.Step(1.3f);
        Assert.Contains("倒计时：1秒", Log);
        Assert.Contains("Y_SetInfo('')", Log);
        // Removing carriage returns lets the check require the sleep-off call to be directly
        // followed by the alert line, whatever the line endings are.
        Assert.Contains("webview js: Y_SetSleep('0')\nwebview js: Y_Alert('批量指令执行完成。')", Log.Replace("\r", ""));
    }

    [Fact]
    public void SendMidSendsTheSavedMidOrZero()
    {
        using (var d = Device.Udp(19210))
        {
            Ready();
            Web("sendmid?send_ip=127.0.0.1&send_port=19210&key=k1");
            // With no saved "mid", the reply carries 0. The key from the message always comes
            // last.
            Assert.True(d.Got("ralsatia#mid#0#k1"));
            PlayerPrefs.SetString("mid", "7");
            Web("sendmid?send_ip=127.0.0.1&send_port=19210&key=k2");
            Assert.True(d.Got("ralsatia#mid#7#k2"));
        }
    }

    [Fact]
    public void PlayerArgumentsArePolledShownSetAndStopped()
    {
        using (var player = Device.Udp(18001, "127.0.0.42"))
        {
            Ready();
            Web("getplayerarg?name=vol&ip=127.0.0.42");
            string poll = "ralsatia#get_play_arg#" + Main.instance.GetAddressIP();
            // The poll must repeat, so the test waits for at least two copies within a limit of 3.
            Assert.True(Frames.Until(() => player.Texts.Count(t => t == poll) >= 2, 3));
            Device.Send(16888, "ralsatia#player#vol#it's");
            // The apostrophe in the reply is escaped with a backslash so it stays inside the
            // quoted JavaScript string.
            Assert.True(Logged("webview js: Y_SetPlayerArg('vol','it\\'s')"));
            Web("setPlayerArg?value=42");
            Assert.True(player.Got("ralsatia#set_play_position#42"));
            Web("closeplayerarg?name=vol");
            Frames.Step(0.1f);
            int polls = player.Texts.Count(t => t == poll);
            // The condition never becomes true, so this waits the full 1.5 and then confirms that
            // no more polls were sent after closing.
            Frames.Until(() => false, 1.5f);
            Assert.Equal(polls, player.Texts.Count(t => t == poll));
        }
    }

    [Fact]
    public void StatisticsAndUdpServerGoToTheServerOnlyWithItsIp()
    {
        PlayerPrefs.SetString("server_ip", "127.0.0.1");
        PlayerPrefs.SetString("server_port", "19211");
        PlayerPrefs.SetString("space_url", "http://space");
        PlayerPrefs.SetString("project_no", "P1");
        using (var server = Device.Udp(19211))
        {
            Ready();
            Web("statistics?system=sys&module=mod");
            // The fields are joined by '#' in this order: space_url, project_no, system, module,
            // device model.
            Assert.True(server.Got("ralsatia_statistics#http://space#P1#sys#mod#" + SystemInfo.deviceModel));
            Web("udp_server?val=hello");
            Assert.True(server.Got("hello"));
            PlayerPrefs.SetString("server_ip", "");
            Web("udp_server?val=quiet");
            // When server_ip is empty, nothing should arrive within 0.5.
            Assert.False(server.Got("quiet", 0.5f));
        }
    }

    [Fact]
    public void UdpCommandsSendTextFormattedTextHexAndWakeUp()
    {
        using (var d = Device.Udp(19212))
        {
            Ready();
            string to = "ip=127.0.0.1&port=19212&val=";
            // With isformat=true, each '*' becomes a double quote, so "a*b*c" is sent as a"b"c.
            // Without the flag, the next line sends the text unchanged.
            Sends(d, "udp2_string?" + to + "a*b*c&isformat=true", Utf8("a\"b\"c"));
            Sends(d, "udp2_string?" + to + "a*b", Utf8("a*b"));
            // Spaces are skipped and hex letters may be upper or lower case, so "AA 0b01" becomes
            // AA 0B 01.
            Sends(d, "udp2_hex?" + to + "AA 0b01", new byte[] { 0xAA, 0x0B, 0x01 });
            var mac = new byte[] { 1, 0x23, 0x45, 0x67, 0x89, 0xAB };
            // This is the standard wake-on-LAN packet: six 0xFF bytes followed by the MAC repeated
            // 16 times, 102 bytes in all.
            var magic = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(mac, 16).SelectMany(m => m)).ToArray();
            Sends(d, "udp2_wake?" + to + "01:23:45:67:89:AB", magic);
            Sends(d, "udp?val=hi&port=19212&ip=127.0.0.1&bool=true", Utf8("hi"));
            // bool=true sends the value as text, and bool=false parses it as hex, so "0A0B"
            // becomes 10, 11.
            Sends(d, "udp?val=0A0B&port=19212&ip=127.0.0.1&bool=false", new byte[] { 10, 11 });
        }
    }

    [Fact]
    public void TcpCommandsSendTextHexAndMappedCommandsInOrder()
    {
        using (var d = Device.Tcp(19213))
        {
            Ready();
            string to = "ip=127.0.0.1&port=19213&val=";
            Sends(d, "tcp2_string?" + to + "a*b&isformat=true", Utf8("a\"b"));
            Sends(d, "tcp2_string?" + to + "a*b", Utf8("a*b"));
            Sends(d, "tcp2_hex?" + to + "0102FF", new byte[] { 1, 2, 0xFF });
            Sends(d, "tcp?val=hi&port=19213&ip=127.0.0.1&bool=true", Utf8("hi"));
            Sends(d, "tcp?val=AB&port=19213&ip=127.0.0.1&bool=false", new byte[] { 0xAB });
            // This checks that the mapped command turns "0123-ABCD" into exactly these four bytes.
            Sends(d, "tcpFormat?" + to + "0123-ABCD", new byte[] { 0x25, 0x7A, 0xDE, 0x46 });
        }
    }

    [Fact]
    public void BadHexOrMacSendsNothingAndLaterSendsStillGo()
    {
        using (var u = Device.Udp(19214))
        using (var t = Device.Tcp(19215))
        {
            Ready();
            // Each value cannot be parsed: "ABC" has an odd number of digits, the MAC has only
            // three parts, and "zz" and "XY" are not hex.
            Web("udp2_hex?ip=127.0.0.1&port=19214&val=ABC");
            Web("udp2_wake?ip=127.0.0.1&port=19214&val=01:23:45");
            Web("udp?val=zz&port=19214&ip=127.0.0.1&bool=false");
            Web("tcp2_hex?ip=127.0.0.1&port=19215&val=XY");
            Assert.Contains("udp hex error:", Log);
            Assert.Contains("udp wake error:", Log);
            Assert.Contains("udp error:", Log);
            Assert.True(Logged("tcp send 127.0.0.1:19215 error:"));
            // Nothing listens on 19249, so the connection fails and logs an error.
            Web("tcp2_string?ip=127.0.0.1&port=19249&val=x");
            Assert.True(Logged("tcp send 127.0.0.1:19249 error:"));
            // Earlier failures must not stop later sends to the same listeners.
            Sends(u, "udp2_hex?ip=127.0.0.1&port=19214&val=01", new byte[] { 1 });
            Sends(t, "tcp2_hex?ip=127.0.0.1&port=19215&val=02", new byte[] { 2 });
        }
    }

    [Fact]
    public void LongTcpConnectionStartsReportsDataAndSends()
    {
        using (var d = Device.Tcp(19216))
        {
            Ready();
            Web("tcpLisStart?ip=127.0.0.1&port=19216&id=d1");
            Assert.True(Logged("webview js: tcpStarted('d1')"));
            Assert.True(Frames.Until(() => d.client != null));
            d.client.GetStream().Write(new byte[] { 1, 2, 0xAB, 4, 5 }, 0, 5);
            // The expected report holds the first four of the five written bytes, in uppercase
            // hex, tagged with the connection id.
            Assert.True(Logged("webview js: u3dcalljs('d1','0102AB04')"));
            Sends(d, "tcpLisSend?id=d1&val=A1B2", new byte[] { 0xA1, 0xB2 });
        }
    }

    [Fact]
    public void LongTcpConnectionsAreKeptApartById()
    {
        using (var a = Device.Tcp(19217))
        using (var b = Device.Tcp(19218))
        {
            Ready();
            Web("tcpLisStart?ip=127.0.0.1&port=19217&id=a");
            Web("tcpLisStart?ip=127.0.0.1&port=19218&id=b");
            // Both connections must be up before sending, so that the id lookups below can
            // succeed.
            Assert.True(Frames.Until(() => a.client != null && b.client != null && Log.Contains("tcpStarted('b')")));
            Web("tcpLisSend?id=c&val=01");
            Sends(b, "tcpLisSend?id=b&val=0B", new byte[] { 0x0B });
            Sends(a, "tcpLisSend?id=a&val=0A", new byte[] { 0x0A });
            // After this check, b holds only its own byte, so neither the message for unknown id c
            // nor the one for a reached it.
            Assert.Equal(new byte[] { 0x0B }, b.Bytes);
            b.client.GetStream().Write(new byte[] { 9, 9, 9, 9 }, 0, 4);
            Assert.True(Logged("u3dcalljs('b','09090909')"));
            // Data from b must be reported under 'b' only.
            Assert.DoesNotContain("u3dcalljs('a'", Log);
        }
    }

    [Fact]
    public void SetInfoPrintsAndOpenAppOpensNothingOffAndroid()
    {
        Ready();
        // The %20 is decoded to a space before the text is printed.
        Web("setInfo?info=hello%20there");
        Assert.Contains("hello there", Log);
        Web("openapp?appcom=com.example.app");
        // Off Android, the log only ends with this label and no exception is thrown.
        Assert.EndsWith("customcontent：", Log.TrimEnd());
        Assert.DoesNotContain("Exception", Log);
    }
}
