// Stand-in for Azure sign-in and the Azure resource manager, for running CreateAzureResources on this machine.
// It keeps everything in memory and serves HTTPS at localhost with a self-signed certificate made at start and
// written out as PEM to the file named by the CertFile setting. Storage keys come from AZURITE_ACCOUNTS.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var rsa = RSA.Create(2048);
var certRequest = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var names = new SubjectAlternativeNameBuilder();
names.AddDnsName("localhost");
certRequest.CertificateExtensions.Add(names.Build());
var cert = certRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
File.WriteAllText(builder.Configuration["CertFile"], cert.ExportCertificatePem());
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = cert));
var app = builder.Build();

var storageKeys = (Environment.GetEnvironmentVariable("AZURITE_ACCOUNTS") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries)
    .Select(account => account.Split(':', 2)).ToDictionary(account => account[0], account => account[1]);
var tokens = new ConcurrentDictionary<string, bool>();
var groups = new ConcurrentDictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
var resources = new ConcurrentDictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
var containers = new ConcurrentDictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);

// Here any client ID and secret get a token, and a token stays valid for the rest of the run
// despite expires_in. Azure checks the client's credentials, and its resource manager refuses
// tokens past their expiry.
IResult Token(IFormCollection form)
{
    if (form["grant_type"] != "client_credentials")
        return Results.BadRequest(new { error = "unsupported_grant_type" });
    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = true;
    return Results.Json(new JsonObject
    {
        ["token_type"] = "Bearer", ["access_token"] = token, ["expires_in"] = "3600",
        ["expires_on"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds().ToString(), ["resource"] = form["resource"].ToString()
    });
}

IResult List(IEnumerable<KeyValuePair<string, JsonObject>> items, string prefix) =>
    Results.Json(new JsonObject { ["value"] = new JsonArray(items.Where(item => item.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).Select(item => item.Value.DeepClone()).ToArray()) });

IResult Put(ConcurrentDictionary<string, JsonObject> store, string id, JsonObject item)
{
    bool created = !store.ContainsKey(id);
    store[id] = item;
    return Results.Json(item, statusCode: created ? 201 : 200);
}

app.Run(async context =>
{
    string[] path = context.Request.Path.Value.Trim('/').Split('/');
    string method = context.Request.Method;
    bool Is(int index, string name) => path.Length > index && string.Equals(path[index], name, StringComparison.OrdinalIgnoreCase);
    JsonObject body = method == "PUT" ? (await JsonNode.ParseAsync(context.Request.Body) as JsonObject ?? new JsonObject()) : null;
    string subscription = "/subscriptions/" + (path.Length > 1 ? path[1] : "") + "/";
    string group = path.Length > 3 ? subscription + "resourceGroups/" + path[3] : null;
    string account = path.Length > 7 ? group + "/providers/Microsoft.Storage/storageAccounts/" + path[7] : null;
    string authorization = context.Request.Headers.Authorization;
    IResult result = Results.NotFound();

    if (method == "POST" && context.Request.Path == "/adfs/oauth2/token")
        result = Token(await context.Request.ReadFormAsync());
    else if (authorization == null || !authorization.StartsWith("Bearer ") || !tokens.ContainsKey(authorization.Substring(7)))
        result = Results.Unauthorized();
    else if (!Is(0, "subscriptions"))
        result = Results.NotFound();
    else if (method == "GET" && path.Length == 3 && Is(2, "resourcegroups"))
        result = List(groups, subscription);
    else if (method == "GET" && path.Length == 3 && Is(2, "resources"))
        result = List(resources, subscription);
    else if (method == "PUT" && path.Length == 4 && Is(2, "resourcegroups"))
        result = Put(groups, group, new JsonObject
        {
            ["id"] = group, ["name"] = path[3], ["location"] = body["location"]?.DeepClone(),
            ["properties"] = new JsonObject { ["provisioningState"] = "Succeeded" }
        });
    else if (!Is(2, "resourcegroups") || !Is(4, "providers") || group == null || !groups.ContainsKey(group))
        result = Results.NotFound();
    else if (method == "PUT" && path.Length == 9)
    {
        string type = path[5] + "/" + (path[7] == "serverfarms" ? "serverFarms" : path[7]);
        string id = group + "/providers/" + type + "/" + path[8];
        body["id"] = id;
        body["name"] = path[8];
        body["type"] = type;
        if (type == "Microsoft.Web/sites" && body["kind"] == null)
            body["kind"] = "app";
        if (body["properties"] is not JsonObject)
            body["properties"] = new JsonObject();
        body["properties"]["provisioningState"] = "Succeeded";
        result = Put(resources, id, body);
    }
    else if (!Is(5, "Microsoft.Storage") || !Is(6, "storageAccounts") || !resources.ContainsKey(account))
        result = Results.NotFound();
    else if (method == "POST" && path.Length == 9 && Is(8, "listKeys") && storageKeys.TryGetValue(path[7], out string key))
        result = Results.Json(new JsonObject { ["keys"] = new JsonArray(new JsonObject { ["keyName"] = "key1", ["value"] = key, ["permissions"] = "FULL" }) });
    else if (path.Length >= 11 && Is(8, "blobServices") && Is(9, "default") && Is(10, "containers"))
    {
        if (method == "GET" && path.Length == 11)
            result = List(containers, account + "/");
        else if (method == "PUT" && path.Length == 12)
            result = Put(containers, account + "/blobServices/default/containers/" + path[11], new JsonObject
            {
                ["id"] = account + "/blobServices/default/containers/" + path[11], ["name"] = path[11],
                ["type"] = "Microsoft.Storage/storageAccounts/blobServices/containers", ["properties"] = body["properties"]?.DeepClone() ?? new JsonObject()
            });
    }
    await result.ExecuteAsync(context);
});

app.Run();
