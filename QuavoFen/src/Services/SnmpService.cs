/*
 * Reads printer data over SNMP v1 with the "public" community on port 161. SnmpSharpNet serves
 * Get, GetNext and Walk, and SharpSnmpLib serves one alternative walk. Every reader returns
 * OID/value pairs whose values pass through ConvertHexToASCII, which turns space-separated hex
 * byte strings into UTF-8 text and leaves other text as it is. The rule methods combine these
 * readers with the OID tables below. A table column is read by repeated GetNext calls until the
 * returned OID leaves the starting prefix. The SnmpSharpNet readers return null when the session
 * is not valid or the request yields no result.
 */
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib;
using SnmpSharpNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using QuavoFen.Models;

namespace QuavoFen.Services
{
    public class SnmpService
    {
        // サポートするOID一覧
        public Dictionary<int, string> findOids = new Dictionary<int, string>()
        {
            // sysDescr
            { 3 , "1.3.6.1.2.1.1.1.0" },
            // Serial No
            { 4 , "1.3.6.1.2.1.43.8.2.1.14.1.1" },
        };
        /// <summary>
        /// Each OID here is read with a single Get in GetCommonSnmpData, and its key becomes the
        /// RuleCd of that result.
        /// </summary>
        public Dictionary<int, string> CommonOids = new Dictionary<int, string>()
        {
            // Output Tray
            { 10 , "1.3.6.1.2.1.43.10.2.1.2.1.1" },
            // DevStatus
            { 20 , "1.3.6.1.2.1.25.3.2.1.5.1" },
            // Device State
            { 21 , "1.3.6.1.2.1.25.3.5.1.1.1" },
            // Device StateAdd
            { 22 , "1.3.6.1.2.1.25.3.5.1.2.1" },
        };
        /// <summary>
        /// These are column OIDs without an instance suffix, so GetSupplySnmpData walks each one
        /// with GetNext to collect one value per supply row. Each key becomes the RuleCd of its
        /// column's result.
        /// </summary>
        public Dictionary<int, string> SupplyOids = new Dictionary<int, string>()
        {
            // Description
            { 300 , "1.3.6.1.2.1.43.12.1.1.4" },
            // Toner
            { 280 , "1.3.6.1.2.1.43.11.1.1.5" },
            // Toner/Ink
            { 380 , "1.3.6.1.2.1.43.11.1.1.6" },
            // Max Capacity
            { 220 , "1.3.6.1.2.1.43.11.1.1.8" },
            // Supply Level
            { 260 , "1.3.6.1.2.1.43.11.1.1.9" },
        };
        /// <summary>
        /// Key 0 is only probed to see whether the agent has anything under the parent tree. Key 1
        /// is the column that GetAlertSnmpData actually walks.
        /// </summary>
        public Dictionary<int, string> ErrorOids = new Dictionary<int, string>()
        {
            // Alert(parent tree)
            { 0 , "1.3.6.1.2.1.43" },
            // AlertLevel
            { 1 , "1.3.6.1.2.1.43.18.1.1.8" },
        };
        /// <summary>
        /// Retry count and timeout in milliseconds for the short reads. The walks keep the retries
        /// but use 600000 ms instead. Port 161 is the standard SNMP agent port.
        /// </summary>
        private const int SnmpRetry = 3;
        private const int SnmpTimeOut = 3000;
        private const int SnmpPeerPort = 161;

        /// <summary>
        /// 複数のOIDからSNMPデータを取得
        /// </summary>
        public List<KeyValuePair<string, string>> GetFromOids(string ipAddress, string[] oids)
        {
            // A new session is made for each call, so nothing is shared between reads of different
            // addresses.
            SimpleSnmp snmp = new SimpleSnmp(ipAddress, SnmpPeerPort, "public", SnmpTimeOut, SnmpRetry);

            // Valid is false when the session could not be set up from the address and community.
            // The message goes to the console and the caller gets null.
            if (!snmp.Valid)
            {
                System.Console.WriteLine("Seems that IP or community is not cool");
                return null;
            }

            Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, oids);

