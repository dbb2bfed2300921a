using System.Diagnostics;
using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.Execution;

namespace Jalronor.Sdk.Security.Telemetry;

/// <summary>
/// Writes what the platform knows of an execution onto the trace it runs under, as baggage on the current activity.
/// </summary>
/// <remarks>
/// <c>TraceId</c> correlates records within a trace already, but says nothing about which tenant the trace ran for or
/// who ran it; these keys let a trace be asked the same question the platform's own records are.
/// </remarks>
public static class ExecutionTelemetry
{
    public const string TenantBaggage = "jalronor.tenant.id";
    public const string UserBaggage = "jalronor.user.id";
    public const string CorrelationBaggage = "jalronor.correlation.id";

    /// <summary>
    /// The application the work ran for and the application it runs on, each by name.
    /// </summary>
    public const string AppBaggage = "jalronor.app";

    public const string HomeAppBaggage = "jalronor.app.home";

    public static void Carry(IExecutionContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // With no listener active there is no activity, and nothing is written. Callers get no
        // error and no fallback in that case.
        var activity = Activity.Current;

        if (activity is null)
        {
            return;
        }

        // Baggage travels with outgoing calls, so these values leave the process with the trace as
        // well as being recorded.
        activity.SetBaggage(CorrelationBaggage, context.CorrelationId);

        // A context with no tenant or no user leaves that key unset. Any value already carried for
        // it is kept rather than cleared.
        if (context.Tenant.TenantId is { } tenantId)
        {
            activity.SetBaggage(TenantBaggage, tenantId.ToCanonicalString());
        }

        if (context.User.Id is { } userId)
        {
            activity.SetBaggage(UserBaggage, userId.ToCanonicalString());
        }

        // Written last. An empty string is still written as a value, because only null is skipped.
        CarryApp(context.App, context.HomeApp);
    }

    /// <summary>
    /// Writes only the application names onto the current activity, where there is one; names that are
    /// <see langword="null"/> are left off.
    /// </summary>
    public static void CarryApp(string? app, string? homeApp)
    {
        var activity = Activity.Current;

        if (activity is null)
        {
            return;
        }

        if (app is not null)
        {
            activity.SetBaggage(AppBaggage, app);
        }

        if (homeApp is not null)
        {
            activity.SetBaggage(HomeAppBaggage, homeApp);
        }
    }
}
