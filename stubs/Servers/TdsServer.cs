// Stand-in for SQL Server: a TCP listener on loopback speaking as much of the TDS protocol
// (MS-TDS, version 7.4, no encryption) as System.Data.SqlClient uses to run the repository's stored
// procedures. The procedures themselves run on the in-memory tables of Database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servers
{
    public class TdsServer
    {
        private const byte PreLogin = 0x12, Login7 = 0x10, Rpc = 0x03, TabularResult = 0x04;
        private const byte IntN = 0x26, GuidN = 0x24, BigVarChar = 0xA7, NVarChar = 0xE7;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly TcpListener _listener;

        public TdsServer(int port, Database database)
        {
            Database = database;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; }
        public Database Database { get; }

        private void Accept()
        {
            while (true)
            {
                var client = _listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    // Each message gets exactly one answer. An attention (cancel) packet falls to
                    // the default branch and gets a plain done token, whereas SQL Server
                    // acknowledges it with a done token whose attention bit is set.
                    while (ReadMessage(stream, out var type, out var message))
                        Send(stream, Answer(type, message));
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Reads the packets of one message: 8-byte header (type, status with 0x01 on the last,
        /// big-endian length including the header, spid, packet id, window), then the data.
        /// </summary>
        private static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            var data = new MemoryStream();
            type = 0;
            message = null;
            while (true)
            {
                var header = new byte[8];
                if (!ReadExactly(stream, header))
                    return false;
                type = header[0];
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(stream, body))
                    return false;
                data.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    break;
            }
            message = data.ToArray();
            return true;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            try
            {
                stream.ReadExactly(buffer);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        private static void Send(Stream stream, byte[] message)
        {
            const int size = 4096 - 8;
            for (int offset = 0, packet = 1; offset < message.Length || offset == 0; offset += size, packet++)
            {
                var length = Math.Min(size, message.Length - offset);
                var last = offset + length >= message.Length;
                var total = length + 8;
                stream.Write(new byte[] { TabularResult, (byte)(last ? 1 : 0), (byte)(total >> 8), (byte)total, 0, 0, (byte)packet, 0 });
                stream.Write(message, offset, length);
                if (last)
                    break;
            }
        }

        private byte[] Answer(byte type, byte[] message)
        {
            var output = new MemoryStream();
            var writer = new BinaryWriter(output, Encoding.Unicode);
            switch (type)
            {
                case PreLogin:
                    // VERSION at offset 11, ENCRYPTION (0x02, not supported) at 17, terminator.
                    writer.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
                    break;
                case Login7:
                    // Any login is accepted without checking the user name or password. SQL Server
                    // validates them and answers bad credentials with an error.
                    WriteEnvChange(writer, 1, BVarChar("Security"), BVarChar("master"));
                    WriteEnvChange(writer, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
                    WriteEnvChange(writer, 4, BVarChar("4096"), BVarChar("4096"));
                    var program = BVarChar("Servers");
                    writer.Write((byte)0xAD);
                    writer.Write((ushort)(1 + 4 + program.Length + 4));
                    writer.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
                    writer.Write(program);
                    writer.Write(new byte[] { 16, 0, 0, 0 });
                    WriteDone(writer, 0xFD, 0, 0);
                    break;
                case Rpc:
                    RunProcedure(writer, message);
                    break;
                default:
                    // SQL batches are not executed; they are only answered with an empty done
                    // token.
                    WriteDone(writer, 0xFD, 0, 0);
                    break;
            }
            return output.ToArray();
        }

        private class Parameter
        {
            public string Name;
            public bool Output;
            public byte[] TypeInfo;
            public object Value;
        }

        private void RunProcedure(BinaryWriter writer, byte[] message)
        {
            var reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            // The transaction descriptor in ALL_HEADERS is skipped, so no call takes part in a
            // client transaction.
            reader.BaseStream.Position = reader.ReadUInt32(); // ALL_HEADERS, its length included
            // Only a procedure sent by name is read. SQL Server also accepts a length of 0xFFFF
            // followed by a procedure id, which this code does not handle.
            var procedure = new string(reader.ReadChars(reader.ReadUInt16()));
            reader.ReadUInt16(); // option flags
            var parameters = new List<Parameter>();
            // One RPC per message is assumed; SQL Server also accepts several RPCs batched in one
            // message.
            while (reader.BaseStream.Position < reader.BaseStream.Length)
                parameters.Add(ReadParameter(reader));

            var values = parameters.ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);
            Database.Result result;
            try
            {
                result = Database.Execute(procedure, values);
            }
            catch (Exception ex)
            {
                WriteError(writer, ex.Message, procedure);
                WriteDone(writer, 0xFE, 0x0002, 0);
                return;
            }

            if (result.Columns != null)
            {
                writer.Write((byte)0x81);
                writer.Write((ushort)result.Columns.Length);
                foreach (var column in result.Columns)
                {
                    writer.Write(0u);
                    writer.Write((ushort)0x0001);
                    writer.Write(TypeInfoOf(column.Value));
                    writer.Write(BVarChar(column.Key));
                }
                foreach (var row in result.Rows)
                {
                    writer.Write((byte)0xD1);
                    for (var i = 0; i < row.Length; i++)
                        WriteValue(writer, TypeInfoOf(result.Columns[i].Value), row[i]);
                }
                WriteDone(writer, 0xFF, 0x0010, result.Rows.Count);
            }

            writer.Write((byte)0x79);
            writer.Write(result.ReturnValue);
            for (var i = 0; i < parameters.Count; i++)
            {
                var parameter = parameters[i];
                if (!parameter.Output)
                    continue;
                writer.Write((byte)0xAC);
                writer.Write((ushort)i);
                writer.Write(BVarChar(parameter.Name));
                writer.Write((byte)0x01);
                writer.Write(0u);
                writer.Write((ushort)0x0001);
                writer.Write(parameter.TypeInfo);
                WriteValue(writer, parameter.TypeInfo, values[parameter.Name]);
            }
            WriteDone(writer, 0xFE, 0, 0);
        }

        private static Parameter ReadParameter(BinaryReader reader)
        {
            var parameter = new Parameter { Name = new string(reader.ReadChars(reader.ReadByte())) };
            var status = reader.ReadByte();
            parameter.Output = (status & 0x01) != 0;
            var start = reader.BaseStream.Position;
            var type = reader.ReadByte();
            switch (type)
            {
                case IntN:
                case GuidN:
                    reader.ReadByte();
                    parameter.TypeInfo = Slice(reader, start);
                    var length = reader.ReadByte();
                    var bytes = reader.ReadBytes(length);
                    parameter.Value = length == 0 ? null
                        : type == GuidN ? new Guid(bytes)
                        : length == 1 ? bytes[0]
                        : (object)BitConverter.ToInt32(bytes);
                    break;
                case BigVarChar:
                case NVarChar:
                    var maxLength = reader.ReadUInt16();
                    reader.ReadBytes(5);
                    parameter.TypeInfo = Slice(reader, start);
                    var text = maxLength == 0xFFFF ? ReadPlp(reader) : ReadShortLength(reader);
                    // Varchar text is decoded as Latin-1 whatever collation the client sent,
                    // whereas SQL Server uses that collation's code page.
                    parameter.Value = text == null ? null : type == NVarChar ? Encoding.Unicode.GetString(text) : Encoding.Latin1.GetString(text);
                    break;
                default:
                    throw new NotSupportedException($"TDS type 0x{type:X2} of parameter {parameter.Name}");
            }
            // A parameter flagged to use its default gets null here, whereas SQL Server applies
            // the default that the procedure declares.
            if ((status & 0x02) != 0)
                parameter.Value = null;
            return parameter;
        }

        private static byte[] Slice(BinaryReader reader, long start)
        {
            var end = reader.BaseStream.Position;
            reader.BaseStream.Position = start;
            return reader.ReadBytes((int)(end - start));
        }

        private static byte[] ReadShortLength(BinaryReader reader)
        {
            var length = reader.ReadUInt16();
            return length == 0xFFFF ? null : reader.ReadBytes(length);
        }

        /// <summary>
        /// PLP form: total length (all ones for null), then chunks each led by its length, until a
        /// zero-length chunk.
        /// </summary>
        private static byte[] ReadPlp(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
                return null;
            var data = new MemoryStream();
            for (var chunk = reader.ReadUInt32(); chunk != 0; chunk = reader.ReadUInt32())
                data.Write(reader.ReadBytes((int)chunk));
            return data.ToArray();
        }

        private static byte[] TypeInfoOf(Type type)
        {
            if (type == typeof(Guid))
                return new byte[] { GuidN, 16 };
            if (type == typeof(byte))
                return new byte[] { IntN, 1 };
            return new byte[] { IntN, 4 };
        }

        private static void WriteValue(BinaryWriter writer, byte[] typeInfo, object value)
        {
            switch (typeInfo[0])
            {
                case IntN:
                case GuidN:
                    if (value == null)
                    {
                        writer.Write((byte)0);
                        break;
                    }
                    writer.Write(typeInfo[1]);
                    var number = typeInfo[0] == GuidN ? 0 : Convert.ToInt64(value);
                    writer.Write(typeInfo[0] == GuidN ? ((Guid)value).ToByteArray() : BitConverter.GetBytes(number).Take(typeInfo[1]).ToArray());
                    break;
                default:
                    if (value == null)
                    {
                        writer.Write((ushort)0xFFFF);
                        break;
                    }
                    var bytes = typeInfo[0] == NVarChar ? Encoding.Unicode.GetBytes((string)value) : Encoding.Latin1.GetBytes((string)value);
                    writer.Write((ushort)bytes.Length);
                    writer.Write(bytes);
                    break;
            }
        }

        private static void WriteEnvChange(BinaryWriter writer, byte type, byte[] newValue, byte[] oldValue)
        {
            writer.Write((byte)0xE3);
            writer.Write((ushort)(1 + newValue.Length + oldValue.Length));
            writer.Write(type);
            writer.Write(newValue);
            writer.Write(oldValue);
        }

        private static void WriteError(BinaryWriter writer, string text, string procedure)
        {
            var body = new MemoryStream();
            var error = new BinaryWriter(body, Encoding.Unicode);
            error.Write(50000);
            error.Write((byte)1);
            error.Write((byte)16);
            error.Write((ushort)text.Length);
            error.Write(Encoding.Unicode.GetBytes(text));
            error.Write(BVarChar("Servers"));
            error.Write(BVarChar(procedure));
            error.Write(1);
            writer.Write((byte)0xAA);
            writer.Write((ushort)body.Length);
            writer.Write(body.ToArray());
        }

        private static void WriteDone(BinaryWriter writer, byte token, ushort status, long rows)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(rows);
        }

        private static byte[] BVarChar(string text)
        {
            return new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();
        }
    }
}
