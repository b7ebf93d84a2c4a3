// Stand-in server for the app's backend and services (albums API, blobs, video-feed, audio resolve, thumbnails): answers computed from data/ and in-memory state.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using StbImageWriteSharp;

// Loads albums, tag links, videos and tracks from JSON files in data/ at start-up, and indexes
// every media id by its album. It then answers routes for the app's backend, blobs, a video site
// and an audio resolver from that data plus per-process dictionaries. A single semaphore
// middleware runs requests one at a time, so those dictionaries are shared without locks. Caller
// identity is an id plus an HMAC-derived hash, so any id this process can hash is accepted. Images
// and audio are generated on request (a gradient JPEG, silent MP3 frames), and images are cached
// by key for the life of the process.
var json = new JsonSerializerOptions(JsonSerializerOptions.Web) { ReadCommentHandling = JsonCommentHandling.Skip };
T Load<T>(string f) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", f)), json)!;
var conf = Load<Conf>("conf.json");
var albums = Load<AlbumD[]>("albums.json").ToDictionary(a => a.id);
var albumOfMedia = albums.Values.SelectMany(a => a.medias.Select(m => (m.id, a))).ToDictionary(x => x.id, x => x.a);
var links = Load<Link[]>("taglinks.json");
var vids = Load<VideoData>("videos.json");
var tracks = Load<Track[]>("tracks.json");

// In-memory state (per process). Every request runs under one gate, so handlers need no locks of their own.
var gate = new SemaphoreSlim(1);
var users = new Dictionary<string, string>();               // issued user id -> name
var favs = new Dictionary<string, List<Fav>>();        // album id -> favourites in order
var counters = new Dictionary<string, int>();          // "prefix:objectId" -> count
var online = new Dictionary<string, OnlineState>();    // user id -> last posted status
var rooms = new List<Room>();
var receipts = new Dictionary<string, List<Receipt>>(); // user id -> posted purchase receipts
var blobCache = new Dictionary<string, byte[]>();
long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
long t0 = Now(), seq = 0;

// Issued ids and hashes: HMAC of a secret, so a user id issued by an earlier run still authenticates.
var secret = "tordelin-stand-in"u8.ToArray();
string Mac(string s) => Convert.ToHexStringLower(HMACSHA256.HashData(secret, Encoding.UTF8.GetBytes(s)));
string HashOf(string uid) => Mac("hash:" + uid)[..32];
string UidOf(string platform, string pid) => "usr" + Mac(platform + ":" + pid)[..13]; // 16 chars, as the room code expects
// The caller's user id from ApiCentral's headers: "" when none were sent, null when they don't authenticate.
string? Caller(HttpRequest r)
{
    string? id = r.Headers["X-Tordelin-UserId"], h = r.Headers["X-Tordelin-SecurityHash"];
    if (string.IsNullOrEmpty(id)) return "";
    if (h != HashOf(id)) return null;
    users.TryAdd(id, "user-" + id[^4..]);
    return id;
}
string Self(HttpRequest r) => $"{r.Scheme}://{r.Host}";
async Task<IFormCollection> Form(HttpRequest r) => r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;
async Task<Dictionary<string, string?>> Body(HttpRequest r)
{
    var text = await new StreamReader(r.Body).ReadToEndAsync();
    try { return JsonSerializer.Deserialize<Dictionary<string, string?>>(text, json) ?? []; } catch (JsonException) { return []; } // empty or malformed: no fields
}
int Count(string p, string id) => counters.GetValueOrDefault(p + ":" + id);
int Add(string p, string id, int d) => counters[p + ":" + id] = Math.Max(0, Count(p, id) + d);
int Seed(string s) => s.Aggregate(7, (h, c) => h * 31 + c) & 0x7fffffff;

