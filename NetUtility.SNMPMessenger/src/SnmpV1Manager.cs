/*
 * Acts as an SNMP version 1 manager. Static methods build Get, GetNext and Set requests through
 * SnmpHelper, exchange them with an agent, and turn a reply into an SnmpResponse only when its
 * version and request ID match. Instance methods forward to those static methods with the stored
 * agent address, port, community and timeout. Incoming traps take a two-stage path: the static
 * constructor hooks MessageDispatcher once, the static handler decodes each version 1 trap and
 * raises the shared OnReceiveEveryTrap, and each live instance re-raises only traps whose sender
 * address text equals its AgentIP. Walk repeats GetNext until the reply leaves the root subtree,
 * and Dispose detaches an instance from the shared trap event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// Snmp版本1的管理实现
    /// </summary>
    public sealed class SnmpV1Manager : IDisposable
    {
        #region 静态成员
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static SnmpV1Manager()
        {
            // The static constructor runs once, on the first creation of an instance or the first
            // use of a static member. So the dispatcher hook is in place before any instance
            // subscribes to OnReceiveEveryTrap, and traps that arrive before then are not decoded
            // here.
            MessageDispatcher.OnReceiveTrap += MessageDispatcher_OnReceiveTrap;
        }

        /// <summary>
        /// 收到Trap事件
        /// </summary>
        public static event EventHandler<SnmpV1TrapArg> OnReceiveEveryTrap;
        #endregion

        #region 属性
        /// <summary>
        /// 获取或设置接收超时时间
        /// </summary>
        public int ReceiveTimeout { get; set; }

        /// <summary>
        /// 获取或设置代理的IP地址
        /// </summary>
        public string AgentIP { get; set; }

        /// <summary>
        /// 获取或设置代理的端口号
        /// </summary>
        public int AgentPort { get; set; }

        /// <summary>
        /// 获取或设置代理的Community
        /// </summary>
        public string AgentCommunity { get; set; }
        #endregion

        #region 事件

        /// <summary>
        /// 收到Trap事件
        /// </summary>
        public event EventHandler<SnmpV1TrapArg> OnReceiveTrap;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造SnmpV1Manager的实例
        /// </summary>
        /// <param name="agentIP">代理的IP地址</param>
        /// <param name="agentPort">代理的端口号</param>
        /// <param name="community">代理的Community</param>
        /// <param name="receiveTimeout">接收超时时间，默认3000毫秒</param>
        public SnmpV1Manager(string agentIP, int agentPort = 161, string community = "public", int receiveTimeout = 3000)
        {
            try
            {
                this.AgentIP = agentIP;
                this.AgentPort = agentPort;
                this.AgentCommunity = community;
                this.ReceiveTimeout = receiveTimeout;
                // Each instance adds its own handler to the static event, which keeps the instance
                // reachable and receiving traps until Dispose removes the handler. Two instances
                // for the same agent therefore give two independent trap feeds.
                OnReceiveEveryTrap += SnmpV1Manager_OnReceiveEveryTrap;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Send/Receive
        /// <summary>
        /// 接收到Trap后事件
        /// </summary>
        private void SnmpV1Manager_OnReceiveEveryTrap(object sender, SnmpV1TrapArg e)
        {
            // The match compares the text of the sender address, as IPAddress.ToString produces
            // it, with AgentIP, so AgentIP must be written in that same form. The sender port and
            // the trap's own agent-address field play no part in the match.
            if (e.SenderIP == this.AgentIP)
            {
                // The trap is raised with this instance as sender, so a subscriber shared by
                // several managers can tell which one matched.
                this.OnReceiveTrap.InvokeAsync(this, e);
            }
        }

        /// <summary>
        /// 消息分发器收到Trap后事件
        /// </summary>
        private static void MessageDispatcher_OnReceiveTrap(object sender, MessageDispatcherArg e)
        {
            // The dispatcher passes the remote endpoint as the sender. Anything that is not an
            // IPEndPoint is dropped without raising an event.
            IPEndPoint senderIPEndPoint = sender as IPEndPoint;
            if (senderIPEndPoint == null)
                return;
            //解码
            Asn1Sequence sequence = BERHelper.Decode(e.Message) as Asn1Sequence;
            // A message that does not decode to a top-level ASN.1 sequence cannot be an SNMP
            // message and is dropped.
            if (sequence == null)
                return;
            SnmpMessage snmpMessage = SnmpHelper.GetSnmpMessage(sequence);
            // Only messages carrying the version 1 constant continue. A null from GetSnmpMessage
            // or any other version ends the handler silently.
            if (snmpMessage != null && snmpMessage.Version == SnmpHelper.SnmpVersion1)
            {
                // A version 1 message whose PDU is not a trap, such as a response, is ignored
                // here.
                TrapV1PDU trapV1Pdu = snmpMessage.PDU as TrapV1PDU;
                if (trapV1Pdu == null)
                    return;
                SnmpV1TrapArg snmpV1Trap = new SnmpV1TrapArg();
                snmpV1Trap.SenderIP = senderIPEndPoint.Address.ToString();
                snmpV1Trap.SenderPort = senderIPEndPoint.Port;
                snmpV1Trap.Community = snmpMessage.Community.ToString();
                snmpV1Trap.Enterprise = trapV1Pdu.Enterprise.ToString();
                // The generic trap number is narrowed from long to int and then cast to
                // SnmpTrapType with no range check, so a number outside the enum's defined members
                // still becomes an SnmpTrapType value.
                snmpV1Trap.GenericTrap = (SnmpTrapType)(int)trapV1Pdu.GenericTrip.LongValue;
                snmpV1Trap.AgentAddr = trapV1Pdu.AgentAddr.ToString();
                snmpV1Trap.SpecificTrap = trapV1Pdu.SpecificTrap.LongValue;
                snmpV1Trap.TimeTicks = trapV1Pdu.TimeStamp.Value;
                snmpV1Trap.VariableBindings = SnmpHelper.BuildSnmpDictionary(trapV1Pdu.VariableBindings);
                // The event is raised with a null sender. Each instance handler then filters by
                // sender address.
                OnReceiveEveryTrap.InvokeAsync(null, snmpV1Trap);
            }
        }
        #endregion

        #region 静态方法

        #region Get
        /// <summary>
        /// 获取每个节点数据的值
        /// 按顺序进行拆分
        /// </summary>
        /// <param name="receiveCache"></param>
        /// <returns></returns>
        public static List<string> GetResult(byte[] receiveCache)
        {
            // Parsing is delegated to SnmpHelper.GetResult, exactly as GetResultRP does.
            return SnmpHelper.GetResult(receiveCache);
        }
        /// <summary>
        /// Gets the specified agent IP.
        /// </summary>
        /// <param name="agentIP">The agent IP.</param>
        /// <param name="agentPort">The agent port.</param>
        /// <param name="community">The community.</param>
        /// <param name="receiveTimeout">The receive timeout.</param>
        /// <param name="messageBytes">The message bytes.</param>
        /// <param name="oid">The oid.</param>
        /// <returns></returns>
        public static SnmpResponse Get(string agentIP, int agentPort, string community, int receiveTimeout, byte[] messageBytes, params string[] oid)
        {
            SnmpResponse response = null;
            // The reply is matched against the request inside the caller's bytes, which are sent.
            SnmpMessage snmpMessage = SnmpHelper.GetSnmpMessage(BERHelper.Decode(messageBytes) as Asn1Sequence);
            // The caller's encoded bytes are handed over along with the decoded message. A null
            // result means there was no usable reply, and the method returns null.
            SnmpMessage responseSnmpMessage = SnmpHelper.GetResponseMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout, snmpMessage, messageBytes);
            if (responseSnmpMessage == null)
                return null;
            // The reply is accepted only if it is version 1 and echoes the request ID; a mismatch
            // leaves response null, so null covers both a missing and a rejected reply. If
            // messageBytes does not hold a GetRequest PDU, the as-cast yields null and reading
            // RequestID throws.
            if (responseSnmpMessage.Version == SnmpHelper.SnmpVersion1 && (snmpMessage.PDU as GetRequestPDU).RequestID == (responseSnmpMessage.PDU as GetResponsePDU).RequestID)
            {
                response = SnmpHelper.BuildSnmpResponse(responseSnmpMessage.PDU as GetResponsePDU);
            }
            return response;
        }

        /// <summary>
        /// 获取指定Agent中指定Oid的数据
        /// </summary>
        /// <param name="agentIP">代理的IP地址</param>
        /// <param name="agentPort">代理的端口号</param>
        /// <param name="community">代理的Community</param>
        /// <param name="receiveTimeout">接收超时时间</param>
        /// <param name="oid">Object Identifier</param>
        /// <returns>SnmpResponse</returns>
        public static SnmpResponse Get(string agentIP, int agentPort, string community, int receiveTimeout,params string[] oid)
        {
            SnmpResponse response = null;
            // The OIDs become the bindings of a GetRequest PDU, which is then wrapped with the
            // version 1 constant and the community string.
            GetRequestPDU getRequestPdu = SnmpHelper.BuildGetPdu(oid);
            SnmpMessage snmpMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, getRequestPdu);
            SnmpMessage responseSnmpMessage = SnmpHelper.GetResponseMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout,snmpMessage);
            if (responseSnmpMessage == null)
                return null;
            // The same acceptance rule applies: the reply must be version 1 and carry the request
            // ID generated at build time. Otherwise the method returns null even though a reply
            // arrived.
            if (responseSnmpMessage.Version == SnmpHelper.SnmpVersion1 && (snmpMessage.PDU as GetRequestPDU).RequestID == (responseSnmpMessage.PDU as GetResponsePDU).RequestID)
            {
                response = SnmpHelper.BuildSnmpResponse(responseSnmpMessage.PDU as GetResponsePDU);
            }
            return response;
        }
        /// <summary>
        /// Gets the rp.
        /// </summary>
        /// <param name="agentIP">The agent IP.</param>
        /// <param name="agentPort">The agent port.</param>
        /// <param name="community">The community.</param>
        /// <param name="receiveTimeout">The receive timeout.</param>
        /// <param name="oid">The oid.</param>
        /// <returns></returns>
        public static byte[] GetRP(string agentIP, int agentPort, string community, int receiveTimeout, params string[] oid)
        {
            GetRequestPDU getRequestPdu = SnmpHelper.BuildGetPdu(oid);
            SnmpMessage snmpMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, getRequestPdu);
            // Returns the raw reply bytes from GetResponseMessageRP without decoding them or
            // checking the request ID. Callers can split them with GetResult or GetResultRP.
            return SnmpHelper.GetResponseMessageRP(IPAddress.Parse(agentIP), agentPort, receiveTimeout, snmpMessage);
        }

        /// <summary>
        /// 获取指定Agent中指定Oid的数据
        /// </summary>
        /// <param name="agentIP">代理的IP地址</param>
        /// <param name="agentPort">代理的端口号</param>
        /// <param name="community">代理的Community</param>
        /// <param name="receiveTimeout">接收超时时间</param>
        /// <param name="messageBytes">收到的数据</param>
        /// <param name="oid">Object Identifier</param>
        /// <returns>SnmpResponse</returns>
        public static SnmpResponse Get(string agentIP, int agentPort, string community, int receiveTimeout, out byte[] messageBytes, params string[] oid)
        {
            SnmpResponse response = null;
            GetRequestPDU getRequestPdu = SnmpHelper.BuildGetPdu(oid);
            SnmpMessage snmpMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, getRequestPdu);
            messageBytes = null;
            // The helper fills messageBytes through its own out parameter. Those bytes therefore
            // reach the caller even when this method returns null because the version or request
            // ID did not match.
            SnmpMessage responseSnmpMessage = SnmpHelper.GetResponseMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout, snmpMessage, out messageBytes);
            if (responseSnmpMessage == null)
                return null;
            if (responseSnmpMessage.Version == SnmpHelper.SnmpVersion1 && (snmpMessage.PDU as GetRequestPDU).RequestID == (responseSnmpMessage.PDU as GetResponsePDU).RequestID)
            {
                // BuildSnmpResponse receives the reply PDU as GetResponsePDU. This is the only
                // path in this overload that yields a non-null result.
                response = SnmpHelper.BuildSnmpResponse(responseSnmpMessage.PDU as GetResponsePDU);
            }
            return response;
        }

        /// <summary>
        /// 获取要发送的字节
        /// </summary>
        /// <param name="agentIP">代理的IP地址</param>
        /// <param name="agentPort">代理的端口号</param>
        /// <param name="community">代理的Community</param>
        /// <param name="receiveTimeout">接收超时时间</param>
        /// <param name="messageBytes"></param>
        /// <param name="oid"></param>
        public static void GetSendBytes(string agentIP, int agentPort, string community, int receiveTimeout, out byte[] messageBytes, params string[] oid)
        {
            GetRequestPDU getRequestPdu = SnmpHelper.BuildGetPdu(oid);
            SnmpMessage snmpMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, getRequestPdu);
            messageBytes = null;
            // The decoded reply is discarded, so only the bytes written to messageBytes reach the
            // caller.
            SnmpHelper.GetResponseMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout, snmpMessage, out messageBytes);
        }
        /// <summary>
        /// Gets the send bytes data.
        /// </summary>
        /// <param name="agentIP">The agent IP.</param>
        /// <param name="agentPort">The agent port.</param>
        /// <param name="community">The community.</param>
        /// <param name="receiveTimeout">The receive timeout.</param>
        /// <param name="messageBytes">The message bytes.</param>
        /// <param name="oid">The oid.</param>
        public static void GetSendBytesData(string agentIP, int agentPort, string community, int receiveTimeout, out byte[] messageBytes, params string[] oid)
        {
            GetRequestPDU getRequestPdu = SnmpHelper.BuildGetPdu(oid);
            SnmpMessage snmpMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, getRequestPdu);
            messageBytes = null;
            // Same shape as GetSendBytes, but the exchange goes through
            // SnmpHelper.GetSendByteMessage, and its out bytes are what the caller receives.
            SnmpHelper.GetSendByteMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout, snmpMessage, out messageBytes);
        }

        /// <summary>
        /// 发送消息：要发送的字节
        /// </summary>
        /// <param name="agentIP">代理的IP地址</param>
        /// <param name="agentPort">代理的端口号</param>
        /// <param name="community">代理的Community</param>
        /// <param name="receiveTimeout">接收超时时间</param>
        /// <param name="messageBytes">要发送的字节/参数</param>
        /// <param name="oid"></param>
        public static void GetToSendBytes(string agentIP, int agentPort, string community, int receiveTimeout, out byte[] messageBytes, params string[] oid)
        {
            GetRequestPDU getRequestPdu = SnmpHelper.BuildGetPdu(oid);
            SnmpMessage snmpMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, getRequestPdu);
            messageBytes = null;
            // Same shape again, routed through SnmpHelper.GetSendBytes. Any return value of that
            // call is not kept.
            SnmpHelper.GetSendBytes(IPAddress.Parse(agentIP), agentPort, receiveTimeout, snmpMessage, out messageBytes);
        }
        /// <summary>
        /// Gets the debug.
        /// </summary>
        /// <param name="agentIP">The agent IP.</param>
        /// <param name="agentPort">The agent port.</param>
        /// <param name="community">The community.</param>
        /// <param name="receiveTimeout">The receive timeout.</param>
        /// <param name="oid">The oid.</param>
        /// <returns></returns>
        public static string Get_Debug(string agentIP, int agentPort, string community, int receiveTimeout, params string[] oid)
        {
            GetRequestPDU getRequestPdu = SnmpHelper.BuildGetPdu(oid);
            SnmpMessage snmpMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, getRequestPdu);
            // EncodeRequestMessage receives the agent endpoint, the timeout and the built message,
            // and its byte array is what gets rendered below.
            var receiveByte = SnmpHelper.EncodeRequestMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout, snmpMessage);
            string data = string.Empty;
            for (int i = 0; i < receiveByte.Length; i++)
            {
                // The bytes are joined as decimal numbers separated by single spaces; for example,
                // bytes {48, 38, 2} become "48 38 2". This is the text form ParseDecimalBytes
                // reads back.
                data += i == 0 ? receiveByte[i].ToString() : " " + receiveByte[i].ToString();
            }
            return data;
        }
        /// <summary>
        /// Gets the debug get.
        /// </summary>
        /// <param name="agentIP">The agent IP.</param>
        /// <param name="agentPort">The agent port.</param>
        /// <param name="community">The community.</param>
        /// <param name="receiveTimeout">The receive timeout.</param>
        /// <param name="toSend">The to send.</param>
        /// <param name="convertBytes">The convert bytes.</param>
        /// <param name="oid">The oid.</param>
        /// <returns></returns>
        public static SnmpResponse Get_DebugGet(string agentIP, int agentPort, string community, int receiveTimeout, string toSend, byte[] convertBytes, params string[] oid)
        {
            GetRequestPDU getRequestPdu = SnmpHelper.BuildGetPdu(oid);
            SnmpMessage snmpMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, getRequestPdu);

            // The reply is decoded from convertBytes together with a freshly built request.
            var responseSnmpMessage = SnmpHelper.DecodeResponseMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout, snmpMessage, convertBytes);
            if (responseSnmpMessage == null)
                return null;
            // Unlike Get, no version or request-ID check is made here, so any decodable reply
            // produces a response.
            return SnmpHelper.BuildSnmpResponse(responseSnmpMessage.PDU as GetResponsePDU);
        }
        /// <summary>
        /// Gets the debug01.
        /// </summary>
        /// <param name="agentIP">The agent IP.</param>
        /// <param name="agentPort">The agent port.</param>
        /// <param name="community">The community.</param>
        /// <param name="receiveTimeout">The receive timeout.</param>
        /// <param name="toSend">The to send.</param>
        /// <param name="oid">The oid.</param>
        /// <returns></returns>
        public static SnmpResponse Get_Debug01(string agentIP, int agentPort, string community, int receiveTimeout, string toSend, params string[] oid)
        {
            SnmpResponse response = null;
            GetRequestPDU getRequestPdu = SnmpHelper.BuildGetPdu(oid);
            SnmpMessage snmpMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, getRequestPdu);

            // toSend must be space-separated decimal byte text. Any token ParseDecimalBytes cannot
            // read makes toSendBytes null.
            byte[] toSendBytes = ParseDecimalBytes(toSend);
            // The request bytes go through a parse-to-text-and-back round trip before the second
            // exchange, so convertBytes carries the same trimming that ParseDecimalBytes applies.
            toSendBytes = SnmpHelper.GetRawResponse(IPAddress.Parse(agentIP), agentPort, receiveTimeout, snmpMessage, toSendBytes);

            toSend = string.Empty;
            for (int i = 0; i < toSendBytes.Length; i++)
            {
                toSend += i == 0 ? toSendBytes[i].ToString() : " " + toSendBytes[i].ToString();
            }
            // The rebuilt text is parsed again, so the trimming at a double zero described in
            // ParseDecimalBytes also applies to the bytes returned by GetRawResponse.
            byte[] convertBytes = ParseDecimalBytes(toSend);

            var responseSnmpMessage = SnmpHelper.DecodeResponseMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout, snmpMessage, convertBytes);
            if (responseSnmpMessage == null)
                return null;
            // The acceptance rule is the same as in Get: the reply must be version 1 and match the
            // request ID of the message built at the start of this method.
            if (responseSnmpMessage.Version == SnmpHelper.SnmpVersion1 && (snmpMessage.PDU as GetRequestPDU).RequestID == (responseSnmpMessage.PDU as GetResponsePDU).RequestID)
            {
                response = SnmpHelper.BuildSnmpResponse(responseSnmpMessage.PDU as GetResponsePDU);
            }
            return response;
        }

        /// <summary>
        /// 转换为正常字节
        /// </summary>
        private static byte[] ParseDecimalBytes(string value)
        {
            // The split is on single spaces only. Two adjacent spaces, or an empty input string,
            // give an empty token that Convert.ToByte rejects, and the call then returns null.
            string[] values = value.Split(' ');
            var runBytesValue = new List<byte>();
            try
            {
                // zeroCount counts consecutive "0" tokens and resets on any other token.
                int zeroCount = 0;
                foreach (string token in values)
                {
                    if (token == "0")
                    {
                        zeroCount++;
                        // On the second zero in a row, the first zero, already added, is removed
                        // and parsing stops. For example, "48 5 0 0 7" yields {48, 5} and the
                        // trailing 7 is dropped, while a lone zero is kept: "1 0 2" yields {1, 0,
                        // 2}.
                        if (zeroCount == 2)
                        {
                            runBytesValue.RemoveAt(runBytesValue.Count - 1);
                            break;
                        }
                    }
                    else
                        zeroCount = 0;
                    // Convert.ToByte throws for non-numeric text or values outside 0 to 255. The
                    // catch below turns any such failure into a null result rather than a partial
                    // array.
                    runBytesValue.Add(Convert.ToByte(token));
                }
                return runBytesValue.ToArray();
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region GetNext
        /// <summary>
        /// 获取指定Agent的下一个节点的数据
        /// </summary>
        /// <param name="agentIP">代理的IP地址</param>
        /// <param name="agentPort">代理的端口号</param>
        /// <param name="community">代理的Community</param>
        /// <param name="receiveTimeout">接收超时时间</param>
        /// <param name="oid">Object Identifier</param>
        /// <returns>SnmpResponse</returns>
        public static SnmpResponse GetNext(string agentIP, int agentPort, string community, int receiveTimeout,params string[] oid)
        {
            SnmpResponse response = null;
            // Same flow as the OID-based Get, but with a GetNext PDU, so the agent answers with
            // the binding that follows each given OID.
            GetNextRequestPDU getNextRequestPdu = SnmpHelper.BuildGetNextPdu(oid);
            SnmpMessage snmpMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, getNextRequestPdu);
            SnmpMessage responseSnmpMessage = SnmpHelper.GetResponseMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout,snmpMessage);
            if (responseSnmpMessage == null)
                return null;
            // The request PDU is read back as GetNextRequestPDU to compare its ID with the
            // reply's.
            if (responseSnmpMessage.Version == SnmpHelper.SnmpVersion1 && (snmpMessage.PDU as GetNextRequestPDU).RequestID == (responseSnmpMessage.PDU as GetResponsePDU).RequestID)
            {
                response = SnmpHelper.BuildSnmpResponse(responseSnmpMessage.PDU as GetResponsePDU);
            }
            return response;
        }

        /// <summary>
        /// 获取指定Agent的下一个节点的数据
        /// </summary>
        /// <param name="agentIP">代理的IP地址</param>
        /// <param name="agentPort">代理的端口号</param>
        /// <param name="community">代理的Community</param>
        /// <param name="receiveTimeout">接收超时时间</param>
        /// <param name="receiveCache">收到的数据</param>
        /// <param name="oid">Object Identifier</param>
        /// <returns>SnmpResponse</returns>
        public static SnmpResponse GetNextRP01(string agentIP, int agentPort, string community, int receiveTimeout, string[] oid, out byte[] receiveCache)
        {
            SnmpResponse response = null;
            GetNextRequestPDU getNextRequestPdu = SnmpHelper.BuildGetNextPdu(oid);
            SnmpMessage snmpMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, getNextRequestPdu);
            // The raw reply bytes come back through receiveCache alongside the decoded message.
            // They are set by the helper even when the ID check below rejects the reply.
            SnmpMessage responseSnmpMessage = SnmpHelper.GetResponseMessageRP(IPAddress.Parse(agentIP), agentPort, receiveTimeout, snmpMessage, out receiveCache);
            if (responseSnmpMessage == null)
                return null;
            if (responseSnmpMessage.Version == SnmpHelper.SnmpVersion1 && (snmpMessage.PDU as GetNextRequestPDU).RequestID == (responseSnmpMessage.PDU as GetResponsePDU).RequestID)
            {
                response = SnmpHelper.BuildSnmpResponse(responseSnmpMessage.PDU as GetResponsePDU);
            }
            return response;
        }

        /// <summary>
        /// 获取指定Agent的下一个节点的数据
        /// </summary>
        /// <param name="receiveCache">收到的数据</param>
        /// <returns>SnmpResponse</returns>
        public static SnmpResponse GetNextRP02(byte[] receiveCache)
        {
            SnmpResponse response = null;
            // The direct cast throws InvalidCastException when the bytes decode to something other
            // than a sequence, whereas the other methods use as-casts and return early on null.
            SnmpMessage responseSnmpMessage = SnmpHelper.GetSnmpMessage((Asn1Sequence)BERHelper.Decode(receiveCache));
            if (responseSnmpMessage == null)
                return null;
            // There is no version or request-ID check, since no request exists to compare with. A
            // PDU that is not a GetResponsePDU reaches BuildSnmpResponse as null.
            response = SnmpHelper.BuildSnmpResponse(responseSnmpMessage.PDU as GetResponsePDU);
            return response;
        }

        /// <summary>
        /// 获取指定Agent的下一个节点的数据
        /// </summary>
        /// <param name="agentIP">代理的IP地址</param>
        /// <param name="agentPort">代理的端口号</param>
        /// <param name="community">代理的Community</param>
        /// <param name="receiveTimeout">接收超时时间</param>
        /// <param name="oid">Object Identifier</param>
        /// <returns>SnmpResponse</returns>
        public static List<string> GetNextRP(string agentIP, int agentPort, string community, int receiveTimeout, params string[] oid)
        {
            GetNextRequestPDU getNextRequestPdu = SnmpHelper.BuildGetNextPdu(oid);
            SnmpMessage snmpMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, getNextRequestPdu);
            // The raw reply bytes go straight to GetResult, which splits them into node value
            // strings instead of building an SnmpResponse.
            return SnmpHelper.GetResult(SnmpHelper.GetResponseMessageRP(IPAddress.Parse(agentIP), agentPort, receiveTimeout, snmpMessage));
        }

        /// <summary>
        /// 获取指定Agent的下一个节点的数据
        /// 按顺序进行拆分
        /// </summary>
        /// <param name="receiveCache"></param>
        /// <returns></returns>
        public static List<string> GetResultRP(byte[] receiveCache)
        {
            return SnmpHelper.GetResult(receiveCache);
        }

        /// <summary>
        /// 得到发送的byte[]
        /// </summary>
        /// <param name="agentIP">代理的IP地址</param>
        /// <param name="agentPort">代理的端口号</param>
        /// <param name="community">代理的Community</param>
        /// <param name="receiveTimeout">接收超时时间</param>
        /// <param name="oid">Object Identifier</param>
        /// <returns>SnmpResponse</returns>
        public static byte[] GetMessageToSend(string agentIP, int agentPort, string community, int receiveTimeout, params string[] oid)
        {
            GetNextRequestPDU getNextRequestPdu = SnmpHelper.BuildGetNextPdu(oid);
            SnmpMessage message = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, getNextRequestPdu);
            // Only encodes the GetNext message and sends nothing. The resulting bytes are the kind
            // GetResponseMessage below expects as messageBytes.
            return BERHelper.Encode(message);
        }

        /// <summary>
        /// 通过接收到的处理后的byte/oid获取指定Agent的下一个节点的数据
        /// </summary>
        /// <param name="agentIP">代理的IP地址</param>
        /// <param name="agentPort">代理的端口号</param>
        /// <param name="community">代理的Community</param>
        /// <param name="receiveTimeout">接收超时时间</param>
        /// <param name="messageBytes"></param>
        /// <param name="oid">Object Identifier</param>
        /// <returns></returns>
        public static SnmpResponse GetResponseMessage(string agentIP, int agentPort, string community, int receiveTimeout, byte[] messageBytes, params string[] oid)
        {
            SnmpResponse response = null;
            // The request is read back from the bytes passed in, so the ID check below matches the
            // reply to those bytes.
            SnmpMessage snmpMessage = SnmpHelper.GetSnmpMessage(BERHelper.Decode(messageBytes) as Asn1Sequence);
            // The caller's bytes are sent as given through GetResponseMessageWithBytes, so the
            // request ID in them is the one the reply must echo.
            SnmpMessage responseSnmpMessage = SnmpHelper.GetResponseMessageWithBytes(IPAddress.Parse(agentIP), agentPort, receiveTimeout, messageBytes);
            if (responseSnmpMessage == null)
                return null;
            // The decoded request must be a GetNext PDU. Bytes of a Get request make the as-cast
            // null, and reading RequestID then throws.
            if (responseSnmpMessage.Version == SnmpHelper.SnmpVersion1 && (snmpMessage.PDU as GetNextRequestPDU).RequestID == (responseSnmpMessage.PDU as GetResponsePDU).RequestID)
            {
                response = SnmpHelper.BuildSnmpResponse(responseSnmpMessage.PDU as GetResponsePDU);
            }
            return response;
        }
        #endregion

        #endregion

        #region 实例方法

        #region Get
        /// <summary>
        /// 获取Agent中指定Oid的数据
        /// </summary>
        /// <param name="oid">Object Identifier</param>
        /// <returns>SnmpResponse</returns>
        public SnmpResponse Get(params string[] oid)
        {
            // Forwards to the static Get with this instance's agent settings, so a change to
            // AgentIP or the timeout takes effect on the next call.
            return SnmpV1Manager.Get(this.AgentIP, this.AgentPort, this.AgentCommunity, this.ReceiveTimeout, oid);
        }
        #endregion

        #region GetNext
        /// <summary>
        /// 获取Agent的下一个节点的数据
        /// </summary>
        /// <param name="oid">Object Identifier</param>
        /// <returns>SnmpResponse</returns>
        public SnmpResponse GetNext(params string[] oid)
        {
            return SnmpV1Manager.GetNext(this.AgentIP, this.AgentPort, this.AgentCommunity, this.ReceiveTimeout, oid);
        }

        /// <summary>
        /// 获取Agent的下一个节点的数据
        /// </summary>
        /// <param name="oid">Object Identifier</param>
        /// <returns>SnmpResponse</returns>
        public SnmpResponse GetNextRP(params string[] oid)
        {
            // Calls GetNext, so it returns a decoded SnmpResponse, not the string list that the
            // static GetNextRP returns.
            return SnmpV1Manager.GetNext(this.AgentIP, this.AgentPort, this.AgentCommunity, this.ReceiveTimeout, oid);
        }
        #endregion

        #region Walk
        /// <summary>
        /// 获取指定Agent中一个树节点下所有树节点的数据
        /// </summary>
        /// <param name="agentIP">代理的IP地址</param>
        /// <param name="agentPort">代理的端口号</param>
        /// <param name="community">代理的Community</param>
        /// <param name="receiveTimeout">接收超时时间</param>
        /// <param name="rootOid">Object Identifier</param>
        /// <returns>SnmpResponse</returns>
        public static SnmpDictionary Walk(string agentIP, int agentPort, string community, int receiveTimeout,string rootOid)
        {
            SnmpDictionary value = new SnmpDictionary();
            // oid starts at the root and moves on to the OID each reply returns, so every request
            // asks for the successor of the last node seen.
            string oid = rootOid;
            while (!string.IsNullOrEmpty(oid))
            {
                // A single OID is passed through the params array, so each step fetches one
                // binding.
                SnmpResponse mib = SnmpV1Manager.GetNext(agentIP, agentPort, community, receiveTimeout, oid);
                // The walk ends on no reply, an error status, an empty binding list, or a first
                // OID outside the root; the prefix ends with a dot, so root "1.3.6.1.2.1.1" does
                // not match "1.3.6.1.2.1.10".
                if (mib != null && mib.ErrorStatus == (long)SnmpHelper.NoError.LongValue && mib.VariableBindings.Count > 0 &&
                    mib.VariableBindings.Oids[0].StartsWith(rootOid + "."))
                {
                    bool hasNext = true;
                    // Any EndOfMibView among the returned values ends the walk, and that reply is
                    // not stored.
                    foreach (var item in mib.VariableBindings.Values)
                    {
                        if (item.ValueType == SnmpValueType.EndOfMibView)
                        {
                            hasNext = false;
                            break;
                        }
                    }
                    if (hasNext)
                    {
                        oid = mib.VariableBindings.Oids[0];
                        // Only the first binding of each reply is stored. AddOrUpdate makes a
                        // repeated OID overwrite its earlier value instead of failing.
                        value.AddOrUpdate(oid, mib.VariableBindings.Values[0]);
                    }
                    else
                    {
                        oid = null;
                    }
                }
                else
                {
                    oid = null;
                }
            }
            // The dictionary is empty when the first reply is missing, carries an error, or
            // already lies outside the root.
            return value;
        }

        /// <summary>
        /// 获取指定Agent中一个树节点下所有树节点的数据
        /// </summary>
        /// <param name="rootOid">Object Identifier</param>
        /// <returns>SnmpResponse</returns>
        public SnmpDictionary Walk(string rootOid)
        {
            return SnmpV1Manager.Walk(this.AgentIP, this.AgentPort, this.AgentCommunity, this.ReceiveTimeout, rootOid);
        }
        #endregion

        #region Set
        /// <summary>
        /// 设置指定Agent中指定Oid的数据
        /// </summary>
        /// <param name="agentIP">代理的IP地址</param>
        /// <param name="agentPort">代理的端口号</param>
        /// <param name="community">代理的Community</param>
        /// <param name="receiveTimeout">接收超时时间</param>
        /// <param name="variableBindings">Varialbe-Bindings</param>
        /// <returns>Snmp响应</returns>
        public static SnmpResponse Set(string agentIP, int agentPort, string community, int receiveTimeout,SnmpParameters variableBindings)
        {
            SnmpResponse response = null;
            // The caller's bindings, OIDs with the values to write, become a SetRequest PDU.
            SetRequestPDU setRequestPdu = SnmpHelper.BuildSetPdu( variableBindings);
            SnmpMessage snmpMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion1, community, setRequestPdu);
            SnmpMessage responseSnmpMessage = SnmpHelper.GetResponseMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout,snmpMessage);
            if (responseSnmpMessage == null)
                return null;
            // The direct casts throw InvalidCastException if the reply PDU is not a
            // GetResponsePDU, instead of yielding null as the as-casts in Get do.
            if (responseSnmpMessage.Version == SnmpHelper.SnmpVersion1 && ((SetRequestPDU)snmpMessage.PDU).RequestID == ((GetResponsePDU)responseSnmpMessage.PDU).RequestID)
            {
                response = SnmpHelper.BuildSnmpResponse(responseSnmpMessage.PDU as GetResponsePDU);
            }
            return response;
        }

        /// <summary>
        /// 设置指定Agent中指定Oid的数据
        /// </summary>
        /// <param name="variableBindings">Varialbe-Bindings</param>
        /// <returns>Snmp响应</returns>
        public SnmpResponse Set(SnmpParameters variableBindings)
        {
            // Forwards to the static Set with this instance's agent settings.
            return SnmpV1Manager.Set(this.AgentIP, this.AgentPort, this.AgentCommunity, this.ReceiveTimeout, variableBindings);
        }
        #endregion

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Only this instance's handler is removed. The static dispatcher hook stays in place
            // for the rest of the process.
            OnReceiveEveryTrap -= SnmpV1Manager_OnReceiveEveryTrap;
        }
        #endregion
    }
}
