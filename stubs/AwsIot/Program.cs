// Stand-in for AWS IoT Core: an MQTT broker (MQTTnet) behind Kestrel at wss://localhost:8443/mqtt.
// It makes a self-signed certificate for localhost and writes it as PEM to the path given as the
// first argument, so clients trust it through SSL_CERT_FILE. Like AWS IoT, it publishes
// $aws/events/presence/disconnected/<clientId> when a client leaves. GET / answers with a Date
// header for the kiosk's time check. Signatures and policies are not checked.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MQTTnet;
using MQTTnet.AspNetCore;
using MQTTnet.Server;

var certificatePath = args.Length > 0 ? args[0] : "localhost.pem";
using var key = RSA.Create(2048);
var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var subjectAlternativeName = new SubjectAlternativeNameBuilder();
subjectAlternativeName.AddDnsName("localhost");
request.CertificateExtensions.Add(subjectAlternativeName.Build());
var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
File.WriteAllText(certificatePath, certificate.ExportCertificatePem());

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(8443, listen => listen.UseHttps(certificate)));
builder.Services.AddHostedMqttServer(options => options.WithoutDefaultEndpoint());
builder.Services.AddMqttConnectionHandler();
builder.Services.AddConnections();

var app = builder.Build();
app.MapMqtt("/mqtt");
app.MapGet("/", () => "AWS IoT Core stand-in");
app.UseMqttServer(server => server.ClientDisconnectedAsync += e =>
{
    var presence = new MqttApplicationMessageBuilder()
        .WithTopic("$aws/events/presence/disconnected/" + e.ClientId)
        .WithPayload($"{{\"clientId\":\"{e.ClientId}\",\"eventType\":\"disconnected\",\"timestamp\":{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}}}")
        .Build();
    return server.InjectApplicationMessage(new InjectedMqttApplicationMessage(presence));
});
app.Run();