// ---- JSON shapes of src/Evmeria/Tordelin/Models ----
object? Account(string id) => (conf.creators.FirstOrDefault(x => x.id == id)?.name ?? users.GetValueOrDefault(id)) is { } userName ? new { id, userName } : null;
object FileJson(string id, int w, int h) => new { id, imageWidth = w, imageHeight = h };
// Media files derived from the media's kind: nominal sizes per resource sub-type; the served JPEG is 1/16 of that.
IEnumerable<(string comp, string res)> Comps(MediaD m)
{
    yield return ("VR_THUMBNAIL", "original");
    if (m.premium) yield break; // premium media: the preview only, since no caller ever has paid
    foreach (var r in m.res ?? [2048, 4096])
        if (m.type == "stereo") { yield return ("LEFT_EYE", "w_" + r); yield return ("RIGHT_EYE", "w_" + r); }
        else yield return ("VR_JPG", "w_" + r);
    foreach (var r in m.cube ?? []) yield return ("CUBE_VSTRIP", "w_" + r);
}
(int w, int h) Dims(string comp, string res)
{
    int r = res == "original" ? 4096 : int.Parse(res[2..]);
    return comp == "CUBE_VSTRIP" ? (r / 4, r * 3 / 2) : (r, r / 2);
}
object MediaFile(MediaD m, string comp, string res)
{
    var (w, h) = Dims(comp, res);
    return new { componentType = comp, resourceSubType = res, file = FileJson($"{m.id}.{comp}.{res}", w, h) };
}
MediaD MediaOf(string id) => albumOfMedia[id].medias.First(m => m.id == id);
object Media(MediaD m)
{
    var a = albumOfMedia[m.id];
    return new { id = m.id, title = m.title, mediaDesc = m.desc, mediaType = m.type == "stereo" ? "Stereo_TLBR_EquiRectangularPano" : "EquiRectangularPano",
        extraMetaJson = JsonSerializer.Serialize(new { m.initYaw, isPremium = m.premium }), createdBy = Account(a.owner),
        creditAuthors = a.credit, mediaFiles = Comps(m).Select(c => MediaFile(m, c.comp, c.res)) };
}
object Cover(AlbumD a) => FileJson($"{a.medias[0].id}.VR_THUMBNAIL.original", 4096, 2048); // the first media's thumbnail
string TagType(Link l) => l.type != "Binary_Audio" ? l.type
    : l.meta?["audio_type"]?.ToString() == "BackgroundMusic" ? "Binary_Audio_Hint_BGM" : "Binary_Audio_Hint_Narration";
object Album(AlbumD a, string uid, bool full)
{
    var fl = favs.GetValueOrDefault(a.id) ?? [];
    var mine = fl.FirstOrDefault(f => f.favedAccId == uid);
    var own = links.Where(l => l.owner == a.id || a.medias.Any(m => m.id == l.owner)).ToList();
    return new { id = a.id, title = a.title, createdBy = Account(a.owner), createdById = a.owner, creditAuthors = a.credit, coverFile = Cover(a),
        medias = full ? a.medias.Select(Media) : null, mediaIdsOnly = a.medias.Select(m => m.id),
        recomms = full ? albums.Values.Where(o => o != a).OrderByDescending(o => Count("AVC", o.id)).Take(3)
            .Select(o => new { id = o.id, title = o.title, coverFile = Cover(o) }) : null,
        favId = mine?.id, viewCount = Count("AVC", a.id), favCount = fl.Count, favEmojiChars = mine?.emojiChars,
        stereoContent = a.medias.Any(m => m.type == "stereo"), availableTagTypes = own.Select(TagType).Distinct(),
        mediaHasAudio = own.Where(l => l.owner != a.id && l.type is "Binary_Audio" or "Link_Soundcloud_Audio").Select(l => l.owner).Distinct(),
        totalNum = a.medias.Length, premiumNum = a.medias.Count(m => m.premium) };
}
object LinkJson(Link l) => new { id = l.id, text = l.text, link = l.link, metaJson = l.meta?.ToJsonString(), ownerId = l.owner,
    binContent = l.bin ? new { id = l.id + ".bin" } : null, objectType = l.type };
