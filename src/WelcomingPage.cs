/*
 * Manages a list of welcome messages, each with a title and an English title, stored by a web
 * service at m_remote. LoadData sets the message type and fetches the list, building one row per
 * entry and copying the displayed entry into the top labels. Rows raise select, edit, activate and
 * delete events, which this page handles. Adding, editing and deleting go through the AddPage and
 * DelectPage panels, and a success reply makes init destroy every row and fetch the list again.
 * Activating an entry, or previewing text, also sends it over UDP to preview_ip and preview_port.
 */
using DRADAVIA_SocketManager;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class WelcomingPage : MonoBehaviour
{
    public delegate void ClosePage();
    public event ClosePage closePage;
    public string m_remote = "";
    /// <summary>
    /// Set by LoadData and sent with list, add and activate requests, so LoadData has to run before
    /// those.
    /// </summary>
    private string m_type;

    public string preview_ip ;
    public int preview_port ;

    #region 弹幕
    public Text info;
    public GameObject itemPrefab;
    public Transform itemPos;
    public Transform itemContainer;


    public RectTransform scrollview;
    public RectTransform buttonBtn;
    /// <summary>
    /// Each request path is appended to m_remote to form the POST address.
    /// </summary>
    private string methor = "/ralsatia/camera/GetWelcomingSpeech";

    private List<WelcomingPageItem> itemList = new List<WelcomingPageItem>();
    #endregion

    #region 添加弹幕界面

    public GameObject AddPage;
    public InputField addTitle;
    public InputField addTitle_en;

    /// <summary>
    /// Decides what click_add_save does. It is true after Wpi_edit, so saving updates editItemMid;
    /// it is false after click_AddWelcoming, so saving adds a new entry.
    /// </summary>
    private bool isAddPageEdit;
    private string editItemMid;
    private string methorAdd = "/ralsatia/camera/AddWelcomingSpeech";
    #endregion

    #region 激活弹幕
    private string methorActive = "/ralsatia/camera/SetWelcomingSpeechDisplay";
    #endregion

    #region 修改弹幕
    private string methorEdit = "/ralsatia/camera/EditWelcomingSpeech";
    #endregion

    #region 删除弹幕
    private string delectItemMid;
    public GameObject DelectPage;
    private string methorDelect = "/ralsatia/camera/DelectWelcomingSpeech";
    #endregion


    #region 置顶显示
    public Text top_num;
    public Text top_title;
    public Text top_title_en;
    /// <summary>
    /// Index of the row last chosen through Wpi_sel, read by click_preview. It starts at 0, so
    /// preview uses the first row until another is chosen.
    /// </summary>
    private int itemSelectindex;
    #endregion

    /// <summary>
    /// Sent as is_reset when activating. LoadData can set it to "false", and nothing here sets it
    /// back.
    /// </summary>
    private string m_is_reset = "true";


    // Use this for initialization
    void Start()
    {
        // Screens narrower than 1280 pixels get fixed positions for the list and the buttons.
        if (Screen.width < 1280)
        {
            scrollview.anchoredPosition = new Vector3(470, -461, 0);
            buttonBtn.anchoredPosition = new Vector3(0, 64.7f, 0);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
    private void init()
    {
        // Rows are destroyed and forgotten before the reload, so the list is not built twice.
        for (int i = 0; i < itemList.Count; i++)
        {
            Destroy(itemList[i].gameObject);
        }
        itemList.Clear();
        StartCoroutine(loadsettingurl(m_type));
    }
    public void LoadData(string type,string isreset)
    {
        // Only the exact strings "false" and "False" switch reset off; any other value keeps the
        // current setting. LoadData does not clear existing rows.
        if (isreset.Equals("false")|| isreset.Equals("False"))
        {
            m_is_reset = "false";
        }
        m_type = type;
        StartCoroutine(loadsettingurl(m_type));
    }
    private IEnumerator loadsettingurl(string type)
    {
        string mainurl = m_remote + methor;
        print(mainurl);
        WWWForm form = new WWWForm();
        form.AddField("type", type);

        // WWW posts the form, and yielding it resumes the coroutine once the reply or an error
        // arrives.
        WWW w = new WWW(mainurl, form);
        yield return w;

        if (w.error == null)
        {

            try
            {
                JSONNode jsonnode = JSONNode.Parse(w.text);
                // Every handler here reads the reply the same way. "error" anywhere in the raw
                // text marks a failure, and a msg containing the fixed empty-data text shows a
                // hint. Parse or field errors are caught and shown in info.
                if (w.text.IndexOf("error") < 0)
                {
                    if (jsonnode["msg"].Value.IndexOf("数据为空") >= 0)
                    {
                        info.text = jsonnode["msg"] + "请输入正常的参数";

                    }
                    else
                    {
                        print(w.text);
                        for (int i = 0; i < jsonnode["data"].Count; i++)
                        {
                            GameObject newItem = Instantiate(itemPrefab, itemPos);
                            newItem.transform.localScale = itemPos.localScale;
                            newItem.transform.localPosition = itemPos.localPosition;
                            newItem.transform.parent = itemContainer;
                            WelcomingPageItem item = newItem.GetComponent<WelcomingPageItem>();
                            // Row numbers start at 1 for display, while m_index keeps the 0-based
                            // position that Wpi_sel uses.
                            item.numText.text = (i + 1).ToString();
                            item.title.text = jsonnode["data"][i]["title"].Value;
                            item.title_en.text = jsonnode["data"][i]["title_en"].Value;
                            item.m_id = jsonnode["data"][i]["id"].Value;
                            item.delect += Wpi_delect;
                            item.edit += Wpi_edit;
                            item.active += Wpi_active;
                            item.m_index = i;
                            item.sel += Wpi_sel;
                            itemList.Add(item);
                            // SetTop runs after the row is added to itemList, so it can find it.
                            // If several entries are flagged, the last one wins.
                            if (jsonnode["data"][i]["is_display"].Value.Equals("1"))
                            {
                                SetTop(jsonnode["data"][i]["id"].Value);
                            }
                        }
                    }
                }
                else
                {
                    info.text = jsonnode["msg"];
                    print(jsonnode["msg"]);
                }
            }
            catch (System.Exception ex)
            {
                info.text = ex.Message;
            }
        }
        else
        {
            print(w.error);
            info.text = w.error;
        }
    }

    private void Wpi_sel(int index)
    {
        for (int i = 0; i < itemList.Count; i++)
        {
            itemList[i].SetSel(false);
        }
        // Requires index to be within itemList. Every row is cleared before this one is marked.
        itemList[index].SetSel(true);
        itemSelectindex = index;
    }

    /// <summary>
    /// 激活弹幕
    /// </summary>
    /// <param name="mid"></param>
    private void Wpi_active(string mid)
    {
        StartCoroutine(loadActive(mid));
    }
    private IEnumerator loadActive(string mid)
    {
        string mainurl = m_remote + methorActive;
        print(mainurl);
        WWWForm form = new WWWForm();
        form.AddField("id", mid);
        // Besides the id, the server call carries the reset flag, the type, and is_display set to
        // 1.
        form.AddField("is_reset", m_is_reset);
        form.AddField("type", m_type);
        form.AddField("is_display", "1");
        WWW w = new WWW(mainurl, form);
        yield return w;

        if (w.error == null)
        {

            try
            {
                JSONNode jsonnode = JSONNode.Parse(w.text);
                if (w.text.IndexOf("error") < 0)
                {
                    if (jsonnode["msg"].Value.IndexOf("数据为空") >= 0)
                    {
                        info.text = jsonnode["msg"] + "请输入正常的参数";

                    }
                    else
                    {
                        print(w.text);
                        // Success is judged by "success" appearing anywhere in the reply text.
                        if (w.text.IndexOf("success") >= 0)
                        {
                            info.text = "设置成功";
                            SetTop(mid);
                            for (int i = 0; i < itemList.Count; i++)
                            {
                                if (itemList[i].m_id.Equals(mid))
                                {
                                    // The UDP message joins both titles with '#' after the active
                                    // tag, and is sent for each row whose id matches.
                                    string str = "ralsatia#active#" + itemList[i].title.text + "#" + itemList[i].title_en.text;
                                    print(str);
                                    print(preview_ip);
                                    print(preview_port);
                                    Main.instance.GetComponent<UDPManager2>().SendUdpString(preview_ip, preview_port, str);

                                }
                            }
                        }
                    }
                }
                else
                {
                    info.text = jsonnode["msg"];
                    print(jsonnode["msg"]);
                }
            }
            catch (System.Exception ex)
            {
                info.text = ex.Message;
            }
        }
        else
        {
            print(w.error);
            info.text = w.error;
        }
    }

    private void SetTop(string mid)
    {
        // Copies the number and titles of the row with this id into the top labels. With no match
        // the labels stay unchanged; with several matches the last one wins.
        for (int i = 0; i < itemList.Count; i++)
        {
            if (itemList[i].m_id.Equals(mid))
            {
                top_title.text = itemList[i].title.text;
                top_title_en.text = itemList[i].title_en.text;
                top_num.text = itemList[i].numText.text;
            }
        }

    }

    /// <summary>
    /// 修改弹幕
    /// </summary>
    /// <param name="mid"></param>
    private void Wpi_edit(string mid)
    {
        // Fills the shared add panel with the row's titles and marks it for editing, so the save
        // button sends an update rather than a new entry.
        for (int i = 0; i < itemList.Count; i++)
        {
            if (itemList[i].m_id.Equals(mid))
            {
                addTitle.text = itemList[i].title.text;
                addTitle_en.text = itemList[i].title_en.text;
                isAddPageEdit = true;
                editItemMid = mid;
                AddPage.SetActive(true);
            }
        }
    }
    private IEnumerator loadEdit()
    {
        string mainurl = m_remote + methorEdit;
        print(mainurl);
        WWWForm form = new WWWForm();
        form.AddField("id", editItemMid);
        form.AddField("title", addTitle.text);
        form.AddField("title_en", addTitle_en.text);
        WWW w = new WWW(mainurl, form);
        yield return w;

        if (w.error == null)
        {

            try
            {
                JSONNode jsonnode = JSONNode.Parse(w.text);
                if (w.text.IndexOf("error") < 0)
                {
                    if (jsonnode["msg"].Value.IndexOf("数据为空") >= 0)
                    {
                        info.text = jsonnode["msg"] + "请输入正常的参数";

                    }
                    else
                    {
                        print(w.text);
                        if (w.text.IndexOf("success") >= 0)
                        {
                            // On success the panel hides and init rebuilds the list from the
                            // server.
                            AddPage.SetActive(false);
                            info.text = "更新成功";
                            init();
                        }
                    }
                }
                else
                {
                    // On failure this handler and loadAdd show the raw reply, whereas the other
                    // handlers show only msg.
                    info.text = w.text;
                    print(w.text);
                }
            }
            catch (System.Exception ex)
            {
                info.text = ex.Message;
            }
        }
        else
        {
            print(w.error);
            info.text = w.error;
        }
    }




    /// <summary>
    /// 删除弹幕
    /// </summary>
    /// <param name="mid"></param>
    private void Wpi_delect(string mid)
    {
        // Deletion waits for confirmation; click_delect_affrim sends the id stored here.
        delectItemMid = mid;
        DelectPage.SetActive(true);
    }
    private IEnumerator loadDelect(string mid)
    {
        string mainurl = m_remote + methorDelect;
        print(mainurl);
        WWWForm form = new WWWForm();
        form.AddField("id", mid);
        WWW w = new WWW(mainurl, form);
        yield return w;

        if (w.error == null)
        {

            try
            {
                JSONNode jsonnode = JSONNode.Parse(w.text);
                if (w.text.IndexOf("error") < 0)
                {
                    if (jsonnode["msg"].Value.IndexOf("数据为空") >= 0)
                    {
                        info.text = jsonnode["msg"] + "请输入正常的参数";

                    }
                    else
                    {
                        print(w.text);
                        if (w.text.IndexOf("success") >= 0)
                        {
                            info.text = "删除成功";
                            DelectPage.SetActive(false);
                            init();
                        }
                    }
                }
                else
                {
                    info.text = jsonnode["msg"];
                    print(jsonnode["msg"]);
                }
            }
            catch (System.Exception ex)
            {
                info.text = ex.Message;
            }
        }
        else
        {
            print(w.error);
            info.text = w.error;
        }
    }

    #region 返回菜单
    public void click_back()
    {
        if (closePage != null)
        {
            closePage();
        }
        // Listeners are raised before the page destroys itself.
        Destroy(gameObject);
    }

    #endregion

    #region 新增弹幕
    public void click_AddWelcoming()
    {
        // Clears the fields and marks the panel as a new entry, ending any earlier edit mode.
        isAddPageEdit = false;
        addTitle.text = "";
        addTitle_en.text = "";
        AddPage.SetActive(true);
    }
    private IEnumerator loadAdd()
    {
        string mainurl = m_remote + methorAdd;
        print(mainurl);
        WWWForm form = new WWWForm();
        form.AddField("type", m_type);
        form.AddField("title", addTitle.text);
        form.AddField("title_en", addTitle_en.text);
        WWW w = new WWW(mainurl, form);
        yield return w;

        if (w.error == null)
        {

            try
            {
                JSONNode jsonnode = JSONNode.Parse(w.text);
                if (w.text.IndexOf("error") < 0)
                {
                    if (jsonnode["msg"].Value.IndexOf("数据为空") >= 0)
                    {
                        info.text = jsonnode["msg"] + "请输入正常的参数";

                    }
                    else
                    {
                        print(w.text);
                        if (w.text.IndexOf("success") >= 0)
                        {
                            AddPage.SetActive(false);
                            info.text = "新增成功";
                            init();
                        }
                    }
                }
                else
                {
                    info.text = w.text;
                    print(w.text);
                }
            }
            catch (System.Exception ex)
            {
                info.text = ex.Message;
            }
        }
        else
        {
            print(w.error);
            info.text = w.error;
        }
    }
    #endregion


    #region 预览
    public void click_preview()
    {
        // Skips when the stored index is past the end, as after a reload into fewer rows or when
        // there are no rows.
        if (itemSelectindex >= itemList.Count) return;
        string str = "ralsatia#previewstr#"+itemList[itemSelectindex].title.text + "#" + itemList[itemSelectindex].title_en.text;
        Main.instance.GetComponent<UDPManager2>().SendUdpString(preview_ip, preview_port, str);
    }
    public void click_add_back()
    {
        AddPage.SetActive(false);
    }
    public void click_add_preview()
    {
        // Previews the unsaved text in the panel without contacting the server.
        string str = "ralsatia#previewstr#" + addTitle.text + "#" + addTitle_en.text;
        Main.instance.GetComponent<UDPManager2>().SendUdpString(preview_ip, preview_port, str);
    }


    public void click_add_save()
    {
        // Chooses between creating and updating according to how the panel was opened.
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
        // Uses the id that Wpi_delect stored when the confirmation panel opened.
        StartCoroutine(loadDelect(delectItemMid));
    }
    #endregion
}
