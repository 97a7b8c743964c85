/*
 * Tests the MongoDB audit provider end to end, and needs a MongoDB server on localhost at the
 * default port. It registers the provider, adds one custom property and raises c_SavingChanges
 * with two events. It then reads the audit collection back and expects one document per event, in
 * event order. Changed and custom properties are expected as subdocuments keyed by name.
 */
#:package xunit.v3@3.2.2
#:project ../src/Dalrimex.Audit.Targets.MongoDb.csproj
using Dalrimex.Audit.Core;
using Dalrimex.Audit.Targets.MongoDb;
using Dalrimex.Mongo.Connection.Model;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using MongoDB.Driver;
using Xunit;

public class MongoDbAuditServiceTests
{
    [Fact]
    public void SavingChangesWritesEachEventToTheAuditCollection()
    {
        // A fresh GUID in "N" form (32 hex digits, no hyphens) names the database, so each run
        // reads only the documents it wrote.
        var configuration = new ConnectionConfiguration { ConnectionString = "mongodb://localhost", DatabaseName = Guid.NewGuid().ToString("N") };
        // Both services come from one scope, so a scoped ICustomPropertiesService gives the same
        // instance to this test and to the audit service.
        var services = new ServiceCollection().AddAuditMongoDbProvider(configuration).BuildServiceProvider().CreateScope().ServiceProvider;
        services.GetRequiredService<ICustomPropertiesService>().CustomProperties.Add(new CustomProperty("User", "ana"));
        var args = new AuditEventArgs { AuditEvents =
        {
            new AuditEvent { Action = "Added", PrimaryKeys = { ["Id"] = 7 }, ChangedProperties = { new ChangedProperty("Time", null, TimeSpan.FromHours(1)) } },
            new AuditEvent { Action = "Modified", PrimaryKeys = { ["Id"] = 8 }, ChangedProperties = { new ChangedProperty("Name", "a", "b") } }
        } };

        services.GetRequiredService<IAuditService>().c_SavingChanges(this, args);

        var documents = new MongoClient(configuration.ConnectionString).GetDatabase(configuration.DatabaseName)
            .GetCollection<BsonDocument>("audit").Find(_ => true).ToList();
        // _id is generated per insert and cannot be predicted, so it is dropped before comparing.
        documents.ForEach(document => document.Remove("_id"));
        Assert.Equal(
        [
            BsonDocument.Parse("{Action: 'Added', PrimaryKeys: {Id: 7}, ChangedProperties: {Time: '01:00:00'}, CustomProperties: {User: 'ana'}}"),
            BsonDocument.Parse("{Action: 'Modified', PrimaryKeys: {Id: 8}, ChangedProperties: {Name: {NewData: 'b', OldData: 'a'}}, CustomProperties: {User: 'ana'}}")
        ], documents);
    }
}
