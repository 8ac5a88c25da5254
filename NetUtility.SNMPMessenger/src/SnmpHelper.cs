using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;


namespace NetUtility.SNMPMessenger
{
	/// <summary>
	/// SNMP 프로토콜의 다양한 기능을 제공하기 위한 도우미 클래스입니다
	/// </summary>
	internal static class SnmpHelper
	{
		#region 정적 멤버

		/// <summary>
		/// Cold Start Trap 메세지의 Object Identifier 에 대한 정적 속성입니다.
		/// </summary>
		/// <remarks>
		/// 장치의 시스템 또는 네트워크 구성이 변경되는 경우 전송되는 트랩입니다.
		/// 에이전트의 구성 또는 프로토콜 엔티티가 다시 시작되는 경우에 생성됩니다.
		/// </remarks>
		public static readonly Asn1ObjectIdentifier ColdStartTrap = new Asn1ObjectIdentifier("1.3.6.1.6.3.1.1.5.1");

		/// <summary>
		/// Warm Start Trap 메세지의 Object Identifier 에 대한 정적 속성입니다.
		/// </summary>
		/// <remarks>
		/// 장치가 다시 초기화될 때 전송되는 트랩입니다.
		/// </remarks>
		public static readonly Asn1ObjectIdentifier WarmStartTrap = new Asn1ObjectIdentifier("1.3.6.1.6.3.1.1.5.2");

		/// <summary>
		/// Link Up Trap 메세지의 Object Identifier 에 대한 정적 속성입니다.
		/// </summary>
		/// <remarks>
		/// 관리상태와 동작중인 상태가 모두 정상으로 전이되었음을 알려주기 위해 전송하는 트랩입니다.
		/// </remarks>
		public static readonly Asn1ObjectIdentifier LinkUpTrap = new Asn1ObjectIdentifier("1.3.6.1.6.3.1.1.5.4");

		/// <summary>
		/// Link Down Trap 메세지의 Object Identifier 에 대한 정적 속성입니다.
		/// </summary>
		/// <remarks>
		/// 관리상태와 동작중인 상태가 모두 비정상으로 전이되었음을 알려주기 위해 전송하는 트랩입니다.
		/// </remarks>
		public static readonly Asn1ObjectIdentifier LinkDownTrap = new Asn1ObjectIdentifier("1.3.6.1.6.3.1.1.5.3");

		/// <summary>
		/// 인증오류 Trap 메세지의 Object Identifier 에 대한 정적 속성입니다.
		/// </summary>
		/// <remarks>
		/// SMNP 메세지에 대한 인증을 실패한 경우 전송되는 트랩입니다.
		/// </remarks>
		public static readonly Asn1ObjectIdentifier AuthenticationFailureTrap = new Asn1ObjectIdentifier("1.3.6.1.6.3.1.1.5.5");

		/// <summary>
		/// EGP Neighborloss Trap 메세지의 Object Identifier 에 대한 정적 속성입니다.
		/// </summary>
		/// <remarks>
		/// EGP Peer 에 문제가 발생했을 때 발생하는 트랩입니다.
		/// </remarks>
		public static readonly Asn1ObjectIdentifier EgpNeighborLossTrap = new Asn1ObjectIdentifier("1.3.6.1.6.3.1.1.5.6");

		/// <summary>
		/// Trap 메세지의 sysUpTime Object Identifier 에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1ObjectIdentifier TrapSysUpTimeOid = new Asn1ObjectIdentifier("1.3.6.1.2.1.1.3.0");

		/// <summary>
		/// Trap 메세지의 snmpTrapOID Object Identifier 에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1ObjectIdentifier TrapTypeOid = new Asn1ObjectIdentifier("1.3.6.1.6.3.1.1.4.1.0");

		/// <summary>
		/// 비어 있는 인증 파라메터에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1OctetString EmptyAuthParameter = new Asn1OctetString((IEnumerable<byte>)new byte[12]);

		/// <summary>
		/// SNMP 버전1을 나타내기 위한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer SnmpVersion1 = new Asn1Integer(0);

		/// <summary>
		/// SNMP 버전2을 나타내기 위한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer SnmpVersion2 = new Asn1Integer(1);

		/// <summary>
		/// SNMP 버전3을 나타내기 위한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer SnmpVersion3 = new Asn1Integer(3);

		/// <summary>
		/// 성공을 뜻하는 Error Status 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer NoError = new Asn1Integer(0);

		/// <summary>
		/// TooBig Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer TooBig = new Asn1Integer(1);

		/// <summary>
		/// NoSuchName Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer NoSuchName = new Asn1Integer(2);

		/// <summary>
		/// BadValue Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer BadValue = new Asn1Integer(3);

		/// <summary>
		/// ReadOnly Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer ReadOnly = new Asn1Integer(4);

		/// <summary>
		/// GenErr Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer GenErr = new Asn1Integer(5);

		/// <summary>
		/// NoAccess Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer NoAccess = new Asn1Integer(6);

		/// <summary>
		/// WrongType Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer WrongType = new Asn1Integer(7);

		/// <summary>
		/// WrongLength Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer WrongLength = new Asn1Integer(8);

		/// <summary>
		/// WrongEncoding Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer WrongEncoding = new Asn1Integer(9);

		/// <summary>
		/// WrongVlaue Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer WrongValue = new Asn1Integer(10);

		/// <summary>
		/// NoCreation Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer NoCreation = new Asn1Integer(11);

		/// <summary>
		/// InconsistentValue Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer InconsistentValue = new Asn1Integer(12);

		/// <summary>
		/// ResourceUnavailable Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer ResourceUnavailable = new Asn1Integer(13);

		/// <summary>
		/// CommitFailed Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer CommitFailed = new Asn1Integer(14);

