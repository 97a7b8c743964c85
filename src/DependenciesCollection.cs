/*
 * Registers the MongoDB audit target by adding the core audit services, the Mongo connection
 * services built from the given configuration, and MongoDbAuditService as IAuditService.
 */
using Dalrimex.Audit.Core;
using Dalrimex.Mongo.Connection;
using Dalrimex.Mongo.Connection.Model;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Driver;

namespace Dalrimex.Audit.Targets.MongoDb
{
    public static class DependenciesCollection
    {
        public static IServiceCollection AddAuditMongoDbProvider(this IServiceCollection services, ConnectionConfiguration connectionConfiguration)
        {
            services.AddAuditService();
            services.AddMongoConnectionDependencies(connectionConfiguration);
            // Scoped, so each scope builds its own service and collection handle.
            services.AddScoped<IAuditService, MongoDbAuditService>();

            return services;
        }
    }
}
