// Stand-in for the app's servers on one loopback address: the Azure Mobile App (tables and the Easy API
// GetMaxID), Azure blob storage, the legacy OVH user database and the page the connectivity check loads.
// Everything is kept on disk under the data folder: tables/<T>.json, blobs/<container>/<name>.data + .type, ovh/.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Backend
{
    public sealed class Server : IDisposable
    {
        readonly WebApplication app;
        readonly string data;
        readonly object gate = new object();

        public string Url { get; }

        /// <summary>Starts the backend on a loopback port (0 = a free one); data kept under dataDir.</summary>
        public static Server Start(string dataDir, int port = 0)
        {
            return new Server(dataDir, "http://127.0.0.1:" + port);
        }

        internal Server(string dataDir, string url)
        {
            data = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(data);
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            app = builder.Build();
            Map();
            app.StartAsync().GetAwaiter().GetResult();
            string bound = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Url = bound.Replace("localhost", "127.0.0.1").TrimEnd('/');
        }

        internal void WaitForShutdown()
        {
            app.WaitForShutdown();
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        void Map()
        {
            app.MapGet("/", () => Results.Content("<html><body><p>Backend stand-in is up.</p></body></html>", "text/html"));

            // Tables (Azure Mobile App): one JSON array per table.
            app.MapGet("/tables/{table}", (string table) =>
            {
                if (!Safe(table)) return Results.BadRequest();
                lock (gate) return Json(Load(table), 200);
            });
            app.MapGet("/tables/{table}/{id}", (string table, string id) =>
            {
                if (!Safe(table)) return Results.BadRequest();
                lock (gate)
                {
                    JsonNode row = Find(Load(table), id);
                    return row == null ? Results.NotFound() : Json(row, 200);
                }
            });
            app.MapPost("/tables/{table}", async (string table, HttpRequest request) =>
            {
                JsonObject row = await Body(request);
                if (row == null || !Safe(table)) return Results.BadRequest();
                string id = Id(row);
                if (string.IsNullOrEmpty(id)) row["id"] = id = Guid.NewGuid().ToString();
                lock (gate)
                {
                    JsonArray rows = Load(table);
                    if (Find(rows, id) != null) return Results.Conflict();
                    // Rows are stored as sent, plus the id. Azure Mobile Apps also adds createdAt,
                    // updatedAt and version system fields, which are never set here.
                    rows.Add(row);
                    Save(table, rows);
                    return Json(row, 201);
                }
            });
            app.MapMethods("/tables/{table}/{id}", new[] { "PATCH" }, async (string table, string id, HttpRequest request) =>
            {
                JsonObject changes = await Body(request);
                if (changes == null || !Safe(table)) return Results.BadRequest();
                lock (gate)
                {
                    JsonArray rows = Load(table);
                    JsonObject row = Find(rows, id);
                    if (row == null) return Results.NotFound();
                    // Any If-Match header is ignored here. Azure Mobile Apps answers 412 when that
                    // header names a version other than the row's current one.
                    foreach (var pair in changes.ToList())
                        if (pair.Key != "id") row[pair.Key] = pair.Value?.DeepClone();
                    Save(table, rows);
                    return Json(row, 200);
                }
            });
            app.MapDelete("/tables/{table}/{id}", (string table, string id) =>
            {
                if (!Safe(table)) return Results.BadRequest();
                lock (gate)
                {
                    JsonArray rows = Load(table);
                    JsonObject row = Find(rows, id);
                    if (row == null) return Results.NotFound();
                    rows.Remove(row);
                    Save(table, rows);
                    return Results.Ok();
                }
            });

            // Easy API: the highest numeric Users id.
            app.MapGet("/api/GetMaxID", () =>
            {
                long max = 0;
                lock (gate)
                    foreach (JsonNode row in Load("Users"))
                        if (long.TryParse(Id(row), out long n) && n > max) max = n;
                return Results.Text(max.ToString(), "text/plain");
            });

            // Legacy OVH user database (read-only files).
            app.MapGet("/ovh/username", (string username) =>
                Results.Text(Ovh().Any(u => Str(u, "username") == username) ? "0" : "1", "text/plain"));
            app.MapGet("/ovh/user", (string phone) =>
            {
                JsonNode u = Ovh().FirstOrDefault(x => Str(x, "phonenumber") == phone);
                if (u == null) return Results.Text("", "text/plain", null, 404);
                return Results.Text(string.Join(";", Str(u, "id"), Str(u, "username"), Str(u, "firstname"), Str(u, "lastname")), "text/plain");
            });
            app.MapGet("/ovh/pushid", (string id) =>
                Results.Text(Str(Ovh().FirstOrDefault(u => Str(u, "id") == id), "pushid"), "text/plain"));
            app.MapGet("/ovh/pp", (string id) =>
            {
                string file = Path.Combine(data, "ovh", "pp", id + ".jpg");
                return Safe(id) && File.Exists(file) ? Results.Bytes(File.ReadAllBytes(file), "image/jpeg") : Results.NotFound();
            });
            app.MapGet("/ovh/customization", (string id) =>
            {
                string text = Str(Ovh().FirstOrDefault(u => Str(u, "id") == id), "customization");
                return text == "" ? Results.NotFound() : Results.Text(text, "text/plain");
            });

            // Blob storage: bytes and their content type.
            app.MapPut("/{container}/{name}", async (string container, string name, HttpRequest request) =>
            {
                if (!Safe(container) || !Safe(name)) return Results.BadRequest();
                MemoryStream bytes = new MemoryStream();
                await request.Body.CopyToAsync(bytes);
                string file = Path.Combine(data, "blobs", container, name);
                lock (gate)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file + ".data", bytes.ToArray());
                    File.WriteAllText(file + ".type", request.ContentType ?? "application/octet-stream");
                }
                return Results.StatusCode(201);
            });
            app.MapGet("/{container}/{name}", (string container, string name) =>
            {
                if (!Safe(container) || !Safe(name)) return Results.NotFound();
                string file = Path.Combine(data, "blobs", container, name);
                lock (gate)
                {
                    if (!File.Exists(file + ".data")) return Results.NotFound();
                    return Results.Bytes(File.ReadAllBytes(file + ".data"), File.ReadAllText(file + ".type"));
                }
            });
        }

        static bool Safe(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        static IResult Json(JsonNode node, int status)
        {
            return Results.Text(node.ToJsonString(), "application/json", null, status);
        }

        static async Task<JsonObject> Body(HttpRequest request)
        {
            try { return JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject; }
            catch (System.Text.Json.JsonException) { return null; }
        }

        static string Str(JsonNode node, string key)
        {
            return node?[key]?.ToString() ?? "";
        }

        static string Id(JsonNode row)
        {
            return row?["id"]?.ToString();
        }

        static JsonObject Find(JsonArray rows, string id)
        {
            return rows.OfType<JsonObject>().FirstOrDefault(r => Id(r) == id);
        }

        string TableFile(string table)
        {
            return Path.Combine(data, "tables", table + ".json");
        }

        JsonArray Load(string table)
        {
            string file = TableFile(table);
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsArray() : new JsonArray();
        }

        void Save(string table, JsonArray rows)
        {
            string file = TableFile(table);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file + ".tmp", rows.ToJsonString());
            File.Move(file + ".tmp", file, true);
        }

        JsonArray Ovh()
        {
            string file = Path.Combine(data, "ovh", "users.json");
            return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsArray() : new JsonArray();
        }
    }
}
