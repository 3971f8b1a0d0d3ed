using JalsaLix.Waiter.Shared.Models;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Pages;

/// <summary>
/// The Directory sign-in: user name and password, the code when the account signs in in two
/// steps, and Keep this device. A completed sign-in is remembered in <see cref="DirectorySession"/>,
/// its sites go into <see cref="SiteStore"/>, and the page goes back where <c>?return=</c> says.
/// </summary>
public partial class SignIn
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private DirectorySitesService DirSites { get; set; } = null!;
    [Inject] private DirectorySession DirSession { get; set; } = null!;
    [Inject] private SiteStore SiteStore { get; set; } = null!;
    [Inject] private IAppStartMode StartMode { get; set; } = null!;

    /// <summary>The page to come back to; checked before it is used, since the URL can say anything.</summary>
    [SupplyParameterFromQuery(Name = "return")] public string? Return { get; set; }

    private string _userName = "", _password = "", _code = "";
    private bool _keep, _busy;
    private string? _error;
    /// <summary>The Directory's pending sign-in while it waits for the code; null at the password step.</summary>
    private string? _pending;

    private async Task SubmitAsync()
    {
        if (_busy) return;
        var user = _userName.Trim();
        if (_pending is null && (user.Length == 0 || _password.Length == 0))
        {
            _error = "Enter your user name and password.";
            return;
        }
        if (_pending is not null && string.IsNullOrWhiteSpace(_code))
        {
            _error = "Enter the code you were sent.";
            return;
        }
        _busy = true;
        _error = null;
        try
        {
            var r = _pending is null
                ? await DirSites.SignInAsync(user, _password, _keep)
                : await DirSites.VerifyTwoFactorAsync(user, _pending, _code.Trim(), _keep);
            if (r.Status == DirectorySignInStatus.TwoFactorRequired)
            {
                _pending = r.PendingToken;
                _code = "";
                return;
            }
            if (!r.Ok)
            {
                _error = r.Error;
                return;
            }
            // A device asked to be kept but not kept would drop out at the next refresh: not signed in.
            if (r.KeepFailed)
            {
                _pending = null;
                _error = "This device couldn't be kept signed in. Try again, or sign in without keeping it.";
                return;
            }
            DirSession.Set(user, _password, r.KeptSessionId);
            SiteStore.Import(r.Sites!);
            Nav.NavigateTo(Target(r.Sites!), replace: true);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>Back to the password step: the code's sign-in is dropped.</summary>
    private void StartAgain()
    {
        _pending = null;
        _code = "";
        _error = null;
    }

    /// <summary>
    /// Where a completed sign-in goes: a shared report or a Get help page straight back (they need
    /// only the Directory); any other page through its site; with none, the site chosen before (when
    /// this account has it) or its only one, else the site list.
    /// </summary>
    private string Target(List<Site> sites)
    {
        if (ReportShares.ReturnPath(Return) is { } shared) return shared;
        if (SupportRequests.ReturnFor(Return ?? "") is { } help) return help;
        var selected = SiteStore.GetSelected() is { } s && sites.Any(x => x.Id == s.Id) ? s : null;
        if (SignInReturn.ReturnPath(Return) is { } page) return SignInReturn.AfterDirectorySignIn(page, selected, sites);
        var site = selected ?? (sites.Count == 1 ? sites[0] : null);
        return site is not null ? $"mode?siteId={Uri.EscapeDataString(site.Id)}" : "sites";
    }
}