		/// <summary>
		/// UndoFailed Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer UndoFailed = new Asn1Integer(15);

		/// <summary>
		/// AuthorizationError Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer AuthorizationError = new Asn1Integer(16);

		/// <summary>
		/// NotWritable Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer NotWritable = new Asn1Integer(17);

		/// <summary>
		/// InconsistentName Error 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1Integer InconsistentName = new Asn1Integer(18);

		/// <summary>
		/// 지원하지 않는 보안 수준에 대한 Object Identifier 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1ObjectIdentifier UsmStatsUnsupportedSecLevels = new Asn1ObjectIdentifier("1.3.6.1.6.3.15.1.1.1.0");

		/// <summary>
		/// 타임 윈도우를 벗어난 경우에 대한 Object Identifier 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1ObjectIdentifier UsmStatsNotInTimeWindows = new Asn1ObjectIdentifier("1.3.6.1.6.3.15.1.1.2.0");

		/// <summary>
		/// 유효하지 않은 사용자에 대한 Object Identifier 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1ObjectIdentifier UsmStatsUnknownSecurityNames = new Asn1ObjectIdentifier("1.3.6.1.6.3.15.1.1.3.0");

		/// <summary>
		/// 유효하지 않은 Engine ID에 대한 Object Identifier 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1ObjectIdentifier UsmStatsUnknownEngineIDs = new Asn1ObjectIdentifier("1.3.6.1.6.3.15.1.1.4.0");

		/// <summary>
		/// 메세지가 인증 코드가 변조된 경우에 대한 Object Identifier 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1ObjectIdentifier UsmStatsWrongDigests = new Asn1ObjectIdentifier("1.3.6.1.6.3.15.1.1.5.0");

		/// <summary>
		/// 암호화 에러에 대한 Object Identifier 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1ObjectIdentifier UsmStatsDecryptionErrors = new Asn1ObjectIdentifier("1.3.6.1.6.3.15.1.1.6.0");

		/// <summary>
		/// 알 수 없는 보안 모델에 대한 Object Identifier 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1ObjectIdentifier SnmpUnknownSecurityModels = new Asn1ObjectIdentifier("1.3.6.1.6.3.11.2.1.1.0");

		/// <summary>
		/// 유효하지 않은 메세지에 대한 Object Identifier 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1ObjectIdentifier SnmpInvalidMsgs = new Asn1ObjectIdentifier("1.3.6.1.6.3.11.2.1.2.0");

		/// <summary>
		/// 처리할 수 없는 PDU에 대한 Object Identifier 값에 대한 정적 속성입니다.
		/// </summary>
		public static readonly Asn1ObjectIdentifier SnmpUnknownPDUHandlers = new Asn1ObjectIdentifier("1.3.6.1.6.3.11.2.1.3.0");

		/// <summary>
		/// 요청에 사용하는 UdpClient
		/// </summary>
		private static UdpClient _requestClient = null;

		/// <summary>
		/// UDP Request 메세지를 수신 받았을에 대한 event
		/// </summary>
		public static event EventHandler<MessageDispatcherArg> OnReceiveRequest;

		private static uint IOC_IN = 0x80000000;

		private static uint IOC_VENDOR = 0x18000000;

		/// <summary>
		/// The control code works out to 0x80000000 | 0x18000000 | 12 = 0x9800000C. It is the
		/// Windows SIO_UDP_CONNRESET ioctl, used by ChangeUdpIoControl before a raw UDP exchange.
		/// </summary>
		private static uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12; 
		#endregion

		#region SNMP 전송 메소드


		public static SnmpMessage GetResponseMessage(IPAddress targetIP, int targetPort, int timeout, SnmpMessage requestMessage, byte[] messageBytes)
		{
			IPEndPoint targetEndPoint = new IPEndPoint(targetIP, targetPort);
			byte[] receiveCache = MessageDispatcher.GetResponse(messageBytes, targetEndPoint, timeout);
			// A missing reply yields null, not an exception.
			if (receiveCache == null) return null;
			// The decoded reply must be an Asn1Sequence. Any other top-level type gives null here,
			// and GetSnmpMessage then fails when it indexes into it.
			return GetSnmpMessage(BERHelper.Decode(receiveCache) as Asn1Sequence);
		}





		/// <summary>
		/// SNMP 응답 데이터를 디코딩하여 읽은 값 목록을 얻어옵니다.
		/// </summary>
		/// <param name="receiveCache">수신한 SNMP 응답 데이터</param>
		/// <returns>읽은 값 목록</returns>
		public static List<string> GetResult(byte[] receiveCache)
		{
			// Null input returns null rather than an empty list.
			if (receiveCache == null) return null;
			// readValues is a static list shared by every caller. It is cleared first so that only
			// this decode's values remain in it.
			BERHelper.readValues.Clear();
			Asn1Sequence sequence1 = (Asn1Sequence)BERHelper.DecodeAndReadValues(receiveCache);
			// A copy is returned, so the next call to GetResult does not clear what a caller holds.
			return new List<string>(BERHelper.readValues);
		}

		public static byte[] EncodeRequestMessage(IPAddress targetIP, int targetPort, int timeout, SnmpMessage requestMessage)
		{
			// This only encodes. Nothing is sent and the address, port and timeout are ignored.
			return BERHelper.Encode(requestMessage);
		}

		public static byte[] GetRawResponse(IPAddress targetIP, int targetPort, int timeout, SnmpMessage requestMessage, byte[] messageBytes)
		{
			IPEndPoint targetEndPoint = new IPEndPoint(targetIP, targetPort);
			// The given bytes are sent as they are and the raw reply is returned undecoded.
			// requestMessage is ignored.
			return  MessageDispatcher.GetResponse(messageBytes, targetEndPoint, timeout);
		}

