/*
 * Models audit events and adds the current scope's custom properties to each event when changes
 * are saved. A caller fills an AuditEventArgs with AuditEvent entries (action, primary keys,
 * changed properties) and passes it to c_SavingChanges. BaseAuditService then appends the list
 * held by the injected ICustomPropertiesService to every event. AddAuditService registers both
 * services as scoped, so properties added within one scope reach that scope's handler.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrimex.Audit.Core
{
    public interface IAuditService
    {
        void c_SavingChanges(object sender, AuditEventArgs e);
    }

    public class BaseAuditService(ICustomPropertiesService customPropertiesService) : IAuditService
    {
        /// <summary>
        /// Each event gets the same CustomProperty references in list order, and calling this twice
        /// with the same args appends them a second time.
        /// </summary>
        public virtual void c_SavingChanges(object sender, AuditEventArgs e)
        {
            foreach (var auditEvent in e.AuditEvents)
                auditEvent.CustomProperties.AddRange(customPropertiesService.CustomProperties);
        }
    }

    public interface ICustomPropertiesService
    {
        List<CustomProperty> CustomProperties { get; }
    }

    public class CustomPropertiesService : ICustomPropertiesService
    {
        public List<CustomProperty> CustomProperties { get; } = new();
    }

    public class AuditEventArgs : EventArgs
    {
        public List<AuditEvent> AuditEvents { get; } = new();
    }

    public class AuditEvent
    {
        public string Action { get; set; }
        public Dictionary<string, object> PrimaryKeys { get; } = new();
        public List<ChangedProperty> ChangedProperties { get; } = new();
        public List<CustomProperty> CustomProperties { get; } = new();
    }

    public record ChangedProperty(string Name, object OldData, object NewData);

    public record CustomProperty(string Name, object Value);

    public static class DependenciesCollection
    {
        public static IServiceCollection AddAuditService(this IServiceCollection services)
        {
            services.AddScoped<ICustomPropertiesService, CustomPropertiesService>();
            services.AddScoped<IAuditService, BaseAuditService>();

            return services;
        }
    }
}
