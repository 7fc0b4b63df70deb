/*
 * Open binds a socket on the port and records the listener in s_open, then starts a background
 * thread whose loop reads datagrams. For each datagram, the loop looks up the current receiver on
 * that port and calls it. Close marks the listener closed, closes the socket to end the blocked
 * read, and removes its registration. Owners must call Close, or the socket and the entry in
 * s_open stay alive.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace DRADAVIA_SocketManager
{
    //绑定在所有网卡上的udp（ReuseAddress），每个数据报在后台线程交给received，直到Close；同一端口上最后打开的接收者收到该端口的数据
    internal class UdpListener
    {
        private readonly UdpClient m_udp;
        private readonly int m_port;
        private readonly Action<byte[]> m_received;
        private volatile bool m_closed;
        /// <summary>
        /// Maps each port to its listeners in opening order; it is guarded by locking the
        /// dictionary itself. Emptied lists are kept.
        /// </summary>
        private static readonly Dictionary<int, List<UdpListener>> s_open = new Dictionary<int, List<UdpListener>>();

        private UdpListener(UdpClient udp, int port, Action<byte[]> received)
        {
            m_udp = udp;
            m_port = port;
            m_received = received;
        }

        //端口无法绑定时返回null
        public static UdpListener Open(int port, Action<byte[]> received)
        {
            UdpClient udp = new UdpClient();
            try
            {
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // A 1 MB buffer lets datagrams queue while a handler runs, since each is handled
                // on the receive thread before the next Receive.
                udp.Client.ReceiveBufferSize = 1024 * 1024;
                udp.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            }
            catch (Exception e)
            {
                Debug.Log("udp listen " + port + " error:" + e.Message);
                udp.Close();
                return null;
            }
            UdpListener listener = new UdpListener(udp, port, received);
            lock (s_open)
            {
                if (!s_open.ContainsKey(port))
                {
                    s_open[port] = new List<UdpListener>();
                }
                s_open[port].Add(listener);
            }
            Thread thread = new Thread(listener.Run);
            thread.IsBackground = true;
            thread.Name = "udp rec " + port;
            thread.Start();
            return listener;
        }

        public void Close()
        {
            // The flag is set before the socket closes, so the exception that wakes Run counts as
            // shutdown and is not logged.
            m_closed = true;
            m_udp.Close();
            lock (s_open)
            {
                s_open[m_port].Remove(this);
            }
        }

        private Action<byte[]> Receiver()
        {
            lock (s_open)
            {
                List<UdpListener> open = s_open[m_port];
                // The receiver is looked up per datagram. With A then B open on one port, data
                // read by either goes to B's callback; once B closes, it goes to A's again. The
                // own callback serves an empty list.
                return open.Count > 0 ? open[open.Count - 1].m_received : m_received;
            }
        }

        private void Run()
        {
            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            while (!m_closed)
            {
                byte[] data;
                try
                {
                    data = m_udp.Receive(ref remote);
                }
                catch (Exception e)
                {
                    if (!m_closed)
                    {
                        Debug.Log("udp " + m_port + " receive error:" + e.Message);
                    }
                    return;
                }
                // A datagram that arrives while Close runs is dropped.
                if (m_closed)
                {
                    return;
                }
                try
                {
                    Receiver()(data);
                }
                catch (Exception e)
                {
                    // A throwing handler is logged and reading goes on with the next datagram.
                    Debug.Log("udp " + m_port + " handler error:" + e);
                }
            }
        }
    }
}
