// Stand-in for the venue POS service (the "site service" on the venue's PC) that the JalsaLix
// client talks to through JalsaLixApi: http://127.0.0.1:3928/apiv1http by default. It keeps
// everything in memory, starts from seed.json and changes only through its own calls.
//
// The wire, as the client sends it:
//   GET  {base}/Hello              -> Hello_Api, no sign-in
//   POST {base}/{operation}        -> JSON body = the request, JSON reply = the declared result
//                                     (PagedResult_Api<T>, EntityResult_Api<T> or the response DTO)
//   POST {base}/order-op           -> order ops
//   GET  {base}/report-jobs/{id}   -> a report job's state
//   Authorization: Bearer <token>; 401 signed out, 403 not allowed, 404 unknown operation,
//   409 conflict or not ready, 400 a request it cannot use.
//
// Settings (appsettings.json, environment or command line, e.g. --urls http://127.0.0.1:4000
// --PathBase /x --SeedFile other.json): Urls (default http://127.0.0.1:3928), PathBase (default
// /apiv1http), SeedFile (default seed.json beside the program).
using System.Text.Json;
using JalsaLix.ApiContracts;
using VenueService;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:3928");
var pathBase = "/" + (builder.Configuration["PathBase"] ?? "/apiv1http").Trim('/');
var seedFile = builder.Configuration["SeedFile"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");

var store = VenueStore.Load(seedFile);
store.DirectoryKey = builder.Configuration["DirectoryKey"] ?? "jalsalix-local-directory-key";
store.DirectorySiteId = builder.Configuration["DirectorySiteId"] ?? "d1e3fa8c4590830c311a1e03c8c5a39c";
var ops = new OpRegistry();
AuthOps.Map(ops);
EntityOps.Map(ops);
SettingsOps.Map(ops);
SupportOps.Map(ops);
ApprovalOps.Map(ops);
OrderOps.Map(ops);
OrderListOps.Map(ops);
KdsOps.Map(ops);
CustomerOps.Map(ops);
StockOps.Map(ops);
FloorOps.Map(ops);
PosMenuOps.Map(ops);
CashOps.Map(ops);
StaffCashOps.Map(ops);
DayOps.Map(ops);
ReportOps.Map(ops);
PrintOps.Map(ops);

var app = builder.Build();
var api = app.MapGroup(pathBase);

api.MapGet("/Hello", () => Results.Json(AuthOps.Hello(store), Wire.Json));

// A report job belongs to the sign-in that asked for it (see ReportOps.Poll).
api.MapGet("/report-jobs/{id}", (string id, HttpContext http) =>
{
    lock (store.Gate)
    {
        var caller = store.CallerOf(TokenOf(http), out var expired) ?? store.DirectoryCaller(TokenOf(http), http);
        return Send(caller is null ? Reply.Refuse(401, expired ? "The sign-in has expired: sign in again." : "Sign in first.") : ReportOps.Poll(store, caller, id));
    }
});

api.MapPost("/{op}", async (string op, HttpContext http) =>
{
    using var reader = new StreamReader(http.Request.Body);
    var body = await reader.ReadToEndAsync();
    return Send(Dispatch(op, body, http));
});

app.Logger.LogInformation("Venue service stand-in for {Company} on {Base} ({Count} operations)",
    store.Venue.company_name, pathBase, ops.All.Count);
app.Run();

Reply Dispatch(string name, string body, HttpContext http)
{
    if (!ops.TryGet(name, out var op)) return Reply.Refuse(404, $"Unknown operation {name}.");
    lock (store.Gate)
    {
        // A token is read even where none is needed: a PIN sign-in at a till belongs to that till.
        var caller = store.CallerOf(TokenOf(http), out var expired) ?? store.DirectoryCaller(TokenOf(http), http);
        if (!op.Rights.Contains(Rights.Open))
        {
            if (caller is null) return Reply.Refuse(401, expired ? "The sign-in has expired: sign in again." : "Sign in first.");
            if (op.Rights.FirstOrDefault(r => !store.Granted(caller, r)) is { } missing)
                return Reply.Refuse(403, $"Not allowed: this needs the right \"{store.Permissions.FirstOrDefault(p => p.key == missing)?.label ?? missing}\".");
        }
        try { return op.Run(new OpCall(store, caller, body, http)); }
        catch (JsonException ex) { return Reply.Refuse(400, "The request could not be read: " + ex.Message); }
    }
}

static string? TokenOf(HttpContext http)
{
    var header = http.Request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
}

static IResult Send(Reply reply) => Results.Json(reply.Body, Wire.Json, statusCode: reply.Status);
