/*
 * Checks CompactSerializer: SchemaBuilder maps tags to members, and Write and Read turn messages
 * into bytes and back. Serializer() returns a serializer that holds the bus's core message
 * schemas, added by constructing CoreMessages with it; other tests register single schemas through
 * Add. Write captures one Write call into an array, and Hex builds expected byte arrays for exact
 * comparisons. In the unknown-field test, writer and reader share an id but not a member list,
 * modelling a reader that has an older schema.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zero.Bus;
using Zero.Core;
using Zero.Core.IO;
using Zero.Core.Serialization;

namespace Zero.Games.Tests
{
    /// <summary>
    /// Shares A and B with OldShape at the same tags and adds Extra between them, at tag 1.
    /// </summary>
    public class NewShape { public int A { get; set; } public string Extra { get; set; } public int B { get; set; } }
    public class OldShape { public int A { get; set; } public int B { get; set; } }
    /// <summary>
    /// Signed and unsigned 16-bit members, to check both the sign and the width on the wire.
    /// </summary>
    public class Small { public short S { get; set; } public ushort U { get; set; } }
    /// <summary>
    /// A list, an array and one long string, covering collection members and strings longer than
    /// one buffer chunk.
    /// </summary>
    public class Names { public List<string> List { get; set; } public string[] Array { get; set; } public string Long { get; set; } }

    /// <summary>The serializer job: schemas, and Write and Read of the bus's messages byte for byte.</summary>
    public class SerializerTests
    {
        private static CompactSerializer Serializer()
        {
            var serializer = new CompactSerializer(new ZMemoryStreamFactory(), new BufferAllocator());
            // Only the serializer is kept; the CoreMessages instance is dropped once its
            // constructor has run.
            new CoreMessages(serializer);
            return serializer;
        }

        private static byte[] Write(CompactSerializer serializer, object message)
        {
            var stream = new MemoryStream();
            serializer.Write(stream, message);
            return stream.ToArray();
        }

        /// <summary>
        /// Splits on single spaces and parses each pair in base 16, so "02 0E" gives the bytes 2
        /// and 14.
        /// </summary>
        private static byte[] Hex(string hex) => hex.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();

        [Fact]
        public void SchemaBuilder_IndexesMembersByTag_WithGaps()
        {
            // Members are indexed by tag, not by order of Add. Tags 2 and 0 give a list of three,
            // A at 0, null at 1 and B at 2, which maps to 0, -1, 2.
            var model = (CompactModel)new SchemaBuilder<NewShape>().Id(7).Add(m => m.B, 2).Add(m => m.A, 0).Done();
            Assert.Equal((7, 3), (model.Id, model.Members.Count));
            Assert.Equal(new[] { 0, -1, 2 }, model.Members.Select(m => m?.Tag ?? -1));
        }

        [Fact]
        public void Messages_WriteAsTheWireShows_AndReadBack()
        {
            var serializer = Serializer();
            var request = new MessagePacket { Message = new ProxyRequest() };
            // The whole byte array must match exactly, so any change in framing, tags or defaults
            // fails here.
            Assert.Equal(Hex("02 0E 00 00 00 08 00 12 05 64 00 00 10 00 18 00"), Write(serializer, request));

            var welcome = new MessagePacket { Message = new Welcome2 { Address = "127.0.0.1", Port = 5555 } };
            var bytes = Write(serializer, welcome);
            // The address sits between the fixed prefix and suffix as its plain ASCII bytes.
            Assert.Equal(Hex("02 18 00 00 00 08 00 12 0F 15 02 09").Concat(Encoding.ASCII.GetBytes("127.0.0.1")).Concat(Hex("08 B3 2B 18 00")), bytes);
            // Read returns object, so the result is cast to the packet and then its message is
            // cast to Welcome2.
            var read = (Welcome2)((MessagePacket)serializer.Read(new MemoryStream(bytes))).Message;
            Assert.Equal(("127.0.0.1", 5555), (read.Address, read.Port));
        }

        [Fact]
        public void Messages_EveryBusSchemaRoundTrips()
        {
            var serializer = Serializer();
            var messages = new object[]
            {
                new ProxyRequest { ApplicationId = 3, CurrentVersion = "1.2", ParterId = 9 },
                new ProxyResponse { ProxyDetails = { new GameProxyDetail { IpAddress = "127.0.0.1", Port = 7001, GameId = 5000000000, IsUnderConstruction = true }, new GameProxyDetail { IpAddress = "127.0.0.2", Port = 7002 } }, UpdateUrl = "u" },
                new Welcome(), new DisconnectRequest(), new ClientReconnect { Address = "a", Port = 1 }, new ReconnectResponse { Error = -2 }, new Welcome2 { Address = "b", Port = 2 },
            };
            foreach (var message in messages)
            {
                // The header fields get distinct non-default values, so a swapped or dropped field
                // shows up in the assertion.
                var packet = new MessagePacket { Application = 4, ConsumerId = 5, PublisherId = 6, Message = message };
                var read = (MessagePacket)serializer.Read(new MemoryStream(Write(serializer, packet)));
                Assert.Equal((4, 5, 6), (read.Application, read.ConsumerId, read.PublisherId));
                // Comparing the Json text of the sent and the read message checks every public
                // member without relying on Equals.
                Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(message), Newtonsoft.Json.JsonConvert.SerializeObject(read.Message));
            }
        }

        [Fact]
        public void ShortAndUShortMembers_RoundTrip()
        {
            var serializer = new CompactSerializer(new ZMemoryStreamFactory(), new BufferAllocator());
            // -300 needs the sign bit and 65000 is above short.MaxValue (32767), so both the sign
            // and the width of each member are checked.
            serializer.Add(new SchemaBuilder<Small>().Id(51).Add(m => m.S, 0).Add(m => m.U, 1).Done());
            var read = (Small)serializer.Read(new MemoryStream(Write(serializer, new Small { S = -300, U = 65000 })));
            Assert.Equal((-300, 65000), (read.S, read.U));
        }

        [Fact]
        public void StringListsArraysAndStringsLongerThanTheBuffer_RoundTrip()
        {
            var serializer = new CompactSerializer(new ZMemoryStreamFactory(), new BufferAllocator());
            serializer.Add(new SchemaBuilder<Names>().Id(52).Add(m => m.List, 0).Add(m => m.Array, 1).Add(m => m.Long, 2).Done());
            // Surrogate pairs at even and at odd places, so a chunk boundary splits one.
            var text = string.Concat(Enumerable.Repeat("\U0001F600", 1500)) + "a" + string.Concat(Enumerable.Repeat("\U0001F600", 1500));
            // The list holds an empty string next to "x". The long text is 1500 two-char emoji,
            // "a", then 1500 more, so 6001 UTF-16 chars.
            var read = (Names)serializer.Read(new MemoryStream(Write(serializer, new Names { List = new List<string> { "x", "" }, Array = new[] { "y", "z" }, Long = text })));
            Assert.Equal(new[] { "x", "" }, read.List);
            Assert.Equal(new[] { "y", "z" }, read.Array);
            Assert.Equal(text, read.Long);
        }

        [Fact]
        public void Read_SkipsTheWholePayloadOfAnUnknownField()
        {
            var writer = new CompactSerializer(new ZMemoryStreamFactory(), new BufferAllocator());
            writer.Add(new SchemaBuilder<NewShape>().Id(50).Add(m => m.A, 0).Add(m => m.Extra, 1).Add(m => m.B, 2).Done());
            var reader = new CompactSerializer(new ZMemoryStreamFactory(), new BufferAllocator());
            reader.Add(new SchemaBuilder<OldShape>().Id(50).Add(m => m.A, 0).Add(m => m.B, 2).Done());

            // The reader's schema has no tag 1, so it must skip Extra's whole payload for B at tag
            // 2 to come out as 300.
            var old = (OldShape)reader.Read(new MemoryStream(Write(writer, new NewShape { A = 1, Extra = "\u0010\u0003xyz", B = 300 })));
            Assert.Equal((1, 300), (old.A, old.B));
        }

        [Fact]
        public void Read_RefusesAnUnregisteredModel()
        {
            var bytes = Write(Serializer(), new Welcome2 { Address = "x" });
            var empty = new CompactSerializer(new ZMemoryStreamFactory(), new BufferAllocator());
            // A serializer with no schemas added throws ApplicationException for a model it does
            // not know.
            Assert.Throws<ApplicationException>(() => empty.Read(new MemoryStream(bytes)));
        }
    }
}