IResult Links(IEnumerable<string> owners) { var s = owners.ToHashSet(); return Results.Json(links.Where(l => s.Contains(l.owner)).Select(LinkJson)); }
// One page of albums; page is 0-based, next is the absolute URL of the following page or null on the last.
(object[] albums, string? next) Paged(HttpRequest r, IEnumerable<AlbumD> src, bool full)
{
    int page = int.TryParse(r.Query["page"], out var p) ? Math.Max(p, 0) : 0, size = int.TryParse(r.Query["size"], out var s) && s > 0 ? s : 24;
    var all = src.ToList();
    var q = r.Query.ToDictionary(k => k.Key, k => (string?)k.Value.ToString());
    q["page"] = (page + 1).ToString(); q["size"] = size.ToString();
    return (all.Skip(page * size).Take(size).Select(a => Album(a, Caller(r)!, full)).ToArray(),
        (page + 1) * size < all.Count ? Self(r) + r.Path + QueryString.Create(q) : null);
}
IResult Page(HttpRequest r, IEnumerable<AlbumD> src) { var (l, n) = Paged(r, src, true); return Results.Json(new { albums = l, next = n }); }
IResult Register(string platform, string pid, string? name, bool bind = false)
{
    var id = UidOf(platform, pid);
    bool isNew = users.TryAdd(id, string.IsNullOrEmpty(name) ? "user-" + id[^4..] : name);
    object[] sns = platform == "Apple" ? [] : [new { snsUserId = pid, snsPlatform = platform }];
    return Results.Json(new { user = Account(id), securityHash = HashOf(id), activeSnsAccounts = sns,
        bindingKey = bind ? Mac("bind:" + id)[..6].ToUpperInvariant() : null, localSnsId = pid }, statusCode: isNew ? 201 : 200);
}
IResult Unpaid(HttpRequest r, string? sku, string? receipt)
{
    var p = new Receipt($"pr{++seq}", sku, receipt, Caller(r)!);
    (receipts.TryGetValue(p.buyerId, out var l) ? l : receipts[p.buyerId] = []).Add(p);
    return Results.Json(p);
}

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5005"); // else --urls / ASPNETCORE_URLS
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning); // keeps "Now listening on: <url>", drops per-request lines
var app = builder.Build();
app.Use(async (c, next) => { await gate.WaitAsync(); try { await next(); } finally { gate.Release(); } });

// ---- The app's backend: ApiCentral's API_BASE (https://<host>/api_v1) ----
var api = app.MapGroup("/api_v1").AddEndpointFilter(async (c, next) => Caller(c.HttpContext.Request) == null ? Results.Unauthorized() : await next(c));
// Routes for a signed-in caller only.
var signed = api.MapGroup("").AddEndpointFilter(async (c, next) => Caller(c.HttpContext.Request) == "" ? Results.Unauthorized() : await next(c));
api.MapPost("/{op:regex(^(register|bind)$)}/oculus/{oid}", async (string op, string oid, HttpRequest r) => Register("Oculus", oid, (await Body(r)).GetValueOrDefault("oculus_id"), op == "bind"));
api.MapPost("/register/google/{gid}", async (string gid, HttpRequest r) => Register("Google", gid, (await Body(r)).GetValueOrDefault("user_nick")));
api.MapPost("/register/iOS_IAP/{uid}", (string uid) => Register("Apple", uid, null));
api.MapGet("/user/{id}", (string id) => Account(id) is { } a ? Results.Json(a) : Results.NotFound());
api.MapGet("/conf/unity/{cat}", (string cat) =>
{
    var wall = JsonSerializer.SerializeToNode(Media(MediaOf(conf.wallpaper)), json)!;
    wall["originAlbumId"] = albumOfMedia[conf.wallpaper].id;
    return Results.Json(new { systemFeeds = conf.feeds.Where(f => f.categories?.Contains(cat) != false).Select(f => new { f.id, f.title }),
        wallpaperMedia = wall, virtualRoomSettings = cat.StartsWith("Oculus") ? conf.room : null, strings = new { en = new { welcome_msg_1 = conf.welcome } } });
});
api.MapGet("/feed/{id}/{mode?}", (string id, string? mode, HttpRequest r) =>
{
    var f = conf.feeds.FirstOrDefault(x => x.id == id);
    if (f == null || mode is not (null or "lite")) return Results.NotFound();
    var (list, next) = Paged(r, f.albums.Select(a => albums[a]), mode == null); // lite: albums without their media
    return Results.Json(new { f.id, f.title, privacy = "Public", addedAt = t0, createdBy = Account(f.owner), cacheTs = t0, albums = list, next });
});
api.MapGet("/album/owner/{uid}", (string uid, HttpRequest r) => Page(r, albums.Values.Where(a => a.owner == uid)));
api.MapGet("/album/fav/{uid}", (string uid, HttpRequest r) =>
    Page(r, favs.SelectMany(kv => kv.Value).Where(f => f.favedAccId == uid).OrderByDescending(f => f.addedAt).Select(f => albums[f.targetAlbumId])));