		public static SnmpMessage DecodeResponseMessage(IPAddress targetIP, int targetPort, int timeout, SnmpMessage requestMessage, byte[] receiveCache)
		{
			IPEndPoint targetEndPoint = new IPEndPoint(targetIP, targetPort);
			// This decodes bytes the caller already received. No network traffic happens here.
			if (receiveCache == null) return null;
			return GetSnmpMessage(BERHelper.Decode(receiveCache) as Asn1Sequence);
		}
		public static void GetSendBytes(IPAddress targetIP, int targetPort, int timeout, SnmpMessage requestMessage, out byte[] messageBytes)
		{
			// This only encodes into the out parameter. Nothing is sent.
			messageBytes = BERHelper.Encode(requestMessage);
		}


		public static SnmpMessage GetSendByteMessage(IPAddress targetIP, int targetPort, int timeout, SnmpMessage requestMessage, out byte[] messageBytes)
		{
			 // Unlike the overload that also takes an out parameter, messageBytes keeps the
			 // encoded request here, even when no reply arrives.
			 messageBytes = BERHelper.Encode(requestMessage);
			IPEndPoint targetEndPoint = new IPEndPoint(targetIP, targetPort);
			byte[] receiveCache = MessageDispatcher.GetResponse(messageBytes, targetEndPoint, timeout);
			if (receiveCache == null) return null;
			return GetSnmpMessage(BERHelper.Decode(receiveCache) as Asn1Sequence);
		}


		/// <summary>
		/// SNMP 응답메시지를 얻어옵니다.
		/// </summary>
		/// <param name="targetIP">SNMP 요청을 전송할 IP</param>
		/// <param name="targetPort">SNMP 요청을 전송할 Port</param>
		/// <param name="timeout">SNMP 요청에 대한 타임아웃</param>
		/// <param name="requestMessage">SNMP 요청에 보낼 SNMP 메시지</param>
		/// <returns>SNMP 응답메시지</returns>
		public static SnmpMessage GetResponseMessage(IPAddress targetIP, int targetPort, int timeout, SnmpMessage requestMessage, out byte[] messageBytes)
		{
			messageBytes = BERHelper.Encode(requestMessage);
			IPEndPoint targetEndPoint = new IPEndPoint(targetIP, targetPort);
			byte[] receiveCache = MessageDispatcher.GetResponse(messageBytes, targetEndPoint, timeout);
			// From here on, the out parameter holds the reply bytes instead of the encoded
			// request. It is null when no reply came, and the method then returns null as well.
			messageBytes = receiveCache;
			if (receiveCache == null) return null;
			return GetSnmpMessage(BERHelper.Decode(receiveCache) as Asn1Sequence);
		}

		/// <summary>
		/// SNMP 응답메시지를 얻어옵니다.
		/// </summary>
		/// <param name="targetIP">SNMP 요청을 전송할 IP</param>
		/// <param name="targetPort">SNMP 요청을 전송할 Port</param>
		/// <param name="timeout">SNMP 요청에 대한 타임아웃</param>
		/// <param name="requestMessage">SNMP 요청에 보낼 SNMP 메시지</param>
		/// <returns>SNMP 응답메시지</returns>
		public static SnmpMessage GetResponseMessage(IPAddress targetIP, int targetPort, int timeout, SnmpMessage requestMessage)
		{
			byte[] messageBytes = BERHelper.Encode(requestMessage);
			IPEndPoint targetEndPoint = new IPEndPoint(targetIP, targetPort);
			byte[] receiveCache = MessageDispatcher.GetResponse(messageBytes, targetEndPoint, timeout);
			if (receiveCache == null) return null;
			return GetSnmpMessage(BERHelper.Decode(receiveCache) as Asn1Sequence);
		}

		/// <summary>
		/// SNMP 응답메시지를 얻어옵니다.
		/// </summary>
		/// <param name="targetIP">SNMP 요청을 전송할 IP</param>
		/// <param name="targetPort">SNMP 요청을 전송할 Port</param>
		/// <param name="timeout">SNMP 요청에 대한 타임아웃</param>
		/// <param name="requestMessage">SNMP 요청에 보낼 SNMP 메시지</param>
		/// <returns>SNMP 응답메시지</returns>
		public static SnmpMessage GetResponseMessageRP(IPAddress targetIP, int targetPort, int timeout, SnmpMessage requestMessage, out byte[] receiveCache)
		{
			byte[] messageBytes = BERHelper.Encode(requestMessage);
			IPEndPoint targetEndPoint = new IPEndPoint(targetIP, targetPort);
			// The raw reply stays in the out parameter even when decoding yields no v1/v2c
			// message, so a caller can still inspect it.
			receiveCache = MessageDispatcher.GetResponse(messageBytes, targetEndPoint, timeout);
		
			if (receiveCache == null) return null;
			return GetSnmpMessage(BERHelper.Decode(receiveCache) as Asn1Sequence);
		}

