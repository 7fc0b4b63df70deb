/*
 * Shows one page of camera pictures. Each load POSTs the type, the page and a page size of 6,
 * parses the SimpleJSON reply, and creates one CameraPictureItem per list entry. A double click on
 * an item opens a zoomable large view. The loader reads _currentType and _currentPageIndex when it
 * starts, so callers set those fields before calling loadPic. Printing joins the selected ids into
 * a '#'-separated string, sends it over UDP, and runs a per-second countdown that blocks another
 * send until it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class CameraPictureList : MonoBehaviour
{
    public delegate void ClosePage();
    public event ClosePage closePage;

    /// <summary>
    /// Base used for the request path and as a prefix for each item's relative url. SetRemote
    /// replaces it.
    /// </summary>
    public string m_remote = "http://192.168.124.201:8082/";
    private string methor = "/yzt/camera/GetCameraPicturePage";

    public Transform itemContainer;
    public GameObject itemPrefab;
    public Transform pos;

    public Text info;
    public Text printNum;
    public Text pageNum;

    /// <summary>
    /// Index 0 is the select-all button and index 1 is the cancel-all button. Exactly one of them
    /// is shown at a time.
    /// </summary>
    public GameObject[] btnAllCancle;

    //类型
    public GameObject typeBtnContainer;
    /// <summary>
    /// There are two markers, one for each type button, indexed 0 and 1.
    /// </summary>
    public GameObject[] typeBtnSel;
    /// <summary>
    /// SetType fills four labels, two for each type.
    /// </summary>
    public Text[] typeList;
    /// <summary>
    /// Indexed by type button index, so the order must match the buttons.
    /// </summary>
    public string[] typeIds;

    //用于记录
    private List<CameraPictureItem> itemLists = new List<CameraPictureItem>();

    /// <summary>
    /// One-based. btnTypeSelectIndex resets it to 1, and click_up and click_down keep it between 1
    /// and _pageSum.
    /// </summary>
    private int _currentPageIndex = 1;

    /// <summary>
    /// Copies to print. It never goes below 1.
    /// </summary>
    private int _currentPrintNum = 1;

    /// <summary>
    /// Set only by btnTypeSelectIndex and read by the loader coroutine.
    /// </summary>
    private string _currentType = "";

    //打印提示框始
    public GameObject m_printAlert;
    public Text m_printTitle;
    public string printUdpIp;
    public int printPort;
    /// <summary>
    /// Countdown seconds for each photo and each copy.
    /// </summary>
    public int printonetime = 10;
    public Text printText;

    /// <summary>
    /// Remaining countdown seconds.
    /// </summary>
    private int printIndex = 0;

    /// <summary>
    /// While true, confirming another print only closes the alert.
    /// </summary>
    private bool isPrinting = false;

    //打印提示框末


    //大图
    public GameObject scrollView;
    public RawImage img_big;
    public RectTransform contentRectTransform;

    private int clickNum = 0;
    /// <summary>
    /// Counts clicks in the large view for the double click that closes it.
    /// </summary>
    private int clickBigNum = 0;
    private bool isBigPic;

    private Vector2 oldMousePos;

    /// <summary>
    /// Set by the hold buttons and cleared on mouse-up in Update, so the picture grows or shrinks
    /// by 1% each frame while held.
    /// </summary>
    private bool isBigLar = false;
    private bool isBigReduce = false;

    /// <summary>
    /// Comes from the server's page_sum and is the upper bound for click_down.
    /// </summary>
    private int _pageSum = 1;
    //大图end


    // Use this for initialization
    private Vector2 samllGroudSize = new Vector2(260, 180);
    private Vector3 itemSize = new Vector3(0.75f,0.75f,0.75f);
    public GridLayoutGroup gridGroup;

    /// <summary>
    /// On screens narrower than 1200 pixels, grid cells and items are reduced. The pinch
    /// subscription here is removed in OnDestroy, and a new delegate for the same method removes
    /// it.
    /// </summary>
    void Start()
    {
        //适配小屏幕
        if (Screen.width < 1200)
        {
            gridGroup.cellSize = samllGroudSize;
        }

        GameObject.Find("script").GetComponent<Y_RemoteMain>().pinchEvent += new Y_RemoteMain.PinchEvent(CameraPictureList_pinchEvent);
    }

    /// <summary>
    /// The work is queued onto the main thread through Loom. The scale factor is 1 + delta*0.001,
    /// so a delta of 10 gives 1.01. A delta of zero leaves the picture unchanged.
    /// </summary>
    void OnPinch(PinchGesture gesture)
    {
        float num = gesture.Delta * 0.1f;
        Loom.QueueOnMainThread(() =>
        {
            float change = num * 0.1f;
            if (change > 0)
            {
                float sss = 1 + change * 0.1f;
                float fx = img_big.rectTransform.sizeDelta.x * sss;
                float fy = img_big.rectTransform.sizeDelta.y * sss;
                // The image and the scroll content are resized together so the scroll range
                // follows the picture.
                img_big.rectTransform.anchoredPosition = new Vector2(fx / 2, -fy / 2);
                img_big.rectTransform.sizeDelta = new Vector2(fx, fy);
                contentRectTransform.sizeDelta = new Vector2(fx, fy);
            }

            if (change < 0)
            {
                float sss = 1 + change * 0.1f;
                float fx = img_big.rectTransform.sizeDelta.x * sss;
                float fy = img_big.rectTransform.sizeDelta.y * sss;
                img_big.rectTransform.anchoredPosition = new Vector2(fx / 2, -fy / 2);
                img_big.rectTransform.sizeDelta = new Vector2(fx, fy);
                contentRectTransform.sizeDelta = new Vector2(fx, fy);
            }
        });
    }

    private void CameraPictureList_pinchEvent(float pinval)
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Releasing the mouse ends any held zoom.
        if (Input.GetMouseButtonUp(0))
        {
            isBigReduce = false;
            isBigLar = false;
        }

        if (isBigPic)
        {
            if (Input.GetAxis("Mouse ScrollWheel") != 0)
            {
                float scroll = Input.GetAxis("Mouse ScrollWheel");
                print(scroll);
                if (scroll > 0)
                {
                    // The factor is 1 + scroll*0.1, so a scroll value of 0.1 enlarges by 1%.
                    float sss = 1 + scroll * 0.1f;
                    float fx = img_big.rectTransform.sizeDelta.x * sss;
                    float fy = img_big.rectTransform.sizeDelta.y * sss;
                    changePicSize(fx, fy);
                }

                if (scroll < 0)
                {
                    float sss = 1 + scroll * 0.1f;
                    float fx = img_big.rectTransform.sizeDelta.x * sss;
                    float fy = img_big.rectTransform.sizeDelta.y * sss;
                    changePicSize(fx, fy);
                }
            }

            // A held zoom takes priority, so clicks are not counted as double clicks while a zoom
            // button is held.
            if (isBigLar)
            {
                float sss =  1.01f;
                float fx = img_big.rectTransform.sizeDelta.x * sss;
                float fy = img_big.rectTransform.sizeDelta.y * sss;
                changePicSize(fx, fy);
            }
            else if (isBigReduce)
            {
                float sss = 0.99f;
                float fx = img_big.rectTransform.sizeDelta.x * sss;
                float fy = img_big.rectTransform.sizeDelta.y * sss;
                changePicSize(fx, fy);
            }else if (Input.GetMouseButtonDown(0))
            {
                // The first click records its position and starts a 0.3 second window.
                if (clickBigNum == 0)
                {
                    clickBigNum++;
                    oldMousePos = Input.mousePosition;
                    StopCoroutine("timeoutDoubleClickBig");
                    StartCoroutine("timeoutDoubleClickBig");
                }
                else
                {
                    // A second click closes the large view only if it lands within 50 pixels of
                    // the first.
                    if (Vector2.Distance(Input.mousePosition, oldMousePos) < 50)
                    {
                        print("doubleclick");
                        scrollView.SetActive(false);
                        isBigPic = false;
                        clickBigNum = 0;
                        StopCoroutine("timeoutDoubleClickBig");
                    }
                }
            }
        }
    }

    IEnumerator timeoutDoubleClickBig()
    {
        yield return new WaitForSeconds(0.3f);
        clickBigNum = 0;
    }

    //幻灯片和专题片详情公用
    public void SetTypeIds(string ids) {
        // Produces the ids that btnTypeSelectIndex picks by button index.
        typeIds = ids.Split(new char[]{','});
    }

    /// <summary>
    /// The value "0" hides the type buttons and returns without loading. Otherwise it expects "a,b"
    /// names and a type index, and btnTypeSelectIndex then loads page 1. A non-numeric type makes
    /// int.Parse throw.
    /// </summary>
    public void SetType(string typename,string type) {
        if (typename.Equals("0")) {
            typeBtnContainer.SetActive(false);
            return;
        }
        typeBtnContainer.SetActive(true);
        string []temp = typename.Split(new char[]{','});
        typeList[0].text = temp[0];
        typeList[1].text = temp[0];
        typeList[2].text = temp[1];
        typeList[3].text = temp[1];

        btnTypeSelectIndex(int.Parse(type));
    }

    /// <summary>
    /// An index of -1 clears both markers. Values other than -1, 0 and 1 change nothing.
    /// </summary>
    private void SetTypeSel(int index)
    {
        if (index == -1)
        {
            typeBtnSel[0].SetActive(false);
            typeBtnSel[1].SetActive(false);
        }

        if (index == 0)
        {
            typeBtnSel[0].SetActive(true);
            typeBtnSel[1].SetActive(false);
        }

        if (index == 1)
        {
            typeBtnSel[1].SetActive(true);
            typeBtnSel[0].SetActive(false);
        }
    }

    public void SetRemote(string str)
    {
        if (str.IndexOf("http") < 0)
        {
            m_remote = "http://" + str;
        }
        else
        {
            m_remote = str;
        }
    }

    /// <summary>
    /// The type argument is not used, because the coroutine reads _currentType. Restarting by name
    /// cancels a request still in flight.
    /// </summary>
    public void loadPic(string type)
    {
        //remove
        for (int i = 0; i < itemLists.Count; i++)
        {
            Destroy(itemLists[i].gameObject);
        }

        itemLists.Clear();

        Resources.UnloadUnusedAssets();

        StopCoroutine("loadsettingurl");
        StartCoroutine("loadsettingurl");
    }

    IEnumerator loadsettingurl()
    {
        // Copies the state at start, so later clicks do not change this request.
        string type = _currentType;
        int pageIndex = _currentPageIndex;
        string url = m_remote + methor;
        print(url);
        WWWForm form = new WWWForm();
        form.AddField("type", type);
        form.AddField("page", pageIndex);
        form.AddField("page_size", "6");
        WWW www = new WWW(url, form);
        yield return www;
        if (www.error == null)
        {
            JSONNode jsonStuff = JSON.Parse(www.text);
            // Any occurrence of "error" in the raw reply shows the server's msg and builds no
            // items.
            if (www.text.IndexOf("error") >= 0)
            {
                info.text = jsonStuff["msg"];
                print(jsonStuff["msg"]);
            }
            else if (jsonStuff["msg"].Value.IndexOf("数据为空") >= 0)
            {
                info.text = jsonStuff["msg"] + "请输入正常的参数";
            }
            else
            {
                print(www.text);

                for (int i = 0; i < jsonStuff["data"]["list"].Count; i++)
                {
                    // Created under pos to copy its scale and position, then moved under
                    // itemContainer. Assigning parent keeps the world position.
                    GameObject tmp = Instantiate(itemPrefab, pos);
                    tmp.transform.localScale = pos.localScale;
                    tmp.transform.localPosition = pos.localPosition;
                    tmp.transform.parent = itemContainer;

                    var script = tmp.GetComponent<CameraPictureItem>();

                    script.title.text = jsonStuff["data"]["list"][i]["title"].Value;
                    script.m_id = jsonStuff["data"]["list"][i]["id"].Value;
                    script.loadPic(m_remote + jsonStuff["data"]["list"][i]["url"].Value);
                    script.doubleClick += new CameraPictureItem.DoubleClick(Item_doubleClick);

                    itemLists.Add(script);
                    
                    //小屏幕适配
                    if (Screen.width < 1200)
                    {
                        script.transform.localScale = itemSize;
                    }
                }

                // Parsing page_sum throws if the reply lacks a numeric value.
                _pageSum = int.Parse(jsonStuff["data"]["page_sum"].Value);
                pageNum.text = _currentPageIndex.ToString() + "/" + _pageSum.ToString();
            }
        }
        else
        {
            print(www.error);
            info.text = www.error;
        }
        www.Dispose();
    }

    /// <summary>
    /// Shows the picture at its texture's pixel size and scrolls back to the origin. If ids are
    /// repeated, the last match wins.
    /// </summary>
    private void Item_doubleClick(string mid)
    {
        img_big.texture = null;
        for (int i = 0; i < itemLists.Count; i++)
        {
            if (itemLists[i].m_id.Equals(mid))
            {
                float width = itemLists[i].img.mainTexture.width;
                float height = itemLists[i].img.mainTexture.height;
                img_big.texture = itemLists[i].img.mainTexture;
                contentRectTransform.anchoredPosition = Vector2.zero;
                changePicSize(width,height);
                scrollView.SetActive(true);
                isBigPic = true;
            }
        }
    }

    /// <summary>
    /// Offsets the image by half its size and sizes the scroll content to match it.
    /// </summary>
    private void changePicSize(float ww,float yy)
    {
        img_big.rectTransform.anchoredPosition = new Vector2(ww / 2, -yy / 2);
        img_big.rectTransform.sizeDelta = new Vector2(ww, yy);
        contentRectTransform.sizeDelta = new Vector2(ww, yy);
    }

    public void click_biglar()
    {
        isBigLar = true;
    }

    public void click_bigReduce()
    {
        isBigReduce = true;
    }

    private void clearGb()
    {
        for (int i = 0; i < itemLists.Count; i++)
        {
            Destroy(itemLists[i].gameObject);
        }
        itemLists.Clear();
    }

    /// <summary>
    /// Decrements first and then clamps. At page 1 it stays on page 1 and shows a message instead
    /// of reloading.
    /// </summary>
    public void click_up()
    {
        _currentPageIndex--;
        if (_currentPageIndex < 1)
        {
            _currentPageIndex = 1;
            info.text = "已经是第一页了。";
            return;
        }
        clearGb();
        loadPic(_currentType);
    }

    /// <summary>
    /// Stops at _pageSum. Because it increments before checking, _pageSum must be loaded first.
    /// </summary>
    public void click_down()
    {
        _currentPageIndex++;
        if (_currentPageIndex > _pageSum)
        {
            _currentPageIndex = _pageSum;
            info.text = "已经是最后一页了。";
            return;
        }

        clearGb();
        loadPic(_currentType);
    }

    public void click_add()
    {
        _currentPrintNum++;
        printNum.text = _currentPrintNum.ToString();
    }

    public void click_reduce()
    {
        _currentPrintNum--;
        if (_currentPrintNum < 1)
        {
            _currentPrintNum = 1;
        }
        printNum.text = _currentPrintNum.ToString();
    }

    public void click_all()
    {
        print("click all");
        btnAllCancle[0].SetActive(false);
        btnAllCancle[1].SetActive(true);
        for (int i = 0; i < itemLists.Count; i++)
        {
            itemLists[i].SetSelect(true);
        }
    }

    public void click_cancleAll()
    {
        btnAllCancle[0].SetActive(true);
        btnAllCancle[1].SetActive(false);
        for (int i = 0; i < itemLists.Count; i++)
        {
            itemLists[i].SetSelect(false);
        }
    }

    //打印提示框按钮事件开始
    public void click_alert_affirm()
    {
        m_printAlert.SetActive(false);

        if (isPrinting)
        {
            return;
        }

        string returnStr = "yztprint#";

        returnStr += printNum.text;
        returnStr += "#";

        string tempStr = "";

        for (int i = 0; i < itemLists.Count; i++)
        {
            if (itemLists[i].isSel)
            {
                tempStr += itemLists[i].m_id;
                tempStr += ",";
            }
        }

        if (tempStr.Length < 1)
        {
            info.text = "请选择要打印照片";
        }
        else
        {
            returnStr = returnStr + tempStr;

            returnStr = returnStr.Substring(0, returnStr.Length - 1);

            // Sends to printUdpIp and printPort through the UDPManager2 component on
            // Main.instance.
            Main.instance.GetComponent<DRADAVIA_SocketManager.UDPManager2>().SendUdpString(printUdpIp, printPort, returnStr);


            print("sendVal:" + returnStr);
        }

        //计时
        int printNumCount = tempStr.Split(new char[]{','}).Length-1;

        isPrinting = true;

        printIndex = printonetime * printNumCount * int.Parse(printNum.text);
        printText.text = "打印倒计时：" + printIndex + "秒";
        StopCoroutine("printtimecount");
        StartCoroutine("printtimecount");
    }

    public void click_alert_cancle()
    {
        m_printAlert.SetActive(false);
    }
    //打印提示框按钮事件结束

    private int getSelPhoto()
    {
        int tempNum = 0;
        for (int i = 0; i < itemLists.Count; i++)
        {
            if (itemLists[i].isSel)
            {
                tempNum++;
            }
        }
        return tempNum;
    }

    /// <summary>
    /// Asks for confirmation, showing the number of selected photos and copies. click_alert_affirm
    /// does the sending.
    /// </summary>
    public void click_print()
    {
        int selectedCount = getSelPhoto();
        if (selectedCount <= 0)
        {
            info.text = "请选择要打印照片";
            return;
        }
        //alert
        m_printTitle.text = "是否要打印照片" + selectedCount + "张，" + printNum.text + "份？";
        m_printAlert.SetActive(true);
    }

    /// <summary>
    /// Ticks once a second and restarts itself. From 40 it shows 39 down to 0, then -1 marks it
    /// done, about 41 seconds in all.
    /// </summary>
    IEnumerator printtimecount()
    {
        yield return new WaitForSeconds(1f);
        Loom.QueueOnMainThread(() =>
        {
            printIndex--;
            printText.text = "打印倒计时：" + printIndex + "秒";
            if (printIndex < 0)
            {
                printText.text = "打印完毕";
                isPrinting = false;
                StopCoroutine("timeoutprint");
                StartCoroutine("timeoutprint");
            }
            else
            {
                StartCoroutine("printtimecount");
            }
        });
    }
    /// <summary>
    /// Clears the messages five seconds after printing finishes.
    /// </summary>
    IEnumerator timeoutprint()
    {
        yield return new WaitForSeconds(5f);
        info.text = "";
        printText.text = "";
    }

    /// <summary>
    /// Notifies listeners before destroying the page object.
    /// </summary>
    public void click_back()
    {
        if (closePage != null)
        {
            closePage();
        }
        Destroy(gameObject);
    }

    public void click_type1()
    {
        btnTypeSelectIndex(0);
    }

    public void click_type2()
    {
        btnTypeSelectIndex(1);
    }

    void OnDestroy()
    {
        img_big = null;
        GameObject.Find("script").GetComponent<Y_RemoteMain>().pinchEvent -= new Y_RemoteMain.PinchEvent(CameraPictureList_pinchEvent);

        Resources.UnloadUnusedAssets();
    }


    /// <summary>
    /// Stores the type in _currentType before loadPic because the coroutine reads the field. An
    /// index of -1 selects no type.
    /// </summary>
    private void btnTypeSelectIndex(int index) {
        _currentPageIndex = 1;
        SetTypeSel(index);

        string typeId = "";
        if (index != -1) {
            typeId = typeIds[index];
        }
        _currentType = typeId;

        loadPic(typeId);
    }
}
