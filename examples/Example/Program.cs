/*
 * Command-line client that builds a listener for the server url in the first argument, with
 * console logging at Debug and one SellerixLogDiagnostics. It then sends a GET for each remaining
 * argument, one after another, and prints the outcome of each. With fewer than two arguments it
 * prints a usage line and exits with 1.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Interfaces;
using Sellerix.Protocol.Http.Operations;

// Sends a GET for each path to the server and prints a line for each: path, result, status, body length.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: Example SERVER_URL PATH...");
    return 1;
}

// The using declaration disposes the factory only when the program ends, after every send, so
// diagnostics can log until then.
using var loggerFactory = LoggerFactory.Create(logging => logging.AddConsole().SetMinimumLevel(LogLevel.Debug));
var listener = new NetworkListenerBuilder(new NetworkingConfiguration { ServerUrl = args[0] })
    .WithLoggerFactory(loggerFactory)
    .AddDiagnostic(c => new SellerixLogDiagnostics(c.CreateLogger<SellerixLogDiagnostics>()))
    .BuildListener();

foreach (var path in args[1..])
{
    var result = await listener.Send(new RequestInfo<Session>
    {
        Operation = new GetOperation(),
        RequestData = new RequestData { Url = path }
    });
    // The null-conditional cast and lengths print an empty field when no response arrived, as with
    // a lost connection.
    Console.WriteLine($"{path} {result.Result} {(int?)result.ResponseData?.StatusCode} {result.ResponseData?.DataBytes?.Length}");
}
return 0;

class Session : ISessionPersistence
{
}

class GetOperation : IBaseHttpOperation
{
    public HttpMethod HttpMethod => HttpMethod.Get;
    public string CodeName => "get";
    public bool IsAsync => true;
    public bool IsConcurred => false;
}
