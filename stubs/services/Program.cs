// Stand-in for the three servers that bgm calls and that can't be reached here, on this machine:
// - 127.0.0.1:12080, the streaming software's text-source service: POST /text keeps and prints the
//   latest text of each source, GET /clients lists the sources it has texts for;
// - 127.0.0.1:80, for down.site.example: GET /bgm/bgmquery.php?type=&version= answers from
//   query.json whether a player version is supported, with its pattern and offsets, or else the
//   download link;
// - 127.0.0.1:6180 over HTTPS, for plugin.service.example: GET /api/Config answers the settings in
//   settings.json. The certificate is made at start for that name and written beside this program
//   as plugin.service.example.cer, to be trusted.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

string dataFolder = AppContext.BaseDirectory;
X509Certificate2 certificate = CreateCertificate("plugin.service.example");
string certificateFile = Path.Combine(dataFolder, "plugin.service.example.cer");
File.WriteAllBytes(certificateFile, certificate.Export(X509ContentType.Cert));
Console.WriteLine($"certificate for plugin.service.example: {certificateFile}");

var builder = WebApplication.CreateSlimBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(options =>
{
    options.Listen(IPAddress.Loopback, 12080);
    options.Listen(IPAddress.Loopback, 80);
    options.Listen(IPAddress.Loopback, 6180, listen => listen.UseHttps(certificate));
});
var app = builder.Build();

var texts = new ConcurrentDictionary<string, string>();
app.MapPost("/text", (TextRequest request) =>
{
    texts[request.source_type] = request.text;
    Console.WriteLine($"{request.source_type}: {request.text}");
    return Results.Ok();
});
app.MapGet("/clients", () => texts.Keys.ToArray());

app.MapGet("/bgm/bgmquery.php", (string type, string version) =>
{
    JsonNode player = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "query.json")))[type ?? ""];
    JsonNode supported = player?["versions"]?[version ?? ""];
    if (supported == null)
    {
        return Results.Json(new JsonObject { ["support"] = false, ["download"] = player?["download"]?.GetValue<string>() ?? "" });
    }
    var answer = new JsonObject { ["support"] = true };
    foreach (var field in supported.AsObject())
    {
        answer[field.Key] = field.Value?.DeepClone();
    }
    return Results.Json(answer);
});

app.MapGet("/api/Config", () => Results.Json(new JsonObject
{
    ["success"] = true,
    ["data"] = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "settings.json"))),
}));

app.Run();

static X509Certificate2 CreateCertificate(string host)
{
    using var key = RSA.Create(2048);
    var request = new CertificateRequest($"CN={host}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddDnsName(host);
    request.CertificateExtensions.Add(names.Build());
    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
    using var created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
    // Loaded again from PKCS#12 so that the TLS stack can use the private key on every platform.
    return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
}

record TextRequest(string source_type, string text);
