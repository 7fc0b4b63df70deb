/*
 * Drives a remote-control session from a touch device by sending text commands over two UDP
 * channels and showing the remote screen as a stream of images. The StartRemote methods pick the
 * target, then after short delays mark the session live and start a loop that keeps asking the
 * remote side for frames. Rec_rec collects incoming packets into a frame and decodes it into
 * remoteRender. updateViewSize and the zoom buttons size and centre that image and store the
 * offsets and scale in shared fields. Update reads those fields to turn touches into coordinates
 * in the remote image before sending them, and click_end or losing focus ends the session and
 * resets the state.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class Y_RemoteMain : MonoBehaviour
{
    /// <summary>
    /// When true, single-finger input is sent as touch commands (touchbegin, touchend, tm); when
    /// false, as mouse commands.
    /// </summary>
    public bool m_istouch = true;

    public delegate void PinchEvent(float pinval);
    public event PinchEvent pinchEvent;

    public delegate void CloseRemote();
    public event CloseRemote closeRemote;
    private float viewSizeScaleEase = 1.0f;
    private bool isAppRunningStatus = true;
    public Y_KeyboardController keyboardController;
    public GameObject KeyboardView;
    public Transform[] KeyboardPos;
    public GameObject childbtn;
    public GameObject removebtn;

    public GameObject childtopbtn;
    public GameObject removetopbtn;
    public GameObject leftContainers;
    public GameObject downContainer;
    public GameObject topContainer;
    public Transform[] leftContainerPos;
    public Transform[] downContainerPos;
    public Transform[] topConteinerPos;
    public GameObject[] dragBtnArr;
    /// <summary>
    /// Packet count for the frame being assembled; null means no frame has started, so packets are
    /// dropped until the next start marker arrives.
    /// </summary>
    private int? revIndex;
    /// <summary>
    /// Bytes of the frame being assembled, appended in arrival order.
    /// </summary>
    private List<byte> revCache = new List<byte>();
    public Text info;
    Y_RemoteRecUdp rec;
    /// <summary>
    /// Port used for the frame receiver in initRemoteRec.
    /// </summary>
    private int port = 60169;
    public Y_RemoteUdpManager udp;
    public Y_RemoteUdpManager udpWindow;
    public RawImage remoteRender;
    public RectTransform contentview;
    /// <summary>
    /// Left-top offsets of the remote image inside the screen when it is smaller than the screen;
    /// Update subtracts them from touch positions.
    /// </summary>
    public float ease = 100f;
    private string m_rectstr = "";

    private int m_remoteScreenWidth = 0;
    private int m_remoteScreenHeight = 0;
    private int m_viewwidth = 0;
    private int m_viewheight = 0;
    private int m_currentWidth = 0;
    private int m_currentHeight = 0;
    /// <summary>
    /// Vertical offset of the image below the screen top; see the horizontal offset below.
    /// </summary>
    private int m_posAddy = 0;
    private int m_posAddx = 0;
    /// <summary>
    /// Seconds between screen requests: 0.05 gives 20 requests per second, 0.12 about 8, 0.5 gives
    /// 2.
    /// </summary>
    private float highFrameNum = 0.05f;
    private float centerFrameNum = 0.12f;
    private float lowFrameNum = 0.5f;

    bool m_isChangeWidth = false;


    /// <summary>
    /// Width requested from the remote side; -1 means no width has been chosen, and Update scales
    /// move deltas by this over the displayed width.
    /// </summary>
    public int m_width_set = -1;
    /// <summary>
    /// Multipliers for move deltas and wheel steps; -1 disables each one.
    /// </summary>
    public float m_move_ease = -1f;
    public float m_pinch_ease = -1f;
    public bool isStartFrameHigh = false;
    public string hov_ip;
    private bool isRemote = false;
    bool isMouseDown = false;
    public Vector2 oldMouseViewPos = new Vector2(0, 0);
    private float currentFrameNum;
    int oldMouseX = 0;
    int oldMouseY = 0;
    private bool m_ismouse_drag = false;
    /// <summary>
    /// Set while the on-screen left button is held, so Update ignores touches until all fingers
    /// lift.
    /// </summary>
    private bool m_ismouseleftdowm = false;
    private bool m_isCanvasOldSize = false;
    public UnityEvent closeHandle;
    private GameObject nowClick;
    private bool isRecRemotePixel = false;

    // Start is called before the first frame update
    void Start()
    {
        // Keys from the on-screen keyboard go out through udp, so this subscription runs before
        // either channel is created.
        keyboardController.keyDown += KeyboardController_keyDown;
        // hov_ip is put into the start and screen-request messages.
        hov_ip = GetAddressIP().ToString();
        print("hov_ip:" + hov_ip);
        // Two separate senders: udp carries input and session commands, udpWindow carries the
        // screen and size requests on port 60169.
        udp = gameObject.AddComponent<Y_RemoteUdpManager>();
        udp.Connect();
        udpWindow = gameObject.AddComponent<Y_RemoteUdpManager>();
        udpWindow.sendPort = 60169;
        udpWindow.Connect();
    }

    private void checkUdp(string ip)
    {
        // Reconnects a channel only when the target changes, so repeated starts to the same host
        // reuse the existing connection.
        if (!ip.Equals(udp.ip))
        {
            udp.ip = ip;
            udp.Connect();
        }
        if (!ip.Equals(udpWindow.ip))
        {
            udpWindow.ip = ip;
            udpWindow.Connect();
        }

    }

    private void KeyboardController_keyDown(string keystr, bool isShift)
    {
        print(keystr);
        // For a combination, every key is pressed before any is released, so the remote side sees
        // them held together.
        if (keystr.Equals("Shift+ctrl"))
        {
            udp.SendMsg("ralsatia#KeyDown#Ctrl");
            udp.SendMsg("ralsatia#KeyDown#Shift");
            udp.SendMsg("ralsatia#KeyUp#Ctrl");
            udp.SendMsg("ralsatia#KeyUp#Shift");
            return;
        }
        if (keystr.Equals("Alt+F4"))
        {
            udp.SendMsg("ralsatia#KeyDown#Alt");
            udp.SendMsg("ralsatia#KeyDown#F4");
            udp.SendMsg("ralsatia#KeyUp#Alt");
            udp.SendMsg("ralsatia#KeyUp#F4");
            return;
        }
        if (keystr.Equals("Ctrl+Alt+Del"))
        {
            print("组合健");
            udp.SendMsg("ralsatia#KeyDown#Ctrl");
            udp.SendMsg("ralsatia#KeyDown#Alt");
            udp.SendMsg("ralsatia#KeyDown#Del");

            udp.SendMsg("ralsatia#KeyUp#Ctrl");
            udp.SendMsg("ralsatia#KeyUp#Alt");
            udp.SendMsg("ralsatia#KeyUp#Del");
            return;
        }
        // Shift is pressed before the key and released after it, wrapping the keystroke.
        if (isShift)
        {
            udp.SendMsg("ralsatia#KeyDown#Shift");
        }
        udp.SendMsg("ralsatia#KeyDown#" + keystr);
        udp.SendMsg("ralsatia#KeyUp#" + keystr);
        if (isShift)
        {
            udp.SendMsg("ralsatia#KeyUp#Shift");
        }

    }

    private void init()
    {
        // Returns the session to its idle state: no width choice or scaling, touches no longer
        // forwarded, drag mode off, and the first drag button shown.
        m_width_set = -1;
        m_move_ease = -1f;
        m_pinch_ease = -1f;
        m_viewwidth = 0;
        m_viewheight = 0;
        m_currentWidth = 0;
        m_currentHeight = 0;
        isRemote = false;
        m_ismouse_drag = false;
        m_isCanvasOldSize = false;
        SetDragBtnChild(0);
        // Coroutines started by name can only be stopped by name, so these strings must match the
        // method names.
        StopCoroutine("timeoutSendScreen");
        StopCoroutine("timeoutSendHeart");
        // The last frame is cleared after 0.2 seconds rather than at once.
        StartCoroutine("stopTexture");
    }
    private void SetDragBtnChild(int index)
    {
        // Hides every button in dragBtnArr and shows only the one at index, which must be a valid
        // index into the array.
        for (int i = 0; i < dragBtnArr.Length; i++)
        {
            dragBtnArr[i].SetActive(false);
        }
        dragBtnArr[index].SetActive(true);
    }

    public void click_onMouseDownRemote()
    {
        Debug.Log("EventTriggerTest OnClick");
    }

    private void SetChildKeyboard(bool isTrue)
    {
        if (isTrue)
        {
            // KeyboardPos[0] is the shown position and KeyboardPos[1] the hidden one; each move is
            // tweened over 0.8 seconds.
            KeyboardView.transform.DOMove(KeyboardPos[0].position, 0.8f);
        }
        else
        {
            KeyboardView.transform.DOMove(KeyboardPos[1].position, 0.8f);
        }
    }

    /// <summary>
    /// 判断鼠标左键是否点击在UI物体上
    /// </summary>
    /// <returns></returns>
    private bool IsPointerOverUIObject()
    {
        // Raycasts at the current pointer position. A hit whose topmost object is named
        // RALSATIARemoteView counts as not over UI, so touches on the remote image are forwarded
        // while touches on any other UI element are not.
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        if (results.Count > 0)
        {
            if (results[0].gameObject.name.Equals("RALSATIARemoteView")) return false;
        }
        return results.Count > 0;

    }

    // Update is called once per frame
    void Update()
    {
        // Nothing is forwarded unless a session is live. While the on-screen left button is held,
        // the whole frame is skipped until all fingers are lifted.
        if (isRemote)
        {
            if (Input.touchCount == 0)
            {
                m_ismouseleftdowm = false;
            }
            else
            {
                if (m_ismouseleftdowm)
                {
                    return;
                }
            }

            for (int i = 0; i < Input.touchCount; i++)
            {
                // A touch on other UI returns from Update, which also skips the remaining touches
                // and any move handling in this frame.
                if (Input.GetTouch(i).phase == TouchPhase.Began)
                {
                    if (IsPointerOverUIObject())
                    {
                        return;
                    }
                    else
                    {
                        nowClick = ClickObject(Input.GetTouch(i).position.x, Input.GetTouch(i).position.y);

                        // A touch that lands on nothing, or on something that is neither this
                        // object nor a direct child of it, raises closeHandle.
                        if (nowClick == null || (nowClick != this.gameObject && nowClick.transform.parent != this.transform))
                        {
                            closeHandle.Invoke();
                        }
                    }
                    Vector2 mouseViewPos = Input.GetTouch(i).position;
                    float posx = mouseViewPos.x 
                        - m_posAddx;
                    posx = posx / viewSizeScaleEase;


                    float posy = (Screen.height - mouseViewPos.y) -
                        m_posAddy;
                    posy = posy / viewSizeScaleEase;

                    // The final coordinates subtract the image offset, add the scroll of
                    // contentview and divide by the zoom scale. Example: touch x 500, m_posAddx
                    // 100, contentview x -200 and scale 2 give (500 - 100 + 200) / 2 = 300.
                    float scrollX = -1f * contentview.position.x;
                    posx = (mouseViewPos.x -
                        m_posAddx + scrollX)
                        / viewSizeScaleEase;

                    // Screen y grows upward, so it is flipped to a top-down value first. Example:
                    // height 1000, touch y 800, offset 0 and contentview y 1100 give scrollY 100
                    // and (1000 - 800 + 100) / 2 = 150.
                    float scrollY = contentview.position.y - Screen.height;
                    posy = (Screen.height - mouseViewPos.y - m_posAddy + scrollY) / viewSizeScaleEase;

                    // In drag mode a touch becomes a right-button press; otherwise it becomes a
                    // touch or a left press, chosen by m_istouch.
                    if (!m_ismouse_drag)
                    {
                        if (m_istouch)
                        {
                            udp.SendMsg("ralsatia#touchbegin#" + Input.GetTouch(i).fingerId + "#" + Mathf.FloorToInt(posx) + "#" + Mathf.FloorToInt(posy));
                        }
                        else
                        {
                            udp.SendMsg("ralsatia#mousedown#" + Input.GetTouch(i).fingerId + "#" + Mathf.FloorToInt(posx) + "#" + Mathf.FloorToInt(posy));
                        }

                    }
                    else
                    {
                        udp.SendMsg("ralsatia#mouserightdown#" + Input.GetTouch(i).fingerId + "#" + Mathf.FloorToInt(posx) + "#" + Mathf.FloorToInt(posy));
                    }
                    isMouseDown = true;
                    oldMouseViewPos = new Vector2(posx, posy);
                }
                if (Input.GetTouch(i).phase == TouchPhase.Ended)
                {
                    Vector2 mouseViewPos = Input.GetTouch(i).position;
                    float posx = mouseViewPos.x - m_posAddx
                        - contentview.position.x;
                    posx = posx / viewSizeScaleEase;

                    float posy = (Screen.height - mouseViewPos.y)
                        - m_posAddy;
                    posy = posy / viewSizeScaleEase;

                    float scrollX = -1f * contentview.position.x;
                    posx = (mouseViewPos.x -
                        m_posAddx + scrollX)
                        / viewSizeScaleEase;


                    float scrollY = contentview.position.y - Screen.height;

                    posy = (Screen.height - mouseViewPos.y - m_posAddy + scrollY) / viewSizeScaleEase;

                    // The release point is kept in oldMouseX and oldMouseY, which the double-click
                    // and right-click buttons use as their target.
                    int val_x = Mathf.FloorToInt(posx);
                    int val_y = Mathf.FloorToInt(posy);
                    oldMouseX = val_x;
                    oldMouseY = val_y;
                    if (!m_ismouse_drag)
                    {
                        if (m_istouch)
                        {
                            udp.SendMsg("ralsatia#touchend#" + Input.GetTouch(i).fingerId + "#" + val_x + "#" + val_y);
                        }
                        else
                        {
                            udp.SendMsg("ralsatia#mouseup#" + Input.GetTouch(i).fingerId + "#" + val_x + "#" + val_y);
                        }

                    }
                    else
                    {
                        udp.SendMsg("ralsatia#mouserightup#" + Input.GetTouch(i).fingerId + "#" + val_x + "#" + val_y);
                    }

                    oldMouseViewPos = new Vector2(posx, posy);
                }
            }
            // Moves are sent only for a single finger, as the finger's delta since the last frame
            // rather than an absolute position.
            if (Input.touchCount == 1)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    string xyz = "";
                    int touchIndex = 0;
                    int x = (int)Input.GetTouch(touchIndex).deltaPosition.x;
                    // The y delta is negated because Unity screen y grows upward while the remote
                    // coordinates grow downward.
                    int y = (int)Input.GetTouch(touchIndex).deltaPosition.y * -1;

                    if (m_move_ease != -1f)
                    {
                        x = (int)(x * m_move_ease);
                        y = (int)(y * m_move_ease);
                    }
                    // Deltas are rescaled when the requested width differs from the displayed
                    // width. Example: width set 960, displayed 1920, so a delta of 10 becomes 5.
                    // The int casts truncate, so small deltas can become 0.
                    if (m_width_set > 0 && m_currentWidth > 0 && m_width_set != m_currentWidth)
                    {
                        float widthScale = m_width_set / (float)m_currentWidth;
                        x = (int)(x * widthScale);

                        y = (int)(y * widthScale);
                    }
                    // The tm and drag-mode messages carry fingerId, x and y joined by commas; the
                    // plain mouse message uses # instead.
                    xyz = xyz + Input.GetTouch(touchIndex).fingerId + "," + x + "," + y;

                    if (!m_ismouse_drag)
                    {
                        if (m_istouch)
                        {
                            udp.SendMsg("ralsatia#tm#" + xyz);
                        }
                        else
                        {
                            udp.SendMsg("ralsatia#mousemove#" + Input.GetTouch(touchIndex).fingerId + "#" + x + "#" + y);
                        }
                    }
                    else
                    {
                        udp.SendMsg("ralsatia#mousemove#" + xyz);
                    }

                }
            }
        }
    }

    public GameObject ClickObject(float xx,float yy)
    {
        // Returns the topmost raycast hit at the given screen point, or null when nothing is hit.
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = new Vector2(xx, yy);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        if (results.Count > 0)
        {
            return results[0].gameObject;
        }
        return null;
    } 

    private void OnPinch(PinchGesture gesture)
    {
        // If anything subscribes to pinchEvent, it gets the pinch and no wheel message is sent.
        float pinchValue = gesture.Delta * 0.1f;


        if (pinchEvent != null)
        {
            pinchEvent(pinchValue);
          return;  
        }

        // The value is truncated before the ease is applied. Example: a delta of 25 gives 2.5,
        // then 2, then 2 times m_pinch_ease.
        int val = (int)pinchValue;
        if (m_pinch_ease != -1f)
        {
            val = (int)(val * m_pinch_ease);
        }

        // The send is queued through Loom to run on the main thread.
        Loom.QueueOnMainThread(() =>
        {
            udp.SendMsg("ralsatia#mousewheel#" + val);
        });
    }

    private void OnTwist(TwistGesture gesture)
    {
    }

    public string GetAddressIP()
    {
        // Returns the last IPv4 address in the host's DNS entry, or an empty string if there is
        // none.
        string AddressIP = string.Empty;
        foreach (IPAddress _IPAddress in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
        {
            if (_IPAddress.AddressFamily.ToString() == "InterNetwork")
            {
                AddressIP = _IPAddress.ToString();
            }
        }
        // On iPhone the result is replaced by the last IPv4 unicast address found on any interface
        // that supports IPv4.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            for (int i = 0; i < networkInterfaces.Length; i++)
            {
                if (networkInterfaces[i].Supports(NetworkInterfaceComponent.IPv4))
                {
                    UnicastIPAddressInformationCollection UnicastIPInfoCol = networkInterfaces[i].GetIPProperties().UnicastAddresses;
                    if (UnicastIPInfoCol.Count > 0)
                    {
                        for (int j = 0; j < UnicastIPInfoCol.Count; j++)
                        {
                            if (UnicastIPInfoCol[j].Address.AddressFamily.ToString() == "InterNetwork")
                            {
                                AddressIP = UnicastIPInfoCol[j].Address.ToString();
                            }
                        }
                    }
                }
            }
        }
        return AddressIP;
    }

    private IPAddress GetHostIP()
    {
        // Unlike GetAddressIP, this returns the first IPv4 address from DNS, or null.
        foreach (IPAddress _IPAddress in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
        {
            if (_IPAddress.AddressFamily.ToString() == "InterNetwork")
            {
                return _IPAddress;
            }
        }
        return null;
    }

    public void initRemoteRec()
    {
        // Any existing receiver is closed and destroyed first, so only one receiver listens at a
        // time.
        if (rec != null)
        {
            rec.Close();
            Destroy(rec);
        }
        rec = gameObject.AddComponent<Y_RemoteRecUdp>();
        rec.recPort = port;
        // rec carries image bytes and recstr carries text replies; Init is called after both
        // handlers are attached.
        rec.rec += Rec_rec;
        rec.recstr += Rec_recstr;
        rec.Init();
    }

    private void Rec_recstr(string str)
    {
        // Fields 2 and 3 of a #-separated reply give the remote screen size; "a#b#1920#1080"
        // yields 1920 by 1080. A shorter or non-numeric reply makes int.Parse throw.
        string[] recstr = str.Split(new char[] { '#' });
        m_remoteScreenWidth = int.Parse(recstr[2]);
        m_remoteScreenHeight = int.Parse(recstr[3]);
    }

    IEnumerator timeoutSendScreen()
    {
        // currentFrameNum is read before each wait, so the frame-rate buttons take effect on the
        // next request.
        yield return new WaitForSeconds(currentFrameNum);

        udpWindow.SendMsg("ralsatia#sendScreen#" + hov_ip);
        // The coroutine starts itself again after each request, giving a loop that runs until it
        // is stopped by name.
        StartCoroutine("timeoutSendScreen");
    }


    public void initRemoteArg()
    {
        // Clearing the stored size makes the next decoded frame count as a size change, so the
        // view is fitted again.
        m_viewwidth = 0;
        m_viewheight = 0;
        isRecRemotePixel = false;

    }

    public void StartRemoteScreen(string ip)
    {
        print("StartRemoteScreen");
        // Offsets are reset so touches are not shifted by the last session's layout before the new
        // image is fitted.
        m_posAddx = 0;
        m_posAddy = 0;
        checkUdp(ip);
        // The start is delayed, and canvas polling runs alongside it; restarting each one by name
        // keeps only one copy of each.
        StopCoroutine("timeoutStartRemoteScreen");
        StartCoroutine("timeoutStartRemoteScreen");
        StopCoroutine("timeoutInitCanvas");
        StartCoroutine("timeoutInitCanvas");
       
    }

    IEnumerator timeoutInitCanvas()
    {
        yield return new WaitForSeconds(0.5f);
        print("check........................");
        // Checks every 0.5 seconds until a frame has reported its size, then fits the view once.
        if (!isRecRemotePixel)
        {
            StopCoroutine("timeoutInitCanvas");
            StartCoroutine("timeoutInitCanvas");
        }
        else
        {
            click_autosize();
        }
      
    }

    IEnumerator timeoutInitCanvasTwo()
    {
        // Fits the view once more after 1.5 seconds; only the region start schedules this.
        yield return new WaitForSeconds(1.5f);
        click_autosize();
       
    }


    IEnumerator timeoutStartRemoteScreen()
    {
        yield return new WaitForSeconds(0.1f);
        // The start command goes on udp and the size request on udpWindow, whose reply is handled
        // by Rec_recstr.
        udp.SendMsg("ralsatia#startScreen#" + hov_ip + "");
        udpWindow.SendMsg("ralsatia#sendScrSize#" + hov_ip);
        isRemote = true;
        if (isStartFrameHigh)
        {
            currentFrameNum = highFrameNum;
        }
        else
        {
            currentFrameNum = centerFrameNum;
        }
        // A width chosen in an earlier session is sent again, so the new stream keeps it.
        if (m_width_set != -1 && m_width_set > 0)
        {
            udp.SendMsg("ralsatia#setwidth#"+ m_width_set);
        }
        StopCoroutine("timeoutSendScreen");
        StartCoroutine("timeoutSendScreen");
    }

    public void StartRemoteRectScreen(string ip,string rectstr)
    {
        m_posAddx = 0;
        m_posAddy = 0;
        print("StartRemoteRectScreen");
        checkUdp(ip);
        // The region string is sent after the start command, separated by #.
        m_rectstr = rectstr;
        StopCoroutine("timeoutStartRemoteRectScreen");
        StartCoroutine("timeoutStartRemoteRectScreen");
        StopCoroutine("timeoutInitCanvas");
        StartCoroutine("timeoutInitCanvas");
        StopCoroutine("timeoutInitCanvasTwo");
        StartCoroutine("timeoutInitCanvasTwo");
    }

    IEnumerator timeoutStartRemoteRectScreen()
    {
        yield return new WaitForSeconds(0.1f);
        udp.SendMsg("ralsatia#startRectScreen#" + hov_ip + "#"+m_rectstr);
        udpWindow.SendMsg("ralsatia#sendScrSize#" + hov_ip);
        isRemote = true;
        if (isStartFrameHigh)
        {
            currentFrameNum = highFrameNum;
        }
        else
        {
            currentFrameNum = centerFrameNum;
        }
        if (m_width_set != -1 && m_width_set > 0)
        {
            udp.SendMsg("ralsatia#setwidth#" + m_width_set);
        }
        StopCoroutine("timeoutSendScreen");
        StartCoroutine("timeoutSendScreen");
    }

    public void click_startScreen()
    {
        // Starts a full-screen session with a fixed target.
        StartRemoteScreen("192.168.124.101");
    }


    public void click_start()
    {
        // Window mode marks the session live and sends a heartbeat every 3 seconds instead of
        // screen requests.
        udp.SendMsg("ralsatia#startWindow#" + hov_ip + "#zk_touchview");
        isRemote = true;
        StopCoroutine("timeoutSendHeart");
        StartCoroutine("timeoutSendHeart");
    }

    public void click_end()
    {
        // A touchend at 0,0 is sent before end, and contentview is collapsed to zero size.
        contentview.sizeDelta = new Vector2(0f, 0f);
        udp.SendMsg("ralsatia#touchend#0#0#0");
        udp.SendMsg("ralsatia#end");
        StopCoroutine("timeoutSendScreen");
        init();
        if (closeRemote != null)
        {
            closeRemote();
        }
    }

    public void click_drag_open()
    {
        // In drag mode, touch begin and end are sent as right-button press and release; see
        // Update.
        m_ismouse_drag = true;
        SetDragBtnChild(1);
    }

    public void click_mouseleft_down()
    {
        // Sets the flag that makes Update ignore touches while this button is held.
        m_ismouseleftdowm = true;
        print("mousedown");
        udp.SendMsg("ralsatia#mousedown#100#100#100");
    }

    public void click_mouseleft_up()
    {
        m_ismouseleftdowm = false;
        udp.SendMsg("ralsatia#mouseup#100#100#100");
        print("mouseup");
    }

    public void click_drag_close()
    {
        m_ismouse_drag = false;
        SetDragBtnChild(0);
        // Leaving drag mode also sends a right click at the last touch release point.
        click_rightclick();
    }

    private void SetWidthset(int mw)
    {
        // The requested width is capped at the remote screen width. Example: remote width 1366 and
        // click_2k give 1366. Before any size reply the cap is 0, so m_width_set becomes 0.
        if (mw < m_remoteScreenWidth)
        {
            m_width_set = mw;
        }
        else
        {
            m_width_set = m_remoteScreenWidth;
        }
        print("m_width_set:"+ m_width_set);
    }

    public void click_05k()
    {
        SetWidthset(540);
        udp.SendMsg("ralsatia#setwidth#"+m_width_set);
    }

    public void click_1k()
    {
        SetWidthset(960);
        udp.SendMsg("ralsatia#setwidth#" + m_width_set);
    }

    public void click_2k()
    {
        SetWidthset(1920);
        udp.SendMsg("ralsatia#setwidth#" + m_width_set);
    }
    public void click_4k()
    {
        SetWidthset(3840);
        udp.SendMsg("ralsatia#setwidth#" + m_width_set);
    }

    public void click_autosize()
    {
        print("click_autosize______________________________");
        // After fitting, if the content's right edge is within the screen and the fit was made by
        // width, the content is moved so its right edge lines up with the screen's right edge.
        updateViewSize();
        if (contentview.sizeDelta.x + contentview.position.x <= Screen.width &&  !m_isChangeWidth)
        {
            contentview.position = new Vector2(-1f * (contentview.sizeDelta.x-Screen.width), contentview.position.y);
        }

        RectTransform content = contentview.GetComponent<RectTransform>();
        // Limits the vertical anchored position to the content height minus the screen height.
        if (contentview.sizeDelta.y + content.anchoredPosition.y > Screen.height)
        {
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, (contentview.sizeDelta.y - Screen.height));
        }

    }

    public void click_oldsize()
    {
        // Shows the image at twice the received pixel size and centres it when it is smaller than
        // the screen.
        RectTransform render = remoteRender.GetComponent<RectTransform>();

        int ww = m_viewwidth*2;
        int hh = m_viewheight*2;

        render.sizeDelta = new Vector2(ww, hh);
        int posx = ww / 2;
        int posy = (-1) * hh / 2;


        // Negative offsets are clamped to 0, so an image larger than the screen is pinned to the
        // top-left and reached by scrolling.
        int offsetX = (Screen.width - ww) / 2;
        if (offsetX < 0)
        {
            offsetX = 0;
        }
        m_posAddx = offsetX;

        int offsetY = (Screen.height - hh) / 2;
        if (offsetY < 0)
        {
            offsetY = 0;
        }

        m_posAddy = offsetY;
        render.anchoredPosition = new Vector2(posx + m_posAddx, posy - m_posAddy);

        SetCurrentViewSzieVal(ww, hh);
        m_isCanvasOldSize = true;
    }

    public void click_large()
    {
        // Grows the display by 10 percent per press, rounded down. Example: 1920 by 1080 becomes
        // 2112 by 1188.
        int ww = Mathf.FloorToInt(m_currentWidth * 1.1f);
        int hh = Mathf.FloorToInt(m_currentHeight * 1.1f);
        RectTransform render = remoteRender.GetComponent<RectTransform>();

        render.sizeDelta = new Vector2(ww, hh);
        int posx = ww / 2;
        int posy = (-1) * hh / 2;

        int offsetX = (Screen.width - ww) / 2;
        if (offsetX < 0)
        {
            offsetX = 0;
        }
        m_posAddx = offsetX;

        int offsetY = (Screen.height - hh) / 2;
        if (offsetY < 0)
        {
            offsetY = 0;
        }

        m_posAddy = offsetY;

        render.anchoredPosition = new Vector2(posx + m_posAddx, posy - m_posAddy);

        SetCurrentViewSzieVal(ww, hh);

        if (contentview.sizeDelta.x + contentview.position.x <= Screen.width && !m_isChangeWidth)
        {
            contentview.position = new Vector2(-1f * (contentview.sizeDelta.x - Screen.width), contentview.position.y);
        }
        RectTransform content = contentview.GetComponent<RectTransform>();
        if (contentview.sizeDelta.y + content.anchoredPosition.y > Screen.height)
        {
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, (contentview.sizeDelta.y - Screen.height));
        }
    }

    public void click_reduce()
    {
        // Shrinks by 10 percent per press. If both sides fall below the screen,
        // SetCurrentViewSzieVal rejects the size and the view is fitted again 0.2 seconds later.
        int ww = Mathf.FloorToInt(m_currentWidth * 0.9f);
        int hh = Mathf.FloorToInt(m_currentHeight * 0.9f);
        RectTransform render = remoteRender.GetComponent<RectTransform>();

        render.sizeDelta = new Vector2(ww, hh);
        int posx = ww / 2;
        int posy = (-1) * hh / 2;

        int offsetX = (Screen.width - ww) / 2;
        if (offsetX < 0)
        {
            offsetX = 0;
        }
        m_posAddx = offsetX;

        int offsetY = (Screen.height - hh) / 2;
        if (offsetY < 0)
        {
            offsetY = 0;
        }

        m_posAddy = offsetY;


        render.anchoredPosition = new Vector2(posx + m_posAddx, posy - m_posAddy);

        SetCurrentViewSzieVal(ww, hh);

        if (contentview.sizeDelta.x + contentview.position.x <= Screen.width && !m_isChangeWidth)
        {
            contentview.position = new Vector2(-1f * (contentview.sizeDelta.x - Screen.width), contentview.position.y);
        }
        RectTransform content = contentview.GetComponent<RectTransform>();
        if (contentview.sizeDelta.y + content.anchoredPosition.y > Screen.height)
        {
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, (contentview.sizeDelta.y - Screen.height));
        }
    }




    IEnumerator timeoutaotu()
    {
        // The short delay lets the rejected resize settle before the fit.
        yield return new WaitForSeconds(0.2f);
        click_autosize();
    }

    public void click_highframe()
    {
        // These buttons only set the interval; the request loop reads it on its next wait.
        currentFrameNum = highFrameNum;
    }

    public void click_centerframe()
    {
        currentFrameNum = centerFrameNum;
    }

    public void click_lowframe()
    {
        currentFrameNum = lowFrameNum;
    }

    public void click_childKeyboard()
    {
        SetChildKeyboard(true);
    }

    public void click_hideKeyboard()
    {
        SetChildKeyboard(false);
    }

    public void click_doubleclick()
    {
        // Two press-and-release pairs at the last release point, sent with id 0.
        udp.SendMsg("ralsatia#mousedown#0#" + oldMouseX + "#" + oldMouseY);
        udp.SendMsg("ralsatia#mouseup#0#" + oldMouseX + "#" + oldMouseY);
        udp.SendMsg("ralsatia#mousedown#0#" + oldMouseX + "#" + oldMouseY);
        udp.SendMsg("ralsatia#mouseup#0#" + oldMouseX + "#" + oldMouseY);

    }

    public void click_rightclick()
    {
        udp.SendMsg("ralsatia#twomouserightdown#0#" + oldMouseX + "#" + oldMouseY);
        udp.SendMsg("ralsatia#twomouserightup#0#" + oldMouseX + "#" + oldMouseY);
    }

    public void click_enterclick()
    {
        udp.SendMsg("ralsatia#KeyDown#Enter");
        udp.SendMsg("ralsatia#KeyUp#Enter");
    }

    public void click_child()
    {
        // Index 1 is the collapsed position and index 0 the expanded one; the two buttons are
        // swapped so only the matching one is visible.
        leftContainers.transform.DOMove(leftContainerPos[1].position, 0.8f);
        downContainer.transform.DOMove(downContainerPos[1].position, 0.8f);
        childbtn.SetActive(false);
        removebtn.SetActive(true);
    }

    public void click_remove()
    {
        leftContainers.transform.DOMove(leftContainerPos[0].position, 0.8f);
        downContainer.transform.DOMove(downContainerPos[0].position, 0.8f);
        childbtn.SetActive(true);
        removebtn.SetActive(false);
    }

    public void click_top_child()
    {
        topContainer.transform.DOMove(topConteinerPos[1].position, 0.8f);

        childtopbtn.SetActive(false);
        removetopbtn.SetActive(true);
    }

    public void click_top_remove()
    {
        topContainer.transform.DOMove(topConteinerPos[0].position, 0.8f);
        childtopbtn.SetActive(true);
        removetopbtn.SetActive(false);

    }

    private void SetCurrentViewSzieVal(int ww, int hh)
    {
        // A size smaller than the screen on both sides is refused and replaced by an automatic
        // fit, so shrinking stops at the fitted size.
        if (ww< Screen.width && hh< Screen.height)
        {
            print("超过最少数值了.......");
            StopCoroutine("timeoutaotu");
            StartCoroutine("timeoutaotu");
            return;
        }
        print("设置画布大小：" + ww + "__" + hh);
        // The scale is the displayed width over the received image width. Example: an image 1280
        // wide shown at 2560 gives 2, so a touch 200 pixels into the image maps to remote x 100.
        viewSizeScaleEase = (float)ww / m_viewwidth;
        m_currentWidth = ww;
        m_currentHeight = hh;
        contentview.sizeDelta = new Vector2(ww, hh);
    }
    IEnumerator timeoutSendHeart()
    {
        // Sends a heartbeat every 3 seconds until it is stopped by name in init.
        yield return new WaitForSeconds(3f);

        udp.SendMsg("ralsatia#heart");
        StartCoroutine("timeoutSendHeart");
    }
    IEnumerator stopTexture()
    {
        // Clears the image after 0.2 seconds.
        yield return new WaitForSeconds(0.2f);
        remoteRender.texture = null;
    }

    private void updateViewSize()
    {
        // Does nothing until a frame has given the image size.
        if (m_viewwidth == 0 || m_viewheight == 0)
        {
            print("画布为零");
            print(m_viewwidth + "_____" + m_viewheight);
            return;
        }

        int ww = m_viewwidth;
        int hh = m_viewheight;


        int new_ww = 0;
        int new_hh = 0;

        // Fits the image to the screen while keeping its aspect ratio. Example: a 2400 by 1080
        // screen (ratio 0.45) and a 1920 by 1080 image (ratio 0.5625) give height 1080 and width
        // 1920, with m_isChangeWidth true.
        if ((float)Screen.height / Screen.width < (float)hh / ww)
        {
            new_hh = Screen.height;
            // Integer arithmetic: multiplication runs before division, so the width is truncated
            // only once.
            new_ww = new_hh * m_viewwidth / hh;
            m_isChangeWidth = true;
        }
        else
        {
            new_ww = Screen.width;
            new_hh = new_ww * hh / m_viewwidth;
            m_isChangeWidth = false;
        }

        RectTransform render = remoteRender.GetComponent<RectTransform>();

        render.sizeDelta = new Vector2(new_ww, new_hh);

        int posx = new_ww / 2;
        int posy = (-1) * new_hh / 2;


        // Centres the image on a spare axis. In the example above offsetX is (2400 - 1920) / 2 =
        // 240 and offsetY is 0.
        int offsetX = (Screen.width - new_ww) / 2;
        if (offsetX < 0)
        {
            offsetX = 0;
        }
        m_posAddx = offsetX;

        int offsetY = (Screen.height - new_hh) / 2;
        if (offsetY < 0)
        {
            offsetY = 0;
        }

        m_posAddy = offsetY;


        // The anchored position puts the image's centre half its size in from the offsets, with y
        // negative going down.
        render.anchoredPosition = new Vector2(posx + m_posAddx, posy - m_posAddy);
        SetCurrentViewSzieVal(new_ww, new_hh);
  
    }

    void Rec_rec(byte[] val)
    {
        Loom.QueueOnMainThread(() =>
        {
            // A packet that begins with these five bytes starts a new frame and drops any partly
            // assembled one.
            if (val.Length >= 5 && val[0] == 0xFF && val[1] == 0xD8 && val[2] == 0xFF && val[3] == 0xE0 && val[4] == 0x00)
            {
                revIndex = 0;
                revCache.Clear();
            }
            if (revIndex != null)
            {
                revIndex++;
                revCache.AddRange(val);
                // A frame is taken to be exactly 10 packets, counting the starting one; on the
                // tenth packet the collected bytes are decoded.
                if (revIndex % 10 == 0)
                {
                    // The 2048 by 2048 size is only an initial size; LoadImage resizes the texture
                    // to the decoded image.
                    var texture = new Texture2D(2048, 2048);
                    texture.LoadImage(revCache.ToArray());
                    remoteRender.texture = texture;
                    // The view is fitted again only when the image size changes, and the first
                    // size also ends the polling in timeoutInitCanvas.
                    if (m_viewwidth != texture.width || m_viewheight != texture.height)
                    {
                        m_viewwidth = texture.width;
                        m_viewheight = texture.height;
                        isRecRemotePixel = true;
                        print("接收到像素图片大小："+m_viewwidth +"，"+ m_viewheight);
                        updateViewSize();
                    }
                    revIndex = null;
                    revCache.Clear();
                }
            }

            //此处是为了解决不知名原因导致的需要过很久才将之前用 new Texture2D 出新建的纹理进行释放
            Resources.UnloadUnusedAssets();


        });
    }

    public void OnApplicationFocus(bool focusstatus)
    {
        print("Focus:" + focusstatus);
        // Losing focus during a live session ends it through click_end, which tells the remote
        // side and resets the state.
        if (focusstatus == false)
        {
            if (isRemote)
            {
                click_end();
            }
        }
        isAppRunningStatus = focusstatus;
    }

    void OnDestroy()
    {
        // On destroy, screen requests are stopped and an end command is sent on udp.
        StopCoroutine("timeoutSendScreen");
        udp.SendMsg("ralsatia#end");
        isRemote = false;
    }
}
