using System.Text.Json;
using SolbeLor.Agent.Contracts;

namespace SolbeLor.Agent.Tests;

/// <summary>
/// The agent as its Program.cs wires it, against the management API stand-in and a connector.
/// </summary>
public class AgentTests : IClassFixture<AgentFixture>
{
    private readonly AgentFixture _fixture;

    public AgentTests(AgentFixture fixture) => _fixture = fixture;

    [Fact]
    public async Task Enroll_registers_the_host_with_the_management_API()
    {
        using var http = new HttpClient();

        var nonce = await http.GetAsync($"{_fixture.ApiBaseUrl}/api/agents/{_fixture.HostId}/nonce");

        Assert.True(nonce.IsSuccessStatusCode);
    }

    /// <summary>
    /// Each row holds a setting to add (an empty name adds none), its value with {hostId} replaced,
    /// the enroll arguments, the expected exit code and text expected in the output. For example,
    /// the second row gives an enrolled host plus --force and expects exit code 0 with "Enrolled as
    /// host".
    /// </summary>
    [Theory]
    [InlineData("Agent__HostId", "{hostId}", "--token test-enrollment-token", 1, "already enrolled")]
    [InlineData("Agent__HostId", "{hostId}", "--token test-enrollment-token --force", 0, "Enrolled as host")]
    [InlineData("", "", "--token wrong-token", 1, "401")]
    [InlineData("Agent__ApiBaseUrl", "", "--token test-enrollment-token", 1, "Agent:ApiBaseUrl is not configured")]
    [InlineData("", "", "--force", 2, "Usage: enroll --token")]
    public async Task Enroll_refuses_what_it_cannot_do(string setting, string value, string args, int exitCode, string output)
    {
        var settings = new Dictionary<string, string>();
        // RunAgent lays these settings over its defaults, so the ApiBaseUrl row replaces the
        // fixture's URL with an empty string.
        if (setting.Length > 0) settings[setting] = value.Replace("{hostId}", _fixture.HostId.ToString());

        // The arguments are split on single spaces, so "--force" alone becomes ["enroll",
        // "--force"], and no argument may itself contain a space.
        await using var enroll = _fixture.RunAgent(settings, ["enroll", .. args.Split(' ')]);

        Assert.Equal(exitCode, await enroll.WaitForExitAsync());
        Assert.Contains(output, enroll.Output);
    }

    [Fact]
    public async Task The_service_connects_to_the_hub_and_reports_its_status()
    {
        var status = await _fixture.GetStatusAsync(_fixture.HostId);

        Assert.NotNull(status);
        Assert.False(string.IsNullOrEmpty(status.AgentVersion));
        Assert.Equal(0, status.ConnectorServiceState);
    }

    [Fact]
    public async Task The_service_stops_when_the_host_is_not_enrolled()
    {
        // No Agent__HostId is set, so the agent starts without an enrollment, and the test waits
        // for it to exit by itself.
        await using var agent = _fixture.RunAgent(new Dictionary<string, string>());

        await agent.WaitForExitAsync();

        Assert.Contains("This machine is not enrolled", agent.Output);
    }

    [Fact]
    public async Task A_directory_method_is_answered_by_the_connector()
    {
        var response = await _fixture.InvokeAsync(
            _fixture.HostId, AgentMethodNames.FindUserAttribute, """{"attribute": "department", "value": "Engineering"}""");

        Assert.Equal(AgentMethodStatus.Ok, response.Status);
        var found = JsonSerializer.Deserialize<FindUsersByAttributeResponse>(response.PayloadJson, JsonSerializerOptions.Web)!;
        // Order() sorts the names, so the check does not depend on the order in which the
        // connector returns them.
        Assert.Equal(["bnielsen", "chansen"], found.SamAccountNames.Order());
    }

