using JalsaLix.ApiContracts;
using JalsaLix.Waiter.Shared.Components;
using JalsaLix.Waiter.Shared.Layout;
using JalsaLix.Waiter.Shared.Services;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace JalsaLix.Waiter.Shared.Pages.Reports
{
    /// <summary>Back-office Help: contact info, the POS software version with its update status, and what each terminal is
    /// licensed for.</summary>
    [Layout(typeof(LoginLayout))]
    [Route("/backoffice/help")]
    public partial class BackOfficeHelp : ComponentBase, IDisposable
    {
        private const string ContactTel = "+27 (0) 11 555 0100";
        private const string ContactTelDial = "+27115550100";
        private const string ContactFax = "+27 (0) 11 555 0199";
        private const string ContactEmail = "info@pos-support.example";
        private const string ContactWeb = "www.pos-support.example";
        
        /// <summary>Under this many days before the licence runs out, the date is highlighted — so it isn't switched off by surprise.</summary>
        const int WarnDays = 30;

        // One licence check per terminal, up to this many at a time — enough to feel instant off the LAN, few enough not
        // to pound a live POS site that may be reached over GPRS.
        private const int LicenceCallsAtOnce = 4;

        private const string FieldsStyle = "display:grid; grid-template-columns:auto 1fr; gap:4px 16px; align-items:baseline;";

        private bool _needsLogin;

        private UpdateStatus_Api _upd;

        private List<Row> _rows;
        private bool _loadingTerminals;
        private string _terminalsError;
        private int? _terminalsErrorStatus;

        private bool _disposed;

        private readonly CancellationTokenSource _cts = new();

        /// <summary>True while any terminal's licence is still being checked.</summary>
        private bool Checking => _rows?.Any(r => r.Loading) == true;

        /// <summary>Seeing the licences needs the store's settings or the debug right.</summary>
        private bool CanSeeLicences => Session.CanAccessStoreSettings || Session.CanReadDebug;

        private const string AppSettsCompanyVat = "company_vatno";

        /// <summary>The venue's own company settings, shown with the licences. Null when not loaded.</summary>
        private Dictionary<string, string> _company;

        /// <summary>A company setting's trimmed value, or null when it is missing or blank.</summary>
        private string Company(string name) => _company != null && _company.TryGetValue(name, out var v) && !string.IsNullOrWhiteSpace(v) ? v.Trim() : null;

        /// <summary>The venue's address as one line — city and zip, then street and number — or null when not set.</summary>
        internal string CompanyAddress()
        {
            // City and zip make one part and street and number the other; a missing piece is
            // skipped, so only a city gives "Cape Town" with no stray comma.
            var line1 = string.Join(" ", new[] { Company("company_city"), Company("company_zip") }.Where(s => s != null));
            var line2 = string.Join(" ", new[] { Company("company_street"), Company("company_streetnumber") }.Where(s => s != null));
            // A part with nothing in it is dropped, so the comma only appears when both parts have
            // text.
            var addr = string.Join(", ", new[] { line1, line2 }.Where(s => s.Length > 0));
            return addr.Length > 0 ? addr : null;
        }

        private async Task LoadCompanyAsync()
        {
            if (!Session.CanAccessStoreSettings)
                return; // reading the store settings needs this right
            var res = await Api.GetSettingsAsync("company");
            // Settings with the same name keep only their first value, so a duplicate can't make
            // ToDictionary throw.
            if (res.Success && res.Value?.Item?.items is { } items)
                _company = items.Where(i => i.setting_name != null).GroupBy(i => i.setting_name).ToDictionary(g => g.Key, g => g.First().setting_value);
        }

        protected override async Task OnInitializedAsync()
        {
            // No site is selected, so there's no site to ask: these endpoints read the selected site only.
            if (!Api.IsSiteSelected)
            {
                Nav.NavigateTo("sites");
                return;
            }

            // With no token every call would be refused, so the page asks for sign-in instead of
            // showing a row of errors.
            _needsLogin = string.IsNullOrEmpty(Api.BearerToken);
            if (_needsLogin) return;

            // Independent calls — start them all together instead of waiting one after the other.
            var loads = new List<Task>();
            if (Session.CanReadDebug) loads.Add(LoadUpdateStatusAsync());
            if (CanSeeLicences)       loads.Add(LoadTerminalsAsync());
            // LoadCompanyAsync checks its own right and returns at once without it, so adding it
            // unconditionally costs no call.
            loads.Add(LoadCompanyAsync());   // needs the settings right
            await Task.WhenAll(loads);
        }

        private async Task LoadUpdateStatusAsync()
        {
            try
            {
                var res = await Api.GetUpdateStatusAsync(_cts.Token);
                // A failed answer clears the version panel, since the markup shows it only while
                // this is non-null.
                _upd = res.Success ? res.Value?.Item : null;
            }
            catch (OperationCanceledException) { return; }

            // This load runs beside the others, so it repaints for itself when its answer comes
            // in.
            if (!_disposed) await InvokeAsync(StateHasChanged); // `_upd` is read at render time
        }

        // Loading the terminals and checking each one's licence.
        //
        // The terminal list is rendered at once, and each row shows its own spinner until its check lands.
        // Checks run up to LicenceCallsAtOnce at a time, and a failed check is that row's answer, never the whole page.

        private async Task LoadTerminalsAsync()
        {
            // Clearing the error and the loading flag first lets the refresh button reload over a
            // previous failure.
            _loadingTerminals = true;
            _terminalsError = null;
            _terminalsErrorStatus = null;
            StateHasChanged();
            try
            {
                // One page of up to 1000 terminals; any terminals beyond it are never listed.
                var res = await Api.GetTerminalsAsync(new() { PageSize = 1000 }, _cts.Token);
                if (res.Success && res.Value?.Items is { } items)
                    _rows = items.OrderBy(t => t.terminal_nr).Select(t => new Row { T = t }).ToList();
                else
                {
                    _rows = null;
                    // The client's own error comes first, then the API's message, then a fixed
                    // text, so the alert always has something to say.
                    _terminalsError = res.Error
                        ?? ((BaseApiResponse)res.Value)?.Message
                        ?? "Couldn't load the terminals.";
                    _terminalsErrorStatus = res.HttpStatus;
                }
            }
            catch (OperationCanceledException) { return; }
            finally { _loadingTerminals = false; }
            // The page may have been left while the list loaded; after disposal there is nothing
            // to render or check.
            if (_disposed) return;

            StateHasChanged();
            if (_rows is { Count: > 0 })
            {
                using var gate = new SemaphoreSlim(LicenceCallsAtOnce);
                // Each row waits its turn at the gate, so at most LicenceCallsAtOnce checks are in
                // flight; Release sits in a finally so a check that throws still frees its slot
                // for the next row.
                await Task.WhenAll(_rows.Select(async r =>
                {
                    try
                    {
                        await gate.WaitAsync(_cts.Token);
                        try { await LoadLicenceAsync(r); }
                        finally { gate.Release(); }
                    }
                    catch (OperationCanceledException) { }
                }));
            }
        }

        private async Task LoadLicenceAsync(Row r)
        {
            r.Loading = true;
            try
            {
                var lres = await Api.GetTerminalLicenseAsync(r.T.terminal_id, _cts.Token);
                // A check counts only when the call succeeded, the body isn't an error and it
                // carries a licence; anything else becomes this row's Error, and the last licence
                // it found stays in place.
                if (lres.Success && lres.Value is { } val && !val.IsError && val.Item is { } lic) { r.Lic = lic; r.Error = null; }
                else r.Error = "Couldn't check the licence: " + (((BaseApiResponse)lres.Value)?.Message ?? lres.Error ?? "no answer");
            }
            finally { r.Loading = false; }
            // Checks finish off the render thread and one at a time, so each repaints through
            // InvokeAsync as it lands instead of waiting for the whole batch.
            if (!_disposed) await InvokeAsync(StateHasChanged);
        }

        private async Task OpenLicenseAsync(Row r)
        {
            // Rows call this on every click, so the right is checked here rather than in the
            // markup.
            if (!Session.CanReadDebug) return;   // setting a licence needs the debug right
            var parameters = new DialogParameters<TerminalLicenseDialog>
            {
                { x => x.TerminalId, r.T.terminal_id },
                { x => x.TerminalNr, r.T.terminal_nr },
            };
            var dialog = await Dialog.ShowAsync<TerminalLicenseDialog>(
                $"Licence — terminal #{r.T.terminal_nr}", parameters,
                new DialogOptions { CloseButton = true, MaxWidth = MaxWidth.Large, FullWidth = true });
            // Whether the dialog was saved or cancelled, the row is checked again, so its state
            // never trusts what the dialog returned.
            await dialog.Result;   // the terminal may have saved a new licence — check this one again (best effort)
            if (_disposed) return;
            // A cancel here means the page went away during the re-check; there is nothing left to
            // show.
            try { await LoadLicenceAsync(r); } catch (OperationCanceledException) { }
        }

        // What a terminal is — "Waiter #1", or "POS #1" when it has no type name.
        private static string Label(Terminal_Api t)
            => $"{(string.IsNullOrWhiteSpace(t.terminal_type_name) ? "POS" : t.terminal_type_name)} #{t.terminal_nr}";

        // The one-line verdict shown above the table once the checks are in.
        private static string Summary(List<Row> rows)
        {
            var valid = rows.Count(x => x.Lic?.license_valid == true);
            var failed = rows.Count(x => x.Error != null);
            string verdict;
            // With 3 of 4 valid this reads "3 of 4 active terminals hold a valid licence."; a row
            // that couldn't be checked counts as not valid here and is also named in the trailing
            // "Couldn't check" count.
            if (valid != rows.Count)
                verdict = $"{valid} of {rows.Count} active terminal{(rows.Count == 1 ? "" : "s")} hold a valid licence.";
            else
                verdict = rows.Count == 1
                    ? "The active terminal holds a valid licence."
                    : $"All {rows.Count} active terminals hold a valid licence.";

            // With one failed check out of four and three valid: "3 of 4 active terminals hold a
            // valid licence. Couldn't check 1."
            return failed > 0 ? $"{verdict} Couldn't check {failed}." : verdict;
        }

        // The warning line for a valid licence whose date falls due within the next WarnDays days.
        private static string Expiring(Row r)
            => $"{Label(r.T)}'s licence expires {r.Lic.license_expire} — {InDays(DaysLeft(r.Lic).Value)}.";

        // The version the service holds ready to install — "none" when it holds nothing other than what's installed.
        private static string Available(UpdateStatus_Api u) =>
            !string.IsNullOrWhiteSpace(u.service_holds) && u.service_holds != u.service_version ? u.service_holds : "none";

        /// <summary>Who the licence is issued to — "Sample Bistro (VAT #0000000000)", or just the name when there's no VAT
        /// number. Null when it doesn't say.</summary>
        private static string RegisteredFor(TerminalLicense_Api l)
        {
            if (string.IsNullOrWhiteSpace(l?.company_name)) return null;
            return string.IsNullOrWhiteSpace(l.company_vat) ? l.company_name : $"{l.company_name} (VAT #{l.company_vat})";
        }

        // Whole days until a licence's date (negative once it's past); null when the date isn't parseable.
        private static int? DaysLeft(TerminalLicense_Api l) =>
            DateTime.TryParseExact(l?.license_expire, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var d)
                ? (d.Date - VenueTime.Today).Days
                : null;

        /// <summary>
        /// Zero and negative days both read "today", so a licence already past its date still reads
        /// as due today in the warning line.
        /// </summary>
        private static string InDays(int days) =>
            days <= 0 ? "today" : days == 1 ? "tomorrow" : $"in {days} days";

        // The licence date is coloured by urgency: not yet due but within WarnDays — amber; due today or past — red.
        // Null while the date is more than WarnDays away (or unparseable).
        private static string ExpiresStyle(TerminalLicense_Api l) =>
            DaysLeft(l) is { } d
                ? d <= 0
                    ? "color:var(--mud-palette-error); font-weight:700;"
                    : d <= WarnDays
                        ? "color:var(--mud-palette-warning-darken); font-weight:700;"
                        : null
                : null;

        // Why a licence isn't valid: its status lines, without the generic "License verification failed" ones, on one line.
        private static string Reason(TerminalLicense_Api l)
        {
            // A missing status falls back to "Not valid", and if every line is a generic
            // verification failure the result is "Not valid" too, never an empty string.
            var lines = (l.license_status ?? "Not valid")
                .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Where(s => !s.StartsWith("License verification failed", StringComparison.OrdinalIgnoreCase))
                .ToList();
            return lines.Count > 0 ? string.Join(" · ", lines) : "Not valid";
        }

        public void Dispose()
        {
            _disposed = true;
            // Cancelling stops list loads, waits at the gate and checks that are still in flight;
            // _disposed keeps late answers from repainting.
            _cts.Cancel();
        }

        // One terminal and its licence check. Loading starts out true — every row is checking from the start.
        private sealed class Row
        {
            public required Terminal_Api T { get; init; }
            public TerminalLicense_Api Lic { get; set; }
            public string Error { get; set; }
            public bool Loading { get; set; } = true;
        }
    }
}
