// Stand-in for a printer's web interface (a device), run in the test namespace "printer".
// Usage: PrinterWeb <data folder> <record folder> <url>... (e.g. http://10.77.0.2:80; an https url
// takes Kestrel's default certificate from the ASPNETCORE_Kestrel__Certificates__Default__* settings).
// A GET serves the file of the path in the data folder; a POST or PUT is appended to
// <record folder>/<path with '/' as '_'>.txt and answered with the file "<path>.post" when there is
// one. auth.json in the data folder maps path prefixes to "user:password" that basic
// authentication must give.
using System.Text;
using System.Text.Json;

string data = Path.GetFullPath(args[0]);
string record = Path.GetFullPath(args[1]);
Directory.CreateDirectory(record);
string authFile = Path.Combine(data, "auth.json");
var auth = File.Exists(authFile) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(authFile)) : new Dictionary<string, string>();
object sync = new object();

var app = WebApplication.Create();
foreach (string url in args.Skip(2))
    app.Urls.Add(url);

app.MapMethods("/{**path}", new[] { "GET", "POST", "PUT" }, async (string path, HttpRequest request) =>
{
    path ??= "";
    string credentials = auth.Where(a => path.StartsWith(a.Key)).Select(a => a.Value).FirstOrDefault();
    if (credentials != null && request.Headers.Authorization != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)))
    {
        request.HttpContext.Response.Headers.WWWAuthenticate = "Basic realm=\"printer\"";
        return Results.StatusCode(401);
    }

    string file = Path.Combine(data, path);
    if (request.Method != "GET")
    {
        string body = await new StreamReader(request.Body).ReadToEndAsync();
        lock (sync)
            File.AppendAllText(Path.Combine(record, path.Replace('/', '_') + ".txt"), body + "\n");
        file += ".post";
        if (!File.Exists(file))
            return Results.Text("<?xml version=\"1.0\"?><ok/>", "text/xml");
    }
    if (!File.Exists(file))
        return Results.NotFound();
    return Results.Text(File.ReadAllText(file), path.Contains(".htm") ? "text/html" : "text/xml");
});

app.Run();
