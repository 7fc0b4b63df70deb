/*
 * Shows one picture tile: it downloads an image from a URL in a coroutine, shrinks the RawImage
 * rect on one axis so it matches the picture's aspect ratio, and flips a selection marker on each
 * click. Two clicks within 0.3 seconds raise doubleClick with m_id. The click counter is shared
 * between click and the timeout coroutine, which resets it.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CameraPictureItem : MonoBehaviour
{
    public delegate void DoubleClick(string mid);
    public event DoubleClick doubleClick;

    public Text title;

    public RawImage img;

    public Transform targetPlane;

    public GameObject selGb;

    public bool isSel = false;

    public string m_id = "-1";

    private int clickNum = 0;
    // Use this for initialization
    void Start()
    {

    }

    public void loadPic(string url)
    {
        // The WWW request is driven by a coroutine, so the texture arrives on a later frame.
        StartCoroutine(load(url));
    }

    IEnumerator load(string url)
    {
        WWW www = new WWW(url);
        yield return www;

        if (www.error == null)
        {
            img.texture = www.texture;
            ChangeSize(img.texture.width, img.texture.height);
        }
        else
        {
            print(www.error);
        }
        www.Dispose();
    }

    /// <summary>
    /// Keeps the current height and narrows the width, or keeps the width and shortens the height.
    /// For example, a 200x100 rect and a 400x400 texture give 80000 &gt; 40000, so the width
    /// becomes 400*100/400 = 100.
    /// </summary>
    private void ChangeSize(float xx, float yy)
    {
        print("changeSize: width" + xx + "____height" + yy);
        Vector2 start = img.rectTransform.sizeDelta;
        if (start.x * yy > start.y * xx)
        {
            //减少宽度
            print("减少宽度");
            float width = xx * start.y / yy;
            img.rectTransform.sizeDelta = new Vector2(width, img.rectTransform.sizeDelta.y);
        }
        else
        {
            //减少高度
            print("减少高度");
            float jianshao = yy * start.x / xx;
            print("jianshao:" + jianshao);
            img.rectTransform.sizeDelta = new Vector3(start.x, jianshao);
        }
    }

    public void SetSelect(bool bol)
    {
        if (bol)
        {
            selGb.SetActive(true);
            isSel = true;
        }
        else
        {
            selGb.SetActive(false);
            isSel = false;
        }
    }

    /// <summary>
    /// Each click toggles selection, including both clicks of a double click.
    /// </summary>
    public void click()
    {
        if (isSel)
        {
            selGb.SetActive(false);
            isSel = false;
        }
        else
        {
            selGb.SetActive(true);
            isSel = true;
        }
        //doubleclick
        clickNum++;
        //添加
        if (clickNum == 1)
        {
            // Coroutines are started by name so that StopCoroutine with the same string can cancel
            // a pending reset.
            StopCoroutine("timeoutDoubleClick");
            StartCoroutine("timeoutDoubleClick");
        }
        if (clickNum >= 2)
        {
            print("doubleclick");
            //doubleclick事件
            if (doubleClick != null)
            {
                doubleClick(m_id);

            }
            clickNum = 0;
            StopCoroutine("timeoutDoubleClick");
        }
    }

    /// <summary>
    /// Clears the count if no second click arrives within 0.3 seconds.
    /// </summary>
    IEnumerator timeoutDoubleClick()
    {
        yield return new WaitForSeconds(0.3f);
        clickNum = 0;
    }

    void OnDestroy()
    {
        img = null;
    }
}
