// Stand-in for the backend services astroke_back-sqlite and data-storage-sqlite: users, tokens and
// jobs. Jobs, the quota and changed passwords stay in memory; packages, reports and pushed reports
// are files under <data>.
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Backend;

public sealed record SeriesItem(
    [property: JsonPropertyName("series_description")] string SeriesDescription,
    [property: JsonPropertyName("uid")] string Uid);

public sealed record SeriesGroup(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("series")] List<SeriesItem> Series);

public sealed record Report(int Id, string Title);

public sealed class Job
{
    public string App { get; set; } = "";
    public string Key { get; set; } = "";
    /// <summary>The patient row: jobs of one app with the same non-empty patient ID share it.</summary>
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string PatientId { get; set; } = "";
    public string Sex { get; set; } = "";
    public int? Age { get; set; }
    /// <summary>yyyy-MM-dd, or empty when the package gives none.</summary>
    public string StudyDate { get; set; } = "";
    public DateTime ImportTime { get; set; }
    public DateTime ReadyAt { get; set; }
    public int Status { get; set; }
    public List<SeriesGroup> Groups { get; set; } = [];
    public List<string> Chosen { get; set; } = [];
    public List<Report> Reports { get; set; } = [];
}

public sealed class Store
{
    public const int Running = 1, Done = 4, Canceled = 5, WaitingForSeries = 6;
    public const int ErrBadRequest = 1, ErrNotFound = 2, ErrState = 3, ErrPassword = 4, ErrQuota = 5,
        ErrTitleExists = 6, ErrCanceled = 7, ErrLocked = 10021;
    private const int MaxFailures = 5, LockSeconds = 60;

