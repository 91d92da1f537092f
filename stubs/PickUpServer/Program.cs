// Replacement of the PickUp web API for this machine: an in-memory ASP.NET Core minimal API, seeded at start
// from seed.json beside the program (or `--seed PATH`), listening on the loopback address given with `--urls`.
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
foreach (var url in urls.Split(';'))
{
    var host = new Uri(url).Host.Trim('[', ']');
    if (host != "localhost" && !(IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip)))
        throw new ArgumentException($"Not a loopback address: {url}");
}
builder.WebHost.UseUrls(urls);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

// Seed: every object {"dayOffset": n, "time": "hh:mm"} becomes a local ISO 8601 date relative to today.
var seedPath = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
var seed = Dates(JsonNode.Parse(File.ReadAllText(seedPath)))!;
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
var users = seed["users"].Deserialize<List<User>>(json)!;
var jobs = seed["assignments"].Deserialize<List<Assignment>>(json)!;
var transporters = seed["transporters"]!.AsArray();
foreach (var job in jobs) Own(job, job.Barcodes);

var tokens = new Dictionary<string, (string UserId, DateTime Expires)>();
const int TokenSeconds = 86400;
var gate = new SemaphoreSlim(1);

// One request at a time; the bearer token gives the user id, and every endpoint not marked Anon needs one.
app.Use(async (c, next) =>
{
    await gate.WaitAsync();
    try
    {
        var auth = c.Request.Headers.Authorization.ToString();
        if (auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && tokens.TryGetValue(auth[7..].Trim(), out var t) && t.Expires > DateTime.UtcNow)
            c.Items["uid"] = t.UserId;
        if (c.GetEndpoint() is Endpoint e && e.Metadata.GetMetadata<Anon>() == null && !c.Items.ContainsKey("uid"))
            c.Response.StatusCode = 401;
        else
            await next();
    }
    finally { gate.Release(); }
});

string Uid(HttpContext c) => (string)c.Items["uid"]!;
User? FindUser(string id) => users.FirstOrDefault(u => u.UserId == id);
Assignment? Mine(HttpContext c, string id) => jobs.FirstOrDefault(a => a.Id == id && a.UserId == Uid(c));
var anon = new Anon();

app.MapPost("/api/jwt", (Login login) =>
{
    var user = users.FirstOrDefault(u => u.Active && string.Equals(u.Username, login.Username?.Trim(), StringComparison.OrdinalIgnoreCase));
    if (user == null || user.Password != login.Password) return Results.Unauthorized();
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = (user.UserId, DateTime.UtcNow.AddSeconds(TokenSeconds));
    return Results.Ok(new { accessToken = token, expiresIn = TokenSeconds.ToString(), userId = user.UserId });
}).WithMetadata(anon);

app.MapGet("/api/Users/{id}", (string id) =>
    FindUser(id) is User u ? Results.Ok(new { u.UserId, u.FirstName, u.LastName, u.Phone, u.Email, u.Transporters }) : Results.NotFound());

app.MapPost("/api/Users", (User reg) =>
{
    if (string.IsNullOrWhiteSpace(reg.Username) || string.IsNullOrEmpty(reg.Password)) return Results.BadRequest();
    reg.Username = reg.Username.Trim();
    if (users.Any(u => string.Equals(u.Username, reg.Username, StringComparison.OrdinalIgnoreCase)))
        return Results.Text("E-post finnes fra før", "text/plain; charset=utf-8", statusCode: 400);
    reg.UserId = (users.Count + 1).ToString();
    reg.Email ??= reg.Username;
    reg.Active = true;
    reg.Transporters = new();
    users.Add(reg);
    return Results.Ok(new { userId = reg.UserId });
}).WithMetadata(anon);

app.MapPut("/api/Users", (HttpContext c, User changed) =>
{
    if (changed.UserId != Uid(c)) return Results.StatusCode(403);
    var u = FindUser(changed.UserId)!;
    (u.FirstName, u.LastName, u.Phone, u.Email) = (changed.FirstName, changed.LastName, changed.Phone, changed.Email);
    if (!string.IsNullOrEmpty(changed.Password)) u.Password = changed.Password;
    return Results.Ok();
});

app.MapGet("/api/Users/reset-password/{username}", (string username) =>
    users.Any(u => u.Active && string.Equals(u.Username, username.Trim(), StringComparison.OrdinalIgnoreCase)) ? Results.Ok() : Results.NotFound()
).WithMetadata(anon);

app.MapGet("/api/Users/visibility/{id}/false", (HttpContext c, string id) =>
{
    if (id != Uid(c)) return Results.StatusCode(403);
    FindUser(id)!.Active = false;
    foreach (var t in tokens.Where(t => t.Value.UserId == id).ToList()) tokens.Remove(t.Key);
    return Results.Ok();
});

// Called right after registration, before the new user has logged in.
app.MapPost("/api/UserTransporter", (LinkRequest req) =>
{
    var user = FindUser(req.UserId ?? "");
    if (user == null || !transporters.Any(t => (string?)t!["id"] == req.TransporterId)) return Results.NotFound();
    var link = user.Transporters.FirstOrDefault(l => l.TransporterId == req.TransporterId);
    if (link == null) user.Transporters.Add(link = new Link { TransporterId = req.TransporterId! });
    link.Status = req.StatusId;
    return Results.Ok();
}).WithMetadata(anon);

