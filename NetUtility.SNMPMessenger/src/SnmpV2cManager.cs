using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// SNMP v2c Messenger. get, getnext, set, inform, trap(eventhandler) 등 SNMP 기능을 제공 합니다.
    /// </summary>
    public sealed class SnmpV2cManager : IDisposable
    {
        /// <summary>
        /// 타임아웃 (기본 3초)
        /// </summary>
        public int ReceiveTimeout { get; set; }
        /// <summary>
        /// Agent IP (IPv6 IPv4. Domain. 모두 허용)
        /// </summary>
        public string AgentIP { get; set; }
        /// <summary>
        /// AgentPort (기본 161)
        /// </summary>
        public int AgentPort { get; set; }
        /// <summary>
        /// Community string. 중제성 인증을 사용합니다. Agent와 일치하여야 합니다. (기본 Public)
        /// </summary>
        public string AgentCommunity { get; set; }
        /// <summary>
        /// The static constructor wires the receive handlers once per process, before any instance
        /// exists. Every SnmpV2cManager therefore shares one trap and inform pipeline, fed by
        /// MessageDispatcher.
        /// </summary>
        static SnmpV2cManager()
        {
            MessageDispatcher.OnReceiveTrap += MessageDispatcher_OnReceiveTrap;
            MessageDispatcher.OnReceiveRequest += MessageDispatcher_OnReceiveRequest;
        }

        /// <summary>
        /// Handles Inform-Request PDUs arriving at the dispatcher. Messages that fail to decode,
        /// are not version 2c, or carry another PDU type are dropped without raising anything.
        /// </summary>
        private static void MessageDispatcher_OnReceiveRequest(object sender, MessageDispatcherArg e)
        {
            IPEndPoint ipEnd = sender as IPEndPoint;
            byte[] msgData = e.Message;
            SnmpMessage message = SnmpHelper.GetSnmpMessage(BERHelper.Decode(msgData) as Asn1Sequence);
            if (message != null && message.Version == SnmpHelper.SnmpVersion2)
            {
                if (message.PDU is InformRequestPDU)
                {

                    InformRequestPDU trapPDU = (InformRequestPDU)message.PDU;
                    SnmpV2InformArg informArg = new SnmpV2InformArg();
                    informArg.RequestID = trapPDU.RequestID.LongValue;
                    // ipEnd comes from the dispatcher's sender. SenderIP and SenderPort are where
                    // a reply to this inform has to go through InformResponse.
                    informArg.SenderIP = ipEnd.Address.ToString();
                    informArg.SenderPort = ipEnd.Port;
                    informArg.Community = message.Community.ToString();
                    informArg.ErrorIndex = trapPDU.ErrorIndex.LongValue;
                    informArg.ErrorStatus = trapPDU.ErrorStatus.LongValue;
                    // sysUpTime.0 and snmpTrapOID.0 are lifted into dedicated fields. If either
                    // binding is absent, the matching field keeps its default value.
                    Asn1Sequence uptime = trapPDU.VariableBindings.FirstOrDefault(m => (Asn1ObjectIdentifier)m[0] == SnmpHelper.TrapSysUpTimeOid);
                    if (uptime != null)
                    {
                        informArg.SysUpTime = ((SnmpTimeTicks)uptime[1]).Value;
                    }
                    Asn1Sequence trapType = trapPDU.VariableBindings.FirstOrDefault(m => (Asn1ObjectIdentifier)m[0] == SnmpHelper.TrapTypeOid);
                    if (trapType != null)
                    {
                        Asn1ObjectIdentifier oidtrap = (Asn1ObjectIdentifier)trapType[1];
                        informArg.SnmpTrapOid = oidtrap.ToString();
                    }
                    List<Asn1Sequence> bindings = new List<Asn1Sequence>(trapPDU.VariableBindings);
                    // Both standard bindings are removed so that VariableBindings holds only the
                    // payload objects. Every occurrence is removed, not just the first.
                    bindings.RemoveAll(s => (Asn1ObjectIdentifier)s[0] == SnmpHelper.TrapSysUpTimeOid || (Asn1ObjectIdentifier)s[0] == SnmpHelper.TrapTypeOid);
                    informArg.VariableBindings = SnmpHelper.BuildSnmpDictionary(bindings);
                    // Inform handlers are invoked through InvokeSafe, while traps go through
                    // InvokeAsync. RequestID, ErrorStatus and ErrorIndex are carried so the
                    // handler can answer with InformResponse.
                    EventHelper.InvokeSafe(OnReceiveInform, null, informArg);
                }
            }
        }

        /// <summary>
        /// Handles Trap-v2 PDUs. It applies the same decoding, version check and binding extraction
        /// as the inform handler, and then raises the static event seen by every manager.
        /// </summary>
        private static void MessageDispatcher_OnReceiveTrap(object sender, MessageDispatcherArg e)
        {
            IPEndPoint ipEnd = sender as IPEndPoint;
            byte[] msgData = e.Message;
            SnmpMessage message = SnmpHelper.GetSnmpMessage(BERHelper.Decode(msgData) as Asn1Sequence);
            if (message != null && message.Version == SnmpHelper.SnmpVersion2)
            {
                if (message.PDU is TrapV2PDU)
                {
                    TrapV2PDU trapPDU = (TrapV2PDU)message.PDU;
                    SnmpV2TrapArg trapArg = new SnmpV2TrapArg();
                    trapArg.SenderIP = ipEnd.Address.ToString();
                    trapArg.SenderPort = ipEnd.Port;
                    trapArg.Community = message.Community.ToString();
                    trapArg.RequestID = trapPDU.RequestID.LongValue;
                    trapArg.ErrorStatus = trapPDU.ErrorStatus.LongValue;
                    trapArg.ErrorIndex = trapPDU.ErrorIndex.LongValue;
                    Asn1Sequence uptime = trapPDU.VariableBindings.FirstOrDefault(m => (Asn1ObjectIdentifier)m[0] == SnmpHelper.TrapSysUpTimeOid);
                    if (uptime != null)
                    {
                        trapArg.SysUpTime = ((SnmpTimeTicks)uptime[1]).Value;
                    }
                    Asn1Sequence trapType = trapPDU.VariableBindings.FirstOrDefault(m => (Asn1ObjectIdentifier)m[0] == SnmpHelper.TrapTypeOid);
                    if (trapType != null)
                    {
                        Asn1ObjectIdentifier oidtrap = (Asn1ObjectIdentifier)trapType[1];
                        trapArg.SnmpTrapOid = oidtrap.ToString();
                    }
                    List<Asn1Sequence> bindings = new List<Asn1Sequence>(trapPDU.VariableBindings);
                    bindings.RemoveAll(s => (Asn1ObjectIdentifier)s[0] == SnmpHelper.TrapSysUpTimeOid || (Asn1ObjectIdentifier)s[0] == SnmpHelper.TrapTypeOid);
                    trapArg.VariableBindings = SnmpHelper.BuildSnmpDictionary(bindings);

                    // The static event is raised asynchronously with a null sender. Per-instance
                    // filtering by address happens in each subscribed instance.
                    EventHelper.InvokeAsync(OnReceiveEveryTrap, null, trapArg);
                }
            }
        }

        /// <summary>
        /// SnmpV2cManager 클래스를 초기화 합니다.
        /// </summary>
        /// <param name="agentIP">Agent IP (IPv6 IPv4. Domain. 모두 허용)</param>
        /// <param name="agentPort">Port 정보</param>
        /// <param name="community">Community string. 중제성 인증을 사용합니다. Agent와 일치하여야 합니다. (기본 Public)</param>
        /// <param name="receiveTimeout">Response 시간을 대기하는 타임아웃 (기본 3초)</param>
        public SnmpV2cManager(string agentIP, int agentPort = 161, string community = "public", int receiveTimeout = 3000)
        {
            try
            {                
                ReceiveTimeout = receiveTimeout;                
                AgentIP = agentIP;
                AgentPort = agentPort;
                AgentCommunity = community;
                // Each instance subscribes to the static OnReceiveEveryTrap event. That static
                // event keeps a reference to the instance until Dispose removes it, so an instance
                // that is never disposed stays reachable and keeps filtering traps.
                OnReceiveEveryTrap += SnmpV2cManager_OnReceiveEveryTrap;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
        }

        private void SnmpV2cManager_OnReceiveEveryTrap(object sender, SnmpV2TrapArg e)
        {
            // Only traps whose sender address text exactly equals AgentIP are forwarded to this
            // instance. A host name, or an IPv6 address written differently from
            // IPAddress.ToString(), never matches.
            if (e.SenderIP == AgentIP)
            {                
                // The per-instance event is raised with this manager as sender. The static
                // OnReceiveEveryTrap is raised with a null sender.
                EventHelper.InvokeAsync(OnReceiveTrap, this, e);                
            }
        }

        /// <summary>
        /// Returns null when the reply is not version 2c or its request ID differs from the one
        /// sent. Only GetResponse and Report PDUs are accepted; any other PDU type throws
        /// InvalidOperationException.
        /// </summary>
        private static SnmpResponse GetSnmpResponse(SnmpMessage responseMsg, Asn1Integer requestID)
        {
            SnmpResponse response = null;
            if (responseMsg.Version == SnmpHelper.SnmpVersion2)
            {
                PDUBase pdu = responseMsg.PDU;                
                if (pdu is GetResponsePDU)
                {
                    GetResponsePDU responsePDU = pdu as GetResponsePDU;
                    // Matching on request ID ensures that a late reply to an earlier request is
                    // not taken as the answer to this one.
                    if (responsePDU.RequestID == requestID)
                    {
                        response = SnmpHelper.BuildSnmpResponse(responsePDU);
                    }
                }
                else if (pdu is ReportPDU)
                {
                    ReportPDU responsePDU = pdu as ReportPDU;
                    if (responsePDU.RequestID == requestID)
                    {
                        response = SnmpHelper.BuildSnmpResponse(responsePDU);
                    }
                }
                else
                {
                    throw new InvalidOperationException("에러 로데이터를 변환 이 발생했을 때 반환 값");
                }
            }
            return response;
        }

        #region Static Functions

        /// <summary>
        /// SNMP v2c Manager에서 요청하는 SNMP Protocol Data Unit 입니다. 지정된 객체 값을 검색하는 요청합니다. 
        /// </summary>
        /// <param name="agentIP">Agent IP</param>
        /// <param name="agentPort">Port 정보</param>
        /// <param name="community">Community string. 중제성 인증을 사용합니다. Agent와 일치하여야 합니다.</param>
        /// <param name="receiveTimeout">Response 시간을 대기하는 타임아웃</param>
        /// <param name="oid">검색할 객체 값</param>
        /// <returns>응답 결과 (SnmpResponse)</returns>
        public static SnmpResponse Get(string agentIP, int agentPort, string community, int receiveTimeout, params string[] oid)
        {
            GetRequestPDU GetRequestPDU = SnmpHelper.BuildGetPdu(oid);
            SnmpMessage requestMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion2, community, GetRequestPDU);
            // IPAddress.Parse accepts only a literal IPv4 or IPv6 address and throws
            // FormatException for anything else.
            SnmpMessage responseMsg = SnmpHelper.GetResponseMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout, requestMessage);
            // A null reply message is passed through to the caller as a null result rather than an
            // exception.
            if (responseMsg == null) return null;
            return GetSnmpResponse(responseMsg, GetRequestPDU.RequestID);
        }
        /// <summary>
        /// SNMP v2c Manager에서 요청하는 SNMP Protocol Data Unit 입니다. 지정된 객체 값을 검색하는 요청합니다. 
        /// </summary>
        /// <param name="oid">검색할 객체 값</param>
        /// <returns>응답 결과 (SnmpResponse)</returns>
        public SnmpResponse Get(params string[] oid)
        {
            return Get(AgentIP, AgentPort, AgentCommunity, ReceiveTimeout, oid);
        }

        /// <summary>
        /// SNMP v2c Manager에서 요청하는 SNMP Protocol Data Unit 입니다. 지정된 객체 다음의 트리에 있는 객체 값을 검색하는 요청합니다. 
        /// </summary>
        /// <param name="agentIP">Agent IP</param>
        /// <param name="agentPort">Port 정보</param>
        /// <param name="community">Community string. 중제성 인증을 사용합니다. Agent와 일치하여야 합니다.</param>
        /// <param name="receiveTimeout">Response 시간을 대기하는 타임아웃</param>
        /// <param name="oid">검색할 객체 값</param>
        /// <returns>응답 결과 (SnmpResponse)</returns>
        public static SnmpResponse GetNext(string agentIP, int agentPort, string community, int receiveTimeout, params string[] oid)
        {
            GetNextRequestPDU GetNextRequestPDU = SnmpHelper.BuildGetNextPdu(oid);
            SnmpMessage requestMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion2, community, GetNextRequestPDU);
            SnmpMessage responseMsg = SnmpHelper.GetResponseMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout, requestMessage);
            if (responseMsg == null) return null;
            return GetSnmpResponse(responseMsg, GetNextRequestPDU.RequestID);
        }

        /// <summary>
        /// SNMP v2c Manager에서 요청하는 SNMP Protocol Data Unit 입니다. 지정된 객체 다음의 트리에 있는 객체 값을 검색하는 요청합니다. 
        /// </summary>
        /// <param name="agentIP">Agent IP</param>
        /// <param name="agentPort">Port 정보</param>
        /// <param name="community">Community string. 중제성 인증을 사용합니다. Agent와 일치하여야 합니다.</param>
        /// <param name="receiveTimeout">Response 시간을 대기하는 타임아웃</param>
        /// <param name="oid">검색할 객체 값</param>
        /// <returns>응답 결과 (SnmpResponse)</returns>
        public static SnmpResponse GetNextRP(string agentIP, int agentPort, string community, int receiveTimeout, params string[] oid)
        {
            GetNextRequestPDU GetNextRequestPDU = SnmpHelper.BuildGetNextPdu(oid);
            SnmpMessage requestMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion2, community, GetNextRequestPDU);
            SnmpMessage responseMsg = SnmpHelper.GetResponseMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout, requestMessage);
            if (responseMsg == null) return null;
            return GetSnmpResponse(responseMsg, GetNextRequestPDU.RequestID);
        }

        /// <param name="agentIP">Agent IP</param>
        /// <param name="agentPort">Port 정보</param>
        /// <param name="community">Community string. 중제성 인증을 사용합니다. Agent와 일치하여야 합니다.</param>
        /// <param name="receiveTimeout">Response 시간을 대기하는 타임아웃</param>
        /// <param name="oid">검색할 객체 값</param>
        /// <returns>요청 메시지 (Bytes)</returns>
        public static byte[] GetMessageToSend(string agentIP, int agentPort, string community, int receiveTimeout, params string[] oid)
        {
            // This builds and encodes a version 2c GetNext request without sending it. Its request
            // ID is fixed inside the returned bytes.
            GetNextRequestPDU GetNextRequestPDU = SnmpHelper.BuildGetNextPdu(oid);
            var message = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion2, community, GetNextRequestPDU);
            return BERHelper.Encode(message);

        }


        /// <param name="agentIP">Agent IP</param>
        /// <param name="agentPort">Port 정보</param>
        /// <param name="community">Community string. 중제성 인증을 사용합니다. Agent와 일치하여야 합니다.</param>
        /// <param name="receiveTimeout">Response 시간을 대기하는 타임아웃</param>
        /// <param name="messageBytes">실제 요청 </param>
        /// <param name="oid">검색할 객체 값</param>
        /// <returns>응답 결과 (SnmpResponse)</returns>
        public static SnmpResponse GetResponseMessage(string agentIP, int agentPort, string community, int receiveTimeout, byte[] messageBytes, params string[] oid)
        {
            // The reply is matched against the request ID inside the caller's bytes.
            SnmpMessage requestMessage = SnmpHelper.GetSnmpMessage(BERHelper.Decode(messageBytes) as Asn1Sequence);
            SnmpMessage responseMsg = SnmpHelper.GetResponseMessageWithBytes(IPAddress.Parse(agentIP), agentPort, receiveTimeout, messageBytes);
            if (responseMsg == null) return null;
            return SnmpV2cManager.GetSnmpResponse(responseMsg, ((GetNextRequestPDU)requestMessage.PDU).RequestID);
        }
        /// <summary>
        /// SNMP v2c Manager에서 요청하는 SNMP Protocol Data Unit 입니다. 지정된 객체 다음의 트리에 있는 객체 값을 검색하는 요청합니다. 
        /// </summary>
        /// <param name="oid">검색할 객체 값</param>
        /// <returns>응답 결과 (SnmpResponse)</returns>
        public SnmpResponse GetNext(params string[] oid)
        {
            return GetNext(AgentIP, AgentPort, AgentCommunity, ReceiveTimeout, oid);
        }

        /// <summary>
        /// SNMP v2c Manager에서 요청하는 SNMP Protocol Data Unit 입니다. 지정된 객체 다음의 트리에 있는 객체 값을 검색하는 요청합니다. 
        /// </summary>
        /// <param name="oid">검색할 객체 값</param>
        /// <returns>응답 결과 (SnmpResponse)</returns>
        public SnmpResponse GetNextRP(params string[] oid)
        {
            return GetNext(AgentIP, AgentPort, AgentCommunity, ReceiveTimeout, oid);
        }
        /// <summary>
        /// SNMP v2c Manager에서 요청하는 SNMP Get-Bulk PDU 입니다. 지정된 객체 다음의 트리에 있는 객체 값을 연속적으로 검색하도록 요청합니다. 
        /// </summary>
        /// <param name="agentIP">Agent IP</param>
        /// <param name="agentPort">Port 정보</param>
        /// <param name="community">Community string. 중제성 인증을 사용합니다. Agent와 일치하여야 합니다.</param>
        /// <param name="receiveTimeout">Response 시간을 대기하는 타임아웃</param>
        /// <param name="nonRepeaters">변수 바인딩 필드에 나열된 첫 번째 n개의 개체를 찾기 위해 단일 {GetNextRequest} 지침을 실행합니다. </param>
        /// <param name="maxRepetitions">매개 변수 maxRepetitions에 의해 정의된 GetNext 작업의 여러 수행에서 검색할 나열 된 오브젝트의 오브젝트 식별자는 변수 바인딩 필드와 같은 순서이지만 maxRepetitions 수에 해당하는 오브젝트 식별자가 필요함</param>
        /// <param name="oid">검색할 객체 값</param>
        /// <returns>응답 결과 (SnmpResponse)</returns>
        public static SnmpResponse GetBulk(string agentIP, int agentPort, string community, int receiveTimeout, long nonRepeaters, long maxRepetitions, params string[] oid)
        {
            // nonRepeaters and maxRepetitions are placed unchanged into the Get-Bulk PDU. The
            // agent applies them to the OIDs in the order given.
            GetBulkRequestPDU GetBulkRequestPDU = SnmpHelper.BuildGetBulkPDU(nonRepeaters, maxRepetitions, oid);
            SnmpMessage requestMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion2, community, GetBulkRequestPDU);
            SnmpMessage responseMsg = SnmpHelper.GetResponseMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout, requestMessage);
            if (responseMsg == null) return null;
            return GetSnmpResponse(responseMsg, GetBulkRequestPDU.RequestID);
        }

        /// <summary>
        /// SNMP v2c Manager에서 요청하는 SNMP Get-Bulk PDU 입니다. 지정된 객체 다음의 트리에 있는 객체 값을 연속적으로 검색하도록 요청합니다. 
        /// </summary>
        /// <param name="nonRepeaters">변수 바인딩 필드에 나열된 첫 번째 n개의 개체를 찾기 위해 단일 {GetNextRequest} 지침을 실행합니다. </param>
        /// <param name="maxRepetitions">매개 변수 maxRepetitions에 의해 정의된 GetNext 작업의 여러 수행에서 검색할 나열 된 오브젝트의 오브젝트 식별자는 변수 바인딩 필드와 같은 순서이지만 maxRepetitions 수에 해당하는 오브젝트 식별자가 필요함</param>
        /// <param name="oid">검색할 객체 값</param>
        /// <returns>응답 결과 (SnmpResponse)</returns>
        public SnmpResponse GetBulk(long nonRepeaters, long maxRepetitions, params string[] oid)
        {
            return GetBulk(AgentIP, AgentPort, AgentCommunity, ReceiveTimeout, nonRepeaters, maxRepetitions, oid);
        }



        /// <summary>
        /// SNMP v2c Manager에서 요청하는 SNMP Protocol Data Unit 입니다. 지정된 객체 이하의 트리 모든값을 검색하는 요청합니다. 
        /// </summary>
        /// <param name="agentIP">Agent IP</param>
        /// <param name="agentPort">Port 정보</param>
        /// <param name="community">Community string. 중제성 인증을 사용합니다. Agent와 일치하여야 합니다.</param>
        /// <param name="receiveTimeout">Response 시간을 대기하는 타임아웃</param>
        /// <param name="rootOid">검색할 객체 값</param>
        /// <returns>응답 결과 (SnmpDictionary)</returns>
        public static SnmpDictionary Walk(string agentIP, int agentPort, string community, int receiveTimeout, string rootOid)
        {
            SnmpDictionary walk = new SnmpDictionary();
            var nextOid = rootOid;
            // The walk runs until nextOid is cleared, either by leaving the subtree or by reaching
            // EndOfMibView. A missing reply or an error reply ends it through the break below,
            // returning whatever was collected so far.
            while (!string.IsNullOrEmpty(nextOid))
            {
                // Each round trip is a GetBulk with no non-repeaters and 50 repetitions, starting
                // after nextOid. For example, a table of 120 rows under rootOid takes three
                // requests: 50, 50 and 20 in-subtree bindings, with the third reply running past
                // the subtree.
                SnmpResponse responseBulk = GetBulk(agentIP, agentPort, community, receiveTimeout, 0, 50, new string[] { nextOid });
                // An agent error status or a Report PDU ends the walk. Results gathered in earlier
                // rounds are kept.
                if (responseBulk == null || responseBulk.ErrorStatus != SnmpHelper.NoError.LongValue || responseBulk.ResponseType != SnmpResponseType.Response) break;
                foreach (var item in responseBulk.VariableBindings)
                {
                    // The last key seen becomes the start of the next GetBulk. This lets the next
                    // request continue exactly where this reply stopped.
                    nextOid = item.Key;
                    // The first binding that no longer starts with rootOid, or that reports
                    // EndOfMibView, ends both this loop and the outer loop. Anything after it in
                    // the same reply is ignored.
                    if (nextOid.StartsWith(rootOid + ".") && item.Value.ValueType != SnmpValueType.EndOfMibView)
                    {
                        // AddOrUpdate lets an OID returned twice across rounds overwrite its
                        // earlier value instead of failing.
                        walk.AddOrUpdate(nextOid, item.Value);
                    }
                    else
                    {
                        nextOid = null;
                        break;
                    }
                }
            }
            return walk;
        }

        /// <summary>
        /// SNMP v2c Manager에서 요청하는 SNMP Protocol Data Unit 입니다. 지정된 객체 이하의 트리 모든값을 검색하는 요청합니다. 
        /// </summary>
        /// <param name="rootOid">검색할 객체 값</param>
        /// <returns>응답 결과 (SnmpDictionary)</returns>
        public SnmpDictionary Walk(string rootOid)
        {
            return Walk(AgentIP, AgentPort, AgentCommunity, ReceiveTimeout, rootOid);
        }

        /// <summary>
        /// SNMP v2c Manager에서 요청하는 SNMP Set PDU 입니다.지정된 객체의 값을 설정하는 요청합니다. 이 기능을 잘못 사용하면 Agent 장비의 오작동을 유발 할 수 있습니다. 
        /// </summary>
        /// <param name="agentIP">Agent IP</param>
        /// <param name="agentPort">Port 정보</param>
        /// <param name="community">Community string. 중제성 인증을 사용합니다. Agent와 일치하여야 합니다.</param>
        /// <param name="receiveTimeout">Response 시간을 대기하는 타임아웃</param>
        /// <param name="variableBindings">설정할 객체 OID-값 쌍 값</param>
        /// <returns>응답 결과 (SnmpResponse)</returns>
        public static SnmpResponse Set(string agentIP, int agentPort, string community, int receiveTimeout, SnmpParameters variableBindings)
        {
            // Every binding in variableBindings goes into a single Set PDU, so the agent receives
            // all of them in one request.
            SetRequestPDU SetRequestPDU = SnmpHelper.BuildSetPdu(variableBindings);
            SnmpMessage requestMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion2, community, SetRequestPDU);
            SnmpMessage responseMsg = SnmpHelper.GetResponseMessage(IPAddress.Parse(agentIP), agentPort, receiveTimeout, requestMessage);
            if (responseMsg == null) return null;
            return GetSnmpResponse(responseMsg, SetRequestPDU.RequestID);
        }
        /// <summary>
        /// SNMP v2c PDU 메시지를 보냅니다. 이 기능을 잘못 사용하면 Agent 장비의 오작동을 유발 할 수 있습니다. 
        /// </summary>
        /// <param name="variableBindings">설정할 객체 OID-값 쌍 값</param>
        /// <returns>응답 결과 (SnmpResponse)</returns>
        public SnmpResponse Set(SnmpParameters variableBindings)
        {
            return Set(AgentIP, AgentPort, AgentCommunity, ReceiveTimeout, variableBindings);
        }


        /// <summary>
        /// SNMP v2c에서 Inform-Request PDU을 통해 이벤트를 보고하고 응답 메시지를 받는 것을 요청합니다. 
        /// </summary>
        /// <param name="targetIP">Inform-Request 메시지를 보낼 Target IP (IPv6 IPv4. Domain. 모두 허용)</param>
        /// <param name="targetPort">Inform-Request 메시지를 보낼 Target Port</param>
        /// <param name="community">Community string. 중제성 인증을 사용합니다. Target 과 일치하여야 합니다.</param>
        /// <param name="receiveTimeout">Response 시간을 대기하는 타임아웃</param>
        /// <param name="sysUpTime">Event 발생 시간</param>
        /// <param name="snmpTrapOid">Event SNMP Trap</param>
        /// <param name="variableBindings">표시 할 객체 OID-값 쌍 값</param>
        /// <returns>응답 결과 (SnmpResponse)</returns>
        public static SnmpResponse Inform(string targetIP, int targetPort, string community, int receiveTimeout, long sysUpTime, string snmpTrapOid, SnmpParameters variableBindings)
        {
            // BuildInformPdu receives sysUpTime and the trap OID separately from variableBindings.
            InformRequestPDU informRequestPDU = SnmpHelper.BuildInformPdu(sysUpTime, snmpTrapOid, variableBindings);
            SnmpMessage requestMessage = SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion2, community, informRequestPDU);
            // An Inform-Request expects a GetResponse, so it waits for a reply with the same
            // request-ID matching as Get.
            SnmpMessage responseMsg = SnmpHelper.GetResponseMessage(IPAddress.Parse(targetIP), targetPort, receiveTimeout, requestMessage);
            if (responseMsg == null) return null;
            return GetSnmpResponse(responseMsg, informRequestPDU.RequestID);
        }

        /// <summary>
        /// SNMP v2c에서 Inform Request PDU에 대한 응답 메시지를 전송하기 위해 사용됩니다.  이 기능은 수신 핸들러에서만 사용하여야 합니다.
        /// </summary>
        /// <param name="targetIP">응답 메시지를 보낼 Target IP (IPv6 IPv4. Domain. 모두 허용)</param>
        /// <param name="targetPort">응답 메시지를 보낼 Target Port</param>
        /// <param name="requestID">요청 ID (수신 핸들러 값)</param>
        /// <param name="community">Community string. 중제성 인증을 사용합니다. Target 과 일치하여야 합니다.</param>
        /// <param name="errorStatus">에러 상태 (수신 핸들러 값)</param>
        /// <param name="errorIndex">에러 아이디 (수신 핸들러 값)</param>
        /// <param name="sysUpTime">이벤트 발생 시간</param>
        /// <param name="snmpTrapOid">SNMP Trap (수신 핸들러 값)</param>
        /// <param name="variableBindings">표시 할 객체 OID-값 쌍 값</param>
        public static void InformResponse(string targetIP, int targetPort, long requestID, string community, long errorStatus, long errorIndex, long sysUpTime, string snmpTrapOid, SnmpParameters variableBindings)
        {
            SnmpParameters parameters = new SnmpParameters();
            // The reply echoes sysUpTime.0 and snmpTrapOID.0 first, followed by the caller's
            // bindings. This matches the leading bindings of the received inform.
            parameters.AddTimeTicks(SnmpHelper.TrapSysUpTimeOid.ToString(), sysUpTime.ToString());
            parameters.AddObjectIdentifier(SnmpHelper.TrapTypeOid.ToString(), snmpTrapOid.ToString());
            if (variableBindings != null) parameters.AddOidValues(variableBindings.OidValues);
            // The reply is a GetResponse PDU that reuses the inform's request ID, so the sender
            // can pair it with its request.
            GetResponsePDU informReqPdu = SnmpHelper.BuildResponsePdu(requestID, errorStatus, errorIndex, parameters);
            var message = BERHelper.Encode(SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion2, community, informReqPdu));
            IPEndPoint ipEnd = new IPEndPoint(IPAddress.Parse(targetIP), targetPort);
            // The reply is sent through MessageDispatcher rather than a new socket, so it leaves
            // from the dispatcher's endpoint.
            MessageDispatcher.SendResponse(message, ipEnd);
        }

        /// <summary>
        /// SNMP v2c Report PDU을 전송하는데 사용됩니다. 이 기능은 사용자 수신 핸들러에서만 사용하여야 합니다.
        /// </summary>
        /// <param name="receiverIP">응답 메시지를 보낼 Target IP (IPv6 IPv4. Domain. 모두 허용)</param>
        /// <param name="receiverPort">응답 메시지를 보낼 Target Port</param>
        /// <param name="requestID">요청 ID (수신 핸들러 값)</param>
        /// <param name="community">Community string. 중제성 인증을 사용합니다. Target 과 일치하여야 합니다.</param>
        /// <param name="errorStatus">에러 상태 (수신 핸들러 값)</param>
        /// <param name="errorIndex">에러 아이디 (수신 핸들러 값)</param>
        /// <param name="variableBindings">표시 할 객체 OID-값 쌍 값</param>
        public static void ReportResponse(string receiverIP, int receiverPort, long requestID, string community, long errorStatus, long errorIndex, SnmpParameters variableBindings)
        {
            // The Report PDU reuses the caller's request ID, error status and error index
            // unchanged.
            ReportPDU informReqPdu = SnmpHelper.BuildReportPdu(requestID, errorStatus, errorIndex, variableBindings);
            var message = BERHelper.Encode(SnmpHelper.BuildSnmpMessage(SnmpHelper.SnmpVersion2, community, informReqPdu));
            IPEndPoint ipEnd = new IPEndPoint(IPAddress.Parse(receiverIP), receiverPort);
            MessageDispatcher.SendResponse(message, ipEnd);
        }


        /// <summary>
        /// 모든 SNMP Trap 메시지가 수신되면 이벤트가 발생합니다.
        /// </summary>
        public static event EventHandler<SnmpV2TrapArg> OnReceiveEveryTrap;

        /// <summary>
        /// Trap 메시지가 수신되면 이벤트가 발생합니다. 하나의 SnmpV2cManager 에서는 하나의 SnmpAgent 를 대상으로 이벤트가 발생합니다.
        /// </summary>
        public event EventHandler<SnmpV2TrapArg> OnReceiveTrap;

        /// <summary>
        /// SNMP Inform PDU 수신 이벤트, Inform PDU는 시스템에서 발생하는 이벤트 모드로, SNMP Trap 정보를 주기 위해 설계되었습니다.
        /// </summary>
        public static event EventHandler<SnmpV2InformArg> OnReceiveInform;

        /// <summary>
        /// Dispose detaches only this instance from the static trap event. The static dispatcher
        /// subscriptions made in the static constructor stay in place.
        /// </summary>
        public void Dispose()
        {
            // After this line the instance no longer raises OnReceiveTrap, even if handlers are
            // still attached to it.
            OnReceiveEveryTrap -= SnmpV2cManager_OnReceiveEveryTrap;
        }
        #endregion
    }
}
