// Part of the stand-in for the Civic web API: the records, name normalisation, notes and date formatting.
using System.Globalization;
using System.Text.Json;

namespace Civic.Server;

/// <summary>One record: an entity name, an id and its fields (string, long, double, bool, Guid or UTC DateTime).</summary>
public sealed class Rec
{
    public string Entity = "";
    public Guid Id;
    /// <summary>Order of arrival in the store: breaks ties between records made within the same second.</summary>
    public long Seq;
    public readonly Dictionary<string, object> F = new();

    public object? this[string field] => F.TryGetValue(Store.Norm(field), out var v) ? v : null;
    public string? S(string f) => this[f] switch { null => null, DateTime d => Store.Fmt(d), var v => Convert.ToString(v, CultureInfo.InvariantCulture) };
    public double N(string f) => this[f] switch { long l => l, double d => d, string s when double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) => d, _ => 0 };
    public int I(string f) => (int)N(f);
    public bool B(string f) => this[f] switch { bool b => b, long l => l != 0, string s => s == "true", _ => false };
    public Guid? G(string f) => this[f] switch { Guid g => g, string s when Guid.TryParse(s, out var g) => g, _ => null };
    public DateTime? D(string f) => this[f] switch { DateTime d => d, string s => Store.ParseDate(s), _ => null };
    /// <summary>The record's number as the pages show it, e.g. WT-1001; made from the id when the record has none.</summary>
    public string Number(string prefix) => S("number") ?? prefix + Id.ToString("N")[..6].ToUpperInvariant();
}

public sealed class Store
{
    public readonly Dictionary<Guid, Rec> Records = new();
    long added;
    /// <summary>One-time codes by e-mail, and whether the code was validated.</summary>
    public readonly Dictionary<string, (string Code, bool Valid)> Otps = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>rsabuild_X and ixnonex_X are one name X; dynamicproperty is the property entity (building).</summary>
    public static string Norm(string name)
    {
        var n = name.Trim().ToLowerInvariant();
        foreach (var p in new[] { "rsabuild_", "ixnonex_" })
            if (n.StartsWith(p)) { n = n[p.Length..]; break; }
        return n == "dynamicproperty" ? "building" : n;
    }

    public Rec? Get(Guid? id) => id is Guid g && Records.TryGetValue(g, out var r) ? r : null;
    public IEnumerable<Rec> Of(string entity) { var e = Norm(entity); return Records.Values.Where(r => r.Entity == e); }
    /// <summary>Records of entity whose lookup field points at id.</summary>
    public IEnumerable<Rec> Children(string entity, string field, Guid? id) => Of(entity).Where(r => id != null && r.G(field) == id);
    public string? Name(Guid? id) => Get(id) is Rec r ? NameOf(r) : null;
    public static string? NameOf(Rec r) => r.S("name") ?? r.S("rsa_name") ?? r.S("rsa_whs_name") ?? r.S("fullname");

    public Rec Add(string entity, Guid? id = null)
    {
        var r = new Rec { Entity = Norm(entity), Id = id ?? Guid.NewGuid(), Seq = ++added };
        Records[r.Id] = r;
        return r;
    }

    // ---- values and dates ----
    public static Guid? ToGuid(string? s) => Guid.TryParse(s, out var g) ? g : null;
    public static string? Id(Guid? g) => g?.ToString("D");
    /// <summary>Dates go out as UTC without a zone suffix: the client converts them from UTC itself.</summary>
    public static string Fmt(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
    public static string? Fmt(DateTime? d) => d is DateTime x ? Fmt(x) : null;
    /// <summary>Z or an offset is converted to UTC; a date without a zone is taken as UTC.</summary>
    public static DateTime? ParseDate(string? s) =>
        DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d) ? d : null;

    static object? Value(JsonElement v, string? type) => v.ValueKind switch
    {
        JsonValueKind.String when string.Equals(type, "DateTime", StringComparison.OrdinalIgnoreCase) => ParseDate(v.GetString()),
        JsonValueKind.String => v.GetString(),
        JsonValueKind.Number => v.TryGetInt64(out var l) ? l : v.GetDouble(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        _ => null,
    };

