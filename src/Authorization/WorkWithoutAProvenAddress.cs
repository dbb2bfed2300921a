using System.Reflection;

namespace Jalronor.Sdk.Security.Authorization;

/// <summary>
/// The work that may be done without a proven e-mail address — named by type, by namespace or by
/// assembly.
/// </summary>
/// <remarks>
/// <see cref="RequiresVerifiedEmailAttribute"/> is the lever an application pulls where it wants an
/// address to have been proven owned.
/// </remarks>
public sealed class WorkWithoutAProvenAddress
{
    /// <summary>
    /// The pieces of work covered — named by type, so renaming one does not change its reach.
    /// </summary>
    public IReadOnlyCollection<Type> Work { get; init; } = [];

    /// <summary>
    /// The namespaces whose work is covered.
    /// </summary>
    public IReadOnlyCollection<string> Namespaces { get; init; } = [];

    /// <summary>
    /// The assemblies whose work is covered.
    /// </summary>
    public IReadOnlyCollection<Assembly> Assemblies { get; init; } = [];

    /// <summary>
    /// Covers exactly the named types of <paramref name="work"/>.
    /// </summary>
    public static WorkWithoutAProvenAddress Of(params Type[] work)
    {
        ArgumentNullException.ThrowIfNull(work);

        // The array is copied, so later writes to the caller's array do not change what is
        // covered.
        return new WorkWithoutAProvenAddress { Work = [.. work] };
    }

    /// <summary>
    /// Whether the <paramref name="work"/> is covered — named exactly, under a
    /// namespace named, or defined in an assembly named.
    /// </summary>
    public bool Covers(Type work)
    {
        ArgumentNullException.ThrowIfNull(work);

        // && binds tighter than ||. The namespace must match exactly, so "A.B" does not cover a
        // type in "A.B.C". Types in the global namespace have a null Namespace and are covered
        // only by type or assembly.
        return Work.Contains(work) ||
            work.Namespace is { } @namespace && Namespaces.Contains(@namespace, StringComparer.Ordinal) ||
            Assemblies.Contains(work.Assembly);
    }
}
