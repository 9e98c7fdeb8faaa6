/*
 * Sends each connector method through the fixture's pipe client and checks the answers against the
 * seeded domain. All tests in the class share one connector process, and so one directory copy.
 * The tests that write pick different users: SetPassword uses relative id 1106, UnlockAccount
 * 1105, CreateUser a new eholm, MoveUser dlarsen and AddUserToGroup chansen. Some checks read the
 * connector's printed log lines instead of its answers, and the two helpers at the end read the
 * results back through GetUser and GetUserAttribute.
 */
using System.Text.Json;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Connector.Tests;

/// <summary>
/// The ten directory methods over the pipe, against the seed's domain INTRANET
/// (intranet.example.test).
/// </summary>
public class ConnectorMethodTests : IClassFixture<ConnectorFixture>
{
    /// <summary>
    /// User SIDs in these tests are this prefix plus a relative id, given bare or behind the
    /// NetBIOS name and a backslash, as in INTRANET\&lt;this&gt;-1104.
    /// </summary>
    private const string DomainSid = "S-1-5-21-1004336348-1177238915-682003330";
    private const string Root = "DC=intranet,DC=example,DC=test";
    private const string Sales = "OU=Sales,OU=Staff," + Root;
    private const string VpnUsers = "CN=VPN Users,OU=Groups," + Root;

    private readonly ConnectorFixture _connector;

    public ConnectorMethodTests(ConnectorFixture connector) => _connector = connector;

    [Fact]
    public async Task An_unknown_method_is_unsupported()
    {
        var response = await _connector.InvokeAsync("DeleteEverything", "{}");

        Assert.Equal(AgentMethodStatus.Unsupported, response.Status);
    }

    [Fact]
    public async Task SetPassword_unlocks_a_locked_out_user_and_sets_the_password()
    {
        var sid = $@"INTRANET\{DomainSid}-1106";

        var response = await _connector.InvokeOkAsync<ChangePasswordResponse>(
            AgentMethodNames.SetPassword, new { Sid = sid, NewPassword = "N3w-Passw0rd!" });

        Assert.True(response.Success);
        var user = await GetUserBlobAsync(sid);
        // The unlock that SetPassword does shows as a null AccountLockoutTime in the GetUser blob.
        Assert.Null(user.AccountLockoutTime);
        var pwdLastSet = await GetAttributeAsync(sid, "pwdLastSet");
        // pwdLastSet comes back as a string holding a Windows file time, in 100 ns ticks since
        // 1601 UTC. It is compared with ToFileTimeUtc of five minutes ago, so 0 or any older time
        // fails.
        Assert.True(long.Parse(pwdLastSet.GetString()!) > DateTime.UtcNow.AddMinutes(-5).ToFileTimeUtc());
    }

    [Fact]
    public async Task GetStatus_reports_the_directory_connected()
    {
        var response = await _connector.InvokeOkAsync<GetStatusResponse>(AgentMethodNames.GetStatus, new { });

        Assert.True(response.LdapConnected);
        // RunningProgram starts the connector on this machine, so its reported name must be the
        // test machine's.
        Assert.Equal(Environment.MachineName, response.MachineName);
    }

    [Fact]
    public async Task GetUser_finds_the_user_by_its_domain_qualified_sid()
    {
        var user = await GetUserBlobAsync($@"INTRANET\{DomainSid}-1104");

        Assert.Equal("ajensen", user.SamAccountName);
        Assert.Equal("ajensen@intranet.example.test", user.UserPrincipalName);
        Assert.Equal("alice.jensen@example.test", user.EmailAddress);
        Assert.NotNull(user.LastLogon);
    }

    [Fact]
    public async Task GetUserAttribute_reads_the_attribute_of_a_user_by_bare_sid()
    {
        var value = await GetAttributeAsync($"{DomainSid}-1104", "department");

        Assert.Equal("Sales", value.GetString());
    }

