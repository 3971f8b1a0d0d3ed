using System;
using System.Collections.Generic;

namespace JalsaLix.Waiter.Shared.Services;

/// <summary>Заготовка общей ссылки. <paramref name="Access"/>: null/"link" или "password".</summary>
public sealed record ReportShareNew(
    string Kind,
    string RouteKey,        // параметры страницы отчёта
    string Title,
    string Period,
    string StoresText,
    List<string> SiteIds,
    int? Days,              // срок жизни ссылки
    long SizeBytes,
    string AppVersion,
    string? Access = null); // режим доступа

/// <summary>Созданная общая ссылка.</summary>
public sealed record ReportShareCreated(string Id, DateTimeOffset ExpiresUtc, string? Token = null, string? Password = null);

/// <summary>Запись в «Хранилище отчётов» (только метаданные).</summary>
public sealed record ReportShareInfo(
    string Id,
    string Kind,
    string RouteKey,
    string Title,
    string Period,
    string StoresText,
    List<string> SiteIds,
    string OwnerName,
    bool IsMine,
    DateTimeOffset CreatedUtc,
    DateTimeOffset ExpiresUtc,
    DateTimeOffset? UploadedUtc,
    DateTimeOffset? RevokedUtc,
    long SizeBytes,
    string AppVersion,
    int ViewCount,
    DateTimeOffset? LastViewedUtc,
    string? Access = null,            // null/"link" — открывается по ссылке; "password" — по паролю
    DateTimeOffset? LinkIssuedUtc = null, // когда выдали ссылку
    int? FailedTries = null,          // неудачных попыток пароля подряд
    DateTimeOffset? LockedUntilUtc = null) // до какого момента ввод пароля заблокирован
{
    /// <summary>Ссылка открывается по паролю.</summary>
    public bool IsPasswordLink => Access == "password";
}
