using System.Text.Json;

namespace JalsaLix.Waiter.Shared.Models;

/// <summary>What an alert’s reading is counted in, so the form can show the right unit.</summary>
public enum AlertUnit { Money, Count, Hours, Minutes }
