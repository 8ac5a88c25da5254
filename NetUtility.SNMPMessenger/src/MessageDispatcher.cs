/*
 * Owns the UDP sockets used for SNMP traffic and turns each received datagram into an event. The
 * static constructor runs on first use of any member: it first ends local processes holding UDP
 * ports 161 and 162, then binds 161 for requests and 162 for traps and starts a receive loop on
 * each. Traps are raised through OnReceiveTrap on a pool thread; requests are raised synchronously
 * through OnReceiveRequest and answered with SendResponse from the port-161 socket. SendMessage
 * and GetResponse use their own short-lived sockets, and EndUse closes both listeners.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;


namespace NetUtility.SNMPMessenger
{
    internal static class MessageDispatcher
    {
        const uint IOC_IN = 0x80000000;
        const uint IOC_VENDOR = 0x18000000;
        /// <summary>
        /// Builds the Winsock SIO_UDP_CONNRESET control code that ChangeUdpIoControl passes to
        /// IOControl.
        /// </summary>
        const uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;

        /// <summary>
        /// Trap listener on 162 and request listener on 161; each stays null if its bind was never
        /// reached.
        /// </summary>
        static UdpClient _trapClient;
        static UdpClient _requestClient;

        static MessageDispatcher()
        {
            // An empty port string keeps the default, and -1 skips creating that listener.
            int iTrapPort = 162;
            string sTrapPort = "162";

            int iReceivePort = 161;
            string sReceivePort = "161";
            try
            {
                // Runs before binding so the ports are free; its result is ignored, so the binds
                // still go ahead if netstat could not run.
                KillSNMPPort();
                if (sReceivePort.Trim() != "")
                {
                    iReceivePort = Convert.ToInt32(sReceivePort);
                }
                if (iReceivePort != -1)
                {
                    // Binds on every local address; if the port is already taken a SocketException
                    // sends control to the catch block.
                    _requestClient = new UdpClient(iReceivePort);
                    ChangeUdpIoControl(_requestClient);
                    _requestClient.EnableBroadcast = true;
                    // The client itself is passed as the async state so the callback can finish
                    // and re-arm the receive on the same socket.
                    _requestClient.BeginReceive(new AsyncCallback(ReceiveRequestCallback), _requestClient);
                }


                if (sTrapPort.Trim() != "")
                {
                    iTrapPort = Convert.ToInt32(sTrapPort);
                }
                if (iTrapPort != -1)
                {
                    _trapClient = new UdpClient(iTrapPort);
                    ChangeUdpIoControl(_trapClient);
                    _trapClient.EnableBroadcast = true;
                    _trapClient.BeginReceive(new AsyncCallback(ReceiveTrapCallback), _trapClient);
                }
            }
            catch
            {
                // Closes whichever listener had already been opened; the trap port is then set to
                // -1, so the block below does not create a new one.
                if (_requestClient != null)
                {
                    _requestClient.Close();
                }
                if (_trapClient != null)
                {
                    _trapClient.Close();
                }
                iTrapPort = -1;
                sTrapPort = "-1";


                if (sTrapPort.Trim() != "")
                {
                    iTrapPort = Convert.ToInt32(sTrapPort);
                }
                if (iTrapPort != -1)
                {
                    _trapClient = new UdpClient(iTrapPort);
                    ChangeUdpIoControl(_trapClient);
                    _trapClient.EnableBroadcast = true;
                    _trapClient.BeginReceive(new AsyncCallback(ReceiveTrapCallback), _trapClient);
                }

            }
        }

        /// <summary>
        /// Parses netstat output and kills every process whose UDP line has port 161 or 162.
        /// Returns false only when netstat itself cannot be run.
        /// </summary>
        public static bool KillSNMPPort()
        {
            String command = "netstat -a -n -o";
            try
            {
                System.Diagnostics.ProcessStartInfo oInfo = new System.Diagnostics.ProcessStartInfo("cmd", "/c " + command);
                oInfo.RedirectStandardOutput = true;
                oInfo.UseShellExecute = false;
                oInfo.CreateNoWindow = true;

                using Process oProcess = new System.Diagnostics.Process();
                oProcess.StartInfo = oInfo;

                oProcess.Start();

                string output = oProcess.StandardOutput.ReadToEnd();
                // Turns CRLF or LF output into one array entry per line.
                string[] output1 = output.Replace("\r", "").Replace("\n", "^").Split('^');

                foreach (var line in output1)
                {
                    // The leading space matches netstat's indented protocol column.
                    if (line.Contains(" UDP"))
                    {
                        // The trailing space keeps a port such as 1610 from matching ":161".
                        if (line.Contains(":161 ") || line.Contains(":162 "))
                        {
                            try
                            {
                                Process.GetProcessById(int.Parse(line.Split(' ')[line.Split(' ').Length - 1])).Kill();
                                if (line.Contains(":162 "))
                                {
                                    // Scanning stops after the first successful kill on a ":162"
                                    // line, so any later lines are not checked.
                                    break;
                                }
                            }
                            catch { }
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally { }
        }

        static void ReceiveTrapCallback(IAsyncResult ar)
        {
            UdpClient oClient = (UdpClient)ar.AsyncState;

            // A placeholder that EndReceive replaces with the datagram's actual sender.
            IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);
            byte[] recvBytes;
            try
            {
                recvBytes = oClient.EndReceive(ar, ref endpoint);

                // InvokeAsync returns at once, so the finally block re-arms the receive without
                // waiting for trap handlers.
                EventHelper.InvokeAsync(OnReceiveTrap, endpoint, new MessageDispatcherArg(recvBytes));
            }
            catch (Exception) when (oClient.Client == null)
            {
                // EndUse closed the client: the listener ends here.
                return;
            }
            finally
            {
                // Re-arms in finally so that a failed EndReceive still keeps listening, unless
                // EndUse closed the client.
                if (oClient.Client != null)
                    oClient.BeginReceive(new AsyncCallback(ReceiveTrapCallback), oClient);
            }
        }

        static void ReceiveRequestCallback(IAsyncResult ar)
        {
            UdpClient oClient = (UdpClient)ar.AsyncState;

            IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);
            byte[] recvBytes;
            try
            {
                recvBytes = oClient.EndReceive(ar, ref endpoint);

                // Handlers run on this thread before the receive is re-armed, so a slow handler
                // delays the next request; a handler can reply through SendResponse.
                EventHelper.InvokeSafe(OnReceiveRequest, endpoint, new MessageDispatcherArg(recvBytes));
            }
            catch (Exception) when (oClient.Client == null)
            {
                // The listener was closed by EndUse, so the loop ends without re-arming.
                return;
            }
            finally
            {
                if (oClient.Client != null)
                    oClient.BeginReceive(new AsyncCallback(ReceiveRequestCallback), oClient);
            }
        }

        public static event EventHandler<MessageDispatcherArg> OnReceiveTrap;
        public static event EventHandler<MessageDispatcherArg> OnReceiveRequest;

        /// <summary>
        /// Uses a fresh ephemeral-port socket that is disposed right after sending, so any reply is
        /// never read.
        /// </summary>
        public static void SendMessage(byte[] message, IPEndPoint targetPoint)
        {
            using (UdpClient oClient = new UdpClient())
            {
                ChangeUdpIoControl(oClient);
                oClient.EnableBroadcast = true;
                oClient.Send(message, message.Length, targetPoint);
            }
        }

        /// <summary>
        /// Sends from an ephemeral port and waits for one datagram; Connect makes the socket accept
        /// replies only from targetPoint. Timeout is in milliseconds and 0 waits without limit.
        /// </summary>
        public static byte[] GetResponse(byte[] sendMsg, IPEndPoint targetPoint, int timeout)
        {
            byte[] recvMsg = null;
            try
            {
                using (UdpClient oClient = new UdpClient())
                {
                    oClient.Client.ReceiveTimeout = timeout;
                    oClient.Connect(targetPoint);
                    oClient.Send(sendMsg, sendMsg.Length);
                    recvMsg = oClient.Receive(ref targetPoint);
                }
            }
            catch (SocketException sEx)
            {
                // A timeout yields null, while every other socket error is rethrown to the caller.
                if (sEx.SocketErrorCode == SocketError.TimedOut)
                {
                    return null;
                }
                throw;
            }

            return recvMsg;
        }

        public static void SendResponse(byte[] responseMsg, IPEndPoint targetPoint)
        {
            // Replies go out through the bound port-161 socket, so the requester sees the answer
            // come from the port it addressed.
            _requestClient.Send(responseMsg, responseMsg.Length, targetPoint);
        }

        static void ChangeUdpIoControl(UdpClient client)
        {
            // Passing false turns off the Winsock behavior in which an ICMP port-unreachable
            // caused by an earlier send makes a later receive fail with ConnectionReset.
            byte[] iBytes = new byte[] { Convert.ToByte(false) };
            byte[] oBytes = new byte[4];
            // The option exists on Windows only; elsewhere a UDP receive is not reset this way.
            if (OperatingSystem.IsWindows())
                client.Client.IOControl((IOControlCode)SIO_UDP_CONNRESET, iBytes, oBytes);
        }

        /// <summary>
        /// Closing makes the pending BeginReceive complete; its callback then ends without
        /// re-arming. A listener that never bound is skipped.
        /// </summary>
        public static void EndUse()
        {
            _trapClient?.Close();
            _requestClient?.Close();
        }
    }

    /// <summary>
    /// Carries one received datagram's raw bytes, unparsed; the sender endpoint arrives as the
    /// event's sender argument instead.
    /// </summary>
    internal class MessageDispatcherArg : EventArgs
    {
        public MessageDispatcherArg(byte[] message)
        {
            this.Message = message;
        }

        public byte[] Message
        {
            get;
            private set;
        }
    }
}
