/*
 * Reads single text values from a printer over SNMP v1. GetStringFromOid does one GET per call,
 * using the "public" community on port 161 with a 500 ms timeout and one retry. The other getters
 * either use a fixed OID or try a list of OIDs in order until one returns text. A timeout, an
 * error reply or an SnmpException is written to the console and returns an empty string. Serial
 * numbers also go through a hex-to-text decode.
 */
using System;
using System.Collections.Generic;
using SnmpSharpNet;
using QuavoFen.Services;

namespace TalraVia
{
    public class Snmp
    {
        public string GetStringFromOid(string IpAddress, string oid)
        {
            AgentParameters param = new AgentParameters(new OctetString("public"));

            param.Version = SnmpVersion.Ver1;

            // UdpTarget takes the peer, port, timeout in milliseconds and retry count, in that
            // order.
            UdpTarget target = new UdpTarget((System.Net.IPAddress)new SnmpSharpNet.IpAddress(IpAddress), 161, 500, 1);
            Pdu pdu = new Pdu(PduType.Get);
            pdu.VbList.Add(oid);

            SnmpPacket? result = null;
            try
            {
                result = (SnmpV1Packet?)target.Request(pdu, param);
            }
            catch (SnmpException ex)
            {
                // Only SnmpException is caught here. Other exceptions reach the caller.
                System.Console.WriteLine(ex.Message);
            }

            // Stays empty unless the agent answers without an error, so callers use Length == 0 to
            // mean "no value".
            string resultValue = "";
            if (result != null)
            {
                // A non-zero ErrorStatus means the agent rejected the request. ErrorIndex tells
                // which variable binding caused it.
                if (result.Pdu.ErrorStatus != 0)
                {
                    System.Console.WriteLine("Error in SNMP reply. Error {0} index {1}",
                        result.Pdu.ErrorStatus,
                        result.Pdu.ErrorIndex);
                }
                else
                {
                    System.Console.WriteLine("sysDescr({0}) ({1}): {2}",
                        result.Pdu.VbList[0].Oid.ToString(),
                        SnmpConstants.GetTypeName(result.Pdu.VbList[0].Value.Type),
                        result.Pdu.VbList[0].Value.ToString());
                    // Only the first binding is read because the request contains one OID.
                    resultValue = result.Pdu.VbList[0].Value.ToString();
                }
            }
            else
            {
                System.Console.WriteLine("No response received from SNMP agent.");
            }
            target.Close();
            return resultValue;
        }

        public string GetSysDesc(string ipAddress)
        {
            return GetStringFromOid(ipAddress, "1.3.6.1.2.1.1.1.0");
        }

        public string GetVendorName(string ipAddress)
        {
            return GetStringFromOid(ipAddress, "1.3.6.1.2.1.1.5.0");
        }

        /// <summary>
        /// The first OID that returns a non-empty string wins. For example, with {a, b} where a is
        /// empty, b's value is returned. An empty array, or a list where every OID fails, gives "".
        /// </summary>
        public string GetModelName(string ipAddress, string[] modelNameOids)
        {
            string result = "";
            foreach (string oid in modelNameOids)
            {
                result = GetStringFromOid(ipAddress, oid);
                if (result.Length > 0) break;
            }

            return result;
        }

        public string GetSerialNumber(string ipAddress, string[] serialNumberOids)
        {
            string result = "";
            foreach (string oid in serialNumberOids)
            {
                result = GetStringFromOid(ipAddress, oid);
                if (result.Length > 0) break;
            }

            // This also runs on an empty result. "" splits into one token and comes back
            // unchanged.
            result = ConvertHexToASCII(result);

            return result;
        }

        public List<KeyValuePair<string, string>> GetLexTmSnmpWalk(string ipAddress)
        {
            SnmpService snmpService = new SnmpService();

            var printerInfo = snmpService.GetLexTmSnmpWalk(ipAddress);

            return printerInfo;
        }

        /// <summary>
        /// Decodes only space-separated hex tokens whose first two tokens are "FD" and "E8". Any
        /// other input is returned as given. For example, "FD E8 41 42" becomes "AB".
        /// </summary>
        public string ConvertHexToASCII(string hexString)
        {
            string[] hexValuesSplit = hexString.Split(' ');

            if (hexValuesSplit.Length == 1) return hexString;

            if (hexValuesSplit[0].Equals("FD") == false
                || hexValuesSplit[1].Equals("E8") == false)
            {
                return hexString;
            }

            string convertString = string.Empty;
            for (int i = 2; i < hexValuesSplit.Length; i++)
            {
                try
                {
                    string hex = string.Empty;

                    hex = hexValuesSplit[i];

                    UInt64 receive_word = System.Convert.ToUInt64(hex, 16);

                    // A token that is not valid hex, or whose value exceeds the char range,
                    // throws. It is logged and dropped, so the output is shorter.
                    var letter = System.Convert.ToChar(System.Convert.ToInt64(hex, 16));

                    convertString += letter.ToString();
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }

            return convertString;
        }
    }
}
