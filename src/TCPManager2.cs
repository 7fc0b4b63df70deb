/*
 * A component front for one-shot TCP sends. Each call starts a background TcpManager send with a
 * 5-second connect timeout, either as UTF-8 text or as hex-coded bytes, and returns at once.
 */
using UnityEngine;

namespace DRADAVIA_SocketManager
{
    public class TCPManager2 : MonoBehaviour
    {
        private const int m_timeoutSeconds = 5;

        public void SendTcpString(string ip, int port, string val)
        {
            new TcpManager(ip, port, m_timeoutSeconds, val, true);
        }

        public void SendTcpHex(string ip, int port, string hexText)
        {
            new TcpManager(ip, port, m_timeoutSeconds, hexText, false);
        }
    }
}