api.MapGet("/album/{id}", (string id, HttpRequest r) => albums.TryGetValue(id, out var a) ? Results.Json(Album(a, Caller(r)!, true)) : Results.NotFound());
// Favourite: a non-empty emoji sets (or changes) the caller's favourite, an empty one clears it.
signed.MapPost("/album/{id}/fav", async (string id, HttpRequest r) =>
{
    if (!albums.ContainsKey(id)) return Results.NotFound();
    var uid = Caller(r)!;
    string emoji = (await Form(r))["emoji"].ToString();
    var l = favs.TryGetValue(id, out var x) ? x : favs[id] = [];
    int i = l.FindIndex(f => f.favedAccId == uid);
    if (emoji == "") { if (i < 0) return Results.NotFound(); var old = l[i]; l.RemoveAt(i); return Results.Json(old with { emojiChars = "" }); }
    var fav = i >= 0 ? l[i] with { emojiChars = emoji } : new Fav($"fav{++seq}", Now(), uid, id, l.Select(f => f.favOrder).DefaultIfEmpty().Max() + 1, emoji);
    if (i >= 0) l[i] = fav; else l.Add(fav);
    return Results.Json(fav);
});
api.MapGet("/media/{id}", (string id) => albumOfMedia.ContainsKey(id) ? Results.Json(Media(MediaOf(id))) : Results.NotFound());
api.MapGet("/counter/{p}/{op:regex(^(inc|dec)$)}/{id}", (string p, string op, string id) => Results.Json(Add(p, id, op == "inc" ? 1 : -1)));
// Batch body: object id -> counter prefix ("AVC" album views, "MVC" media views); answers the new counts.
api.MapPost("/counter/batch/{op:regex(^(increase|decrease)$)}", async (string op, HttpRequest r) =>
    Results.Json((await Body(r)).ToDictionary(kv => kv.Key, kv => Add(kv.Value ?? "", kv.Key, op == "increase" ? 1 : -1))));
// Room status: seats in rooms per album (only albums the conf enables), freed when a user leaves the album or times out.
api.MapPost("/virtual/reality/user/{uid}/status/update", async (string uid, HttpRequest r) =>
{
    if (Caller(r) != uid) return Results.Unauthorized();
    var f = await Form(r);
    long now = Now();
    string? album = f["album"], state = f["state"];
    online[uid] = new OnlineState(uid, f["platform"].ToString(), f["pid"].ToString(), album, state ?? "Unknow", now);
    foreach (var o in online.Values.Where(o => now - o.lastUpdateAt > conf.room.virtualRoomMemberTimeoutMinutes * 60).ToList()) online.Remove(o.userId);
    foreach (var rm in rooms)
        for (int i = 0; i < rm.seats.Length; i++)
            if (rm.seats[i] != "" && !(online.TryGetValue(rm.seats[i], out var o) && o.vrAppUserState == "Watching_Album" && o.recentAlbum == rm.groupId)) rm.seats[i] = "";
    rooms.RemoveAll(rm => rm.seats.All(s => s == ""));
    var room = rooms.FirstOrDefault(rm => rm.seats.Contains(uid));
    if (room == null && state == "Watching_Album" && album != null && conf.room.virtualRoomEnabledObjectIds.Contains(album))
    {
        room = rooms.FirstOrDefault(rm => rm.groupId == album && rm.seats.Contains(""));
        if (room == null) rooms.Add(room = new Room($"{album}-room{++seq}", album, Enumerable.Repeat("", conf.room.virtualRoomMaxMembers).ToArray()));
        room.seats[Array.IndexOf(room.seats, "")] = uid;
    }
    var inRoom = room?.seats.Where(s => s != "").ToList() ?? [];
    var roomsJson = new Dictionary<string, object>();
    if (room != null) roomsJson[room.id] = new { room.id, onlineUsers = inRoom, seats = room.seats.Select((s, i) => (s, i)).ToDictionary(x => x.i.ToString(), x => x.s) };
    return Results.Json(new { rooms = roomsJson, users = (room == null ? [uid] : inRoom).ToDictionary(u => u, u => online[u]) });
});
// Purchases: receipts are recorded but never validated, so every answer is unpaid.
signed.MapPost("/purchase/receipt/oculus/{sku}/{receipt}", (string sku, string receipt, HttpRequest r) => Unpaid(r, sku, receipt));
signed.MapPost("/purchase/receipt/create", async (HttpRequest r) => { var f = await Form(r); return Unpaid(r, f["sku"], f["receiptId"]); });
signed.MapGet("/purchase/receipt/oculus", () => Results.Json(new { purchaseStatus = "NotPurchased" }));
signed.MapGet("/purchase/status/self", (HttpRequest r) =>
    Results.Json(new { userAccount = Caller(r), purchaseRecords = receipts.GetValueOrDefault(Caller(r)!) ?? [], premium = false }));
