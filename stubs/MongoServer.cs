// A stand-in for a MongoDB server, with its collections in memory.
#:package MongoDB.Bson@3.14.0
using System.Net;
using System.Net.Sockets;
using MongoDB.Bson;

var collections = new Dictionary<string, List<BsonDocument>>();
var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 27017);
listener.Start();
while (true)
{
    var stream = (await listener.AcceptTcpClientAsync()).GetStream();
    _ = Task.Run(async () =>
    {
        var header = new byte[16];
        while (true)
        {
            await stream.ReadExactlyAsync(header);
            var body = new byte[BitConverter.ToInt32(header, 0) - 16];
            await stream.ReadExactlyAsync(body);
            BsonDocument Read(int at) => new RawBsonDocument(body[at..(at + BitConverter.ToInt32(body, at))]);
            // OP_QUERY (2004) brings only the handshake, answered by OP_REPLY.
            var isQuery = BitConverter.ToInt32(header, 12) == 2004;
            var command = isQuery ? null : Read(5);
            var name = command?.GetElement(0).Name.ToLower();
            var key = command?["$db"] + "." + command?[0];
            // Any command other than insert and find is answered with ok 1 and changes nothing,
            // whereas a MongoDB server runs it or reports an unknown command.
            var reply = name is null or "ismaster" or "hello" ? new BsonDocument { { "ismaster", true }, { "maxWireVersion", 21 }, { "ok", 1 } } : new BsonDocument("ok", 1);
            lock (collections)
            {
                var collection = collections.GetValueOrDefault(key, []);
                if (name == "insert")
                {
                    // Section kind 1: byte 1, int32 size, cstring, the documents.
                    var at = 5 + BitConverter.ToInt32(body, 5);
                    var end = at + 1 + BitConverter.ToInt32(body, at + 1);
                    var documents = new List<BsonDocument>();
                    for (at = Array.IndexOf(body, (byte)0, at + 5) + 1; at < end; at += BitConverter.ToInt32(body, at))
                        documents.Add(Read(at));
                    collection.AddRange(documents);
                    collections[key] = collection;
                    reply["n"] = documents.Count;
                }
                // find returns every stored document of the namespace and ignores filter, sort and
                // limit, which a MongoDB server applies.
                if (name == "find")
                    reply["cursor"] = new BsonDocument { { "firstBatch", new BsonArray(collection) }, { "id", 0L }, { "ns", key } };
            }
            var bytes = (isQuery ? [.. new byte[16], 1, 0, 0, 0] : new byte[5]).Concat(reply.ToBson()).ToArray();
            var message = new[] { 16 + bytes.Length, 0, BitConverter.ToInt32(header, 4), isQuery ? 1 : 2013 };
            await stream.WriteAsync(message.SelectMany(BitConverter.GetBytes).Concat(bytes).ToArray());
        }
    });
}
