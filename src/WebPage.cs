/*
 * Remote-control panel for web pages shown on a client machine over UDP. Start finds this device's
 * LAN address and requests the web list from client_port. clientbackpptlist turns the
 * "<;>"-separated reply into selectable items. Every selection is sent as a play_web_name command
 * on client_port carrying the item's name, whether it comes from a click or from the first,
 * previous, next and last buttons. The page buttons only change the local index and let setCionSel
 * send it.
 */
using DRADAVIA_SocketManager;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using SimpleJSON;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class WebPage : MonoBehaviour
{
    public delegate void ClosePage();
    public event ClosePage closePage;
    public bool m_isbackclose = true;
    public string m_remote = "";
    private int client_port = 16871;
    private int client_pptport = 18001;
    public string m_title;
    public string client_ip;

    public Text info;
    public Text titleinfo;
    public GameObject itemPrefab;
    public Transform itemPos;
    public Transform itemContainer;
    private string hov_ip;
    private List<PPTItem> pptItemList = new List<PPTItem>();
    private int m_currentSelIndex = -1;
    // Use this for initialization
    void Start()
    {
        string ip = string.Empty;
        using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))
        {
            // Connecting a datagram socket sends no packet; it only lets the OS choose the
            // outgoing interface, which is then read back as LocalEndPoint.
            socket.Connect(PlayerPrefs.GetString("lookup_ip", "8.8.8.8"), 65530);
            IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
            ip = endPoint.Address.ToString();
        }
        this.hov_ip = ip;
        titleinfo.text = m_title;
        send_getpptlist();
    }
    private void send_getpptlist()
    {
        string str = "ralsatia_zk#getweblist#" + hov_ip;
        Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_port, str);
    }

    /// <summary>
    /// 接收客户端返回的ppt列表
    /// </summary>
    /// <param name="str"></param>
    public void clientbackpptlist(string str)
    {
        string sPattern = "<;>";
        // A plain split on "<;>"; an empty reply yields one item with an empty name.
        string[] result = Regex.Split(str, sPattern, RegexOptions.IgnoreCase);
        for (int i = 0; i < result.Length; i++)
        {

            print(result[i]);
            GameObject go = GameObject.Instantiate(itemPrefab, itemPos);
            go.transform.localScale = itemPos.localScale;
            go.transform.localPosition = itemPos.localPosition;
            go.transform.parent = itemContainer;
            PPTItem pitem = go.GetComponent<PPTItem>();
            pitem.title.text = result[i];
            pitem.m_id = i;
            pitem.fname = result[i];
            pitem.clickppt += Item_clickppt;
            pptItemList.Add(pitem);
        }
    }
    void Item_clickppt(int index, string fname)
    {
        // Only the other items are cleared here; the clicked item's highlight is not set by this
        // method.
        for (int i = 0; i < pptItemList.Count; i++)
        {
            if (i != index)
            {
                pptItemList[i].SetSelect(false);
            }

        }
        m_currentSelIndex = index;
        string str = "ralsatia#ppt#play_web_name#" + fname;
        Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_port, str);
        print("open ppt:" + fname);

    }
    private void setCionSel()
    {
        if (pptItemList.Count == 0) return;
        for (int i = 0; i < pptItemList.Count; i++)
        {
            if (i != m_currentSelIndex)
            {
                pptItemList[i].SetSelect(false);
            }
        }
        // Requires the index to lie inside the list, which the page buttons keep by wrapping. It
        // highlights the item and then sends its name, so stepping through pages plays each item
        // by name.
        pptItemList[m_currentSelIndex].SetSelect(true);
        string str = "ralsatia#ppt#play_web_name#" + pptItemList[m_currentSelIndex].fname;
        Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_port, str);
    }
    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// 播放第一页
    /// </summary>
    public void click_pptone()
    {
        m_currentSelIndex = 0;
        setCionSel();
    }
    /// <summary>
    /// 播放上一页
    /// </summary>
    public void click_pptuppage()
    {
        // With 3 items, stepping back from 0 gives -1, which wraps to 2.
        m_currentSelIndex--;
        if (m_currentSelIndex < 0)
        {
            m_currentSelIndex = pptItemList.Count - 1;
        }
        setCionSel();
    }
    /// <summary>
    /// 播放下一页
    /// </summary>
    public void click_pptnextpage()
    {
        // With 3 items, stepping forward from 2 gives 3, which wraps to 0.
        m_currentSelIndex++;
        if (m_currentSelIndex > pptItemList.Count - 1)
        {
            m_currentSelIndex = 0;
        }
        setCionSel();
    }
    /// <summary>
    /// 播放最后一页
    /// </summary>
    public void click_pptlast()
    {
        // With an empty list this gives -1, but setCionSel returns before using it.
        m_currentSelIndex = pptItemList.Count - 1;
        setCionSel();
    }
    public void click_back()
    {
        //发送关闭ppt命令

        if (m_isbackclose)
        {
            // Sent only when m_isbackclose is set. The page closes either way, and listeners are
            // raised before Destroy.
            string str = "ralsatia#ppt#back";
            Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_port, str);
        }
        if (closePage != null)
        {
            closePage();
        }
        Destroy(gameObject);
    }

    public void click_close()
    {
        string str = "ralsatia#execlose#";
        Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_port, str);
    }

}
