using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace DRADAVIA_SocketManager
{
    public class UDPManager2 : MonoBehaviour
    {
        public void SendUdpString(string ip, int port, string val)
        {
            Send(ip, port, Encoding.UTF8.GetBytes(val ?? ""), false);
        }

        public void SendUdpHex(string ip, int port, string hexText)
        {
            try
            {
                Send(ip, port, HexToBytes(hexText), false);
            }
            catch (Exception e)
            {
                print("udp hex error:" + e.Message);
            }
        }

        //Wake-on-LAN: 6 x 0xFF, then the MAC 16 times, broadcast
        public void SendUdpWakeUp(string ip, int port, string mac)
        {
            try
            {
                byte[] macBytes = HexToBytes((mac ?? "").Replace("-", "").Replace(":", ""));
                if (macBytes.Length != 6)
                {
                    throw new FormatException("mac must have 6 bytes: " + mac);
                }
                byte[] packet = new byte[6 + 16 * 6];
                for (int i = 0; i < 6; i++)
                {
                    packet[i] = 0xFF;
                }
                for (int i = 0; i < 16; i++)
                {
                    Buffer.BlockCopy(macBytes, 0, packet, 6 + i * 6, 6);
                }
                Send(ip, port, packet, true);
            }
            catch (Exception e)
            {
                print("udp wake error:" + e.Message);
            }
        }

        internal static void Send(string ip, int port, byte[] data, bool broadcast)
        {
            try
            {
                using (UdpClient udp = new UdpClient())
                {
                    udp.EnableBroadcast = broadcast;
                    udp.Send(data, data.Length, ip, port);
                }
            }
            catch (Exception e)
            {
                print("udp send " + ip + ":" + port + " error:" + e.Message);
            }
        }

        //"AA BB 0C" or "AABB0C" to bytes; white space is skipped
        internal static byte[] HexToBytes(string hex)
        {
            return Convert.FromHexString(string.Concat((hex ?? "").Where(c => !char.IsWhiteSpace(c))));
        }
    }
}
