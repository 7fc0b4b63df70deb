/*
 * Applies a skin chosen by type from files under persistentDataPath/main/skin/<type>/. Awake
 * starts one loading coroutine for each Image or RawImage slot whose file exists, then
 * synchronously applies text colours read from color.xml. Slots whose file is missing keep the
 * visuals already in the scene. OnDestroy asks Unity to unload assets that are no longer
 * referenced.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;

public class SkinManager : MonoBehaviour
{

    /// <summary>
    /// Awake reads this to build the folder path, so it must be set in the Inspector or before
    /// Awake runs.
    /// </summary>
    public string type;
    public Image[] imgList;
    /// <summary>
    /// Parallel to imgList: imgNameList[i] is the file for imgList[i]. It needs at least as many
    /// entries as imgList. The same pairing applies to imgRawNameList and textNameList.
    /// </summary>
    public string[] imgNameList;
    public RawImage[] imgRawList;
    public string[] imgRawNameList;

    public Text[] textList;
    public string[] textNameList;

    private string m_dirpath = "";
    private void Awake()
    {
        m_dirpath = Application.persistentDataPath + "/main/skin/" + type + "/";
        for (int i = 0; i < imgList.Length; i++)
        {
            string str = m_dirpath + imgNameList[i];
            if (File.Exists(str))
            {
                // Loading finishes in a later frame, so skinned images appear after the first
                // frame.
                StartCoroutine(loadpic(i, str));
            }
        }
        for (int i = 0; i < imgRawList.Length; i++)
        {
            string str = m_dirpath + imgRawNameList[i];
            if (File.Exists(str))
            {
                StartCoroutine(loadpic(i, str, false));
            }
        }
        loadFont();
    }

    /// <summary>
    /// The XPath "//name" takes the first element with that name anywhere in the file, and its
    /// inner text goes to YTool.HexToColor. The per-entry catch means a missing node or bad value
    /// skips only that Text.
    /// </summary>
    private void loadFont()
    {
        string str = m_dirpath + "color.xml";
        if (File.Exists(str))
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(str);
            for (int i = 0; i < textList.Length; i++)
            {
                try
                {
                    textList[i].color = YTool.HexToColor(doc.SelectSingleNode("//" + textNameList[i]).InnerText);
                }
                catch { }
            }
        }
    }

    /// <summary>
    /// isImg chooses the target array: a sprite covering the whole texture with a centred pivot for
    /// Image, or the raw texture for RawImage.
    /// </summary>
    IEnumerator loadpic(int index, string url, bool isImg = true)
    {
        url = "file://" + url;
        WWW www = new WWW(url);
        yield return www;
        if (www.error == null)
        {
            if (isImg)
            {
                imgList[index].sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
            }
            else
            {
                imgRawList[index].texture = www.texture;
            }
        }
        else
        {
            print(www.error);
        }
        // A load error is only printed, and that slot keeps its original look.
        www.Dispose();
        print("load end");
    }

    private void OnDestroy()
    {
        // Lets textures loaded by this skin be freed once nothing references them anymore.
        Resources.UnloadUnusedAssets();
    }
}
