// Part of the stand-in for the Civic web API: CreateNote, SubmitNoteDescription and the image and note lists.
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using static Civic.Server.Store;

namespace Civic.Server;

/// <summary>
/// A note is an annotation record on the record "objectid": an image or file (documentbody, Base64) with its
/// notetext tag (*BeforeTaskImage* / *AfterTaskImage*), or a text note (notetext only).
/// </summary>
public static class Notes
{
    public static void Map(WebApplication app, Store s)
    {
        // POST multipart/form-data with one file part (Content-Disposition: attachment; filename=..; no name).
        app.MapPost("/api/CreateNote", async (HttpRequest r) =>
        {
            var file = await ReadFile(r);
            var q = r.Query;
            lock (s)
            {
                var id = ToGuid(q["entityId"]);
                if (s.Get(id) == null) return ServerApp.Reply(new { StatusCode = 1, Message = "No record " + q["entityId"] }, 400);
                if (file == null || file.Length == 0) return ServerApp.Reply(new { StatusCode = 1, Message = "No file in the request" }, 400);
                var n = s.AddNote(id!.Value, q["EntityName"], q["subject"], q["notetext"], q["filename"], q["mimetype"], file);
                return ServerApp.Reply(new { StatusCode = 0, EntityId = Id(n.Id), Message = "Note created" });
            }
        });
        app.MapGet("/api/SubmitNoteDescription", (HttpRequest r) =>
        {
            var q = r.Query;
            lock (s)
            {
                var id = ToGuid(q["entityId"]);
                if (s.Get(id) == null) return ServerApp.Reply(new { StatusCode = 1, Message = "No record " + q["entityId"] }, 400);
                var n = s.AddNote(id!.Value, q["EntityName"], "Description", q["description"]);
                return ServerApp.Reply(new { StatusCode = 0, EntityId = Id(n.Id), Message = "Note created" });
            }
        });

        app.Get(s, "GetNodeImage", q => ImageList(s, q["entityId"]));
        app.Get(s, "GetNodeImagebyAssetID", q => ImageList(s, q["assetId"]));
        app.Get(s, "GetUpdateNode", q => ImageList(s, q["entityId"]));
        app.Get(s, "GetNotesImagebyCat", q =>
        {
            var images = Images(s, q["entityId"]).ToList();
            List<object> Tagged(string tag) => images.Where(n => n.S("notetext")?.Contains(tag) == true).Select(n => (object)new { NoteID = Id(n.Id), FileName = n.S("documentbody") }).ToList();
            return new { BeforeImage = Tagged("*BeforeTaskImage*"), AfterImage = Tagged("*AfterTaskImage*"), Message = "OK", StatusCode = 0 };
        });
        app.Get(s, "GetNotesText", q => Env(s.Notes(ToGuid(q["entityId"]), files: false).Select(n => new { NoteID = n.Id, FileName = n.S("notetext") }).ToList()));
    }

    /// <summary>The record's notes that hold an image (or a file of no stated type).</summary>
    static IEnumerable<Rec> Images(Store s, string? entityId) =>
        s.Notes(ToGuid(entityId), files: true).Where(n => n.S("mimetype") is not string m || m.StartsWith("image/", StringComparison.OrdinalIgnoreCase));

    static object ImageList(Store s, string? entityId) => Env(Images(s, entityId).Select(n => new { filename = n.S("documentbody") }).ToList());

    /// <summary>The bytes of the first non-empty multipart section, or the whole body when it is not multipart.</summary>
    static async Task<byte[]?> ReadFile(HttpRequest r)
    {
        if (MediaTypeHeaderValue.TryParse(r.ContentType, out var type) && type.MediaType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
        {
            var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(type.Boundary).ToString(), r.Body);
            for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
            {
                using var part = new MemoryStream();
                await section.Body.CopyToAsync(part);
                if (part.Length > 0) return part.ToArray();
            }
            return null;
        }
        using var all = new MemoryStream();
        await r.Body.CopyToAsync(all);
        return all.ToArray();
    }
}
