/*
 * Remote control for a presentation player on another host, sending UDP text commands through the
 * UDPManager2 component on Main.instance. Start finds this machine's IPv4 address and sends a list
 * request carrying it to client_ip on client_port. clientbackpptlist turns a "<;>"-separated name
 * list into PPTItem rows, and clicking a row sends an open-by-name command. The navigation buttons
 * send fixed commands to client_pptport. click_back can tell the remote side to close, then raises
 * closePage and destroys this page's GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DRADAVIA_SocketManager;
using UnityEngine.EventSystems;
using System.Text.RegularExpressions;
using UnityEngine.Events;

public class PPTPage : MonoBehaviour 
{
    /// <summary>
    /// client_port carries the list, open-by-name, back and exit messages. client_pptport carries
    /// playback navigation and the close command.
    /// </summary>
    private int client_port = 16871;
    private int client_pptport = 16811;

    public string m_title;
    public Text info;
    public Text titleinfo;

    public string m_remote = "";
    public string client_ip;

    /// <summary>
    /// When true, click_back sends the close and back messages before closing the page. When false,
    /// the page only closes locally.
    /// </summary>
    public bool m_isbackclose = true;

    public GameObject itemPrefab;
    public Transform itemPos;
    public Transform itemContainer;
    private string hov_ip;
    private List<PPTItem> pptItemList = new List<PPTItem>();

    public delegate void ClosePage();
    public event ClosePage closePage;

    /// <summary>
    /// Row that setCionSel highlights. It starts at -1, meaning no row is chosen.
    /// </summary>
    int m_currentSelIndex = -1;

    void Start()
    {
        string HostAddress = string.Empty;//定义本机IP地址
        // Connecting a UDP socket sends no data. It only makes the OS pick the local interface
        // that routes toward the lookup address (PlayerPrefs "lookup_ip", with a default), so
        // LocalEndPoint gives this machine's outward IPv4 address.
        using (System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, 0))
        {
            socket.Connect(PlayerPrefs.GetString("lookup_ip", "8.8.8.8"), 65530);
            System.Net.IPEndPoint localEndPoint = socket.LocalEndPoint as System.Net.IPEndPoint;
            HostAddress = localEndPoint.Address.ToString();
        }//获取本机IP地址             

        hov_ip = HostAddress;
        titleinfo.text = m_title;
        // The request embeds hov_ip, so hov_ip has to be set before this call.
        send_getpptlist();
    }


    void send_getpptlist()
    {
        //yzt_zk#getpptlist#播控机ip
        string str = "yzt_zk#getpptlist#" + hov_ip;
        Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_port, str);
    }

    /// <summary>
    /// Splits on the literal "&lt;;&gt;". For example, "a.pptx&lt;;&gt;b.pptx" gives two rows with
    /// m_id 0 and 1. An empty string gives one row with an empty name. Rows are appended, so a
    /// second call adds to the existing list instead of replacing it.
    /// </summary>
    public void clientbackpptlist(string str)
    {
        string patten = "<;>";
        string[] strarr = Regex.Split(str, patten, RegexOptions.IgnoreCase);
        for (int i = 0; i < strarr.Length;i++)
        {
            print(strarr[i]);
            // Spawned under itemPos to copy its local scale and position, then moved under
            // itemContainer.
            GameObject dialItem = Instantiate(itemPrefab, itemPos);
            dialItem.transform.localScale = itemPos.localScale;
            dialItem.transform.localPosition = itemPos.localPosition;
            dialItem.transform.parent = itemContainer;
            PPTItem pptitem = dialItem.GetComponent<PPTItem>();
            pptitem.title.text = strarr[i];
            pptitem.m_id = i;
            pptitem.fname = strarr[i];
            // The row's click reports its m_id and file name to Item_clickppt. Because m_id equals
            // the row's position in pptItemList, the index can be used directly on the list.
            pptitem.clickppt += Item_clickppt;
            pptItemList.Add(pptitem);
        }
    }

    /// <summary>
    /// Clears the selection on every other row and leaves the clicked row as it is. Then it sends
    /// the open command on client_port, not client_pptport.
    /// </summary>
    private void Item_clickppt(int index,string fname)
    {
        for (int i = 0; i < pptItemList.Count; i++)
        {
            if (i != index)
            {
                pptItemList[i].SetSelect(false);
            }
        }
        //yzt#ppt#play_ppt_name#ppt名称
        string str = "yzt#ppt#play_ppt_name#"+ fname;
        Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_port, str);
        print("open ppt:" + fname);
    }

    /// <summary>
    /// Clears every row except m_currentSelIndex, then selects that row. This requires
    /// m_currentSelIndex to be a valid index into pptItemList.
    /// </summary>
    void setCionSel()
    {
        for (int i = 0; i < pptItemList.Count; i++)
        {
            if (i != m_currentSelIndex)
            {
                pptItemList[i].SetSelect(false);
            }
        }
        pptItemList[m_currentSelIndex].SetSelect(true);
    }

    // Update is called once per frame
    void Update()
    {

    }



    /// <summary>
    /// Each navigation button sends one fixed command to client_pptport and changes no local state.
    /// </summary>
    public void click_pptone()
    {
        string str = "yzt#ppt#play_ppt_first";
        Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_pptport, str);

    }

    public void click_pptuppage()
    {
        string str = "yzt#ppt#play_ppt_previous";
        Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_pptport, str);

    }

    public void click_pptup()
    {
        string str = "yzt#ppt#play_ppt_preStep";
        Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_pptport, str);
    }
    public void click_pptnext()
    {
        string str = "yzt#ppt#play_ppt_nextStep";
        Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_pptport, str);
    }
    public void click_pptnextpage()
    {
        string str = "yzt#ppt#play_ppt_next";
        Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_pptport, str);
    }
    public void click_pptlast()
    {
        string str = "yzt#ppt#play_ppt_last";
        Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_pptport, str);
    }


    /// <summary>
    /// Order of steps: remote close/back messages first, then closePage subscribers, then Destroy.
    /// Unity performs Destroy at the end of the frame, so subscribers still see a live page.
    /// </summary>
    public void click_back()
    {
        print("m_isbackclose:" + m_isbackclose);
        if (m_isbackclose)
        {
            Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_pptport, "yzt#ppt#close");
            Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_port, "yzt#ppt#back");
        }
        if (closePage != null)
        {
            closePage();
        }
        GameObject.Destroy(this.gameObject);
    }


    /// <summary>
    /// Sends the exit message on client_port and leaves this page open.
    /// </summary>
    public void click_close()
    {
        string str = "yzt#execlose#";
        Main.instance.GetComponent<UDPManager2>().SendUdpString(client_ip, client_port, str);
    }

}