		/// <summary>
		/// SNMP 응답메시지를 얻어옵니다.
		/// </summary>
		/// <param name="targetIP">SNMP 요청을 전송할 IP</param>
		/// <param name="targetPort">SNMP 요청을 전송할 Port</param>
		/// <param name="timeout">SNMP 요청에 대한 타임아웃</param>
		/// <param name="requestMessage">SNMP 요청에 보낼 SNMP 메시지</param>
		/// <returns>SNMP 응답메시지</returns>
		public static byte[] GetResponseMessageRP(IPAddress targetIP, int targetPort, int timeout, SnmpMessage requestMessage)
		{
			// Only the request is encoded here. The caller gets undecoded reply bytes back and
			// must decode them itself.
			byte[] messageBytes = BERHelper.Encode(requestMessage);

			byte[] receiveBuffer = null;
			IPEndPoint ipEndPoint = new IPEndPoint(targetIP, targetPort);
				// The using block disposes the socket as soon as the single reply has been read,
				// or when Receive throws.
				using (var client = new System.Net.Sockets.UdpClient())
			{
				ChangeUdpIoControl(client);
				// ReceiveTimeout is in milliseconds. When it expires, Receive throws a
				// SocketException rather than returning null, so this overload never returns null
				// for a timeout.
				client.Client.ReceiveTimeout = timeout;
				// After Connect, the socket only accepts datagrams from the target endpoint. The
				// Receive below therefore reads the target's reply and not stray traffic.
				client.Connect(ipEndPoint);
				client.Send(messageBytes, messageBytes.Length);
				// Receive overwrites ipEndPoint with the sender's address. The bytes are returned
				// raw and are not decoded.
				receiveBuffer = client.Receive(ref ipEndPoint);
			
			}
			// 回傳的數據
			return receiveBuffer;
			
		}
		private static void ChangeUdpIoControl(UdpClient client)
		{
			// A single zero byte (Convert.ToByte(false) is 0) turns connection-reset reporting
			// off. Without it, Windows reports an ICMP port-unreachable from the target as a
			// SocketException on the next Receive, instead of letting the call wait out its
			// timeout.
			byte[] newValue = new byte[] { Convert.ToByte(false) };
			// This is the output buffer for the ioctl. Four bytes gives room for the previous
			// setting, which nothing here reads back.
			byte[] oldValue = new byte[4];
			// The uint is widened to long before the enum cast. Casting 0x9800000C straight to the
			// int-based IOControlCode would not compile as a constant and would run as a negative
			// int.
			// The option exists on Windows only.
			if (OperatingSystem.IsWindows())
				client.Client.IOControl(((IOControlCode)(long)SIO_UDP_CONNRESET), newValue, oldValue);
		}
		private static void GetUDPResult(byte[] messageBytes)
		{

		}
		
		/// <summary>
		/// SNMP 응답메시지를 얻어옵니다.
		/// </summary>
		/// <param name="targetIP">SNMP 요청을 전송할 IP</param>
		/// <param name="targetPort">SNMP 요청을 전송할 Port</param>
		/// <param name="timeout">SNMP 요청에 대한 타임아웃</param>
		/// <param name="messageBytes">SNMP 형식으로 데이터를 인코딩 한 메시지</param>
		/// <returns>SNMP 응답메시지</returns>
		public static SnmpMessage GetResponseMessageWithBytes(IPAddress targetIP, int targetPort, int timeout, byte[] messageBytes)
		{
			IPEndPoint targetEndPoint = new IPEndPoint(targetIP, targetPort);
			// The bytes must already be a complete BER-encoded SNMP message, because they are sent
			// without re-encoding.
			byte[] receiveCache = MessageDispatcher.GetResponse(messageBytes, targetEndPoint, timeout);
			if (receiveCache == null) return null;
			return GetSnmpMessage(BERHelper.Decode(receiveCache) as Asn1Sequence);
		}

		/// <summary>
		/// SNMP 응답메시지를 얻어옵니다.
		/// </summary>
		/// <param name="targetIP">SNMP 요청을 전송할 IP</param>
		/// <param name="targetPort">SNMP 요청을 전송할 Port</param>
		/// <param name="timeout">SNMP 요청에 대한 타임아웃</param>
		/// <param name="requestMessage">SNMP 요청에 보낼 SNMP 메시지</param>
		/// <returns>SNMP 응답메시지</returns>
		public static SnmpV3Message GetResponseMessage(IPAddress targetIP, int targetPort, int timeout, SnmpV3Message requestMessage)
		{
			byte[] messageBytes = BERHelper.Encode(requestMessage);
			IPEndPoint targetEndPoint = new IPEndPoint(targetIP, targetPort);
			byte[] receiveCache = MessageDispatcher.GetResponse(messageBytes, targetEndPoint, timeout);
			if (receiveCache == null) return null;
			// The reply is read as SNMPv3. A v1/v2c reply to a v3 request makes GetSnmpV3Message
			// return null.
			return GetSnmpV3Message(BERHelper.Decode(receiveCache) as Asn1Sequence);
		}

		#endregion

		#region 패키지 메소스

		/// <summary>
		/// Asn1Sequence 컬렉션으로부터 SNMP Dictionary 형식을 생성합니다.
		/// </summary>
		/// <param name="variableBindings">Asn1Sequence 컬렉션</param>
		/// <returns>SNMP Dictionary</returns>
		public static SnmpDictionary BuildSnmpDictionary(IEnumerable<Asn1Sequence> variableBindings)
		{
			SnmpDictionary dictionary = new SnmpDictionary();
			foreach (Asn1Sequence sequence in variableBindings)
			{
				// Entries are keyed by the OID text, so a duplicate OID in the bindings keeps only
				// the value of the later binding.
				dictionary.AddOrUpdate(sequence[0].ToString(), GetValueTypePair(sequence[1]));
			}
			return dictionary;
		}

		/// <summary>
		/// SNMP Get 요청 PDU를 생성합니다.
		/// </summary>
		/// <param name="oid"></param>
		/// <returns>SNMP Get 요청에 대한 PDU </returns>
		public static GetRequestPDU BuildGetPdu(params string[] oid)
		{
			GetRequestPDU pdu = new GetRequestPDU();
			// Random.Next returns a value from 0 up to int.MaxValue - 1, so request IDs are never
			// negative. A new Random for each call is seeded from the clock, so PDUs built in
			// quick succession can share an ID.
			pdu.RequestID = new Asn1Integer(new Random().Next());
			pdu.ErrorIndex = new Asn1Integer(0);
			pdu.ErrorStatus = new Asn1Integer(0);
			FillVariableBindings(pdu.VariableBindings, oid);
			return pdu;
		}


