/*
 * Wraps System.DirectoryServices.Protocols in classes with AutoDual class interfaces. A caller
 * sets the server, port, auth type, credential, SSL and timeout properties on ConnectLdap, calls
 * Connect to bind, then passes a Search object to ConnectLdap.Search and reads the entries through
 * the SearchResult it returns. ConnectLdap holds one LdapConnection at a time: Connect replaces it
 * and Disconnect disposes it. ConnectLdap's public methods catch exceptions and return false or
 * null instead, keeping the message for GetErrMsg.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace FPBookLdap
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Search
    {
        public Search()
        {
        }

        ~Search()
        {
        }

        public string SFindBase { get; set; }
        public string SFilter { get; set; }

        public int NSizeLimit { get; set; }
    }

    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ConnectLdap
    {
        protected LdapConnection ldapConnection;
        protected SearchRequest searchRequest;
        protected SearchResult searchResult;

        protected string errMsg;

        /// <summary>
        /// SetConnectParam maps each member by name to the AuthType member of the same name. A
        /// caller can still store any integer in NAuthType, and values outside 0 to 9 make Connect
        /// fail.
        /// </summary>
        public enum AUTHTYPE
        {
            AuthTypeAnonymous = 0,
            AuthTypeBasic = 1,
            AuthTypeNegotiate = 2,
            AuthTypeNtlm = 3,
            AuthTypeDigest = 4,
            AuthTypeSicily = 5,
            AuthTypeDpa = 6,
            AuthTypeMsn = 7,
            AuthTypeExternal = 8,
            AuthTypeKerberos = 9
        }

        public bool Test()
        {
            return true;
        }

        public int Sum(int a, int b)
        {
            return a + b;
        }

        /// <summary>
        /// Delegates to InnerStrCat. C# string concatenation treats a null operand as empty, so
        /// ("a", null) gives "a".
        /// </summary>
        public string StringCat(string a, string b)
        {
            return InnerStrCat(a, b);
        }

        protected string InnerStrCat(string a, string b)
        {
            return a + b;
        }

        public string SServer { get; set; }

        public int NPort { get; set; }

        public bool BNeedLogon { get; set; }

        public AUTHTYPE NAuthType { get; set; }

        public string SDomainName { get; set; }

        public string SUserName { get; set; }

        public string SPassword { get; set; }

        public bool BSSL { get; set; }

        /// <summary>
        /// The value is in seconds and serves twice: as the connection timeout and as the
        /// per-request timeout in Search. Zero or a negative value leaves both at the library
        /// defaults. For example, 30 becomes TimeSpan(0, 0, 30).
        /// </summary>
        public int NTimeout { get; set; }

        public ConnectLdap()
        {
            ldapConnection = null;
            searchRequest = null;
            searchResult = null;
            errMsg = null;
        }

        ~ConnectLdap()
        {
        }

        /// <summary>
        /// Builds and configures a new LdapConnection from the properties without contacting the
        /// server. It returns false with errMsg set when SServer is null or empty, or when
        /// NAuthType is not a named member.
        /// </summary>
        protected bool SetConnectParam()
        {
            if (string.IsNullOrEmpty(SServer))
            {
                SetErrMsg(new ArgumentException());
                return false;
            }
            LdapDirectoryIdentifier identifier = new LdapDirectoryIdentifier(SServer, NPort);
            // A connection left by an earlier Connect is released before it is replaced.
            ldapConnection?.Dispose();
            ldapConnection = new LdapConnection(identifier);
            switch (NAuthType)
            {
                case AUTHTYPE.AuthTypeAnonymous:
                    ldapConnection.AuthType = AuthType.Anonymous;
                    break;
                case AUTHTYPE.AuthTypeBasic:
                    ldapConnection.AuthType = AuthType.Basic;
                    break;
                case AUTHTYPE.AuthTypeNegotiate:
                    ldapConnection.AuthType = AuthType.Negotiate;
                    break;
                case AUTHTYPE.AuthTypeNtlm:
                    ldapConnection.AuthType = AuthType.Ntlm;
                    break;
                case AUTHTYPE.AuthTypeDigest:
                    ldapConnection.AuthType = AuthType.Digest;
                    break;
                case AUTHTYPE.AuthTypeSicily:
                    ldapConnection.AuthType = AuthType.Sicily;
                    break;
                case AUTHTYPE.AuthTypeDpa:
                    ldapConnection.AuthType = AuthType.Dpa;
                    break;
                case AUTHTYPE.AuthTypeMsn:
                    ldapConnection.AuthType = AuthType.Msn;
                    break;
                case AUTHTYPE.AuthTypeExternal:
                    ldapConnection.AuthType = AuthType.External;
                    break;
                case AUTHTYPE.AuthTypeKerberos:
                    ldapConnection.AuthType = AuthType.Kerberos;
                    break;
                default:
                    // Any value outside the named enum members is refused here: Connect returns
                    // false and GetErrMsg gives the reason.
                    SetErrMsg(new InvalidEnumArgumentException(nameof(NAuthType), (int)NAuthType, typeof(AUTHTYPE)));
                    return false;
            }
            // Credentials are set only when BNeedLogon is true; otherwise the connection keeps
            // whatever credential the library gives it by default.
            if (BNeedLogon)
            {
                // SDomainName is used only for Negotiate, NTLM and Digest, and only when it is
                // non-empty; every other auth type, Basic included, ignores it.
                switch (NAuthType)
                {
                    case AUTHTYPE.AuthTypeNegotiate:
                    case AUTHTYPE.AuthTypeNtlm:
                    case AUTHTYPE.AuthTypeDigest:
                        if (string.IsNullOrEmpty(SDomainName))
                        {
                            ldapConnection.Credential = new NetworkCredential(SUserName, SPassword);
                        }
                        else
                        {
                            ldapConnection.Credential = new NetworkCredential(SUserName, SPassword, SDomainName);
                        }
                        break;
                    default:
                        ldapConnection.Credential = new NetworkCredential(SUserName, SPassword);
                        break;
                }
            }
            ldapConnection.SessionOptions.ProtocolVersion = 3;
            ldapConnection.SessionOptions.SecureSocketLayer = BSSL;
            if (BSSL && OperatingSystem.IsWindows())
            {
                // The callback is attached only when SSL is on, and only on Windows: elsewhere the
                // library refuses it, and libldap checks the certificate against its own trust
                // settings (LDAPTLS_CACERT, ldap.conf).
                ldapConnection.SessionOptions.VerifyServerCertificate = ServerCallback;
            }
            if (NTimeout > 0)
            {
                ldapConnection.Timeout = new TimeSpan(0, 0, NTimeout);
            }
            return true;
        }

        /// <summary>
        /// Accepts the server certificate only when it is not null and X509Certificate2.Verify
        /// succeeds on a copy of it. The using block disposes that copy.
        /// </summary>
        public static bool ServerCallback(LdapConnection connection, X509Certificate certificate)
        {
            if (null == certificate)
            {
                return false;
            }
            using (X509Certificate2 cert = new X509Certificate2(certificate))
            {
                return cert.Verify();
            }
        }

        /// <summary>
        /// Keeps only the message and overwrites any earlier one. Nothing clears it on success, so
        /// GetErrMsg can still return the text of an older failure. ex must not be null.
        /// </summary>
        public void SetErrMsg(Exception ex)
        {
            errMsg = ex.Message;
        }

        public string GetErrMsg()
        {
            return errMsg;
        }

        public bool Connect()
        {
            // SetConnectParam builds a fresh LdapConnection on every call, releasing the earlier
            // one.
            if (false == SetConnectParam())
            {
                return false;
            }
            try
            {
                // Bind is the first step that contacts the server, so bad credentials and an
                // unreachable host surface here as exceptions.
                ldapConnection.Bind();
            }
            catch (Exception e)
            {
                SetErrMsg(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disposes the current connection but leaves the field set. A later Search therefore sends
        /// on a disposed connection, fails and returns null. If Connect was never called, the field
        /// is null; the resulting exception is caught here, and the method returns false.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                ldapConnection.Dispose();
            }
            catch (Exception e)
            {
                SetErrMsg(e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each call replaces searchRequest and searchResult with fresh objects. A null searchObj,
        /// or any exception from SendRequest, yields null with errMsg set. A server-side failure
        /// reported as an exception is handled the same way.
        /// </summary>
        public SearchResult Search(Search searchObj)
        {
            if (null == searchObj)
            {
                SetErrMsg(new ArgumentException());
                return null;
            }
            searchRequest = new SearchRequest();
            searchRequest.DistinguishedName = searchObj.SFindBase;
            searchRequest.Filter = searchObj.SFilter;
            searchRequest.SizeLimit = searchObj.NSizeLimit;
            searchResult = new SearchResult();
            try
            {
                // The same NTimeout that SetConnectParam gave the connection is passed again for
                // this request.
                if (NTimeout > 0)
                {
                    searchResult.SearchResponse =
                        (SearchResponse)ldapConnection.SendRequest(searchRequest,
                            new TimeSpan(0, 0, NTimeout));
                }
                else
                {
                    searchResult.SearchResponse =
                        (SearchResponse)ldapConnection.SendRequest(searchRequest);
                }
            }
            catch (Exception e)
            {
                SetErrMsg(e);
                return null;
            }
            return searchResult;
        }
    }

    /// <summary>
    /// Holds one search response. Attrs is the attribute collection of the entry most recently read
    /// by GetValue.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SearchResult
    {
        public SearchResult()
        {
            SearchResponse = null;
            Attrs = null;
        }

        ~SearchResult()
        {
        }

        public SearchResponse SearchResponse { get; set; }

        public SearchResultAttributeCollection Attrs { get; set; }

        /// <summary>
        /// Returns -1 when no response is held, which keeps that case apart from a response with
        /// zero entries.
        /// </summary>
        public int GetCount()
        {
            if (null == SearchResponse) return -1;
            return SearchResponse.Entries.Count;
        }

        /// <summary>
        /// index runs from 0 to GetCount() - 1. Each call reassigns Attrs to that entry's
        /// attributes before reading the value, so GetValue(0, "cn") reads the first entry.
        /// </summary>
        public string GetValue(int index, string attribute)
        {
            Attrs = SearchResponse.Entries[index].Attributes;
            if (null == Attrs) return null;
            return GetAttributeValue(attribute);
        }

        /// <summary>
        /// Returns only the first value of the attribute, converted to string by
        /// GetValues(typeof(string)). An attribute the entry lacks gives "", which looks the same
        /// as an empty value.
        /// </summary>
        protected string GetAttributeValue(string name)
        {
            string attributeValues = "";
            if (Attrs.Contains(name))
            {
                attributeValues = (string)Attrs[name].GetValues(typeof(string))[0];
            }
            return attributeValues;
        }
    }
}