    private sealed class State
    {
        public int Quota { get; set; }
        public int LastId { get; set; }
        public List<Job> Jobs { get; set; } = [];
    }

    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };
    private readonly object _lock = new();
    private readonly Dictionary<string, string> _users;
    private readonly Dictionary<string, string> _tokens = [];
    private readonly Dictionary<string, (int Count, DateTime Until)> _failures = [];
    private readonly State _state;

    public string Folder { get; }

    /// <summary>How long a job runs before it is done.</summary>
    public TimeSpan Delay { get; }

    public Store(string folder, Dictionary<string, string> users, int quota, TimeSpan delay)
    {
        Folder = Path.GetFullPath(folder);
        foreach (var sub in new[] { "packages", "reports", "pacs" })
            Directory.CreateDirectory(Path.Combine(Folder, sub));
        Delay = delay;
        _state = new State { Quota = quota };
        _users = users;
    }

    /// <summary>
    /// A users file of "user:password" lines, or the pairs themselves separated by commas.
    /// </summary>
    public static Dictionary<string, string> ReadUsers(string fileOrList)
    {
        var lines = File.Exists(fileOrList) ? File.ReadAllLines(fileOrList) : fileOrList.Split(',');
        return lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith('#') && l.Contains(':'))
            .Select(l => l.Split(':', 2)).ToDictionary(p => p[0], p => p[1]);
    }

    public string? UserOf(string? token)
    {
        lock (_lock) return token != null && _tokens.TryGetValue(token, out var user) ? user : null;
    }

    /// <summary>
    /// A token, or null with the lock-out left (count, seconds) when the user is locked out, or
    /// null alone for a wrong user name or password.
    /// </summary>
    public (string? Token, int Count, int Seconds) Login(string? user, string? password)
    {
        lock (_lock)
        {
            var now = DateTime.UtcNow;
            if (user == null || !_users.TryGetValue(user, out var expected))
                return (null, 0, 0);
            if (_failures.TryGetValue(user, out var failure) && failure.Until != default)
            {
                if (failure.Until > now)
                    return (null, failure.Count, (int)Math.Ceiling((failure.Until - now).TotalSeconds));
                _failures.Remove(user);
            }
            if (password != expected)
            {
                var count = _failures.GetValueOrDefault(user).Count + 1;
                _failures[user] = (count, count >= MaxFailures ? now.AddSeconds(LockSeconds) : default);
                return (null, 0, 0);
            }
            _failures.Remove(user);
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            _tokens[token] = user;
            return (token, 0, 0);
        }
    }

    public int ChangePassword(string user, string? oldPassword, string? newPassword)
    {
        lock (_lock)
        {
            if (string.IsNullOrEmpty(newPassword)) return ErrBadRequest;
            if (_users[user] != oldPassword) return ErrPassword;
            _users[user] = newPassword;
            return 0;
        }
    }

    public int Quota
    {
        get { lock (_lock) { _state.Jobs.ForEach(Advance); return _state.Quota; } }
    }

    public string PackagePath(string key) => Path.Combine(Folder, "packages", key + ".zip");

    public string ReportPath(string key, int id) => Path.Combine(Folder, "reports", $"{key}_{id}.pdf");

    /// <summary>
    /// Makes a job of an uploaded package; (errno, key).
    /// </summary>
    public async Task<(int Errno, string Key)> Upload(string app, string fileName, Stream content)
    {
        lock (_lock)
            if (_state.Quota <= 0) return (ErrQuota, "");
        var key = Guid.NewGuid().ToString("N");
        var path = PackagePath(key);
        await using (var file = File.Create(path))
            await content.CopyToAsync(file);
        var job = new Job { App = app, Key = key, Name = Path.GetFileNameWithoutExtension(fileName) };
        try
        {
            ReadPackage(path, job);
        }
        catch (Exception e) when (e is InvalidDataException or JsonException)
        {
            File.Delete(path);
            return (ErrBadRequest, "");
        }
        lock (_lock)
        {
            job.Id = _state.Jobs.FirstOrDefault(j => j.App == app && j.PatientId != "" && j.PatientId == job.PatientId)?.Id
                     ?? ++_state.LastId;
            job.ImportTime = DateTime.Now;
            job.ReadyAt = job.ImportTime + Delay;
            _state.Jobs.Add(job);
        }
        return (0, key);
    }

    /// <summary>
    /// The patient from additional_info.json (ScanInfo) and the series from series.json, both at
    /// the package root. More than one named series folder makes the job wait for a choice.
    /// </summary>
    private static void ReadPackage(string path, Job job)
    {
        using var zip = ZipFile.OpenRead(path);
        var info = Read(zip, "additional_info.json");
        if (Prop(info, "ScanInfo") is { ValueKind: JsonValueKind.Object } scan)
        {
            job.Name = Str(scan, "PatientName") ?? job.Name;
            job.PatientId = Str(scan, "PatientID") ?? "";
            job.Sex = Str(scan, "PatientSex") ?? "";
            var age = Str(scan, "PatientAge") ?? "";
            if (int.TryParse(age.TrimEnd('Y', 'y'), out var years)) job.Age = years;
            else if (age.Length > 0) job.Age = 0;
            if (DateTime.TryParseExact(Str(scan, "StudyDate"), "yyyyMMdd", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var date))
                job.StudyDate = date.ToString("yyyy-MM-dd");
        }
        if (Read(zip, "series.json") is { ValueKind: JsonValueKind.Array } series)
            job.Groups = series.Deserialize<List<SeriesGroup>>(Options)!;
        var folders = TopFolders(zip);
        var named = job.Groups.SelectMany(g => g.Series).Count(s => folders.Contains(s.Uid));
        job.Status = named > 1 ? WaitingForSeries : Running;
    }

    private static JsonElement Read(ZipArchive zip, string name)
    {
        var entry = zip.Entries.FirstOrDefault(e => string.Equals(e.FullName, name, StringComparison.OrdinalIgnoreCase));
        if (entry == null) return default;
        using var stream = entry.Open();
        return JsonDocument.Parse(stream).RootElement.Clone();
    }

    private static HashSet<string> TopFolders(ZipArchive zip) =>
        zip.Entries.Select(e => e.FullName.Replace('\\', '/')).Where(n => n.Contains('/'))
            .Select(n => n[..n.IndexOf('/')]).ToHashSet();

    /// <summary>Status moves from running to done once the delay has passed; that uses one of the quota.</summary>
    private void Advance(Job job)
    {
        if (job.Status != Running || DateTime.Now < job.ReadyAt) return;
        job.Status = Done;
        _state.Quota = Math.Max(0, _state.Quota - 1);
    }

    /// <summary>Reads a job (null when there is none) under the lock; app null matches any app.</summary>
    public T Read<T>(string? app, string? key, Func<Job?, T> read)
    {
        lock (_lock)
        {
            var job = _state.Jobs.FirstOrDefault(j => j.Key == key && (app == null || j.App == app));
            if (job != null) Advance(job);
            return read(job);
        }
    }

    /// <summary>
    /// Patient rows of one app, newest first, filtered, then one page of them: (total, page).
    /// </summary>
    public (int Count, List<List<Job>> Page) Rows(string app, Func<Job, bool> filter, int limit, int offset)
    {
        lock (_lock)
        {
            var rows = _state.Jobs.Where(j => j.App == app).GroupBy(j => j.Id)
                .Select(g => g.OrderByDescending(j => j.ImportTime).ToList())
                .Where(h => filter(h[0])).OrderByDescending(h => h[0].ImportTime).ToList();
            rows.ForEach(h => h.ForEach(Advance));
            return (rows.Count, rows.Skip(Math.Max(0, offset)).Take(Math.Max(0, limit)).ToList());
        }
    }

    /// <summary>Runs a change on a job of the app under the lock; errno.</summary>
    public int Change(string app, string? key, Func<Job, int> change)
    {
        lock (_lock)
        {
            var job = _state.Jobs.FirstOrDefault(j => j.Key == key && j.App == app);
            if (job == null) return ErrNotFound;
            Advance(job);
            var errno = change(job);
            return errno;
        }
    }

    /// <summary>Removes the jobs that match, with their files; errno.</summary>
    public int Delete(Func<Job, bool> match)
    {
        List<Job> gone;
        lock (_lock)
        {
            gone = _state.Jobs.Where(match).ToList();
            _state.Jobs.RemoveAll(gone.Contains);
        }
        foreach (var job in gone)
        {
            File.Delete(PackagePath(job.Key));
            job.Reports.ForEach(r => File.Delete(ReportPath(job.Key, r.Id)));
        }
        return gone.Count > 0 ? 0 : ErrNotFound;
    }

    public static JsonElement Prop(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object
            ? element.EnumerateObject().FirstOrDefault(p => p.NameEquals(name) ||
                string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value
            : default;

    public static string? Str(JsonElement element, string name) => Prop(element, name) switch
    {
        { ValueKind: JsonValueKind.String } s => s.GetString(),
        { ValueKind: JsonValueKind.Number } n => n.GetRawText(),
        _ => null
    };
}
