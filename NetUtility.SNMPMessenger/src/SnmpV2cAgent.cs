/*
 * Serves the agent side of SNMP v2c. The static constructor attaches a handler to
 * MessageDispatcher that decodes each incoming version 2 message and, for Set, Get, GetNext and
 * GetBulk PDUs, raises OnReceiveRequest with the sender's address, port, community, request ID and
 * bindings. Subscribers answer through SendResponse or SendReport, which build the PDU with
 * SnmpHelper, BER-encode it and hand it to the dispatcher for the given endpoint. SendTrap instead
 * encodes a v2 trap and broadcasts it on the given port.
 */
using System;
using System.Net;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// v2c的代理端实现
    /// </summary>
    public static class SnmpV2cAgent
    {
        #region 静态成员及构造函数
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static SnmpV2cAgent()
        {
            // The hook is set up on the first access to any member of this static class, typically
            // when a subscriber attaches to OnReceiveRequest. Requests that arrive before then are
            // not raised here.
            MessageDispatcher.OnReceiveRequest += MessageDispatcher_OnReceiveRequest;
        }

        /// <summary>
        /// Snmp服务端接收到客户端请求时事件
        /// </summary>
        public static event EventHandler<SnmpV2RequestArg> OnReceiveRequest;
        #endregion

        #region Receive
        /// <summary>
        /// 消息分发器收到请求后事件
        /// </summary>
        private static void MessageDispatcher_OnReceiveRequest(object sender, MessageDispatcherArg e)
        {
            // The dispatcher supplies the remote endpoint as the sender. Without it the request
            // could not be answered, so it is dropped.
            IPEndPoint senderIPEndPoint = sender as IPEndPoint;
            if (senderIPEndPoint == null)
                return;
            //解码
            Asn1Sequence sequence = BERHelper.Decode(e.Message) as Asn1Sequence;
            if (sequence == null)
                return;
            SnmpMessage snmpMessage = SnmpHelper.GetSnmpMessage(sequence);
            // Only messages carrying the SnmpVersion2 constant are handled. Version 1 requests
            // pass through this handler without an event.
            if (snmpMessage != null && snmpMessage.Version == SnmpHelper.SnmpVersion2)
            {
                // isRequest stays true only when the PDU matches one of the four request types
                // below.
                bool isRequest = true;
                SnmpV2RequestArg snmpV2Request = new SnmpV2RequestArg();
                snmpV2Request.SenderIP = senderIPEndPoint.Address.ToString();
                snmpV2Request.SenderPort = senderIPEndPoint.Port;
                snmpV2Request.Community = snmpMessage.Community.ToString();
                PDUBase pdu = snmpMessage.PDU;

                if (pdu is SetRequestPDU)
                {
                    SetRequestPDU setRequestPdu = pdu as SetRequestPDU;
                    snmpV2Request.RequestID = setRequestPdu.RequestID.LongValue;
                    // For Set, Get and GetNext, the error-status and error-index slots are copied
                    // into NonRepeaters and MaxRepetitions. GetBulk places its two counters in
                    // those same positions, so one argument type carries both kinds.
                    snmpV2Request.NonRepeaters = setRequestPdu.ErrorStatus.LongValue;
                    snmpV2Request.MaxRepetitions = setRequestPdu.ErrorIndex.LongValue;
                    snmpV2Request.VariableBindings = SnmpHelper.BuildSnmpDictionary(setRequestPdu.VariableBindings);
                    snmpV2Request.RequestType = SnmpV2RequestType.Set;
                }
                else if (pdu is GetRequestPDU)
                {
                    GetRequestPDU getRequestPdu = pdu as GetRequestPDU;
                    snmpV2Request.RequestID = getRequestPdu.RequestID.LongValue;
                    snmpV2Request.NonRepeaters = getRequestPdu.ErrorStatus.LongValue;
                    snmpV2Request.MaxRepetitions = getRequestPdu.ErrorIndex.LongValue;
                    snmpV2Request.VariableBindings = SnmpHelper.BuildSnmpDictionary(getRequestPdu.VariableBindings);
                    snmpV2Request.RequestType = SnmpV2RequestType.Get;
                }
                else if (pdu is GetNextRequestPDU)
                {
                    GetNextRequestPDU getNextRequestPdu = pdu as GetNextRequestPDU;
                    snmpV2Request.RequestID = getNextRequestPdu.RequestID.LongValue;
                    snmpV2Request.NonRepeaters = getNextRequestPdu.ErrorStatus.LongValue;
                    snmpV2Request.MaxRepetitions = getNextRequestPdu.ErrorIndex.LongValue;
                    snmpV2Request.VariableBindings = SnmpHelper.BuildSnmpDictionary(getNextRequestPdu.VariableBindings);
                    snmpV2Request.RequestType = SnmpV2RequestType.GetNext;
                }
                else if (pdu is GetBulkRequestPDU)
                {
                    GetBulkRequestPDU getBulkRequestPdu = pdu as GetBulkRequestPDU;
                    snmpV2Request.RequestID = getBulkRequestPdu.RequestID.LongValue;
                    // GetBulk reads its dedicated NonRepeaters and MaxRepetitions fields rather
                    // than the error slots.
                    snmpV2Request.NonRepeaters = getBulkRequestPdu.NonRepeaters.LongValue;
                    snmpV2Request.MaxRepetitions = getBulkRequestPdu.MaxRepetitions.LongValue;
                    snmpV2Request.VariableBindings = SnmpHelper.BuildSnmpDictionary(getBulkRequestPdu.VariableBindings);
                    snmpV2Request.RequestType = SnmpV2RequestType.GetBulk;
                }
                else
                {
                    // Any other PDU type, such as a response or a trap, raises no event.
                    isRequest = false;
                }
                if (isRequest)
                {
                    // The event is raised with a null sender. The origin is in SenderIP and
                    // SenderPort, which a responder passes back to SendResponse together with
                    // RequestID.
                    OnReceiveRequest.InvokeSafe(null, snmpV2Request);
                }
            }
        }
        #endregion

        #region Send

        #region 发送Report
        /// <summary>
        /// 通过接收者的IP地址和端口发送v2c的Report
        /// </summary>
        /// <param name="receiverIP">接收者的IP地址</param>
        /// <param name="receiverPort">接收者端口</param>
        /// <param name="requestID">请求的Id</param>
        /// <param name="errorStatus">非零则表示发生错误</param>
        /// <param name="errorIndex">出错的Varialbe-Binding的偏移值，如果不为零</param>
        /// <param name="community">Report的Community</param>
        /// <param name="variableBindings">Varialbe-Bindings</param>
        public static void SendReport(string receiverIP, int receiverPort, long requestID, long errorStatus, long errorIndex, string community, SnmpParameters variableBindings)
        {
            ReportPDU reportPdu = SnmpHelper.BuildReportPdu(requestID, errorStatus, errorIndex, variableBindings);
            // The report is wrapped with the version 2 constant and the given community, then
            // BER-encoded.
            byte[] data = BERHelper.Encode(SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion2, community, reportPdu));
            // IPAddress.Parse throws FormatException for text that is not an IP address, before
            // anything is sent.
            IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Parse(receiverIP), receiverPort);
            // The report goes out through the same dispatcher SendResponse path as an ordinary
            // response.
            MessageDispatcher.SendResponse(data, iPEndPoint);
        }
        #endregion

        #region 发送Response
        /// <summary>
        /// 通过管理端的IP地址和端口发送v2c的Response
        /// </summary>
        /// <param name="managerIP">管理端的IP地址</param>
        /// <param name="managerPort">管理端端口</param>
        /// <param name="requestId">请求的Id</param>
        /// <param name="errorStatus">非零则表示发生错误</param>
        /// <param name="errorIndex">出错的Varialbe-Binding的偏移值，如果不为零</param>
        /// <param name="community">Response的Community</param>
        /// <param name="variableBindings">Varialbe-Bindings</param>
        public static void SendResponse(string managerIP, int managerPort, long requestId, long errorStatus, long errorIndex, string community, SnmpParameters variableBindings)
        {
            // The caller's request ID should be the one taken from the request event, so the
            // manager can match this reply to its request.
            GetResponsePDU responsePdu = SnmpHelper.BuildResponsePdu(requestId, errorStatus, errorIndex, variableBindings);
            byte[] data = BERHelper.Encode(SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion2, community, responsePdu));
            IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Parse(managerIP), managerPort);
            // The data is sent to the given manager endpoint through the dispatcher's response
            // path.
            MessageDispatcher.SendResponse(data, iPEndPoint);
        }
        #endregion

        #region 发送Trap
        /// <summary>
        /// 通过广播发送v2c的Trap
        /// </summary>
        /// <param name="trapPort">广播端口</param>
        /// <param name="snmpTrapOid">自定义Trap的Oid</param>
        /// <param name="timeStamp">Trap发送的时间戳</param>
        /// <param name="community">Trap的Community</param>
        /// <param name="variableBindings">Varialbe-Bindings</param>
        public static void SendTrap(int trapPort, string snmpTrapOid, long timeStamp, string community, SnmpParameters variableBindings)
        {
            TrapV2PDU trapPdu = SnmpHelper.BuildV2Trap(snmpTrapOid, timeStamp, variableBindings);
            // The message is assembled inline from the same three parts that BuildSnmpMessage
            // takes: community, version 2 constant and PDU.
            byte[] data = BERHelper.Encode(new SnmpMessage { Community = new Asn1OctetString(community), Version = SnmpHelper.SnmpVersion2, PDU = trapPdu });
            // The destination is IPAddress.Broadcast, so the trap goes to the local network on
            // trapPort rather than to a single manager.
            IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Broadcast, trapPort);
            // The trap uses the dispatcher's SendMessage rather than SendResponse.
            MessageDispatcher.SendMessage(data, iPEndPoint);
        }
        #endregion

        #endregion
    }
}
