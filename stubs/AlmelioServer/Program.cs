// Movie server stand-in. It replaces the movie service that the app's WebApiClient/ApiClient.cs calls:
// accounts with cookie sessions (sessionid, csrftoken), devices, footage uploads in chunks, movie
// making, albums, the music library (themes and tracks from data.json beside it) and the app version
// check (api/windows/ver). Everything is kept in memory (uploaded files in a temp folder).
// The rendering is a plain stand-in: ffmpeg turns the first uploaded clip (else photo) into a short
// clip, no real edit. Media, installer and upgrade-page URLs are its own, built from the request's host.
// The upgrade page is a billing stand-in: it takes no payment and never upgrades an account; only the
// test-only calls under /test/ mark a user paid or set the version that api/windows/ver answers; they exist
// only when the tests start it with --TestCalls true, and answer 404 otherwise.
// Start: dotnet run --project stubs/AlmelioServer -- --urls http://127.0.0.1:5080
using System.Diagnostics;
using System.Net;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);
var app = builder.Build();

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
var store = Directory.CreateTempSubdirectory("AlmelioServer").FullName;
app.Lifetime.ApplicationStopped.Register(() => Directory.Delete(store, true));
var gate = new object();
var users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
var sessions = new Dictionary<string, User>();
var movies = new List<Movie>();
var albums = new List<Album>();
var pending = new Dictionary<string, (Movie movie, Source source, int index)>();
long lastVsid = 1000;
string version = (string)data["version"]["last_ver"], notes = (string)data["version"]["release_notes"];

string NewHash() => Guid.NewGuid().ToString("N")[..12];
string P(HttpRequest r, string k) => r.HasFormContentType && r.Form.ContainsKey(k) ? r.Form[k].ToString() : r.Query[k].ToString();
string Host(HttpRequest r) => $"{r.Scheme}://{r.Host}";
IResult Ok(object o = null) => Results.Json(o ?? new { status = "OK" });
IResult Fail(string error, int code = 200) => Results.Json(new { status = "FAIL", error }, statusCode: code);
User Me(HttpContext c) => (User)c.Items["user"];
Movie Find(HttpContext c, Func<Movie, bool> match) { lock (gate) return movies.FirstOrDefault(m => m.Owner == Me(c) && match(m)); }
object Item(Movie m, string h, string status) => new
{
    status, error = "", vsid = m.Vsid.ToString(), hash = m.Hash, title = m.Title,
    thumb = $"{h}/media/thumbs/{m.Hash}.jpg", thumb_portrait = $"{h}/media/thumbs/{m.Hash}.jpg",
    thumb_landscape = $"{h}/media/thumbs/{m.Hash}.jpg", url = $"{h}/media/movies/{m.Hash}.mp4",
    date = m.Date.ToString("yyyy-MM-dd HH:mm:ss"), color = "#2d89ef", views = 0, rate = "0", portrait = 0
};

IResult SignIn(HttpContext c, User u)
{
    var sid = Guid.NewGuid().ToString("N");
    lock (gate) sessions[sid] = u;
    c.Response.Cookies.Append("sessionid", sid, new CookieOptions { Path = "/", HttpOnly = true });
    c.Response.Cookies.Append("csrftoken", Guid.NewGuid().ToString("N"), new CookieOptions { Path = "/" });
    return Ok();
}

static bool Ffmpeg(params string[] args)
{
    var info = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true };
    foreach (var a in new[] { "-y", "-nostdin", "-v", "error" }.Concat(args)) info.ArgumentList.Add(a);
    try
    {
        using var p = Process.Start(info);
        p.StandardError.ReadToEnd();
        p.WaitForExit();
        return p.ExitCode == 0;
    }
    catch (System.ComponentModel.Win32Exception) { return false; }
}

