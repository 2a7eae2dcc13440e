// Stand-in replacement for the CraftAR item web API server that CraftAREditorSettings.CRAFTAR_BASE_URL points at.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class WebApiServer
{
    public List<Dictionary<string, string>> Collections = new List<Dictionary<string, string>>();
    public Dictionary<string, byte[]> Media = new Dictionary<string, byte[]>();
    public Dictionary<string, JsonObject> Items = new Dictionary<string, JsonObject>();
    public Dictionary<string, byte[]> Images = new Dictionary<string, byte[]>();
    public Dictionary<string, string> ImageItems = new Dictionary<string, string>();
    public string BaseUrl { get; private set; }
    string key;
    WebApplication app;
    readonly object gate = new object();

    public static void Main(string[] args)
    {
        WebApiServer s = Start(int.Parse(args[0]), args[1], args[2..]);
        Console.WriteLine("Web API replacement on " + s.BaseUrl);
        s.app.WaitForShutdown();
    }

    public static WebApiServer Start(int port, string apiKey, params string[] collectionNames)
    {
        WebApiServer s = new WebApiServer { key = apiKey, BaseUrl = "http://127.0.0.1:" + port };
        foreach (string n in collectionNames)
        {
            string id = NewId();
            s.Collections.Add(new Dictionary<string, string> { ["uuid"] = id, ["resource_uri"] = "/api/v0/collection/" + id + "/", ["name"] = n });
        }
        WebApplicationBuilder b = WebApplication.CreateSlimBuilder();
        b.Logging.ClearProviders();
        s.app = b.Build();
        s.app.Urls.Add(s.BaseUrl);
        s.app.Use(s.Guard);
        s.app.MapGet("/api/v0/collection/", s.ListCollections);
        s.app.MapPost("/api/v0/media/", s.PostMedia);
        s.app.MapPost("/api/v0/item/", s.PostItem);
        s.app.MapPost("/api/v0/image/", s.PostImage);
        s.app.MapDelete("/api/v0/item/{id}/", s.DeleteItem);
        s.app.MapFallback(c => throw new BadHttpRequestException("no such endpoint", 404));
        s.app.StartAsync().GetAwaiter().GetResult();
        return s;
    }

    public void Stop()
    {
        app.StopAsync().GetAwaiter().GetResult();
        app.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    static string NewId()
    {
        return Guid.NewGuid().ToString("N");
    }

    static void Require(bool ok, int code, string message)
    {
        if (!ok)
        {
            throw new BadHttpRequestException(message, code);
        }
    }

    Task Send(HttpContext c, int code, string note, JsonNode body)
    {
        Console.WriteLine(c.Request.Method + " " + c.Request.Path + " " + code + " " + note);
        c.Response.StatusCode = code;
        c.Response.ContentType = "application/json";
        return body == null ? Task.CompletedTask : c.Response.WriteAsync(body.ToJsonString());
    }

    async Task Guard(HttpContext c, RequestDelegate next)
    {
        try
        {
            string k = c.Request.Query["api_key"];
            Require(k == key, 401, k == null ? "missing api key" : "wrong api key");
            await next(c);
        }
        catch (Exception e) when (!c.Response.HasStarted)
        {
            int code = e is BadHttpRequestException b ? b.StatusCode : 400;
            string err = code == 400 ? "bad_request" : code == 401 ? "unauthorized" : "not_found";
            await Send(c, code, e.Message, new JsonObject { ["error"] = new JsonObject { ["code"] = err, ["message"] = e.Message } });
        }
    }

    Task ListCollections(HttpContext c)
    {
        JsonObject body = new JsonObject { ["meta"] = new JsonObject { ["total_count"] = Collections.Count }, ["objects"] = JsonSerializer.SerializeToNode(Collections) };
        return Send(c, 200, Collections.Count + " collections", body);
    }

    async Task<(IFormCollection, byte[])> ReadUpload(HttpContext c)
    {
        IFormCollection form = await c.Request.ReadFormAsync();
        IFormFile f = form.Files["file"];
        Require(f != null, 400, "file field missing");
        MemoryStream ms = new MemoryStream();
        await f.CopyToAsync(ms);
        return (form, ms.ToArray());
    }

    async Task PostMedia(HttpContext c)
    {
        (IFormCollection form, byte[] data) = await ReadUpload(c);
        string id = NewId();
        string name = form.Files["file"].FileName;
        lock (gate)
        {
            Media[id] = data;
        }
        JsonObject body = new JsonObject { ["uuid"] = id, ["resource_uri"] = "/api/v0/media/" + id + "/", ["file"] = BaseUrl + "/media/" + id + "/" + Uri.EscapeDataString(name) };
        await Send(c, 201, "stored media " + id + " '" + name + "' " + data.Length + " bytes", body);
    }

    async Task PostItem(HttpContext c)
    {
        JsonObject req = JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()) as JsonObject;
        Require(req != null, 400, "body is not a JSON object");
        string uri = req["collection"]?.ToString();
        Dictionary<string, string> col = Collections.Find(x => uri?.EndsWith(x["resource_uri"]) == true);
        Require(col != null, 404, "unknown collection '" + uri + "'");
        string name = req["name"]?.ToString();
        Require(!string.IsNullOrEmpty(name), 400, "name is required");
        string id = NewId();
        JsonObject item = new JsonObject
        {
            ["uuid"] = id,
            ["resource_uri"] = "/api/v0/item/" + id + "/",
            ["name"] = name,
            ["collection"] = col["resource_uri"],
            ["trackable"] = req["trackable"]?.DeepClone() ?? true,
            ["content"] = req["content"]?.DeepClone()
        };
        lock (gate)
        {
            Items[id] = item;
        }
        await Send(c, 201, "stored item " + id + " '" + name + "' in collection '" + col["name"] + "'", item);
    }

    async Task PostImage(HttpContext c)
    {
        IFormCollection form = await c.Request.ReadFormAsync();
        string uri = form["item"];
        JsonObject item;
        lock (gate)
        {
            item = Items.Values.FirstOrDefault(x => uri?.EndsWith((string)x["resource_uri"]) == true);
        }
        Require(item != null, 404, "unknown item '" + uri + "'");
        (_, byte[] data) = await ReadUpload(c);
        bool jpeg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
        bool png = data.Length > 3 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
        Require(jpeg || png, 400, "file is not a JPEG or PNG image");
        string id = NewId();
        string itemId = (string)item["uuid"];
        lock (gate)
        {
            Images[id] = data;
            ImageItems[id] = itemId;
        }
        JsonObject body = new JsonObject { ["uuid"] = id, ["resource_uri"] = "/api/v0/image/" + id + "/", ["item"] = (string)item["resource_uri"], ["file"] = BaseUrl + "/image/" + id + ".jpg" };
        await Send(c, 201, "stored image " + id + " " + data.Length + " bytes for item " + itemId, body);
    }

    Task DeleteItem(HttpContext c)
    {
        string id = (string)c.Request.RouteValues["id"];
        lock (gate)
        {
            Require(Items.Remove(id), 404, "unknown item '" + id + "'");
            foreach (KeyValuePair<string, string> p in ImageItems.Where(p => p.Value == id).ToList())
            {
                Images.Remove(p.Key);
                ImageItems.Remove(p.Key);
            }
        }
        return Send(c, 204, "deleted item " + id, null);
    }
}
