// Stand-in for the backend services astroke_back-sqlite and data-storage-sqlite: the host and its
// paths (see Program.cs for the command line).
using System.Globalization;
using System.IO.Compression;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;

namespace Backend;

public static class BackendApp
{
    private static readonly Dictionary<int, string> Messages = new()
    {
        [0] = "ok", [Store.ErrBadRequest] = "bad request", [Store.ErrNotFound] = "not found",
        [Store.ErrState] = "wrong state", [Store.ErrPassword] = "wrong password", [Store.ErrQuota] = "no quota left",
        [Store.ErrTitleExists] = "report title exists", [Store.ErrCanceled] = "job canceled"
    };

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var config = builder.Configuration;
        if (string.IsNullOrEmpty(config["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:8080");
        builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);
        builder.Services.Configure<FormOptions>(o => o.MultipartBodyLengthLimit = long.MaxValue);
        var store = new Store(config["data"] ?? Path.Combine(Path.GetTempPath(), "rentenia-backend"),
            Store.ReadUsers(config["users"] ?? Path.Combine(AppContext.BaseDirectory, "users.txt")),
            int.Parse(config["quota"] ?? "100", CultureInfo.InvariantCulture),
            TimeSpan.FromSeconds(double.Parse(config["delay"] ?? "3", CultureInfo.InvariantCulture)));

        var app = builder.Build();
        // Every path but /token needs a bearer token that /token gave out.
        app.Use(async (context, next) =>
        {
            var header = context.Request.Headers.Authorization.ToString();
            var user = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? store.UserOf(header[7..].Trim()) : null;
            if (user == null && context.Request.Path != "/token")
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            context.Items["user"] = user;
            await next();
        });
        MapShared(app, store);
        MapApp(app.MapGroup("/{app:regex(^(astroke|ixmezo)$)}"), store);
        return app;
    }

    private static void MapShared(WebApplication app, Store store)
    {
        app.MapPost("/token", async (HttpRequest request) =>
        {
            string? user, password;
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                (user, password) = (form["username"], form["password"]);
            }
            else
            {
                var body = await Body(request);
                (user, password) = (Store.Str(body, "username"), Store.Str(body, "password"));
            }
            var (token, count, seconds) = store.Login(user, password);
            if (token != null)
                return Results.Json(new { access_token = token, token_type = "bearer" });
            return count > 0
                ? Results.Json(new { errno = Store.ErrLocked, count, seconds }, statusCode: StatusCodes.Status403Forbidden)
                : Results.Json(new { detail = "wrong user name or password" }, statusCode: StatusCodes.Status401Unauthorized);
        });
        app.MapPut("/user/password", async (HttpContext context) =>
        {
            var body = await Body(context.Request);
            return Answer(store.ChangePassword((string)context.Items["user"]!, Store.Str(body, "old_password"),
                Store.Str(body, "new_password")));
        });
        app.MapGet("/dongle", () => Results.Json(new { code = 0, msg = Messages[0], quota = store.Quota }));
        app.MapGet("/notice", () =>
        {
            var file = Path.Combine(store.Folder, "notice.txt");
            var content = File.Exists(file) ? File.ReadAllText(file).Trim() : "";
            if (content.Length == 0)
                return Results.Json(new { code = -1 });
            var time = File.GetLastWriteTime(file);
            var id = (int)(new DateTimeOffset(time).ToUnixTimeSeconds() % int.MaxValue);
            return Results.Json(new
            {
                code = 0,
                notice = new
                {
                    notice_type = 0, server_status = 0, create_at = time.ToString("yyyy-MM-ddTHH:mm:ss"), id,
                    is_show = true, content
                }
            });
        });
        app.MapGet("/dicom/node", () =>
        {
            var file = Path.Combine(store.Folder, "dicom.json");
            if (!File.Exists(file))
                return Results.Json(new { code = -1 });
            var node = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
            return Results.Json(new
            {
                code = 0,
                dicom = new
                {
                    host = Store.Str(node, "host") ?? "", port = int.Parse(Store.Str(node, "port") ?? "0"),
                    aet = Store.Str(node, "aet") ?? ""
                }
            });
        });
        // The study archive: the package under study/ and the job's reports under reports/.
        app.MapGet("/study/{key}/archive", (string key) =>
        {
            var reports = store.Read(null, key, job => job?.Reports.ToList());
            if (reports == null)
                return Results.NotFound();
            return Zip(key + "_archive.zip", archive =>
            {
                using var package = ZipFile.OpenRead(store.PackagePath(key));
                foreach (var entry in package.Entries)
                    Copy(entry, archive, "study/" + entry.FullName.Replace('\\', '/'));
                foreach (var report in reports)
                {
                    var title = string.Concat(report.Title.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
                    archive.CreateEntryFromFile(store.ReportPath(key, report.Id), $"reports/{report.Id}_{title}.pdf");
                }
            });
        });
    }