void Render(Movie m, Source src)
{
    var movie = Path.Combine(store, m.Hash + ".mp4");
    var input = src.IsPhoto ? new[] { "-loop", "1", "-i", src.Path, "-t", "3" } : new[] { "-i", src.Path, "-t", "10", "-c:a", "aac" };
    var ok = Ffmpeg(input.Concat(new[] { "-vf", "scale=640:-2", "-pix_fmt", "yuv420p", "-c:v", "libx264", "-preset", "veryfast", movie }).ToArray())
        && Ffmpeg("-i", movie, "-frames:v", "1", Path.Combine(store, m.Hash + ".jpg"));
    lock (gate) if (m.Status == "PRCS") m.Status = ok ? "DRFT" : "ERR";
}

// Called under the lock: a made movie is rendered once all its footage has arrived.
void TryMake(Movie m)
{
    var footage = m.Sources.Where(s => !s.Audio).ToList();
    if (m.Status != "PRCS" || m.Rendering || footage.Any(s => s.Path == null)) return;
    if (footage.Count == 0) { m.Status = "ERR"; return; }
    m.Rendering = true;
    var first = footage.OrderBy(s => s.IsPhoto).First();
    Task.Run(() => Render(m, first));
}

IResult AddSource(HttpContext c, bool audio)
{
    var m = Find(c, x => x.Vsid.ToString() == P(c.Request, "vsid"));
    if (m == null) return Fail("No such session");
    var s = new Source { Hash = NewHash(), FileName = P(c.Request, "file_name"), Audio = audio };
    lock (gate) m.Sources.Add(s);
    return Ok(new { status = "OK", hash = s.Hash, chunk_size = 1048576, max_chunks = 10, min_chunk_size = 1048576 });
}

app.Use(async (c, next) =>
{
    if (c.Request.HasFormContentType) await c.Request.ReadFormAsync();
    await next();
});

// Calls without a session: sign-in, sign-up, version check, sign-out's device call (sent without cookies).
app.MapPost("/api/auth", (HttpContext c) =>
{
    User u;
    lock (gate) users.TryGetValue(P(c.Request, "username"), out u);
    return u != null && u.Password == P(c.Request, "password") ? SignIn(c, u) : Fail("Invalid email or password", 401);
});
app.MapPost("/api/account/create", (HttpContext c) =>
{
    var u = new User { Email = P(c.Request, "email"), Password = P(c.Request, "password1") };
    lock (gate)
    {
        if (users.ContainsKey(u.Email)) return Fail("Email address already in use", 400);
        users[u.Email] = u;
    }
    return SignIn(c, u);
});
app.MapGet("/api/windows/ver", (HttpRequest r) => Ok(new
{
    status = "OK", last_ver = version, release_notes = notes,
    installation_file = $"{Host(r)}/download/almelio-setup-{version}.exe"
}));
app.MapPost("/api/unregister_device", (HttpRequest r) =>
{
    lock (gate) foreach (var u in users.Values) u.Devices.Remove(P(r, "device_id"));
    return Ok();
});