		/// <summary>
		/// SNMP GetNext 요청 PDU를 생성합니다.
		/// </summary>
		/// <param name="oid"></param>
		/// <returns>SNMP GetNext 요청에 대한 PDU </returns>
		public static GetNextRequestPDU BuildGetNextPdu(params string[] oid)
		{
			GetNextRequestPDU pdu = new GetNextRequestPDU();
			pdu.RequestID = new Asn1Integer(new Random().Next());
			pdu.ErrorIndex = new Asn1Integer(0);
			pdu.ErrorStatus = new Asn1Integer(0);
			FillVariableBindings(pdu.VariableBindings, oid);
			return pdu;
		}

		/// <summary>
		/// SNMP Set 요청 PDU를 생성합니다.
		/// </summary>
		/// <param name="parameters">설정하고자 하는 SNMP 매개변수</param>
		/// <returns>SNMP Set 요청에 대한 PDU </returns>
		public static SetRequestPDU BuildSetPdu(SnmpParameters parameters)
		{
			SetRequestPDU pdu = new SetRequestPDU();
			pdu.RequestID = new Asn1Integer(new Random().Next());
			pdu.ErrorIndex = new Asn1Integer(0);
			pdu.ErrorStatus = new Asn1Integer(0);
			FillVariableBindings(pdu.VariableBindings, parameters);
			return pdu;
		}

		/// <summary>
		/// SNMP Inform 요청 PDU를 생성합니다
		/// </summary>
		/// <param name="sysUpTime">장치의 구동시간</param>
		/// <param name="snmpTrapOid">Snmp Trap Oid</param>
		/// <returns>SNMP Inform 요청에 대한 PDU </returns>
		public static InformRequestPDU BuildInformPdu(long sysUpTime, string snmpTrapOid,SnmpParameters parameters)
		{
			InformRequestPDU pdu = new InformRequestPDU();
			pdu.ErrorIndex = new Asn1Integer(0);
			pdu.ErrorStatus = new Asn1Integer(0);
			pdu.RequestID = new Asn1Integer(new Random().Next());

			Asn1Sequence sysUpTimeSequence = new Asn1Sequence();
			sysUpTimeSequence.Add(TrapSysUpTimeOid);
			// The cast keeps only the low 32 bits of sysUpTime. For example 4294967396 becomes
			// 100, and a negative value wraps to a large number.
			sysUpTimeSequence.Add(new SnmpTimeTicks((uint)sysUpTime));
			pdu.VariableBindings.Add(sysUpTimeSequence);

			// The standard requires sysUpTime.0 to be the first binding and snmpTrapOID.0 the
			// second. The caller's parameters are therefore appended only after these two.
			Asn1Sequence snmpTrapOidSequence = new Asn1Sequence();
			snmpTrapOidSequence.Add(TrapTypeOid);
			snmpTrapOidSequence.Add(new Asn1ObjectIdentifier(snmpTrapOid));
			pdu.VariableBindings.Add(snmpTrapOidSequence);

			// With null parameters the PDU carries just the two mandatory bindings.
			if (parameters != null)
				FillVariableBindings(pdu.VariableBindings, parameters);
			return pdu;
		}

		/// <summary>
		/// SNMP GetBulk 요청 PDU를 생성합니다
		/// </summary>
		/// <param name="nonRepeaters"></param>
		/// <param name="maxRepetitions"></param>
		/// <param name="oid">요청을 원하는 여러개의 OID</param>
		/// <returns></returns>
		public static GetBulkRequestPDU BuildGetBulkPDU(long nonRepeaters, long maxRepetitions, params string[] oid)
		{
			GetBulkRequestPDU pdu = new GetBulkRequestPDU();
			pdu.RequestID = new Asn1Integer(new Random().Next());
			// NonRepeaters and MaxRepetitions are passed through unchecked. A GetBulk PDU has no
			// error fields to set, so only the RequestID is added.
			pdu.NonRepeaters = new Asn1Integer(nonRepeaters);
			pdu.MaxRepetitions = new Asn1Integer(maxRepetitions);
			// With no OIDs the bindings list is left empty. No default OID is added.
			if (oid.Length > 0)
				FillVariableBindings(pdu.VariableBindings, oid);
			return pdu;
		}

		/// <summary>
		/// SNMP Response 요청 PDU를 생성합니다
		/// </summary>
		/// <param name="requestID">요청 ID</param>
		/// <param name="errorStatus">Error Status</param>
		/// <param name="errorIndex">Error Status의 Index</param>
		/// <param name="parameters">SNMP 응답 파라메터</param>
		/// <returns>SNMP Response 요청에 대한 PDU</returns>
		public static GetResponsePDU BuildResponsePdu(long requestID, long errorStatus, long errorIndex, SnmpParameters parameters)
		{
			GetResponsePDU pdu = new GetResponsePDU();
			pdu.ErrorStatus = new Asn1Integer(errorStatus);
			pdu.ErrorIndex = new Asn1Integer(errorIndex);
			// The caller's request ID is echoed so that the receiver can match this response to
			// its request.
			pdu.RequestID = new Asn1Integer(requestID);
			FillVariableBindings(pdu.VariableBindings, parameters);
			return pdu;
		}

		/// <summary>
		/// SNMP Report 요청 PDU를 생성합니다
		/// </summary>
		/// <param name="requestID">요청 ID</param>
		/// <param name="errorStatus">Error Status</param>
		/// <param name="errorIndex">Error Status의 Index</param>
		/// <param name="parameters">SNMP Report 파라메터</param>
		/// <returns>SNMP Report 요청에 대한 PDU</returns>
		public static ReportPDU BuildReportPdu(long requestID, long errorStatus, long errorIndex, SnmpParameters parameters)
		{
			ReportPDU pdu = new ReportPDU();
			pdu.ErrorStatus = new Asn1Integer(errorStatus);
			pdu.ErrorIndex = new Asn1Integer(errorIndex);
			// Same layout as a response PDU. Only the PDU type differs.
			pdu.RequestID = new Asn1Integer(requestID);
			FillVariableBindings(pdu.VariableBindings, parameters);
			return pdu;
		}