    private static void MapApp(RouteGroupBuilder group, Store store)
    {
        group.MapPost("/handle/packet", async (string app, HttpRequest request) =>
        {
            var file = request.HasFormContentType ? (await request.ReadFormAsync()).Files.FirstOrDefault() : null;
            if (file == null)
                return Answer(Store.ErrBadRequest);
            await using var content = file.OpenReadStream();
            var (errno, key) = await store.Upload(app, file.FileName, content);
            var callback = errno == 0 ? $"/{app}/{key}/result/packet" : "";
            return Results.Json(new { code = errno == 0 ? 0 : 1, msg = Messages[errno], key, callback, errno });
        });
        group.MapGet("/work/list", (string app, int? limit, int? offset) =>
            List(store, app, _ => true, limit ?? 8, offset ?? 0));
        group.MapPost("/find", async (string app, HttpRequest request) =>
        {
            var body = await Body(request);
            var conditions = Store.Prop(body, "conditions");
            return List(store, app, job => Matches(job, conditions),
                int.TryParse(Store.Str(body, "limit"), out var limit) ? limit : 8,
                int.TryParse(Store.Str(body, "offset"), out var offset) ? offset : 0);
        });
        group.MapPost("/cancel", async (string app, HttpRequest request) =>
            Answer(store.Change(app, Store.Str(await Body(request), "key"), job =>
            {
                if (job.Status is Store.Done or Store.Canceled)
                    return Store.ErrState;
                job.Status = Store.Canceled;
                return 0;
            })));
        group.MapDelete("/patient", async (string app, HttpRequest request) =>
            Answer(int.TryParse(Arg(request, await Body(request), "id"), out var id)
                ? store.Delete(job => job.App == app && job.Id == id)
                : Store.ErrBadRequest));
        group.MapDelete("/history", async (string app, HttpRequest request) =>
        {
            var key = Arg(request, await Body(request), "key");
            return Answer(store.Delete(job => job.App == app && job.Key == key));
        });
        group.MapGet("/{key}/handle/series_view", (string app, string key) => store.Read(app, key, job =>
            job == null ? Answer(Store.ErrNotFound)
            : job.Groups.Count == 0 ? Results.Json(new { code = -1 })
            : Results.Json(new { code = 0, series_group = job.Groups })));
        group.MapPost("/handle/choose", async (string app, HttpRequest request) =>
        {
            var body = await Body(request);
            var chosen = Store.Prop(body, "choose_series") is { ValueKind: JsonValueKind.Array } list
                ? list.EnumerateArray().Select(e => e.ToString()).ToList()
                : [];
            return Answer(store.Change(app, Store.Str(body, "key"), job =>
            {
                if (job.Status != Store.WaitingForSeries)
                    return Store.ErrState;
                var known = job.Groups.SelectMany(g => g.Series).Select(s => s.Uid).ToHashSet();
                if (chosen.Count == 0 || !chosen.All(known.Contains))
                    return Store.ErrBadRequest;
                job.Chosen = chosen;
                return 0;
            }));
        });
        group.MapPost("/handle/start", async (string app, HttpRequest request) =>
            Answer(store.Change(app, Store.Str(await Body(request), "key"), job =>
            {
                if (job.Status != Store.WaitingForSeries || job.Chosen.Count == 0)
                    return Store.ErrState;
                job.Status = Store.Running;
                job.ReadyAt = DateTime.Now + store.Delay;
                return 0;
            })));
        // The result of a done job is its package; JSON answers while there is none.
        group.MapGet("/{key}/result/packet", (string app, string key) => store.Read(app, key, job => job?.Status switch
        {
            null => Results.NotFound(),
            Store.Done => Results.File(store.PackagePath(key), "application/zip", key + ".zip"),
            Store.Canceled => Answer(Store.ErrCanceled),
            _ => Results.Json(new { code = 0, msg = "not ready", errno = 0 })
        }));
        // The input files in name order; once series were chosen, only the chosen series folders.
        group.MapGet("/{key}/result/sorted", (string app, string key) =>
        {
            var chosen = store.Read(app, key, job => job?.Chosen.ToList());
            if (chosen == null)
                return Results.NotFound();
            return Zip(key + "_sorted.zip", sorted =>
            {
                using var package = ZipFile.OpenRead(store.PackagePath(key));
                foreach (var name in package.Entries.Select(e => e.FullName).Order(StringComparer.Ordinal))
                {
                    var path = name.Replace('\\', '/');
                    var folder = path.Contains('/') ? path[..path.IndexOf('/')] : null;
                    if (folder == null ? path is "additional_info.json" or "series.json" : chosen.Count > 0 && !chosen.Contains(folder))
                        continue;
                    Copy(package.GetEntry(name)!, sorted, path);
                }
            });
        });
        group.MapGet("/{key}/report/list", (string app, string key) => store.Read(app, key, job =>
            job == null ? Results.NotFound() : Results.Json(job.Reports.Select(r => new { id = r.Id, title = r.Title }))));
        group.MapGet("/{key}/report/{id:int}/{format}", (string app, string key, int id) => store.Read(app, key, job =>
            job?.Reports.Any(r => r.Id == id) == true
                ? Results.File(store.ReportPath(key, id), "application/pdf", $"{key}_{id}.pdf")
                : Results.NotFound()));
        group.MapDelete("/report", async (string app, HttpRequest request) =>
        {
            var body = await Body(request);
            var id = int.TryParse(Arg(request, body, "report_id"), out var n) ? n : -1;
            return Answer(store.Change(app, Arg(request, body, "key"), job =>
            {
                if (job.Reports.RemoveAll(r => r.Id == id) == 0)
                    return Store.ErrNotFound;
                File.Delete(store.ReportPath(job.Key, id));
                return 0;
            }));
        });
        // Pushing to PACS copies the report into <data>/pacs.
        group.MapPost("/report/store", async (string app, HttpRequest request) =>
        {
            var body = await Body(request);
            var id = int.TryParse(Store.Str(body, "report_id"), out var n) ? n : -1;
            return Answer(store.Change(app, Store.Str(body, "key"), job =>
            {
                if (job.Reports.All(r => r.Id != id))
                    return Store.ErrNotFound;
                File.Copy(store.ReportPath(job.Key, id), Path.Combine(store.Folder, "pacs", $"{job.Key}_{id}.pdf"), true);
                return 0;
            }));
        });
        // Makes (or, with override, remakes) the report of a done job that names the chosen modules.
        group.MapPost("/report/filter", async (string app, HttpRequest request) =>
        {
            var body = await Body(request);
            var reportId = 0;
            var errno = store.Change(app, Store.Str(body, "key"), job =>
            {
                if (job.Status != Store.Done)
                    return Store.ErrState;
                var title = Store.Str(body, "title") is { Length: > 0 } text ? text : "Report";
                var existing = job.Reports.FirstOrDefault(r => r.Title == title);
                if (existing != null && Store.Prop(body, "override").ValueKind != JsonValueKind.True)
                    return Store.ErrTitleExists;
                reportId = existing?.Id ?? job.Reports.Select(r => r.Id).DefaultIfEmpty(0).Max() + 1;
                if (existing == null)
                    job.Reports.Add(new Report(reportId, title));
                File.WriteAllBytes(store.ReportPath(job.Key, reportId), Pdf.OnePage(ReportLines(job, title, body)));
                return 0;
            });
            return Results.Json(new { report_id = reportId, errno });
        });
    }

