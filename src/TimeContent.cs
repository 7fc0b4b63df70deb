/*
 * Editor for a server-side list of timed content entries, displayed as TimeContentItem rows.
 * LoadData posts the type (and element_id unless it is "-1") to m_remote plus the GetTimeContent
 * path and builds one row per returned entry. Add and edit share the AddPage form, with
 * isAddPageEdit choosing the endpoint. Delete goes through the DelectPage confirmation. Any
 * reported success calls init, which destroys the rows and fetches the list again. Responses are
 * judged by substring checks on the raw body, and click_preview sends a UDP preview command to
 * preview_ip/preview_port.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DRADAVIA_SocketManager;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using SimpleJSON;

public class TimeContent : MonoBehaviour
{

    /// <summary>
    /// Set by LoadData and reused by init and loadAdd, so LoadData has to run before either of
    /// them.
    /// </summary>
    private string m_type;
    public string m_remote = "";
    public string preview_ip;
    public int preview_port;

    public Text info;
    public Text[] titlecolorinfo;

    public GameObject itemPrefab;
    public Transform itemPos;
    public Transform itemContainer;
    public RectTransform scrollview;
    public RectTransform buttonBtn;

    string methor = "/yzt/camera/GetTimeContent";
    string methorAdd = "/yzt/camera/AddTimeContent";
    string methorEdit = "/yzt/camera/EditTimeContent";
    string methorDelect = "/yzt/camera/DelectTimeContent";
    /// <summary>
    /// "-1" means no element filter. The list request then omits element_id, and the new-entry form
    /// keeps its default element "1".
    /// </summary>
    public string element_id = "-1";


    private string m_is_reset = "true";
    private List<TimeContentItem> itemList = new List<TimeContentItem>();


    //添加页面
    public GameObject AddPage;
    public InputField addTitle;
    public InputField addTimeMin;
    public InputField addTimeSecond;
    public InputField addMovieId;
    public InputField addHoldTime;
    public InputField addElement;
    /// <summary>
    /// isAddPageEdit is true after Wpi_edit and false after click_AddWelcoming, and click_add_save
    /// reads it to pick edit or add. editItemMid holds the id being edited, and delectItemMid holds
    /// the id awaiting confirmation.
    /// </summary>
    bool isAddPageEdit = false;
    string editItemMid = "";
    string delectItemMid = "";
    public GameObject DelectPage;

    public Text top_num;
    public Text top_title;
    public Text top_title_en;
    //关闭
    public delegate void ClosePage();
    public event ClosePage closePage;
    /// <summary>
    /// Last row chosen through Wpi_sel.
    /// </summary>
    int itemSelectindex;

    public Text m_alertmovietext;
    void Start()
    {

    }

    /// <summary>
    /// Labels the movie id field: 1 gives the main label, and n above 1 gives the backup label with
    /// n-1, for example 3 gives "备用片2". Non-numeric input throws in int.Parse and is swallowed,
    /// leaving the label unchanged.
    /// </summary>
    public void movieidchanged()
    {
        print("movieidchanged");
        try
        {
            string moviename = "";
            int movieValue = int.Parse(addMovieId.text);
            if (movieValue == 1)
            {
                moviename = "正片:";
            }
            else
            {
                moviename = "备用片" + (movieValue - 1);
            }
            m_alertmovietext.text = moviename;
        }
        catch (System.Exception)
        {

        }
    }

    // Update is called once per frame
    void Update()
    {
    

    }

    //清空表格数据
    void init()
    {
        // Destroy takes effect at the end of the frame, but the list is cleared at once, so rows
        // from the reload start a fresh list.
        for (int i =0;i<itemList.Count;i++)
        {
            GameObject.Destroy(itemList[i].gameObject);
        }
     
        itemList.Clear();

        StartCoroutine(loadsettingurl(m_type));
    }
    public void LoadData(string type)
    {
        print("load......................");
        m_type = type;
        StartCoroutine(loadsettingurl(m_type));
    }
    IEnumerator loadsettingurl(string type)
    {
        // Posts the type plus the optional element filter, then checks the response in a fixed
        // order: transport error, "error" text in the body, the empty-data message, and finally
        // row building.
        string str = m_remote + methor;
        print(str);
        WWWForm form = new WWWForm();
        form.AddField("type", type);
        if (!element_id.Equals("-1"))
        {
            form.AddField("element_id", element_id);
        }
        WWW www = new WWW(str, form);
        yield return www;
        if (www.error == null)
        {
            try
            {
                JSONNode jSONNode = JSONNode.Parse(www.text);
                // This is a substring search over the whole body, so the word appearing anywhere
                // in the response stops the load before any row is built.
                if (www.text.IndexOf("error") >= 0)
                {
                    info.text = jSONNode["msg"];
                    print(jSONNode["msg"]);
                    yield break;
                }
                // An empty-data message is shown with a hint appended, and no rows are added.
                if (jSONNode["msg"].Value.IndexOf("数据为空")>=0)
                {
                    info.text = jSONNode["msg"]+ "请输入正常的参数";
                    yield break;
                }
                print(www.text);
                // Rows are numbered from 1 for display, while m_index is 0-based and matches the
                // row's position in itemList. If a parse throws partway through, rows already made
                // stay, and the exception message appears in info.
                for (int i = 0; i < jSONNode["data"].Count; i++)
                {
                    //拷贝一份
                    GameObject dialItem = Instantiate(itemPrefab, itemPos);
                    dialItem.transform.localScale = itemPos.localScale;
                    dialItem.transform.localPosition = itemPos.localPosition;
                    dialItem.transform.parent = itemContainer;
                    TimeContentItem wpi = dialItem.GetComponent<TimeContentItem>();
                    wpi.numText.text = (i + 1) + "";
                    wpi.title.text = jSONNode["data"][i]["title"].Value;
                    wpi.holdtime.text = "显示时间：" +jSONNode["data"][i]["hold_time"].Value;


                    string moviename = "";
                    // time_index 1 is labelled as the main film; any other value n is labelled as
                    // backup n-1, with the raw id appended.
                    int movieValue = int.Parse(jSONNode["data"][i]["time_index"].Value);
                    if (movieValue == 1)
                    {
                        moviename = "正片_id:"+ jSONNode["data"][i]["time_index"].Value;
                    }
                    else
                    {
                        moviename = "备用片" + (movieValue-1) + "_id:"+jSONNode["data"][i]["time_index"].Value;
                    }

                    wpi.movieid.text = moviename;
                    wpi.m_id = jSONNode["data"][i]["id"].Value;
                    wpi.movieidStr = jSONNode["data"][i]["time_index"].Value;
                    wpi.elementid.text = jSONNode["data"][i]["element_id"].Value;
                    // The server's time is total seconds. For example, 125 gives timeMinStr "2"
                    // and timeSecondStr "5", shown as "2分5秒". 45 gives "0" and "45", shown only as
                    // "45秒".
                    int allsecond = int.Parse(jSONNode["data"][i]["time"].Value);
                    wpi.timeMinStr = (allsecond / 60).ToString();
                    wpi.timeSecondStr = (allsecond % 60).ToString();
                    wpi.holdTimeStr = jSONNode["data"][i]["hold_time"].Value;
                    if (allsecond / 60 == 0)
                    {
                        wpi.time.text = wpi.timeSecondStr + "秒";
                    }
                    else
                    {
                        wpi.time.text = wpi.timeMinStr + "分" + wpi.timeSecondStr + "秒";
                    }
                    wpi.delect += Wpi_delect;
                    wpi.edit += Wpi_edit;
                    wpi.m_index = i;
                    wpi.sel += Wpi_sel;
                    itemList.Add(wpi);
                }
            }
            catch (System.Exception e)
            {
                info.text = e.Message;
            }
        }
        else
        {
            print(www.error);
            info.text = www.error;
        }
    }

    /// <summary>
    /// Clears every row and selects one. index is the row's m_index, which equals its position in
    /// itemList because both were assigned in creation order.
    /// </summary>
    private void Wpi_sel(int index)
    {
        for (int i = 0; i < itemList.Count; i++)
        {
            itemList[i].SetSel(false);
        }
        itemList[index].SetSel(true);
        itemSelectindex = index;
    }

    /// <summary>
    /// Copies the matching row into the form. addMovieId and addHoldTime first get the display text
    /// and are then overwritten with the raw strings, so the form ends up holding the raw
    /// time_index and hold_time values.
    /// </summary>
    private void Wpi_edit(string mid)
    {
        for (int i = 0; i < itemList.Count; i++)
        {
            if (itemList[i].m_id.Equals(mid))
            {
                addTitle.text = itemList[i].title.text;
                addHoldTime.text = itemList[i].holdtime.text;
                addMovieId.text = itemList[i].movieid.text;
                addTitle.text = itemList[i].title.text;
                addTimeMin.text = itemList[i].timeMinStr;
                addTimeSecond.text = itemList[i].timeSecondStr;
                addElement.text = itemList[i].elementid.text;


                //添加页面赋值 时间ms字段  //时间点标识  //显示时间字段
                addMovieId.text = itemList[i].movieidStr;
                addHoldTime.text = itemList[i].holdTimeStr;

                isAddPageEdit = true;
                editItemMid = mid;
                AddPage.SetActive(true);
            }
        }

    }

    /// <summary>
    /// Sends minutes*60+seconds, so 2 and 5 become 125, which loadsettingurl splits back the same
    /// way. If either field fails to parse, the message is shown and no request is sent.
    /// </summary>
    IEnumerator loadEdit()
    {
        string str = m_remote + methorEdit;
        print(str);
        WWWForm form = new WWWForm();
        form.AddField("id", editItemMid);
        form.AddField("title", addTitle.text);
        int totalSeconds;
        try
        {
            totalSeconds = int.Parse(addTimeMin.text) * 60 + int.Parse(addTimeSecond.text);
        }
        catch (System.Exception e)
        {
            info.text = e.Message;
            yield break;
        }
        form.AddField("time", totalSeconds);
        form.AddField("time_index", addMovieId.text);
        form.AddField("hold_time", addHoldTime.text);
        form.AddField("element_id", addElement.text);

        WWW www = new WWW(str, form);
        yield return www;
        if (www.error == null)
        {
            try
            {
                JSONNode jSONNode = JSONNode.Parse(www.text);
                if (www.text.IndexOf("error") >=0)
                {
                    info.text = www.text;
                    print(www.text);
                    yield break;
                }
                if (jSONNode["msg"].Value.IndexOf("数据为空") >= 0)
                {
                    info.text = jSONNode["msg"] + "请输入正常的参数";
                    yield break;
                }


                print(www.text);
                // Only a body containing "success" closes the form and reloads. Otherwise the form
                // stays open and only the body is printed.
                if (www.text.IndexOf("success") >= 0)
                {

                    AddPage.SetActive(false);
                    info.text = "更新成功";
                    init();
                }
            }
            catch (System.Exception e)
            {
                info.text = e.Message;
            }
        }
        else
        {
            print(www.error);
            info.text = www.error;
        }
    }

    /// <summary>
    /// Only remembers the id and opens the confirmation page. The request itself is sent by
    /// click_delect_affrim.
    /// </summary>
    private void Wpi_delect(string mid)
    {
        delectItemMid = mid;
        DelectPage.SetActive(true);
    }

    IEnumerator loadDelect(string mid)
    {
        string str = m_remote + methorDelect;
        print(str);
        WWWForm form = new WWWForm();
        form.AddField("id", mid);
        WWW www = new WWW(str, form);
        yield return www;
        if (www.error == null)
        {
            try
            {
                JSONNode jSONNode = JSONNode.Parse(www.text);
                if (www.text.IndexOf("error") >= 0)
                {
                    info.text = jSONNode["msg"];
                    print(jSONNode["msg"]);
                    yield break;
                }
                if (jSONNode["msg"].Value.IndexOf("数据为空") >= 0)
                {
                    info.text = jSONNode["msg"] + "请输入正常的参数";
                    yield break;
                }
                print(www.text);
                // As with add and edit, "success" in the body is what hides the confirmation and
                // triggers a reload.
                if (www.text.IndexOf("success") >= 0)
                {
                    info.text = "删除成功";
                    DelectPage.SetActive(false);
                    init();
                }
            }
            catch (System.Exception e)
            {
                info.text = e.Message;
            }
        }
        else
        {
            print(www.error);
            info.text = www.error;
        }
    }

    /// <summary>
    /// Subscribers to closePage run before the page is destroyed.
    /// </summary>
    public void click_back()
    {

        if (closePage != null)
        {
            closePage();
        }
        GameObject.Destroy(this.gameObject);
    }
    /// <summary>
    /// Resets the form for a new entry: element "1", movie id "1", hold time "10". The element is
    /// replaced by element_id when a filter is set.
    /// </summary>
    public void click_AddWelcoming()
    {
        isAddPageEdit = false;
        addTitle.text = "";
        addTimeMin.text = "";
        addTimeSecond.text = "";
        addElement.text = "1";
        addMovieId.text = "1";
        addHoldTime.text = "10";
        if (!element_id.Equals("-1"))
        {
            addElement.text = element_id;
        }
        AddPage.SetActive(true);
    }

    /// <summary>
    /// Same flow as loadEdit, except it posts the current m_type instead of an id, so the new entry
    /// lands in the list LoadData last fetched.
    /// </summary>
    IEnumerator loadAdd()
    {
        string str = m_remote + methorAdd;
        print(str);

        WWWForm form = new WWWForm();
        form.AddField("type", m_type);
        form.AddField("title", addTitle.text);
        int totalSeconds;
        try
        {
            totalSeconds = int.Parse(addTimeMin.text) * 60 + int.Parse(addTimeSecond.text);
        }
        catch (System.Exception e)
        {
            info.text = e.Message;
            yield break;
        }
        form.AddField("time", totalSeconds);
        form.AddField("time_index", addMovieId.text);
        form.AddField("hold_time", addHoldTime.text);
        form.AddField("element_id", addElement.text);

        WWW www = new WWW(str, form);
        yield return www;
        if (www.error == null)
        {
            try
            {
                JSONNode jSONNode = JSONNode.Parse(www.text);
                if (www.text.IndexOf("error") >= 0)
                {
                    info.text = www.text;
                    print(www.text);
                    yield break;
                }
                if (jSONNode["msg"].Value.IndexOf("数据为空") >= 0)
                {
                    info.text = jSONNode["msg"] + "请输入正常的参数";
                    yield break;
                }




                print(www.text);
                if (www.text.IndexOf("success") >= 0)
                {

                    AddPage.SetActive(false);
                    info.text = "新增成功";
                    init();
                }
            }
            catch (System.Exception e)
            {
                info.text = e.Message;
            }
        }
        else
        {
            print(www.error);
            info.text = www.error;
        }

    }
    public void click_add_back()
    {
        AddPage.SetActive(false);
    }

    /// <summary>
    /// The same Save button goes to add or edit depending on which button last opened the form.
    /// </summary>
    public void click_add_save()
    {

        if (!isAddPageEdit)
        {
            StartCoroutine(loadAdd());
        }
        else
        {
            StartCoroutine(loadEdit());
        }
    }

    public void click_delect_cancle()
    {
        DelectPage.SetActive(false);
    }
    public void click_delect_affrim()
    {
        StartCoroutine(loadDelect(delectItemMid));
    }

    /// <summary>
    /// The element field counts from 1, while the command counts from 0. For example, element "1"
    /// with title "Intro" sends "yzt#content#0#Intro".
    /// </summary>
    public void click_preview()
    {
        //yzt#content#1#test_name
        int contentIndex = int.Parse(addElement.text) - 1;
        string str = "yzt#content#" + contentIndex + "#" + addTitle.text;
        Main.instance.GetComponent<UDPManager2>().SendUdpString(preview_ip, preview_port, str);

    }

}
