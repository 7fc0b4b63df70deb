/*
 * Sends one-off UDP datagrams as UTF-8 text, hex-coded bytes or a wake-on-LAN packet. Every path
 * ends in the static Send, which opens a fresh UdpClient per datagram and logs failures.
 * HexToBytes is also shared by the TCP and UDPControl senders.
 */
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
            // Null text sends an empty datagram.
            Send(ip, port, Encoding.UTF8.GetBytes(val ?? ""), false);
        }

        public void SendUdpHex(string ip, int port, string hexText)
        {
            try
            {
                // HexToBytes throws FormatException on an odd length or a non-hex digit; it is
                // caught here.
                Send(ip, port, HexToBytes(hexText), false);
            }
            catch (Exception e)
            {
                print("udp hex error:" + e.Message);
            }
        }

        //网络唤醒：6个0xFF，再把MAC重复16次，广播发送
        public void SendUdpWakeUp(string ip, int port, string mac)
        {
            try
            {
                // Dashes and colons are removed, so a MAC written with dashes, with colons or with
                // nothing between byte pairs gives the same six bytes.
                byte[] macBytes = HexToBytes((mac ?? "").Replace("-", "").Replace(":", ""));
                if (macBytes.Length != 6)
                {
                    throw new FormatException("mac must have 6 bytes: " + mac);
                }
                // 6 + 16 × 6 = 102 bytes.
                byte[] packet = new byte[6 + 16 * 6];
                for (int i = 0; i < 6; i++)
                {
                    packet[i] = 0xFF;
                }
                for (int i = 0; i < 16; i++)
                {
                    // Copy i lands at offset 6 + 6i, so the last copy fills bytes 96 to 101.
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
                    // Broadcast is enabled only for the wake packet; a datagram to a broadcast
                    // address with it off fails and is logged.
                    udp.EnableBroadcast = broadcast;
                    udp.Send(data, data.Length, ip, port);
                }
            }
            catch (Exception e)
            {
                print("udp send " + ip + ":" + port + " error:" + e.Message);
            }
        }

        //"AA BB 0C" 或 "AABB0C" 转为字节，跳过空白
        internal static byte[] HexToBytes(string hex)
        {
            // Whitespace is dropped anywhere, so "A BB" becomes "ABB", which has an odd length and
            // throws. Null or empty input gives an empty array.
            string text = string.Concat((hex ?? "").Where(c => !char.IsWhiteSpace(c)));
            if (text.Length % 2 != 0)
            {
                throw new FormatException("odd hex length: " + text);
            }
            byte[] bytes = new byte[text.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Pair i is characters 2i and 2i+1; "AABB0C" gives 0xAA, 0xBB, 0x0C, and lowercase
                // digits are accepted.
                bytes[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}
