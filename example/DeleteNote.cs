using Jalronor.Sdk.Security.Authorization;

namespace Jalronor.Sdk.Security.Example;

/// <summary>A command that takes more than the example's user is granted.</summary>
[RequiresPermission("notes.notes:owner")]
internal sealed record DeleteNote(string Title);