            if (result == null)
            {
                return null;
            }

            // Each OID key becomes its dotted string, and each value is passed through
            // ConvertHexToASCII.
            return result.Select(r =>
            new KeyValuePair<string, string>(r.Key.ToString(), ConvertHexToASCII(r.Value.ToString()))).ToList();
        }

        /// <summary>
        /// 複数のOIDからSNMPデータを取得（Next）
        /// </summary>
        public List<KeyValuePair<string, string>> GetNextFromOids(string ipAddress, string[] oids)
        {
            SimpleSnmp snmp = new SimpleSnmp(ipAddress, SnmpPeerPort, "public", SnmpTimeOut, SnmpRetry);

            if (!snmp.Valid)
            {
                System.Console.WriteLine("Seems that IP or community is not cool");
                return null;
            }

            // GetNext returns the entry that follows each requested OID, which is how
            // GetNextSnmpDataLoop steps through a column.
            Dictionary<Oid, AsnType> result = snmp.GetNext(SnmpVersion.Ver1, oids);

            if (result == null)
            {
                return null;
            }

            return result.Select(r =>
            new KeyValuePair<string, string>(r.Key.ToString(), ConvertHexToASCII(r.Value.ToString()))).ToList();
        }

        /// <summary>
        /// 複数のOIDからSNMPデータを取得（Walk）
        /// </summary>
        public List<KeyValuePair<string, string>> GetSnmpWalk(string ipAddress)
        {
            // A whole-tree walk can take far longer than a single Get, hence the 600000 ms
            // timeout.
            SimpleSnmp snmp = new SimpleSnmp(ipAddress, SnmpPeerPort, "public", 600000, SnmpRetry);

            if (!snmp.Valid)
            {
                System.Console.WriteLine("Seems that IP or community is not cool");
                return null;
            }

            Dictionary<Oid, AsnType> result = snmp.Walk(SnmpVersion.Ver1, "1.3.6.1");

            if (result == null)
            {
                return null;
            }

            return result.Select(r =>
            new KeyValuePair<string, string>(r.Key.ToString(), ConvertHexToASCII(r.Value.ToString()))).ToList();
        }