api.MapGet("/taglink/list/album/{id}", (string id) => Links([id]));
api.MapPost("/taglink/query/albums", async (HttpRequest r) => Links((await Form(r))["albumIds"].ToString().Split(',')));
api.MapPost("/taglink/query/medias", async (HttpRequest r) => Links((await Form(r))["mediaIds"].ToString().Split(',')));
signed.MapPost("/media/taglink/{id}", async (string id, HttpRequest r) =>
{
    var l = links.FirstOrDefault(x => x.id == id);
    if (l == null) return Results.NotFound();
    try { l.meta = JsonNode.Parse((await Body(r)).GetValueOrDefault("meta") ?? ""); } catch (JsonException) { return Results.BadRequest(); }
    return Results.Json(LinkJson(l));
});

// ---- Blobs: ApiCentral's BLOB_FILE_BASE (https://<host>/blob/object/<fileId>?mediaId=..&albumId=..&unity=1) ----
app.MapGet("/blob/object/{id}", (string id) =>
{
    var p = id.Split('.');
    if (p is [var lid, "bin"] && links.Any(l => l.id == lid && l.bin)) return Results.Bytes(Mp3(76), "audio/mpeg");
    if (p is not [var mid, var comp, var res] || !albumOfMedia.ContainsKey(mid) || MediaOf(mid) is var m && (m.lost || !Comps(m).Contains((comp, res)))) return Results.NotFound();
    var (w, h) = Dims(comp, res);
    return Results.Bytes(Cached(id, () => Jpeg(w / 16, h / 16, comp, Seed(mid))), "image/jpeg");
});

// ---- Video-feed service (vTube Api BASE_URL https://media-box.example) ----
string Ago(string date) { var d = (int)(DateTime.UtcNow - DateTime.Parse(date)).TotalDays; return d < 31 ? $"{d} days ago" : d < 365 ? $"{d / 30} months ago" : $"{d / 365} years ago"; }
string Duration(Vid v) => $"{v.secs / 60}:{v.secs % 60:00}";
object MetaData(Vid v) => new { v.title, meta = new { v.id },
    videoInfoExtra = new { v.desc, duration = Duration(v), uploadTime = Ago(v.uploaded), viewCount = v.views.ToString(), userLink = "/channel/" + v.channel, userName = v.channelTitle } };
app.MapGet("/box/job/{job}/{type}/data", (string job, string type) =>
{
    IEnumerable<Vid>? sel = (type, job.Split(':')) switch
    {
        ("FEED", ["trending"]) => vids.videos.OrderByDescending(v => v.views),
        ("PLAYLIST", [var pl]) when vids.playlists.ContainsKey(pl) => vids.videos.Where(v => v.playlists.Contains(pl)),
        ("CHANNEL_VIDEOS", [var ch, "videos"]) => vids.videos.Where(v => v.channel == ch).OrderByDescending(v => v.uploaded),
        _ => null // the other channel sections: the app never asks for them
    };
    if (sel == null) return Results.NotFound();
    var list = sel.Select(MetaData).ToList();
    return type == "CHANNEL_VIDEOS" ? Results.Json(new { data = list }) : Results.Json(new { videos = list });
});
// Video thumbnails (https://img.youtube.com/vi/<id>/hqdefault.jpg, the size the app asks for).
app.MapGet("/vi/{id}/hqdefault.jpg", (string id) =>
    vids.videos.Any(v => v.id == id) ? Results.Bytes(Cached("vi/" + id, () => Jpeg(480, 360, "VR_JPG", Seed(id))), "image/jpeg") : Results.NotFound());
