/*
 * Immutable record for one startup entry: its command, source, enabled state and optional keys.
 */
namespace Vitals.Core.Model;
public sealed record StartupItem(string Name, string Command, StartupSource Source, bool Enabled, string Key = "", string ApprovedSub = "");
