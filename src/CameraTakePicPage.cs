/*
 * Shows one taken picture and the actions on it. LoadPic downloads the image, fits it into the
 * small view and sizes the zoomable large view. The page raises events (preview, print, list,
 * home, back) for its owner to handle. A double click on the small picture opens the scroll view,
 * where the mouse wheel zooms and a double click within 50 pixels closes it. Saving posts the
 * picture path and the type from SetType to the server. Printing asks for confirmation, raises
 * m_print and runs a countdown from printtime that blocks another print until it ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraTakePicPage : MonoBehaviour {

    private string m_server;
    /// <summary>
    /// Path appended to the server root from LoadPic to form the save request.
    /// </summary>
    private string savePicDataMethor = "/ralsatia/camera/SetCameraPicture";
    private string m_type;

    public int printtime = 15;
    public RawImage img;
    public GameObject nextPage;
    public Text printText;

    private bool isPrinting;
    public Text info;

    public GameObject scrollView;
    public RawImage img_big;
    public RectTransform contentRectTransform;
    /// <summary>
    /// Seconds left in the print countdown, which runs from printtime down to -1.
    /// </summary>
    private int printIndex = 0;
    public GameObject alert;
    /// <summary>
    /// Clicks on the small picture within the current 0.3-second window; two clicks open the large
    /// view.
    /// </summary>
    private int clickNum;
    /// <summary>
    /// Clicks in the large view; it is 1 while a first click waits up to 0.3 seconds for a second.
    /// </summary>
    private int clickBigNum;
    private bool isBigPic;
    /// <summary>
    /// Position of the first click; a second click counts as a double click only within 50 pixels
    /// of it.
    /// </summary>
    private Vector2 oldMousePos;
    /// <summary>
    /// Path relative to the server ("/" + url), sent when saving; pic_url is the full address used
    /// for loading, preview and print.
    /// </summary>
    private string pic_project_url;
    private string pic_url;
    private Texture pictureTexture;
    public GameObject m_printAlert;
    public delegate void Preview(string url);
    public event Preview preview;
    public delegate void Print(string url);
    public event Print m_print;
    public delegate void GoListPage();
    public event GoListPage goListPage;
    public delegate void GoHomePage();
    public event GoHomePage goHomePage;
    public delegate void Back();
    public event Back back;
    /// <summary>
    /// Removes the handler and then adds it, so it is never attached twice; OnDestroy removes it
    /// again. Needs an object named script carrying Y_RemoteMain.
    /// </summary>
    void Start() {
        Resources.UnloadUnusedAssets();
        GameObject.Find("script").GetComponent<Y_RemoteMain>().pinchEvent -= CameraTakePicPage_pinchEvent;
        GameObject.Find("script").GetComponent<Y_RemoteMain>().pinchEvent += CameraTakePicPage_pinchEvent;
    }

    private void CameraTakePicPage_pinchEvent(float pinval) {
        return;

    }

    // Update is called once per frame
    void Update() {

        // Input is handled only while the large view is open.
        if (isBigPic) {//打开大图
        }
        else {//正常小图
            return;
        }
        // Each wheel step scales both sides by 1 + 0.1 times the wheel value: a value of 0.1
        // multiplies width and height by 1.01, and -0.1 by 0.99.
        if (Input.GetAxis("Mouse ScrollWheel") != 0) {
            float heightOffset = Input.GetAxis("Mouse ScrollWheel");
            print(heightOffset);
            if (heightOffset > 0) {
                //背景变大
                float scal = heightOffset * 0.1f + 1;
                float ww = img_big.rectTransform.sizeDelta.x * scal;
                float hh = img_big.rectTransform.sizeDelta.y * scal;
                changePicSize(ww, hh);


            }
            if (heightOffset < 0) {
                float scal = 1 + heightOffset * 0.1f;
                float ww = img_big.rectTransform.sizeDelta.x * scal;
                float hh = img_big.rectTransform.sizeDelta.y * scal;
                changePicSize(ww, hh);
            }
        }
        // The first click opens a 0.3-second window. A second click inside that window and within
        // 50 pixels closes the large view. A farther second click leaves clickBigNum at 1 until
        // the window resets it.
        if (Input.GetMouseButtonDown(0)) {
            if (clickBigNum == 0) {
                clickBigNum++;
                oldMousePos = Input.mousePosition;
                StopCoroutine("timeoutDoubleClickBig");
                StartCoroutine("timeoutDoubleClickBig");
            }
            else {
                if (Vector2.Distance(Input.mousePosition, oldMousePos) < 50.0f) {
                    print("doubleclick");
                    scrollView.SetActive(false);
                    isBigPic = false;
                    clickBigNum = 0;
                    StopCoroutine("timeoutDoubleClickBig");
                }
            }
        }
    }
    /// <summary>
    /// The gesture delta is scaled by 0.1 here, again below, and once more inside the factor, so a
    /// delta of 10 gives a scale of 1 + 10 × 0.1 × 0.1 × 0.1 = 1.01. The resize is queued through
    /// Loom.QueueOnMainThread and uses the same layout as changePicSize.
    /// </summary>
    void OnPinch(PinchGesture gesture) {
        float pinch = gesture.Delta * 0.1f;
        Loom.QueueOnMainThread(() => {

            float heightOffset = pinch * 0.1f;
            if (heightOffset > 0) {
                //背景变大
                float scal = heightOffset * 0.1f + 1;
                float ww = img_big.GetComponent<RectTransform>().sizeDelta.x * scal;
                float hh = img_big.GetComponent<RectTransform>().sizeDelta.y * scal;

                img_big.GetComponent<RectTransform>().anchoredPosition = new Vector2
                    (ww / 2, -hh / 2);
                img_big.GetComponent<RectTransform>().sizeDelta
                             = new Vector2
                             (ww, hh);
                contentRectTransform.sizeDelta = new Vector2
                    (ww, hh);

            }
            if (heightOffset < 0) {
                float scal = 1 + heightOffset * 0.1f;
                float ww = img_big.GetComponent<RectTransform>().sizeDelta.x * scal;
                float hh = img_big.GetComponent<RectTransform>().sizeDelta.y * scal;
                img_big.GetComponent<RectTransform>().anchoredPosition = new Vector2
                    (ww / 2, -hh / 2);
                img_big.GetComponent<RectTransform>().sizeDelta
                             = new Vector2
                             (ww, hh);
                contentRectTransform.sizeDelta = new Vector2
                  (ww, hh);
            }
        });

    }


    /// <summary>
    /// Places the image at (w/2, -h/2), half its size to the right and down, and gives the scroll
    /// content the same size so scrolling spans the whole image.
    /// </summary>
    void changePicSize(float ww, float yy) {
        img_big.GetComponent<RectTransform>().anchoredPosition =
            new Vector2(ww / 2, -yy / 2);
        img_big.GetComponent<RectTransform>().sizeDelta =
            new Vector2(ww, yy);
        contentRectTransform.sizeDelta =
                      new Vector2(ww, yy);
    }
    /// <summary>
    /// Ends the large-view double-click window after 0.3 seconds.
    /// </summary>
    IEnumerator timeoutDoubleClickBig() {
        yield return new WaitForSeconds(0.3f);
        clickBigNum = 0;
    }



    /// <summary>
    /// ids is a comma-separated list, and index picks one entry by position; for example ids 4,7,9
    /// with index 1 gives 7. A non-numeric or out-of-range index throws.
    /// </summary>
    public void SetType(string ids, string index) {
        m_type = ids.Split(',')[int.Parse(index)];
    }
    /// <summary>
    /// url is joined to the server root with a slash: url a.jpg gives pic_project_url /a.jpg and
    /// pic_url mapi + /a.jpg.
    /// </summary>
    public void LoadPic(string mapi, string url) {
        pic_project_url = "/" + url;
        pic_url = mapi + "/" + url;
        m_server = mapi;
        StartCoroutine(load(pic_url));
    }
    /// <summary>
    /// On success the texture goes to both views: the small one is fitted by ChangeSize, and the
    /// large one starts at the image's pixel size. On error only the message is printed, and the
    /// views keep what they showed before.
    /// </summary>
    IEnumerator load(string url) {
        WWW www = new WWW(url);
        yield return www;
        if (www.error == null) {
            print("加载完成");
            pictureTexture = www.texture;
            float w = pictureTexture.width;
            float h = pictureTexture.height;
            img.texture = pictureTexture;
            img_big.texture = pictureTexture;
            ChangeSize(w, h);
            img_big.GetComponent<RectTransform>().sizeDelta = new Vector2(w, h);
            img_big.GetComponent<RectTransform>().anchoredPosition = new Vector2
                      (w / 2, -h / 2);
            contentRectTransform.sizeDelta = new Vector2
                     (w, h);
        }
        else {
            print(www.error);
        }
        www.Dispose();

    }
    /// <summary>
    /// Fits the image into the small view's current box, keeping its aspect ratio: a relatively
    /// wider box shrinks the width, otherwise the height. For a 400x300 box and a 1000x1000 image,
    /// 400×1000 &gt; 300×1000, so the width becomes 1000×300/1000 = 300, giving 300x300.
    /// </summary>
    void ChangeSize(float xx, float yy) {
        //for scrollview
        Vector2 ss = img.rectTransform.sizeDelta;
        if (ss.x * yy > ss.y * xx) {
            float ww = xx * ss.y / yy;
            img.rectTransform.sizeDelta = new Vector2(ww, img.rectTransform.sizeDelta.y);
        }
        else {
            float hh = yy * ss.x / xx;
            img.rectTransform.sizeDelta = new Vector3(ss.x, hh);
        }
    }
    /// <summary>
    /// Detaches the handler added in Start and drops the texture references before unloading unused
    /// assets.
    /// </summary>
    void OnDestroy() {
        img = null;
        img_big = null;
        pictureTexture = null;
        GameObject.Find("script").GetComponent<Y_RemoteMain>().pinchEvent -= CameraTakePicPage_pinchEvent;
        print("pic detail OnDestroy");
        Resources.UnloadUnusedAssets();

    }
    //返回上一层：
    public void click_back() {
        // CameraTake handles back by re-sending caminit and resuming frame requests; the page is
        // then destroyed.
        if (back != null) {
            back();
        }
        Destroy(this.gameObject);

    }
    /// <summary>
    /// Behaves exactly like click_back.
    /// </summary>
    public void click_retake() {
        if (back != null) {
            back();
        }
        Destroy(this.gameObject); 
    }

    /********************/
    //保存到服务器：
    public void click_save() {
        // Shows the waiting alert and starts the upload; SetServerPicData hides the alert whatever
        // the outcome.
        alert.SetActive(true);
        SetInfo("开始上传图片");
        StartCoroutine(SetServerPicData());
    }
    /// <summary>
    /// Posts url and type as form fields. A transport error, or any response text containing error,
    /// is shown as the info text. Otherwise the success text is shown and nextPage opens with the
    /// follow-up actions.
    /// </summary>
    IEnumerator SetServerPicData() {

        WWWForm form = new WWWForm();
        form.AddField("url", pic_project_url);
        form.AddField("type", m_type);
        print(m_server + savePicDataMethor);
        WWW www = new WWW(m_server + savePicDataMethor, form);
        yield return www;

        if (www.error != null) {
            SetInfo(www.error);
            alert.SetActive(false);
        }
        else {
            print(www.text);

            if (www.text.IndexOf("error") >= 0) {
                SetInfo(www.text);
                alert.SetActive(false);
            }
            else {

                SetInfo("图片上传完毕");
                alert.SetActive(false);

                nextPage.SetActive(true);

            }


        }
        www.Dispose();

    }

    private void SetServerPicture() {
    }

    /********************/
    public void click_preview() {
        print("preview");
        if (preview != null) {
            preview(pic_url);
        }
    }

    /********************/
    public void click_smallpic() {
        // The first click starts a 0.3-second window that resets the count; a second click before
        // it ends opens the large view.
        clickNum++;
        if (clickNum == 1) {
            StopCoroutine("timeoutDoubleClick");
            StartCoroutine("timeoutDoubleClick");
        }
        if (clickNum >= 2) {
            print("doubleclick");
            scrollView.SetActive(true);
            isBigPic = true;
            clickNum = 0;
            StopCoroutine("timeoutDoubleClick");
        }
    }
    /// <summary>
    /// Ends the small-picture double-click window after 0.3 seconds.
    /// </summary>
    IEnumerator timeoutDoubleClick() {
        yield return new WaitForSeconds(0.3f);
        clickNum = 0;
    }
    public void click_next_list() {
        if (goListPage != null) {
            goListPage();
        }
    }
    /// <summary>
    /// Same as click_back: back is raised, then the page is destroyed.
    /// </summary>
    public void click_next_retake() {
        if (back != null) {
            back();
        }
        Destroy(this.gameObject);
    }
    /// <summary>
    /// Unlike the back actions, this does not destroy the page itself.
    /// </summary>
    public void click_next_home() {
        if (goHomePage != null) {
            goHomePage();
        }

    }
    /// <summary>
    /// Ignored while a countdown runs. Otherwise it closes the confirmation, raises m_print with
    /// the full picture address and counts down from printtime.
    /// </summary>
    public void click_alert_affirm() {
        if (isPrinting) {
            return;
        }
        m_printAlert.SetActive(false);
        if (m_print != null) {
            m_print(pic_url);
        }
        SetInfo("照片正在打印请稍等.......");
        //print
        printIndex = printtime;//printtime秒
        isPrinting = true;
        printText.text = "打印倒计时：" + printIndex + "秒";
        StopCoroutine("printtimecount");
        StartCoroutine("printtimecount");


    }
    public void click_alert_cancle() {
        m_printAlert.SetActive(false);
    }
    public void click_next_print() {
        m_printAlert.SetActive(true);
    }
    IEnumerator timeoutprint() {
        yield return new WaitForSeconds(5.0f);
        SetInfo("");
        printText.text = "";
    }
    /// <summary>
    /// Counts down one step per second and restarts itself. The text shows 0 before the final step,
    /// and printing ends when the count drops below 0, so printtime 15 takes about 16 seconds.
    /// timeoutprint then clears both texts 5 seconds later.
    /// </summary>
    IEnumerator printtimecount() {
        yield return new WaitForSeconds(1.0f);
        Loom.QueueOnMainThread(() => {
            printIndex--;
            printText.text = "打印倒计时：" + printIndex + "秒";
            if (printIndex < 0) {
                printText.text = "打印完毕";
                isPrinting = false;
                StopCoroutine("timeoutprint");
                StartCoroutine("timeoutprint");
            }
            else {
                StartCoroutine("printtimecount");
            }
        });

    }

    private void SetInfo(string str) {
        info.text = str;
    }
}
