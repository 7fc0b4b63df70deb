/*
 * Constructing an instance sends one UDP datagram at once, without broadcast, and keeps nothing.
 * Conversion errors are logged instead of reaching the caller.
 */
using System;
using System.Text;
using UnityEngine;

namespace DRADAVIA_SocketManager
{
    //一次udp发送：文本按UTF-8，否则十六进制文本转为字节
    public class UDPControl
    {
        public UDPControl(string val, int port, string ip, bool isText)
        {
            try
            {
                byte[] data = isText ? Encoding.UTF8.GetBytes(val ?? "") : UDPManager2.HexToBytes(val);
                UDPManager2.Send(ip, port, data, false);
            }
            catch (Exception e)
            {
                Debug.Log("udp error:" + e.Message);
            }
        }
    }
}