// The video site's search (/results) and watch (/watch) pages that the Lua scripts (src/Resources) read.
string H(string s) => System.Net.WebUtility.HtmlEncode(s);
string Lockup(string kind, string href, string title, string extra, string desc, string byHref, string by, params string[] meta) =>
    $"<li><div class=\"yt-lockup yt-lockup-{kind}\"><a class=\"yt-uix-tile-link\" href=\"{H(href)}\">{H(title)}</a>{extra}" +
    $"<div class=\"yt-lockup-byline\"><a href=\"{H(byHref)}\">{H(by)}</a></div><ul class=\"yt-lockup-meta-info\">{string.Concat(meta.Select(m => $"<li>{H(m)}</li>"))}</ul>" +
    $"<div class=\"yt-lockup-description\">{H(desc)}</div></div></li>";
// Words of search_query all in a video's title, description or channel; filter=video|channel|playlist; one page.
app.MapGet("/results", (HttpRequest r) =>
{
    var words = r.Query["search_query"].ToString().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var hit = vids.videos.Where(v => words.Length > 0 && words.All((v.title + " " + v.desc + " " + v.channelTitle).ToLowerInvariant().Contains)).ToList();
    var items = r.Query["filter"].ToString() switch
    {
        "channel" => hit.DistinctBy(v => v.channel).Select(v => Lockup("channel", "/channel/" + v.channel, v.channelTitle, "", "", "/channel/" + v.channel, v.channelTitle,
            $"{vids.videos.Count(x => x.channel == v.channel)} videos")),
        "playlist" => hit.SelectMany(v => v.playlists).Distinct().Select(p => (p, l: vids.videos.Where(v => v.playlists.Contains(p)).ToList())).Select(x => Lockup("playlist",
            "/playlist?list=" + x.p, vids.playlists[x.p], $"<span class=\"formatted-video-count-label\">{x.l.Count} videos</span>", "", "/channel/" + x.l[0].channel, x.l[0].channelTitle)),
        _ => hit.Select(v => Lockup("video", "/watch?v=" + v.id, v.title, $"<span class=\"video-time\">{Duration(v)}</span>", v.desc, "/channel/" + v.channel, v.channelTitle, Ago(v.uploaded), $"{v.views:N0} views"))
    };
    return Results.Content($"<!DOCTYPE html><html><body><ol class=\"item-section\">{string.Concat(items)}</ol></body></html>", "text/html");
});
// The watch page: ytInitialPlayerResponse (as YoutubeLight and the parser read it) lists the muxed formats; stream URLs carry duration=.
(int tag, string mime, string label)[] formats = [(17, "video/3gpp", "144p"), (36, "video/3gpp", "240p"), (18, "video/mp4", "360p"), (22, "video/mp4", "720p")];
app.MapGet("/watch", (HttpRequest r) =>
{
    var v = vids.videos.FirstOrDefault(x => x.id == r.Query["v"]);
    object pr = v == null ? new { playabilityStatus = new { reason = "Video unavailable" } } : new
    {
        videoDetails = new { v.title, shortDescription = v.desc, author = v.channelTitle },
        streamingData = new { formats = formats.Select(f => new { itag = f.tag, url = $"{Self(r)}/videoplayback?id={v.id}&itag={f.tag}&duration={v.secs}", mimeType = f.mime, qualityLabel = f.label }) }
    };
    return Results.Content($"<!DOCTYPE html><html><body><script>var ytInitialPlayerResponse = {JsonSerializer.Serialize(pr, json)};</script></body></html>", "text/html");
});
app.MapGet("/videoplayback", (HttpRequest r) => vids.videos.Any(v => v.id == r.Query["id"]) && formats.Any(f => f.tag.ToString() == r.Query["itag"])
    ? Results.Bytes(new byte[4096], "video/mp4") : Results.NotFound()); // placeholder bytes: the player stand-in decodes nothing

// ---- Audio resolve service (https://api.soundcloud.com/resolve?url=..&client_id=..) ----
string Key(string? u) => (u ?? "").Split("://")[^1].TrimEnd('/').ToLowerInvariant();
app.MapGet("/resolve", (HttpRequest r) => string.IsNullOrEmpty(r.Query["client_id"]) ? Results.Unauthorized()
    : tracks.FirstOrDefault(t => Key(t.url) == Key(r.Query["url"])) is { } t
        ? Results.Json(new { kind = "track", streamable = true, stream_url = $"{Self(r)}/tracks/{t.id}/stream" }) : Results.NotFound());
