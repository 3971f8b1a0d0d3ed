namespace JalsaLix.Waiter.Shared.Services;

/// <summary>What a back office search hit points at.</summary>
public enum BoHitKind { Page, Panel, Setting, Entity, Report }
