// Stand-in of the central-control servers: the HTTP API (activation codes, package zip, welcoming speeches, time contents, camera pictures, static pictures).
using System.Collections.Specialized;
using System.IO.Compression;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace StandInServer;

public sealed record Reply(int Status, string ContentType, byte[] Body);

public sealed class Api
{
    private static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private readonly object _gate = new();
    private readonly string _root;          // "http://127.0.0.1:PORT": space_url and full package paths
    private readonly string _port;
    private readonly string _serverIp;
    private readonly string _packageDir;
    private readonly string _picturesDir;
    private readonly List<Dictionary<string, string>> _codes = new();
    private readonly List<Dictionary<string, string>> _speeches = new();
    private readonly List<Dictionary<string, string>> _times = new();
    private readonly List<Dictionary<string, string>> _pictures = new();
    private int _nextSpeech = 1, _nextTime = 1, _nextPicture = 1;

    public Api(int port, string baseDir)
    {
        _port = port.ToString();
        _root = "http://127.0.0.1:" + _port;
        _packageDir = Path.Combine(baseDir, "package");
        _picturesDir = Path.GetFullPath(Path.Combine(baseDir, "pictures"));
        using var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(baseDir, "codes.json")));
        _serverIp = doc.RootElement.TryGetProperty("server_ip", out var ip) ? ip.GetString()! : "127.0.0.1";
        foreach (var c in doc.RootElement.GetProperty("codes").EnumerateArray())
            _codes.Add(c.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ToString()));

        AddSpeech("51", "欢迎各位领导莅临参观", "Welcome to our exhibition hall", "1");
        AddSpeech("51", "热烈欢迎考察团一行", "A warm welcome to the visiting delegation", "0");
        AddTime("54", "开场片", "90", "1", "10", "1");
        AddTime("54", "宣传片", "125", "2", "15", "2");
        string[] files = { "/pictures/a.jpg", "/pictures/b.jpg", "/pictures/c.jpg" };
        for (int i = 0; i < 8; i++) AddPicture("48", files[i % 3]);
        AddPicture("49", "/pictures/b.jpg");
    }

    public Reply Handle(string path, NameValueCollection f)
    {
        string F(string key) => f[key] ?? "";
        lock (_gate)
        {
            switch (path)
            {
                case "/czm/zfacepublic/GetPath": return GetPath(F("code").Trim(), F("apino"));
                case "/czm/zfacepublic/GetSpaceSetting": return GetSpaceSetting(F("code").Trim());
                case "/ralsatia/camera/GetWelcomingSpeech":
                    return List(_speeches.Where(s => s["type"] == F("type")));
                case "/ralsatia/camera/AddWelcomingSpeech":
                    return Done(AddSpeech(F("type"), F("title"), F("title_en"), "0"));
                case "/ralsatia/camera/EditWelcomingSpeech":
                    return Edit(_speeches, F("id"), f, "title", "title_en");
                case "/ralsatia/camera/DelectWelcomingSpeech":
                    return Delete(_speeches, F("id"));
                case "/ralsatia/camera/SetWelcomingSpeechDisplay":
                    return SetDisplay(F("id"), F("is_reset"), F("type"), f["is_display"] ?? "1");

                case "/yzt/camera/GetTimeContent":
                    string element = F("element_id");
                    return List(_times.Where(t => t["type"] == F("type") && (element is "" or "-1" || t["element_id"] == element)));
                case "/yzt/camera/AddTimeContent":
                    return Done(AddTime(F("type"), F("title"), F("time"), F("time_index"), F("hold_time"), F("element_id")));
                case "/yzt/camera/EditTimeContent":
                    return Edit(_times, F("id"), f, "title", "time", "time_index", "hold_time", "element_id");
                case "/yzt/camera/DelectTimeContent":
                    return Delete(_times, F("id"));

                case "/yzt/camera/GetCameraPicturePage":
                    return PicturePage(F("type"), F("page"), F("page_size"));
                case "/ralsatia/camera/SetCameraPicture":
                    if (F("url").Length == 0) return Error("url为空");
                    return Done(AddPicture(F("type"), F("url")));
            }
            if (path.StartsWith("/ralsatia_zk/") && path.EndsWith("/main.zip"))
            {
                string pkg = path["/ralsatia_zk/".Length..^"/main.zip".Length].Trim('/');
                return _codes.Any(c => c["path"].Trim('/') == pkg) ? Zip() : NotFound();
            }
            return StaticPicture(path);
        }
    }

    // ---- activation codes ----

    private Reply GetPath(string code, string apino)
    {
        if (code.Length == 0) return Empty();
        var c = _codes.FirstOrDefault(c => c["code"] == code);
        if (c == null) return Error("激活码不存在");
        // apino 1: the client builds <server>/ralsatia_zk/<path>/main.zip; otherwise the path is the full URL.
        string p = apino == "1" ? c["path"] : _root + "/ralsatia_zk/" + c["path"];
        return Ok(new[] { new Dictionary<string, string> { ["path"] = p } });
    }

    private Reply GetSpaceSetting(string code)
    {
        if (code.Length == 0) return Empty();
        var c = _codes.FirstOrDefault(c => c["code"] == code);
        if (c == null) return Error("激活码不存在");
        return Ok(new Dictionary<string, string>
        {
            ["server_ip"] = _serverIp,
            ["server_port"] = _port,
            ["space_url"] = _root,
            ["project_no"] = c["project_no"],
            ["resolution_ratio_w"] = c["resolution_ratio_w"],
            ["resolution_ratio_h"] = c["resolution_ratio_h"],
        });
    }

    private Reply Zip()
    {
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (string file in Directory.EnumerateFiles(_packageDir, "*", SearchOption.AllDirectories).Order())
                zip.CreateEntryFromFile(file, Path.GetRelativePath(_packageDir, file).Replace('\\', '/'));
        }
        return new Reply(200, "application/zip", ms.ToArray());
    }

    // ---- welcoming speeches, time contents, camera pictures ----

    private string AddSpeech(string type, string title, string titleEn, string display) =>
        Add(_speeches, ref _nextSpeech, new() { ["type"] = type, ["title"] = title, ["title_en"] = titleEn, ["is_display"] = display });

    private string AddTime(string type, string title, string time, string index, string hold, string element) =>
        Add(_times, ref _nextTime, new()
        {
            ["type"] = type, ["title"] = title, ["time"] = time, ["time_index"] = index, ["hold_time"] = hold, ["element_id"] = element,
        });

    private string AddPicture(string type, string url) =>
        Add(_pictures, ref _nextPicture, new() { ["type"] = type, ["title"] = "照片" + _nextPicture, ["url"] = url });

    private static string Add(List<Dictionary<string, string>> list, ref int next, Dictionary<string, string> item)
    {
        string id = (next++).ToString();
        list.Add(new Dictionary<string, string> { ["id"] = id }.Concat(item).ToDictionary());
        return id;
    }

    private Reply Edit(List<Dictionary<string, string>> list, string id, NameValueCollection f, params string[] fields)
    {
        var item = list.FirstOrDefault(i => i["id"] == id);
        if (item == null) return Error("id不存在");
        foreach (string field in fields)
            if (f[field] != null) item[field] = f[field]!;
        return Done();
    }

    private Reply Delete(List<Dictionary<string, string>> list, string id) =>
        list.RemoveAll(i => i["id"] == id) > 0 ? Done() : Error("id不存在");

    private Reply SetDisplay(string id, string isReset, string type, string isDisplay)
    {
        var item = _speeches.FirstOrDefault(s => s["id"] == id);
        if (item == null) return Error("id不存在");
        if (isReset == "true")
        {
            string t = type.Length > 0 ? type : item["type"];
            foreach (var s in _speeches.Where(s => s["type"] == t)) s["is_display"] = "0";
        }
        item["is_display"] = isDisplay;
        return Done();
    }

    private Reply PicturePage(string type, string page, string pageSize)
    {
        var all = _pictures.Where(p => p["type"] == type).OrderByDescending(p => int.Parse(p["id"])).ToList();
        if (all.Count == 0) return Empty();
        int size = int.TryParse(pageSize, out int s) && s > 0 ? s : 6;
        int index = int.TryParse(page, out int n) && n > 0 ? n : 1;
        var list = all.Skip((index - 1) * size).Take(size)
            .Select(p => new Dictionary<string, string> { ["id"] = p["id"], ["title"] = p["title"], ["url"] = p["url"] });
        string pageSum = ((all.Count + size - 1) / size).ToString();
        return Ok(new Dictionary<string, object> { ["list"] = list.ToList(), ["page_sum"] = pageSum });
    }

    private Reply StaticPicture(string path)
    {
        string rel = path.TrimStart('/');
        if (rel.StartsWith("pictures/")) rel = rel["pictures/".Length..];
        if (rel.Length == 0) return NotFound();
        string full = Path.GetFullPath(Path.Combine(_picturesDir, rel));
        if (!full.StartsWith(_picturesDir + Path.DirectorySeparatorChar) || !File.Exists(full)) return NotFound();
        string type = Path.GetExtension(full).ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            _ => "application/octet-stream",
        };
        return new Reply(200, type, File.ReadAllBytes(full));
    }

    // ---- answers ----

    private static Reply Json(object value) =>
        new(200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(value, JsonOptions)));

    private static Reply List(IEnumerable<Dictionary<string, string>> items)
    {
        var list = items.ToList();
        return list.Count == 0 ? Empty() : Ok(list);
    }

    private static Reply Ok(object data) => Json(new Dictionary<string, object> { ["code"] = "0", ["msg"] = "ok", ["data"] = data });

    private static Reply Done(string? id = null) => Json(id == null
        ? new Dictionary<string, object> { ["code"] = "0", ["msg"] = "success" }
        : new Dictionary<string, object> { ["code"] = "0", ["msg"] = "success", ["data"] = new Dictionary<string, string> { ["id"] = id } });

    private static Reply Empty() => Json(new Dictionary<string, object> { ["code"] = "0", ["msg"] = "数据为空", ["data"] = Array.Empty<string>() });

    private static Reply Error(string msg) => Json(new Dictionary<string, string> { ["code"] = "error", ["msg"] = msg });

    private static Reply NotFound() => new(404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("not found"));
}
