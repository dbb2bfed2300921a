/*
 * Checks that settling the app, the user and the tenant on ExecutionScope writes each one, along
 * with the scope's correlation id, as baggage on the current Activity. The baggage keys are the
 * constants on ExecutionTelemetry.
 */
using System.Diagnostics;
using Jalronor.Sdk.Domain.Identifiers;
using Jalronor.Sdk.Security.DependencyInjection;
using Jalronor.Sdk.Security.Execution;
using Jalronor.Sdk.Security.Telemetry;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Security.Tests;

public sealed class TelemetryTests
{
    [Fact]
    public void What_the_scope_settles_lands_as_baggage_on_the_current_activity()
    {
        var host = HostScope.Of();
        host.AddSecurity();
        var services = host.Services.BuildServiceProvider().CreateScope().ServiceProvider;
        var scope = services.GetRequiredService<ExecutionScope>();
        var tenant = new TenantId(Guid.NewGuid());

        // Starting the activity makes it current, which gives the scope somewhere to write
        // baggage.
        using var activity = new Activity("work").Start();

        scope.WorkApp("notes", "host");
        var user = Pipeline.SignIn(services);
        scope.EnterTenant(tenant);

        Assert.Equal("notes", activity.GetBaggageItem(ExecutionTelemetry.AppBaggage));
        Assert.Equal("host", activity.GetBaggageItem(ExecutionTelemetry.HomeAppBaggage));
        // User and tenant ids are written in their canonical string form.
        Assert.Equal(user.Id.ToCanonicalString(), activity.GetBaggageItem(ExecutionTelemetry.UserBaggage));
        Assert.Equal(tenant.ToCanonicalString(), activity.GetBaggageItem(ExecutionTelemetry.TenantBaggage));
        // The correlation id arrives as baggage even though the test never sets it.
        Assert.Equal(scope.CorrelationId, activity.GetBaggageItem(ExecutionTelemetry.CorrelationBaggage));
    }
}