    [Theory]
    [InlineData("DeleteEverything", AgentMethodStatus.Unsupported)]
    [InlineData("connector.restart", AgentMethodStatus.NotImplemented)]
    public async Task A_method_outside_the_directory_and_lifecycle_lists_is_not_forwarded(string method, string status)
    {
        var response = await _fixture.InvokeAsync(_fixture.HostId, method, "{}");

        Assert.Equal(status, response.Status);
        // The connector's output holds everything logged so far, so this proves the method name
        // never reached it in any test.
        Assert.DoesNotContain(method, _fixture.Connector.Output);
    }

    [Fact]
    public async Task Without_a_connector_a_directory_method_answers_Unavailable()
    {
        var hostId = await _fixture.EnrollAsync();
        // A fresh enrollment and a pipe name no connector listens on leave the fixture's agent and
        // connector untouched.
        await using var agent = _fixture.StartAgent(hostId, $"solbelor-connector-missing-{Guid.NewGuid():N}");
        await agent.WaitForOutputAsync("Connected to agent hub");

        var response = await _fixture.InvokeAsync(hostId, AgentMethodNames.GetStatus, "{}");

        Assert.Equal(AgentMethodStatus.Unavailable, response.Status);
        Assert.Contains("did not answer method GetStatus", agent.Output);
    }

    [Theory]
    [InlineData("connector.deploy", """{"account": "INTRANET\\svc-connector"}""", "start-connector is only supported on Windows hosts.")]
    [InlineData("connector.stop", "{}", "stop-connector is only supported on Windows hosts.")]
    public async Task Connector_deploy_and_stop_answer_unsupported_here_and_save_no_account(string method, string payloadJson, string reason)
    {
        var response = await _fixture.InvokeAsync(_fixture.HostId, method, payloadJson);

        Assert.Equal(AgentMethodStatus.Error, response.Status);
        Assert.Equal(reason, JsonDocument.Parse(response.PayloadJson).RootElement.GetProperty("error").GetString());
        // This reads the shared agent's whole output, so no earlier call may have logged the
        // account either.
        Assert.DoesNotContain("Would persist ConnectorAccount", _fixture.Agent.Output);
    }

    [Fact]
    public async Task An_update_with_the_right_hash_fails_at_the_signature_check_and_reports_it()
    {
        var error = await UpdateAsync("package.msi", PackageServer.Sha256);

        Assert.Contains("Authenticode verification is only supported on Windows hosts", error);
        var status = await _fixture.GetStatusAsync(_fixture.HostId);
        Assert.Equal("Failed", status!.UpdateOutcome);
        Assert.Equal(error, status.UpdateError);
    }

    [Theory]
    [InlineData("package.msi", "wrong hash", "SHA-256 mismatch")]
    [InlineData("large.msi", "", "larger than Agent:MaxPackageSizeBytes")]
    [InlineData("large-unsized.msi", "", "larger than Agent:MaxPackageSizeBytes")]
    public async Task An_update_is_refused_before_the_signature_check(string package, string sha256, string reason)
    {
        // The "wrong hash" row sends 64 zeros in place of the package's digest. The large rows
        // send an empty hash, because the size cap is expected to refuse them first.
        var error = await UpdateAsync(package, sha256 == "wrong hash" ? new string('0', 64) : sha256);

        Assert.Contains(reason, error);
    }

    private async Task<string> UpdateAsync(string package, string sha256)
    {
        var payload = JsonSerializer.Serialize(new { url = _fixture.Packages.Url + package, sha256 });

        var response = await _fixture.InvokeAsync(_fixture.HostId, "agent.update", payload);

        // Every update in these tests fails, so the Error status and the "Failed" outcome are
        // asserted here before the error text is returned.
        Assert.Equal(AgentMethodStatus.Error, response.Status);
        var answer = JsonDocument.Parse(response.PayloadJson).RootElement;
        Assert.Equal("Failed", answer.GetProperty("outcome").GetString());
        return answer.GetProperty("error").GetString()!;
    }
}
