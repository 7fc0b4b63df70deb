/*
 * Keeps a UDP listener on port 16888 from Awake to OnDestroy and raises rec with each datagram as
 * UTF-8 text; Reset rebinds it. A failed bind leaves m_listener null, so nothing arrives until a
 * Reset succeeds.
 */
using System.Text;
using UnityEngine;

namespace DRADAVIA_SocketManager
{
    //客户端自己的udp接收：服务器、播放器和相机的应答
    public class RecUpd : MonoBehaviour
    {
        public const int port = 16888;

        public delegate void Rec(string val);
        public event Rec rec;

        private UdpListener m_listener;

        void Awake()
        {
            Open();
        }

        public void Reset()
        {
            Close();
            Open();
        }

        void OnDestroy()
        {
            Close();
        }

        private void Open()
        {
            m_listener = UdpListener.Open(port, OnData);
        }

        private void Close()
        {
            if (m_listener != null)
            {
                m_listener.Close();
                m_listener = null;
            }
        }

        private void OnData(byte[] data)
        {
            // Called on the listener's background thread, not Unity's main thread.
            Rec handler = rec;
            if (handler != null)
            {
                handler(Encoding.UTF8.GetString(data));
            }
        }
    }
}
