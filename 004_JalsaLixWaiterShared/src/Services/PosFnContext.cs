using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Everything the POS header "FN" menu depends on.</summary>
public sealed record PosFnContext(
    int CtrlMode,
    bool SignedIn,
    string ClockState,
    PosOrderState Order,
    Func<BackOfficeCap, bool> Can);