        /// <summary>
        /// 複数のOIDからSNMPデータを取得（Walk）
        /// </summary>
        public List<KeyValuePair<string, string>> GetLexTmSnmpWalk(string ipAddress)
        {
            WalkMode mode = WalkMode.WithinSubtree;
            ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1");
            IList<Variable> result = new List<Variable>();

            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ipAddress), SnmpPeerPort);
            Messenger.Walk(VersionCode.V1, ep, new Lextm.SharpSnmpLib.OctetString("public"),
                oid, result, 600000, mode);

            if (result == null)
            {
                return null;
            }

            return result.Select(r =>
            new KeyValuePair<string, string>(r.Id.ToString(), ConvertHexToASCII(r.Data.ToString()))).ToList();
        }

        /// <summary>
        /// SNMPデータを文字列で取得
        /// </summary>
        public string GetStringFromOid(string ipAddress, string oid)
        {
            SimpleSnmp snmp = new SimpleSnmp(ipAddress, SnmpPeerPort, "public", SnmpTimeOut, SnmpRetry);

            if (!snmp.Valid)
            {
                System.Console.WriteLine("Seems that IP or community is not cool");
                return null;
            }

            Dictionary<Oid, AsnType> result = snmp.Get(SnmpVersion.Ver1, new string[] { oid });

            string ret = null;
            if (result != null)
            {
                // Only the first returned pair is used, since a single OID was requested.
                ret = ConvertHexToASCII(result.FirstOrDefault().Value.ToString());
            }
            return ret;
        }

        public List<PrinterRuleResult> GetCommonSnmpData(string ipAddress)
        {
            List<PrinterRuleResult> results = new List<PrinterRuleResult>();

            foreach (var item in CommonOids)
            {
                // One Get is made per OID, so a single unanswered OID drops only its own rule
                // result.
                List<KeyValuePair<string, string>> result = GetFromOids(ipAddress, new string[] { item.Value });

                // An OID with no answer produces no entry at all, rather than an entry with a null
                // Result.
                if (result != null)
                {
                    results.Add(new PrinterRuleResult
                    {
                        PrinterRuleInfo = new PrinterRuleInfo
                        {
                            RuleCd = item.Key,
                            Protocol = RuleProtocol.P_SNMP
                        },
                        Result = result != null ? result.ToDictionary(rr => rr.Key, rr => rr.Value) : null
                    });
                }
            }
            return results;
        }

        public List<PrinterRuleResult> GetSupplySnmpData(string ipAddress)
        {
            List<PrinterRuleResult> results = new List<PrinterRuleResult>();
            List<KeyValuePair<string, string>> newResults = new List<KeyValuePair<string, string>>();


            foreach (var item in SupplyOids)
            {
                // newResults is shared across iterations. The walk appends this column's rows,
                // ToDictionary copies them into the result, and Clear at the end empties the list
                // for the next column.
                GetNextSnmpDataLoop(ipAddress, item.Value, item.Value, newResults);

                // Unlike GetCommonSnmpData, a column with no rows still yields an entry, with an
                // empty dictionary.
                results.Add(new PrinterRuleResult
                {
                    PrinterRuleInfo = new PrinterRuleInfo
                    {
                        RuleCd = item.Key,
                        Protocol = RuleProtocol.P_SNMP
                    },
                    Result = newResults.ToDictionary(rr => rr.Key, rr => rr.Value)
                });

                newResults.Clear();
            }
            return results;
        }

        /// <summary>
        /// Reads one column recursively: each call asks GetNext for the entry after oid, and
        /// recurses with the returned OID while it still contains firstOid. Example: with firstOid
        /// 1.3.6.1.2.1.43.11.1.1.5, a reply of 1.3.6.1.2.1.43.11.1.1.5.1.1 is added and used as the
        /// next oid. A reply of 1.3.6.1.2.1.43.11.1.1.6.1.1 does not contain the prefix and ends
        /// the walk. A null or empty reply also ends it, and the recursion depth equals the number
        /// of rows read.
        /// </summary>
        private void GetNextSnmpDataLoop(string ipAddress, string firstOid, string oid, List<KeyValuePair<string, string>> results)
        {
            List<KeyValuePair<string, string>> result = GetNextFromOids(ipAddress, new string[] { oid });

            if (result != null && result.Count > 0)
            {
                string resultOid = result.First().Key;

                // Contains is a substring test on the dotted strings, used here as the
                // end-of-column check.
                if (resultOid.Contains(firstOid))
                {
                    results.AddRange(result);
                    GetNextSnmpDataLoop(ipAddress, firstOid, resultOid, results);
                }
            }
        }

        public List<PrinterRuleResult> GetAlertSnmpData(string ipAddress)
        {
            List<PrinterRuleResult> results = new List<PrinterRuleResult>();

            // GetNext on the parent tree only checks that the agent returns something after it;
            // the returned value itself is not kept.
            List<KeyValuePair<string, string>> alertResult = GetNextFromOids(ipAddress, new string[] { ErrorOids[0].ToString() });
            if (alertResult != null && alertResult.Any())
            {
                List<KeyValuePair<string, string>> newResults = new List<KeyValuePair<string, string>>();
                // Walks the AlertLevel column, using the same OID as both the starting point and
                // the bound.
                GetNextSnmpDataLoop(ipAddress, ErrorOids[1].ToString(), ErrorOids[1].ToString(), newResults);

                // All alert rows go into one result under the fixed RuleCd 100.
                PrinterRuleResult item = new PrinterRuleResult
                {
                    PrinterRuleInfo = new PrinterRuleInfo
                    {
                        RuleCd = 100,
                        Protocol = RuleProtocol.P_SNMP
                    },
                    Result = newResults != null ? newResults.ToDictionary(rr => rr.Key, rr => rr.Value) : null
                };

                results.Add(item);
            }

            return results;
        }

        /// <summary>
        /// OID（1.3.6.1.2.1.1.1）からシステム情報を取得
        /// </summary>
        public string GetSysDesc(string ipAddress)
        {
            return GetStringFromOid(ipAddress, "1.3.6.1.2.1.1.1.0");
        }

        /// <summary>
        /// OID（1.3.6.1.2.1.1.5）から名称を取得
        /// </summary>
        public string GetVendorName(string ipAddress)
        {
            return GetStringFromOid(ipAddress, "1.3.6.1.2.1.1.5.0");
        }

        /// <summary>
        /// 機種名取得
        /// </summary>
        public string GetModelName(string ipAddress, string[] modelNameOids)
        {
            string result = "";
            // Tries each OID in order and stops at the first non-empty string. If none answers,
            // the last call's value (null or empty) is returned, and an empty array returns the
            // empty string.
            foreach (string oid in modelNameOids)
            {
                result = GetStringFromOid(ipAddress, oid);
                if (!string.IsNullOrEmpty(result))
                { break; }
            }
            return result;
        }

        /// <summary>
        /// シリアルナンバー取得
        /// </summary>
        public string GetSerialNumber(string ipAddress, string[] serialNumberOids)
        {
            string result = "";
            // Same first-non-empty search as GetModelName, here over the serial number OIDs.
            foreach (string oid in serialNumberOids)
            {
                result = GetStringFromOid(ipAddress, oid);
                if (!string.IsNullOrEmpty(result))
                { break; }
            }
            return result;
        }


        /// <summary>
        /// The input is split on spaces, which gives three cases. A single token is returned
        /// unchanged. Several tokens not starting with FD E8 are decoded as hex bytes to UTF-8, so
        /// "48 69" becomes "Hi". With FD E8 first, each later token is turned into one character by
        /// its hex value.
        /// </summary>
        public string ConvertHexToASCII(string hexString)
        {
            if (hexString == null)
            {
                return hexString;
            }

            string[] hss = hexString.Split(' ');
            if (hss.Length == 1)
            {
                return DecodeUTF8(hexString);
            }

            bool flag = hss[0].Equals("FD") && hss[1].Equals("E8");
            if (!flag)
            {
                return DecodeUTF8(hexString);
            }

            string text = string.Empty;
            // Tokens that are not hex, or whose value is too large for a char, throw and are
            // logged and skipped, so the text can be shorter than the token count.
            for (var i = 2; i < hss.Length; i++)
            {
                try
                {
                    string value = hss[i];
                    // The token is parsed here only so that an invalid hex token throws before the
                    // conversion.
                    System.Convert.ToUInt64(value, 16);
                    char ch = System.Convert.ToChar(System.Convert.ToInt64(value, 16));
                    text += ch.ToString();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }

            }
            // The joined characters have no separating spaces, so DecodeUTF8 returns them as they
            // are unless the text itself splits into two-character hex tokens.
            return DecodeUTF8(text);
        }

        /// <summary>
        /// Falls back to the input string whenever HexStringToBytes rejects it.
        /// </summary>
        private string DecodeUTF8(string str)
        {
            byte[] hexByte = HexStringToBytes(str);
            if (hexByte != null)
            {
                str = Encoding.UTF8.GetString(hexByte);
            }

            return str;
        }

        /// <summary>
        /// Returns null unless the string has two or more space-separated tokens, each exactly two
        /// hex digits; for example, "0A 1B" gives bytes 10 and 27. One bad token rejects the whole
        /// string, so nothing partial is returned.
        /// </summary>
        public static byte[] HexStringToBytes(string hexString)
        {
            string[] strArray = hexString.Split(' ');
            //16進数表示しか含まれていないかをチェック
            if (strArray.Length == 1)
            {
                return null;
            }

            int count = 0;
            // One byte is produced per token, so the array length equals the token count.
            byte[] result = new byte[strArray.Length];

            foreach (string temp in strArray)
            {
                //16進数で表現しているのは、2の倍数の長さをもっている
                if (temp.Length != 2)
                    return null;
                try
                {
                    // 16進数からbyteへ変換
                    result[count] = System.Convert.ToByte(temp, 16);
                    count++;
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
            return result;
        }
    }
}