// Any known track id gets the same 76 silent frames, about 2 seconds (76 × 26 ms), where
// SoundCloud streams that track's own audio.
app.MapGet("/tracks/{id}/stream", (long id) => tracks.Any(t => t.id == id) ? Results.Bytes(Mp3(76), "audio/mpeg") : Results.NotFound());

// Started by the host or the tests with a piped stdin: their exit closes it, and the server goes too.
if (Console.IsInputRedirected) _ = Task.Run(() => { Console.In.ReadToEnd(); Environment.Exit(0); });
app.Run();

byte[] Cached(string key, Func<byte[]> make) => blobCache.TryGetValue(key, out var b) ? b : blobCache[key] = make();

// A placeholder panorama: hue runs with longitude, brightness with latitude, a 30 degree grid. RIGHT_EYE is
// shifted a little for parallax; CUBE_VSTRIP tints each square face.
static byte[] Jpeg(int w, int h, string comp, int seed)
{
    var px = new byte[w * h * 3];
    bool cube = comp == "CUBE_VSTRIP";
    int ch = cube ? w : h;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            int part = y / ch, yy = y % ch, xx = (x + (comp == "RIGHT_EYE" ? w / 50 : 0)) % w;
            bool grid = xx % Math.Max(w / 12, 1) == 0 || yy % Math.Max(ch / 6, 1) == 0;
            double hue = (seed % 360 + (cube ? part * 60 : 0) + xx * 360.0 / w) % 360, v = grid ? 1 : 0.3 + 0.6 * (ch - yy) / ch, c = v * 0.6, m = v - c;
            double k = c * (1 - Math.Abs(hue / 60 % 2 - 1));
            var (r, g, b) = (int)(hue / 60) switch { 0 => (c, k, 0d), 1 => (k, c, 0d), 2 => (0d, c, k), 3 => (0d, k, c), 4 => (k, 0d, c), _ => (c, 0d, k) };
            int i = (y * w + x) * 3;
            (px[i], px[i + 1], px[i + 2]) = ((byte)((r + m) * 255), (byte)((g + m) * 255), (byte)((b + m) * 255));
        }
    using var ms = new MemoryStream();
    new ImageWriter().WriteJpg(px, w, h, ColorComponents.RedGreenBlue, ms, 85);
    return ms.ToArray();
}
// Silent MPEG-1 layer III frames (128 kbit/s, 44.1 kHz, mono), 417 bytes each, about 26 ms per frame.
static byte[] Mp3(int frames)
{
    var b = new byte[frames * 417];
    for (int i = 0; i < b.Length; i += 417) (b[i], b[i + 1], b[i + 2], b[i + 3]) = ((byte)0xFF, (byte)0xFB, (byte)0x90, (byte)0xC4);
    return b;
}

record Conf(string welcome, string wallpaper, RoomSettings room, Creator[] creators, FeedD[] feeds);
record RoomSettings(string roomManagementStrategy, string[] virtualRoomEnabledObjectIds, int virtualRoomMaxMembers, int virtualRoomMemberTimeoutMinutes);
record Creator(string id, string name);
record FeedD(string id, string title, string owner, string[] albums, string[]? categories);
record AlbumD(string id, string title, string owner, string? credit, MediaD[] medias);
record MediaD(string id, string title, string? desc, string? type, int[]? res, int[]? cube, bool premium, int initYaw, bool lost);
record Link(string id, string owner, string type, string? text, string? link, bool bin) { public JsonNode? meta { get; set; } }
record VideoData(Dictionary<string, string> playlists, Vid[] videos);
record Vid(string id, string title, string desc, int secs, string uploaded, long views, string channel, string channelTitle, string[] playlists);
record Track(long id, string url);
record Fav(string id, long addedAt, string favedAccId, string targetAlbumId, int favOrder, string emojiChars);
record OnlineState(string userId, string platform, string platformId, string? recentAlbum, string vrAppUserState, long lastUpdateAt);
record Room(string id, string groupId, string[] seats);
record Receipt(string id, string? itemSku, string? receiptId, string buyerId) { public string purchaseStatus => "NotPurchased"; }
