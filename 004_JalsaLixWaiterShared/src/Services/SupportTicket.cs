/*
 * Immutable records describe a support ticket: its site, status, times, ownership flag and
 * messages, plus an optional nested staff view with filing details, packs, a draft, investigations
 * and archive and close stamps. Trailing parameters have defaults, so callers can leave them out.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.JSInterop;
using StandardPure;
namespace JalsaLix.Waiter.Shared.Services
{
/// <summary>
/// Record equality compares Messages by reference, so two tickets whose equal messages sit in
/// separate lists are not equal.
/// </summary>
public sealed record SupportTicket(
                string Id,
                string SiteId, string SiteName,
                string Status,
                DateTimeOffset CreatedUtc,
                bool IsMine,
                List<SupportMessage> Messages,
                SupportStaffView? Staff = null,
				DateTimeOffset? UpdatedUtc = null,
				string? Type = null,
				int? Number = null);

/// <summary>
/// CanApprove is a nullable bool, so null stays distinct from false.
/// </summary>
public sealed record SupportStaffView(
                string FiledBy,
                JsonElement? Context,
                string PosVersion,
                DateTimeOffset? LogsRequestedUtc,
                List<SupportPackRow> Packs,
                SupportDraft? Draft,
                List<SupportInvestigation> Investigations,
                bool Configured,
				bool FiledByStaff = false,
				DateTimeOffset? PosLastSeenUtc = null,
				string? TypeBy = null,
				DateTimeOffset? TypeUtc = null,
				bool? CanApprove = null,
				string? ArchivedBy = null,
				DateTimeOffset? ArchivedUtc = null,
				string? ClosedBy = null,
				DateTimeOffset? ClosedUtc = null);

public sealed record SupportPackRow(string Id, string Label, DateTimeOffset CreatedUtc, bool Auto);
}
