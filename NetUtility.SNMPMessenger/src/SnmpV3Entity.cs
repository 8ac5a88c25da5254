/*
 * Implements an SNMPv3 endpoint in two layers. The static layer keeps this process's own engine
 * ID, boot and time counters. It also turns every raw message from MessageDispatcher into a
 * SnmpV3TrapArg or SnmpV3RequestArg and raises it on OnReceiveEveryTrap or OnReceiveEveryRequest.
 * Each instance holds one target's address and credentials, keeps only the events from that
 * target's IP, checks their MAC, decrypts them when needed and raises them again on its own
 * events. Outgoing messages take one path: GetEmptyMessage builds a skeleton, the caller fills in
 * the PDU and engine fields, EncryptMessage runs, then AuthenticateMessage runs, and the result is
 * BER-encoded and sent. The static request helpers find the engine first with DiscoveryEntity; the
 * instance helpers use TargetEngineID, TargetEngineBoot and TargetEngineTime, which SyncEngineInfo
 * fills and a per-instance timer keeps advancing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Timers;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// SNMP Version3 으로 통신을 할 수 있는 client 를 표현함 
    /// </summary>
    public sealed class SnmpV3Entity : IDisposable
    {
        #region constructors
        /// <summary>
        /// Runs once, before the class is first used. From then on the own-engine clock is ticking
        /// and both dispatcher handlers are attached, so received messages start turning into
        /// static events whether or not any instance exists.
        /// </summary>
        static SnmpV3Entity()
        {
            // A 1000 ms interval makes _selfEngineTime count whole seconds since the type was
            // initialized.
            _selfEngineTimeTimer = new Timer(1000.0);
            // 초기 Engine Boot 는 1 이다
            _selfEngineBoot = 1;
            // 초기 Engine Time 은 1 이다
            _selfEngineTime = 1;

            // Each process start gets its own engine ID because part of it comes from a new GUID.
            Guid guid = Guid.NewGuid();
            byte[] guidbytes = guid.ToByteArray();
            // The array is 12 bytes long. Its first five bytes stay exactly as written here, and
            // only positions 5 to 11 are filled from the GUID.
            byte[] engID = { 0xff, 0xff, 0xff, 0xff, 0xff, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            // Copies GUID bytes 0 to 6 into engID positions 5 to 11, replacing the seven trailing
            // zeros of the literal.
            Array.Copy(guidbytes, 0, engID, 5, 7);
            // SelfEngineID has a public setter, so callers may replace this generated ID later.
            // All sends that use the own engine read the current value at call time.
            SelfEngineID = engID;

            // The handler is attached before Start so that the first tick is already counted.
            _selfEngineTimeTimer.Elapsed += new ElapsedEventHandler(SelfEngineTimeTimer_Elapsed);
            // The timer keeps running for the life of the process; nothing in this class stops the
            // static timer.
            _selfEngineTimeTimer.Start();

            // These subscriptions are static and never removed. Every incoming request and trap
            // passes through the handlers below exactly once and is then fanned out to instances
            // through the static events.
            MessageDispatcher.OnReceiveRequest += new EventHandler<MessageDispatcherArg>(MessageDispatcher_OnReceiveRequest);
            MessageDispatcher.OnReceiveTrap += new EventHandler<MessageDispatcherArg>(MessageDispatcher_OnReceiveTrap);
        }
        /// <summary>
        /// 자체 엔지니 정보와 관련된 정도를 주기적으로 관리한다
        /// </summary>
        private static void SelfEngineTimeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Errors in the tick are caught so that an exception does not escape the timer
            // callback. A failure resets the counters instead of leaving them in an unknown state.
            try
            {
                // Time grows by one per tick. When it reaches int.MaxValue it restarts at 1 and
                // boot is raised by one, so for example time = int.MaxValue and boot = 5 become
                // time = 1 and boot = 6.
                if (_selfEngineTime < int.MaxValue)
                    System.Threading.Interlocked.Increment(ref _selfEngineTime);
                else
                {
                    // Wrapping restarts at 1, the same starting value the static constructor uses,
                    // not 0.
                    _selfEngineTime = 1;

                    // Boot wraps the same way: at int.MaxValue it goes back to 1 instead of
                    // overflowing to a negative value.
                    if (_selfEngineBoot < int.MaxValue)
                        System.Threading.Interlocked.Increment(ref _selfEngineBoot);
                    else
                        _selfEngineBoot = 1;
                }
            }
            catch
            {
                // Any exception during the tick puts both counters back to their initial value of
                // 1.
                _selfEngineTime = 1;
                _selfEngineBoot = 1;
            }
        }
        /// <summary>
        /// V3 trap 용 Arguments 의 값을 입력
        /// </summary>
        /// <param name="v3Trap"></param>
        /// <param name="trapPdu"></param>
        private static void FillSnmpV3TrapArg(SnmpV3TrapArg v3Trap, TrapV2PDU trapPdu)
        {
            // Copies the header fields first. Afterwards the sysUpTime and trap OID bindings are
            // moved into their own properties and everything else goes into VariableBindings. Both
            // the plain receive path and DecryptTrap use this method.
            v3Trap.RequestID = trapPdu.RequestID.LongValue;
            v3Trap.ErrorStatus = trapPdu.ErrorStatus.LongValue;
            v3Trap.ErrorIndex = trapPdu.ErrorIndex.LongValue;

            // When no binding carries the sysUpTime OID, FirstOrDefault yields null and SysUpTime
            // keeps its previous value. After an encrypted receive followed by DecryptTrap, that
            // value is the -1 set by the receive handler. The cast assumes the first element of
            // every binding is an object identifier.
            Asn1Sequence sysUpTimeSeq = trapPdu.VariableBindings.FirstOrDefault(m => (Asn1ObjectIdentifier)m[0] == SnmpHelper.TrapSysUpTimeOid);
            if (sysUpTimeSeq != null)
                v3Trap.SysUpTime = ((SnmpTimeTicks)sysUpTimeSeq[1]).Value;

            // SnmpTrap-V2-SMI 즉 1.3.6.1.6.3.1.1.4.1  각 벤더 마다 고유한 OID 를 부여받음
            Asn1Sequence sysTypeSeq = trapPdu.VariableBindings.FirstOrDefault(m => (Asn1ObjectIdentifier)m[0] == SnmpHelper.TrapTypeOid);
            // A missing trap OID binding leaves SnmpTrapOid unchanged, which is null when the trap
            // first arrived encrypted.
            if (sysTypeSeq != null)
            {
                Asn1ObjectIdentifier trapObjectID = (Asn1ObjectIdentifier)sysTypeSeq[1];
                v3Trap.SnmpTrapOid = trapObjectID.ToString();
            }

            // 한번 사용된 객체는 modify 즉 수정이 불가능하므로 remove 를 위해 List 형식으로 변환
            List<Asn1Sequence> convertedTrapList = new List<Asn1Sequence>(trapPdu.VariableBindings);
            // Removing both special bindings means VariableBindings carries only the payload. A
            // trap with sysUpTime, trap OID and two data bindings ends up with a dictionary of two
            // entries.
            convertedTrapList.RemoveAll(s => (Asn1ObjectIdentifier)s[0] == SnmpHelper.TrapSysUpTimeOid || (Asn1ObjectIdentifier)s[0] == SnmpHelper.TrapTypeOid);

            v3Trap.VariableBindings = SnmpHelper.BuildSnmpDictionary(convertedTrapList);
            // The arg is marked plain because its fields now hold decoded values.
            v3Trap.IsEncrypted = false;
        }
        /// <summary>
        /// RemoteAgent 에서 SnmpTrap 을 받을 때 발생하는 이벤트
        /// </summary>
        private static void MessageDispatcher_OnReceiveTrap(object sender, MessageDispatcherArg e)
        {
            // The dispatcher passes the remote endpoint as the sender. Its address and port are
            // copied into the arg below.
            IPEndPoint ipepSender = sender as IPEndPoint;
            // A buffer that does not decode into a v3 message gives null here, and the trap is
            // dropped without raising any event.
            SnmpV3Message message = SnmpHelper.GetSnmpV3Message(BERHelper.Decode(e.Message) as Asn1Sequence);
            if (message != null)
            {
                SnmpV3TrapArg trapArg = new SnmpV3TrapArg();
                // The raw bytes are kept so that CheckTrapMsgAuthCode can later decode and
                // re-encode the exact message to verify its MAC.
                trapArg.WholeMsgBytes = e.Message;
                trapArg.GlobalDataID = message.GlobalData.ID.LongValue;
                trapArg.GlobalDataSecurityModel = message.GlobalData.SecurityModel.LongValue;
                // Only the first byte of the flags octet string is read and cast to
                // SnmpV3MsgFlags.
                trapArg.GlobalDataFlags = (SnmpV3MsgFlags)message.GlobalData.Flags.OctectValue[0];
                // The received MAC and privacy parameters are copied so that later checks and
                // decryption can work from the arg alone, without the original message object.
                trapArg.AuthenticationParameter = message.SecurityParameters.AuthenticationParameters.OctectValue;
                trapArg.PrivacyParameters = message.SecurityParameters.PrivacyParameters.OctectValue;
                trapArg.AuthoritativeEngineID = message.SecurityParameters.AuthoritativeEngineID.OctectValue;
                trapArg.AuthoritativeEngineBoots = message.SecurityParameters.AuthoritativeEngineBoots.LongValue;
                trapArg.AuthoritativeEngineTime = message.SecurityParameters.AuthoritativeEngineTime.LongValue;
                trapArg.SenderIP = ipepSender.Address.ToString();
                trapArg.SenderPort = ipepSender.Port;
                // UserName is stored as a string here. DecryptTrap later turns this string back
                // into an octet string for the USM.
                trapArg.UserName = message.SecurityParameters.UserName.ToString();

                // The PDU choice shows whether privacy was applied. An octet string means the
                // scoped PDU is encrypted and cannot be read until DecryptTrap succeeds.
                if (message.PDU.ChoiceValue is Asn1OctetString)
                {
                    // Encrypted OctetString
                    trapArg.IsEncrypted = true;
                    // The ciphertext is kept so that DecryptTrap can run on the arg later,
                    // possibly from an instance handler.
                    trapArg.EncryptedData = message.PDU.EncryptedPDU.OctectValue;

                    // 초기화
                    trapArg.RequestID = -1;
                    // The -1 and null values mark the PDU fields as unknown until decryption.
                    // FillSnmpV3TrapArg overwrites them only for the parts it finds.
                    trapArg.SysUpTime = -1;
                    trapArg.SnmpTrapOid = null;
                    trapArg.ErrorStatus = -1;
                    trapArg.ErrorIndex = -1;
                    trapArg.VariableBindings = null;
                }
                else if (message.PDU.ChoiceValue is ScopedPDU)
                {
                    // Non-Encrypted
                    TrapV2PDU trapPdu = message.PDU.PlainText.Data as TrapV2PDU;
                    // A plain scoped PDU that does not carry a TrapV2PDU ends the handler early,
                    // and no event is raised for it.
                    if (trapPdu == null)
                        return;
                    FillSnmpV3TrapArg(trapArg, trapPdu);
                }
                else
                    throw new InvalidOperationException("ScopedPdu 의 예기치 않은 유형");

                // Raised asynchronously with a null sender. Instance handlers select their own
                // traps by comparing SenderIP with TargetIP.
                EventHelper.InvokeAsync(OnReceiveEveryTrap, null, trapArg);
            }
        }
        /// <summary>
        /// trap 을 복호화 한다.
        /// </summary>
        /// <returns>복호화 실패할 시 false 리턴</returns>
        public static bool DecryptTrap(SnmpV3TrapArg v3Trap, SnmpV3AuthenticateMode authMode, SnmpV3PrivacyMode privMode, string privPassword)
        {
            // Any exception in key setup, decryption, decoding or filling is turned into a false
            // return. Filling runs last, so a failure before it leaves the arg still marked
            // encrypted with its -1 and null values.
            try
            {
                AuthenticationBase authentication = SecurityFactory.GetAuthentication(authMode);
                authentication.GetLocalKey(privPassword, v3Trap.AuthoritativeEngineID);
                PrivacyBase privacy = SecurityFactory.GetPrivacy(privMode);
                // The USM is rebuilt from the stored fields, because the privacy implementation
                // takes its parameters from the security model, not from the arg.
                UserSecurityModel usm = new UserSecurityModel();
                usm.UserName = new Asn1OctetString(v3Trap.UserName);
                usm.PrivacyParameters = new Asn1OctetString(v3Trap.PrivacyParameters);
                usm.AuthenticationParameters = new Asn1OctetString(v3Trap.AuthenticationParameter);
                usm.AuthoritativeEngineID = new Asn1OctetString(v3Trap.AuthoritativeEngineID);
                usm.AuthoritativeEngineBoots = new Asn1Integer(v3Trap.AuthoritativeEngineBoots);
                usm.AuthoritativeEngineTime = new Asn1Integer(v3Trap.AuthoritativeEngineTime);

                // Decrypts the stored ciphertext with privPassword and the message's privacy
                // parameters, BER-decodes the plain bytes and takes the scoped PDU from the
                // resulting sequence.
                ScopedPDU unEncryptedPdu = SnmpHelper.GetScopedPDU(BERHelper.Decode(privacy.Decrypt(v3Trap.EncryptedData, privPassword, authentication, usm)) as Asn1Sequence);
                // If the decrypted PDU is not a TrapV2PDU, this is null. FillSnmpV3TrapArg then
                // fails on its first field access, and the catch returns false.
                TrapV2PDU trapPdu = unEncryptedPdu.Data as TrapV2PDU;

                FillSnmpV3TrapArg(v3Trap, trapPdu);
                v3Trap.IsEncrypted = false;
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Trap 수신자 가 정당한 송신자인지 검증합니다
        /// </summary>
        public static bool CheckTrapMsgAuthCode(SnmpV3TrapArg v3Trap, SnmpV3AuthenticateMode authMode, string authPassword)
        {
            // The MAC is recomputed the same way the sender built it. The stored bytes are
            // decoded, the auth field is replaced by the placeholder, the message is re-encoded,
            // and a MAC is taken with a key localized from authPassword and the engine ID. The
            // result is compared byte for byte with the received value.
            bool bCheck = false;
            Asn1Sequence orgSeqMsg = BERHelper.Decode(v3Trap.WholeMsgBytes) as Asn1Sequence;
            SnmpV3Message orgMsg = SnmpHelper.GetSnmpV3Message(orgSeqMsg);
            // Putting the placeholder back mirrors AuthenticateMessage, which computed the MAC
            // while this same placeholder sat in the field.
            orgMsg.SecurityParameters.AuthenticationParameters = SnmpHelper.EmptyAuthParameter;
            byte[] actAuthCode = GetMessageAuthCode(BERHelper.Encode(orgMsg), v3Trap.AuthoritativeEngineID, authPassword, authMode);
            // SequenceEqual needs equal length and equal bytes, so a truncated or longer received
            // MAC never matches.
            if (actAuthCode.SequenceEqual(v3Trap.AuthenticationParameter))
                bCheck = true;
            return bCheck;
        }
        /// <summary>
        /// Request 수신자가 정당한 송신자인지 검증합니다
        /// </summary>
        public static bool CheckRequestMsgAuthCode(SnmpV3RequestArg v3Request, SnmpV3AuthenticateMode authMode, string authPassword)
        {
            // Same recomputation as CheckTrapMsgAuthCode, reading from the request arg, whose
            // received MAC is named AuthenticationParameters.
            bool bCheck = false;
            Asn1Sequence orgSeqMsg = BERHelper.Decode(v3Request.WholeMsgBytes) as Asn1Sequence;
            SnmpV3Message orgMsg = SnmpHelper.GetSnmpV3Message(orgSeqMsg);
            orgMsg.SecurityParameters.AuthenticationParameters = SnmpHelper.EmptyAuthParameter;
            byte[] actAuthCode = GetMessageAuthCode(BERHelper.Encode(orgMsg), v3Request.AuthoritativeEngineID, authPassword, authMode);
            if (actAuthCode.SequenceEqual(v3Request.AuthenticationParameters))
                bCheck = true;
            return bCheck;
        }
        /// <summary>
        /// Request 를 복호화
        /// </summary>
        /// <returns>복호화 실패할 시 false 리턴</returns>
        public static bool DecryptRequest(SnmpV3RequestArg v3Request, SnmpV3AuthenticateMode authMode, SnmpV3PrivacyMode privMode, string privPassword)
        {
            // Works like DecryptTrap, except that any scoped PDU type is accepted, because
            // FillSnmpV3RequestArg sorts by PDU type itself.
            bool bDecpryFaild;
            try
            {
                AuthenticationBase authentication = SecurityFactory.GetAuthentication(authMode);
                authentication.GetLocalKey(privPassword, v3Request.AuthoritativeEngineID);
                PrivacyBase privacy = SecurityFactory.GetPrivacy(privMode);
                UserSecurityModel usm = new UserSecurityModel();
                // The raw user-name octets are used here instead of the string, so bytes that do
                // not survive string conversion are kept exactly as received.
                usm.UserName = new Asn1OctetString(v3Request.UserNameBytes);
                usm.PrivacyParameters = new Asn1OctetString(v3Request.PrivacyParameters);
                usm.AuthenticationParameters = new Asn1OctetString(v3Request.AuthenticationParameters);
                usm.AuthoritativeEngineID = new Asn1OctetString(v3Request.AuthoritativeEngineID);
                usm.AuthoritativeEngineBoots = new Asn1Integer(v3Request.AuthoritativeEngineBoots);
                usm.AuthoritativeEngineTime = new Asn1Integer(v3Request.AuthoritativeEngineTime);

                ScopedPDU unEncryptedPdu = SnmpHelper.GetScopedPDU(BERHelper.Decode(privacy.Decrypt(v3Request.EncryptedData, privPassword, authentication, usm)) as Asn1Sequence);

                // Only runs when decryption and decoding both succeeded. Otherwise the arg keeps
                // the -1 and null values set by the receive handler.
                FillSnmpV3RequestArg(v3Request, unEncryptedPdu);
                v3Request.IsEncrypted = false;
                bDecpryFaild = false;
            }
            catch
            {
                // Every exception is reported as a failure; the flag is inverted on return, so
                // true means the decryption succeeded.
                bDecpryFaild = true;
            }
            return !bDecpryFaild;
        }
        /// <summary>
        /// Password 와 EngineID 로 지역화 ID를 생성
        /// </summary>
        public static byte[] GetLocalKey(string password, SnmpV3AuthenticateMode authMode, byte[] engineID)
        {
            // The same password gives a different local key for each engine ID. The key must
            // therefore be derived with the ID of the engine that will check it.
            return SecurityFactory.GetAuthentication(authMode).GetLocalKey(password, engineID);
        }
        /// <summary>
        /// V3 Request 인수를 유형에 맞춰 채워준다
        /// </summary>
        private static void FillSnmpV3RequestArg(SnmpV3RequestArg requestArg, ScopedPDU scopedPdu)
        {
            // The context engine ID and name are copied for every PDU type before the branch on
            // type.
            requestArg.ScopedPduEngineID = scopedPdu.ContextEngineID.OctectValue;
            requestArg.ScopedPduEngineName = scopedPdu.ContextName.OctectValue;
            requestArg.ScopedPduEngineNameString = scopedPdu.ContextName.ToString();
            if (scopedPdu.Data is GetRequestPDU)
            {
                GetRequestPDU getRequstPdu = scopedPdu.Data as GetRequestPDU;
                requestArg.RequestType = SnmpV3RequestType.Get;
                requestArg.RequestID = getRequstPdu.RequestID.LongValue;
                // In Get, GetNext, Set and Inform PDUs these two positions hold error status and
                // error index. GetBulk reuses the same positions for non-repeaters and
                // max-repetitions, and the arg stores both in NonRepeaters and MaxRepetitions.
                requestArg.NonRepeaters = getRequstPdu.ErrorStatus.LongValue;
                requestArg.MaxRepetitions = getRequstPdu.ErrorIndex.LongValue;
                // Only Inform carries sysUpTime and a trap OID, so the other request types get 0
                // and an empty string.
                requestArg.SysUpTime = 0;
                requestArg.SnmpTrapOid = String.Empty;
                // For these request types all bindings go into the dictionary unchanged; nothing
                // is removed.
                requestArg.VariableBindings = SnmpHelper.BuildSnmpDictionary(getRequstPdu.VariableBindings);
            }
            else if (scopedPdu.Data is GetNextRequestPDU)
            {
                GetNextRequestPDU getNextRequstPdu = scopedPdu.Data as GetNextRequestPDU;
                requestArg.RequestType = SnmpV3RequestType.GetNext;
                requestArg.RequestID = getNextRequstPdu.RequestID.LongValue;
                requestArg.NonRepeaters = getNextRequstPdu.ErrorStatus.LongValue;
                requestArg.MaxRepetitions = getNextRequstPdu.ErrorIndex.LongValue;
                requestArg.SysUpTime = 0;
                requestArg.SnmpTrapOid = String.Empty;
                requestArg.VariableBindings = SnmpHelper.BuildSnmpDictionary(getNextRequstPdu.VariableBindings);
            }
            else if (scopedPdu.Data is GetBulkRequestPDU)
            {
                GetBulkRequestPDU bulkRequstPdu = scopedPdu.Data as GetBulkRequestPDU;
                requestArg.RequestType = SnmpV3RequestType.GetBulk;
                requestArg.RequestID = bulkRequstPdu.RequestID.LongValue;
                // GetBulk has its own properties for these two values, so they are read directly
                // and not through the error fields.
                requestArg.NonRepeaters = bulkRequstPdu.NonRepeaters.LongValue;
                requestArg.MaxRepetitions = bulkRequstPdu.MaxRepetitions.LongValue;
                requestArg.SysUpTime = 0;
                requestArg.SnmpTrapOid = String.Empty;
                requestArg.VariableBindings = SnmpHelper.BuildSnmpDictionary(bulkRequstPdu.VariableBindings);
            }
            else if (scopedPdu.Data is SetRequestPDU)
            {
                SetRequestPDU setRequstPdu = scopedPdu.Data as SetRequestPDU;
                requestArg.RequestType = SnmpV3RequestType.Set;
                requestArg.RequestID = setRequstPdu.RequestID.LongValue;
                requestArg.NonRepeaters = setRequstPdu.ErrorStatus.LongValue;
                requestArg.MaxRepetitions = setRequstPdu.ErrorIndex.LongValue;
                requestArg.SysUpTime = 0;
                requestArg.SnmpTrapOid = String.Empty;
                requestArg.VariableBindings = SnmpHelper.BuildSnmpDictionary(setRequstPdu.VariableBindings);
            }
            else if (scopedPdu.Data is InformRequestPDU)
            {
                InformRequestPDU informRequstPdu = scopedPdu.Data as InformRequestPDU;
                requestArg.RequestType = SnmpV3RequestType.Inform;
                requestArg.RequestID = informRequstPdu.RequestID.LongValue;
                requestArg.NonRepeaters = informRequstPdu.ErrorStatus.LongValue;
                requestArg.MaxRepetitions = informRequstPdu.ErrorIndex.LongValue;

                // Inform is handled like a trap. A missing sysUpTime binding leaves SysUpTime at
                // its previous value, which is -1 after an encrypted receive.
                Asn1Sequence sysUpTimeSeq = informRequstPdu.VariableBindings.FirstOrDefault(m => (Asn1ObjectIdentifier)m[0] == SnmpHelper.TrapSysUpTimeOid);
                if (sysUpTimeSeq != null)
                    requestArg.SysUpTime = ((SnmpTimeTicks)sysUpTimeSeq[1]).Value;

                Asn1Sequence sysTypeSeq = informRequstPdu.VariableBindings.FirstOrDefault(m => (Asn1ObjectIdentifier)m[0] == SnmpHelper.TrapTypeOid);
                if (sysTypeSeq != null)
                {
                    Asn1ObjectIdentifier trapObjectID = (Asn1ObjectIdentifier)sysTypeSeq[1];
                    requestArg.SnmpTrapOid = trapObjectID.ToString();
                }

                // 한번 사용된 객체는 modify 즉 수정이 불가능하므로 remove 를 위해 List 형식으로 변환
                List<Asn1Sequence> convertedTrapList = new List<Asn1Sequence>(informRequstPdu.VariableBindings);
                // Removes the sysUpTime and trap OID bindings so that only payload bindings reach
                // VariableBindings. Five bindings including both special ones leave three.
                convertedTrapList.RemoveAll(s => (Asn1ObjectIdentifier)s[0] == SnmpHelper.TrapSysUpTimeOid || (Asn1ObjectIdentifier)s[0] == SnmpHelper.TrapTypeOid);

                requestArg.VariableBindings = SnmpHelper.BuildSnmpDictionary(convertedTrapList);
            }
            // Runs for every PDU type. A type that matches none of the branches is therefore also
            // marked plain, with its type-specific fields left as they were.
            requestArg.IsEncrypted = false;
        }
        /// <summary>
        /// RemoteAgent 에서 SnmpRequest 을 받을 때 발생하는 이벤트
        /// </summary>
        private static void MessageDispatcher_OnReceiveRequest(object sender, MessageDispatcherArg e)
        {
            // The dispatcher passes the remote endpoint as the sender, as it does for traps.
            IPEndPoint ipepSender = sender as IPEndPoint;
            // A buffer that is not a v3 message gives null and is dropped without an event.
            SnmpV3Message message = SnmpHelper.GetSnmpV3Message(BERHelper.Decode(e.Message) as Asn1Sequence);
            if (message != null)
            {
                SnmpV3RequestArg requestArg = new SnmpV3RequestArg();
                // The raw bytes are kept for CheckRequestMsgAuthCode. Unlike the trap path,
                // MaxSize and the raw user-name bytes are also copied, for replies and for
                // DecryptRequest.
                requestArg.WholeMsgBytes = e.Message;
                requestArg.SenderIP = ipepSender.Address.ToString();
                requestArg.SenderPort = ipepSender.Port;
                requestArg.GlobalDataID = message.GlobalData.ID.LongValue;
                requestArg.GlobalDataMaxSize = message.GlobalData.MaxSize.LongValue;
                requestArg.GlobalDataMsgFlags = (SnmpV3MsgFlags)message.GlobalData.Flags.OctectValue[0];
                requestArg.GlobalDataSecurityModel = message.GlobalData.SecurityModel.LongValue;
                requestArg.AuthenticationParameters = message.SecurityParameters.AuthenticationParameters.OctectValue;
                requestArg.AuthoritativeEngineID = message.SecurityParameters.AuthoritativeEngineID.OctectValue;
                requestArg.AuthoritativeEngineBoots = message.SecurityParameters.AuthoritativeEngineBoots.LongValue;
                requestArg.AuthoritativeEngineTime = message.SecurityParameters.AuthoritativeEngineTime.LongValue;
                requestArg.UserName = message.SecurityParameters.UserName.ToString();
                requestArg.UserNameBytes = message.SecurityParameters.UserName.OctectValue;
                requestArg.PrivacyParameters = message.SecurityParameters.PrivacyParameters.OctectValue;

                // An octet string choice means the scoped PDU is encrypted and stays unreadable
                // until DecryptRequest runs.
                if (message.PDU.ChoiceValue is Asn1OctetString)
                {
                    // Encrypted OctetString
                    requestArg.IsEncrypted = true;
                    requestArg.EncryptedData = message.PDU.EncryptedPDU.OctectValue;

                    // 초기화
                    requestArg.ScopedPduEngineID = null;
                    // Every PDU-derived field is set to null, -1 or Unknown so that handlers can
                    // tell an undecrypted request from a decoded one.
                    requestArg.ScopedPduEngineName = null;
                    requestArg.ScopedPduEngineNameString = null;
                    requestArg.RequestType = SnmpV3RequestType.Unknown;
                    requestArg.RequestID = -1;
                    requestArg.NonRepeaters = -1;
                    requestArg.MaxRepetitions = -1;
                    requestArg.SnmpTrapOid = null;
                    requestArg.SysUpTime = -1;
                    requestArg.VariableBindings = null;
                }
                else if (message.PDU.ChoiceValue is ScopedPDU)
                {
                    // Non-Encrypted
                    FillSnmpV3RequestArg(requestArg, message.PDU.ChoiceValue as ScopedPDU);
                }
                // Unlike the trap path, a choice that is neither an octet string nor a scoped PDU
                // is not an error here. The event is still raised, with only the header and
                // security fields filled in.
                EventHelper.InvokeSafe(OnReceiveEveryRequest, null, requestArg);
            }
        }
        /// <summary>
        /// V3 메시지 옵션을 결정
        /// </summary>
        /// <returns></returns>
        private static SnmpV3MsgFlags GetMsgFlags(SnmpV3AuthenticateMode authMode, SnmpV3PrivacyMode privMode, bool isReportable)
        {
            // The flags start empty, and each condition ORs in one bit. Reportable with no auth
            // and no privacy gives just Reportable; auth and privacy without reportable give
            // AuthFlag | PrivFlag.
            SnmpV3MsgFlags msgFlag = SnmpV3MsgFlags.None;
            if (isReportable)
                msgFlag |= SnmpV3MsgFlags.Reportable;
            if (privMode != SnmpV3PrivacyMode.None)
                msgFlag |= SnmpV3MsgFlags.PrivFlag;
            if (authMode != SnmpV3AuthenticateMode.None)
                msgFlag |= SnmpV3MsgFlags.AuthFlag;
            return msgFlag;
        }

        /// <summary>
        /// V3 메시지를 생성해서 보낸다 : 사용자가 Enginer ID 를 지정할수 ㅇ음
        /// </summary>
        public static void SendResponse(string targetIP, int targetPort, string userName, SnmpV3AuthenticateMode authMode, string authPassword,
            SnmpV3PrivacyMode privMode, string privPassword, byte[] engineID, byte[] contextName, long engineBoot, long engineTime, long dataID, long maxSize,
            long requestID, long errorStatus, long errorIndex, SnmpResponseType responseType, SnmpParameters variableBindings)
        {
            // Only Response and Report are supported. Any other type throws before a message is
            // built or anything is sent.
            PDUBase pdu = null;
            switch (responseType)
            {
                case SnmpResponseType.Response:
                    pdu = SnmpHelper.BuildResponsePdu(requestID, errorStatus, errorIndex, variableBindings);
                    break;
                case SnmpResponseType.Report:
                    pdu = SnmpHelper.BuildReportPdu(requestID, errorStatus, errorIndex, variableBindings);
                    break;
                default:
                    throw new InvalidOperationException("응답 은 현재 지원되지 않는 유형입니다");
            }
            // Starts from the skeleton message. Every header and security field needed for the
            // reply is overwritten below.
            SnmpV3Message message = GetEmptyMessage();
            message.PDU.PlainText.Data = pdu;
            // The answer is scoped to this engine and the request's context, as the requester checks.
            message.PDU.PlainText.ContextEngineID = new Asn1OctetString(engineID);
            // contextName is wrapped as given. A null array depends on Asn1OctetString's handling.
            message.PDU.PlainText.ContextName = new Asn1OctetString(contextName);
            // The caller's message ID and max size are written unchanged, so the reply carries
            // whatever ID the caller passes in.
            message.GlobalData.ID = new Asn1Integer(dataID);
            message.GlobalData.MaxSize = new Asn1Integer(maxSize);

            // Replies are never sent with the reportable flag, only with the auth and privacy bits
            // that match the modes.
            SnmpV3MsgFlags msgFlag = GetMsgFlags(authMode, privMode, false);
            message.GlobalData.Flags = new Asn1OctetString(new byte[] { (byte)msgFlag });
            message.SecurityParameters.AuthoritativeEngineID = new Asn1OctetString(engineID);
            message.SecurityParameters.AuthoritativeEngineBoots = new Asn1Integer(engineBoot);
            message.SecurityParameters.AuthoritativeEngineTime = new Asn1Integer(engineTime);
            message.SecurityParameters.UserName = new Asn1OctetString(userName);
            // Encryption must come first: the MAC is computed over the encoded message with the
            // encrypted PDU in place. Swapping the two calls would leave a MAC over the plaintext
            // form, and the receiver's check would fail.
            EncryptMessage(message, privPassword, authMode, privMode);
            AuthenticateMessage(message, authPassword, authMode);
            // Nothing may change the message after AuthenticateMessage, or the encoded bytes would
            // no longer match the MAC.
            byte[] messageBytes = BERHelper.Encode(message);
            // IPAddress.Parse throws on a malformed address. That happens after encoding, but
            // before anything is sent.
            IPEndPoint ipep = new IPEndPoint(IPAddress.Parse(targetIP), targetPort);
            MessageDispatcher.SendResponse(messageBytes, ipep);
        }
        /// <summary>
        /// V3 메시지를 생성해서 보낸다 : Enginer ID 은 Agent 의 ID 로 설정됨
        /// </summary>
        public static void SendResponse(string targetIP, int targetPort, string userName, SnmpV3AuthenticateMode authMode, string authPassword,
            SnmpV3PrivacyMode privMode, string privPassword, byte[] contextName, long dataID, long maxSize,
            long requestID, long errorStatus, long errorIndex, SnmpResponseType responseType, SnmpParameters variableBindings)
        {
            // SelfEngineBoot and SelfEngineTime are read at the moment of the call, so the reply
            // carries this process's current clock values.
            SendResponse(targetIP, targetPort, userName, authMode, authPassword, privMode, privPassword,
                SelfEngineID, contextName, SelfEngineBoot, SelfEngineTime, dataID, maxSize, requestID,
                errorStatus, errorIndex, responseType, variableBindings);
        }
        /// <summary>
        /// V3 메시지를 생성해서 보낸다
        /// </summary>
        public static void SendResponse(string targetIP, int targetPort, string userName, SnmpV3AuthenticateMode authMode, string authPassword,
            SnmpV3PrivacyMode privMode, string privPassword, byte[] engineID, byte[] contextName, long engineBoot, long engineTime, long dataID, long maxSize,
            long requestID, long errorStatus, long errorIndex, SnmpResponseType responseType,
            long sysUpTime, string snmpTrapOid, SnmpParameters variableBindings)
        {
            // Builds a new binding list with sysUpTime first and the trap OID second, followed by
            // the caller's bindings in their own order.
            SnmpParameters newVariableBindings = new SnmpParameters();
            newVariableBindings.AddTimeTicks(SnmpHelper.TrapSysUpTimeOid.ToString(), sysUpTime.ToString());
            // Calls ToString on snmpTrapOid, so a null trap OID throws here before anything is
            // sent.
            newVariableBindings.AddObjectIdentifier(SnmpHelper.TrapTypeOid.ToString(), snmpTrapOid.ToString());
            // A null variableBindings is allowed and results in a message with only the two
            // leading bindings.
            if (variableBindings != null)
                newVariableBindings.AddOidValues(variableBindings.OidValues);
            
            SendResponse(targetIP, targetPort, userName, authMode, authPassword, privMode, privPassword,
                    engineID, contextName, engineBoot, engineTime, dataID, maxSize, requestID,
                    errorStatus, errorIndex, responseType, newVariableBindings);
        }
        /// <summary>
        /// V3 메시지를 생성해서 보낸다
        /// </summary>
        public static void SendResponse(string targetIP, int targetPort, string userName, SnmpV3AuthenticateMode authMode, string authPassword,
            SnmpV3PrivacyMode privMode, string privPassword, byte[] contextName, long dataID, long maxSize,
            long requestID, long errorStatus, long errorIndex, SnmpResponseType responseType,
            long sysUpTime, string snmpTrapOid, SnmpParameters variableBindings)
        {
            SendResponse(targetIP, targetPort, userName, authMode, authPassword, privMode, privPassword,
                SelfEngineID, contextName, SelfEngineBoot, SelfEngineTime, dataID, maxSize, requestID,
                errorStatus, errorIndex, responseType, sysUpTime, snmpTrapOid, variableBindings);
        }
        /// <summary>
        /// V3 Response 패킷을 생성하고 보낸다
        /// </summary>
        public void SendResponse(byte[] engineID, long engineBoot, long engineTime, byte[] contextName, long dataID, long maxSize,
            long requestID, long errorStatus, long errorIndex, SnmpResponseType responseType,
            long sysUpTime, string snmpTrapOid, SnmpParameters variableBindings)
        {
            // The instance overloads fill in the target's address, user and credentials from this
            // entity's properties and forward to the static senders.
            SendResponse(TargetIP, TargetPort, TargetUserName, TargetAuthMode, TargetAuthPassword, TargetPrivMode, TargetPrivPassword,
                engineID, contextName, engineBoot, engineTime, dataID, maxSize, requestID, errorStatus, errorIndex, responseType,
                sysUpTime, snmpTrapOid, variableBindings);
        }
        /// <summary>
        /// V3 Response 패킷을 생성하고 보낸다
        /// </summary>
        public void SendResponse(byte[] contextName, long dataID, long maxSize,
            long requestID, long errorStatus, long errorIndex, SnmpResponseType responseType,
            long sysUpTime, string snmpTrapOid, SnmpParameters variableBindings)
        {
            // Uses the own engine's ID, boot and time instead of the target's values.
            SendResponse(TargetIP, TargetPort, TargetUserName, TargetAuthMode, TargetAuthPassword, TargetPrivMode, TargetPrivPassword,
                SelfEngineID, contextName, SelfEngineBoot, SelfEngineTime, dataID, maxSize, requestID, errorStatus, errorIndex,
                responseType, sysUpTime, snmpTrapOid, variableBindings);
        }
        /// <summary>
        /// V3 Response 패킷을 생성하고 보낸다
        /// </summary>
        public void SendResponse(byte[] engineID, long engineBoot, long engineTime, byte[] contextName, long dataID, long maxSize,
            long requestID, long errorStatus, long errorIndex, SnmpResponseType responseType, SnmpParameters variableBindings)
        {
            SendResponse(TargetIP, TargetPort, TargetUserName, TargetAuthMode, TargetAuthPassword, TargetPrivMode, TargetPrivPassword,
                engineID, contextName, engineBoot, engineTime, dataID, maxSize, requestID,
                errorStatus, errorIndex, responseType, variableBindings);
        }
        /// <summary>
        /// V3 Response 패킷을 생성하고 보낸다
        /// </summary>
        public void SendResponse(byte[] contextName, long dataID, long maxSize,
            long requestID, long errorStatus, long errorIndex, SnmpResponseType responseType, SnmpParameters variableBindings)
        {
            SendResponse(TargetIP, TargetPort, TargetUserName, TargetAuthMode, TargetAuthPassword, TargetPrivMode, TargetPrivPassword,
                SelfEngineID, contextName, SelfEngineBoot, SelfEngineTime, dataID, maxSize, requestID, errorStatus, errorIndex,
                responseType, variableBindings);
        }
        /// <summary>
        /// V3 패킷으로 trap 을 보낸다.
        /// </summary>
        public static void SendTrap(int trapPort, string userName, byte[] engineID, int engineBoot, int engineTime,
            SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword,
            string snmpTrapOid, long timeStamp, SnmpParameters variableBindings)
        {
            // Builds a TrapV2 PDU from the trap OID, time stamp and bindings. The message ID and
            // max size stay at the random ID and the default set in GetEmptyMessage.
            TrapV2PDU trapPdu = SnmpHelper.BuildV2Trap(snmpTrapOid, timeStamp, variableBindings);

            SnmpV3Message message = GetEmptyMessage();
            message.PDU.PlainText.Data = trapPdu;

            // Traps are sent without the reportable bit, as replies are.
            SnmpV3MsgFlags msgFlag = GetMsgFlags(authMode, privMode, false);
            message.GlobalData.Flags = new Asn1OctetString(new byte[] { (byte)msgFlag });
            message.SecurityParameters.UserName = new Asn1OctetString(userName);
            message.SecurityParameters.AuthoritativeEngineID = new Asn1OctetString(engineID);
            message.SecurityParameters.AuthoritativeEngineBoots = new Asn1Integer(engineBoot);
            message.SecurityParameters.AuthoritativeEngineTime = new Asn1Integer(engineTime);

            // Same order as for replies: encrypt first, then authenticate, so the MAC covers the
            // encrypted PDU.
            EncryptMessage(message, privPassword, authMode, privMode);
            AuthenticateMessage(message, authPassword, authMode);
            byte[] messageBytes = BERHelper.Encode(message);
            // The trap goes to IPAddress.Broadcast on trapPort, not to a single target host.
            IPEndPoint target = new IPEndPoint(IPAddress.Broadcast, trapPort);
            MessageDispatcher.SendMessage(messageBytes, target);
        }
        /// <summary>
        /// V3 패킷으로 trap 을 보낸다.
        /// </summary>
        public static void SendTrap(int trapPort, string userName,
            SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword,
            string snmpTrapOid, long timeStamp, SnmpParameters variableBindings)
        {
            // Uses the own engine's current ID, boot and time as the authoritative values.
            SendTrap(trapPort, userName, SelfEngineID, SelfEngineBoot, SelfEngineTime,
                authMode, authPassword, privMode, privPassword, snmpTrapOid, timeStamp, variableBindings);
        }
        // 어느 Sender 에서 Trap 이 있으면 이벤트를 발생시킨다
        public static event EventHandler<SnmpV3TrapArg> OnReceiveEveryTrap;
        // 정상적인 Target 에서 Trap 이 있으면 이벤트를 발생시킨다
        public event EventHandler<SnmpV3TrapArg> OnReceiveTrap;

        // 어느 RemoteAgent 에서든 Request 가 있으면 이벤트를 발생시킨다
        public static event EventHandler<SnmpV3RequestArg> OnReceiveEveryRequest;
        // 정상적인 Target 에서 Request 가 있으면 이벤트를 발생시킨다
        public event EventHandler<SnmpV3RequestArg> OnReceiveRequest;

        /// <summary>
        /// Request 를 보낼때 대상이 되는 IP 를 가져오거나 설정합니다
        /// </summary>
        public string TargetIP { get; set; }
        /// <summary>
        /// Request 를 보낼때 대상이 되는 Port 를 가져오거나 설정합니다
        /// </summary>
        public int TargetPort { get; set; }
        /// <summary>
        /// Request 요청을 한 이후 응답을 받을때 까지 기다리는 시간을 설정합니다(ms)
        /// </summary>
        public int ReceiveTimeout { get; set; }
        /// <summary>
        /// 대상의 Agent ID 를 가져오거나 설정합니다
        /// </summary>
        public byte[] TargetEngineID { get; set; }
        /// <summary>
        /// 대상의 Agent Boot 값을 가져오거나 설정합니다
        /// </summary>
        public int TargetEngineBoot { get; set; }
        /// <summary>
        /// 대상의 Agent Time 값을 가져오거나 설정합니다
        /// </summary>
        public int TargetEngineTime { get; set; }
        /// <summary>
        /// 대상과 통신할 UserName 을 가져오거나 설정합니다
        /// </summary>
        public string TargetUserName { get; set; }
        /// <summary>
        /// 대상과 통신할 인증 프로토콜 유형을 가져오거나 설정합니다
        /// </summary>
        public SnmpV3AuthenticateMode TargetAuthMode { get; set; }
        /// <summary>
        /// 대상과 통신할 인증 Password 을 가져오거나 설정합니다
        /// </summary>
        public string TargetAuthPassword { get; set; }
        /// <summary>
        /// 대상과 통신할 개인 정보 보호 프로토콜 유형을 가져오거나 설정합니다
        /// </summary>
        public SnmpV3PrivacyMode TargetPrivMode { get; set; }
        /// <summary>
        /// 대상과 통신할 개인 정보 보호 Password 을 가져오거나 설정합니다
        /// </summary>
        public string TargetPrivPassword { get; set; }
        /// <summary>
        /// Agent Engine 의 ID
        /// </summary>
        public static byte[] SelfEngineID { get; set; }
        /// <summary>
        /// Agent Engine 의 Boot
        /// </summary>
        public static int SelfEngineBoot
        {
            // Returns the field that the static timer increments. Writing through the setter makes
            // the timer continue counting from the new value.
            get { return _selfEngineBoot; }
            set { _selfEngineBoot = value; }
        }
        /// <summary>
        /// Agent Engine 의 Time
        /// </summary>
        public static int SelfEngineTime
        {
            // Returns the seconds counter kept by the static timer. Writing through the setter
            // moves the clock, and the next tick continues from the new value.
            get { return _selfEngineTime; }
            set { _selfEngineTime = value; }
        }
        /// <summary>
        /// This timer is shared by the whole process and only drives the own-engine clock.
        /// </summary>
        private static Timer _selfEngineTimeTimer;
        /// <summary>
        /// The per-instance timer advances TargetEngineTime once a second after SyncEngineInfo has
        /// started it.
        /// </summary>
        private Timer _syncEngineTimeTimer;
        /// <summary>
        /// The boot and time fields are read directly by the Interlocked increments in the static
        /// tick, so they must remain fields and cannot become properties.
        /// </summary>
        private static int _selfEngineBoot;
        private static int _selfEngineTime;
        /// <summary>
        /// The lock keeps the one-second tick from changing target boot or time while
        /// SyncEngineInfo overwrites them.
        /// </summary>
        private readonly object _syncTargetEngineTimeLock = new object();
        /// <summary>
        /// 대상을 식별함으로써 V3Entity 을 생성합니다 .
        /// </summary>
        public SnmpV3Entity(string targetIP, int targetPort, int receiveTimeout,
            string userName, SnmpV3AuthenticateMode authMode, string authPassword,
            SnmpV3PrivacyMode privMode, string privPassword)
        {
            // The constructor only stores settings; it does not contact the target. TargetEngineID
            // stays null and boot and time stay 0 until SyncEngineInfo runs.
            TargetIP = targetIP;
            TargetPort = targetPort;
            ReceiveTimeout = receiveTimeout;
            TargetUserName = userName;
            TargetAuthMode = authMode;
            TargetAuthPassword = authPassword;
            TargetPrivMode = privMode;
            TargetPrivPassword = privPassword;
            // The static events hold a reference to this instance until Dispose removes the
            // handlers, so an entity that is never disposed keeps receiving events.
            OnReceiveEveryRequest += SnmpV3Entity_OnReceiveEveryRequest;
            OnReceiveEveryTrap += SnmpV3Entity_OnReceiveEveryTrap;

            // The timer is created here but not started. SyncEngineInfo starts it, so the target
            // clock does not advance before the first sync.
            _syncEngineTimeTimer = new Timer(1000);
            _syncEngineTimeTimer.Elapsed += SyncTargetEngineTimeTimer_Elapsed;
         }
        void SnmpV3Entity_OnReceiveEveryTrap(object sender, SnmpV3TrapArg e)
        {
            // Compares the sender's address text exactly with TargetIP, so TargetIP must be
            // written the way IPAddress.ToString writes it.
            if (e.SenderIP == TargetIP)
            {
                // When an auth mode is set, a wrong user name or a failed MAC check drops the trap
                // without raising the event. An encrypted trap that passes is then decrypted.
                if (TargetAuthMode != SnmpV3AuthenticateMode.None)
                {
                    if (e.UserName != TargetUserName || !CheckTrapMsgAuthCode(e, TargetAuthMode, TargetAuthPassword))
                        return;
                    if (e.IsEncrypted)
                        DecryptTrap(e, TargetAuthMode, TargetPrivMode, TargetPrivPassword);
                }
                else if (e.IsEncrypted && e.UserName == TargetUserName && CheckTrapMsgAuthCode(e, TargetAuthMode, TargetAuthPassword))
                    DecryptTrap(e, TargetAuthMode, TargetPrivMode, TargetPrivPassword);
                // Raised asynchronously with this entity as the sender, after any decryption has
                // changed the shared arg.
                EventHelper.InvokeAsync(OnReceiveTrap, this, e);
            }
        }
        void SnmpV3Entity_OnReceiveEveryRequest(object sender, SnmpV3RequestArg e)
        {
            // Request filtering follows the same rules as for traps: same IP, user name and MAC
            // checks, then an attempt to decrypt.
            if (e.SenderIP == TargetIP)
            {
                if (TargetAuthMode != SnmpV3AuthenticateMode.None)
                {
                    if (e.UserName != TargetUserName || !CheckRequestMsgAuthCode(e, TargetAuthMode, TargetAuthPassword))
                        return;
                    if (e.IsEncrypted)
                        DecryptRequest(e, TargetAuthMode, TargetPrivMode, TargetPrivPassword);
                }
                else if (e.IsEncrypted && e.UserName == TargetUserName && CheckRequestMsgAuthCode(e, TargetAuthMode, TargetAuthPassword))
                    DecryptRequest(e, TargetAuthMode, TargetPrivMode, TargetPrivPassword);
                // The same arg object goes to every matching entity, so a decryption done here is
                // visible to later handlers too.
                EventHelper.InvokeSafe(OnReceiveRequest, this, e);
            }
        }
        /// <summary>
        /// 대상의 EngineID 정보를 주기적으로 관리
        /// </summary>
        private void SyncTargetEngineTimeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Holds the lock so that a sync in progress cannot interleave with this tick.
            lock (_syncTargetEngineTimeLock)
            {
                // Time grows by one per tick. At int.MaxValue it wraps to 0 and boot goes up by
                // one, so time = int.MaxValue and boot = 3 become time = 0 and boot = 4.
                if (TargetEngineTime < int.MaxValue)
                    TargetEngineTime++;
                else
                {
                    // Unlike the own-engine counters, which restart at 1, the target counters
                    // restart at 0.
                    TargetEngineTime = 0;

                    if (TargetEngineBoot < int.MaxValue)
                        TargetEngineBoot++;
                    else
                        TargetEngineBoot = 0;
                }
            }
        }
        /// <summary>
        /// 성공 여부에 상관없이 대상의 EngineID 정보 자체를 바꾼다
        /// </summary>
        public bool SyncEngineInfo()
        {
            // Stopping the timer first keeps ticks from adding seconds while discovery waits on
            // the network.
            _syncEngineTimeTimer.Stop();
            bool b;
            byte[] id;
            int boot, time;
            lock (_syncTargetEngineTimeLock)
            {
                // Discovery runs under the lock and can block for up to the receive timeout for
                // each round trip.
                b = DiscoveryEntity(TargetIP, TargetPort, ReceiveTimeout, TargetUserName, out id, out boot, out time);
                // Boot and time are taken even when discovery fails, in which case they become the
                // values DiscoveryEntity left behind, often 0.
                TargetEngineBoot = boot;
                TargetEngineTime = time;
            }
            // The engine ID is replaced on success and on failure alike. A failed discovery leaves
            // the empty array DiscoveryEntity starts with.
            TargetEngineID = id;
            // The timer is always restarted, so the target clock keeps advancing from whatever
            // values were stored.
            _syncEngineTimeTimer.Start();
            return b;
        }
        /// <summary>
        /// 빈 V3 메시지 생성 : 송신시 둘다 비워져도됌
        /// </summary>
        /// <returns></returns>
        private static SnmpV3Message GetEmptyMessage()
        {
            // Every field gets a value here so that the message can always be BER-encoded, even
            // when the caller fills in only a few of them.
            ScopedPDU scopedPdu = new ScopedPDU();
            scopedPdu.ContextEngineID = new Asn1OctetString(new byte[0]);
            scopedPdu.ContextName = new Asn1OctetString(new byte[0]);

            ScopedPduData scopedPduData = new ScopedPduData();
            scopedPduData.SetValue(scopedPdu);

            UserSecurityModel usm = new UserSecurityModel();
            usm.AuthenticationParameters = new Asn1OctetString(new byte[0]);
            usm.AuthoritativeEngineID = new Asn1OctetString(new byte[0]);
            usm.AuthoritativeEngineBoots = new Asn1Integer(0L);
            usm.AuthoritativeEngineTime = new Asn1Integer(0L);
            // The user name, engine ID, boot and time start empty or zero. Senders overwrite them,
            // and DiscoveryEntity sends some of these empty values on purpose.
            usm.UserName = new Asn1OctetString(string.Empty);
            usm.AuthenticationParameters = new Asn1OctetString(string.Empty);
            usm.PrivacyParameters = new Asn1OctetString(string.Empty);

            HeaderData hd = new HeaderData();
            // Random.Next returns a value from 0 up to int.MaxValue, so the message ID is never
            // negative.
            hd.ID = new Asn1Integer(new Random().Next());
            hd.MaxSize = new Asn1Integer(65536L);
            hd.Flags = new Asn1OctetString(new byte[] { 0x04 });
            // The flags and security model are fixed literals here. Callers other than
            // DiscoveryEntity replace the flags through GetMsgFlags.
            hd.SecurityModel = new Asn1Integer(3L);

            SnmpV3Message message = new SnmpV3Message()
            {
                Version = SnmpHelper.SnmpVersion3,
                GlobalData = hd,
                SecurityParameters = usm,
                PDU = scopedPduData
            };
            return message;
        }
        /// <summary>
        /// PDU 를 인증모드와 패스워드를 가지고 인증한다.
        /// </summary>
        private static void AuthenticateMessage(SnmpV3Message message, string authPassword, SnmpV3AuthenticateMode authMode)
        {
            // With no auth mode, the field is set to an empty octet string and no MAC is computed.
            if (authMode == SnmpV3AuthenticateMode.None)
            {
                message.SecurityParameters.AuthenticationParameters = new Asn1OctetString(new byte[0]);
                return;
            }
            // The placeholder must be in place while encoding, because the receiver puts the same
            // placeholder back before recomputing.
            message.SecurityParameters.AuthenticationParameters = SnmpHelper.EmptyAuthParameter;

            // The whole message is encoded with the placeholder and a MAC is taken with a key
            // localized from authPassword and the message's authoritative engine ID.
            byte[] msgAuthCode = GetMessageAuthCode(BERHelper.Encode(message),
                message.SecurityParameters.AuthoritativeEngineID.OctectValue,
                authPassword, authMode);
            // The MAC replaces the placeholder. Any later change to the message makes this MAC
            // stale.
            message.SecurityParameters.AuthenticationParameters = new Asn1OctetString(msgAuthCode);
        }
        /// <summary>
        /// PDU 의 인증코드를 반환
        /// </summary>
        private static byte[] GetMessageAuthCode(byte[] messageBytes, byte[] engineID, string authPassword, SnmpV3AuthenticateMode authMode)
        {
            AuthenticationBase authentication = SecurityFactory.GetAuthentication(authMode);
            // The password is first turned into a local key bound to engineID. That key is then
            // used to compute the MAC over messageBytes.
            byte[] authLocalKey = authentication.GetLocalKey(authPassword, engineID);
            return authentication.GetMessageAuthCode(messageBytes, authLocalKey);
        }
        /// <summary>
        /// PDU를 개인정보 보호 프로토콜로 암호화
        /// </summary>
        private static void EncryptMessage(SnmpV3Message message, string privPassword, SnmpV3AuthenticateMode authMode, SnmpV3PrivacyMode privMode)
        {
            // With no privacy mode, the PDU stays plaintext and the privacy parameters are set
            // empty. Otherwise the engine ID, boot and time must already be set, because
            // encryption reads them from the security parameters.
            if (privMode == SnmpV3PrivacyMode.None)
            {
                message.SecurityParameters.PrivacyParameters = new Asn1OctetString(new byte[0]);
                return;
            }
            // The method needs the scoped PDU in plaintext form and throws when there is none to
            // encode.
            if (message.PDU.PlainText == null)
                throw new System.ArgumentException("암호화 하는 데이터가 없습니다 .");

            AuthenticationBase authentication = SecurityFactory.GetAuthentication(authMode);
            authentication.GetLocalKey(privPassword, message.SecurityParameters.AuthoritativeEngineID.OctectValue);
            PrivacyBase privacy = SecurityFactory.GetPrivacy(privMode);
            // The privacy parameters are written into the USM before encryption, so the same
            // values are used to encrypt and are also encoded in the message for the receiver.
            privacy.FillPrivacyParameter(message.SecurityParameters);

            // 평문 PDU 를 byte 배열로 인코딩
            byte[] plainByte = BERHelper.Encode(message.PDU.PlainText);
            // 패스워드와 ID,Boot,Time 으로 지역화 패스워드를 획득하여 암호화
            plainByte = privacy.Encrypt(plainByte, privPassword, authentication, message.SecurityParameters);
            Asn1OctetString encryptedPdu = new Asn1OctetString(plainByte);
            // Switches the PDU choice from the plain scoped PDU to the encrypted octet string. The
            // receive paths recognize this case by its Asn1OctetString type.
            message.PDU.SetValue(encryptedPdu);
        }
        /// <summary>
        /// EngineID 를 발견합니다 . 
        /// </summary>
        /// <returns>
        /// 발견 성공 여부
        /// </returns>
        public static bool DiscoveryEntity(string targetIP, int targetPort, int receiveTimeout, string userName, out byte[] engineID, out int engineBoot, out int engineTime)
        {
            // The outputs start as an empty ID and zero boot and time, and these are what callers
            // see when there is no response or no matching report.
            bool bSuccess = false;
            engineID = new byte[0];
            engineBoot = 0;
            engineTime = 0;

            SnmpV3Message discoveryMessage = GetEmptyMessage();
            GetRequestPDU getPdu = SnmpHelper.BuildGetPdu();
            discoveryMessage.PDU.PlainText.Data = getPdu;

            // The first probe is a Get with no bindings, user name "initial" and the empty engine
            // ID from GetEmptyMessage.
            discoveryMessage.SecurityParameters.UserName = new Asn1OctetString("initial");
            SnmpV3Message respMessage = SnmpHelper.GetResponseMessage(IPAddress.Parse(targetIP), targetPort, receiveTimeout, discoveryMessage);
            if (respMessage != null)
            {
                ReportPDU reportPDU = respMessage.PDU.PlainText.Data as ReportPDU;
                if (reportPDU != null)
                {
                    // Values are accepted only from a Report PDU whose bindings include the
                    // UsmStatsUnknownEngineIDs OID. The ID, boot and time then come from the
                    // reply's security parameters.
                    if (reportPDU.VariableBindings.Any(v => (v[0] as Asn1ObjectIdentifier) == SnmpHelper.UsmStatsUnknownEngineIDs))
                    {
                        engineID = respMessage.SecurityParameters.AuthoritativeEngineID.OctectValue;
                        // Boot and time arrive as long and are cast to int.
                        engineBoot = (int)respMessage.SecurityParameters.AuthoritativeEngineBoots.LongValue;
                        engineTime = (int)respMessage.SecurityParameters.AuthoritativeEngineTime.LongValue;
                        bSuccess = true;
                    }
                }
                // When boot and time are both still 0, a second probe is sent. This happens when
                // the agent reported zeros or when no matching report came back. The second probe
                // reuses the same message with the learned engine ID and the real user name.
                if (engineBoot == 0 && engineTime == 0)
                {
                    bSuccess = false;
                    discoveryMessage.SecurityParameters.AuthoritativeEngineID = new Asn1OctetString(engineID);
                    discoveryMessage.SecurityParameters.UserName = new Asn1OctetString(userName);
                    // The retry goes out with the same message ID as the first probe, because the
                    // same message object is sent again.
                    respMessage = SnmpHelper.GetResponseMessage(IPAddress.Parse(targetIP), targetPort, receiveTimeout, discoveryMessage);
                    if (respMessage != null)
                    {
                        ReportPDU retryReportPDU = respMessage.PDU.PlainText.Data as ReportPDU;
                        if (retryReportPDU != null)
                        {
                            if (retryReportPDU.VariableBindings.Any(v => (v[0] as Asn1ObjectIdentifier) == SnmpHelper.UsmStatsUnknownEngineIDs))
                            {
                                // Only boot and time are updated on the retry. The engine ID stays
                                // the one from the first reply.
                                engineBoot = (int)respMessage.SecurityParameters.AuthoritativeEngineBoots.LongValue;
                                engineTime = (int)respMessage.SecurityParameters.AuthoritativeEngineTime.LongValue;
                                bSuccess = true;
                            }
                        }
                    }
                }
            }
            return bSuccess;
        }
        /// <summary>
        /// V3 메시지 생성 , 송수신. 
        /// </summary>
        private static SnmpResponse SnmpV3Request(string targetIP, int targetPort, int receiveTimeout,
            string userName, SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword,
            byte[] engineID, int engineBoot, int engineTime, PDUBase pdu)
        {
            // The request is built the same way as a reply, except that the reportable bit is set,
            // so the agent may answer with a Report.
            SnmpV3Message requestMessage = GetEmptyMessage();
            requestMessage.PDU.PlainText.Data = pdu;
            requestMessage.SecurityParameters.AuthoritativeEngineID = new Asn1OctetString(engineID);
            requestMessage.SecurityParameters.AuthoritativeEngineBoots = new Asn1Integer(engineBoot);
            requestMessage.SecurityParameters.AuthoritativeEngineTime = new Asn1Integer(engineTime);

            SnmpV3MsgFlags msgFlag = GetMsgFlags(authMode, privMode, true);
            requestMessage.GlobalData.Flags = new Asn1OctetString(new byte[] { (byte)msgFlag });
            requestMessage.GlobalData.ID = new Asn1Integer(new Random().Next());
            requestMessage.SecurityParameters.UserName = new Asn1OctetString(userName);
            EncryptMessage(requestMessage, privPassword, authMode, privMode);
            AuthenticateMessage(requestMessage, authPassword, authMode);
            // Sends the request and waits for up to receiveTimeout. A null result means no reply
            // was obtained, and the method returns null.
            SnmpV3Message respMessage = SnmpHelper.GetResponseMessage(IPAddress.Parse(targetIP), targetPort, receiveTimeout, requestMessage);
            SnmpResponse snmpResponse = null;
            if (respMessage != null)
            {
                ScopedPDU scopedPdu;
                // A plaintext reply is used directly, with no MAC check.
                if (respMessage.PDU.PlainText != null)
                    scopedPdu = respMessage.PDU.PlainText;
                else if (respMessage.PDU.EncryptedPDU != null)
                {
                    // 인증모드 체크
                    Asn1OctetString receiveAuthParameter = respMessage.SecurityParameters.AuthenticationParameters;
                    AuthenticateMessage(respMessage, authPassword, authMode);
                    if (receiveAuthParameter != respMessage.SecurityParameters.AuthenticationParameters)
                        return null;
                    AuthenticationBase authentication = SecurityFactory.GetAuthentication(authMode);
                    authentication.GetLocalKey(privPassword, respMessage.SecurityParameters.AuthoritativeEngineID.OctectValue);

                    // The reply is decrypted with its own privacy parameters, then decoded into a
                    // scoped PDU.
                    PrivacyBase privacy = SecurityFactory.GetPrivacy(privMode);
                    scopedPdu = SnmpHelper.GetScopedPDU(BERHelper.Decode(privacy.Decrypt(respMessage.PDU.EncryptedPDU.OctectValue, privPassword, authentication, respMessage.SecurityParameters))
                        as Asn1Sequence);
                }
                else
                    throw new InvalidOperationException("유효한 응답을받지 못했습니다 .");

                // Report PDUs are also converted into a SnmpResponse, so callers must check
                // ResponseType to tell an agent's report from a normal response.
                if (scopedPdu.Data is ReportPDU)
                    snmpResponse = SnmpHelper.BuildSnmpResponse(scopedPdu.Data as ReportPDU);
                else if (scopedPdu.Data is GetResponsePDU)
                    snmpResponse = SnmpHelper.BuildSnmpResponse(scopedPdu.Data as GetResponsePDU);
                else
                    throw new InvalidOperationException("인식 할 수없는 응답 수신");
            }
            // The result is null when there is no reply or the MAC does not match. Any PDU type
            // other than Report or Response throws.
            return snmpResponse;
        }
        /// <summary>
        /// GetRequst 를 수행
        /// </summary>
        private static SnmpResponse Get(string targetIP, int targetPort, int receiveTimeout,
            string userName, SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword,
            byte[] engineID, int engineBoot, int engineTime, params string[] oid)
        {
            // Builds a Get PDU for the OIDs given and sends it with the engine values the caller
            // supplies.
            GetRequestPDU requestPDU = SnmpHelper.BuildGetPdu(oid);
            return SnmpV3Request(targetIP, targetPort, receiveTimeout, userName, authMode, authPassword, privMode, privPassword, engineID, engineBoot, engineTime, requestPDU);
        }
        /// <summary>
        /// target 에게서  OID 의 값을 GetRequest 를 통해 얻어옵니다
        /// </summary>
        /// <param name="targetIP"></param>
        /// <param name="targetPort"></param>
        /// <param name="receiveTimeout"></param>
        /// <param name="userName"></param>
        /// <param name="authMode"></param>
        /// <param name="authPassword"></param>
        /// <param name="privMode"></param>
        /// <param name="privPassword"></param>
        /// <param name="oid"></param>
        /// <returns>
        /// 인증모드, 패스워드, 타겟, 제공 유무, 타임 아웃에 따라 null 이 리턴 될 수 잇음
        /// </returns>
        public static SnmpResponse Get(string targetIP, int targetPort, int receiveTimeout,
            string userName, SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword,
            params string[] oid)
        {
            // Every static call first runs discovery, so each Get costs two or three round trips.
            // A failed discovery returns null without sending the Get.
            byte[] engineID;
            int engineBoot, engineTime;
            if (!DiscoveryEntity(targetIP, targetPort, receiveTimeout, userName, out engineID, out engineBoot, out engineTime))
                return null;
            return Get(targetIP, targetPort, receiveTimeout, userName, authMode, authPassword, privMode, privPassword, engineID, engineBoot, engineTime, oid);
        }
        /// <summary>
        /// 대상 객체에게 OID 의 값을 GetRequest 를 통해 얻어 옵니다
        /// </summary>
        public SnmpResponse Get(params string[] oid)
        {
            // The instance form skips discovery and uses the cached target engine values, so
            // SyncEngineInfo must have succeeded for these to be valid.
            return Get(TargetIP, TargetPort, ReceiveTimeout, TargetUserName, TargetAuthMode,
                TargetAuthPassword, TargetPrivMode, TargetPrivPassword, TargetEngineID, TargetEngineBoot, TargetEngineTime, oid);
        }
        /// <summary>
        /// GetNextRequest를 수행
        /// </summary>
        private static SnmpResponse GetNext(string targetIP, int targetPort, int receiveTimeout,
            string userName, SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword,
            byte[] engineID, int engineBoot, int engineTime, params string[] oid)
        {
            // Builds a GetNext PDU for the OIDs given and sends it through SnmpV3Request.
            GetNextRequestPDU requestPDU = SnmpHelper.BuildGetNextPdu(oid);
            return SnmpV3Request(targetIP, targetPort, receiveTimeout, userName, authMode, authPassword, privMode, privPassword, engineID, engineBoot, engineTime, requestPDU);
        }
        /// <summary>
        /// target 에게서  OID 의 값을 GetNextRequest 를 통해 얻어옵니다
        /// </summary>
        public static SnmpResponse GetNext(string targetIP, int targetPort, int receiveTimeout,
            string userName, SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword,
            params string[] oid)
        {
            byte[] engineID;
            int engineBoot, engineTime;
            // As with Get, the GetNext request is sent only after discovery succeeds; otherwise
            // the method returns null.
            if (!DiscoveryEntity(targetIP, targetPort, receiveTimeout, userName, out engineID, out engineBoot, out engineTime))
                return null;
            return GetNext(targetIP, targetPort, receiveTimeout, userName, authMode, authPassword, privMode, privPassword, engineID, engineBoot, engineTime, oid);
        }
        /// <summary>
        /// 대상 객체에게 OID 의 값을 GetNextRequest 를 통해 얻어 옵니다
        /// </summary>
        public SnmpResponse GetNext(params string[] oid)
        {
            // Uses the cached target engine values kept current by SyncEngineInfo and the
            // per-instance timer.
            return GetNext(TargetIP, TargetPort, ReceiveTimeout, TargetUserName, TargetAuthMode,
                TargetAuthPassword, TargetPrivMode, TargetPrivPassword, TargetEngineID, TargetEngineBoot, TargetEngineTime, oid);
        }
        /// <summary>
        /// GetBulkRequest를 수행
        /// </summary>
        private static SnmpResponse GetBulk(string targetIP, int targetPort, int receiveTimeout, string userName,
            SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword, long nonRepeaters, long maxRepetitions,
            byte[] engineID, int engineBoot, int engineTime, params string[] oid)
        {
            // nonRepeaters and maxRepetitions go into the GetBulk PDU as given. Walk always passes
            // 0 and 50.
            GetBulkRequestPDU requestPDU = SnmpHelper.BuildGetBulkPDU(nonRepeaters, maxRepetitions, oid);
            return SnmpV3Request(targetIP, targetPort, receiveTimeout, userName, authMode, authPassword, privMode, privPassword, engineID, engineBoot, engineTime, requestPDU);
        }
        /// <summary>
        /// target 에게서  OID 의 값을 GetBulkRequest 를 통해 얻어옵니다
        /// </summary>
        public static SnmpResponse GetBulk(string targetIP, int targetPort, int receiveTimeout,
            string userName, SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword, long nonRepeaters, long maxRepetitions,
            params string[] oid)
        {
            byte[] engineID;
            int engineBoot, engineTime;
            // A failed discovery returns null before any GetBulk is sent.
            if (!DiscoveryEntity(targetIP, targetPort, receiveTimeout, userName, out engineID, out engineBoot, out engineTime))
                return null;
            return GetBulk(targetIP, targetPort, receiveTimeout, userName, authMode, authPassword, privMode, privPassword, nonRepeaters, maxRepetitions, engineID, engineBoot, engineTime, oid);
        }
        /// <summary>
        /// 대상 객체에게 OID 의 값을 GetBulkRequest 를 통해 얻어 옵니다
        /// </summary>
        public SnmpResponse GetBulk(long nonRepeaters, long maxRepetitions, params string[] oid)
        {
            return GetBulk(TargetIP, TargetPort, ReceiveTimeout, TargetUserName, TargetAuthMode,
                TargetAuthPassword, TargetPrivMode, TargetPrivPassword, nonRepeaters, maxRepetitions, TargetEngineID, TargetEngineBoot, TargetEngineTime, oid);
        }
        /// <summary>
        /// SetRequest를 수행
        /// </summary>
        private static SnmpResponse Set(string targetIP, int targetPort, int receiveTimeout,
            string userName, SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword,
            byte[] engineID, int engineBoot, int engineTime, SnmpParameters variableBindings)
        {
            // Builds a Set PDU from the caller's bindings; the reply comes back as a SnmpResponse,
            // or null.
            SetRequestPDU requestPDU = SnmpHelper.BuildSetPdu(variableBindings);
            return SnmpV3Request(targetIP, targetPort, receiveTimeout, userName, authMode, authPassword, privMode, privPassword, engineID, engineBoot, engineTime, requestPDU);
        }
        /// <summary>
        /// target 에게서  OID 에게 values 대입을 SetRequest 를 통해 행합니다
        /// </summary>
        public static SnmpResponse Set(string targetIP, int targetPort, int receiveTimeout,
            string userName, SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword,
            SnmpParameters variableBindings)
        {
            byte[] engineID;
            int engineBoot, engineTime;
            // A failed discovery returns null before the Set is sent.
            if (!DiscoveryEntity(targetIP, targetPort, receiveTimeout, userName, out engineID, out engineBoot, out engineTime))
                return null;
            return Set(targetIP, targetPort, receiveTimeout, userName, authMode, authPassword, privMode, privPassword, engineID, engineBoot, engineTime, variableBindings);
        }
        /// <summary>
        /// 대상 객체에게 OID 에게 values 대입을 SetRequest 를 통해 행합니다
        /// </summary>
        public SnmpResponse Set(SnmpParameters variableBindings)
        {
            return Set(TargetIP, TargetPort, ReceiveTimeout, TargetUserName, TargetAuthMode,
                TargetAuthPassword, TargetPrivMode, TargetPrivPassword, TargetEngineID, TargetEngineBoot, TargetEngineTime, variableBindings);
        }
        /// <summary>
        /// Walk , GetBulkRequest를 수행
        /// </summary>
        private static SnmpDictionary Walk(string targetIP, int targetPort, int receiveTimeout,
            string userName, SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword,
            byte[] engineID, int engineBoot, int engineTime, string rootOid)
        {
            // Walks the subtree with repeated GetBulk requests, each starting from the last OID
            // accepted. Each pass asks for up to 50 successors and keeps those still under
            // rootOid.
            SnmpDictionary resultDic = new SnmpDictionary();
            string nextOid = rootOid;
            while (!String.IsNullOrEmpty(nextOid))
            {
                SnmpResponse currentResp = GetBulk(targetIP, targetPort, receiveTimeout, userName, authMode, authPassword, privMode, privPassword, 0, 50, engineID, engineBoot, engineTime, nextOid);
                // The walk stops on no reply, a non-zero error status or a Report PDU, and returns
                // what it has collected so far.
                if (currentResp == null || currentResp.ErrorStatus != SnmpHelper.NoError.LongValue || currentResp.ResponseType != SnmpResponseType.Response)
                    break;
                foreach (KeyValuePair<string, SnmpValueTypePair> kvp in currentResp.VariableBindings)
                {
                    nextOid = kvp.Key;
                    // Appending "." keeps sibling branches out. With root "1.3.6.1.2.1.1", the key
                    // "1.3.6.1.2.1.10.5" does not start with "1.3.6.1.2.1.1.", so the walk stops
                    // there.
                    if (nextOid.StartsWith(rootOid + "."))
                    {
                        // An endOfMibView value ends the walk even when its OID is inside the
                        // subtree.
                        if (kvp.Value.ValueType != SnmpValueType.EndOfMibView)
                        {
                            // The OID just kept becomes the start of the next GetBulk when the
                            // loop reaches the end of this response.
                            resultDic.AddOrUpdate(nextOid, kvp.Value);
                            continue;
                        }
                    }
                    // Clearing nextOid makes the while condition false, so one binding outside the
                    // subtree ends the whole walk.
                    nextOid = null;
                    break;
                }
            }
            return resultDic;
        }
        /// <summary>
        /// target 을 통해 rootOID 이하 모든 OID의 값을 GetBulkRequest 를 통해 얻어옵니다
        /// </summary>
        public static SnmpDictionary Walk(string targetIP, int targetPort, int receiveTimeout,
            string userName, SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword,
            string rootOid)
        {
            byte[] engineID;
            int engineBoot, engineTime;
            // Unlike the other static helpers, Walk continues after a failed discovery, using the
            // empty engine ID and the zero boot and time that DiscoveryEntity sets.
            DiscoveryEntity(targetIP, targetPort, receiveTimeout, userName, out engineID, out engineBoot, out engineTime);
            return Walk(targetIP, targetPort, receiveTimeout, userName, authMode, authPassword, privMode, privPassword, engineID, engineBoot, engineTime, rootOid);
        }
        /// <summary>
        /// 대상 객체를 통해  rootOID 이하 모든 OID 의 값을 GetBulkRequest 를 통해 얻어 옵니다
        /// </summary>
        public SnmpDictionary Walk(string rootOid)
        {
            // Uses the cached target engine values, so the result depends on SyncEngineInfo having
            // run.
            return Walk(TargetIP, TargetPort, ReceiveTimeout, TargetUserName, TargetAuthMode,
                TargetAuthPassword, TargetPrivMode, TargetPrivPassword, TargetEngineID, TargetEngineBoot, TargetEngineTime, rootOid);
        }
        /// <summary>
        /// InformRequest를 수행
        /// </summary>
        private static SnmpResponse Inform(string targetIP, int targetPort, int receiveTimeout,
            string userName, SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword,
            byte[] engineID, int engineBoot, int engineTime,
            long sysUpTime, string snmpTrapOid, SnmpParameters variableBindings)
        {
            // The Inform PDU carries sysUpTime and the trap OID along with the caller's bindings.
            // The reply is handled like any other request.
            InformRequestPDU requestPDU = SnmpHelper.BuildInformPdu(sysUpTime, snmpTrapOid, variableBindings);
            return SnmpV3Request(targetIP, targetPort, receiveTimeout, userName, authMode, authPassword, privMode, privPassword, engineID, engineBoot, engineTime, requestPDU);
        }
        /// <summary>
        /// target 에게 OID 의 값을 InformRequest 를 통해 얻어옵니다
        /// </summary>
        public static SnmpResponse Inform(string targetIP, int targetPort, int receiveTimeout,
            string userName, SnmpV3AuthenticateMode authMode, string authPassword, SnmpV3PrivacyMode privMode, string privPassword,
            long sysUpTime, string snmpTrapOid, SnmpParameters variableBindings)
        {
            byte[] engineID;
            int engineBoot, engineTime;
            // A failed discovery returns null before the Inform is sent.
            if (!DiscoveryEntity(targetIP, targetPort, receiveTimeout, userName, out engineID, out engineBoot, out engineTime))
                return null;
            return Inform(targetIP, targetPort, receiveTimeout, userName, authMode, authPassword, privMode, privPassword,
                engineID, engineBoot, engineTime,
                sysUpTime, snmpTrapOid, variableBindings);
        }
        /// <summary>
        /// 대상 객체에게 OID 의 값을 InformRequest 를 통해 얻어 옵니다
        /// </summary>
        public SnmpResponse Inform(long sysUpTime, string snmpTrapOid, SnmpParameters variableBindings)
        {
            return Inform(TargetIP, TargetPort, ReceiveTimeout, TargetUserName, TargetAuthMode,
                TargetAuthPassword, TargetPrivMode, TargetPrivPassword, TargetEngineID, TargetEngineBoot, TargetEngineTime,
                sysUpTime, snmpTrapOid, variableBindings);
        }
        /// <summary>
        /// SnmpEntity에서 사용하는 모든 자원을 반환합니다 .
        /// </summary>
        public void Dispose()
        {
            _syncEngineTimeTimer.Start();
            _syncEngineTimeTimer.Dispose();
            // Removing both handlers detaches this instance from the static events, so it stops
            // receiving messages and is no longer kept alive by them. The static engine timer
            // keeps running.
            OnReceiveEveryRequest -= SnmpV3Entity_OnReceiveEveryRequest;
            OnReceiveEveryTrap -= SnmpV3Entity_OnReceiveEveryTrap;
        }
        #endregion //functions
    }
}