    [Fact]
    public async Task GetOrganizationalUnits_nests_the_units_with_their_direct_members_and_properties()
    {
        var response = await _connector.InvokeOkAsync<GetOrganizationalUnitsResponse>(
            AgentMethodNames.GetOrganizationalUnits, new { IncludeMembers = true, Properties = new[] { "description" } });

        // Units come back as a flat list, and nesting is expressed by ParentObjectGuid. Staff has
        // none, while Sales and Engineering carry Staff's guid.
        var staff = Assert.Single(response.Units, unit => unit.Name == "Staff");
        var sales = Assert.Single(response.Units, unit => unit.Name == "Sales");
        Assert.Null(staff.ParentObjectGuid);
        Assert.Equal(staff.ObjectGuid, sales.ParentObjectGuid);
        Assert.Contains("ajensen", sales.Members);
        // Members are direct only: ajensen, who sits in Sales below Staff, must not appear under
        // Staff as well.
        Assert.DoesNotContain("ajensen", staff.Members);
        Assert.Equal("Sales team", sales.Properties["description"].ToString());
        var engineering = Assert.Single(response.Units, unit => unit.Name == "Engineering");
        Assert.Equal(staff.ObjectGuid, engineering.ParentObjectGuid);
        // Order() makes the check independent of the order in which the connector lists members.
        Assert.Equal(["bnielsen", "chansen"], engineering.Members.Order());
    }

    [Fact]
    public async Task FindUserAttribute_returns_every_user_with_that_value()
    {
        var response = await _connector.InvokeOkAsync<FindUsersByAttributeResponse>(
            AgentMethodNames.FindUserAttribute, new { Attribute = "department", Value = "Engineering" });

        Assert.Equal(["bnielsen", "chansen"], response.SamAccountNames.Order());
    }

    [Fact]
    public async Task UnlockAccount_unlocks_a_locked_out_user_and_then_finds_it_already_unlocked()
    {
        var request = new { Sid = $@"INTRANET\{DomainSid}-1105" };

        var first = await _connector.InvokeOkAsync<UnlockAccountResponse>(AgentMethodNames.UnlockAccount, request);
        var second = await _connector.InvokeOkAsync<UnlockAccountResponse>(AgentMethodNames.UnlockAccount, request);

        Assert.True(first.Success);
        // The second call finds nothing to unlock and answers Success false, while the method
        // status stays Ok.
        Assert.False(second.Success);
        Assert.Null((await GetUserBlobAsync(request.Sid)).AccountLockoutTime);
    }

    [Fact]
    public async Task CreateUser_creates_an_enabled_user_in_the_unit()
    {
        var response = await _connector.InvokeOkAsync<CreateUserResponse>(AgentMethodNames.CreateUser, new
        {
            SamAccountName = "eholm",
            UserPrincipalName = "eholm@intranet.example.test",
            OrganizationalUnit = Sales,
            DisplayName = "Eve Holm",
            GivenName = "Eve",
            Surname = "Holm",
            EmailAddress = "eve.holm@example.test",
        });

        Assert.True(response.Success);
        // The DN is CN= plus the display name, followed by the unit, here CN=Eve
        // Holm,OU=Sales,OU=Staff,DC=intranet,DC=example,DC=test.
        Assert.Equal($"CN=Eve Holm,{Sales}", response.DistinguishedName);
        Assert.NotEqual(Guid.Empty, response.ObjectGuid);
        var found = await _connector.InvokeOkAsync<FindUsersByAttributeResponse>(
            AgentMethodNames.FindUserAttribute, new { Attribute = "proxyAddresses", Value = "SMTP:eve.holm@example.test" });
        Assert.Equal(["eholm"], found.SamAccountNames);
        var enabled = await _connector.InvokeOkAsync<FindUsersByAttributeResponse>(
            AgentMethodNames.FindUserAttribute, new { Attribute = "userAccountControl", Value = "512" });
        Assert.Contains("eholm", enabled.SamAccountNames);
    }