var api = app.MapGroup("/api").AddEndpointFilter(async (ctx, next) =>
{
    User u = null;
    var sid = ctx.HttpContext.Request.Cookies["sessionid"];
    lock (gate) if (sid != null) sessions.TryGetValue(sid, out u);
    if (u == null) return Fail("Not signed in", 401);
    ctx.HttpContext.Items["user"] = u;
    return await next(ctx);
});
api.MapGet("/device_conf", () => Results.Json(data["device_conf"]));
api.MapGet("/account/settings", (HttpContext c) => Results.Json(new
{
    active_package = Me(c).Paid ? new { id = 1, name = "Premium" } : null,
    general = new
    {
        session_limit = data["limits"][Me(c).Paid ? "paid" : "free"],
        transcoding = new { photo = new { max_dimension = (int)data["photo_max_dimension"] } }
    }
}));
api.MapPost("/register_device", (HttpContext c) =>
{
    lock (gate) Me(c).Devices.Add(P(c.Request, "device_id"));
    return Ok();
});
api.MapGet("/musiclib/themes", (HttpRequest r) => Ok(new
{
    status = "OK",
    themes = data["themes"].AsArray().Select(t => new
    {
        id = (int)t["id"], title = (string)t["title"], thumb = $"{Host(r)}/media/themes/{t["id"]}.jpg",
        large_thumb = $"{Host(r)}/media/themes/{t["id"]}.jpg", preview = $"{Host(r)}/media/themes/{t["id"]}.mp4"
    })
}));
api.MapGet("/musiclib/theme/{id}", (string id, HttpRequest r) =>
{
    var t = data["themes"].AsArray().FirstOrDefault(x => x["id"].ToString() == id);
    return t == null ? Fail("No such theme") : Ok(new
    {
        status = "OK",
        theme = new[]
        {
            new
            {
                id = (int)t["id"], title = (string)t["title"],
                track = t["tracks"].AsArray().Select(k => new
                {
                    id = (int)k["id"], title = (string)k["title"], artist = (string)k["artist"], duration = (int)k["duration"],
                    thumb = $"{Host(r)}/media/tracks/{k["id"]}.jpg", url = $"{Host(r)}/media/tracks/{k["id"]}.m4a"
                })
            }
        }
    });
});

