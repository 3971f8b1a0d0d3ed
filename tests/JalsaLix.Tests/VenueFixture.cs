using System.Net;
using System.Net.Http.Json;
using JalsaLix.ApiContracts;
using Xunit;
using System.Net.Sockets;
using JalsaLix.Waiter.Shared.Services;

namespace JalsaLix.Tests;

/// <summary>
/// The venue service stand-in (stubs/VenueService), started once in this process through its own
/// entry point on a free 127.0.0.1 port with its own seed; every venue test talks to it through the
/// real <see cref="JalsaLixApi"/>. The host ends with the test process.
/// </summary>
public sealed class VenueFixture : IAsyncLifetime
{
    public string BaseUrl { get; private set; } = "";

    public async Task InitializeAsync()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUrl = $"http://127.0.0.1:{port}/apiv1http";
        var entry = typeof(VenueService.AuthOps).Assembly.EntryPoint!;
        var args = new[] { "--urls", $"http://127.0.0.1:{port}", "--SeedFile", Path.Combine(AppContext.BaseDirectory, "seed.json"), "--Logging:LogLevel:Default", "Warning" };
        new Thread(() => entry.Invoke(null, [args])) { IsBackground = true, Name = "venue stand-in" }.Start();
        var probe = new JalsaLixApi(new HttpClient());
        for (var i = 0; i < 100; i++)
        {
            if (await probe.GetHelloAtAsync(BaseUrl, default, TimeSpan.FromSeconds(1)) is not null) return;
            await Task.Delay(100);
        }
        throw new InvalidOperationException("The venue stand-in did not start at " + BaseUrl);
    }

    public Task DisposeAsync() => Task.CompletedTask;

    public const string ManagerPin = "1234", SupervisorPin = "2222", WaiterPin = "1111";

    /// <summary>
    /// Signs a person in the way the (still missing) sign-in page would: Login with a user name and
    /// password, or PinLogin; the token lands on the client as its sign-in would leave it.
    /// </summary>
    public async Task<JalsaLixApi> SignedInAsync(string? pin = null, string user = "manager", string password = "manager1")
    {
        var api = NewApi();
        using var http = new HttpClient();
        var reply = pin is null
            ? await http.PostAsJsonAsync(BaseUrl + "/Login", new LoginRequest_Api { Username = user, Password = password })
            : await http.PostAsJsonAsync(BaseUrl + "/PinLogin", new PinLoginRequest_Api { Pin = pin });
        var login = await reply.Content.ReadFromJsonAsync<LoginResponse_Api>(JalsaLixApi.JsonOptions);
        Assert.False(string.IsNullOrEmpty(login!.Token), "sign-in refused: " + login.Message);
        api.BearerToken = login.Token;
        api.UserId = login.UserId;
        return api;
    }

    /// <summary>Opens a new order for the signed-in person (clocking them in); its id.</summary>
    public static async Task<Guid> OpenOrderAsync(JalsaLixApi api)
    {
        var id = Guid.NewGuid();
        var res = await api.SendOrderOpAsync(id, new OrderOpCommand_Api
        {
            Op = OrderOpNames.OpenOrder, OpId = Guid.NewGuid(), OpenOrder = new OpenOrderArgs_Api { allow_clock_in = true },
        });
        Assert.False(res.Value!.IsError, res.Value.Message);
        return id;
    }

    /// <summary>A manager answers a remote approval request, as the Authorize page does.</summary>
    public async Task AnswerAsync(Guid requestId, bool approve)
        => Assert.True((await (await SignedInAsync()).AnswerAuthRequestAsync(requestId, approve)).Success);

    /// <summary>A client pointed at the stand-in, as SiteStore.Apply leaves it, not signed in.</summary>
    public JalsaLixApi NewApi()
    {
        var api = new JalsaLixApi(new HttpClient { Timeout = TimeSpan.FromSeconds(100) });
        api.UseBaseUrl(BaseUrl);
        return api;
    }
}

[CollectionDefinition(Name)]
public sealed class VenueCollection : ICollectionFixture<VenueFixture>
{
    public const string Name = "venue";
}
