using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder;
using Xunit;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Tests;

public class SendTests
{
    [Fact]
    public async Task ListenerWithOnlyServerUrlSendsAndReturnsTheAnswer()
    {
        using var server = new TestServer(async request =>
            (201, request.Url.PathAndQuery + " " + await new StreamReader(request.InputStream).ReadToEndAsync()));
        var listener = new NetworkListenerBuilder(new NetworkingConfiguration { ServerUrl = server.Url }).BuildListener();

        var result = await listener.Send(Request.To("items?id=1", "hello"));

        Assert.Equal(SendResult.Success, result.Result);
        Assert.Equal(HttpStatusCode.Created, result.ResponseData.StatusCode);
        Assert.Equal("/items?id=1 hello", Encoding.UTF8.GetString(result.ResponseData.DataBytes));
    }
}
