// Stand-in for the game's online server (accounts, records, leaderboards), written for this project.
// In-memory only. Requests are matched on the path with leading slashes trimmed ("//create_account" works).
using System.Text.Json.Nodes;

var url = new ConfigurationBuilder().AddCommandLine(args).Build()["urls"] ?? "http://127.0.0.1:8000";
var app = GameServer.GameServerHost.Build(url);
await app.StartAsync();
Console.WriteLine("GameServer listening on " + string.Join(", ", app.Urls));
await app.WaitForShutdownAsync();

namespace GameServer
{
    public static class GameServerHost
    {
        static readonly string[] Kinds = { "jail", "children", "money" };

        /// <summary>Creates (does not start) the server bound to <paramref name="url"/>, with empty state.
        /// After StartAsync, app.Urls holds the actual address (useful with port 0).</summary>
        public static WebApplication Build(string url)
        {
            var b = WebApplication.CreateBuilder();
            b.Logging.ClearProviders();
            b.WebHost.UseUrls(url);
            var app = b.Build();
            var accounts = new HashSet<string>();
            var records = new Dictionary<string, long[]>();
            app.Run(async c =>
            {
                var path = c.Request.Path.Value.TrimStart('/');
                var post = HttpMethods.IsPost(c.Request.Method);
                JsonObject reply;
                if (post && path is "create_account" or "upload_records")
                {
                    try
                    {
                        var body = await JsonNode.ParseAsync(c.Request.Body);
                        var name = body["name"].GetValue<string>();
                        lock (accounts)
                        {
                            if (path == "create_account") reply = new() { ["success"] = accounts.Add(name) };
                            else
                            {
                                records[name] = Array.ConvertAll(Kinds, k => body[k].GetValue<long>());
                                reply = new() { ["success"] = true };
                            }
                        }
                    }
                    catch (Exception) { c.Response.StatusCode = 400; return; }
                }
                else if (HttpMethods.IsGet(c.Request.Method) && path.StartsWith("rank/") && Array.IndexOf(Kinds, path[5..]) is var i and >= 0)
                {
                    string me = c.Request.Query["name"];
                    var list = new JsonArray();
                    reply = new() { ["success"] = true, ["rankList"] = list };
                    lock (accounts)
                    {
                        var n = 0;
                        foreach (var (name, v) in records.OrderByDescending(r => r.Value[i]).ThenBy(r => r.Key, StringComparer.Ordinal))
                        {
                            list.Add(new JsonObject { ["name"] = name, ["value"] = v[i] });
                            if (name == me) reply["myRank"] = new JsonObject { ["rank"] = n + 1, ["value"] = v[i] };
                            n++;
                        }
                    }
                }
                else { c.Response.StatusCode = 404; return; }
                c.Response.ContentType = "application/json; charset=utf-8";
                await c.Response.WriteAsync(reply.ToJsonString());
            });
            return app;
        }
    }
}