// Movies: start → sources → chunks → meta → make (PRCS) → rendered (DRFT) → added to "PC" album (DONE).
api.MapGet("/video/mine", (HttpContext c) =>
{
    var r = c.Request;
    var sts = P(r, "sts").Split(',').SelectMany(s => s is "OK" or "VRERD" ? new[] { "DONE", "DRFT" } : new[] { s }).ToHashSet();
    int sz = int.TryParse(P(r, "sz"), out var a) && a > 0 ? a : 10, page = int.TryParse(P(r, "p"), out var b) && b > 0 ? b : 1;
    List<Movie> mine;
    lock (gate) mine = movies.Where(m => m.Owner == Me(c) && sts.Contains(m.Status)).OrderByDescending(m => m.Vsid).ToList();
    return Ok(new
    {
        status = "OK", items = mine.Skip((page - 1) * sz).Take(sz).Select(m => Item(m, Host(r), m.Status)),
        curr_page = page, num_pages = (mine.Count + sz - 1) / sz, total_items = mine.Count
    });
});
// The client reads session_status only under status OK, so an unknown session answers OK with ERR.
api.MapGet("/video/check", (HttpContext c) =>
{
    var m = Find(c, x => x.Vsid.ToString() == P(c.Request, "vsid"));
    return Ok(m == null ? new { status = "OK", error = "No such movie", session_status = "ERR", estimate = 0, hash = "" }
        : new { status = "OK", error = "", session_status = m.Status, estimate = m.Status == "PRCS" ? 30 : 0, hash = m.Hash });
});
api.MapGet("/video/{hash}", (string hash, HttpContext c) =>
{
    var m = Find(c, x => x.Hash == hash);
    return m == null ? Fail("No such movie") : Ok(Item(m, Host(c.Request), "OK"));
});
api.MapPost("/video/del", (HttpContext c) =>
{
    var m = Find(c, x => x.Hash == P(c.Request, "hash"));
    if (m == null) return Fail("No such movie");
    lock (gate)
    {
        movies.Remove(m);
        albums.ForEach(al => al.Movies.Remove(m));
    }
    return Ok();
});
api.MapPost("/video/upload/start", (HttpContext c) =>
{
    Movie m;
    lock (gate) movies.Add(m = new Movie { Vsid = ++lastVsid, Hash = NewHash(), Owner = Me(c), Title = $"Movie {DateTime.Now:yyyy-MM-dd}" });
    return Ok(new { status = "OK", vsid = m.Vsid });
});
api.MapPost("/video/upload/video", (HttpContext c) => AddSource(c, false));
api.MapPost("/video/upload/soundtrack", (HttpContext c) => AddSource(c, true));
api.MapPost("/video/upload/chunk", (HttpContext c) =>
{
    var r = c.Request;
    var m = Find(c, x => x.Vsid.ToString() == P(r, "vsid"));
    Source s;
    lock (gate) s = m?.Sources.FirstOrDefault(x => x.Hash == P(r, "hash"));
    if (s == null || !int.TryParse(P(r, "chunks_num"), out var n) || !int.TryParse(P(r, "chunk_index"), out var i) || i < 0 || i >= n)
        return Fail("No such upload");
    var key = Guid.NewGuid().ToString("N");
    lock (gate)
    {
        s.ChunksNum = n;
        pending[key] = (m, s, i);
    }
    return Ok(new
    {
        status = "OK", upload_url = $"{Host(r)}/upload/chunk", need_redirect = false,
        upload_params = new Dictionary<string, string> { ["key"] = key }, ordering = "key"
    });
});
api.MapPost("/video/upload/meta", (HttpContext c) =>
{
    var m = Find(c, x => x.Vsid.ToString() == P(c.Request, "vsid"));
    if (m == null) return Fail("No such session");
    if (P(c.Request, "video_title") != "") m.Title = P(c.Request, "video_title");
    return Ok();
});
api.MapPost("/video/upload/make", (HttpContext c) =>
{
    var m = Find(c, x => x.Vsid.ToString() == P(c.Request, "vsid"));
    if (m == null || m.Status != "INIT") return Fail("No such session");
    lock (gate)
    {
        m.Status = "PRCS";
        TryMake(m);
    }
    return Ok();
});
api.MapPost("/video/upload/cancel", (HttpContext c) =>
{
    var m = Find(c, x => x.Vsid.ToString() == P(c.Request, "vsid"));
    if (m == null) return Fail("No such session");
    lock (gate) m.Status = "CNCL";
    return Ok();
});
api.MapPost("/album/create", (HttpContext c) =>
{
    lock (gate) albums.Add(new Album { Hash = NewHash(), Title = P(c.Request, "title"), Owner = Me(c) });
    return Ok();
});
api.MapGet("/album/mine", (HttpContext c) =>
{
    lock (gate) return Ok(new { status = "OK", albums = albums.Where(al => al.Owner == Me(c)).Select(al => new { title = al.Title, hash = al.Hash }).ToList() });
});
api.MapPost("/album/add/{albumHash}", (string albumHash, HttpContext c) =>
{
    var m = Find(c, x => x.Hash == P(c.Request, "video_hash"));
    lock (gate)
    {
        var al = albums.FirstOrDefault(x => x.Owner == Me(c) && x.Hash == albumHash);
        if (m == null || al == null) return Fail("No such album or movie");
        al.Movies.Add(m);
        if (al.Title == "PC" && m.Status == "DRFT") m.Status = "DONE";
    }
    return Ok(new { status = "SUCCESS" });
});

// Where upload_url points: one chunk per call, named by the key api/video/upload/chunk handed out.
app.MapPost("/upload/chunk", async (HttpRequest r) =>
{
    (Movie movie, Source source, int index) p;
    var file = r.HasFormContentType ? r.Form.Files["FILE"] : null;
    lock (gate)
        if (file == null || !pending.Remove(P(r, "key"), out p)) return Fail("No such upload", 400);
    var part = Path.Combine(store, $"{p.source.Hash}.{p.index}");
    await using (var f = File.Create(part)) await file.CopyToAsync(f);
    lock (gate)
    {
        var s = p.source;
        s.Received.Add(p.index);
        if (s.Path != null || s.Received.Count < s.ChunksNum) return Ok();
        s.Path = Path.Combine(store, "src-" + s.Hash);
        using (var all = File.Create(s.Path))
            for (var k = 0; k < s.ChunksNum; k++)
            {
                using (var f = File.OpenRead(Path.Combine(store, $"{s.Hash}.{k}"))) f.CopyTo(all);
                File.Delete(Path.Combine(store, $"{s.Hash}.{k}"));
            }
        TryMake(p.movie);
    }
    return Ok();
});

