/*
 * Connection states; an unset ConnStatus reads as Unknown, its zero value.
 */
namespace JalsaLix.Waiter.Shared.Services;

public enum ConnStatus { Unknown, Checking, Online, Offline }