    private static IResult Answer(int errno) =>
        Results.Json(new { code = errno == 0 ? 0 : 1, msg = Messages[errno], errno });

    private static IResult List(Store store, string app, Func<Job, bool> filter, int limit, int offset)
    {
        var (count, page) = store.Rows(app, filter, limit, offset);
        return Results.Json(new
        {
            code = 0, count, data = page.Select(history => new
            {
                id = history[0].Id, patient_name = history[0].Name, patient_id = history[0].PatientId,
                patient_age = history[0].Age, patient_sex = history[0].Sex, study_date = history[0].StudyDate,
                sequence = history[0].Groups,
                history = history.Select(job => new
                {
                    key = job.Key, import_time = job.ImportTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    errno = (int?)null, status = job.Status
                })
            })
        });
    }

    /// <summary>
    /// Empty texts and ranges do not filter. Names and IDs match a part, the sex matches whole; a
    /// range is [from, to] with either end optional, and a date without a time of day takes in all
    /// of its day.
    /// </summary>
    private static bool Matches(Job job, JsonElement conditions) =>
        Has(job.PatientId, Store.Str(conditions, "patient_id")) && Has(job.Name, Store.Str(conditions, "patient_name"))
        && (string.IsNullOrEmpty(Store.Str(conditions, "patient_sex"))
            || string.Equals(job.Sex, Store.Str(conditions, "patient_sex"), StringComparison.OrdinalIgnoreCase))
        && InRange(job.ImportTime, Store.Prop(conditions, "last_update_time"))
        && InRange(DateTime.TryParse(job.StudyDate, CultureInfo.InvariantCulture, out var date) ? date : null,
            Store.Prop(conditions, "study_date"))
        && AgeIn(job.Age, Store.Prop(conditions, "patient_age"));