		/// <summary>
		/// SNMP Trap V2 요청 PDU를 생성합니다
		/// </summary>
		/// <param name="snmpTrapOid">Trap이 생성된 Device의 Oid</param>
		/// <param name="timeStamp">Trap이 발생한 시각</param>
		/// <param name="variableBindings">전송할 SNMP 메시지</param>
		/// <returns>SNMP Trpa V2 요청에 대한 PDU</returns>
		public static TrapV2PDU BuildV2Trap(string snmpTrapOid, long timeStamp, SnmpParameters variableBindings)
		{
			TrapV2PDU trapPdu = new TrapV2PDU();
			trapPdu.ErrorIndex = new Asn1Integer(0);
			trapPdu.ErrorStatus = new Asn1Integer(0);
			trapPdu.RequestID = new Asn1Integer(new Random().Next());

			Asn1Sequence sysUpTimeSequence = new Asn1Sequence();
			sysUpTimeSequence.Add(TrapSysUpTimeOid);
			// Same rule as for Inform: the timestamp is truncated to its low 32 bits, so for
			// example 4294967396 becomes 100.
			sysUpTimeSequence.Add(new SnmpTimeTicks((uint)timeStamp));
			trapPdu.VariableBindings.Add(sysUpTimeSequence);

			Asn1Sequence snmpTrapOidSequence = new Asn1Sequence();
			snmpTrapOidSequence.Add(TrapTypeOid);
			snmpTrapOidSequence.Add(new Asn1ObjectIdentifier(snmpTrapOid));
			trapPdu.VariableBindings.Add(snmpTrapOidSequence);

			// Caller bindings follow the two mandatory trap bindings and never come before them.
			if (variableBindings != null)
				FillVariableBindings(trapPdu.VariableBindings, variableBindings);
			return trapPdu;
		}

		/// <summary>
		/// SNMP 메시지 요청에 대한 OID와 값에 대한 Sequence 값을 생성합니다.
		/// </summary>
		/// <param name="variableBindings"></param>
		/// <param name="oid"></param>
		public static void FillVariableBindings(Asn1SequenceOf<Asn1Sequence> variableBindings, params string[] oid)
		{
			var pairs = new SnmpParameters();
			foreach (var s in oid)
				pairs.AddNull(s);
			FillVariableBindings(variableBindings, pairs);
		}

		/// <summary>
		/// SNMP 메시지 요청에 대한 OID와 값에 대한 Sequence 값을 생성합니다.
		/// </summary>
		/// <param name="variableBindings"></param>
		/// <param name="parameters"></param>
		public static void FillVariableBindings(Asn1SequenceOf<Asn1Sequence> variableBindings, SnmpParameters parameters)
		{
			foreach (KeyValuePair<string, SnmpValueTypePair> pair in parameters.OidValues)
			{
				Asn1Sequence sequence = new Asn1Sequence();
				// The OID text must parse as a dotted object identifier. Each binding is a
				// two-element sequence: the OID, then the value.
				sequence.Add(new Asn1ObjectIdentifier(pair.Key));

				sequence.Add(GetTypeValue(pair.Value));
				variableBindings.Add(sequence);
			}
		}

		/// <summary>
		/// SnmpValueTypePair로부터 Asn1Type을 얻습니다.
		/// </summary>
		/// <param name="valueType">SnmpValueTypePair</param>
		/// <returns>Asn1Type</returns>
		public static Asn1Type GetTypeValue(SnmpValueTypePair valueType)
		{
			Asn1Type result;
			switch (valueType.ValueType)
			{
				case SnmpValueType.Counter32:
					// UInt32.Parse throws FormatException on non-numeric text and
					// OverflowException outside 0..4294967295. For example "-1" fails and is not
					// wrapped.
					result = new SnmpCounter32(UInt32.Parse(valueType.StringValue));
					break;
				case SnmpValueType.Counter64:
					// Counter64 accepts 0..18446744073709551615 as text. Anything larger throws
					// OverflowException.
					result = new SnmpCounter64(UInt64.Parse(valueType.StringValue));
					break;
				case SnmpValueType.EndOfMibView:
					result = SnmpEndOfMibView.Value;
					break;
				case SnmpValueType.Gauge32:
					result = new SnmpGauge32(UInt32.Parse(valueType.StringValue));
					break;
				case SnmpValueType.Integer:
					// Integer text is parsed as a 64-bit signed value, so it accepts "-5" where
					// the unsigned types do not.
					result = new Asn1Integer(Int64.Parse(valueType.StringValue));
					break;
				case SnmpValueType.IpAddress:
					result = new SnmpIpAddress(valueType.StringValue);
					break;
				case SnmpValueType.Null:
					result = Asn1Null.Value;
					break;
				case SnmpValueType.ObjectIdentifier:
					result = new Asn1ObjectIdentifier(valueType.StringValue);
					break;
				case SnmpValueType.Opaque:
					// Opaque and OctetString take ByteValue, not StringValue, so the caller must
					// fill the byte form for these types.
					result = new SnmpOpaque(valueType.ByteValue);
					break;
				case SnmpValueType.OctetString:
					result = new Asn1OctetString(valueType.ByteValue);
					break;
				case SnmpValueType.TimeTicks:
					result = new SnmpTimeTicks(UInt32.Parse(valueType.StringValue));
					break;
				case SnmpValueType.UInteger32:
					result = new SnmpUInteger32(UInt32.Parse(valueType.StringValue));
					break;
				case SnmpValueType.NoSuchObject:
					result = SnmpNoSuchObject.Value;
					break;
				case SnmpValueType.NoSuchInstanse:
					result = SnmpNoSuchInstance.Value;
					break;
				default:
					// Any SnmpValueType without a case here stops encoding of the whole PDU with
					// this exception.
					throw new InvalidOperationException("지원 매개 변수를 쓰기유형。");
			}
			return result;
		}

