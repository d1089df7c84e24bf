// Stand-in for the KYC backend: the command-line start. Listens on --urls, else KYC_SERVER_URL, else
// http://127.0.0.1:5080; keeps its files in KYC_SERVER_DATA, else a new folder under the temp dir.
using KycServer;
using Microsoft.Extensions.Configuration;

var arguments = new ConfigurationBuilder().AddCommandLine(args).Build();
var url = arguments["urls"] ?? Environment.GetEnvironmentVariable("KYC_SERVER_URL") ?? "http://127.0.0.1:5080";

await using var host = await KycServerHost.StartAsync(url, Environment.GetEnvironmentVariable("KYC_SERVER_DATA"));
Console.WriteLine($"KycServer listening on {host.BaseUrl}/api, state in {host.Store.StateFolder}");
await host.WaitForShutdownAsync();
