/*
 * Listens for UDP on recPort through a UdpListener opened by Init. Each datagram is split by its
 * first bytes: those starting with the text head are raised to recstr as UTF-8 text, and all
 * others go raw to rec. Handlers run on the listener's background thread.
 */
using System.Text;
using DRADAVIA_SocketManager;
using UnityEngine;

//来自PC远程桌面/相机程序的udp：图片数据报，以及"ralsatia#..."文本
public class Y_RemoteRecUdp : MonoBehaviour
{
    public int recPort;

    public delegate void Rec(byte[] val);
    public event Rec rec;

    public delegate void RecStr(string str);
    public event RecStr recstr;

    private static readonly byte[] m_textHead = Encoding.UTF8.GetBytes("ralsatia#");
    private UdpListener m_listener;

    /// <summary>
    /// It can be called again after recPort changes, because the old listener is closed first. A
    /// failed bind leaves nothing listening.
    /// </summary>
    public void Init()
    {
        Close();
        m_listener = UdpListener.Open(recPort, OnData);
    }

    public void Close()
    {
        if (m_listener != null)
        {
            m_listener.Close();
            m_listener = null;
        }
    }

    private void OnData(byte[] data)
    {
        if (IsText(data))
        {
            RecStr handler = recstr;
            if (handler != null)
            {
                // The whole datagram is decoded, head included.
                handler(Encoding.UTF8.GetString(data));
            }
        }
        else
        {
            Rec handler = rec;
            if (handler != null)
            {
                handler(data);
            }
        }
    }

    private static bool IsText(byte[] data)
    {
        // A datagram shorter than the head is treated as binary.
        if (data.Length < m_textHead.Length)
        {
            return false;
        }
        for (int i = 0; i < m_textHead.Length; i++)
        {
            if (data[i] != m_textHead[i])
            {
                return false;
            }
        }
        return true;
    }

    void OnDestroy()
    {
        Close();
    }
}
