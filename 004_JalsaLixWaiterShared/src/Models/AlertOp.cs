using System.Text.Json;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>Which side of the threshold the reading sits on.</summary>
public enum AlertOp { AtLeast, Below }
