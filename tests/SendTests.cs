/*
 * Sends requests through listeners built from a NetworkingConfiguration and checks how each
 * outcome becomes a SendResult and an error type. The outcomes covered are success, server error,
 * timeout, global cancellation, retries running out on a closed port, an unreachable network, and
 * 401 answers with and without an authentication callback. The server's request counter shows how
 * many sends reached it, which is how retries and skipped sends are observed. Two more tests check
 * that MaxConnections serializes concurrent sends and that IgnoreTLS installs a process-wide
 * certificate callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sellerix.Protocol.Client.Interfaces;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder;
using Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors;
using Sellerix.Protocol.Http.Client.RequestRunner.Runner;
using Xunit;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Tests;

public class SendTests
{
    [Fact]
    public async Task ListenerWithOnlyServerUrlSendsAndReturnsTheAnswer()
    {
        // The server echoes the path with query and the request body under status 201, so one
        // answer proves both URL resolution and body sending.
        using var server = new TestServer(async request =>
            (201, request.Url.PathAndQuery + " " + await new StreamReader(request.InputStream).ReadToEndAsync()));
        var listener = new NetworkListenerBuilder(new NetworkingConfiguration { ServerUrl = server.Url }).BuildListener();

        var result = await listener.Send(Request.To("items?id=1", "hello"));

        Assert.Equal(SendResult.Success, result.Result);
        Assert.Equal(HttpStatusCode.Created, result.ResponseData.StatusCode);
        // The relative "items?id=1" resolved against ServerUrl arrives as "/items?id=1", followed
        // by the body "hello".
        Assert.Equal("/items?id=1 hello", Encoding.UTF8.GetString(result.ResponseData.DataBytes));
    }

    [Fact]
    public async Task ErrorStatusTimeoutAndGlobalTokenEndTheRequest()
    {
        // Every path answers 500, but only /slow waits 3000 ms first, far longer than the 500 ms
        // DefaultTimeout set below.
        using var server = new TestServer(async request =>
        {
            if (request.Url.AbsolutePath == "/slow")
            {
                await Task.Delay(3000);
            }
            return (500, "broken");
        });
        var configuration = new NetworkingConfiguration { ServerUrl = server.Url, DefaultTimeout = TimeSpan.FromMilliseconds(500) };

        var error = await new NetworkListenerBuilder(configuration).BuildListener().Send(Request.To("fail"));
        // /slow outlasts the 500 ms DefaultTimeout, so this send ends as Timeout rather than
        // ServerError.
        var timeout = await new NetworkListenerBuilder(configuration).BuildListener().Send(Request.To("slow"));
        // The token cancels after 100 ms, before the 500 ms timeout would fire, so the global
        // token ends this send and the result is Canceled.
        using var cancel = new CancellationTokenSource(100);
        var canceled = await new NetworkListenerBuilder(configuration).WithGlobalCancelationToken(cancel.Token).BuildListener().Send(Request.To("slow"));

        Assert.Equal(SendResult.ServerError, error.Result);
        // HttpError carries the status code of the answer that failed.
        Assert.Equal(HttpStatusCode.InternalServerError, Assert.IsType<HttpError<TestSession>>(error.Error).StatusCode);
        Assert.Equal(SendResult.Timeout, timeout.Result);
        Assert.IsType<TimeoutError<TestSession>>(timeout.Error);
        Assert.Equal(SendResult.Canceled, canceled.Result);
        Assert.IsType<CanceledError<TestSession>>(canceled.Error);
    }

    [Fact]
    public async Task ClosedPortIsSentAgainThenOutOfReconnectionAttempts()
    {
        var sends = new List<string>();
        // Nothing listens on a FreePort port, so every attempt fails to connect; DefaultRetryCount
        // = 2 allows two resends.
        var listener = new NetworkListenerBuilder(new NetworkingConfiguration { ServerUrl = $"http://127.0.0.1:{TestServer.FreePort()}/", DefaultRetryCount = 2 })
            .AddTransportDecorator(c => new RecordingTransport("transport", sends, c.BaseTransportLayer))
            .BuildListener();

        var result = await listener.Send(Request.To("items"));

        Assert.Equal(SendResult.OutOfReconnectionAttempts, result.Result);
        // No answer ever arrived, so the HttpError has no status code.
        Assert.Null(Assert.IsType<HttpError<TestSession>>(result.Error).StatusCode);
        // Three transport calls: the first send plus the two retries.
        Assert.Equal(3, sends.Count);
    }

    [Fact]
    public async Task SendsOnlyWhenWiFiOrMobileIsReachable()
    {
        using var server = new TestServer(200);
        // Builds a fresh listener whose reachability answers are fixed.
        NetworkListener Listener(bool wiFi, bool mobile) =>
            new NetworkListenerBuilder(new NetworkingConfiguration { ServerUrl = server.Url })
                .WithReachibility(_ => new FixedReachability(wiFi, mobile))
                .BuildListener();

        Assert.Equal(SendResult.ConnectionLost, (await Listener(false, false).Send(Request.To("items"))).Result);
        // Zero server requests shows that ConnectionLost is returned without anything being sent.
        Assert.Equal(0, server.Requests);
        // Mobile alone is enough to send.
        Assert.Equal(SendResult.Success, (await Listener(false, true).Send(Request.To("items"))).Result);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task UnauthorizedRunsTheCallbackAndSendsAgain(bool successHandlerForm)
    {
        var authentications = 0;
        // Answers 401 until the callback has run once, then 200, so only a resend after the
        // callback can succeed.
        using var server = new TestServer(_ => Task.FromResult(authentications > 0 ? (200, "me") : (401, "")));
        var builder = new NetworkListenerBuilder(new NetworkingConfiguration { ServerUrl = server.Url });
        if (successHandlerForm)
        {
            // In this form the callback reports completion by calling the success handler it is
            // given.
            builder.WithAuthenticationCallback(success =>
            {
                authentications++;
                success();
            });
        }
        else
        {
            builder.WithAuthenticationCallback(() =>
            {
                authentications++;
                return Task.CompletedTask;
            });
        }

        var result = await builder.BuildListener().Send(Request.To("me"));

        Assert.Equal(SendResult.Success, result.Result);
        Assert.Equal(1, authentications);
        // Two requests: the first gets 401, and the resend after the callback gets 200.
        Assert.Equal(2, server.Requests);
    }

    [Fact]
    public async Task UnauthorizedWithoutOrPastTheCallbackIsNotAuthenticated()
    {
        using var server = new TestServer(401);
        // The server answers 401 to every request.
        var configuration = new NetworkingConfiguration { ServerUrl = server.Url, DefaultRetryCount = 1 };
        var authentications = 0;

        var withoutCallback = await new NetworkListenerBuilder(configuration).BuildListener().Send(Request.To("me"));
        var pastCallback = await new NetworkListenerBuilder(configuration)
            .WithAuthenticationCallback(() => Task.FromResult(++authentications))
            .BuildListener().Send(Request.To("me"));

        Assert.Equal(SendResult.NotAuthenticated, withoutCallback.Result);
        Assert.Equal(SendResult.NotAuthenticated, pastCallback.Result);
        // The callback runs once; when the resend also gets 401 the send ends as NotAuthenticated
        // instead of calling it again.
        Assert.Equal(1, authentications);
        // The three requests are one from the listener without a callback and two from the one
        // with it.
        Assert.Equal(3, server.Requests);
        // The casts pick each overload, and both reject null.
        Assert.Throws<ArgumentNullException>(() => new NetworkListenerBuilder(configuration).WithAuthenticationCallback((AuthenticationHandler)null));
        Assert.Throws<ArgumentNullException>(() => new NetworkListenerBuilder(configuration).WithAuthenticationCallback((Action<SuccessHandler>)null));
    }

    [Fact]
    public async Task MaxConnectionsBoundsConcurrentSends()
    {
        int active = 0, most = 0;
        using var server = new TestServer(async _ =>
        {
            // Interlocked keeps the count right across concurrent handler tasks; most records the
            // peak, and the 200 ms delay makes both sends overlap if the listener allows it.
            var now = Interlocked.Increment(ref active);
            most = Math.Max(most, now);
            await Task.Delay(200);
            Interlocked.Decrement(ref active);
            return (200, "");
        });
        var listener = new NetworkListenerBuilder(new NetworkingConfiguration { ServerUrl = server.Url, MaxConnections = 1 }).BuildListener();

        await Task.WhenAll(listener.Send(Request.To("a")), listener.Send(Request.To("b")));

        Assert.Equal(2, server.Requests);
        // A peak of 1 means the second request reached the server only after the first had been
        // answered.
        Assert.Equal(1, most);
    }

#pragma warning disable SYSLIB0014
    [Fact]
    public void IgnoreTlsAcceptsACertificateWithErrors()
    {
        // Clears the process-wide callback, so the assertion sees only what BuildListener
        // installs.
        ServicePointManager.ServerCertificateValidationCallback = null;

        // Building the listener is enough to install the callback; no request is sent.
        new NetworkListenerBuilder(new NetworkingConfiguration { ServerUrl = "https://127.0.0.1/", IgnoreTLS = true }).BuildListener();

        // Called with null sender, certificate and chain plus a chain error, the callback still
        // returns true.
        Assert.True(ServicePointManager.ServerCertificateValidationCallback(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
    }
#pragma warning restore SYSLIB0014
}
