/*
 * Exercises ConnectLdap against the slapd that run-tests.sh starts on 127.0.0.1. The tests cover
 * anonymous and simple binds, a bind over LDAPS, searches under the people branch, and the failure
 * paths. Connection builds a client from one auth type and optional credentials. Each test calls
 * Connect before Search and ends with Disconnect, and every failure is read back through
 * GetErrMsg.
 */
using FPBookLdap;
using Xunit;

namespace GalrotixMps.Tests;

/// <summary>002 against the test slapd on 127.0.0.1 in the agent namespace (run-tests.sh).</summary>
public class LdapTests
{
    private const string People = "ou=people,dc=galrotix,dc=test";

    /// <summary>
    /// Passing a user name turns on logon. ssl switches from the standard LDAP port 389 to the
    /// LDAPS port 636.
    /// </summary>
    private static ConnectLdap Connection(ConnectLdap.AUTHTYPE authType, string user = null, string password = null, bool ssl = false)
    {
        return new ConnectLdap
        {
            SServer = "127.0.0.1",
            NPort = ssl ? 636 : 389,
            NAuthType = authType,
            BNeedLogon = user != null,
            SUserName = user,
            SPassword = password,
            BSSL = ssl,
            NTimeout = 5
        };
    }

    [Fact]
    public void AnonymousConnectSearchReadAndDisconnect()
    {
        var ldap = Connection(ConnectLdap.AUTHTYPE.AuthTypeAnonymous);
        Assert.True(ldap.Connect(), ldap.GetErrMsg());

        var result = ldap.Search(new Search { SFindBase = People, SFilter = "(uid=alice)" });

        Assert.Equal(1, result.GetCount());
        Assert.Equal("alice@galrotix.test", result.GetValue(0, "mail"));
        // An attribute the entry lacks reads as an empty string, not null.
        Assert.Equal("", result.GetValue(0, "description"));
        Assert.True(ldap.Disconnect());
    }

    [Fact]
    public void SimpleBindSeesEveryPerson()
    {
        var ldap = Connection(ConnectLdap.AUTHTYPE.AuthTypeBasic, "uid=bob," + People, "bobpw");
        Assert.True(ldap.Connect(), ldap.GetErrMsg());

        var result = ldap.Search(new Search { SFindBase = People, SFilter = "(objectClass=inetOrgPerson)" });

        // The bound search matches both entries of the people branch.
        Assert.Equal(2, result.GetCount());
        Assert.True(ldap.Disconnect());
    }

    [Fact]
    public void SslBindOverLdaps()
    {
        var ldap = Connection(ConnectLdap.AUTHTYPE.AuthTypeBasic, "uid=alice," + People, "alicepw", ssl: true);
        Assert.True(ldap.Connect(), ldap.GetErrMsg());

        var result = ldap.Search(new Search { SFindBase = People, SFilter = "(uid=bob)" });

        Assert.Equal("Bob Lee", result.GetValue(0, "cn"));
        Assert.True(ldap.Disconnect());
    }

    [Fact]
    public void FailuresGiveFalseOrNullWithTheText()
    {
        var wrongPassword = Connection(ConnectLdap.AUTHTYPE.AuthTypeBasic, "uid=alice," + People, "wrong");
        Assert.False(wrongPassword.Connect());
        Assert.False(string.IsNullOrEmpty(wrongPassword.GetErrMsg()));

        // A cast value used as an auth type must make Connect return false with a message rather
        // than throw.
        var unknownAuth = Connection((ConnectLdap.AUTHTYPE)42);
        Assert.False(unknownAuth.Connect());
        Assert.False(string.IsNullOrEmpty(unknownAuth.GetErrMsg()));

        var ldap = Connection(ConnectLdap.AUTHTYPE.AuthTypeAnonymous);
        Assert.True(ldap.Connect(), ldap.GetErrMsg());
        // The filter lacks its closing parenthesis, so Search returns null and leaves error text.
        // A null Search also returns null.
        Assert.Null(ldap.Search(new Search { SFindBase = People, SFilter = "(uid=alice" }));
        Assert.False(string.IsNullOrEmpty(ldap.GetErrMsg()));
        Assert.Null(ldap.Search(null));
    }
}