		/// <summary>
		/// Asn1Type으로부터 SnmpValueTypePair를 얻습니다.
		/// </summary>
		/// <param name="typeValue"></param>
		/// <returns></returns>
		public static SnmpValueTypePair GetValueTypePair(Asn1Type typeValue)
		{
			SnmpValueTypePair resultValue = new SnmpValueTypePair();
			// The checks run in this order and the first match wins. A type that derives from one
			// checked earlier is reported as the earlier type.
			if (typeValue is Asn1Integer)
			{
				resultValue.StringValue = (typeValue as Asn1Integer).LongValue.ToString();
				resultValue.ValueType = SnmpValueType.Integer;
			}
			else if (typeValue is Asn1OctetString)
			{
				// Octet strings come back as bytes with StringValue left unset. Callers must read
				// ByteValue for this type and for Opaque.
				resultValue.ByteValue = (typeValue as Asn1OctetString).OctectValue;
				resultValue.ValueType = SnmpValueType.OctetString;
			}
			else if (typeValue is Asn1Null)
			{
				resultValue.StringValue = String.Empty;
				resultValue.ValueType = SnmpValueType.Null;
			}
			else if (typeValue is Asn1ObjectIdentifier)
			{
				resultValue.StringValue = (typeValue as Asn1ObjectIdentifier).ToString();
				resultValue.ValueType = SnmpValueType.ObjectIdentifier;
			}
			else if (typeValue is SnmpIpAddress)
			{
				resultValue.StringValue = (typeValue as SnmpIpAddress).ToString();
				resultValue.ValueType = SnmpValueType.IpAddress;
			}
			else if (typeValue is SnmpCounter32)
			{
				resultValue.StringValue = (typeValue as SnmpCounter32).Value.ToString();
				resultValue.ValueType = SnmpValueType.Counter32;
			}
			else if (typeValue is SnmpGauge32)
			{
				resultValue.StringValue = (typeValue as SnmpGauge32).Value.ToString();
				resultValue.ValueType = SnmpValueType.Gauge32;
			}
			else if (typeValue is SnmpTimeTicks)
			{
				resultValue.StringValue = (typeValue as SnmpTimeTicks).Value.ToString();
				resultValue.ValueType = SnmpValueType.TimeTicks;
			}
			else if (typeValue is SnmpOpaque)
			{
				resultValue.ByteValue = (typeValue as SnmpOpaque).OctectString.OctectValue;
				resultValue.ValueType = SnmpValueType.Opaque;
			}
			else if (typeValue is SnmpCounter64)
			{
				resultValue.StringValue = (typeValue as SnmpCounter64).LongValue.ToString();
				resultValue.ValueType = SnmpValueType.Counter64;
			}
			else if (typeValue is SnmpUInteger32)
			{
				resultValue.StringValue = (typeValue as SnmpUInteger32).UIntegerValue.ToString();
				resultValue.ValueType = SnmpValueType.UInteger32;
			}
			else if (typeValue is SnmpNoSuchObject)
			{
				// The three exception values get fixed text so that a caller reading only
				// StringValue still sees something. The real signal is ValueType.
				resultValue.StringValue = "No Such Object";
				resultValue.ValueType = SnmpValueType.NoSuchObject;
			}
			else if (typeValue is SnmpNoSuchInstance)
			{
				resultValue.StringValue = "No Such Instanse";
				resultValue.ValueType = SnmpValueType.NoSuchInstanse;
			}
			else if (typeValue is SnmpEndOfMibView)
			{
				resultValue.StringValue = "End Of MibView";
				resultValue.ValueType = SnmpValueType.EndOfMibView;
			}
			else
			{
				// An unrecognised ASN.1 type in any binding aborts building the whole dictionary.
				throw new InvalidOperationException("SNMP유형。");
			}
			return resultValue;
		}

		/// <summary>
		/// Report PDU로부터 SNMP Response를 생성합니다
		/// </summary>
		/// <param name="reportPdu">Report PDU</param>
		/// <returns>SNMP Response</returns>
		public static SnmpResponse BuildSnmpResponse(ReportPDU reportPdu)
		{
			// Report and Response share one result shape. ResponseType is what tells them apart.
			return new SnmpResponse()
			{
				ErrorIndex = reportPdu.ErrorIndex.LongValue,
				ErrorStatus = reportPdu.ErrorStatus.LongValue,
				VariableBindings = BuildSnmpDictionary(reportPdu.VariableBindings),
				ResponseType = SnmpResponseType.Report
			};
		}

		/// <summary>
		/// Response PDU로부터 SNMP Response를 생성합니다
		/// </summary>
		/// <param name="responsePdu">Response PDU</param>
		/// <returns>SNMP Response</returns>
		public static SnmpResponse BuildSnmpResponse(GetResponsePDU responsePdu)
		{
			return new SnmpResponse()
			{
				ErrorIndex = responsePdu.ErrorIndex.LongValue,
				ErrorStatus = responsePdu.ErrorStatus.LongValue,
				VariableBindings = BuildSnmpDictionary(responsePdu.VariableBindings),
				ResponseType = SnmpResponseType.Response
			};
		}