    [Fact]
    public async Task MoveUser_moves_the_user_and_then_finds_it_already_in_the_unit()
    {
        var request = new { SamAccountName = "dlarsen", OrganizationalUnit = Sales };

        var first = await _connector.InvokeOkAsync<MoveUserResponse>(AgentMethodNames.MoveUser, request);
        var second = await _connector.InvokeOkAsync<MoveUserResponse>(AgentMethodNames.MoveUser, request);

        // Moving a user into the unit it is already in is not an error; the difference shows only
        // in the log line awaited below.
        Assert.True(first.Success && second.Success);
        // dlarsen is read back by SID because its DN changed, and distinguishedName gives the
        // current one.
        var dn = await GetAttributeAsync($"{DomainSid}-1107", "distinguishedName");
        Assert.Equal($"CN=David Larsen,{Sales}", dn.GetString());
        // WaitForOutputAsync scans every line printed so far, so the line may date from either
        // call; it fails after 30 seconds with the full output.
        await _connector.Connector.WaitForOutputAsync($"User dlarsen is already in {Sales}");
    }

    [Fact]
    public async Task AddUserToGroup_adds_the_user_and_then_finds_it_already_a_member()
    {
        var request = new { SamAccountName = "chansen", GroupDistinguishedName = VpnUsers };

        var first = await _connector.InvokeOkAsync<AddUserToGroupResponse>(AgentMethodNames.AddUserToGroup, request);
        var second = await _connector.InvokeOkAsync<AddUserToGroupResponse>(AgentMethodNames.AddUserToGroup, request);

        Assert.True(first.Success && second.Success);
        await _connector.Connector.WaitForOutputAsync($"User chansen added to group {VpnUsers}");
        await _connector.Connector.WaitForOutputAsync($"User chansen is already a member of {VpnUsers}");
    }

    /// <summary>
    /// The cases fail in different ways: a SID with no user, a domain prefix that is not the
    /// seed's, and a CreateUser payload without its required properties. In the raw strings \\ is
    /// two characters, which JSON reads as the single backslash after ELSEWHERE.
    /// </summary>
    [Theory]
    [InlineData(AgentMethodNames.GetUser, $$"""{"Sid": "{{DomainSid}}-9999"}""", "No user with SID")]
    [InlineData(AgentMethodNames.SetPassword, $$"""{"Sid": "ELSEWHERE\\{{DomainSid}}-1104", "NewPassword": "x"}""", "could not be contacted")]
    [InlineData(AgentMethodNames.CreateUser, """{"SamAccountName": "nobody", "UserPrincipalName": "nobody@intranet.example.test"}""", "missing required properties")]
    public async Task A_failed_method_answers_Error_with_the_serialized_exception(string method, string payloadJson, string reason)
    {
        var response = await _connector.InvokeAsync(method, payloadJson);

        Assert.Equal(AgentMethodStatus.Error, response.Status);
        Assert.Contains(reason, response.PayloadJson);
    }

    private async Task<GetUserResponseBlob> GetUserBlobAsync(string sid)
    {
        var response = await _connector.InvokeOkAsync<GetUserResponse>(AgentMethodNames.GetUser, new { Sid = sid });
        // GetUser returns the user as a JSON string in Blob, so it is parsed a second time.
        return JsonSerializer.Deserialize<GetUserResponseBlob>(response.Blob)!;
    }

    private async Task<JsonElement> GetAttributeAsync(string sid, string attribute)
    {
        var response = await _connector.InvokeOkAsync<JsonElement>(
            AgentMethodNames.GetUserAttribute, new { Sid = sid, Attribute = attribute });
        // GetProperty is case-sensitive, so this depends on the connector naming the field value
        // in lower case.
        return response.GetProperty("value");
    }
}
