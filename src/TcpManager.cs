/*
 * Runs one fire-and-forget TCP send on a thread-pool task. The constructor copies the values and
 * starts the task, and Send converts every value to bytes, connects within the timeout, writes the
 * values in list order and shuts down its side. Failures are only logged, so the caller never
 * learns whether anything arrived.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace DRADAVIA_SocketManager
{
    //后台的一次连接：连接，按顺序发送每个值，关闭
    public class TcpManager
    {
        public TcpManager(string ip, int port, int timeoutSeconds, string val, bool isText)
            : this(ip, port, timeoutSeconds, new List<string> { val }, isText)
        {
        }

        public TcpManager(string ip, int port, int timeoutSeconds, List<string> vals, bool isText)
        {
            // The copy means later changes to the caller's list do not alter what is sent.
            List<string> list = new List<string>(vals);
            Task.Run(() => Send(ip, port, timeoutSeconds, list, isText));
        }

        private static void Send(string ip, int port, int timeoutSeconds, List<string> vals, bool isText)
        {
            try
            {
                List<byte[]> datas = new List<byte[]>();
                foreach (string val in vals)
                {
                    // All values are converted before connecting, so one bad hex string (odd
                    // length or a non-hex digit) throws and nothing is sent; null gives zero
                    // bytes.
                    datas.Add(isText ? Encoding.UTF8.GetBytes(val ?? "") : UDPManager2.HexToBytes(val));
                }
                using (TcpClient client = new TcpClient())
                {
                    // Zero or negative means wait forever; for example, 5 seconds gives 5000 ms.
                    int timeout = timeoutSeconds > 0 ? timeoutSeconds * 1000 : Timeout.Infinite;
                    if (!client.ConnectAsync(ip, port).Wait(timeout))
                    {
                        Debug.Log("tcp connect " + ip + ":" + port + " timeout");
                        return;
                    }
                    NetworkStream stream = client.GetStream();
                    foreach (byte[] data in datas)
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    client.Client.Shutdown(SocketShutdown.Send);
                }
            }
            catch (Exception e)
            {
                // GetBaseException unwraps the AggregateException that Wait throws, so the
                // socket's own message is logged.
                Debug.Log("tcp send " + ip + ":" + port + " error:" + e.GetBaseException().Message);
            }
        }
    }
}
