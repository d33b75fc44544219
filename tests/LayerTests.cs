/*
 * Checks how the listener builder stacks its four layers (reachability, runner, transport and HTTP
 * client factory) by wrapping each in a recording layer. Each recording layer appends a name to
 * one shared list and then forwards the call. One request is sent to a local TestServer, and the
 * order of names in the list shows which layer called which. The first test supplies whole layers
 * through the With… methods. The second registers two rounds of Add…Decorator calls to show how
 * decorators nest.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder;
using Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.Contexts;
using Sellerix.Protocol.Http.Client.RequestRunner.Reachability;
using Sellerix.Protocol.Http.Client.RequestRunner.Runner;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;
using Xunit;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Tests;

public class LayerTests
{
    [Fact]
    public async Task CustomLayersReplaceTheDefaults()
    {
        using var server = new TestServer(200);
        var calls = new List<string>();
        // Each With… lambda receives a context holding the layers built before it, so the
        // transport is built on the recording client factory and the runner on the recording
        // transport.
        var listener = new NetworkListenerBuilder(new NetworkingConfiguration { ServerUrl = server.Url })
            .WithHttpClientFactory(_ => new RecordingClientFactory("client", calls, new DefaultHttpClientFactory()))
            .WithTransport(c => new RecordingTransport("transport", calls,
                new HttpClientTransportLayer(c.HttpClientFactory, c.Configuration.ServerUrl, 1, false)))
            .WithRunner(c => new RecordingRunner("runner", calls,
                new TaskRequestRunner(c.TransportLayer, c.Configuration.DefaultTimeout, c.GlobalCancelationToken)))
            .WithReachibility(_ => new RecordingReachability("reachability", calls, new AlwaysReachableReachability()))
            .BuildListener();

        var result = await listener.Send(Request.To("items"));

        Assert.Equal(SendResult.Success, result.Result);
        // Reachability is checked before the runner runs, the runner calls the transport, and the
        // transport asks the factory for a client; RecordingReachability only records CheckWiFi,
        // hence one entry.
        Assert.Equal(new[] { "reachability", "runner", "transport", "client" }, calls);
    }

    [Fact]
    public async Task FirstAddedDecoratorWrapsTheBaseLayer()
    {
        using var server = new TestServer(200);
        var calls = new List<string>();
        var builder = new NetworkListenerBuilder(new NetworkingConfiguration { ServerUrl = server.Url });
        // Registers every decorator twice, with n = 1 and then n = 2; the two
        // AddTransportDecorator calls are told apart by the explicit context parameter type.
        foreach (var n in new[] { 1, 2 })
        {
            builder
                .AddTransportDecorator((TransportLayerDecoratorCreationContext c) => new RecordingTransport($"transport {n}", calls, c.BaseTransportLayer))
                .AddTransportDecorator((HttpClientFactoryDecorationContext c) => new RecordingClientFactory($"client {n}", calls, c.BaseHttpClientFactory))
                .AddRunnerDecorator(c => new RecordingRunner($"runner {n}", calls, c.BaseRunnerLayer))
                .AddReachibilityDecorator(c => new RecordingReachability($"reachability {n}", calls, c.BaseReachability));
        }

        var result = await builder.BuildListener().Send(Request.To("items"));

        Assert.Equal(SendResult.Success, result.Result);
        // Within each layer "2" comes before "1": decorator 1 wraps the base layer and decorator 2
        // wraps decorator 1, so the last one added is outermost and is called first.
        Assert.Equal(new[]
        {
            "reachability 2", "reachability 1", "runner 2", "runner 1", "transport 2", "transport 1", "client 2", "client 1"
        }, calls);
    }
}
