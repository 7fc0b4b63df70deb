/*
 * Runs a single scene controller that shows a locally extracted HTML bundle in a UniWebView and
 * turns messages from that page into native Unity pages, a remote-desktop view and raw TCP/UDP
 * sends. Start reads saved settings from PlayerPrefs, builds the server URLs, sets the static
 * instance, adds the socket components and opens the bundle if index.html is already present.
 * Entering an activation code runs loadurl, then DownloadZipFile, then DoDecompression_FileBuffer
 * and finally openWebview after a delay, so the page is rebuilt from a fresh main.zip. UDP replies
 * arrive through RecUpd into Rec_rec and are queued onto the main thread before they reach the
 * page or the open native page. Start must run before any handler, because ppath, instance and the
 * absolute URLs are set there.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System;
using SimpleJSON;

using UnityEngine.Networking;
using UnityEngine.Events;
using DRADAVIA_SocketManager;
using System.Collections.Generic;
using UniRx;

using System.Net.NetworkInformation;
using System.Net.Sockets;

using UnityEngine.SceneManagement;
using System.Runtime.InteropServices;

/// <summary>
/// One component holds all the shared state: the live webview, the single open native page in
/// _currentPage, and the data folder in ppath.
/// </summary>
public class Main : MonoBehaviour
{

    public Y_RemoteMain remoteMain;
    public GameObject remoteView;
    /// <summary>
    /// Prefab used to build a new webview whenever openWebview or the recovery path in
    /// CameraTake_closePage replaces the current one.
    /// </summary>
    public GameObject webviewrefab;
    /// <summary>
    /// The current page view. It is destroyed and rebuilt in several places, so most callers test
    /// it for null first.
    /// </summary>
    public UniWebView webview;
    /// <summary>
    /// Default server base. Start and Main_save replace it with the saved "serverurl" when that
    /// value has at least 5 characters.
    /// </summary>
    private string m_serverurl = "https://server.example";
    /// <summary>
    /// Start and Main_save turn this relative path into an absolute one by putting m_serverurl in
    /// front. loadurl may then append a downloaded path to it.
    /// </summary>
    private string remoteurl = "/ralsatia_zk/";
    /// <summary>
    /// Posted to with the activation code and apino. The reply gives the path where main.zip is
    /// downloaded from.
    /// </summary>
    private string url = "/czm/zfacepublic/GetPath";
    /// <summary>
    /// Posted to with the activation code. The reply fills the server_ip, server_port, space_url,
    /// project_no and resolution keys in PlayerPrefs.
    /// </summary>
    private string settingUrl = "/czm/zfacepublic/GetSpaceSetting";
    /// <summary>
    /// Selects how loadurl reads the returned path. With "1" the path is appended to remoteurl; any
    /// other value uses the path as the full download base.
    /// </summary>
    private string apino = "2";
    /// <summary>
    /// Copy of the base remoteurl. DownloadZipFile restores remoteurl from it after each attempt,
    /// so appended paths do not pile up across downloads.
    /// </summary>
    private string oldremoteurl = "";
    public InputField inputield;
    public Text info;
    /// <summary>
    /// Space API base taken from the saved "space_url". It is handed to the camera, list, welcoming
    /// and time pages as their remote address.
    /// </summary>
    private string m_space_server_url = "";
    /// <summary>
    /// Single-element arrays that lzip writes its progress counters into during extraction.
    /// </summary>
    private int[] progress = new int[1];
    private int[] progress2 = new int[1];
    public GameObject backbg;
    public CanvasScaler canvaler;
    public CameraTake cameraTake;
    public PPTPage pptPage;
    public PicPage picPage;
    public VideoPage videoPage;
    public WebPage webPage;

    /// <summary>
    /// Long-lived TCP connections keyed by their mid string. tcpLisStart replaces any entry with
    /// the same id, and tcplisSend writes to every matching entry.
    /// </summary>
    private List<TcpModelConnect> TcpModelConnectList = new List<TcpModelConnect>();

    /// <summary>
    /// The code uses these indexes: 0 camera take, 1 picture list, 2 picture preview, 3 welcoming,
    /// 4 custom content, 5 time content, 6 PPT, 7 picture control, 8 video control, 9 web control.
    /// </summary>
    public GameObject[] pageFrefab;
    public Transform pagePos;
    /// <summary>
    /// Item prefabs for the page lists. Indexes 0 to 6 go to the camera list, welcoming, time, PPT,
    /// picture, video and web pages.
    /// </summary>
    public GameObject[] pageItemPrefabs;
    /// <summary>
    /// Only one native page exists at a time, because makePage destroys the previous one before it
    /// creates the next.
    /// </summary>
    private GameObject _currentPage;
    /// <summary>
    /// After Start this is persistentDataPath plus "/main". That folder holds main.zip and the
    /// extracted index.html.
    /// </summary>
    string ppath;
    /// <summary>
    /// Non-null only while DownloadZipFile is running. Update shows its progress in the info text
    /// during that time.
    /// </summary>
    WWW www;
    int zres;

    /// <summary>
    /// Set while a bundle download is in flight, so that loadui does not start a second loadurl.
    /// </summary>
    bool isDownloading;
    string log;
    /// <summary>
    /// Multiplier applied to the saved resolution ratios in ChangeSize and openWebview. The default
    /// is 2.5, and a saved "sizeease" above 0 overrides it.
    /// </summary>
    float szieEase = 2.5f;

    /// <summary>
    /// Set in Start. Handlers reach the socket components through instance.GetComponent.
    /// </summary>
    public static Main instance;

    Action<int> pingedAction = Pinged;
    public GameObject settingPlanePrefab;
    public Transform settingPos;
    private GameObject m_settingPlaneGb;

    /// <summary>
    /// Target of the one-second get_play_arg polling and of set_play_position sends. The page's
    /// getplayerarg message sets it.
    /// </summary>
    string playerIp = "";

    bool isSleep;
    /// <summary>
    /// sleepMaxTime and sleepIndex drive the countdown text that timeoutm shows once per second. A
    /// value of 0 in sleepMaxTime means no countdown is active.
    /// </summary>
    int sleepMaxTime;
    int sleepIndex;
    private RecUpd rec;

    /// <summary>
    /// Local IPv4 address from GetAddressIP. It is appended to each get_play_arg request so the
    /// player knows where to reply.
    /// </summary>
    string hostIp = "";
    /// <summary>
    /// While true, timeoutm sends a get_play_arg request to playerIp every second. getplayerarg
    /// sets it and closeplayerarg clears it.
    /// </summary>
    bool isGetPlayArg;
    int checkType;

    //开始加载
    void Start()
    {
        // Stamps today's date. OnApplicationFocus compares against it to decide whether to reload
        // the page after the day changes.
        PlayerPrefs.SetString("check_time", System.DateTime.Now.ToString("yyyy-MM-dd"));
        string tserverurl = PlayerPrefs.GetString("serverurl");
        // A missing key reads as an empty string, so any value shorter than 5 characters is
        // treated as unset and the default base is kept.
        if (tserverurl.Length < 5)
        {
            tserverurl = m_serverurl;
        }
        else
        {
            m_serverurl = tserverurl;
        }
        string t_apino = PlayerPrefs.GetString("apino");
        // A saved apino replaces the default "2" only when it is not empty.
        if (t_apino.Length > 0) {
            apino = t_apino;
        }
        m_space_server_url = PlayerPrefs.GetString("space_url");
        // The relative paths become absolute here, once. Main_save rebuilds them from the literal
        // paths instead of prefixing again, which would repeat the base.
        remoteurl = m_serverurl + remoteurl;
        url = m_serverurl + url;
        settingUrl = m_serverurl + settingUrl;
        print("remoteurl:" + remoteurl);
        print("url:" + url);
        print("settingUrl:" + settingUrl);
        // GetFloat returns 0 for a missing key, so the test against 0 keeps the default 2.5 unless
        // a positive value was saved.
        float t_sieEase = PlayerPrefs.GetFloat("sizeease");
        if (t_sieEase > 0)
        {
            szieEase = t_sieEase;
        }
        // This only switches UI scaling on. Any other stored value leaves the flag as it is.
        if (PlayerPrefs.GetString("issize").Equals("true"))
        {
            isUISize = true;
        }
        // Records the base download URL before loadurl changes remoteurl.
        oldremoteurl = remoteurl;
        //缓存info输入框数据
        if (PlayerPrefs.GetString("activecode").Length > 3) {
            inputield.text = PlayerPrefs.GetString("activecode");
        }
        remoteMain.closeRemote += RemoteMain_closeRemote;
        // instance must be set before the network components are used, because later handlers call
        // instance.GetComponent to reach them.
        instance = this;
        gameObject.AddComponent < TCPManager2 > ();
        gameObject.AddComponent < UDPManager2 > ();
        // RecUpd delivers incoming UDP text through its rec event to Rec_rec.
        rec = gameObject.AddComponent<RecUpd>();
        rec.rec += Rec_rec;
        // Started by name so that timeoutm can restart itself the same way every second.
        StartCoroutine("timeoutm");
        hostIp = GetAddressIP();

        print("hostIp:" + hostIp);
        ppath = Application.persistentDataPath;

        Debug.Log(ppath);
        // Creates the bundle folder on first run, so the later zip write and the extraction have
        // somewhere to go.
        if (!Directory.Exists(ppath + "/main"))
        {
            Directory.CreateDirectory(ppath + "/main");
        }
        ppath = ppath + "/main";
        
        // Opens the page straight away only when a bundle was already extracted. Otherwise the
        // activation-code UI stays in view.
        if (File.Exists (ppath+"/index.html")) {
            openWebview ();
        }
        print(SystemInfo.deviceModel);
        // Asks the configured server for its time. The reply comes back as checkEndDate in
        // Rec_rec.
        sendServerGetTime();
        // Reports reachability to the page one second after start-up. OnApplicationFocus runs it
        // again whenever focus returns.
        StartCoroutine(CheckNet());
    }
    int checkMaxTime = 10;
    int checkIndexTime;
    /// <summary>
    /// Each run waits one second and advances checkIndexTime. The message prints only once the
    /// counter passes checkMaxTime.
    /// </summary>
    IEnumerator checkOneMin()
    {
     
        yield return new WaitForSeconds(1f);
        checkIndexTime++;
        if (checkIndexTime > checkMaxTime)
        {
            print("到时了");
        }
    }
    /// <summary>
    /// Waits one second, then calls the page's callChangeLineState with 2 for no network or 0 for
    /// local-area reachability. Other reachability states send nothing.
    /// </summary>
    IEnumerator CheckNet()
    {
        yield return new WaitForSeconds(1f);
        print("=======================================");
        // There is no page to notify yet, so the coroutine ends without checking reachability.
        if (webview == null)
        {
            yield break;
        }
        switch (Application.internetReachability)
        {
           case NetworkReachability.NotReachable:
                webview.EvaluateJavaScript("callChangeLineState(2)", (payload) => {
                });
                print("没有网络连接");
                break;

            case NetworkReachability.ReachableViaLocalAreaNetwork:
                webview.EvaluateJavaScript("callChangeLineState(0)", (payload) => {
                });
                print("使用了WIFI");
                break;
        }
        print("=======================================");
    }
    /// <summary>
    /// Matches the Action&lt;int&gt; signature of pingedAction. A time of -1 is treated as server
    /// not reachable, and any other value as connected.
    /// </summary>
    static void Pinged(int time) {
        print("=======================================");

        if (time == -1)
        {
            print("链接不上服务器");
        }
        else
        {
            print("正常链接服务器");
        }
        print("=======================================");
    }
    //webview消息转发大厅
    void GoPage(int index)
    {
        if (index == 1)
        {
            //相机拍照客户端
            print("cameratake：");

            string testip = "192.168.124.223";

            string _previewip = "192.168.124.223";
            string _previewport = "8080";
            string _printip = "192.168.124.223";
            int _printport = int.Parse("8080");
            string _typename = "类别1,类别2";
            string _typeid = "48,49";
            string _typeindex = "0";
            int _printtime = int.Parse("10");
            print("ip:" + testip);
            // makePage replaces _currentPage, so it has to run before GetComponent reads the new
            // page's component.
            makePage(0);
            cameraTake = _currentPage.GetComponent<CameraTake>();
            cameraTake.picPagePrefab = pageFrefab[2];
            // The receive side is set up before StartRemoteScreen, the same order the message
            // handler uses.
            cameraTake.initRemoteRec();
            cameraTake.previewip = _previewip;
            cameraTake.previewport = int.Parse(_previewport);
            print("ip:" + testip);
            cameraTake.StartRemoteScreen(testip);
            cameraTake.m_apiip = m_space_server_url;
            cameraTake.m_printip = _printip;
            cameraTake.m_printport = _printport;
            cameraTake.m_typename = _typename;
            cameraTake.printtime = _printtime;
            cameraTake.m_typeids = _typeid;
            cameraTake.m_type = _typeindex;
            // Each new page gets its own subscription. The page's close event brings the webview
            // back through CameraTake_closePage.
            cameraTake.closePage += CameraTake_closePage;
            cameraTake.pageListPrefab = pageFrefab[1];
            cameraTake.pageListItemPrefab = pageItemPrefabs[0];
        }
        if (index == 2)
        {
            //相机打印列表
            print("cameralist：");

            string _printip = "192.168.124.205";
            int _printport = int.Parse("8080");
            string _typename = "类别1,类别2";
            string _typeid = "48,49";
            string _typeindex = "0";
            int _printtime = int.Parse("10");
            // Picture list page. The print target and the type filters are passed in before
            // SetType.
            makePage(1);
            CameraPictureList cameraPictureList = _currentPage.GetComponent<CameraPictureList>();
            cameraPictureList.itemPrefab = pageItemPrefabs[0];
            cameraPictureList.closePage += CameraTake_closePage;
            cameraPictureList.printonetime = _printtime;
            cameraPictureList.SetTypeIds(_typeid);
            cameraPictureList.SetRemote(m_space_server_url);
            cameraPictureList.printUdpIp = _printip;
            cameraPictureList.printPort = _printport;
            cameraPictureList.SetType(_typename, _typeindex);
        }

        if (index == 3)
        {
            //自定义内容
            print("customcontent：");
            string _preview_ip = "192.168.124.205";
            string _previewport = "9090";
            string _title = "标题";
            // Custom content page, which sends to the given preview address and port.
            makePage(4);
            CustomContentPage customContentPage = _currentPage.GetComponent<CustomContentPage>();
            customContentPage.SetTitle(_title);
            customContentPage.send_ip = _preview_ip;
            customContentPage.send_port = int.Parse(_previewport);
            customContentPage.closePage += WelPage_closePage;
        }
        if (index == 4)
        {
            //时间日历
            print("timecontent：");
            string _datatype = "54";

            string _preview_ip = "192.168.124.202";
            string _previewport = "10071";
            // Time content page. LoadData runs after m_remote is set, because it uses that base.
            makePage(5);
            TimeContent timeContent = _currentPage.GetComponent<TimeContent>();
            timeContent.preview_ip = _preview_ip;
            timeContent.preview_port = int.Parse(_previewport);
            timeContent.itemPrefab = pageItemPrefabs[2];
            timeContent.m_remote = m_space_server_url;
            timeContent.LoadData(_datatype);
            timeContent.closePage += WelPage_closePage;
        }
        if (index == 0)
        {
            //欢迎词
            print("welcomingspeech：");
            string _preview_ip = "192.168.124.205";
            string _previewport = "10083";
            string _type = "51";
            string _resetistrue = "true";
            // Welcoming page. LoadData runs after m_remote is set, and the preview target is
            // filled in after it.
            makePage(3);
            WelcomingPage welcomingPage = _currentPage.GetComponent<WelcomingPage>();
            welcomingPage.itemPrefab = pageItemPrefabs[1];
            welcomingPage.m_remote = m_space_server_url;
            welcomingPage.LoadData(_type, _resetistrue);
            welcomingPage.preview_ip = _preview_ip;
            welcomingPage.preview_port = int.Parse(_previewport);
            welcomingPage.closePage += WelPage_closePage;
        }
        if (index == 5)
        {
            //ppt演示控制端
            print("pptcontroller：");
            string _clientip = "192.168.124.54";
            string _title = "ppt控制";
            makePage(6);
            pptPage = _currentPage.GetComponent<PPTPage>();
            pptPage.m_title = _title;
            pptPage.client_ip = _clientip;
            pptPage.itemPrefab = pageItemPrefabs[3];
            pptPage.closePage += WelPage_closePage;
        }
        if (index == 6)
        {
            //图片播放控制端
            print("piccontroller：");
            string _clientip = "192.168.124.202";
            string _title = "图片控制页";
            makePage(7);
            picPage = _currentPage.GetComponent<PicPage>();
            picPage.m_title = _title;
            picPage.client_ip = _clientip;
            picPage.itemPrefab = pageItemPrefabs[4];
            picPage.closePage += WelPage_closePage;
        }
        if (index == 7)
        {
            //视频播放控制端
            print("videocontroller：");
            string _clientip = "192.168.124.202";
            string _title = "影片控制页";
            string _isnew = "false";
            makePage(8);
            videoPage = _currentPage.GetComponent<VideoPage>();

            // The text is turned into a bool the same way the is_newplay message argument is.
            videoPage.isNewPlay = bool.Parse(_isnew);
            videoPage.m_title = _title;
            videoPage.client_ip = _clientip;
            videoPage.itemPrefab = pageItemPrefabs[5];
            videoPage.closePage += WelPage_closePage;
        }
        if (index == 8)
        {
            //网页播放控制端
            print("webcontroller：");
            string _clientip = "192.168.124.205";
            string _title = "网页控制页";
            makePage(9);
            webPage = _currentPage.GetComponent<WebPage>();
            webPage.m_title = _title;
            webPage.client_ip = _clientip;
            webPage.itemPrefab = pageItemPrefabs[6];
            webPage.closePage += WelPage_closePage;
        }
        if (index == 9)
        {
            //云端远程桌面
            print("remote：");

            string _ip = "192.168.124.205";
            string _isFull = "true";

            // Remote desktop settings are written straight onto remoteMain before the view is
            // shown.
            remoteMain.m_width_set = 1920;
            remoteMain.hov_ip = "192.168.124.202";
            
            webview.Hide();
            remoteView.SetActive(true);
            // Only the full-screen mode is started from this path. Otherwise the remote view is
            // shown without a stream.
            if (_isFull.Equals("true"))
            {
                remoteMain.initRemoteRec();
                remoteMain.StartRemoteScreen(_ip);
            }
        }
    }
    /// <summary>
    /// Undoes what makePage did: it returns the canvas to constant pixel size, shows the webview
    /// and hides the remote view. Any exception, such as a webview that is gone, is swallowed.
    /// </summary>
    private void WelPage_closePage()
    {
        canvaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        try
        {
            webview.Show();
            remoteView.SetActive(false);
            // The toolbar is hidden after a 0.05 s delay instead of right after Show.
            StartCoroutine("timeoutHideToolbar");
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Restores the webview like WelPage_closePage. If that throws, it destroys whatever webview is
    /// left and builds a new one from the prefab, loading the local index.html.
    /// </summary>
    private void CameraTake_closePage()
    {
        try
        {
            canvaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
            webview.Show();
            remoteView.SetActive(false);
            StartCoroutine("timeoutHideToolbar");

        }
        catch (Exception)
        {
            print("页面异常..............................");
            if (webview != null)
            {
                Destroy(webview.gameObject);
            }
            print("..............................1");
            GameObject webobj =Instantiate( webviewrefab);
            print("..............................2");
            webview = webobj.GetComponent<UniWebView>();
            print("..............................3");
            webview.CleanCache();
            print("..............................4");
            // This path loads the bundle directly, without the frame sizing and page-finished
            // handling that openWebview adds.
            webview.Load("file://" + ppath + "/index.html");
            print("..............................5");
            webview.Show();
            print("..............................6");
        }
    }

    /// <summary>
    /// Changes the canvas to scale with screen size at a 2560x1600 reference, removes the previous
    /// page, hides the webview and remote view, and creates the requested page prefab.
    /// </summary>
    void makePage(int index)
    {
        canvaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        canvaler.referenceResolution = new Vector2(2560, 1600);
        if (_currentPage != null)
        {
            Destroy(_currentPage);
        }
        if (webview != null)
        {
            webview.Hide();
        }
        remoteView.SetActive(false);
        // The page is created under pagePos, then moved to pagePos's parent at pagePos's local
        // position, so it becomes a sibling placed where pagePos sits.
        _currentPage = Instantiate(pageFrefab[index],pagePos);
        _currentPage.transform.localScale = pagePos.localScale;
        _currentPage.transform.parent = pagePos.parent;
        _currentPage.transform.localPosition = pagePos.localPosition;
    }

    //发送UDP消息给云端，获取当前服务器时间。
    private void sendServerGetTime() {
        string _serverip = PlayerPrefs.GetString("server_ip");
        string _serverport = PlayerPrefs.GetString("server_port");
        print(_serverip);
        if (_serverip.Length > 4) {
            // The port is parsed from the saved string, so a stored IP must come with a numeric
            // port.
            instance.GetComponent<UDPManager2>().SendUdpString(_serverip, int.Parse(_serverport), "ralsatia_zk_send_time#");
            print("send get time");
        }
        
    }
    //接收udp消息回来
    private void Rec_rec(string val) {
        Loom.QueueOnMainThread(()=> {
            print("rec return val:" + val);
            // Fields are '#'-separated. For "ralsatia#player#speed#3", vals[2] is "speed" and
            // vals[3] is "3". Both are passed to Y_SetPlayerArg.
            if (val.IndexOf("ralsatia#player#")>=0) {
                string[] vals = val.Split('#');
                string playname = vals[2];
                string value = vals[3];
                if (webview!=null) {
                    // EscapeJs keeps quotes and newlines in the values from ending the
                    // single-quoted JavaScript literals.
                    webview.EvaluateJavaScript("Y_SetPlayerArg('" + EscapeJs(playname) + "','" + EscapeJs(value) + "')", (payload) => {
                    });
                }
            } else if (val.IndexOf("ralsatia#camerapreview#") >= 0)
            {
                //ralsatia#camerapreview#IP
                string IP = val.Split('#')[2];
                // Uses the camera page stored by the cameratake branch, so a camera page must have
                // been opened before this reply arrives.
                cameraTake.SetInfo("图片上传完成，开始预览");
                cameraTake.MakePicPreviewPage(IP);
            }
            else if (val.IndexOf("ralsatia#cameraerror#") >= 0)
            {
                //判断相机端错误信息返回
                string error = "相机客户端返回错误：" + val.Split('#')[2];//ralsatia#cameraerror#错误信息
                cameraTake.SetInfo(error);
            }
            else if (val.IndexOf("ralsatia#camerastate#") >= 0)
            {
                //相机状态
                string state = val.Split('#')[2];//ralsatia#camerastate#状态
                // "1" means the camera is ready. Any other state text is passed on as false.
                if (state.Equals("1")) {
                    cameraTake.SetCameraState(true);
                } else {
                    cameraTake.SetCameraState(false);
                }
            }else if (val.IndexOf("ralsatia#getpptlisted#") >= 0) {
                // Only the text between the second and third '#' goes to the page as its JSON
                // list.
                string postval = val.Split('#')[2];//返回json数组参数
                pptPage.clientbackpptlist(postval);
            }
            else if (val.IndexOf("ralsatia#getpiclisted#") >= 0)
            {
                string postval = val.Split('#')[2];//返回json数组参数
                picPage.clientbackpptlist(postval);
            }
            else if (val.IndexOf("ralsatia#getvideolisted#") >= 0)
            {
                string postval = val.Split('#')[2];//返回json数组参数
                videoPage.clientbackpptlist(postval);
            }
            else if (val.IndexOf("ralsatia#getweblisted#") >= 0)
            {
                string postval = val.Split('#')[2];//返回json数组参数
                webPage.clientbackpptlist(postval);
            }
            else if (val.IndexOf("ralsatia#checkEndDate#") >= 0)
            {
                //检查ipad时间
                //ralsatia_zk_send_time#返回 ralsatia#checkEndDate#DateTime时间
                DateTime serverTime = Convert.ToDateTime(val.Split('#')[2]);

                // The difference is server time minus local time. For example, a server 3 days
                // ahead gives TotalDays of about 3 and takes the error branch.
                TimeSpan dayspan = serverTime.Subtract(System.DateTime.Now);
                print(dayspan);
                // A difference of more than one day in either direction removes the webview, shows
                // the date error text and sets isIpadDateError. That flag makes openWebview refuse
                // to reopen the page.
                if (dayspan.TotalDays > 1 || dayspan.TotalDays < (-1))
                {  /// 如果超过一天,卸载浏览器
                    isIpadDateError = true;
                    Destroy(webview.gameObject);
                    ipadDateErrorText.SetActive(true);
                    backbg.SetActive(false);
                    print("该设备时间有问题，相差：" + dayspan.TotalDays);
                }
                else
                {
                    print("时间相同");
                }
            }
        });
    }

    /// <summary>
    /// Once-a-second heartbeat that restarts itself at the end. Each tick polls the player for
    /// arguments when enabled and moves the sleep countdown one step.
    /// </summary>
    IEnumerator timeoutm() {
        yield return new WaitForSeconds(1f);
        if (isGetPlayArg)
        {
            // Requests are sent to the player on fixed UDP port 18001, with this device's IPv4
            // address appended for the reply.
            instance.GetComponent<UDPManager2>().SendUdpString(playerIp, 18001, "ralsatia#get_play_arg#" + hostIp);
        }
        if (sleepMaxTime != 0)
        {
            // With settimeout time 3, sleepIndex starts at 3. Ticks show 3, 2 and 1, and the
            // fourth tick clears the text and resets both counters to 0.
            if (sleepIndex > 0)
            {
                string countdown = "　　　倒计时：" + sleepIndex + "秒。";
                if (webview != null) {
                    webview.EvaluateJavaScript("Y_SetInfo('" + countdown+ "')", (payload) => {
                    });
                }
                sleepIndex -= 1;
            }
            else
            {
                if (webview != null)
                {
                    webview.EvaluateJavaScript("Y_SetInfo('')", (payload) => {
                    });
                }
                sleepMaxTime = 0;
                sleepIndex = 0;
            }
        }
        // Restarting by name makes this an endless one-second loop for the life of the component.
        StartCoroutine("timeoutm");

    }

    /// <summary>
    /// Runs once per settimeout message. After the exact float delay it tells the page that sleep
    /// mode is over and shows a completion alert.
    /// </summary>
    IEnumerator timeoutSleep(float time) {
        yield return new WaitForSeconds(time);
        isSleep = false;
        string doneInfo = "批量指令执行完成。";
        if (webview != null)
        {
            webview.EvaluateJavaScript("Y_SetSleep('0')", (payload) => {
            });
            webview.EvaluateJavaScript("Y_Alert('" + doneInfo + "')", (payload) => {
            });
        }
    }

    /// <summary>
    /// Raised by remoteMain when the remote view closes. It brings the webview back and hides the
    /// remote view.
    /// </summary>
    private void RemoteMain_closeRemote()
    {
        webview.Show();
        remoteView.SetActive(false);
        StartCoroutine("timeoutHideToolbar");
    }
    /// <summary>
    /// Waits one short frame-scale delay, then turns off the webview toolbar again after Show.
    /// </summary>
    IEnumerator timeoutHideToolbar() {
        yield return new WaitForSeconds(0.05f);
        //是否显示底部工具栏
        webview.SetShowToolbar(false);
    }

    /// <summary>
    /// DownloadZipFile starts this together with DoDecompression_FileBuffer. That coroutine
    /// extracts after 0.5 s, so this 1.5 s delay places openWebview after the extraction.
    /// </summary>
    IEnumerator openwebviewtimeout() {
        yield return new WaitForSeconds(1.5f);
        openWebview();
    }
    /// <summary>
    /// Posts the activation code to the settings endpoint. On success it stores the server address,
    /// space URL, project number and resolution ratios that the rest of the class reads from
    /// PlayerPrefs.
    /// </summary>
    IEnumerator loadsettingurl() {
        print(settingUrl);
        WWWForm wf = new WWWForm();
        wf.AddField("code", inputield.text);
        WWW www = new WWW(settingUrl, wf);
        yield return www;
        if (www.error == null)
        {
            JSONNode root = JSONNode.Parse(www.text);
            // The test runs on the raw response text, so "error" appearing anywhere in the body
            // takes this branch.
            if (www.text.IndexOf("error") >= 0)
            {
                info.text = root["msg"];
                print(root["msg"]);
            }
            else if (root["msg"].Value.IndexOf("数据为空") >= 0) {
                info.text = root["msg"] + "请输入正常的参数";
            }
            else
            {
                // The activation code is saved only when the settings reply is accepted.
                PlayerPrefs.SetString("activecode", inputield.text);
                //更新缓存数据,和服务器路径
                string _ip = root["data"]["server_ip"].Value;
                string _port = root["data"]["server_port"].Value;
                string _space_url = root["data"]["space_url"].Value;
                string _project_no = root["data"]["project_no"].Value;

                // float.Parse throws on a missing or non-numeric ratio. That ends the coroutine
                // before any of the values below are stored.
                float _resolution_ratio_w = float.Parse(root["data"]["resolution_ratio_w"].Value);
                float _resolution_ratio_h = float.Parse(root["data"]["resolution_ratio_h"].Value);

                PlayerPrefs.SetFloat("resolution_ratio_w", _resolution_ratio_w);
                PlayerPrefs.SetFloat("resolution_ratio_h", _resolution_ratio_h);
                PlayerPrefs.SetString("server_ip", _ip);
                PlayerPrefs.SetString("server_port", _port);
                PlayerPrefs.SetString("space_url", _space_url);
                PlayerPrefs.SetString("project_no", _project_no);
                // Refreshes the in-memory space URL so that pages opened after this use the new
                // value.
                m_space_server_url = PlayerPrefs.GetString("space_url");
                info.text =  _project_no+ "_"+_ip + ":" + _port + "_" + _space_url + ",参数更新完成。";
                print(www.text);
            }
        }
        else
        {
            print(www.error);
            info.text = www.error;
        }
    }
    /// <summary>
    /// Posts the activation code and apino to the path endpoint. It uses the first returned path to
    /// set remoteurl, then starts the zip download.
    /// </summary>
    IEnumerator loadurl()
    {
        print(url);
        WWWForm wf = new WWWForm();
        wf.AddField("code", inputield.text);
        wf.AddField("apino", apino);
        WWW www = new WWW(url, wf);
        yield return www;
        if (www.error == null)
        {

            print(www.text);
            JSONNode root = JSONNode.Parse(www.text);
            if (www.text.IndexOf("error") >= 0)
            {
                info.text = root["msg"];
            }
            else if (root["msg"].Value.IndexOf("数据为空") >= 0)
            {
                info.text = root["msg"] + "请输入正常的参数";
            }
            else
            {
                print(root["data"][0]["path"].Value);
                PlayerPrefs.SetString("activecode", inputield.text);
                // With apino "1" and a returned path "abc", remoteurl becomes base +
                // "/ralsatia_zk/abc". DownloadZipFile then adds "/main.zip" to that.
                if (apino.Equals("1"))
                {
                    remoteurl = remoteurl + root["data"][0]["path"].Value;
                }
                else {
                    remoteurl = root["data"][0]["path"].Value;
                }
                // StartCoroutine runs DownloadZipFile up to its first yield. By the time
                // isDownloading is set, the request already exists.
                StartCoroutine("DownloadZipFile");
                isDownloading = true;
            }
        }
        else
        {
            print(www.error);
            info.text = www.error;
        }
    }
    //上传流量统计数据
    void setStatistics(string project, string system, string module) {
        WWWForm wf = new WWWForm();
        wf.AddField("project", project);
        wf.AddField("system", system);
        wf.AddField("module", module);
        wf.AddField("ip", SystemInfo.deviceModel);
    }
    /// <summary>
    /// Posts the given form to the statistics endpoint under the saved space_url and prints the
    /// response or the error.
    /// </summary>
    IEnumerator loadStatistics(WWWForm wf) {
        string posturl = PlayerPrefs.GetString("space_url") + "/ralsatia/SpaceApi/SpaceContentStatistics";
        UnityWebRequest www = UnityWebRequest.Post(posturl, wf);
        yield return www.SendWebRequest();
        if (www.error == null)
        {
            print(www.downloadHandler.text);
        }
        else
        {
            print(www.error);
        }
    }
    /// <summary>
    /// Fits the saved design size, which is the ratios times szieEase, inside the screen while
    /// keeping its aspect. It returns the fitted pixel size, or (0,0) when either ratio is missing.
    /// </summary>
    private Vector2 ChangeSize() {
        float mwidth = PlayerPrefs.GetFloat("resolution_ratio_w") * szieEase;
        float mheight = PlayerPrefs.GetFloat("resolution_ratio_h") * szieEase;
        print("mwidth:" + mwidth);
        print("mheight:" + mheight);
        float screenwidth = Screen.width;
        float screenheight = Screen.height;
        print("Screenwidth:" + screenwidth);
        print("Screenheight:" + screenheight);
        if (mwidth!=0&&mheight!=0){
            print("mwidth:" + mwidth);
            print("mheight:" + mheight);
            // Cross-multiplying compares the two aspect ratios without dividing. For ratios
            // 800x600 times 2.5, the design is 2000x1500. On a 2560x1600 screen, 2560*1500 >
            // 1600*2000, so the height is used as the base and the result is (2133, 1600).
            if (screenwidth * mheight > screenheight * mwidth){
                print("减少宽度");
                //高度没有大于，那么高度为基准
                int tempwidth = (int)(mwidth * screenheight / mheight);
                int tempheight = (int)(screenheight);
                print(tempwidth+"____"+tempheight);
                return new Vector2(tempwidth,tempheight);
            }
            else{
                print("减少高度");
                //宽度大于高度，那么宽度为基准
                int tempheight = (int)(mheight * screenwidth / mwidth);
                int tempwidth = (int)(screenwidth);
                print(tempwidth + "____" + tempheight);
                return new Vector2(tempwidth,tempheight);
            }
        }
        return new Vector2(0, 0);
    }
    /// <summary>
    /// 读取本地小包网页
    /// </summary>
    void openWebview() {
        if (isIpadDateError)
        {
            return;
        }
        if (webview != null)
        {
            // Removes the old view first, so there is only one live webview. The field is then
            // pointed at the new one.
            Destroy(webview.gameObject);
        }
        GameObject webobj = Instantiate(webviewrefab);
        webview = webobj.GetComponent<UniWebView>();//创建、加载、显示。
        webview.CleanCache();
        webview.Load("file://" + ppath + "/index.html", false);
        webview.Show();
        //是否显示底部工具栏
        webview.SetShowToolbar(false,false,true,false);
        Vector2 getSize = ChangeSize();
        print("ChangeSize:" + getSize);
        float zoom = 1;
        if (isUISize && getSize.x != 0 && getSize.y != 0) {
            float mwidth = PlayerPrefs.GetFloat("resolution_ratio_w") * szieEase;
            float mheight = PlayerPrefs.GetFloat("resolution_ratio_h") * szieEase;

            // zoom is the fitted width over the design width. A 1280x800 screen with a 2000x1500
            // design fits to 1066 wide, which gives a zoom of about 0.53.
            zoom = getSize.x / mwidth;
            print("size:" + mwidth + "___" + mheight);
            print("zoom:" + zoom);
            Rect newrect = new Rect(0, 0, mwidth, mheight);
            // The frame is set to the unscaled design size, and the zoom is applied inside the
            // page afterwards.
            webview.Frame = newrect;

            print("html size:" + mwidth + "_" + mheight);
        }
        ///页面完成
        webview.OnPageFinished += (view, statusCode, url) =>
        {
            if (isUISize)
            {
                print("使用UI缩放");
                // The injected function uses $(window), so it relies on the loaded page providing
                // jQuery.
                webview.AddJavaScript("function scaleDom(zoom) {let div = document.getElementById('lemon_iframe');let zoomNum = zoom;let left = $(window).width() * ((1 - zoomNum) / 2);let top = $(window).height() * ((1 - zoomNum) / 2);div.style.transform = `scale( ${ zoomNum} , ${ zoomNum} )`;div.style.position = 'absolute';div.style.left = '-' + left + 'px';div.style.top = '-' + top + 'px';}", (payload) => {
                });

                if (zoom < 1)
                {
                    print("zoom run :" + zoom);
                    webview.EvaluateJavaScript("scaleDom(" + zoom + ")", (payload) => {
                    });
                }
            }
            backbg.SetActive(true);

        };
        // The handler is attached to each newly created view, because the previous view was
        // destroyed together with its subscriptions.
        webview.OnMessageReceived += Webview_OnMessageReceived;

        print("open webview");
    }

    /// <summary>
    /// Routes each page message by its Path. Required arguments are read with the indexer and throw
    /// when missing. Optional arguments are wrapped in empty try/catch blocks, so leaving them out
    /// keeps the component's own defaults.
    /// </summary>
    private void Webview_OnMessageReceived(UniWebView webView, UniWebViewMessage message)
    {
        if (message.Path.Equals("remote"))
        {
            //云端远程桌面
            print("remote：");
            string _ip = message.Args["ip"];
            string _isfull  = message.Args["isfull"];
            string _width = "";
            string _move = "";
            string _pinch = "";
            string _rect = "";
            try
            {
                _width = message.Args["width"];
                // "-1" leaves remoteMain's current width, and the same convention applies to move
                // and pinch below.
                if (!_width.Equals("-1")) {
                    remoteMain.m_width_set = int.Parse(_width);
                }
                print("m_width:" + _width);
            }
            catch { }
            try
            {
                _move = message.Args["move"];
                if (!_move.Equals("-1"))
                {
                    remoteMain.m_move_ease = float.Parse(_move);
                }
                print("m_width:" + _move);
            }
            catch { }
            try
            {
                _pinch = message.Args["pinch"];
                if (!_pinch.Equals("-1"))
                {
                    remoteMain.m_pinch_ease = float.Parse(_pinch);
                }
                print("m_width:" + _pinch);
            }
            catch { }
            try
            {

                // Touch input is only ever switched off from here. Any value other than "false"
                // leaves it unchanged.
                string _istouch = message.Args["istouch"];
                if (_istouch.Equals("false"))
                {
                    remoteMain.m_istouch = false;
                }
            }
            catch { }
            try
            {

                string _isFrameHigh = message.Args["isFrameHigh"];
                if (_isFrameHigh.Equals("true"))
                {
                    remoteMain.isStartFrameHigh = true;
                }
            }
            catch { }

            webview.Hide();
            remoteView.SetActive(true);
            // Full-screen mode streams the whole screen. Any other value also reads the "rect"
            // argument and streams only that region.
            if (_isfull.Equals("true"))
            {
                remoteMain.initRemoteArg();
                remoteMain.initRemoteRec();
                remoteMain.StartRemoteScreen(_ip);
            }
            else {
                remoteMain.initRemoteArg();
                _rect = message.Args["rect"];
                print("rect：" + _rect);
                remoteMain.initRemoteRec();
                remoteMain.StartRemoteRectScreen(_ip, _rect);
            }
        }
        else if (message.Path.Equals("cameratake"))
        {
            //相机拍照客户端
            print("cameratake：");

            string testip = message.Args["ip"];
            string _previewip = message.Args["previewip"];
            string _previewport = message.Args["previewport"];
            string _printip = message.Args["printip"];
            // Port and print time are parsed up front, so a bad number throws before makePage
            // changes anything on screen.
            int _printport = int.Parse(message.Args["printport"]);
            string _typename = message.Args["typename"];
            string _typeid = message.Args["typeid"];
            string _typeindex = message.Args["typeindex"];
            int _printtime =int.Parse( message.Args["printtime"]);
            print("ip:" + testip);
            makePage(0);
            cameraTake = _currentPage.GetComponent<CameraTake>();
            cameraTake.picPagePrefab = pageFrefab[2];
            cameraTake.initRemoteRec();
            cameraTake.previewip = _previewip;
            cameraTake.previewport = int.Parse(_previewport);
            print("ip:" + testip);
            cameraTake.StartRemoteScreen(testip);
            cameraTake.m_apiip = m_space_server_url;
            cameraTake.m_printip = _printip;
            cameraTake.m_printport = _printport;
            cameraTake.m_typename = _typename;
            cameraTake.printtime = _printtime;
            cameraTake.m_typeids = _typeid;
            cameraTake.m_type = _typeindex;
            cameraTake.closePage += CameraTake_closePage;
            cameraTake.pageListPrefab = pageFrefab[1];
            cameraTake.pageListItemPrefab = pageItemPrefabs[0];
        }
        else if (message.Path.Equals("cameralist"))
        {
            //相机打印列表
            print("cameralist：");

            string _printip = message.Args["printip"];
            int _printport = int.Parse(message.Args["printport"]);
            string _typename = message.Args["typename"];
            string _typeid = message.Args["typeid"];
            string _typeindex = message.Args["typeindex"];
            int _printtime = int.Parse(message.Args["printtime"]);
            makePage(1);
            CameraPictureList cameraPictureList = _currentPage.GetComponent<CameraPictureList>();
            cameraPictureList.itemPrefab = pageItemPrefabs[0];
            cameraPictureList.closePage += CameraTake_closePage;
            cameraPictureList.SetTypeIds(_typeid);
            cameraPictureList.printonetime = _printtime;
            cameraPictureList.SetRemote(m_space_server_url);
            cameraPictureList.printUdpIp = _printip;
            cameraPictureList.printPort = _printport;
            cameraPictureList.SetType(_typename, _typeindex);
        }
        else if (message.Path.Equals("welcomingspeech"))
        {
            //欢迎词
            print("welcomingspeech：");
            string _preview_ip = message.Args["preview_ip"];
            string _previewport = message.Args["preview_port"];
            string _type = message.Args["type"];
            // The reset flag is passed to LoadData as text, unparsed.
            string _resetistrue = message.Args["is_reset"];
            makePage(3);
            WelcomingPage welcomingPage = _currentPage.GetComponent<WelcomingPage>();
            welcomingPage.itemPrefab = pageItemPrefabs[1];
            welcomingPage.m_remote = m_space_server_url;
            welcomingPage.LoadData(_type, _resetistrue);
            welcomingPage.preview_ip = _preview_ip;
            welcomingPage.preview_port = int.Parse(_previewport);
            welcomingPage.closePage += WelPage_closePage;
        }
        else if (message.Path.Equals("timecontent"))
        {
            //时间日历
            print("timecontent：");
            string _type = message.Args["type"];
            string _id = message.Args["element_id"];
            makePage(5);
            TimeContent timeContent = _currentPage.GetComponent<TimeContent>();
            timeContent.preview_ip = message.Args["preview_ip"];
            timeContent.preview_port = int.Parse(message.Args["preview_port"]);
            timeContent.itemPrefab = pageItemPrefabs[2];
            // The element id is set before LoadData, which runs after m_remote is assigned.
            timeContent.element_id = _id;
            timeContent.m_remote = m_space_server_url;
            timeContent.LoadData(_type);
            timeContent.closePage += WelPage_closePage;
        }
        else if (message.Path.Equals("pptcontroller"))
        {
            //ppt演示控制端
            print("pptcontroller：");
            string _clientip = message.Args["client_ip"];
            string _title = message.Args["title"];
            makePage(6);
            pptPage = _currentPage.GetComponent<PPTPage>();
            pptPage.m_title = _title;
            pptPage.client_ip = _clientip;
            pptPage.itemPrefab = pageItemPrefabs[3];
            pptPage.closePage += WelPage_closePage;
            try
            {
                // Only "false" disables closing on back. A missing argument is caught and leaves
                // the page default.
                string _isbackclose = message.Args["isbackclose"];
                if (_isbackclose.Equals("false"))
                {
                    pptPage.m_isbackclose = false;
                }
                print("isbackclose:fasle");
            }
            catch { }
        }
        else if (message.Path.Equals("piccontroller"))
        {
            //图片播放控制端
            print("piccontroller：");
            string _clientip = message.Args["client_ip"];
            string _title = message.Args["title"];
            makePage(7);
            picPage = _currentPage.GetComponent<PicPage>();
            picPage.m_title = _title;
            picPage.client_ip = _clientip;
            picPage.itemPrefab = pageItemPrefabs[4];
            picPage.closePage += WelPage_closePage;
            try
            {
                string _isbackclose = message.Args["isbackclose"];
                if (_isbackclose.Equals("false"))
                {
                    picPage.m_isbackclose = false;
                }
            }
            catch { }
        }
        else if (message.Path.Equals("videocontroller"))
        {
            //视频播放控制端
            print("videocontroller：");
            string _clientip = message.Args["client_ip"];
            string _title = message.Args["title"];
            // bool.Parse accepts only "true" or "false", ignoring case. Anything else throws
            // before the page is created.
            bool _isnew =bool.Parse(message.Args["is_newplay"]);
            makePage(8);
            videoPage = _currentPage.GetComponent<VideoPage>();

            videoPage.isNewPlay = _isnew;
            videoPage.m_title = _title;
            videoPage.client_ip = _clientip;
            videoPage.itemPrefab = pageItemPrefabs[5];
            videoPage.closePage += WelPage_closePage;
            try
            {

                string _isbackclose = message.Args["isbackclose"];
                if (_isbackclose.Equals("false")) {
                 videoPage.m_isbackclose = false;
                }
            }
            catch { }
            try
            {
                string _issendclient = message.Args["is_sendclient"];
                if (_issendclient.Equals("false"))
                {
                    // When the page asks not to send to the client, the video page's port is set
                    // to 18001.
                    videoPage.client_port = 18001;
                }
            }
            catch { }
        }
        else if (message.Path.Equals("webcontroller"))
        {
            //网页播放控制端
            print("webcontroller：");
            string _clientip = message.Args["client_ip"];
            string _title = message.Args["title"];
            makePage(9);
            webPage = _currentPage.GetComponent<WebPage>();
            webPage.m_title = _title;
            webPage.client_ip = _clientip;
            webPage.itemPrefab = pageItemPrefabs[6];
            webPage.closePage += WelPage_closePage;
            try
            {

                string _isbackclose = message.Args["isbackclose"];
                if (_isbackclose.Equals("false"))
                {
                    webPage.m_isbackclose = false;
                }
            }
            catch { }
        }
        else if (message.Path.Equals("openapp")) {
            print("customcontent：");
            string _packagename = message.Args["appcom"];
            // Launching another app is done only on Android, because OpenPackage uses Android Java
            // classes.
            if (Application.platform == RuntimePlatform.Android) {
                OpenPackage(_packagename);
            }
        }
        else if (message.Path.Equals("customcontent"))
        {
            //自定义内容
            print("customcontent：");
            string _preview_ip = message.Args["send_ip"];
            string _previewport = message.Args["send_port"];
            string _title = message.Args["title"];
            makePage(4);
            CustomContentPage customContentPage = _currentPage.GetComponent<CustomContentPage>();
            customContentPage.SetTitle(_title);
            customContentPage.send_ip = _preview_ip;
            customContentPage.send_port = int.Parse(_previewport);
            customContentPage.closePage += WelPage_closePage;
        }else if (message.Path.Equals("settimeout")){
            //睡眠几秒钟执行
            float _Time = float.Parse(message.Args["time"]);
            print("time:" + _Time);
            sleepMaxTime = (int)_Time;
            sleepIndex = sleepMaxTime;
            if (webview != null)
            {
                webview.EvaluateJavaScript("Y_SetSleep('1')", (payload) => {
                });
            }
            StartCoroutine(timeoutSleep(_Time));
        }else if (message.Path.Equals("sendmid")){
            print("sendmid：");
            string _sendip = message.Args["send_ip"];
            int _sendport =int.Parse( message.Args["send_port"]);
            string _key = message.Args["key"];
            string _mid = PlayerPrefs.GetString("mid");
            // A device without a saved "mid" reports "0".
            if (_mid.Length<=0) {
                _mid = "0";
            }
            // Message format is ralsatia#mid#<mid>#<key>, sent by UDP to the address the page
            // supplied.
            instance.GetComponent<UDPManager2>().SendUdpString(_sendip, _sendport, "ralsatia#mid#" + _mid + "#" + _key);
        }
        else if (message.Path.Equals("getplayerarg"))
        {
            //获取远程播放的参数
            string _playname = message.Args["name"];
            string _playerip = message.Args["ip"];
            // Saves the player address and turns on the once-a-second get_play_arg polling in
            // timeoutm.
            playerIp = _playerip;
            isGetPlayArg = true;
            print(_playname);
        }
        else if (message.Path.Equals("closeplayerarg"))
        {
            //关闭获取远程播放的参数
            isGetPlayArg = false;
            print(message.Args["name"]);
        }
        else if (message.Path.Equals("setInfo"))
        {
            //输出东西
            print(message.Args["info"]);
        }
        else if (message.Path.Equals("setPlayerArg"))
        {
            //设置远程播放参数
            string _value = message.Args["value"];
            // Sends the page's value to the player address saved by getplayerarg, on the same port
            // 18001.
            instance.GetComponent<UDPManager2>().SendUdpString(playerIp, 18001, "ralsatia#set_play_position#" + _value);
            print(_value);
        }
        else if (message.Path.Equals("statistics"))
        {
            //发送统计数据到服务器
            string _project = PlayerPrefs.GetString("project_no");
            string _system = message.Args["system"];
            string _module = message.Args["module"];
            string _device = SystemInfo.deviceModel;
            string _serverip = PlayerPrefs.GetString("server_ip");
            // Uses the server address saved by loadsettingurl. The port string must parse as an
            // integer.
            int _port = int.Parse(PlayerPrefs.GetString("server_port"));
            string _spaceurl = PlayerPrefs.GetString("space_url");
            // The record joins the space URL, project number, system, module and device model with
            // '#', and is sent by UDP to the configured server.
            string _postval = "ralsatia_statistics#" + _spaceurl + "#" + _project + "#" + _system + "#" + _module + "#" + _device;
            instance.GetComponent<UDPManager2>().SendUdpString(_serverip, _port, _postval);
        }
        else if (message.Path.Equals("tcp2_string"))
        {
            string tempip = message.Args["ip"];
            int tempport = int.Parse(message.Args["port"]);
            //发送tcp字符串
            string tempval = message.Args["val"];
            bool isformat = false;
            try
            {
                string _isformat = message.Args["isformat"];
                print(_isformat.ToString());
                // Both "True" and "true" turn on formatting. Any other value, or a missing
                // argument, sends the text as given.
                if (_isformat.Equals("True")||_isformat.Equals("true"))
                { 
                    isformat = true;
                }
            }
            catch { }
            if (isformat) {
                // The page writes '*' where a double quote is wanted, and SetStrFormat turns those
                // back into quotes.
                tempval = SetStrFormat(tempval);
            }
            instance.GetComponent<TCPManager2>().SendTcpString(tempip, tempport, tempval);
        }
        else if (message.Path.Equals("tcp2_hex"))
        {
            string tempip = message.Args["ip"];
            int tempport = int.Parse(message.Args["port"]);

            //发送tcp十六进制
            string tempval = message.Args["val"];
            instance.GetComponent<TCPManager2>().SendTcpHex(tempip, tempport, tempval);
        }
        else if (message.Path.Equals("udp2_string"))
        {
            string tempip = message.Args["ip"];
            int tempport = int.Parse(message.Args["port"]);

            //发送udp字符串
            string tempval = message.Args["val"];
            bool isformat = false;
            try
            {
                string _isformat = message.Args["isformat"];
                print(_isformat.ToString());
                if (_isformat.Equals("True") || _isformat.Equals("true"))
                {
                    isformat = true;
                }
            }
            catch { }
            if (isformat)
            {
                tempval = SetStrFormat(tempval);
            }
            instance.GetComponent<UDPManager2>().SendUdpString(tempip, tempport, tempval);
        }
        else if (message.Path.Equals("udp_server"))
        {
            print(message.Args["val"]);
            string tem_ip = PlayerPrefs.GetString("server_ip");
            //发送udp字符串
            if (tem_ip.Length < 3) {
                return;
            }
            int tem_port = int.Parse(PlayerPrefs.GetString("server_port"));
            string tempval = message.Args["val"];
            print(tempval);
            instance.GetComponent<UDPManager2>().SendUdpString(tem_ip, tem_port, tempval);
        }
        else if (message.Path.Equals("udp2_hex"))
        {
            string tempip = message.Args["ip"];
            int tempport = int.Parse(message.Args["port"]);

            //发送udp十六进制
            string tempval = message.Args["val"];
            instance.GetComponent<UDPManager2>().SendUdpHex(tempip, tempport, tempval);
        }
        else if (message.Path.Equals("udp2_wake"))
        {
            string tempip = message.Args["ip"];
            int tempport = int.Parse(message.Args["port"]);

            string mac = message.Args["val"];
            //发送udp广播唤醒
            instance.GetComponent<UDPManager2>().SendUdpWakeUp(tempip, tempport, mac);
        }
        else if (message.Path.Equals("openProgress")) {
            string tempip = message.Args["ip"];
            int tempport = int.Parse(message.Args["val"]);
        }
       
        else if (message.Path.Equals("udp"))
        {
            string tempval = message.Args["val"];


            int tempport = int.Parse(message.Args["port"]);

            string tempip = message.Args["ip"];
            // Convert.ToBoolean accepts "true" or "false" in any letter case and throws on other
            // text.
            bool isudp = Convert.ToBoolean(message.Args["bool"]);

            new UDPControl(tempval, tempport, tempip, isudp);
        }
        else if (message.Path.Equals("tcp"))
        {
            string tempval = message.Args["val"];


            int tempport = int.Parse(message.Args["port"]);

            string tempip = message.Args["ip"];
            bool isudp = Convert.ToBoolean(message.Args["bool"]);

            new TcpManager(tempip, tempport, 2, tempval, isudp);
        }
        else if (message.Path.Equals("tcpFormat")) {
            //tcp按照顺序发送
            string tempip = message.Args["ip"];
            int tempport = int.Parse(message.Args["port"]);
            // "A1-B2" splits into "A1" and "B2". Each part is translated by OrderMapping, and the
            // parts are handed over in order as one list.
            string[] tempval = message.Args["val"].Split('-');
            List<string> _list = new List<string>();

            for (int i = 0; i < tempval.Length; i++)
            {
                _list.Add(OrderMapping(tempval[i]));
            }

            new TcpManager(tempip, tempport, 2, _list, false);
        }
        else if (message.Path.Equals("tcpLisStart"))
        {
            //建立tcp长连接
            string tempip = message.Args["ip"];
            int tempport = int.Parse(message.Args["port"]);
            string _mid = message.Args["id"];
            print(tempip);
            print(tempport);
            print(_mid);
            //关闭同一id的旧连接
            for (int i = TcpModelConnectList.Count - 1; i >= 0; i--)
            {
                if (TcpModelConnectList[i].mid.Equals(_mid))
                {
                    Destroy(TcpModelConnectList[i]);
                    TcpModelConnectList.RemoveAt(i);
                }
            }
            // Each long connection is its own component on this GameObject. Destroying the
            // component is how an old connection with the same id is dropped.
            TcpModelConnect model = gameObject.AddComponent<TcpModelConnect>();
            model.mid = _mid;
            model.ModelTcpConnect(tempip, tempport);
            // ConnectComplete tells the page the connection is up, and ModelValCollect forwards
            // each received value to it.
            model.connectComplete += ConnectComplete;
            model.receiveEvent += ModelValCollect;
            TcpModelConnectList.Add(model);
        }
        else if (message.Path.Equals("tcpLisSend"))
        {
            //通过已建立的tcp连接发送
            string _mid = message.Args["id"];

            string tempval = message.Args["val"];
            print(_mid);
            print(tempval);
            tcplisSend(_mid, tempval);
        }
        else if (message.Path.Equals("close"))
        {
            // After Destroy, Unity's overloaded null test on webview reports true. click_backbg
            // depends on that to hide backbg.
            Destroy(webview.gameObject);
            backbg.SetActive(false);
        }
    }
    /// <summary>
    /// 将(*)替换为("),输出
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    private string SetStrFormat(string str) {
      
        string[] s = str.Split('*');
        string res = "";
        for (int i = 0; i < s.Length; i++){
            if (i == s.Length - 1)
            {
                res += s[i];
            }
            else
            {
                res = res + s[i] + "\"";
            }
        }
            return res;
    }
    /// <summary>
    /// Escapes text for a single-quoted JavaScript literal. Backslashes are doubled first, so the
    /// backslashes added for quotes and newlines are not doubled again. For example, it's becomes
    /// it\'s. Null and empty input is returned as it is.
    /// </summary>
    private static string EscapeJs(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r");
    }
    /// <summary>
    /// Losing focus resets the UDP receiver. If the day has changed since check_time, it also
    /// rebuilds the page and asks the server for the time again. Regaining focus only re-runs
    /// CheckNet.
    /// </summary>
    public void OnApplicationFocus(bool focusstatus)
    {
        print("Focus:" + focusstatus);
        if (!focusstatus)
        {
            string oldtimeStr = PlayerPrefs.GetString("check_time");
            string timeStr = System.DateTime.Now.ToString("yyyy-MM-dd");
            print("oldtime:" + oldtimeStr);
            print("nowtime:" + timeStr);
            //重置rec
            rec.Reset();
            // The dates are compared as "yyyy-MM-dd" strings, so any change of calendar day
            // triggers the reload.
            if (!oldtimeStr.Equals(timeStr))
            {
                //销毁webview
                print("执行刷新页面");
                if (webview != null)
                {
                    Destroy(webview.gameObject);
                }
                if (File.Exists(ppath + "/index.html"))
                {
                    openWebview();
                }
                //重置时间,检查时间
                PlayerPrefs.SetString("check_time", System.DateTime.Now.ToString("yyyy-MM-dd"));
                sendServerGetTime();
            }
        }
        else {
            StartCoroutine(CheckNet());
        }

    }

    /// <summary>
    /// Posts the form and prints only a failure. A successful response is not read.
    /// </summary>
    private IEnumerator load(string path, WWWForm wf)
    {
        UnityWebRequest www = UnityWebRequest.Post(path, wf);
        yield return www.SendWebRequest();
        if (www.error == null)
        {
        }
        else
        {
            print(www.error);
        }
    }

    public IEnumerator testtimeout()
    {
        yield return new WaitForSeconds(1);
        webview.EvaluateJavaScript("u3dcalljs()", (payload) => {
        });
    }

    /// <summary>
    /// May be raised from the socket side. Observable.Start followed by ObserveOnMainThread moves
    /// the JavaScript call onto Unity's main thread before the webview is touched.
    /// </summary>
    public void ConnectComplete(string mid) {
        print("completed..............." + mid);
        Observable.Start(() => Unit.Default)
            .ObserveOnMainThread()
            .Subscribe(_ =>
            {
                webview.EvaluateJavaScript("tcpStarted('" + mid + "')", (payload) => {
                });
            });
    }
    IEnumerator timeoutConnected() {
        yield return new WaitForSeconds(.5f);
        print("calljs");
    }
    /// <summary>
    /// Passes at most the first 8 characters of the received value to u3dcalljs, so "0123456789"
    /// becomes "01234567". Shorter values pass whole.
    /// </summary>
    public void ModelValCollect(string mid,string val){
        print("回掉");
        val = val.Substring(0, Math.Min(8, val.Length));
        print(val);
        webview.EvaluateJavaScript("u3dcalljs('" + EscapeJs(mid) + "','"+EscapeJs(val)+"')", (payload) => {
        });
    }
    /// <summary>
    /// Sends to every stored connection whose mid matches. An unknown id sends nothing.
    /// </summary>
    private void tcplisSend(string mid, string val)
    {
        
        for (int i = 0; i < TcpModelConnectList.Count; i++)
        {
            if (TcpModelConnectList[i].mid.Equals(mid))
            {
                TcpModelConnectList[i].TcpSendMsg(val);
            }
        }
    }
    private void Webview_OnShouldClose(UniWebView webView = null)
    {
        Debug.Log("closed.......");
    }
    void Update()
    {
        if (www != null)
        {
            info.text = "progress...." + www.progress;
            print(www.progress);
        }
    }
    //更新设置参数
    public void click_updatesetting() {
        print("loadsettingurl");
        StartCoroutine(loadsettingurl());
    }
    //打开设置页面
    public void click_openSetting() {
        if (m_settingPlaneGb != null) {
            Destroy(m_settingPlaneGb);
        }
        m_settingPlaneGb = Instantiate(settingPlanePrefab,settingPos);
        m_settingPlaneGb.transform.parent = settingPos;
        m_settingPlaneGb.transform.localPosition = settingPos.localPosition;
        m_settingPlaneGb.transform.localScale = settingPos.localScale;
        m_settingPlaneGb.GetComponent<SettingPlane>().save += Main_save;
    }
    //退出设置页面存储
    private void Main_save() {
        string tserverurl = PlayerPrefs.GetString("serverurl");
        if (tserverurl.Length < 5)
        {
            tserverurl = m_serverurl;
        }
        else
        {
            m_serverurl = tserverurl;
        }
        remoteurl = m_serverurl + "/ralsatia_zk/";
        url = m_serverurl + "/czm/zfacepublic/GetPath";
        settingUrl = m_serverurl + "/czm/zfacepublic/GetSpaceSetting";
        print("remoteurl:" + remoteurl);
        print("url:" + url);
        print("settingUrl:" + settingUrl);
        oldremoteurl = remoteurl;
        float t_sieEase = PlayerPrefs.GetFloat("sizeease");
        if (t_sieEase > 0)
        {
            szieEase = t_sieEase;
        }
        if (PlayerPrefs.GetString("issize").Equals("true"))
        {
            isUISize = true;
        }
        string temp_apino = PlayerPrefs.GetString("apino");
        if (temp_apino.Length > 0)
        {
            apino = temp_apino;
        }
        if (File.Exists(ppath + "/index.html")) {
            openWebview();
            print("openwebview");
        }
    }
    /// <summary>
    /// Set by the checkEndDate reply. It stops openWebview for the rest of the session.
    /// </summary>
    private bool isIpadDateError = false;
    public GameObject ipadDateErrorText;
    bool isUISize = false;
    /// <summary>
    /// 退出webview
    /// </summary>
    public void click_backbg() {
        if (webview == null)
        {
            backbg.SetActive(false);
        }
    }
    //加载界面
    public void click() {
        print("click");
        loadui();
    }
    //加载界面

    private void loadui() {
        // Ignores the click while a download started by an earlier click is still running.
        if (!isDownloading)
            StartCoroutine(loadurl());
    }


    /// <summary>
    /// Downloads main.zip from remoteurl. On success it writes the zip into ppath, then starts
    /// extraction and the delayed openWebview. Whether it succeeds or fails, it clears
    /// isDownloading and restores remoteurl to the base.
    /// </summary>
    IEnumerator DownloadZipFile()
    {
        Debug.Log("starting download");
        info.text = "starting download";
        string myFile = "/main.zip";//加载读取地址。
        // The request is kept in the field www so that Update can show its progress. It is
        // disposed and cleared at the end.
        www = new WWW(remoteurl + myFile);
        print(remoteurl+myFile);
        yield return www;
        if (www.error != null)
        {
            Debug.Log(www.error);
            isDownloading = false;
            remoteurl = oldremoteurl;
        }
        else
        {
            print("downloaded....................................");
            info.text = "downloaded....................................";
            // Counts a fresh download as today's check, so a focus change later the same day does
            // not reload the page.
            PlayerPrefs.SetString("check_time", System.DateTime.Now.ToString("yyyy-MM-dd"));
            isDownloading = false;
            remoteurl = oldremoteurl;
            File.WriteAllBytes(ppath + "/" + myFile, www.bytes); //写入指定的字节数组到文件。

            StartCoroutine("DoDecompression_FileBuffer");//解压缩写入文件中
            StartCoroutine("openwebviewtimeout");//延迟加载，给解压缩留出时间。
        }
        www.Dispose();
        www = null;
    }

    /// <summary>
    /// Waits 0.5 s, reads the saved zip into memory and extracts the archive into ppath with lzip.
    /// The index.html that openWebview loads comes from there.
    /// </summary>
    private IEnumerator DoDecompression_FileBuffer()
    {
        yield return new WaitForSeconds(.5f);
        print("decompress");
        byte[] zipBytes = File.ReadAllBytes(ppath + "/main.zip");
        print(ppath + "/main.zip");
        //解压缩。
        zres = lzip.decompress_File(null, ppath + "/", progress, zipBytes, progress2);
        lzip.entryExists(null, "dir1/dir2/test2.bmp", zipBytes);
        zres = lzip.extract_entry(null, "dir1/dir2/test2.bmp", ppath + "/test22B.bmp", zipBytes, progress2);

        byte[] anotherbuffer = lzip.entry2Buffer(null, "dir1/dir2/test2.bmp", zipBytes);

        zres = 0;
        if ((anotherbuffer) != null)
        {
            zres = 1;
        }

        if (lzip.ninfo != null)
        {
            for (int i = 0; i < lzip.ninfo.Count; i++)
            {
                // Builds the log one line per index of lzip.ninfo, joining the matching uinfo and
                // cinfo entries.
                log += lzip.ninfo[i] + " - " + lzip.uinfo[i] + " / " + lzip.cinfo[i] + "\n";
            }
        }
    }

    //按映射表转换十六进制指令
    private string OrderMapping(string s)
    {
        string mapping = "257a89b1f3de46c0";
        s = s.Replace(" ", "").ToLower();
        StringBuilder result = new StringBuilder();
        foreach (char ch in s)
        {
            int index = (int)Convert.ToInt64(ch.ToString(), 16);
            result.Append(mapping[index]);
        }
        return result.ToString();
    }

    /// <summary>
    /// Returns the first IPv4 address of this host, or null when there is none.
    /// </summary>
    private IPAddress GetHostIP()
    {
        foreach (IPAddress address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
        {
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                return address;
            }
        }
        return null;
    }

    //获取本机IPv4地址
    public string GetAddressIP()
    {
        string addressIp = string.Empty;
        IPAddress[] addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
        for (int i = 0; i < addressList.Length; i++)
        {
            if (addressList[i].AddressFamily.ToString() == "InterNetwork")
            {
                addressIp = addressList[i].ToString();
            }
        }
        return addressIp;
    }

    //打开安卓应用
    private void OpenPackage(string pkgName)
    {
        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
        using (AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager"))
        using (AndroidJavaObject launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", pkgName))
        {
            if (launchIntent != null)
            {
                // REORDER_TO_FRONT brings an app that is already running forward instead of
                // stacking a new copy of its activity.
                AndroidJavaObject intent = launchIntent.Call<AndroidJavaObject>("addFlags", launchIntent.GetStatic<int>("FLAG_ACTIVITY_REORDER_TO_FRONT"));
                currentActivity.Call("startActivity", intent);
                launchIntent.Dispose();
                return;
            }
            string msg = "Package <" + pkgName + "> not exsits on device.";
            Debug.Log(msg);
            using (AndroidJavaClass toast = new AndroidJavaClass("android.widget.Toast"))
            using (AndroidJavaObject javaString = new AndroidJavaObject("java.lang.String", msg))
            using (AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext"))
            {
                int duration = toast.GetStatic<int>("LENGTH_SHORT");
                using (AndroidJavaObject toastObject = toast.CallStatic<AndroidJavaObject>("makeText", context, javaString, duration))
                {
                    toastObject.Call("show");
                }
            }
        }
    }
}
