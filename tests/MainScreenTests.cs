/*
 * Checks start-up with an activation code, server address and UDP server port already saved. The
 * scene fills the code field, logs the path URL, asks a UDP device on the saved port for the time,
 * and opens the installed page with its background.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainScreenTests : SceneTest
{
    [Fact]
    public void StartUpReadsSettingsOpensThePackageAndAsksTheServerTime()
    {
        PlayerPrefs.SetString("activecode", "ABC123");
        PlayerPrefs.SetString("serverurl", "http://127.0.0.1:18080");
        PlayerPrefs.SetString("server_ip", "127.0.0.1");
        PlayerPrefs.SetString("server_port", "19010");
        Installed();
        using (var server = Device.Udp(19010))
        {
            Open();
            Assert.Equal("ABC123", Get<InputField>("inputield").text);
            Assert.Contains("url:http://127.0.0.1:18080/czm/zfacepublic/GetPath", Log);
            Assert.True(server.Got("ralsatia_zk_send_time#"));
            Assert.Contains("webview load: file://" + data + "/main/index.html", Log);
            Assert.True(Shown("backbg"));
            // The line-state call is expected only after more than a second of frames.
            Frames.Step(1.1f);
            Assert.Contains("webview js: callChangeLineState(", Log);
        }
    }
}
