/*
 * Turns a cash register record into print-area labels: a display name, who does the printing and
 * how recently that printer was seen, and flags for whether the area can be picked and whether the
 * Service prints it.
 */
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services;

public static class PrintAreaLabels
{
    public const int IdleDays = 7;

    public static string Name(CashRegister_Api a)
        => string.IsNullOrWhiteSpace(a.cashregister_descr) ? $"POS #{a.cashregister_nr}" : $"{a.cashregister_descr} (POS #{a.cashregister_nr})";

    public static string? WhoPrints(CashRegister_Api a) => a.cashregister_print_kind switch
    {
        "service" => "printed by the Service",
        "till" => "prints on the JalsaLix Till" + Seen(a.cashregister_print_seen_ago_sec),
        "pos" => "prints on its own PC" + Seen(a.cashregister_print_seen_ago_sec),
        _ => null
    };

    public static string Full(CashRegister_Api a)
    {
        var who = WhoPrints(a);
        return who == null ? Name(a) : $"{Name(a)} - {who}";
    }

    public static bool Selectable(CashRegister_Api a) => string.IsNullOrWhiteSpace(a.cashregister_print_unusable);

    /// <summary>
    /// A missing print kind counts as service-printed, although WhoPrints returns null for it.
    /// </summary>
    public static bool ServicePrinted(CashRegister_Api a) => a.cashregister_print_kind is null or "service";

    /// <summary>
    /// At IdleDays or beyond, the age becomes a whole-day idle note, e.g. 700000 s gives " · hasn't
    /// run for 8 days"; below that, Ago formats it.
    /// </summary>
    private static string Seen(long? agoSec) => agoSec is null ? ""
        : agoSec >= IdleDays * 86400 ? $" · hasn't run for {agoSec.Value / 86400} days"
        : " · seen " + Ago(agoSec.Value);

    public static string Ago(long sec) => sec < 60 ? $"{sec} s ago"
        : sec < 3600 ? $"{sec / 60} min ago" : sec < 86400 ? $"{sec / 3600} h ago" : $"{sec / 86400} days ago";
}
