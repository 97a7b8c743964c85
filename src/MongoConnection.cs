/*
 * Holds MongoDB connection settings and returns the configured database.
 * AddMongoConnectionDependencies registers the given configuration and ConnectionService as
 * singletons. One MongoClient, built when the service is first resolved, then serves every
 * GetDatabase call.
 */
using Dalrimex.Mongo.Connection.Model;
using Dalrimex.Mongo.Connection.Services;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Driver;

namespace Dalrimex.Mongo.Connection.Model
{
    public class ConnectionConfiguration
    {
        public string ConnectionString { get; set; }
        public string DatabaseName { get; set; }
    }
}

namespace Dalrimex.Mongo.Connection.Services
{
    public interface IConnectionService
    {
        IMongoDatabase GetDatabase();
    }

    public class ConnectionService(ConnectionConfiguration connectionConfiguration) : IConnectionService
    {
        /// <summary>
        /// MongoClient parses the connection string in its constructor, so a malformed string
        /// throws when the container builds this service, not later in GetDatabase.
        /// </summary>
        private readonly MongoClient Client = new(connectionConfiguration.ConnectionString);

        public IMongoDatabase GetDatabase() => Client.GetDatabase(connectionConfiguration.DatabaseName);
    }
}

namespace Dalrimex.Mongo.Connection
{
    public static class DependenciesCollection
    {
        public static IServiceCollection AddMongoConnectionDependencies(this IServiceCollection services, ConnectionConfiguration connectionConfiguration)
        {
            services.AddSingleton(connectionConfiguration);
            services.AddSingleton<IConnectionService, ConnectionService>();

            return services;
        }
    }
}