// Media it hands out: movie files and thumbs from rendering; theme and track media made on first request.
app.MapGet("/media/{kind}/{file}", (string kind, string file) =>
{
    var type = Path.GetExtension(file) switch { ".mp4" => "video/mp4", ".jpg" => "image/jpeg", ".m4a" => "audio/mp4", _ => null };
    var name = Path.GetFileNameWithoutExtension(file);
    if (type == null || Path.GetFileName(file) != file) return Results.NotFound();
    if (kind is "movies" or "thumbs") return File.Exists(Path.Combine(store, file)) ? Results.File(Path.Combine(store, file), type) : Results.NotFound();
    var item = data["themes"].AsArray().SelectMany(t => kind == "themes" ? new[] { t } : t["tracks"].AsArray().ToArray()).FirstOrDefault(t => t["id"].ToString() == name);
    if (kind is not ("themes" or "tracks") || item == null) return Results.NotFound();
    var path = Path.Combine(store, kind + "-" + file);
    lock (store)
        if (!File.Exists(path) && !(type switch
            {
                "image/jpeg" => Ffmpeg("-f", "lavfi", "-i", "testsrc=s=320x180", "-frames:v", "1", path),
                "video/mp4" => Ffmpeg("-f", "lavfi", "-i", "testsrc=d=3:s=320x180", "-pix_fmt", "yuv420p", path),
                _ => Ffmpeg("-f", "lavfi", "-i", $"sine=f={200 + 10 * int.Parse(name)}:d={item["duration"]}", path)
            }))
            return Results.StatusCode(500);
    return Results.File(path, type);
});
app.MapGet("/download/{file}", (string file) =>
    Results.File(System.Text.Encoding.UTF8.GetBytes($"Almelio installer stand-in: {file}\n"), "application/octet-stream", file));
app.MapGet("/upgrade", (HttpRequest r) =>
{
    User u = null;
    lock (gate) sessions.TryGetValue(P(r, "sessionid"), out u);
    var who = u == null ? "Not signed in" : $"{WebUtility.HtmlEncode(u.Email)}: {(u.Paid ? "premium" : "free")} account";
    return Results.Content($"<html><body><h1>Go Premium</h1><p>{who}</p><p>Billing stand-in: no payment is taken and no account is upgraded here.</p></body></html>", "text/html");
});

// Test-only calls, mapped only with --TestCalls true (the tests' switch): the only way to mark a user
// paid or to set the version api/windows/ver answers.
if (app.Configuration.GetValue<bool>("TestCalls"))
{
    app.MapPost("/test/users/{email}/paid", (string email) =>
    {
        lock (gate)
        {
            if (!users.TryGetValue(email, out var u)) return Results.NotFound();
            u.Paid = true;
        }
        return Ok();
    });
    app.MapPost("/test/version", (HttpRequest r) =>
    {
        lock (gate) (version, notes) = (P(r, "last_ver"), P(r, "release_notes"));
        return Ok();
    });
}

app.Run();

class User
{
    public string Email, Password;
    public bool Paid;
    public HashSet<string> Devices = new();
}

class Movie
{
    public long Vsid;
    public string Hash, Title, Status = "INIT";
    public User Owner;
    public DateTime Date = DateTime.Now;
    public bool Rendering;
    public List<Source> Sources = new();
}

class Source
{
    public string Hash, FileName, Path;
    public bool Audio;
    public int ChunksNum;
    public HashSet<int> Received = new();
    public bool IsPhoto => new[] { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff" }.Contains(System.IO.Path.GetExtension(FileName).ToLowerInvariant());
}

class Album
{
    public string Hash, Title;
    public User Owner;
    public List<Movie> Movies = new();
}
