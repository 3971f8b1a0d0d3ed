/*
 * Tests of the desktop till app's own work on the PC, run against the shared venue fixture. Much
 * of the app keeps its state in statics: the screen identity in TillScreen, the start flags in
 * MauiProgram and TillKiosk, and the home folder, which is read once per process. Screen and Mode
 * set these by reflection, and Dispose returns them to a plain web launch while removing the
 * collected folders and mutexes. Tests that need a real process exit start a child: HostAsync runs
 * the separately built host, and the kiosk test reruns this assembly, where FailingPage takes
 * over.
 */
using System.Diagnostics;
using System.IO.Pipes;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using JalsaLix.ApiContracts;
using JalsaLix.Waiter.App;
using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Web.WebView2.Core;
using Velopack;
using Xunit;

namespace JalsaLix.Tests;

/// <summary>
/// 001's own jobs on the PC (001-app.md §4): the start mode, screen roles and their copies, the
/// shutdown pipe and the restart after an update, the log shipper, the self-update feed, the
/// settings kept in files, the web view's keys and recovery, and the DEMO window.
/// </summary>
[Collection(VenueCollection.Name)]
public sealed class AppPlatformTests(VenueFixture venue) : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so every test gets its own scratch
    /// folder, removed in Dispose.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("jalsalix-app-").FullName;
    /// <summary>
    /// Folders made by Screen and Paired, deleted in Dispose together with _dir.
    /// </summary>
    private readonly List<string> _made = [];
    /// <summary>
    /// Mutexes that make a screen look as if another copy runs; released first in Dispose so none
    /// outlives its test.
    /// </summary>
    private readonly List<Mutex> _running = [];

    /// <summary>TillHost.Home is read once per process: whichever test touches it first, it is a scratch folder.</summary>
    [ModuleInitializer]
    internal static void ScratchHome()
    {
        // A home already in the environment is kept: the children started by HostAsync and the
        // kiosk test receive their home through this variable and must use the folder the parent
        // chose.
        if (Environment.GetEnvironmentVariable(TillHost.HomeVariable) is { Length: > 0 }) return;
        var home = Directory.CreateTempSubdirectory("jalsalix-home-").FullName;
        Environment.SetEnvironmentVariable(TillHost.HomeVariable, home);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(home, recursive: true);
    }

    public void Dispose()
    {
        // Order matters: release the mutexes, reset the screen and the start flags so the next
        // test begins as a plain web launch, then delete every folder that still exists.
        _running.ForEach(m => m.Dispose());
        Screen(null);
        Mode();
        foreach (var dir in _made.Append(_dir).Where(Directory.Exists)) Directory.Delete(dir, recursive: true);
    }

    /// <summary>This process as a copy started with <paramref name="args"/>; null: the plain copy again.</summary>
    private void Screen(string? args)
    {
        if (args is null)
        {
            // The properties cannot be set from outside, so reflection writes the plain copy's
            // values back: no name, role or kind, and number 1.
            foreach (var (name, value) in new (string, object?)[] { ("Name", null), ("Role", null), ("Kind", null), ("Number", 1) })
                typeof(TillScreen).GetProperty(name)!.SetValue(null, value);
            return;
        }
        // Init takes a whole command line with the program name first, so a dummy name is put in
        // front and the text split on spaces.
        TillScreen.Init(("app " + args).Split(' '));
        // The copy's own folder under the home is recorded so Dispose deletes it.
        _made.Add(TillHost.Folder);
    }

    /// <summary>This process as a copy that started as a till or a tablet, and as a kiosk; none: a web launch again.</summary>
    private static void Mode(bool till = false, bool tablet = false, bool kiosk = false)
    {
        // Flips the static start flags by reflection; all false is a web launch.
        typeof(MauiProgram).GetProperty(nameof(MauiProgram.TillMode))!.SetValue(null, till);
        typeof(MauiProgram).GetProperty(nameof(MauiProgram.TabletMode))!.SetValue(null, tablet);
        typeof(TillKiosk).GetProperty(nameof(TillKiosk.On))!.SetValue(null, kiosk);
    }

    private void Paired(string folder)
    {
        _made.Add(Directory.CreateDirectory(folder).FullName);
        // A pairing file with a fresh CrId and a title is what marks a folder as paired.
        File.WriteAllText(Path.Combine(folder, TillHost.PairingFile), $$"""{"CrId":"{{Guid.NewGuid()}}","Title":"Till 1"}""");
    }

    /// <summary>Another copy of that screen runs: its single-copy mutex exists.</summary>
    private void Running(string screen) => _running.Add(new Mutex(false, TillScreen.MutexNameOf(screen)));

    /// <summary>
    /// Reads till.log in the current copy's folder, or nothing if absent; tests take its length
    /// first and inspect only what was written afterwards.
    /// </summary>
    private static string TillLog => Path.Combine(TillHost.Folder, "till.log") is var log && File.Exists(log) ? File.ReadAllText(log) : "";

    /// <summary>
    /// A flag always wins: --choose over --till gives Ask, and --WEB counts despite its case.
    /// Without a flag a saved Web choice yields to a pairing only when JALSALIX_TILL is 1, not yes;
    /// a saved BackOffice with a pairing starts the till, and nothing saved without a pairing
    /// starts the web.
    /// </summary>
    [Theory]
    [InlineData("--choose --till", "Till", true, "1", StartMode.Ask)]
    [InlineData("--WEB", "Till", true, "1", StartMode.Web)]
    [InlineData("--till", "Web", false, null, StartMode.Till)]
    [InlineData("", "Web", true, "1", StartMode.Till)]
    [InlineData("", "Web", true, "yes", StartMode.Web)]
    [InlineData("", "BackOffice", true, null, StartMode.Till)]
    [InlineData("", null, false, null, StartMode.Web)]
    public void Start_mode_is_the_flag_then_the_saved_choice_then_an_older_pairing(string flags, string? saved, bool paired, string? tillVariable, StartMode mode)
    {
        if (saved is not null) File.WriteAllText(Path.Combine(_dir, "start.json"), $$"""{"Mode":"{{saved}}"}""");
        if (paired) Paired(_dir);
        // The variable is process-wide, so the old value is put back in finally for the other
        // tests.
        var was = Environment.GetEnvironmentVariable("JALSALIX_TILL");
        Environment.SetEnvironmentVariable("JALSALIX_TILL", tillVariable);
        try { Assert.Equal(mode, AppStartMode.Resolve(("app " + flags).Split(' '), _dir)); }
        finally { Environment.SetEnvironmentVariable("JALSALIX_TILL", was); }
    }

    /// <summary>
    /// The name is lower-cased, both the space and the equals form are read, and the first --screen
    /// wins; role follows the name, ods giving Ods.
    /// </summary>
    [Theory]
    [InlineData("--screen KDS2", "kds2", TillRole.Kds)]
    [InlineData("--screen=backoffice", "backoffice", TillRole.BackOffice)]
    [InlineData("--screen ods --screen pos", "ods", TillRole.Ods)]
    public void Screen_name_is_read_off_the_command_line_and_gives_the_copy_its_own_mutex_and_folder(string args, string name, TillRole role)
    {
        Screen(args);
        Assert.Equal((name, role), (TillScreen.Name, TillScreen.Role));
        Assert.Equal(@"Local\JalsaLix.Till." + name, TillScreen.MutexName);
        Assert.Equal(Path.Combine(TillHost.Home, name), TillHost.Folder);
    }

    [Theory]
    [InlineData("--screen nope", "nope")]
    [InlineData("--screen=pos1", "pos1")]
    [InlineData("--screen", "")]
    public async Task A_wrong_screen_name_is_told_and_the_copy_exits_with_3(string args, string shown)
    {
        // HostAsync runs the app as its own process; it must exit with 3 and quote the name, empty
        // when --screen has no value.
        var (code, error) = await HostAsync(args.Split(' '));
        Assert.Equal(3, code);
        Assert.Contains($"\"{shown}\" is not a screen of this PC.", error);
    }

    [Fact]
    public async Task A_second_copy_of_a_screen_gives_way_to_the_running_one()
    {
        // The mutex held here makes kds2 look already running; the new copy exits with 0 and its
        // error output names that copy's log in the child's home, _dir.
        Running("kds2");
        var (code, error) = await HostAsync("--screen=KDS2");
        Assert.Equal(0, code);
        Assert.Contains(Path.Combine(_dir, "kds2", "till.log"), error);
    }

    [Fact]
    public async Task Add_a_screen_starts_the_next_number_neither_paired_nor_running()
    {
        // This is POS 1; pos2 is paired and pos3 runs, so the next free number is 4.
        Screen("--screen pos");
        Paired(TillScreen.FolderOf("pos2"));
        Running("pos3");
        Assert.Equal((true, "JalsaLix Till POS 4 opened in its own window: pair it there."), await new WindowsTillCopies().AddAsync());
        Assert.Contains("Add another screen: JalsaLix Till POS 4 started", TillLog);
    }

    [Fact]
    public async Task Add_a_screen_is_refused_to_other_kinds_and_past_nine()
    {
        // An order display copy may not add screens; a KDS copy counts as the first, so kds2 to
        // kds9 already make nine.
        Screen("--screen ods");
        Assert.Equal((false, "Only a POS or KDS copy can add another screen."), await new WindowsTillCopies().AddAsync());
        Screen("--screen kds");
        for (var n = 2; n <= 9; n++) Paired(TillScreen.FolderOf("kds" + n));
        Assert.Equal((false, "This PC already has nine KDS screens."), await new WindowsTillCopies().AddAsync());
    }

    [Fact]
    public async Task A_connection_to_a_copys_shutdown_pipe_closes_it()
    {
        var closed = new TaskCompletionSource();
        // The callback completes the task source, which the test awaits after connecting.
        TillPipes.StartShutdownServer(() => { closed.TrySetResult(); return Task.CompletedTask; });
        // What an updating sibling does: connect to the copy's pipe (here a socket). Only this process's
        // own: a copy running on this machine must not be closed.
        var mine = Directory.EnumerateFiles("/proc/self/fd").Select(fd => new FileInfo(fd).LinkTarget ?? "").Where(t => t.StartsWith("socket:[")).Select(t => t[8..^1]);
        string? own = null;
        // Polls up to 50 times, 100 ms apart, for the server's socket in /proc/net/unix, where the
        // inode is the seventh column and the path the eighth, keeping only a JalsaLix.Till pipe
        // whose inode belongs to this process.
        for (var i = 0; i < 50 && own is null; i++, await Task.Delay(100))
            own = File.ReadLines("/proc/net/unix").Select(l => l.Split(' ', 8, StringSplitOptions.RemoveEmptyEntries))
                .FirstOrDefault(c => c.Length == 8 && c[7].Contains("CoreFxPipe_JalsaLix.Till [-] {") && mine.Contains(c[6]))?[7];
        // On Unix .NET names a pipe's socket file CoreFxPipe_ plus the pipe name, so stripping
        // that prefix gives the name the client connects by; connecting alone is the request,
        // nothing is written.
        using (var pipe = new NamedPipeClientStream(".", Path.GetFileName(own!)["CoreFxPipe_".Length..], PipeDirection.Out))
            await pipe.ConnectAsync(2000);
        // If the copy does not close within five seconds the wait throws and the test fails.
        await closed.Task.WaitAsync(TimeSpan.FromSeconds(5));
    }

    /// <summary>
    /// Rows: written by this copy now, handled at once and removed; by pos one minute ago, left for
    /// it; by pos three minutes ago, past the two-minute wait and handled; eleven minutes old,
    /// dropped with nothing started.
    /// </summary>
    [Theory]
    [InlineData("-", 0, false, 1)]
    [InlineData("pos", 1, true, 0)]
    [InlineData("pos", 3, false, 1)]
    [InlineData("-", 11, false, 0)]
    public void After_an_update_the_copies_closed_for_it_start_again_from_relaunch_json(string by, int minutesAgo, bool left, int started)
    {
        // Another copy's file waits two minutes for it; a file older than ten is dropped.
        Running("kds2");
        // The relaunch file sits in the shared home, not in a copy's folder.
        var file = Path.Combine(TillHost.Home, "relaunch.json");
        File.WriteAllText(file, JsonSerializer.Serialize(new { utc = DateTime.UtcNow.AddMinutes(-minutesAgo), by, args = new[] { "-", "--screen kds2", "--screen KDS3", "--till" } }));
        var before = TillLog.Length;
        TillPipes.RelaunchSiblings();
        Assert.Equal(left, File.Exists(file));
        // Not this copy ("-"), not one running, not an entry that names no screen.
        Assert.Equal(Enumerable.Repeat("Restarted JalsaLix Till KDS 3 after the update", started),
            TillLog[before..].Split('\n').Where(l => l.Contains("Restarted")).Select(l => l[20..]));
        // The home is shared by the whole process, so a file left for another copy is removed
        // here.
        if (left) File.Delete(file);
    }

    [Fact]
    public void Log_shipper_hands_out_whole_lines_and_goes_on_from_where_the_service_took_them()
    {
        // thr has no line end yet, so only the first two lines, 8 bytes, are handed out.
        var log = Path.Combine(_dir, "till.log");
        File.WriteAllText(log, "one\ntwo\nthr");
        var shipper = new TillLogShipper(_dir);
        Assert.Equal("one\ntwo\n", shipper.Take(viaRelay: false));
        // Behind stays true while a taken chunk has no answer.
        Assert.True(shipper.Behind);
        // A kept chunk moves the saved offset to 8 in log-shipped.json.
        shipper.Answered(true);
        Assert.Equal(8, Shipped());

        // After a restart: a line still being written waits; a lost answer sends the chunk again.
        shipper = new TillLogShipper(_dir);
        Assert.Null(shipper.Take(false));
        File.AppendAllText(log, "ee\n");
        Assert.Equal("three\n", shipper.Take(false));
        // Lost leaves the offset alone, so the next Take repeats the same chunk.
        shipper.Lost();
        Assert.Equal("three\n", shipper.Take(false));

        var before = TillLog.Length;
        // A refusal stops shipping for good: Take gives null, the offset stays at 8 and the till's
        // log says why.
        shipper.Answered(false);
        Assert.Null(shipper.Take(false));
        Assert.Equal(8, Shipped());
        Assert.Contains("The service does not keep this till's log", TillLog[before..]);
    }

    [Fact]
    public void Log_shipper_sends_smaller_chunks_over_the_relay_and_at_first_only_the_last_256_KiB()
    {
        // 3 000 lines of 100 bytes; the last 256 KiB begin inside line 378.
        var log = Path.Combine(_dir, "till.log");
        var text = string.Concat(Enumerable.Range(0, 3000).Select(i => $"{i:D6}".PadRight(99, '.') + "\n"));
        File.WriteAllText(log, text);
        var shipper = new TillLogShipper(_dir);
        // Over the relay a chunk is 163 whole lines, 16300 bytes; unanswered, the next direct Take
        // starts at 37900 again and hands out 327 lines, 32700 bytes.
        Assert.Equal(text.Substring(37900, 16300), shipper.Take(viaRelay: true));
        Assert.Equal(text.Substring(37900, 32700), shipper.Take(viaRelay: false));
        shipper.Answered(true);
        // The answer moves the offset to 37900 + 32700 = 70600.
        Assert.Equal(70600, Shipped());
        // A new, shorter log at the same path is read from its start.
        File.Delete(log);
        // The new file is shorter than the saved offset, so reading starts at 0.
        File.WriteAllText(log, text[..1000]);
        Assert.Equal(text[..1000], shipper.Take(false));
    }

    /// <summary>
    /// Reads the saved offset the shipper keeps beside the log.
    /// </summary>
    private long Shipped() => JsonDocument.Parse(File.ReadAllText(Path.Combine(_dir, "log-shipped.json"))).RootElement.GetProperty("Offset").GetInt64();

    [Fact]
    public async Task Update_feed_asks_the_venue_service_and_stays_put_while_it_has_no_till_package()
    {
        // Signed in, this till at 9.0.0 and not via the internet: the feed is empty and the log
        // tells why.
        var source = new ServiceUpdateSource(await venue.SignedInAsync(), () => "9.0.0", () => false);
        var before = TillLog.Length;
        Assert.Empty((await source.GetReleaseFeed(null!, TillUpdater.PackageId, "win")).Assets);
        Assert.Contains("The service runs 10.0.0; its till package is not ready: This venue service holds no till package.", TillLog[before..]);
        // Without a package the download throws an IOException instead of writing a file.
        var missing = await Assert.ThrowsAsync<IOException>(() =>
            source.DownloadReleaseEntry(null!, new VelopackAsset { FileName = "JalsaLix.Till-10.0.0-full.nupkg", Size = 10 }, Path.Combine(_dir, "pkg"), null));
        Assert.Contains("There is no till package", missing.Message);
    }

    [Fact]
    public async Task Update_download_waits_for_the_venue_network_and_a_refused_check_names_the_refusal()
    {
        // An api not signed in, reached via the internet: the download throws and leaves no file,
        // and the feed check logs the 401 refusal.
        var source = new ServiceUpdateSource(venue.NewApi(), () => "9.0.0", viaInternet: () => true);
        var file = Path.Combine(_dir, "pkg");
        await Assert.ThrowsAsync<IOException>(() => source.DownloadReleaseEntry(null!, new VelopackAsset { FileName = "x.nupkg", Size = 10 }, file, null));
        Assert.False(File.Exists(file));
        var before = TillLog.Length;
        Assert.Empty((await source.GetReleaseFeed(null!, TillUpdater.PackageId, "win")).Assets);
        Assert.Contains("The service refuses this till's update check (401)", TillLog[before..]);
    }

    /// <summary>
    /// The till runs 10.0.0: a newer package is always offered; an older one only when the
    /// service's follow_rollback and the till's own setting are both true; an unreadable version
    /// never.
    /// </summary>
    [Theory]
    [InlineData("10.1.0", false, false, true)]
    [InlineData("9.9.0", false, true, false)]
    [InlineData("9.9.0", true, false, false)]
    [InlineData("9.9.0", true, true, true)]
    [InlineData("ten", false, true, false)]
    public async Task Update_feed_offers_an_older_package_only_when_both_sides_follow_the_rollback(string version, bool serviceGoesBack, bool follows, bool offered)
    {
        var api = new JalsaLixApi(new HttpClient(new ServiceAnswer(new TillUpdateResponse_Api
        {
            service_version = version, follow_rollback = serviceGoesBack, ready = true, file_name = "JalsaLix.Till-full.nupkg", sha256 = "ab12cd", size = 3 << 20,
        })));
        // Any base URL does, as the handler gives the same answer to every request.
        api.UseBaseUrl("http://venue.test/apiv1http");
        var feed = await new ServiceUpdateSource(api, () => "10.0.0", () => false, () => follows).GetReleaseFeed(null!, TillUpdater.PackageId, "win");
        Assert.Equal(offered, feed.Assets.Length == 1);
        if (offered)
            Assert.Equal((TillUpdater.PackageId, version, "AB12CD", 3L << 20), (feed.Assets[0].PackageId, feed.Assets[0].Version.ToString(), feed.Assets[0].SHA256, feed.Assets[0].Size));
    }

    /// <summary>A venue service that holds a till package (the stand-in holds none).</summary>
    private sealed class ServiceAnswer(TillUpdateResponse_Api answer) : HttpMessageHandler
    {
        /// <summary>
        /// Answers any request with the given body, serialized with the api's JSON options.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
            => Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = JsonContent.Create(answer, options: JalsaLixApi.JsonOptions) });
    }

    [Fact]
    public void Preferences_cleanup_finds_the_old_menu_caches_and_empty_values_and_nothing_else()
    {
        // A missing file has no stale keys.
        var file = Path.Combine(_dir, "preferences.dat");
        Assert.Empty(PreferencesCleanup.StaleKeys(file));
        File.WriteAllText(file, """
            {"": {"waiter.posmenu.cache.u1.b2": "xxxx", "waiter.menu.cache": "xx", "waiter.posnavmenu.cache.b2": "x",
                  "waiter.posnavmenu.cachex": "kept", "waiter.session": "kept", "blank": ""},
             "other": {"waiter.menu.cache": "kept"}}
            """);
        // Only the "" section counts: prefixed menu caches, the exact waiter.menu.cache key and
        // empty values are stale, each with its value's length, in file order;
        // waiter.posnavmenu.cachex and the other section stay.
        Assert.Equal([("waiter.posmenu.cache.u1.b2", 4), ("waiter.menu.cache", 2), ("waiter.posnavmenu.cache.b2", 1), ("blank", 0)],
            PreferencesCleanup.StaleKeys(file));
    }

    [Fact]
    public void A_roles_settings_are_kept_in_its_own_folder_across_a_restart()
    {
        // A site chosen in the pos folder is read back by a new store there, but a kds folder has
        // its own settings and none selected.
        var site = new Site { Id = "local", Name = "Harbour Grill", ReportsBaseUrl = venue.BaseUrl };
        var sites = new SiteStore(new FolderStorage(Path.Combine(_dir, "pos")));
        sites.Import([site]);
        sites.Apply(site, venue.NewApi());
        Assert.Equal("Harbour Grill", new SiteStore(new FolderStorage(Path.Combine(_dir, "pos"))).GetSelected()?.Name);
        Assert.Null(new SiteStore(new FolderStorage(Path.Combine(_dir, "kds"))).GetSelected());
    }

    [Fact]
    public void Folder_storage_forgets_an_emptied_value_and_starts_afresh_from_an_unreadable_file()
    {
        // Setting a value to empty removes it, so a new storage reads null for a.
        var storage = new FolderStorage(_dir);
        storage.SetString("a", "1");
        storage.SetString("b", "2");
        storage.SetString("a", "");
        Assert.Equal((null, "2"), (new FolderStorage(_dir).GetString("a"), new FolderStorage(_dir).GetString("b")));

        // An unreadable settings.json is treated as empty, and the next write replaces it.
        File.WriteAllText(Path.Combine(_dir, "settings.json"), "{ not json");
        storage = new FolderStorage(_dir);
        Assert.Null(storage.GetString("b"));
        storage.SetString("c", "3");
        Assert.Equal("3", new FolderStorage(_dir).GetString("c"));
    }

    /// <summary>
    /// The title is built from CrNr and SiteName, a blank site name is left out and the secret
    /// never shows; a file without CrId or not JSON gives UnreadableTitle, yet the device still
    /// starts as a till.
    /// </summary>
    [Theory]
    [InlineData("""{"CrId":"00000000-0000-0000-0027-000000000002","CrNr":3,"SiteName":"Terrace","SecretProtected":"AQAA"}""", "Tablet #3 · Terrace")]
    [InlineData("""{"CrId":"00000000-0000-0000-0027-000000000002","CrNr":3,"SiteName":" "}""", "Tablet #3")]
    [InlineData("""{"CrNr":3}""", WindowsTabletStore.UnreadableTitle)]
    [InlineData("{ not json", WindowsTabletStore.UnreadableTitle)]
    public void A_saved_tablet_pairing_is_named_without_its_secret_and_an_unreadable_one_still_starts_the_device(string file, string title)
    {
        File.WriteAllText(Path.Combine(_dir, WindowsTabletStore.FileName), file);
        Assert.Equal((title, StartMode.Till), (TillHost.DevicePairingIn(_dir), AppStartMode.Resolve(["app"], _dir)));
    }

    [Theory]
    [InlineData(true, null, false)]
    [InlineData(true, "1", true)]
    [InlineData(false, null, true)]
    public async Task Browser_keys_are_off_on_a_till_unless_it_runs_windowed(bool till, string? windowed, bool keys)
    {
        // On a till the browser's keys are off unless JALSALIX_TILL_WINDOWED is 1; a web launch
        // keeps them.
        Mode(till);
        Environment.SetEnvironmentVariable("JALSALIX_TILL_WINDOWED", windowed);
        try
        {
            await using var page = await TillPage.OpenAsync();
            Assert.Equal(keys, page.Core.Settings.AreBrowserAcceleratorKeysEnabled);
        }
        finally { Environment.SetEnvironmentVariable("JALSALIX_TILL_WINDOWED", null); }
    }

    /// <summary>
    /// In kiosk mode the first three render failures each reload the page and a fourth within five
    /// minutes ends with 5; a browser process failure ends at once without a reload. Outside kiosk
    /// mode nothing reloads and the run reaches FailingPage's own exit 0.
    /// </summary>
    [Theory]
    [InlineData("kiosk RenderProcessExited RenderProcessUnresponsive FrameRenderProcessExited RenderProcessExited", 5, 3)]
    [InlineData("kiosk BrowserProcessExited", 5, 0)]
    [InlineData("- BrowserProcessExited", 0, 0)]
    public async Task A_kiosk_till_reloads_a_failed_page_three_times_in_five_minutes_then_ends_with_5(string failures, int code, int reloads)
    {
        // The till ends its own process: the page fails in a run of this assembly on its own (see FailingPage).
        var start = new ProcessStartInfo("dotnet") { ArgumentList = { "exec", typeof(AppPlatformTests).Assembly.Location },
            Environment = { [TillHost.HomeVariable] = _dir, [FailuresVariable] = failures } };
        var (exit, output) = await Run(start, output: true);
        // Each reload the child was told of is one reloaded line on its output.
        Assert.Equal((code, reloads), (exit, output.Split('\n').Count(l => l == "reloaded")));
        var log = File.ReadAllText(Path.Combine(_dir, "till.log"));
        // The log records the first failure's kind with the reason and exit code that Fail passes.
        Assert.Contains("Web view: " + failures.Split(' ')[1] + " (Unexpected, exit code 1)", log);
        Assert.Equal(code == 5, log.Contains("Kiosk: the web view cannot recover"));
    }

    private const string FailuresVariable = "JALSALIX_TEST_PAGE_FAILURES";

    /// <summary>
    /// The run of this assembly on its own that A_kiosk_till_reloads... starts: the till's page fails as the variable lists
    /// ("kiosk" or "-", then the kinds), and each reload it is told is printed. On a thread of its own, as the page's work
    /// runs this module's code on other threads and the module is ready only once this returns.
    /// </summary>
    [ModuleInitializer]
    internal static void FailingPage()
    {
        // Only in the child run; in a normal test run this initializer does nothing.
        if (Environment.GetEnvironmentVariable(FailuresVariable) is not { } failures) return;
        new Thread(() =>
        {
            var kinds = failures.Split(' ');
            Mode(till: true, kiosk: kinds[0] == "kiosk");
            var page = TillPage.OpenAsync().GetAwaiter().GetResult();
            foreach (var kind in kinds.Skip(1))
                if (page.Fail(Enum.Parse<CoreWebView2ProcessFailedKind>(kind))) Console.WriteLine("reloaded");
            // Reached only if the till did not end the process first, so exit code 0 means it
            // never gave up.
            Environment.Exit(0);
        }).Start();
    }

    [Fact]
    public async Task The_first_finished_page_load_cleans_the_preferences_once_and_not_for_a_role()
    {
        // Three finished loads make one cleanup line in the till's log.
        Mode(till: true);
        await using (var page = await TillPage.OpenAsync())
            for (var i = 0; i < 3; i++) await page.LoadedAsync();
        // Here MAUI has no preferences to clean: the cleanup says so in the till's log.
        Assert.Single(TillLog.Split('\n'), l => l.Contains("Preferences cleanup:"));

        // After Screen the log read is the pos copy's own, and a role copy runs no cleanup.
        Screen("--screen pos");
        await using (var page = await TillPage.OpenAsync()) await page.LoadedAsync();
        Assert.DoesNotContain("Preferences cleanup:", TillLog);
    }

    [Fact]
    public async Task A_tablet_signed_in_at_a_service_in_demo_mode_marks_its_window_DEMO_until_signed_out()
    {
        // Started as a tablet; the window files are written empty, since only their paths are
        // compared.
        Mode(tablet: true);
        // The window's files beside the app (none are in the repo): icon and title bar emblem, each plain and DEMO.
        var beside = new[] { "JalsaLix_Till.ico", "JalsaLix_Till_Demo.ico", "till_appiconLogo.altform-unplated_targetsize-32.png", "JalsaLix_Till_Demo_32.png" }
            .Select(f => Path.Combine(AppContext.BaseDirectory, f)).ToArray();
        foreach (var file in beside) File.WriteAllText(file, "");
        DispatcherProvider.SetCurrent(new Inline());
        // The UI thread MAUI's platform sets up: here, any thread.
        MainThreadHook("SetCustomImplementation", new Func<bool>(() => true), new Action<Action>(a => a()));
        try
        {
            // The window is made through IApplication.CreateWindow with an empty service provider.
            var window = (Window)((IApplication)new App()).CreateWindow(new ActivationState(new MauiContext(new ServiceCollection().BuildServiceProvider())));
            var bar = window.TitleBar as TitleBar;
            (string, string?, string?, string?) Marks() => (window.Title, bar?.Title, (bar?.Icon as FileImageSource)?.File, TillDemo.IconPath);
            // Unmarked: plain title, plain title-bar image and plain icon.
            Assert.Equal(("JalsaLix Till", "JalsaLix Till", beside[2], beside[0]), Marks());

            var api = venue.NewApi();
            var session = new WaiterSession(api);
            _ = new WindowsTabletApp(api, session);
            // A pairing code for Tablet2 from a signed-in api, then pairing with a fresh secret
            // and a tablet sign-in at a venue service in demo mode.
            var code = (await (await venue.SignedInAsync()).CreateTillPairingCodeAsync(Tablet2)).Value!.code;
            var secret = Guid.NewGuid().ToString("N");
            Assert.False((await api.PairTillAtAsync(venue.BaseUrl, new TillPairRequest_Api { code = code, secret = secret, host_name = "test", device_kind = "tablet" })).Value!.IsError);
            Assert.True((await session.TabletSignInAsync(Tablet2, secret)).Success);
            Assert.Equal(("JalsaLix Till - DEMO", "JalsaLix Till - DEMO", beside[3], beside[1]), Marks());
            // A DEMO icon that is not there: the plain one.
            File.Delete(beside[1]);
            Assert.Equal(beside[0], TillDemo.IconPath);

            // Signing out removes every DEMO mark.
            session.Logout();
            Assert.Equal(("JalsaLix Till", "JalsaLix Till", beside[2], beside[0]), Marks());
        }
        finally
        {
            // Statics touched by this test are reset even on failure, so other tests see no DEMO
            // mode, main-thread hook, dispatcher or application.
            TillDemo.Set(false);
            MainThreadHook("ClearCustomImplementation");
            DispatcherProvider.SetCurrent(null);
            Application.Current = null;
            foreach (var file in beside) File.Delete(file);
        }
    }

    /// <summary>
    /// Calls a non-public static MainThread method by name.
    /// </summary>
    private static void MainThreadHook(string name, params object[] args)
        => typeof(Microsoft.Maui.ApplicationModel.MainThread).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args);

    private static readonly Guid Tablet2 = Guid.Parse("00000000-0000-0000-0027-000000000002");

    /// <summary>The app's page (MainPage) served by the web view stand-in, with this test as its browser.</summary>
    private sealed class TillPage : IAsyncDisposable
    {
        /// <summary>
        /// The view that MainPage shows, started on a loopback address.
        /// </summary>
        private readonly BlazorWebView _view;
        /// <summary>
        /// Plays the browser: receives what the app sends to the page and sends the page's own
        /// messages.
        /// </summary>
        private readonly ClientWebSocket _socket = new();
        /// <summary>
        /// 256 bytes hold more than the __host:reload prefix that Fail checks.
        /// </summary>
        private readonly byte[] _buffer = new byte[256];
        /// <summary>
        /// Released once per finished navigation, so LoadedAsync can wait for the app to have seen
        /// the load.
        /// </summary>
        private readonly SemaphoreSlim _loaded = new(0);
        /// <summary>
        /// A receive still waiting after a timeout is kept, so a later Fail reuses it instead of
        /// starting a second one on the same socket.
        /// </summary>
        private Task<WebSocketReceiveResult>? _next;

        private TillPage(BlazorWebView view) => _view = view;

        public CoreWebView2 Core { get; private set; } = null!;

        public static async Task<TillPage> OpenAsync()
        {
            // A page takes the dispatcher of the thread it is made on.
            DispatcherProvider.SetCurrent(new Inline());
            // The dispatcher is set only while MainPage is built, then cleared so no other page
            // picks it up.
            var page = new TillPage((BlazorWebView)new MainPage().Content);
            DispatcherProvider.SetCurrent(null);
            // Core is captured when the view is initialized, which StartAsync must have done
            // before the socket connects.
            page._view.BlazorWebViewInitialized += (_, e) => page.Core = e.WebView.CoreWebView2;
            // Port 0 lets the system pick a free port; StartAsync returns the address actually
            // used.
            var address = new Uri(await page._view.StartAsync(new ServiceCollection().AddMauiBlazorWebView().BuildServiceProvider(), "http://127.0.0.1:0"));
            await page._socket.ConnectAsync(new Uri($"ws://{address.Authority}/_bwv"), default);
            // After the app's own handlers.
            page.Core.NavigationCompleted += (_, _) => page._loaded.Release();
            return page;
        }

        /// <summary>The page's process fails, as WebView2 reports it; true when the page is then told to load again.</summary>
        public bool Fail(CoreWebView2ProcessFailedKind kind)
        {
            // Raises WebView2's process failure through its non-public handler, with reason
            // Unexpected and exit code 1.
            typeof(CoreWebView2).GetMethod("OnProcessFailed", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(Core, [kind, CoreWebView2ProcessFailedReason.Unexpected, 1]);
            _next ??= _socket.ReceiveAsync(_buffer, default);
            // No message within ten seconds means the app did not reload the page.
            if (!_next.Wait(TimeSpan.FromSeconds(10))) return false;
            _next = null;
            return System.Text.Encoding.UTF8.GetString(_buffer).StartsWith("__host:reload");
        }

        /// <summary>The page finishes loading, and the app has heard it.</summary>
        public async Task LoadedAsync()
        {
            // Sends the message a loaded page sends, then waits up to ten seconds for the
            // navigation to complete.
            await _socket.SendAsync("__host:loaded"u8.ToArray(), WebSocketMessageType.Text, true, default);
            Assert.True(await _loaded.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        public async ValueTask DisposeAsync()
        {
            // The socket closes before the view stops.
            _socket.Dispose();
            await _view.StopAsync();
        }
    }

    /// <summary>MAUI's dispatcher for any thread, running the work at once.</summary>
    private sealed class Inline : IDispatcher, IDispatcherProvider
    {
        /// <summary>
        /// Work never needs dispatching, so everything runs on the calling thread; delays and
        /// timers are refused.
        /// </summary>
        public bool IsDispatchRequired => false;
        public bool Dispatch(Action action) { action(); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action) => throw new NotSupportedException();
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
        public IDispatcher? GetForCurrentThread() => this;
    }

    /// <summary>Runs the app as this machine starts it (stubs/Host, built beside this project) until it ends.</summary>
    private async Task<(int Code, string Error)> HostAsync(params string[] args)
    {
        // Build output is bin/<configuration>/<framework>; four parents up from the configuration
        // folder is the repository root.
        var config = new DirectoryInfo(AppContext.BaseDirectory).Parent!; // tests/JalsaLix.Tests/bin/<configuration>
        var project = Path.Combine(config.Parent!.Parent!.Parent!.Parent!.FullName, "stubs", "Host");
        var dll = Path.Combine(project, "bin", config.Name, "net10.0", "JalsaLix.Host.dll");
        // The host is built only when its DLL is missing, in the same configuration as these
        // tests.
        if (!File.Exists(dll)) await Run(new ProcessStartInfo("dotnet") { ArgumentList = { "build", project, "-c", config.Name } });
        // The child's home is this test's folder, so its logs and mutex checks stay apart.
        var start = new ProcessStartInfo("dotnet") { ArgumentList = { dll }, Environment = { [TillHost.HomeVariable] = _dir } };
        args.ToList().ForEach(start.ArgumentList.Add);
        return await Run(start);
    }

    /// <summary>Runs a process to its end: its exit code and its error output, or its output.</summary>
    private static async Task<(int, string)> Run(ProcessStartInfo start, bool output = false)
    {
        // Both streams are read before waiting so a full pipe never blocks the child.
        start.RedirectStandardError = start.RedirectStandardOutput = true;
        using var p = Process.Start(start)!;
        var error = p.StandardError.ReadToEndAsync();
        var printed = p.StandardOutput.ReadToEndAsync();
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(2));
        // After two minutes the whole process tree is killed and the cancellation rethrown,
        // failing the test.
        try { await p.WaitForExitAsync(timeout.Token); }
        catch (OperationCanceledException) { p.Kill(entireProcessTree: true); throw; }
        return (p.ExitCode, await (output ? printed : error));
    }
}
