/*
 * Sends UTF-8 text by UDP to one host, to sendPort or to the fixed camera port. Connect resolves
 * ip to an IPv4 address and creates one unconnected UdpClient, which both send methods share.
 * Until a Connect succeeds, sends are dropped silently.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

//发往PC远程桌面程序（sendPort）和相机程序的udp
public class Y_RemoteUdpManager : MonoBehaviour
{
    public const int RemoteControlPort = 60168;
    public const int CameraControllerPort = 18602;

    public string ip;
    public int sendPort = RemoteControlPort;

    private UdpClient m_udp;
    private IPAddress m_address;

    public void Connect()
    {
        // Each call drops the old socket first, so an empty ip or a failed lookup leaves sending
        // disabled.
        CloseUdp();
        if (string.IsNullOrEmpty(ip))
        {
            return;
        }
        try
        {
            // Takes a name or a literal address; only the first IPv4 result is used, and IPv6
            // results are ignored.
            m_address = Array.Find(Dns.GetHostAddresses(ip), a => a.AddressFamily == AddressFamily.InterNetwork);
            if (m_address == null)
            {
                print("udp no IPv4 address for " + ip);
                return;
            }
            // The client stays unconnected, and the endpoint is given per send, so one socket
            // serves both ports.
            m_udp = new UdpClient();
        }
        catch (Exception e)
        {
            print("udp connect " + ip + " error:" + e.Message);
            CloseUdp();
        }
    }

    public void SendMsg(string msg)
    {
        Send(sendPort, msg);
    }

    public void SendCameraController(string msg)
    {
        Send(CameraControllerPort, msg);
    }

    private void Send(int port, string msg)
    {
        if (m_udp == null)
        {
            return;
        }
        try
        {
            byte[] data = Encoding.UTF8.GetBytes(msg ?? "");
            m_udp.Send(data, data.Length, new IPEndPoint(m_address, port));
        }
        catch (Exception e)
        {
            print("udp send " + m_address + ":" + port + " error:" + e.Message);
        }
    }

    private void CloseUdp()
    {
        if (m_udp != null)
        {
            m_udp.Close();
            m_udp = null;
        }
        m_address = null;
    }

    void OnDestroy()
    {
        CloseUdp();
    }
}
