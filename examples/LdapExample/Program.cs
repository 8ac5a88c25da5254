// Example for 002 FPBookLdap: connect anonymously, search, print one value of each entry.
// Usage: LdapExample [server] [base] [filter] [attribute]
using FPBookLdap;

var ldap = new ConnectLdap
{
    SServer = args.Length > 0 ? args[0] : "127.0.0.1",
    NPort = 389,
    NAuthType = ConnectLdap.AUTHTYPE.AuthTypeAnonymous,
    NTimeout = 10
};
if (!ldap.Connect())
{
    Console.WriteLine("connect failed: " + ldap.GetErrMsg());
    return 1;
}

var result = ldap.Search(new Search
{
    SFindBase = args.Length > 1 ? args[1] : "ou=people,dc=galrotix,dc=test",
    SFilter = args.Length > 2 ? args[2] : "(objectClass=inetOrgPerson)"
});
if (result == null)
{
    Console.WriteLine("search failed: " + ldap.GetErrMsg());
    ldap.Disconnect();
    return 1;
}

var attribute = args.Length > 3 ? args[3] : "mail";
for (int i = 0; i < result.GetCount(); i++)
{
    Console.WriteLine($"{attribute}: {result.GetValue(i, attribute)}");
}
ldap.Disconnect();
return 0;