app.MapGet("/api/Transporters", () => Results.Json(transporters)).WithMetadata(anon);
app.MapGet("/api/products", () => Results.Json(seed["products"]));
app.MapGet("/api/BarcodeRules", () => Results.Json(seed["barcodeRules"]));
app.MapGet("/api/qa", () => Results.Json(seed["qa"]));

app.MapGet("/api/assignments/user", (HttpContext c, string type) =>
    Enum.TryParse<Status>(type, true, out var s) && Enum.IsDefined(s)
        ? Results.Ok(jobs.Where(a => a.UserId == Uid(c) && a.Status == (int)s).OrderBy(a => a.PlannedPickupDate))
        : Results.BadRequest());

app.MapGet("/api/assignments/exists/{id}", (HttpContext c, string id) => Results.Ok(Mine(c, id) != null));

app.MapGet("/api/assignments/store/{storeNo}", (HttpContext c, string storeNo) =>
    Results.Ok(jobs.Where(a => a.UserId == Uid(c) && a.Status != (int)Status.Collected && string.Equals(a.StoreNo, storeNo, StringComparison.OrdinalIgnoreCase))));

app.MapGet("/api/assignments/barcodes/{id}", (HttpContext c, string id) =>
    Mine(c, id) is Assignment a ? Results.Ok(a.Barcodes) : Results.NotFound());

// Stores the job's new scans, turns its bags without barcode into SUK entries, marks it collected
// and answers with every barcode the job now has.
app.MapPost("/api/Assignments/complete", (HttpContext c, Assignment sent) =>
{
    if (Mine(c, sent.Id) is not Assignment job) return Results.NotFound();
    var now = DateTime.Now;
    var added = (sent.Barcodes ?? new()).Where(b => !string.IsNullOrWhiteSpace(b.BarCode)
        && !job.Barcodes.Any(x => x.LocalId == b.LocalId || x.BarCode?.Trim() == b.BarCode.Trim())).ToList();
    var suk = job.Barcodes.Count(b => b.ScanType == "SUK");
    for (var i = 1; i <= sent.NumberOfBagsWithoutBarcode; i++)
        added.Add(new Barcode { LocalId = Guid.NewGuid(), BarCode = $"SUK{job.Id}-{suk + i}", ScanType = "SUK", TimeStampScanned = now.ToString("s") });
    Own(job, added);
    job.Barcodes.AddRange(added);
    job.Comment = sent.Comment ?? job.Comment;
    job.NumberOfBinsScanned = job.Barcodes.Count;
    job.NumberOfBagsWithoutBarcode = 0;
    job.Status = (int)Status.Collected;
    job.PickupDate = now;
    return Results.Ok(job.Barcodes);
});

app.Run();

static void Own(Assignment job, List<Barcode> barcodes)
{
    foreach (var b in barcodes)
    {
        if (b.LocalId == Guid.Empty) b.LocalId = Guid.NewGuid();
        b.AssignmentId = job.Id;
        b.SentToServerStatus = 2;
        b.StoreName ??= job.StoreName;
    }
}

static JsonNode? Dates(JsonNode? node)
{
    if (node is JsonObject o)
    {
        if (o["dayOffset"] is JsonNode d)
            return DateTime.Today.AddDays((double)d).Add(TimeSpan.Parse((string?)o["time"] ?? "0:00")).ToString("s");
        foreach (var (key, child) in o.ToList())
            if (Dates(child) is var r && r != child) o[key] = r;
    }
    else if (node is JsonArray a)
        for (var i = 0; i < a.Count; i++)
            if (Dates(a[i]) is var r && r != a[i]) a[i] = r;
    return node;
}

enum Status { Assigned = 1, Collected = 2, Open = 3 }
record Anon;
record Login(string? Username, string? Password);
record LinkRequest(string? UserId, string? TransporterId, int StatusId);
class Link { public string TransporterId { get; set; } = ""; public int Status { get; set; } }
class User
{
    public string UserId { get; set; } = "";
    public string? Username { get; set; }
    public string? Password { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? PreferredLanguage { get; set; }
    public int UserType { get; set; }
    public bool Active { get; set; } = true;
    public List<Link> Transporters { get; set; } = new();
}
class Barcode
{
    public Guid LocalId { get; set; }
    public string? AssignmentId { get; set; }
    public string? StoreName { get; set; }
    public string? BarCode { get; set; }
    public string? ScanType { get; set; }
    public string? TimeStampScanned { get; set; }
    public int SentToServerStatus { get; set; }
}
class Assignment
{
    public string Id { get; set; } = "";
    public string? UserId { get; set; }
    public int Status { get; set; }
    public DateTime OrderDate { get; set; }
    public DateTime? PlannedPickupDate { get; set; }
    public DateTime? PickupDate { get; set; }
    public string? StoreName { get; set; }
    public string? StoreNo { get; set; }
    public string? Address { get; set; }
    public string? PostalNo { get; set; }
    public string? PostalAddress { get; set; }
    public int NumberOfBins { get; set; }
    public int NumberOfBinsScanned { get; set; }
    public int NumberOfBagsWithoutBarcode { get; set; }
    public string? Comment { get; set; }
    public string? OrderInfo { get; set; }
    public string? Contact { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public List<Barcode> Barcodes { get; set; } = new();
}
