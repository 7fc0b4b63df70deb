using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RemoteDesktopTests : SceneTest
{
    // A 1920x1080 JPEG's header padded to 100 bytes, sent to the tablet's 60169 as 10 datagrams.
    internal static void Picture()
    {
        // The header bytes are copied to the start of a zeroed 100-byte array.
        var b = new byte[100];
        new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 74, 70, 73, 70, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0,
            0xFF, 0xC0, 0, 11, 8, 4, 56, 7, 128, 1, 1, 0x11, 0, 0xFF, 0xD9 }.CopyTo(b, 0);
        for (int i = 0; i < 10; i++) Device.Send(60169, b.Skip(i * 10).Take(10).ToArray());
    }

    /// <summary>
    /// A real sleep, because UDP datagrams can arrive after the virtual frames have already run.
    /// </summary>
    static void Wait() { System.Threading.Thread.Sleep(300); }
    static void Click(string method) { Do("click script " + method); }
    /// <summary>
    /// The size is compared as Vector2's text, with one decimal, as in "(2560.0, 1440.0)".
    /// </summary>
    static string Size { get { return Get<RawImage>("remoteRender").rectTransform.sizeDelta.ToString(); } }

    // The PC answers with a 1920x1080 picture, fitted to 2560x1440 (scale 4/3, 80 down).
    void StartRemote(Device pc, string args)
    {
        Installed();
        Open();
        // The ip parameter points the tablet at the PC device listening on 127.0.0.2.
        Do("uniwebview://remote?ip=127.0.0.2&width=1920&" + args);
        Assert.True(pc.Got("ralsatia#start"));
        Picture();
        Assert.True(Frames.Until(() => Size == "(2560.0, 1440.0)"));
    }

    [Fact]
    public void RemoteDesktopShowsTheScreenForwardsTouchesAndEnds()
    {
        using (var pc = Device.Udp(60168, "127.0.0.2"))
        using (var screen = Device.Udp(60169, "127.0.0.2"))
        {
            StartRemote(pc, "isfull=true");
            Assert.True(screen.Got("ralsatia#sendScrSize#") && screen.Got("ralsatia#sendScreen#"));
            Assert.Contains("ralsatia#setwidth#1920", pc.Texts);
            // A drag from (1280, 800) of (100, 40) maps the start to (960, 540) at scale 0.75. The
            // move becomes (75, -30), with y flipped, so it ends at (1035, 510).
            Do("drag 1280 800 100 40");
            Frames.Step(0.2f);
            Assert.True(pc.Got("ralsatia#touchend#0#1035#510"));
            Assert.Contains("ralsatia#touchbegin#0#960#540", pc.Texts);
            Assert.Contains("ralsatia#tm#0,75,-30", pc.Texts);
            Click("click_end");
            Assert.True(pc.Got("ralsatia#end"));
            Assert.False(Shown("remoteView"));
            Assert.Contains("shown", Get<UniWebView>("webview").ScreenText);
        }
    }

    [Fact]
    public void WidthIsCappedByTheRemoteScreenAndSizesRefit()
    {
        using (var pc = Device.Udp(60168, "127.0.0.2"))
        {
            StartRemote(pc, "isfull=true");
            // The remote screen reports 1600x900, which the width buttons may not exceed.
            Device.Send(60169, "ralsatia#scrsize#1600#900");
            Wait();
            Click("click_05k");
            Click("click_4k");
            // Among the width commands sent, 1600 is the capped one.
            Assert.True(pc.Got("ralsatia#setwidth#1600"));
            Assert.Contains("ralsatia#setwidth#540", pc.Texts);
            Click("click_large");
            // 2816x1584 is 1.1 times the fitted 2560x1440.
            Assert.Equal("(2816.0, 1584.0)", Size);
            Click("click_oldsize");
            Assert.Equal("(3840.0, 2160.0)", Size);
            Click("click_autosize");
            Click("click_reduce");
            // 2304x1296 is 0.9 times the fitted size. In autosize mode it returns to the fitted
            // size after 0.3 s of frames.
            Assert.Equal("(2304.0, 1296.0)", Size);
            Frames.Step(0.3f);
            Assert.Equal("(2560.0, 1440.0)", Size);
        }
    }

    [Fact]
    public void DragMovesTheCursorWhenTheWidthKeepsItsDefault()
    {
        using (var pc = Device.Udp(60168, "127.0.0.2"))
        {
            StartRemote(pc, "isfull=true&width=-1");
            Do("drag 1280 800 100 40");
            Assert.True(pc.Got("ralsatia#touchend#0#1035#510"));
            // With the default width the drag distance is sent unscaled, (100, -40). The end point
            // is still (1035, 510).
            Assert.Contains("ralsatia#tm#0,100,-40", pc.Texts);
        }
    }

    [Fact]
    public void RectStartInMouseModeAndDragMode()
    {
        using (var pc = Device.Udp(60168, "127.0.0.2"))
        {
            StartRemote(pc, "isfull=false&rect=0,0,800,600&istouch=false");
            Assert.Contains("#0,0,800,600", pc.Texts.First(t => t.StartsWith("ralsatia#startRectScreen#")));
            Do("drag 1280 800 100 40");
            Frames.Step(0.2f);
            // In mouse mode the same drag sends mouse commands with '#' between fields, not touch
            // commands.
            Assert.True(pc.Got("ralsatia#mouseup#0#1035#510"));
            Assert.Contains("ralsatia#mousedown#0#960#540", pc.Texts);
            Assert.Contains("ralsatia#mousemove#0#75#-30", pc.Texts);
            Click("click_drag_open");
            Assert.True(Shown("dragBtnArr1"));
            Do("drag 1280 800 100 40");
            Frames.Step(0.2f);
            Click("click_drag_close");
            Assert.True(pc.Got("ralsatia#twomouserightdown#0#1035#510"));
            Assert.Contains("ralsatia#mouserightdown#0#960#540", pc.Texts);
            // In drag mode the move is sent with commas, and right-button commands frame the drag.
            Assert.Contains("ralsatia#mousemove#0,75,-30", pc.Texts);
            Assert.Contains("ralsatia#mouserightup#0#1035#510", pc.Texts);
        }
    }

    [Fact]
    public void ButtonsHeartbeatPinchMenusAndFrameRates()
    {
        using (var pc = Device.Udp(60168, "127.0.0.2"))
        using (var screen = Device.Udp(60169, "127.0.0.2"))
        {
            StartRemote(pc, "isfull=true&pinch=2");
            Click("click_start");
            Frames.Step(3.1f);
            Do("pinch script 100");
            Frames.Step(0.1f);
            foreach (var m in new[] { "click_doubleclick", "click_rightclick", "click_enterclick", "click_mouseleft_down", "click_mouseleft_up", "click_child", "click_hideKeyboard" }) Click(m);
            Assert.True(pc.Got("ralsatia#mouseup#100#100#100"));
            // The first two texts are skipped because the joined sequence below starts with the
            // startWindow command.
            var sent = string.Join(",", pc.Texts.Skip(2));
            Assert.Equal("ralsatia#startWindow#" + TabletConsole.Find("script").GetComponent<Y_RemoteMain>().hov_ip + "#zk_touchview,ralsatia#heart,ralsatia#mousewheel#20,"
                + "ralsatia#mousedown#0#0#0,ralsatia#mouseup#0#0#0,ralsatia#mousedown#0#0#0,ralsatia#mouseup#0#0#0,ralsatia#twomouserightdown#0#0#0,ralsatia#twomouserightup#0#0#0,"
                + "ralsatia#KeyDown#Enter,ralsatia#KeyUp#Enter,ralsatia#mousedown#100#100#100,ralsatia#mouseup#100#100#100", sent);
            Frames.Step(0.9f);
            Assert.Equal(Get<Transform>("leftContainerPos1").position, Get<Transform>("leftContainers").position);
            Assert.Equal(Get<Transform>("KeyboardPos1").position, Get<Transform>("KeyboardView").position);
            Assert.True(Shown("removebtn"));

            // sendScreen every 0.5 s, 0.05 s, 0.12 s (in frames of 0.05 s: 0.15 s) for 2 s
            int[] counts = new[] { "click_lowframe", "click_highframe", "click_centerframe" }.Select(m =>
            {
                Click(m);
                // Half a second of frames plus a real wait lets the new rate take over and its
                // datagrams arrive before the baseline count.
                Frames.Step(0.5f);
                Wait();
                int n = screen.Texts.Count(t => t.StartsWith("ralsatia#sendScreen#"));
                Frames.Step(2f);
                Wait();
                return screen.Texts.Count(t => t.StartsWith("ralsatia#sendScreen#")) - n;
            }).ToArray();
            // Over 2 s: 2/0.5 = 4 and 2/0.05 = 40. The 0.12 s interval runs as 0.15 s, three 0.05
            // s frames, giving 13.
            Assert.Equal(new[] { 4, 40, 13 }, counts);
        }
    }

    [Fact]
    public void LosingFocusEndsTheRemoteDesktop()
    {
        using (var pc = Device.Udp(60168, "127.0.0.2"))
        {
            StartRemote(pc, "isfull=true");
            // Losing application focus ends the session as click_end does.
            Do("focus false");
            Assert.True(pc.Got("ralsatia#end"));
            Assert.False(Shown("remoteView"));
        }
    }

    [Fact]
    public void KeyboardSendsKeysShiftArrowsAndCombinations()
    {
        using (var pc = Device.Udp(60168, "127.0.0.2"))
        {
            Installed();
            Open();
            Do("uniwebview://remote?ip=127.0.0.2&isfull=true");
            // Without width or rect parameters the session starts with startScreen.
            Assert.True(pc.Got("ralsatia#startScreen#"));
            Do("tap A");
            Do("tap Shift");
            // While Shift is on, key 1 shows its shifted label.
            Assert.Equal("!", TextOf("1/label"));
            Assert.True(Shown("ShiftGb0"));
            Do("tap 1");
            Do("tap Shift");
            Assert.Equal("1", TextOf("1/label"));
            Assert.Equal("!", TextOf("1/shifted"));
            Do("click keyboard click_up");
            Do("tap Ctrl+Alt+Del");
            Do("tap Alt+F4");
            Do("tap Shift+ctrl");
            string keys = "Down#A Up#A Down#Shift Down#1 Up#1 Up#Shift Down#Up Up#Up Down#Ctrl Down#Alt Down#Del Up#Ctrl Up#Alt Up#Del "
                + "Down#Alt Down#F4 Up#Alt Up#F4 Down#Ctrl Down#Shift Up#Ctrl Up#Shift";
            // Substring(12) drops "ralsatia#Key", leaving, for example, "Down#A". A combination
            // presses every key in order, then releases them in the same order.
            Assert.True(Frames.Until(() => keys == string.Join(" ", pc.Texts.Where(t => t.StartsWith("ralsatia#Key")).Select(t => t.Substring(12))), 2));
        }
    }
}
