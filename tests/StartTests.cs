/*
 * Checks the plugin's start-up contract through the shared PluginFixture. It covers the launch
 * arguments the plugin serves and how it refuses launch-argument requests from a missing or
 * foreign origin. It also checks that heartbeats are acknowledged only when they carry the
 * session's signature.
 */
using System.Text.Json;
using Xunit;

namespace UICore.Tests
{
    [Collection("Plugin")]
    public class StartTests
    {
        private readonly PluginFixture _plugin;

        public StartTests(PluginFixture plugin)
        {
            _plugin = plugin;
        }

        [Fact]
        public void LaunchArgumentsNameTheWebSocketAndSession()
        {
            Assert.Equal(200, _plugin.LaunchArgs.Status);
            var launchArgs = JsonDocument.Parse(_plugin.LaunchArgs.Body).RootElement;
            // WSPort arrives as a JSON string, so it is parsed into an int before the
            // positive-port check.
            Assert.True(int.Parse(launchArgs.GetProperty("WSPort").GetString()) > 0);
            Assert.True(Guid.TryParse(launchArgs.GetProperty("SessionSignature").GetString(), out _));
            Assert.Equal(JsonValueKind.Null, launchArgs.GetProperty("Exception").ValueKind);
        }

        [Fact]
        public async Task LaunchArgumentsWithoutTheUIOriginAreRefused()
        {
            // A null origin fails URL validation with a NotAllowed error, while an origin of
            // another domain fails the later domain check with its own code.
            var (_, body) = await PluginFixture.GetLaunchArgs(null);
            var error = JsonDocument.Parse(body).RootElement.GetProperty("Exception");
            Assert.Equal("UrlValidationFailed", error.GetProperty("Code").GetString());
            Assert.Equal("NotAllowed", error.GetProperty("Type").GetString());

            (_, body) = await PluginFixture.GetLaunchArgs("https://elsewhere.example");
            Assert.Equal("DomainValidationFailed", JsonDocument.Parse(body).RootElement.GetProperty("Exception").GetProperty("Code").GetString());
        }

        [Fact]
        public void HeartBeatIsAcknowledgedOnlyWithTheSessionSignature()
        {
            // Clearing first stops earlier traffic from matching the receive; the random signature
            // must draw no reply within 1.5 s.
            _plugin.Clear();
            _plugin.Send("HeartBeat", "Check", sessionSignature: Guid.NewGuid().ToString());
            Assert.Null(_plugin.Receive("HeartBeat", "Check", timeoutMs: 1500));

            // Sent without the signature argument, the same heartbeat must be answered with an ACK
            // whose Status is true.
            _plugin.Send("HeartBeat", "Check");
            var ack = _plugin.Receive("HeartBeat", "Check");
            Assert.NotNull(ack);
            Assert.Equal("ACK", ack.Value.GetProperty("MetaData").GetProperty("MessageType").GetString());
            Assert.True(ack.Value.GetProperty("MessageHeader").GetProperty("Status").GetBoolean());
        }
    }
}
