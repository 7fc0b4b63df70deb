using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CameraTests : SceneTest
{
    // Camera and preview at 127.0.0.2 (18602, preview 19400), printer 127.0.0.2:19401; pictures from the server stand-in.
    void OpenCamera()
    {
        Installed();
        PlayerPrefs.SetString("space_url", "http://127.0.0.1:18400");
        Open();
        // printtime=3 is where the print countdown later starts; typename and typeid give two
        // entries, A and B, with ids 48 and 49, and typeindex is 0.
        Do("uniwebview://cameratake?ip=127.0.0.2&previewip=127.0.0.2&previewport=19400&printip=127.0.0.2&printport=19401&typename=A,B&typeid=48,49&typeindex=0&printtime=3");
    }

    static void Click(string page, string method) { Do("click " + page + " " + method); }
    /// <summary>
    /// Counts exact matches only, so the text must equal the whole message, suffix included.
    /// </summary>
    static int Count(Device d, string text) { return d.Texts.Count(t => t == text); }

    [Fact]
    public void CameraTakeShowsLiveFramesAndSendsCommands()
    {
        // Both listeners must exist before OpenCamera, or the caminit sent on opening and the
        // later sendCamera to the screen would be missed.
        using (var cam = Device.Udp(18602, "127.0.0.2"))
        using (var screen = Device.Udp(60169, "127.0.0.2"))
        {
            OpenCamera();
            Assert.True(cam.Got("ralsatia#caminit"));
            Assert.True(Shown("m_initText"));
            // After stepping 2.2, the init text is hidden and the camera is started: the screen
            // gets sendCamera with the app's address, and the camera gets OpenTake.
            Frames.Step(2.2f);
            Assert.False(Shown("m_initText"));
            Assert.True(screen.Got("ralsatia#sendCamera#127.0.0.1") && cam.Got("ralsatia#OpenTake"));
            RemoteDesktopTests.Picture();
            var view = Get<RawImage>("CameraTake(Clone)/remoteRender").rectTransform;
            // Incoming frames must resize the render view to 1700 x 956; comparing
            // sizeDelta.ToString means the check relies on Unity's one-decimal formatting.
            Assert.True(Frames.Until(() => view.sizeDelta.ToString() == "(1700.0, 956.0)"));

            // Of the two takes in a row, only one TakePic is expected, since the sequence checked
            // below starts with a single TakePic followed by zoomsmall; click_closedooe shows up
            // as closedoor.
            foreach (var m in new[] { "click_take", "click_take", "click_small", "click_normal", "click_big", "click_initFocus", "click_openCamera", "click_closeCamera", "click_opendoor", "click_closedooe" })
                Click("CameraTake", m);
            // After stepping 1.1, a further take is accepted and gives the second TakePic.
            Frames.Step(1.1f);
            Click("CameraTake", "click_take");
            Assert.True(cam.Got("ralsatia#closedoor") && Frames.Until(() => Count(cam, "ralsatia#TakePic") == 2));
            Assert.Equal(2, Count(cam, "ralsatia#ipadip#127.0.0.1"));
            // Starting at the first TakePic drops what opening sent, and getstate and ipadip texts
            // are removed because they can fall between the clicks; ipadip was checked above as
            // two texts, as many as the TakePic texts.
            var sent = cam.Texts.SkipWhile(t => t != "ralsatia#TakePic").Where(t => !t.StartsWith("ralsatia#getstate") && !t.StartsWith("ralsatia#ipadip"));
            Assert.Equal("ralsatia#TakePic ralsatia#zoomsmall ralsatia#zoomnormal ralsatia#zoombig ralsatia#focusinit ralsatia#OpenTake ralsatia#CloseTake ralsatia#opendoor ralsatia#closedoor ralsatia#TakePic",
                string.Join(" ", sent));

            Click("CameraTake", "click_initCamera");
            Assert.True(Frames.Until(() => Count(cam, "ralsatia#caminit") == 2));
            Click("CameraTake", "click_back");
            Frames.Step(0.1f);
            Assert.False(Shown("CameraTake(Clone)"));
            // Leaving the page must bring the closedoor count to three.
            Assert.True(Frames.Until(() => Count(cam, "ralsatia#closedoor") == 3));
            Assert.Contains("shown", Get<UniWebView>("webview").ScreenText);
        }
    }

    // Both pages listen on 60169: the one opened last gets the pictures, the remote desktop again once the camera page is gone.
    [Fact]
    public void CameraTakeAfterRemoteDesktopAndBackShowFrames()
    {
        using (var pc = Device.Udp(60168, "127.0.0.2"))
        {
            Installed();
            Open();
            Do("uniwebview://remote?ip=127.0.0.2&isfull=true&width=1920");
            RemoteDesktopTests.Picture();
            var remote = Get<RawImage>("remoteRender");
            Assert.True(Frames.Until(() => remote.texture != null));
            // Ends the remote desktop before the camera page opens; the camera page's own render
            // view must then get the frames.
            Do("click script click_end");
            Do("uniwebview://cameratake?ip=127.0.0.2&previewip=127.0.0.2&previewport=19400&printip=127.0.0.2&printport=19401&typename=A,B&typeid=48,49&typeindex=0&printtime=3");
            RemoteDesktopTests.Picture();
            Assert.True(Frames.Until(() => Get<RawImage>("CameraTake(Clone)/remoteRender").texture != null));
            Click("CameraTake", "click_back");
            Frames.Step(0.1f);
            // Clearing the texture first means the last wait passes only if new frames reach the
            // remote desktop after the camera page is closed, not because of the old texture.
            remote.texture = null;
            Do("uniwebview://remote?ip=127.0.0.2&isfull=true&width=1920");
            RemoteDesktopTests.Picture();
            Assert.True(Frames.Until(() => remote.texture != null));
        }
    }

    [Fact]
    public void SilentCameraStateAndErrorsDriveTheAlert()
    {
        using (var cam = Device.Udp(18602, "127.0.0.2"))
        {
            OpenCamera();
            // With no camera answer, after 15.1 a getstate request has gone out but no alert is
            // shown; 5 more lead to four getstate requests in all and to the alert with
            // m_CamStateGb1.
            Frames.Step(15.1f);
            Assert.True(cam.Got("ralsatia#getstate#127.0.0.1"));
            Assert.False(Shown("m_camAlert"));
            Frames.Step(5f);
            Assert.True(Frames.Until(() => Count(cam, "ralsatia#getstate#127.0.0.1") == 4));
            Assert.True(Shown("m_camAlert") && Shown("m_CamStateGb1"));

            // State 1 hides the alert, swaps m_CamStateGb1 for m_CamStateGb0 and makes the app
            // send OpenTake a second time; state 0 afterwards brings the alert back.
            Device.Send(16888, "ralsatia#camerastate#1");
            Assert.True(Frames.Until(() => !Shown("m_camAlert")));
            Assert.True(Shown("m_CamStateGb0") && !Shown("m_CamStateGb1"));
            Assert.True(Frames.Until(() => Count(cam, "ralsatia#OpenTake") == 2));
            Device.Send(16888, "ralsatia#camerastate#0");
            Assert.True(Frames.Until(() => Shown("m_camAlert")));
            // The text after cameraerror# is shown appended to the m_info message.
            Device.Send(16888, "ralsatia#cameraerror#busy");
            Assert.True(Frames.Until(() => TextOf("m_info") == "相机客户端返回错误：busy"));
        }
    }

    [Fact]
    public void TakenPictureIsSavedPreviewedAndPrinted()
    {
        using (StandInServer.ServerHost.Start(18400))
        using (var preview = Device.Udp(19400, "127.0.0.2"))
        using (var printer = Device.Udp(19401, "127.0.0.2"))
        {
            OpenCamera();
            // A preview path from the camera opens CameraTakePicPage and loads the picture; the
            // log line 加载完成 marks the load, and the image is then sized 200 x 300.
            Device.Send(16888, "ralsatia#camerapreview#pictures/b.jpg");
            Assert.True(Frames.Until(() => Log.Contains("加载完成")));
            Assert.Equal("(200.0, 300.0)", Get<RawImage>("CameraTakePicPage(Clone)/img").rectTransform.sizeDelta.ToString());
            const string page = "CameraTakePicPage";
            Click(page, "click_save");
            // Saving must end with 图片上传完毕 in info, the next-page buttons shown and the page's
            // alert hidden.
            Assert.True(Frames.Until(() => TextOf(page + "(Clone)/info") == "图片上传完毕"));
            Assert.True(Shown("nextPage") && !Shown(page + "(Clone)/alert"));
            Click(page, "click_preview");
            // Preview and print both send the full URL, which is space_url plus the picture path.
            Assert.True(preview.Got("ralsatia#preview#http://127.0.0.1:18400/pictures/b.jpg"));
            Click(page, "click_next_print");
            Assert.True(Shown("m_printAlert"));
            Click(page, "click_alert_affirm");
            Assert.True(printer.Got("ralsatia#printurl#http://127.0.0.1:18400/pictures/b.jpg"));
            // The countdown starts from printtime=3 of the link; after stepping 4.5 it has
            // finished.
            Assert.Equal("打印倒计时：3秒", TextOf("printText"));
            Frames.Step(4.5f);
            Assert.Equal("打印完毕", TextOf("printText"));
        }
    }

    // A missing picture, then the server gone: each failure is reported, no error picture is shown, the overlay goes.
    [Fact]
    public void FailedDownloadsAndUploadReportTheError()
    {
        const string page = "CameraTakePicPage(Clone)", list = "CameraPictureList(Clone)";
        using (StandInServer.ServerHost.Start(18400))
        {
            OpenCamera();
            Device.Send(16888, "ralsatia#camerapreview#pictures/missing.jpg");
            // The missing file gives a 404 in the log and no load line, and the image keeps no
            // texture.
            Assert.True(Logged("404"));
            Assert.DoesNotContain("加载完成", Log);
            Assert.Null(Get<RawImage>(page + "/img").texture);
            Click(page, "click_save");
            Assert.True(Frames.Until(() => TextOf(page + "/info") == "图片上传完毕"));
            Click(page, "click_next_list");
            // Split gives one more part than there are matches, so > 2 means at least two 404s,
            // for the page picture and for the list item; a single 404 gives 2 parts and keeps
            // waiting.
            Assert.True(Frames.Until(() => Log.Split("404").Length > 2));
            Assert.Null(Get<CameraPictureItem>("CameraPictureItem#1").img.texture);
            Click(list, "click_back");
        }
        // With the server stopped, save must hide the alert and leave info changed from 开始上传图片,
        // and the list must put a non-empty text in its own info.
        Click(page, "click_save");
        Assert.True(Frames.Until(() => !Shown(page + "/alert")));
        Assert.NotEqual("开始上传图片", TextOf(page + "/info"));
        Click(page, "click_next_list");
        Assert.True(Frames.Until(() => TextOf(list + "/info") != ""));
    }

    [Fact]
    public void TakenPictureBigViewListRetakeAndHome()
    {
        using (StandInServer.ServerHost.Start(18400))
        using (var cam = Device.Udp(18602, "127.0.0.2"))
        using (var screen = Device.Udp(60169, "127.0.0.2"))
        {
            OpenCamera();
            Frames.Step(2.2f);
            const string page = "CameraTakePicPage(Clone)";
            // Sends a preview, waits until the big image has a texture, then waits 200 ms so
            // screen texts still arriving land before the clear; the later Assert.Empty sees only
            // what happened after.
            System.Action preview = () =>
            {
                Device.Send(16888, "ralsatia#camerapreview#pictures/b.jpg");
                Assert.True(Frames.Until(() => Shown(page) && Get<RawImage>(page + "/img_big").texture != null));
                Thread.Sleep(200);
                screen.received.Clear();
            };
            preview();
            // Two smallpic clicks end with the big view, scrollView, shown.
            Click(page, "click_smallpic");
            Click(page, "click_smallpic");
            Assert.True(Shown("scrollView"));
            // One scroll step is expected to leave img_big at 220 x 330.
            Do("scroll 1");
            Frames.Step(0.05f);
            Assert.Equal("(220.0, 330.0)", Get<RawImage>(page + "/img_big").rectTransform.sizeDelta.ToString());
            // Two mouse events close the big view; after 200 ms the screen listener must have got
            // nothing.
            Do("mouse 100 100");
            Do("mouse 100 100");
            Frames.Step(0.2f);
            Assert.False(Shown("scrollView"));
            Thread.Sleep(200);
            Assert.Empty(screen.Texts);

            Click(page, "click_next_list");
            Assert.True(Shown("CameraPictureList(Clone)"));
            // Retake closes the picture page and restarts the camera, giving a second caminit and
            // another sendCamera to the screen.
            Click(page, "click_next_retake");
            Frames.Step(0.2f);
            Assert.False(Shown(page));
            Assert.True(Frames.Until(() => Count(cam, "ralsatia#caminit") == 2) && screen.Got("ralsatia#sendCamera#"));

            preview();
            Click(page, "click_next_home");
            Frames.Step(0.1f);
            Assert.False(Shown("CameraTake(Clone)"));
            Assert.Contains("shown", Get<UniWebView>("webview").ScreenText);
        }
    }

    [Fact]
    public void RegainingFocusClosesTheCameraPage()
    {
        OpenCamera();
        Assert.True(Shown("CameraTake(Clone)"));
        // Focus coming back closes the camera page and shows the web view again.
        Do("focus true");
        Frames.Step(0.1f);
        Assert.False(Shown("CameraTake(Clone)"));
        Assert.Contains("shown", Get<UniWebView>("webview").ScreenText);
    }
}
