/*
 * Drives the space pages opened by web-view links: welcome speeches, timed contents and the camera
 * picture list. Each page is loaded from a local HTTP server at the saved space URL. Helpers read
 * a page's clone by name: its info text, its number of items, and an item found by type name and
 * position. Shows waits until both the count and the info text match. Tests add, edit, activate,
 * delete, page, select and print through console clicks, and check the texts the page sends to UDP
 * preview or printer devices.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SpacePageTests : SceneTest
{
    /// <summary>
    /// The space URL is saved and the package installed before Open, so the web view and the space
    /// server are ready at start-up.
    /// </summary>
    System.IDisposable Space()
    {
        PlayerPrefs.SetString("space_url", "http://127.0.0.1:18110");
        Installed();
        var server = StandInServer.ServerHost.Start(18110);
        Open();
        return server;
    }

    static string In(string name) { return Get<InputField>(name).text; }
    static string Info(string page) { return TextOf(page + "(Clone)/info"); }
    static int Count(string page) { return TabletConsole.Find(page + "(Clone)/itemContainer").transform.childCount; }
    /// <summary>
    /// Items are found by type name and "#n", as in "WelcomingPageItem#2".
    /// </summary>
    static T Item<T>(int n) { return Get<T>(typeof(T).Name + "#" + n); }
    /// <summary>
    /// Both the item count and the info text must match, so a reload is waited for even when the
    /// count stays the same.
    /// </summary>
    static bool Shows(string page, int items, string info) { return Frames.Until(() => Count(page) == items && Info(page) == info); }

    [Fact]
    public void WelcomingSpeechListAddEditDeleteActivateAndPreview()
    {
        using (Space())
        using (var preview = Device.Udp(19110))
        {
            Do("uniwebview://welcomingspeech?preview_ip=127.0.0.1&preview_port=19110&type=51&is_reset=true");
            Assert.True(Shows("WelcomingPage", 2, ""));
            Assert.Equal("热烈欢迎考察团一行", Item<WelcomingPageItem>(2).title.text);
            Assert.Equal("1 欢迎各位领导莅临参观", TextOf("top_num") + " " + TextOf("top_title"));
            Do("click WelcomingPage click_AddWelcoming");
            Do("type addTitle 新来宾");
            Do("type addTitle_en Guests");
            // The preview sends both titles joined with '#', without saving.
            Do("click WelcomingPage click_add_preview");
            Assert.True(preview.Got("ralsatia#previewstr#新来宾#Guests"));
            Do("click WelcomingPage click_add_save");
            Assert.True(Shows("WelcomingPage", 3, "新增成功"));
            // Editing loads the item's title back into the add fields.
            Do("click WelcomingPageItem#3 click_edit");
            Assert.Equal("新来宾", In("addTitle"));
            Do("type addTitle 贵宾");
            Do("click WelcomingPage click_add_save");
            Assert.True(Shows("WelcomingPage", 3, "更新成功") && Frames.Until(() => Item<WelcomingPageItem>(3).title.text == "贵宾"));
            // Activating sends the item to the preview device and puts it in the top number and
            // title.
            Do("click WelcomingPageItem#3 click_active");
            Assert.True(preview.Got("ralsatia#active#贵宾#Guests"));
            Assert.Equal("3 贵宾", TextOf("top_num") + " " + TextOf("top_title"));
            // Selecting item 2 sets what click_preview sends.
            Do("click WelcomingPageItem#2 click");
            Do("click WelcomingPage click_preview");
            Assert.True(preview.Got("ralsatia#previewstr#热烈欢迎考察团一行#A warm"));
            Do("click WelcomingPageItem#1 click_delect");
            // Deleting needs the confirm click; only then is the list reloaded.
            Do("click WelcomingPage click_delect_affrim");
            Assert.True(Shows("WelcomingPage", 2, "删除成功"));
        }
    }

    [Fact]
    public void TimeContentListAddEditDeleteAndPreview()
    {
        using (Space())
        using (var preview = Device.Udp(19111))
        {
            // Element id -1 lists all contents.
            Do("uniwebview://timecontent?type=54&element_id=-1&preview_ip=127.0.0.1&preview_port=19111");
            Assert.True(Shows("TimeContent", 2, ""));
            var t = Item<TimeContentItem>(2);
            Assert.Equal("2 宣传片 显示时间：15 备用片1_id:2 2 2分5秒", string.Join(" ", t.numText.text, t.title.text, t.holdtime.text, t.movieid.text, t.elementid.text, t.time.text));
            Assert.Equal("正片_id:1", Item<TimeContentItem>(1).movieid.text);
            Do("click TimeContent click_AddWelcoming");
            // A new content defaults to element 1, movie 1 and a hold time of 10.
            Assert.Equal("1 1 10", In("addElement") + " " + In("addMovieId") + " " + In("addHoldTime"));
            Do("type addMovieId 3");
            Assert.Equal("备用片2", TextOf("m_alertmovietext"));
            Do("type addTitle 闭幕片");
            Do("click TimeContent click_add_save");
            // Saving with no minutes or seconds shows the message of int.Parse("") failing. The
            // test takes that message from the runtime, so it matches whatever language the
            // runtime uses.
            Assert.True(Shows("TimeContent", 2, Assert.Throws<System.FormatException>(() => int.Parse("")).Message));
            Do("type addTimeMin 0");
            Do("type addTimeSecond 45");
            Do("click TimeContent click_add_save");
            Assert.True(Shows("TimeContent", 3, "新增成功"));
            // 0 minutes and 45 seconds show as seconds only.
            Assert.Equal("45秒", Item<TimeContentItem>(3).time.text);
            Do("click TimeContentItem#1 click_edit");
            // Item 1's duration is loaded as 1 minute and 30 seconds.
            Assert.Equal("开场片 1 30 10", string.Join(" ", In("addTitle"), In("addTimeMin"), In("addTimeSecond"), In("addHoldTime")));
            Do("type addTitle 开幕片");
            Do("type addElement 2");
            Do("click TimeContent click_preview");
            Assert.True(preview.Got("yzt#content#1#开幕片"));
            Do("click TimeContent click_add_save");
            // The saved element change shows only after the list reloads.
            Assert.True(Shows("TimeContent", 3, "更新成功") && Frames.Until(() => Item<TimeContentItem>(1).elementid.text == "2"));
            Do("click TimeContentItem#2 click_delect");
            Do("click TimeContent click_delect_affrim");
            Assert.True(Shows("TimeContent", 2, "删除成功"));
            // After item 2 is deleted, the item added third moves up to position 2.
            Assert.Equal("闭幕片", Item<TimeContentItem>(2).title.text);
        }
    }

    // An element id filters the list and is the new item's default element; an empty list asks for proper parameters.
    [Fact]
    public void ElementFilterAndEmptyLists()
    {
        using (Space())
        {
            Do("uniwebview://timecontent?type=54&element_id=2&preview_ip=127.0.0.1&preview_port=19111");
            Assert.True(Shows("TimeContent", 1, ""));
            Assert.Equal("宣传片", Item<TimeContentItem>(1).title.text);
            Do("click TimeContent click_AddWelcoming");
            // The filtering element id is also the default element of a new item.
            Assert.Equal("2", In("addElement"));
            Do("uniwebview://timecontent?type=54&element_id=9&preview_ip=127.0.0.1&preview_port=19111");
            // An element id with no contents leaves the list empty and shows the message for empty
            // data.
            Assert.True(Shows("TimeContent", 0, "数据为空请输入正常的参数"));
            Do("uniwebview://welcomingspeech?preview_ip=127.0.0.1&preview_port=19110&type=99&is_reset=true");
            Assert.True(Shows("WelcomingPage", 0, "数据为空请输入正常的参数"));
        }
    }

    static Vector2 Big { get { return Get<RawImage>("img_big").rectTransform.sizeDelta; } }
    /// <summary>
    /// Two picture types, "Photo" with id 48 and "Group" with id 49; the first is opened. Print
    /// time is 2 s per picture and copy.
    /// </summary>
    const string CameraList = "uniwebview://cameralist?printip=127.0.0.1&printport=19112&typename=Photo,Group&typeid=48,49&typeindex=0&printtime=2";

    [Fact]
    public void CameraListPagesSelectsPrintsAndShowsTheBigPicture()
    {
        using (Space())
        using (var printer = Device.Udp(19112))
        {
            Do(CameraList);
            // The first type fills page 1 with six items and leaves two for page 2. The last
            // item's picture must have loaded.
            Assert.True(Shows("CameraPictureList", 6, "") && Frames.Until(() => TextOf("pageNum") == "1/2" && Item<CameraPictureItem>(6).img.texture != null));
            Assert.Equal("照片8", Item<CameraPictureItem>(1).title.text);
            Assert.Equal(new Vector2(200, 300), Item<CameraPictureItem>(1).img.rectTransform.sizeDelta);
            Do("click CameraPictureList click_up");
            Assert.Equal("已经是第一页了。", Info("CameraPictureList"));
            Do("click CameraPictureList click_down");
            Assert.True(Frames.Until(() => TextOf("pageNum") == "2/2" && Count("CameraPictureList") == 2));
            Do("click CameraPictureList click_down");
            Assert.Equal("已经是最后一页了。", Info("CameraPictureList"));
            Do("click CameraPictureList click_type2");
            // The second type's one picture fits a single page, and the second type button shows
            // as selected.
            Assert.True(Frames.Until(() => TextOf("pageNum") == "1/1" && Count("CameraPictureList") == 1) && Shown("typeBtnSel1"));
            Do("click CameraPictureList click_type1");
            Assert.True(Frames.Until(() => Count("CameraPictureList") == 6 && Item<CameraPictureItem>(1).img.texture != null));
            Do("click CameraPictureList click_all");
            Assert.True(Item<CameraPictureItem>(6).isSel && Shown("btnAllCancle1"));
            Do("click CameraPictureList click_cancleAll");
            Do("click CameraPictureList click_print");
            Assert.Equal("请选择要打印照片", Info("CameraPictureList"));
            Do("click CameraPictureList click_add");
            Do("click CameraPictureList click_add");
            // Copies go from one to three and back to two.
            Do("click CameraPictureList click_reduce");
            Do("click CameraPictureItem#2 click");
            Do("click CameraPictureList click_print");
            Assert.Equal("是否要打印照片1张，2份？", TextOf("m_printTitle"));
            Do("click CameraPictureList click_alert_affirm");
            Assert.True(printer.Got("yztprint#2#7"));
            // 2 s × 1 picture × 2 copies = 4 s.
            Assert.Equal("打印倒计时：4秒", TextOf("printText"));
            Frames.Step(6f);
            Assert.Equal("打印完毕", TextOf("printText"));

            Do("click CameraPictureItem#1 click");
            // Two clicks on the same item open its big picture at the item's size, 200x300.
            Do("click CameraPictureItem#1 click");
            Assert.True(Shown("scrollView"));
            Assert.Equal(new Vector2(200, 300), Big);
            Do("scroll 1");
            Frames.Step(0.05f);
            // One scroll step widens the picture from 200 to 220.
            Assert.Equal(220, Big.x, 2);
            Do("click CameraPictureList click_biglar");
            Frames.Step(0.5f);
            Do("mouse 10 10");
            Frames.Step(0.5f);
            float x = Big.x;
            Assert.InRange(x, 225, 300);
            Frames.Step(0.5f);
            Do("pinch CameraPictureList 10");
            Frames.Step(0.05f);
            // A pinch of 10 makes it 1.01 times as wide as before.
            Assert.Equal(x * 1.01f, Big.x, 2);
        }
    }

    // Copies default to one; every selected picture is sent, the countdown is printtime x pictures x copies,
    // and no second print goes out before it ends.
    [Fact]
    public void PrintCountsDownForEachPictureAndCopy()
    {
        using (Space())
        using (var printer = Device.Udp(19113))
        {
            Do(CameraList.Replace("19112", "19113"));
            Assert.True(Shows("CameraPictureList", 6, ""));
            Do("click CameraPictureItem#1 click");
            Do("click CameraPictureItem#3 click");
            Do("click CameraPictureList click_print");
            Do("click CameraPictureList click_alert_affirm");
            // The two selected pictures' ids are sent comma-joined with the default of one copy.
            // The countdown is 2 s × 2 pictures × 1 copy = 4 s.
            Assert.True(printer.Got("yztprint#1#8,6"));
            Assert.Equal("打印倒计时：4秒", TextOf("printText"));
            Do("click CameraPictureList click_print");
            Do("click CameraPictureList click_alert_affirm");
            Frames.Step(5.5f);
            Assert.Equal("打印完毕", TextOf("printText"));
            // The print confirmed during the countdown sends nothing, so the printer got exactly
            // one datagram.
            Assert.Single(printer.Texts);
        }
    }
}
