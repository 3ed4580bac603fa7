// Stand-in for the PC program (a host): listens on 127.0.0.1, speaks RSF to RPMServices,
// prints each PDU and reply it gets, and sends the PC's requests that the user types.
namespace PcStandIn
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// The PC end of the RSF connection.
    /// </summary>
    public class Pc
    {
        #region variables

        /// <summary>
        /// RPMServices' port (Main.Program.Port).
        /// </summary>
        public const int Port = 5679;
        const int MaxDataSize = 8176;
        const int TranSliceSize = 15360;

        TextWriter output_;
        TcpListener listener_;
        NetworkStream stream_;
        object sendLock_ = new object();
        Hashtable parts_ = new Hashtable();     // channel -> message gathered so far
        string readTarget_;                     // local file that READ slices go to
        FileStream tranSource_;                 // local file that TRAN sends
        #endregion

        public Pc(TextWriter output)
        {
            output_ = output;
        }

        public static void Main()
        {
            Pc pc = new Pc(Console.Out);
            pc.Listen();
            Console.WriteLine("PC stand-in listening on 127.0.0.1:" + Port);
            Console.WriteLine("Commands: OUT_ | ROOT | DIR_ name | FREE letter | READ name localfile | ACK_ | CREA name localfile | TRAN | MDIR name | DEFI name | DEFO name 0|1 | RENA old new | CANC | STAF name | STOF name | CLER name");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                pc.Command(line);
            }
        }

        #region Receiving

        // On the wire the tags ending in '_' end in a space.

        /// <summary>
        /// Takes one device connection at a time.
        /// </summary>
        public void Listen()
        {
            listener_ = new TcpListener(IPAddress.Loopback, Port);
            listener_.Start();
            Thread accept = new Thread(delegate ()
            {
                while (true)
                {
                    TcpClient client = listener_.AcceptTcpClient();
                    stream_ = client.GetStream();
                    Print("device connected");
                    ReadPdus(stream_);
                    client.Close();
                }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        private void ReadPdus(Stream stream)
        {
            byte[] header = new byte[16];
            while (ReadFully(stream, header))
            {
                string tag = Encoding.ASCII.GetString(header, 0, 4).Replace(' ', '_');
                int channel = (header[4] << 8) | header[5];
                int length = ToInt(header, 8);
                byte[] contents = new byte[(length + 3) & ~3];
                if (!ReadFully(stream, contents))
                {
                    break;
                }
                if (tag == "REG_")
                {
                    Print("REG_ " + Encoding.ASCII.GetString(contents, 8, ToInt(contents, 4)));
                }
                else if (tag == "DATA")
                {
                    Gather(channel, contents, length);
                }
                else
                {
                    Print(tag);
                }
                if (tag == "OUT_")
                {
                    return;
                }
            }
            Print("connection ended");
        }

        /// <summary>
        /// Joins the parts of a service message and prints it when whole.
        /// </summary>
        private void Gather(int channel, byte[] contents, int length)
        {
            MemoryStream message = (MemoryStream)parts_[channel] ?? new MemoryStream();
            message.Write(contents, 0, length);
            byte[] data = message.ToArray();
            if (data.Length < 12 || data.Length < 12 + ToInt(data, 8))
            {
                parts_[channel] = message;
                return;
            }
            parts_.Remove(channel);
            PrintReply(data);
        }

        private void PrintReply(byte[] data)
        {
            string tag = Encoding.ASCII.GetString(data, 4, 4).Replace(' ', '_');
            switch (tag)
            {
                case "ROOT":
                    Print("ROOT " + Encoding.ASCII.GetString(data, 12, ToInt(data, 8)));
                    break;
                case "DIR_":
                    Print("DIR_ slice " + ToShort(data, 12) + " of " + ToShort(data, 14));
                    for (int at = 16; at < data.Length; )
                    {
                        int size = ToInt(data, at);
                        bool folder = (data[at + 12] & 0x80) != 0;
                        int nameLength = ToInt(data, at + 13);
                        Print("  " + Encoding.Unicode.GetString(data, at + 17, nameLength) + (folder ? " folder" : " file " + size));
                        at += 17 + nameLength;
                    }
                    break;
                case "FREE":
                    Print("FREE " + ToLong(data, 12) + " free of " + ToLong(data, 20));
                    break;
                case "READ":
                    int index = ToShort(data, 12);
                    using (FileStream file = new FileStream(readTarget_, index == 1 ? FileMode.Create : FileMode.Append))
                    {
                        file.Write(data, 16, data.Length - 16);
                    }
                    Print("READ slice " + index + " of " + ToShort(data, 14) + ", " + (data.Length - 16) + " bytes to " + readTarget_);
                    break;
                case "NACK":
                    Print("NACK " + ToInt(data, 12));
                    break;
                case "NEFD":
                    int nameEnd = 16 + ToInt(data, 12);
                    Print("NEFD " + Encoding.ASCII.GetString(data, 16, nameEnd - 16) + ": " + Encoding.ASCII.GetString(data, nameEnd + 4, data.Length - nameEnd - 4));
                    break;
                default:
                    Print(tag);
                    break;
            }
        }

        #endregion

        #region Sending

        /// <summary>
        /// Sends the request that a typed line names.
        /// </summary>
        public void Command(string line)
        {
            string[] words = line.Trim().Split(' ');
            MemoryStream payload = new MemoryStream();
            string protocol = "FILE";
            switch (words[0])
            {
                case "OUT_":
                    Send("OUT ", 0, new byte[0]);
                    return;
                case "FREE":
                    payload.Write(Encoding.ASCII.GetBytes(words[1]), 0, 1);
                    break;
                case "READ":
                    readTarget_ = words[2];
                    AddName(payload, words[1]);
                    break;
                case "DIR_":
                case "MDIR":
                case "DEFI":
                    AddName(payload, words[1]);
                    break;
                case "DEFO":
                    AddInt(payload, int.Parse(words[2]));
                    AddName(payload, words[1]);
                    break;
                case "RENA":
                    AddInt(payload, words[1].Length);
                    AddInt(payload, words[2].Length);
                    payload.Write(Encoding.Unicode.GetBytes(words[1] + words[2]), 0, (words[1].Length + words[2].Length) * 2);
                    break;
                case "CREA":
                    tranSource_ = File.OpenRead(words[2]);
                    AddInt(payload, (int)tranSource_.Length);
                    AddInt(payload, (int)(File.GetLastWriteTimeUtc(words[2]) - new DateTime(1970, 1, 1)).TotalSeconds);
                    AddName(payload, words[1]);
                    break;
                case "TRAN":
                    byte[] slice = new byte[Math.Min(TranSliceSize, tranSource_.Length - tranSource_.Position)];
                    tranSource_.Read(slice, 0, slice.Length);
                    payload.Write(slice, 0, slice.Length);
                    break;
                case "STAF":
                case "STOF":
                case "CLER":
                    protocol = "FILP";
                    payload.Write(Encoding.ASCII.GetBytes(words[1]), 0, words[1].Length);
                    break;
                case "ROOT":
                case "ACK_":
                case "CANC":
                    break;
                default:
                    Print("unknown command " + words[0]);
                    return;
            }
            MemoryStream message = new MemoryStream();
            message.Write(Encoding.ASCII.GetBytes((protocol + words[0]).Replace('_', ' ')), 0, 8);
            AddInt(message, (int)payload.Length);
            payload.WriteTo(message);
            SendData(message.ToArray(), protocol == "FILE" ? 1 : 2);
        }

        /// <summary>
        /// Sends a service message in DATA PDUs of at most MaxDataSize bytes.
        /// </summary>
        private void SendData(byte[] message, int channel)
        {
            for (int at = 0; at < message.Length; at += MaxDataSize)
            {
                byte[] part = new byte[Math.Min(MaxDataSize, message.Length - at)];
                Array.Copy(message, at, part, 0, part.Length);
                Send("DATA", channel, part);
            }
        }

        private void Send(string tag, int channel, byte[] contents)
        {
            MemoryStream pdu = new MemoryStream();
            pdu.Write(Encoding.ASCII.GetBytes(tag), 0, 4);
            pdu.Write(new byte[] { (byte)(channel >> 8), (byte)channel, 0, 0 }, 0, 4);
            AddInt(pdu, contents.Length);
            AddInt(pdu, 0);
            pdu.Write(contents, 0, contents.Length);
            pdu.Write(new byte[4], 0, (4 - contents.Length % 4) % 4);
            lock (sendLock_)
            {
                pdu.WriteTo(stream_);
            }
        }

        #endregion

        #region Local utility functions

        private void Print(string text)
        {
            lock (output_)
            {
                output_.WriteLine(text);
            }
        }

        private static void AddName(Stream stream, string name)
        {
            AddInt(stream, name.Length);
            stream.Write(Encoding.Unicode.GetBytes(name), 0, name.Length * 2);
        }

        private static void AddInt(Stream stream, int value)
        {
            stream.Write(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        private static int ToInt(byte[] data, int at)
        {
            return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
        }

        private static int ToShort(byte[] data, int at)
        {
            return (data[at] << 8) | data[at + 1];
        }

        private static long ToLong(byte[] data, int at)
        {
            return ((long)(uint)ToInt(data, at) << 32) | (uint)ToInt(data, at + 4);
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            try
            {
                for (int read = 0, last; read < buffer.Length; read += last)
                {
                    last = stream.Read(buffer, read, buffer.Length - read);
                    if (last == 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        #endregion
    }
}