		/// <summary>
		/// SNMP 메세지를 생성합니다
		/// </summary>
		/// <param name="snmpVersion">SNMP 버전</param>
		/// <param name="community">커뮤니티</param>
		/// <param name="pdu">메세지에 담을 PDU</param>
		/// <returns>SNMP 메세지</returns>
		public static SnmpMessage BuildSnmpMessage(Asn1Integer snmpVersion, string community, PDUBase pdu)
		{
			// Only v1 and v2c are allowed here. SNMPv3 messages have a different layout and use
			// SnmpV3Message.
			if (snmpVersion != SnmpVersion1 && snmpVersion != SnmpVersion2)
			{
				throw new InvalidOperationException("SNMPV버전1 버전2이 같지 않습니다.");
			}
			return new SnmpMessage()
			{
				Community = new Asn1OctetString(community),
				Version = snmpVersion,
				PDU = pdu
			};
		}
		/// <summary>
		/// Asn1Sequence를 SnmpMessage로 변환합니다
		/// </summary>
		/// <param name="sequence">Asn1Sequaence로 변환된 SnmpMessage 오브젝트</param>
		/// <returns>SNMP 메세지, 버전1 또는 버전2가 아니면 null</returns>
		public static SnmpMessage GetSnmpMessage(Asn1Sequence sequence)
		{
			// A v1/v2c message is the sequence version, community, PDU, in that order.
			Asn1Integer version = sequence[0] as Asn1Integer;
			// Any other version, including a v3 reply, gives null rather than an exception.
			if (version == null || (version != SnmpVersion1 && version != SnmpVersion2))
				return null;
			// The PDU uses a direct cast, so a non-PDU third element throws InvalidCastException.
			// A non-octet-string community, by contrast, becomes null.
			return new SnmpMessage()
			{
				Version = version,
				Community = sequence[1] as Asn1OctetString,
				PDU = (PDUBase)sequence[2]
			};
		}
		public static SnmpMessage GetSnmpMessageAnyVersion(Asn1Sequence sequence)
		{
			// This variant skips the version check and accepts any version value, including null.
			Asn1Integer version = sequence[0] as Asn1Integer;
			return new SnmpMessage()
			{
				Version = version,
				Community = sequence[1] as Asn1OctetString,
				PDU = (PDUBase)sequence[2]
			};
		}

		/// <summary>
		/// Asn1Sequence를 ScopedPDU로 변환합니다
		/// </summary>
		/// <param name="sequence"></param>
		/// <returns></returns>
		public static ScopedPDU GetScopedPDU(Asn1Sequence sequence)
		{
			// The element order is contextEngineID, contextName, PDU. The as casts leave a field
			// null instead of throwing when its element has the wrong type.
			return new ScopedPDU()
			{
				ContextEngineID = sequence[0] as Asn1OctetString,
				ContextName = sequence[1] as Asn1OctetString,
				Data = sequence[2] as PDUBase
			};
		}

		/// <summary>
		/// SNMP V3 메세지로 변환합니다
		/// </summary>
		/// <param name="messageSequence"></param>
		/// <returns></returns>
		public static SnmpV3Message GetSnmpV3Message(Asn1Sequence messageSequence)
		{
			Asn1Integer version = messageSequence[0] as Asn1Integer;
			// Only version 3 is accepted. v1/v2c sequences return null.
			if (version == null || version != SnmpVersion3)
				return null;

			SnmpV3Message snmpV3Message = new SnmpV3Message();
			snmpV3Message.Version = version;

			// Header fields are read by position: msgID, msgMaxSize, msgFlags, msgSecurityModel.
			Asn1Sequence globalData = messageSequence[1] as Asn1Sequence;
			HeaderData headerData = new HeaderData();
			headerData.ID = globalData[0] as Asn1Integer;
			headerData.MaxSize = globalData[1] as Asn1Integer;
			headerData.Flags = globalData[2] as Asn1OctetString;
			headerData.SecurityModel = globalData[3] as Asn1Integer;
			snmpV3Message.GlobalData = headerData;

			// The security parameters arrive as an octet string that itself holds a BER-encoded
			// sequence, so they are decoded a second time.
			Asn1Sequence securityParameters = BERHelper.Decode((messageSequence[2] as Asn1OctetString).OctectValue) as Asn1Sequence;
			UserSecurityModel userSecurityParameters = new UserSecurityModel();
			// The USM fields are read by position: engine ID, boots, time, user name,
			// authentication parameters, privacy parameters.
			userSecurityParameters.AuthoritativeEngineID = securityParameters[0] as Asn1OctetString;
			userSecurityParameters.AuthoritativeEngineBoots = securityParameters[1] as Asn1Integer;
			userSecurityParameters.AuthoritativeEngineTime = securityParameters[2] as Asn1Integer;
			userSecurityParameters.UserName = securityParameters[3] as Asn1OctetString;
			userSecurityParameters.AuthenticationParameters = securityParameters[4] as Asn1OctetString;
			userSecurityParameters.PrivacyParameters = securityParameters[5] as Asn1OctetString;
			snmpV3Message.SecurityParameters = userSecurityParameters;

			Asn1Type pduType = messageSequence[3];
			ScopedPduData pduData = new ScopedPduData();
			// The scoped PDU is an octet string when the message is encrypted and a plain sequence
			// otherwise. Both forms are kept, and anything else throws.
			if (pduType is Asn1OctetString)
				pduData.SetValue(pduType as Asn1OctetString);
			else if (pduType is Asn1Sequence)
				pduData.SetValue(GetScopedPDU(pduType as Asn1Sequence));
			else
				throw new InvalidCastException("ScopedPduData 오류가 발생했습니다");
			snmpV3Message.PDU = pduData;

			return snmpV3Message;
		}

		#endregion
	}
}