    private static bool Has(string value, string? part) =>
        string.IsNullOrEmpty(part) || value.Contains(part, StringComparison.OrdinalIgnoreCase);

    private static bool InRange(DateTime? value, JsonElement range)
    {
        var bounds = range.ValueKind == JsonValueKind.Array ? range.EnumerateArray().Select(e => e.ToString()).ToList() : [];
        var from = Bound(bounds.ElementAtOrDefault(0), false);
        var to = Bound(bounds.ElementAtOrDefault(1), true);
        return (from == null && to == null) || (value != null && (from == null || value >= from) && (to == null || value < to));
    }

    private static DateTime? Bound(string? text, bool end)
    {
        if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
            return null;
        return !end ? time : text!.Contains(':') ? time.AddSeconds(1) : time.AddDays(1);
    }

    private static bool AgeIn(int? age, JsonElement range)
    {
        var bounds = range.ValueKind == JsonValueKind.Array
            ? range.EnumerateArray().Where(e => e.ValueKind == JsonValueKind.Number).Select(e => e.GetInt32()).ToList()
            : [];
        return bounds.Count == 0 || (age >= bounds[0] && (bounds.Count < 2 || age <= bounds[1]));
    }

    private static IEnumerable<string> ReportLines(Job job, string title, JsonElement body)
    {
        yield return title;
        yield return Store.Prop(body, "anonymous").ValueKind == JsonValueKind.True
            ? "Patient: anonymous"
            : $"Patient: {job.Name}, ID {job.PatientId}, sex {job.Sex}, age {job.Age}";
        yield return $"Study date: {job.StudyDate}";
        yield return "Modules:";
        var modules = Store.Prop(body, "display_modules");
        if (modules.ValueKind != JsonValueKind.Object)
            yield break;
        foreach (var module in modules.EnumerateObject())
        {
            if (module.Value.ValueKind == JsonValueKind.True)
                yield return "  " + module.Name;
            else if (module.Value.ValueKind == JsonValueKind.Array && module.Value.GetArrayLength() > 0)
                yield return $"  {module.Name}: " + string.Join(", ", module.Value.EnumerateArray().Select(Item));
        }
    }

    /// <summary>A module entry: a name, or {"name", "unfold": [...]}.</summary>
    private static string Item(JsonElement item)
    {
        if (item.ValueKind != JsonValueKind.Object)
            return item.ToString();
        var unfold = Store.Prop(item, "unfold");
        return Store.Str(item, "name") + (unfold.ValueKind == JsonValueKind.Array && unfold.GetArrayLength() > 0
            ? " (" + string.Join(", ", unfold.EnumerateArray()) + ")"
            : "");
    }

    private static async Task<JsonElement> Body(HttpRequest request)
    {
        if (request.HasFormContentType || request.ContentLength == 0)
            return default;
        try
        {
            return await request.ReadFromJsonAsync<JsonElement>();
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException)
        {
            return default;
        }
    }

    /// <summary>A value from the query, else from the JSON body.</summary>
    private static string? Arg(HttpRequest request, JsonElement body, string name) =>
        request.Query.TryGetValue(name, out var value) ? value.ToString() : Store.Str(body, name);

    /// <summary>Sends a zip made into a temporary file, which goes once it is sent.</summary>
    private static IResult Zip(string name, Action<ZipArchive> fill)
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
        using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            fill(archive);
        var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, 4096,
            FileOptions.DeleteOnClose);
        return Results.Stream(stream, "application/zip", name);
    }

    private static void Copy(ZipArchiveEntry from, ZipArchive to, string name)
    {
        if (name.EndsWith('/'))
            return;
        using var source = from.Open();
        using var target = to.CreateEntry(name).Open();
        source.CopyTo(target);
    }
}
