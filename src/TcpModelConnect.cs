/*
 * Holds one long-lived TCP connection to a device, identified by mid. ModelTcpConnect starts a
 * background thread that connects, publishes the stream, queues connectComplete through Loom, then
 * reads until the peer closes, queuing each chunk to receiveEvent. TcpSendMsg writes hex-coded
 * bytes on the caller's thread through the published stream. OnDestroy marks the component closed
 * and closes the client, which ends the blocked thread.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace DRADAVIA_SocketManager
{
    //与设备的tcp长连接；收到的字节以十六进制文本在主线程发出
    public class TcpModelConnect : MonoBehaviour
    {
        /// <summary>
        /// Passed unchanged to both events and used in log lines to tell connections apart.
        /// </summary>
        public string mid;

        public delegate void ConnectComplete(string mid);
        public event ConnectComplete connectComplete;

        public delegate void ReceiveEvent(string mid, string val);
        public event ReceiveEvent receiveEvent;

        /// <summary>
        /// Guards m_client, m_stream and m_closed, which the reader thread and the main thread both
        /// touch.
        /// </summary>
        private readonly object m_lock = new object();
        private TcpClient m_client;
        private NetworkStream m_stream;
        private bool m_closed;

        public void ModelTcpConnect(string ip, int port)
        {
            Thread thread = new Thread(() => Run(ip, port));
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Works only while Run has an open stream; before connecting, after the peer closes or
        /// after OnDestroy, it logs and returns. Bad hex and write errors are logged, not thrown.
        /// </summary>
        public void TcpSendMsg(string hex)
        {
            NetworkStream stream;
            lock (m_lock)
            {
                stream = m_stream;
            }
            if (stream == null)
            {
                print("tcp " + mid + " not connected");
                return;
            }
            try
            {
                byte[] data = UDPManager2.HexToBytes(hex);
                stream.Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                print("tcp " + mid + " send error:" + e.Message);
            }
        }

        private void Run(string ip, int port)
        {
            TcpClient client = new TcpClient();
            try
            {
                lock (m_lock)
                {
                    // If OnDestroy ran before this thread got here, no connection is attempted.
                    // Otherwise the client is recorded so that OnDestroy can close it and unblock
                    // Connect or Read.
                    if (m_closed)
                    {
                        return;
                    }
                    m_client = client;
                }
                client.Connect(ip, port);
                NetworkStream stream = client.GetStream();
                lock (m_lock)
                {
                    m_stream = stream;
                }
                print("tcp " + mid + " connected " + ip + ":" + port);
                //放进队列，触发时调用方已经订阅
                Loom.QueueOnMainThread(() =>
                {
                    // m_closed is checked when the queued action runs, so no event reaches
                    // handlers after OnDestroy.
                    if (!m_closed && connectComplete != null)
                    {
                        connectComplete(mid);
                    }
                });
                byte[] buffer = new byte[4096];
                int n;
                // Read returns 0 when the peer closes its side, which ends the loop.
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Bytes 0x0A 0xFF give "0AFF" (uppercase, dashes removed). TCP keeps no
                    // message bounds, so one chunk may hold part of a message or several. val is a
                    // new variable each pass, so each queued action keeps its own text.
                    string val = BitConverter.ToString(buffer, 0, n).Replace("-", "");
                    Loom.QueueOnMainThread(() =>
                    {
                        if (!m_closed && receiveEvent != null)
                        {
                            receiveEvent(mid, val);
                        }
                    });
                }
                print("tcp " + mid + " closed by " + ip + ":" + port);
            }
            catch (Exception e)
            {
                // Closing the client in OnDestroy ends a blocked Connect or Read with an
                // exception; m_closed keeps that expected error out of the log.
                if (!m_closed)
                {
                    print("tcp " + mid + " " + ip + ":" + port + " error:" + e.Message);
                }
            }
            finally
            {
                lock (m_lock)
                {
                    m_stream = null;
                }
                client.Close();
            }
        }

        void OnDestroy()
        {
            lock (m_lock)
            {
                // Setting the flag under the lock means Run either sees it before storing a
                // client, or stores one that is closed here.
                m_closed = true;
                m_stream = null;
                if (m_client != null)
                {
                    m_client.Close();
                    m_client = null;
                }
            }
        }
    }
}
