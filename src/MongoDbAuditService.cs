/*
 * Writes audit events to the MongoDB collection named audit. The constructor fetches the database
 * once. When changes are saved, the base handler runs first. Then each audit event becomes a BSON
 * document, with primary keys, changed properties and custom properties as nested documents, and
 * is inserted on its own.
 */
using System;
using System.Linq;
using Dalrimex.Audit.Core;
using MongoDB.Bson;
using MongoDB.Driver;
using Dalrimex.Mongo.Connection.Services;

namespace Dalrimex.Audit.Targets.MongoDb
{
    public class MongoDbAuditService : BaseAuditService, IAuditService
    {
        private readonly IMongoCollection<BsonDocument> Collection;

        public MongoDbAuditService(ICustomPropertiesService customPropertiesService, IConnectionService connectionService)
            : base(customPropertiesService)
        {
            var database = connectionService.GetDatabase();
            Collection = database.GetCollection<BsonDocument>("audit");
        }

        public override void c_SavingChanges(object sender, AuditEventArgs e)
        {
            // Runs before the conversion, so anything the base sets on the events ends up in the
            // stored documents.
            base.c_SavingChanges(sender, e);
            e.AuditEvents.ToList().ForEach(item =>
            {
                var bsonItem = item.ToBsonDocument();
                // Overwrites whatever ToBsonDocument produced for PrimaryKeys with a document
                // built from the key collection.
                bsonItem["PrimaryKeys"] = new BsonDocument(item.PrimaryKeys);
                BsonDocument changedProperties = new BsonDocument();
                item.ChangedProperties.ForEach(property =>
                {
                    // Modified events keep both values, e.g. Name becomes { NewData: "B", OldData:
                    // "A" }; any other action stores only NewData as the field value.
                    if (item.Action == "Modified")
                    {
                        changedProperties.Add(property.Name,
                            new BsonDocument()
                                .Add("NewData", property.NewData is TimeSpan ? property.NewData.ToString() : BsonValue.Create(property.NewData))
                                .Add("OldData", property.OldData is TimeSpan ? property.OldData.ToString() : BsonValue.Create(property.OldData))
                        );
                    }
                    else
                    {
                        // A TimeSpan is stored as its ToString text, e.g. 01:30:00; other values
                        // go through BsonValue.Create.
                        var value = property.NewData is TimeSpan ? property.NewData.ToString() : BsonValue.Create(property.NewData);
                        changedProperties.Add(property.Name, value);
                    }
                });

                bsonItem["ChangedProperties"] = changedProperties;
                BsonDocument customProperties = new BsonDocument();
                item.CustomProperties.ForEach(property =>
                {
                    var value = property.Value is TimeSpan ? property.Value.ToString() : BsonValue.Create(property.Value);
                    customProperties.Add(property.Name, value);
                });
                bsonItem["CustomProperties"] = customProperties;

                // One insert per event, so a failure partway leaves the earlier events stored and
                // skips the rest.
                Collection.InsertOne(bsonItem);
            });
        }
    }
}
