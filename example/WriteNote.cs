using Jalronor.Sdk.Security.Authorization;

namespace Jalronor.Sdk.Security.Example;

/// <summary>A command the example's user is granted.</summary>
[RequiresPermission("notes.notes:write")]
internal sealed record WriteNote(string Title);
