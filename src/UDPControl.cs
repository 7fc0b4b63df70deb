using System;
using System.Text;
using UnityEngine;

namespace DRADAVIA_SocketManager
{
    //one udp send: text as UTF-8, else hex text as bytes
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
