// Part of the stand-in for the Civic web API: start, seed load and route registration.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Civic.Server;

public static class ServerApp
{
    static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = null, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>Builds and starts the server on url (port 0 picks a free one; read app.Urls).</summary>
    public static async Task<WebApplication> StartAsync(string url, string? seedPath = null)
    {
        var app = Build(new[] { "--urls", url }, seedPath);
        await app.StartAsync();
        return app;
    }

    /// <summary>The app with its routes; the seed is seedPath, else --seed, else seed.json beside the binary or in stubs/Civic.Server.</summary>
    public static WebApplication Build(string[] args, string? seedPath = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
        var store = Store.Load(seedPath ?? builder.Configuration["seed"] ?? Store.DefaultSeedPath());
        builder.Services.AddSingleton(store); // tests read what the server holds: app.Services.GetRequiredService<Store>()
        var app = builder.Build();
        app.MapPost("/api/NewServiceReq", async (HttpRequest r) => { var body = await Body(r); lock (store) return Reply(store.Create(body)); });
        app.MapPost("/api/UpdateServiceReq", async (HttpRequest r) => { var body = await Body(r); lock (store) return Reply(store.Update(body)); });
        Auth.Map(app, store);
        Tenant.Map(app, store);
        Contractor.Map(app, store);
        Staff.Map(app, store);
        Notes.Map(app, store);
        return app;
    }

    /// <summary>GET /api/{name}: answer computed from the query under the store's lock.</summary>
    public static void Get(this WebApplication app, Store store, string name, Func<IQueryCollection, object> answer) =>
        app.MapGet("/api/" + name, (HttpRequest r) => { lock (store) return Reply(answer(r.Query)); });

    /// <summary>Serialises at once (inside the caller's lock): names as the client classes spell them, nulls left out.</summary>
    public static IResult Reply(object o, int status = 200) => Results.Text(JsonSerializer.Serialize(o, Json), "application/json", statusCode: status);

    static async Task<JsonElement?> Body(HttpRequest r)
    {
        try { using var doc = await JsonDocument.ParseAsync(r.Body); return doc.RootElement.Clone(); }
        catch (JsonException) { return null; }
    }
}
