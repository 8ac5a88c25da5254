// Stand-in for the MPS API server (DeviceService, UpdateService), which can't be reached here.
// Usage: MpsServer <port> [data folder] [record folder]. It listens on 127.0.0.1 and answers each
// POST under /api/v2/mpsmonitoring and /api/v2/mpsupdate with the JSON file of the path's last part
// in the data folder (apiResponse.json, the plain status "S" answer, where there is none), appending the request body to <record folder>/<name>.json, one line a
// request. getCommands.json is a queue: each call takes its first answer, and an empty queue
// answers errCode 0. GET /download/<file> serves <data folder>/download/<file>.
using System.Text.Json.Nodes;

string port = args.Length > 0 ? args[0] : "5080";
string data = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data"));
string record = Path.GetFullPath(args.Length > 2 ? args[2] : Path.Combine(data, "received"));
Directory.CreateDirectory(record);
object sync = new object();

var app = WebApplication.Create();
app.Urls.Add($"http://127.0.0.1:{port}");

app.MapPost("/api/v2/{api:regex(^mps(monitoring|update)$)}/{name}", async (string name, HttpRequest request) =>
{
    string body = await new StreamReader(request.Body).ReadToEndAsync();
    lock (sync)
    {
        File.AppendAllText(Path.Combine(record, name + ".json"), (JsonNode.Parse(body)?.ToJsonString() ?? "null") + "\n");
        string answer = Path.Combine(data, name + ".json");
        if (!File.Exists(answer))
            answer = Path.Combine(data, "apiResponse.json");
        if (name != "getCommands")
            return Results.Text(File.ReadAllText(answer), "application/json");
        JsonArray queue = JsonNode.Parse(File.ReadAllText(answer)).AsArray();
        if (queue.Count == 0)
            return Results.Text("{\"cmdData\":{\"errCode\":0}}", "application/json");
        JsonNode first = queue[0];
        queue.RemoveAt(0);
        File.WriteAllText(answer, queue.ToJsonString());
        return Results.Text(first.ToJsonString(), "application/json");
    }
});

app.MapGet("/download/{file}", (string file) =>
{
    string path = Path.Combine(data, "download", Path.GetFileName(file));
    return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
});

app.Run();
