using System;
using System.Net.Http;
using System.Net.Http.Json;
using JalsaLix.ApiContracts;

namespace JalsaLix.Waiter.Shared.Services
{
    /// <summary>One row of "who else can see this report". <see cref="Anonymous"/>
    ///  marks a viewer shown masked instead of by name.</summary>
    public sealed record ReportShareView(string UserName, DateTimeOffset CreatedUtc, bool Anonymous = false);
}
