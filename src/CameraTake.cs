/*
 * Drives a remote camera page. On wake it works out this device's local IPv4 address, announces it
 * over UDP and starts polling the camera state. It then shows the live picture, which arrives as
 * UDP packets on a fixed port. StartRemoteScreen runs a timed chain of coroutines: it reconnects
 * the two Y_RemoteUdpManager links, asks for the stream and then keeps requesting frames, while
 * Rec_rec assembles packets into remoteRender. After a picture is taken, MakePicPreviewPage opens
 * a CameraTakePicPage whose events turn into UDP sends or new pages, and frame requests pause
 * while it is open. Leaving or destroying the page tells the camera side to close.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CameraTake : MonoBehaviour {
    //udp推送图片
    private int port = 60169;
    /// <summary>
    /// Added lazily by initRemoteRec; OnDestroy calls Close on it, so initRemoteRec must have run
    /// before this page is destroyed.
    /// </summary>
    private Y_RemoteRecUdp rec;
    //目标服务器
    public string previewip;
    public int previewport;
    //摄像头即时影像
    private int m_remoteScreenWidth;
    private int m_remoteScreenHeight;
    /// <summary>
    /// Pixel size of the last decoded frame; both stay 0 until the first frame arrives, and
    /// updateViewSize does nothing while either is 0.
    /// </summary>
    private int m_viewwidth;
    private int m_viewheight;
    public Text m_info;
    public GameObject picPagePrefab;
    public GameObject pageListPrefab;
    public GameObject pageListItemPrefab;
    public Transform pagePos;
    public Y_RemoteUdpManager udp;
    public Y_RemoteUdpManager udpWindow;
    //自己的ip
    private string hov_ip;
    public string m_apiip;
    public string m_printip;
    public int printtime = 15;
    public int m_printport;
    public string m_typename;
    public string m_typeids;
    public string m_type;
    public GameObject m_initText;
    //摄像头检查
    public delegate void ClosePage();
    public event ClosePage closePage;
    private string m_returePicUrl;
    public GameObject m_camAlert;
    public GameObject[] m_CamStateGb;
    /// <summary>
    /// Number of 5-second poll ticks since SetCameraState(true) last reset it; reaching m_checkMax
    /// shows the disconnected state.
    /// </summary>
    private int m_currentCheckTime;
    private int m_checkMax = 4;
    /// <summary>
    /// Last state passed to SetCameraState, kept so OpenTake is sent only on a change from
    /// disconnected to connected.
    /// </summary>
    private bool m_camState = false;
    /// <summary>
    /// Set by StartRemoteScreen and reused by click_initCamera; checkUdp calls Equals on it, so it
    /// must be set before the start-up chain reaches checkUdp.
    /// </summary>
    private string m_remoteip;



    public RawImage remoteRender;
    /// <summary>
    /// Bytes of the frame being assembled; cleared when a new frame starts and after each decode.
    /// </summary>
    private List<byte> revCache = new List<byte>();
    /// <summary>
    /// Display bounds for the live picture; Awake picks one of the three by screen width and
    /// updateViewSize fits the frame inside it.
    /// </summary>
    Vector2 largeImgSize = new Vector2(1700, 1500);
    Vector2 imgSize = new Vector2(900, 800);
    Vector2 smallImgSize = new Vector2(670, 500);

    private GameObject m_currentPicPage;
    private bool isCameraTakeing;
    private GameObject m_currentListPage;
    void Awake() {
        string ip = string.Empty;
        // Connecting a datagram socket sends nothing; it only makes the OS choose the local
        // interface that would route to the lookup host from PlayerPrefs key lookup_ip, and that
        // interface's address becomes hov_ip.
        using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0)) {
            s.Connect(PlayerPrefs.GetString("lookup_ip", "8.8.8.8"), 65530);
            ip = ((IPEndPoint)s.LocalEndPoint).Address.ToString();
        }
        //获取自己的pad_ip
        hov_ip = ip;
        // Needs a GameObject named script carrying Y_RemoteMain; both UDP links are taken from it
        // and must exist before SendCameraIp below.
        Y_RemoteMain yrm = GameObject.Find("script").GetComponent<Y_RemoteMain>();
        udp = yrm.udp;
        udpWindow = yrm.udpWindow;
        // Screens narrower than 1280 use 670x500, wider than 2000 use 1700x1500, and the rest,
        // including exactly 1280 or 2000, keep 900x800.
        if (Screen.width < 1280) {
            imgSize = smallImgSize;
        }
        if (Screen.width > 2000) {
            imgSize = largeImgSize;
        }
        //发送my_pad的ip给服务器
        SendCameraIp();
        SendGetCameraState();
    }
    void Update() {
        
    }
    /// <summary>
    /// Sends one state query at once, then restarts the polling loop; stopping it first keeps a
    /// single named loop running if this is called again.
    /// </summary>
    private void SendGetCameraState() {
        udpWindow.SendCameraController("ralsatia#getstate#" + hov_ip);
        StopCoroutine("UpdateGetCameraState");
        StartCoroutine("UpdateGetCameraState");
    }

    /// <summary>
    /// Each tick waits 5 seconds, counts one missed check, sends a new query and starts itself
    /// again. Only SetCameraState(true) resets the count, so with m_checkMax 4 the fourth tick
    /// without a reset (about 20 seconds) shows the disconnected state, and each later tick repeats
    /// it.
    /// </summary>
    IEnumerator UpdateGetCameraState() {
        yield return new WaitForSeconds(5.0f);
        m_currentCheckTime++;
        if (m_currentCheckTime >= m_checkMax) {
            SetCameraState(false);
        }
        udpWindow.SendCameraController("ralsatia#getstate#" + hov_ip);
        StartCoroutine("UpdateGetCameraState");
    }
    /// <summary>
    /// m_CamStateGb index 0 is shown when connected and index 1 when not, so the array needs at
    /// least two entries; a disconnect also clears the live picture.
    /// </summary>
    public void SetCameraState(bool isCon) {
        if (isCon) {
            if (!m_camState) {
                udpWindow.SendCameraController("ralsatia#OpenTake");
            }
            m_currentCheckTime = 0;
            m_camAlert.SetActive(false);
            m_CamStateGb[0].SetActive(true);
            m_CamStateGb[1].SetActive(false);
        } else {

            m_camAlert.SetActive(true);
            m_CamStateGb[0].SetActive(false);
            m_CamStateGb[1].SetActive(true);
            remoteRender.texture = null;
        }
        m_camState = isCon;
    }
    public void click_hideCamAlert() {
        m_camAlert.SetActive(false);
    }

    public void MakePicPreviewPage(string url) {
        m_returePicUrl = url;
        print("生成图片大页面");
        makepic();
    }
    /// <summary>
    /// Only one picture page exists at a time, so the old one is destroyed first. The new page is
    /// created under pagePos, then moved to pagePos's parent with pagePos's local scale and
    /// position, taking pagePos's place as a sibling.
    /// </summary>
    private void makepic() {
        if (m_currentPicPage != null) {
            Destroy(m_currentPicPage);
        }
        m_currentPicPage = Instantiate(picPagePrefab, this.pagePos);
        m_currentPicPage.transform.localScale = this.pagePos.localScale;
        m_currentPicPage.transform.parent = this.pagePos.parent;
        m_currentPicPage.transform.localPosition = this.pagePos.localPosition;
        CameraTakePicPage ctpp = m_currentPicPage.GetComponent<CameraTakePicPage>();

        // Handlers are attached before loading. SetType stores the type that the page later sends
        // when saving.
        ctpp.preview += Ctpp_preview;
        ctpp.goHomePage += Ctpp_gohome;
        ctpp.goListPage += Ctpp_next;
        ctpp.back += Ctpp_back;
        ctpp.printtime = printtime;
        ctpp.m_print += Ctpp_printUrl;

        ctpp.SetType(m_typeids, m_type);
        ctpp.LoadPic(m_apiip, m_returePicUrl);
        // Stops the repeated frame requests and blanks the live view while the picture page is
        // open; Ctpp_back starts them again.
        setSleepSendCamere(true);
    }

    private void Ctpp_printUrl(string url) {
        // Print requests go to the print endpoint (m_printip, m_printport), not to the camera
        // link.
        Main.instance.GetComponent<DRADAVIA_SocketManager.UDPManager2>().SendUdpString(m_printip, m_printport, "ralsatia#printurl#" + url);
    }

    private void Ctpp_back() {

        // Going back from the picture page re-sends caminit to the camera controller port and
        // restarts the frame request loop.
        Main.instance.GetComponent<DRADAVIA_SocketManager.UDPManager2>()
                      .SendUdpString(
                      previewip,
                      Y_RemoteUdpManager.CameraControllerPort, "ralsatia#caminit");
        setSleepSendCamere(false);
    }

    /// <summary>
    /// Opens a picture list page, placed the same way as the picture page; only the newest one is
    /// kept in m_currentListPage.
    /// </summary>
    private void Ctpp_next() {
        m_currentListPage = Instantiate(pageListPrefab, this.pagePos);
        m_currentListPage.transform.localScale = this.pagePos.localScale;
        m_currentListPage.transform.parent = this.pagePos.parent;
        m_currentListPage.transform.localPosition = this.pagePos.localPosition;
        CameraPictureList listPage = m_currentListPage.GetComponent<CameraPictureList>();
        listPage.itemPrefab = pageListItemPrefab;
        listPage.SetTypeIds(m_typeids);
        listPage.SetRemote(m_apiip);
        listPage.printUdpIp = m_printip;
        listPage.printPort = m_printport;
        listPage.SetType(m_typename, m_type);
    }
    private void Ctpp_gohome() {
        GoHome();
        print("gohome");
    }


    private void Ctpp_preview(string url) {
        Main.instance.GetComponent<DRADAVIA_SocketManager.UDPManager2>().SendUdpString(previewip, previewport, "ralsatia#preview#" + url);
    }
    public void SetInfo(string info) {
        m_info.text = info;
    }


    #region 摄像头画面


    private void SendCameraIp() {
        udpWindow.SendCameraController("ralsatia#ipadip#" + hov_ip);
    }
    /// <summary>
    /// Reconnects each link only when its ip differs, so repeated starts with the same address
    /// leave existing connections as they are.
    /// </summary>
    private void checkUdp(string ip) {
        print("__________________________________________");
        print("ip" + ip);
        print("udp.ip" + udp.ip);
        if (!ip.Equals(udp.ip)) {
            udp.ip = ip;
            udp.Connect();
        }
        if (!ip.Equals(udpWindow.ip)) {
            udpWindow.ip = ip;
            udpWindow.Connect();
        }
    }
    /// <summary>
    /// Adds the receiver once on port; later calls do nothing.
    /// </summary>
    public void initRemoteRec() {
        if (rec == null) {

            rec = this.gameObject.AddComponent<Y_RemoteRecUdp>();
            rec.recPort = port;
            rec.rec += Rec_rec;
            rec.recstr += Rec_recstr;
            rec.Init();

        }
    }

    /// <summary>
    /// Fields 2 and 3 of a '#'-separated message are read as width and height; for example
    /// x#y#1920#1080 gives 1920 and 1080. Fewer than four fields or non-numeric values throw here.
    /// </summary>
    private void Rec_recstr(string str) {
        string[] strs = str.Split('#');
        m_remoteScreenWidth = int.Parse(strs[2]);
        m_remoteScreenHeight = int.Parse(strs[3]);
    }

    /// <summary>
    /// Starts the start-up chain. After 2 seconds timeoutRemoteStart reconnects the links; 0.1
    /// seconds later timeoutStartRemoteScreen requests the stream and opens the camera; from then
    /// on timeoutSendScreen asks for a frame every 0.15 seconds. Restarting by name cancels a
    /// pending step from an earlier call.
    /// </summary>
    public void StartRemoteScreen(string ip) {
        m_initText.SetActive(true);
        m_remoteip = ip;
        StopCoroutine("timeoutRemoteStart");
        StartCoroutine("timeoutRemoteStart");
        m_initText.SetActive(true);
        Main.instance.GetComponent<DRADAVIA_SocketManager.UDPManager2>()
             .SendUdpString(
             previewip,
             Y_RemoteUdpManager.CameraControllerPort, "ralsatia#caminit");
    }
    IEnumerator timeoutRemoteStart() {

        yield return new WaitForSeconds(2.0f);
        checkUdp(m_remoteip);
        StopCoroutine("timeoutStartRemoteScreen");
        StartCoroutine("timeoutStartRemoteScreen");
        // The waiting text is hidden once the links are reconnected, 2 seconds after
        // StartRemoteScreen showed it.
        m_initText.SetActive(false);
    }
    IEnumerator timeoutStartRemoteScreen() {
        yield return new WaitForSeconds(0.1f);
        //发送屏幕信息
        udp.SendMsg("ralsatia#startScreen#" + hov_ip);
        udpWindow.SendMsg("ralsatia#sendScrSize#" + hov_ip);
        udpWindow.SendCameraController("ralsatia#OpenTake");
        // Recomputes the layout from the last frame size; before any frame has arrived it returns
        // without change.
        updateViewSize();
        StopCoroutine("timeoutSendScreen");
        StartCoroutine("timeoutSendScreen");
    }
    /// <summary>
    /// Requests one camera frame every 0.15 seconds and restarts itself; only StopCoroutine with
    /// this name, as in setSleepSendCamere, ends the loop.
    /// </summary>
    IEnumerator timeoutSendScreen() {
        yield return new WaitForSeconds(0.15f);
        //发送屏幕信息
        udpWindow.SendMsg("ralsatia#sendCamera#" + hov_ip);
        StartCoroutine("timeoutSendScreen");
    }
    /// <summary>
    /// true stops frame requests and clears the view; false starts the loop again without stopping
    /// it first.
    /// </summary>
    private void setSleepSendCamere(bool isSleep) {
        if (isSleep) {
            StopCoroutine("timeoutSendScreen");
            remoteRender.texture = null;
        } else {
            StartCoroutine("timeoutSendScreen");
        }
    }

    /// <summary>
    /// Frames arrive split across several packets. The work is queued through
    /// Loom.QueueOnMainThread because it touches the texture and the UI.
    /// </summary>
    private void Rec_rec(byte[] val) {
        Loom.QueueOnMainThread(() => {
            try {
                // A packet that begins with this fixed five-byte signature starts a new frame: the
                // count and the buffer are reset, and this packet becomes the frame's first part.
                if (val[0] == 0xff && val[1] == 0xd8 && val[2] == 0xff && val[3] == 0xe0 && val[4] == 0x00) {
                    revIndex = 0;
                    revCache.Clear();
                }
                // A null revIndex means no frame is being collected, so packets before a signature
                // packet, or after a decode, are dropped. Each kept packet is appended and
                // counted, and the buffer is decoded at count 10. For example, the signature
                // packet makes the count 1, and nine more packets bring it to 10.
                if (revIndex != null) {
                    revIndex++;
                    revCache.AddRange(val);
                    if (revIndex % 10 == 0) {
                        // LoadImage replaces the 2048x2048 starting size with the decoded image's
                        // own size, which is then compared with the last frame to decide whether
                        // to redo the layout.
                        Texture2D tx = new Texture2D(2048, 2048);
                        tx.LoadImage(revCache.ToArray());
                        remoteRender.texture = tx;
                        if (m_viewwidth != tx.width || m_viewheight != tx.height) {
                            m_viewwidth = tx.width;
                            m_viewheight = tx.height;
                            updateViewSize();
                        }
                        // Collection stops until the next signature packet.
                        revIndex = null;
                        revCache.Clear();
                    }
                }
            } catch (Exception) {
            }
            // An exception, such as from a packet under five bytes, drops that packet silently.
            // Unloading unused assets after each packet frees frame textures that are no longer
            // shown.
            Resources.UnloadUnusedAssets();
        });
    }
    /// <summary>
    /// Fits the frame into imgSize, keeping its aspect ratio, using integer math. With imgSize
    /// 900x800 (ratio 0.889), a 640x480 frame (ratio 0.75) is limited by width and becomes 900x675.
    /// A 480x640 frame (ratio 1.333) is limited by height and becomes 600x800.
    /// </summary>
    void updateViewSize() {
        print("updateViewSize");
        if (m_viewwidth == 0 || m_viewheight == 0) {
            return;
        }
        int _vw = m_viewwidth;
        int _vh = m_viewheight;
        int ww = 0;
        int hh = 0;
        if (imgSize.y / imgSize.x < _vh * 1.0f / _vw) {//高度过大
            print("减少宽度");
            hh = (int)imgSize.y;
            ww = hh * _vw / _vh;
        } else {
            print("减少高度");
            print(ww + "__" + _vh + "__" + _vw);
            ww = (int)imgSize.x;
            hh = ww * _vh / _vw;
        }
        print("hovViewSize:" + ww + "__" + hh);
        remoteRender.GetComponent<RectTransform>().sizeDelta = new Vector2(ww, hh);

        print("Screen.width:" + Screen.width);
        print("m_viewwidth:" + m_viewwidth);
        SetCurrentViewSzieVal(ww, hh);
    }
    void SetCurrentViewSzieVal(int ww, int hh) {

    }
    #endregion

    /// <summary>
    /// Raises closePage for the owner before destroying this page; OnDestroy then sends its own
    /// close messages.
    /// </summary>
    private void GoHome() {

        if (closePage != null) {
            closePage();
        }
        Destroy(this.gameObject);
    }
    /// <summary>
    /// Sends closedoor before leaving; OnDestroy sends closedoor again together with CloseTake.
    /// </summary>
    public void click_back() {//关闭摄像头
        Main.instance.GetComponent<DRADAVIA_SocketManager.UDPManager2>()
                  .SendUdpString(
                  previewip,
                  Y_RemoteUdpManager.CameraControllerPort, "ralsatia#closedoor");

        GoHome();
    }
    /// <summary>
    /// null while no frame is being collected; otherwise, the number of packets appended since the
    /// last signature packet.
    /// </summary>
    private int? revIndex;
    /// <summary>
    /// A second press within 1 second is ignored. Each accepted press re-sends this device's
    /// address, clears the info text and then sends TakePic.
    /// </summary>
    public void click_take() {
        Resources.UnloadUnusedAssets();
        if (isCameraTakeing) {
            return;
        }
        SendCameraIp();
        SetInfo("");
        udpWindow.SendCameraController("ralsatia#TakePic");
        isCameraTakeing = true;
        StartCoroutine(timeoutTake());

    }
    /// <summary>
    /// Releases the guard set by click_take after 1 second.
    /// </summary>
    IEnumerator timeoutTake() {
        yield return new WaitForSeconds(1.0f);
        isCameraTakeing = false;
    }


    public void click_small() {
        udpWindow.SendCameraController("ralsatia#zoomsmall");
    }
    public void click_normal() {
        udpWindow.SendCameraController("ralsatia#zoomnormal");
    }
    public void click_big() {
        udpWindow.SendCameraController("ralsatia#zoombig");
    }
    public void click_initFocus() {
        Main.instance.GetComponent<DRADAVIA_SocketManager.UDPManager2>()
              .SendUdpString(
              previewip,
              Y_RemoteUdpManager.CameraControllerPort, "ralsatia#focusinit");
    }
    public void click_openCamera() {
        udpWindow.SendCameraController("ralsatia#OpenTake");
    }
    public void click_closeCamera() {
        udpWindow.SendCameraController("ralsatia#CloseTake");
    }

    /// <summary>
    /// Restarts the start-up chain with the address from the last StartRemoteScreen call.
    /// </summary>
    public void click_initCamera() {
        StartRemoteScreen(m_remoteip);
    }
    public void click_opendoor() {
        Main.instance.GetComponent<DRADAVIA_SocketManager.UDPManager2>()
             .SendUdpString(
             previewip,
             Y_RemoteUdpManager.CameraControllerPort, "ralsatia#opendoor");

    }
    public void click_closedooe() {
        Main.instance.GetComponent<DRADAVIA_SocketManager.UDPManager2>()
             .SendUdpString(
             previewip,
             Y_RemoteUdpManager.CameraControllerPort, "ralsatia#closedoor");

    }
    /// <summary>
    /// rec is non-null here only if initRemoteRec ran. On whatever path the page is destroyed, the
    /// camera side is told to close the door and stop taking.
    /// </summary>
    private void OnDestroy() {
        rec.Close();
        Destroy(rec);
        Resources.UnloadUnusedAssets();

        Main.instance.GetComponent<DRADAVIA_SocketManager.UDPManager2>().SendUdpString(previewip, Y_RemoteUdpManager.CameraControllerPort, "ralsatia#closedoor");
        udpWindow.SendCameraController("ralsatia#CloseTake");
    }

    /// <summary>
    /// When the application regains focus, both indicators are hidden, closePage is raised and the
    /// page is destroyed, so OnDestroy's close messages follow; losing focus only prints.
    /// </summary>
    public void OnApplicationFocus(bool focusstatus) {
        print("Focus:" + focusstatus);
        if (focusstatus) {
            m_CamStateGb[0].SetActive(false);
            m_CamStateGb[1].SetActive(false);
            if (closePage != null) {
                closePage();
            }
            Destroy(this.gameObject);
        }

    }


}
