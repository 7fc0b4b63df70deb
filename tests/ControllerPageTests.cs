/*
 * Tests of the controller pages opened by the pptcontroller, piccontroller, videocontroller,
 * webcontroller and customcontent links. Each test binds listeners on the client port 16871 and on
 * a player, PPT or preview port, feeds the item list on 16888, clicks buttons, and compares the
 * exact, ordered texts each listener got. Back must then destroy the page and show the web view.
 * Unless isbackclose=false, back also sends back and execlose to the client.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ControllerPageTests : SceneTest
{
    static void Clicks(string page, params string[] methods) { foreach (var m in methods) Do("click " + page + " click_" + m); }
    /// <summary>
    /// Builds a string of the 1-based indices of the first n items whose selGb is active; with only
    /// the second of three selected, it is "2".
    /// </summary>
    static string Sel(int n = 3) { return string.Concat(Enumerable.Range(1, n).Select(i => Get<PPTItem>("PPTItem#" + i).selGb.activeSelf ? i.ToString() : "")); }

    // Back destroys the page and shows the web view again.
    void Back(string page)
    {
        Clicks(page, "back");
        Frames.Step(0.1f);
        Assert.False(Shown(page + "(Clone)"));
        // Only the log written after this point is searched, so an earlier "shown" line can't
        // satisfy the check.
        int n = Log.Length;
        Do("screen");
        Assert.Contains("(web view shown", Log.Substring(n));
    }

    void List(string answer)
    {
        // Items in an answer are separated by <;>; waiting for the received line means the list
        // has arrived before the test goes on.
        Device.Send(16888, answer);
        Assert.True(Logged("rec return val:" + answer));
    }

    [Fact]
    public void PptListPickStepsCloseAndBack()
    {
        Installed();
        using (var client = Device.Udp(16871))
        using (var ppt = Device.Udp(16811))
        {
            Open();
            Do("uniwebview://pptcontroller?client_ip=127.0.0.1&title=PPT");
            Assert.True(client.Got("yzt_zk#getpptlist#127.0.0.1"));
            Assert.Equal("PPT", TextOf("titleinfo"));
            List("ralsatia#getpptlisted#a<;>b");
            Assert.Equal(new[] { "a", "b" }, new[] { TextOf("title"), TextOf("title#2") });
            Do("click PPTItem#2 click");
            Assert.True(client.Got("yzt#ppt#play_ppt_name#b"));
            // pptone, pptuppage, pptup, pptnext, pptnextpage and pptlast map to first, previous,
            // preStep, nextStep, next and last on port 16811, and close to yzt#ppt#close there;
            // the pick went to the client instead.
            Clicks("PPTPage", "pptone", "pptuppage", "pptup", "pptnext", "pptnextpage", "pptlast", "close");
            Back("PPTPage");
            Assert.True(ppt.Got("yzt#ppt#close"));
            Assert.Equal(new[] { "first", "previous", "preStep", "nextStep", "next", "last" }.Select(s => "yzt#ppt#play_ppt_" + s).Append("yzt#ppt#close"), ppt.Texts);
            Assert.True(client.Got("yzt#ppt#back"));
            Assert.Contains("yzt#execlose#", client.Texts);
        }
    }

    [Fact]
    public void PptBackWithoutCloseSendsNothing()
    {
        Installed();
        using (var client = Device.Udp(16871))
        using (var ppt = Device.Udp(16811))
        {
            Open();
            Do("uniwebview://pptcontroller?client_ip=127.0.0.1&title=PPT&isbackclose=false");
            Assert.True(client.Got("getpptlist"));
            Back("PPTPage");
            // The condition never holds, so this only waits 0.5 for anything sent late.
            Frames.Until(() => false, 0.5f);
            Assert.Empty(ppt.Texts);
            Assert.Single(client.Texts);
        }
    }

    // The selection wraps both ways.
    [Fact]
    public void PicturesListStepsWrapFillCloseAndBack()
    {
        Installed();
        using (var client = Device.Udp(16871))
        using (var player = Device.Udp(18001))
        {
            Open();
            Do("uniwebview://piccontroller?client_ip=127.0.0.1&title=Pics");
            Assert.True(client.Got("yzt_zk#getpiclist#127.0.0.1"));
            List("ralsatia#getpiclisted#a<;>b<;>c");
            // Select is lazy, so the clicks run only when ToArray is called in the assertion, each
            // followed by reading the selection; from the start pptuppage wraps to 3, pptnextpage
            // wraps to 1 and then gives 2, pptlast gives 3 and pptone 1.
            var seen = new[] { "pptuppage", "pptnextpage", "pptnextpage", "pptlast", "pptone" }.Select(m => { Clicks("PicPage", m); return Sel(); });
            Assert.Equal(new[] { "3", "1", "2", "3", "1" }, seen.ToArray());
            Do("click PPTItem#2 click");
            Assert.Equal("2", Sel());
            Assert.True(client.Got("yzt#ppt#play_pic_name#b"));
            Clicks("PicPage", "fill", "normal", "close");
            Back("PicPage");
            Assert.True(player.Got("yzt#play_picStretchNormal"));
            // The player gets _previous and _next for stepping, _index#1000 and _index#0 for last
            // and first, then the stretch modes; the pick went to the client.
            Assert.Equal(new[] { "_previous", "_next", "_next", "_index#1000", "_index#0", "StretchFill", "StretchNormal" }.Select(s => "yzt#play_pic" + s), player.Texts);
            Assert.True(client.Got("yzt#ppt#back"));
            Assert.Contains("yzt#execlose#", client.Texts);
        }
    }

    [Fact]
    public void VideoListPickControlsCloseAndBack()
    {
        Installed();
        using (var client = Device.Udp(16871))
        using (var player = Device.Udp(18001))
        {
            Open();
            Do("uniwebview://videocontroller?client_ip=127.0.0.1&title=Video&is_newplay=false");
            Assert.True(client.Got("ralsatia_zk#getvideolist#127.0.0.1"));
            Assert.Equal("Video", TextOf("titleinfo"));
            List("ralsatia#getvideolisted#a<;>b");
            Do("click PPTItem#2 click");
            Assert.True(client.Got("ralsatia#ppt#play_video_name#b"));
            var sent = new[] { "pptnextpage", "pptuppage", "pptone", "pptlast", "fill", "normal", "play", "pause", "replay", "Voice0", "Voice25", "Voice50", "Voice75", "Voice100", "forward", "rewind", "close" };
            // After item 2 is picked, nextpage wraps to 1 and uppage wraps back to 2.
            Clicks("VideoPage", sent.Take(2).ToArray());
            Assert.Equal("2", Sel(2));
            Clicks("VideoPage", sent.Skip(2).ToArray());
            Back("VideoPage");
            Assert.True(player.Got("ralsatia#rewind"));
            // play sends play_movie with no suffix and pause sends pause_movie; close adds nothing
            // to the player's texts.
            Assert.Equal(new[] { "_next", "_previous", "_index#0", "_index#1000", "StretchFill", "StretchNormal", "" }.Select(s => "ralsatia#play_movie" + s)
                .Concat(new[] { "pause_movie", "replay", "Voice0", "Voice25", "Voice50", "Voice75", "Voice100", "forward", "rewind" }.Select(s => "ralsatia#" + s)), player.Texts);
            Assert.True(client.Got("ralsatia#ppt#back"));
            Assert.Contains("ralsatia#execlose#", client.Texts);
        }
    }

    // A new player takes other names; without the client the list and the picks go to the player; back may send nothing.
    [Fact]
    public void VideoNewPlayerWithoutClient()
    {
        Installed();
        using (var client = Device.Udp(16871))
        using (var player = Device.Udp(18001))
        {
            Open();
            Do("uniwebview://videocontroller?client_ip=127.0.0.1&title=V&is_newplay=true&is_sendclient=false&isbackclose=false");
            Assert.True(player.Got("ralsatia_zk#getvideonewlist#127.0.0.1"));
            List("ralsatia#getvideolisted#a<;>b");
            // Without #n the first item, a, is clicked, and the pick goes to the player as
            // play_videonew_name.
            Do("click PPTItem click");
            Assert.True(player.Got("ralsatia#ppt#play_videonew_name#a"));
            Back("VideoPage");
            Frames.Until(() => false, 0.5f);
            // Only the list request and the pick arrived, so back sent nothing.
            Assert.Equal(2, player.Texts.Length);
            Assert.Empty(client.Texts);
        }
    }

    [Fact]
    public void WebListPickAndEachStepPlaysThatPage()
    {
        Installed();
        using (var client = Device.Udp(16871))
        {
            Open();
            Do("uniwebview://webcontroller?client_ip=127.0.0.1&title=Web");
            Assert.True(client.Got("ralsatia_zk#getweblist#127.0.0.1"));
            List("ralsatia#getweblisted#a<;>b<;>c");
            Do("click PPTItem#2 click");
            Clicks("WebPage", "pptnextpage", "pptnextpage", "pptuppage", "pptone", "pptlast", "close");
            Assert.Equal("3", Sel());
            Back("WebPage");
            Assert.True(client.Got("ralsatia#ppt#back"));
            // Each move sends play_web_name with the newly selected item: from b, next gives c,
            // next wraps to a, up wraps to c, first gives a and last gives c; Skip(1) drops the
            // list request.
            Assert.Equal(new[] { "b", "c", "a", "c", "a", "c" }.Select(s => "ralsatia#ppt#play_web_name#" + s).Append("ralsatia#execlose#").Append("ralsatia#ppt#back"), client.Texts.Skip(1));
        }
    }

    [Fact]
    public void CustomContentSendsTheTypedText()
    {
        Installed();
        using (var preview = Device.Udp(19300))
        {
            Open();
            Do("uniwebview://customcontent?send_ip=127.0.0.1&send_port=19300&title=Custom");
            Assert.Equal("Custom", TextOf("m_title"));
            Do("type m_input 你好 hall");
            Do("click CustomContentPage click");
            // The typed text, space included, follows content# unchanged.
            Assert.True(preview.Got("ralsatia#content#你好 hall"));
            Back("CustomContentPage");
        }
    }
}