    static JsonElement? Prop(JsonElement e, string name)
    {
        if (e.ValueKind != JsonValueKind.Object) return null;
        foreach (var p in e.EnumerateObject())
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) && p.Value.ValueKind != JsonValueKind.Null) return p.Value;
        return null;
    }

    // ---- create and update (the CRM_Entities posts) ----
    /// <summary>Writes CRM fields: a lookup stores the referenced id, type "null" or a null value clears the field.</summary>
    static void Apply(Rec r, JsonElement? fields)
    {
        if (fields is not JsonElement fs || fs.ValueKind != JsonValueKind.Object) return;
        foreach (var p in fs.EnumerateObject())
        {
            var name = Norm(p.Name);
            var type = Prop(p.Value, "type")?.GetString();
            object? val = null;
            if (!string.Equals(type, "null", StringComparison.OrdinalIgnoreCase))
                val = Prop(p.Value, "reference") is JsonElement rf && ToGuid(Prop(rf, "id")?.GetString()) is Guid g ? g
                    : Prop(p.Value, "value") is JsonElement v ? Value(v, type) : null;
            if (val == null) r.F.Remove(name); else r.F[name] = val;
        }
    }

    static object Answer(int status, string message, Guid? id = null) => new { StatusCode = status, EntityId = Id(id), Message = message };

    public object Create(JsonElement? body)
    {
        if (body == null) return Answer(1, "The body is not JSON");
        var entity = Prop(body.Value, "EntityLogicalName")?.GetString();
        if (string.IsNullOrWhiteSpace(entity)) return Answer(1, "EntityLogicalName is missing");
        var r = Add(entity);
        if (ToGuid(Prop(body.Value, "createdby")?.GetString()) is Guid by && by != Guid.Empty) r.F["createdby"] = by;
        r.F["createdon"] = Now();
        Apply(r, Prop(body.Value, "fields"));
        return Answer(0, r.Entity + " created", r.Id);
    }

    public object Update(JsonElement? body)
    {
        if (body == null) return Answer(1, "The body is not JSON");
        var id = ToGuid(Prop(body.Value, "RecordId")?.GetString());
        if (Get(id) is not Rec r) return Answer(1, "No record " + (id?.ToString() ?? "(none)"));
        Apply(r, Prop(body.Value, "fields"));
        return Answer(0, r.Entity + " updated", r.Id);
    }

    public static DateTime Now() { var n = DateTime.UtcNow; return n.AddTicks(-(n.Ticks % TimeSpan.TicksPerSecond)); }

    // ---- notes (annotation records on another record) ----
    public Rec AddNote(Guid objectId, string? entityName, string? subject, string? text, string? fileName = null, string? mime = null, byte[]? body = null)
    {
        var n = Add("annotation");
        n.F["objectid"] = objectId;
        n.F["createdon"] = Now();
        void Set(string f, object? v) { if (v != null) n.F[f] = v; }
        Set("objecttypecode", entityName == null ? null : Norm(entityName));
        Set("subject", subject); Set("notetext", text); Set("filename", fileName); Set("mimetype", mime);
        Set("documentbody", body == null ? null : Convert.ToBase64String(body));
        return n;
    }

    /// <summary>The notes of a record, oldest first: with a file (files) or text only.</summary>
    public IEnumerable<Rec> Notes(Guid? id, bool files) =>
        Children("annotation", "objectid", id).Where(n => (n.S("documentbody") != null) == files).OrderBy(n => n.D("createdon")).ThenBy(n => n.Seq);

    // ---- reply helpers ----
    /// <summary>The envelope most replies share.</summary>
    public static object Env(object payload) => new { payload, Message = "OK", StatusCode = 0 };
    /// <summary>Key/Value pairs of records, by name.</summary>
    public static List<object> Pairs(IEnumerable<Rec> rs) =>
        rs.OrderBy(NameOf).Select(r => (object)new { Key = Id(r.Id), Value = NameOf(r) }).ToList();

    // ---- seed ----
    /// <summary>seed.json: {"records":[{"entity":"..","id":"guid","fields":{..}}]}, in the same form as the store.</summary>
    public static Store Load(string path)
    {
        var s = new Store();
        using var doc = JsonDocument.Parse(File.ReadAllText(path));
        foreach (var e in doc.RootElement.GetProperty("records").EnumerateArray())
        {
            var r = s.Add(e.GetProperty("entity").GetString()!, ToGuid(e.GetProperty("id").GetString()));
            foreach (var f in e.GetProperty("fields").EnumerateObject())
                if (Value(f.Value, null) is object v) r.F[Norm(f.Name)] = v;
        }
        return s;
    }

    public static string DefaultSeedPath()
    {
        var beside = Path.Combine(AppContext.BaseDirectory, "seed.json");
        if (File.Exists(beside)) return beside;
        foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                var p = Path.Combine(d.FullName, "stubs", "Civic.Server", "seed.json");
                if (File.Exists(p)) return p;
            }
        throw new FileNotFoundException("seed.json of Civic.Server not found; pass its path");
    }
}

/// <summary>Option codes and texts, as src/CivicAPIs/JsonData.cs (PkrUrgencyandReqList) pairs them.</summary>
public static class Options
{
    static Dictionary<int, string> Set(int first, params string[] texts) => texts.Select((t, i) => (t, i)).ToDictionary(x => first + x.i, x => x.t);
    public static readonly Dictionary<int, string> Flexibility = Set(810120000, "Emergency", "ASAP, next few days", "Next few weeks", "Flexible");
    public static readonly Dictionary<int, string> Area = Set(810120000, "Front Gardens", "Rear Gardens", "Garage", "Entry/Exterior", "Kitchen", "Dining", "Lounge",
        "Bedroom 1", "Bedroom 2", "Bedroom 3", "Main Bathroom", "Ensuite Bathroom", "Laundry", "Carport", "Other");
    public static string? Text(Dictionary<int, string> set, int code) => set.TryGetValue(code, out var t) ? t : null;
}
