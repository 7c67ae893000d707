// Stand-in for a GT2 sensor amplifier (USB or RS-232C) or a sensor controller (Ethernet), which
// are not here. It listens on 127.0.0.1 at the port its settings file names and answers the
// line protocol (ASCII lines ending in CRLF) from state it keeps: SR,nn,ddd reads a value,
// SW,nn,ddd,value stores one, AW,ddd,value stores one for every sensor, M0 reads every sensor's
// current value. Each request and its reply is printed. A serial port is made with socat: pty,raw,echo=0,link=<port> tcp:127.0.0.1:<port>.
//
// Settings file, one "key=value" a line ('#' starts a comment):
//   port=30030                      TCP port on 127.0.0.1
//   amp-type=GT2-UB1                amplifier type (data 204), amp-serial (205), revision (194),
//   head-type=GT2-H12               head type (195), head-range (196)
//   numbering=0                     number of the first sensor: 0 (amplifier, emulator), 1 (controller)
//   sensor=87654321,1.2345          one line per sensor: head serial (197), value in mm
//   amplitude=0.01                  values swing by this much (mm) ...
//   period=2000                     ... over this many milliseconds
//   set=99,050,1                    any other data value: number, data number, text
//   refuse=00,305                   a data value whose writes the device refuses (ER reply)
//   firmware=image.bin              the first firmware image (none by default)
// Dynamic reads sample sensor 0 every <interval 305> ms into a buffer of <size 303> values
// from the reset (SW 053); 302 reads how many are buffered, 301 sets the read address, 300
// reads 5 values from it, 306 and 307 the peak and bottom.
// Firmware transfer (XModem: SOH, packet number, its complement, 128 data bytes, checksum): a
// packet between lines is received, ACKed when good and NAKed when not, until EOT, and what it
// held becomes the image; a NAK between lines sends the image as packets and EOT (nothing when
// there is no image). Then the line protocol goes on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GtDevice
{
    internal static class Program
    {
        private const int SOH = 0x01;
        private const int EOT = 0x04;
        private const int ACK = 0x06;
        private const int NAK = 0x15;
        private static readonly object LOCK = new object();
        private static readonly Dictionary<string, string> DATA = new Dictionary<string, string>();
        private static readonly List<double> VALUES = new List<double>();
        private static readonly HashSet<string> REFUSED = new HashSet<string>();
        private static readonly DateTime START = DateTime.UtcNow;
        private static double _amplitude;
        private static double _period = 2000;
        private static int _numbering;
        private static DateTime _bufferStart = DateTime.UtcNow;
        private static byte[] _image;

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: GtDevice.exe <settings file>");
                return 2;
            }
            var port = Load(args[0]);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("GT device stand-in: {0} sensor(s) on 127.0.0.1:{1}", VALUES.Count, port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static int Load(string path)
        {
            var port = 0;
            var heads = new List<string>();
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Split('#')[0].Trim();
                var split = line.IndexOf('=');
                if (split < 0) continue;
                var name = line.Substring(0, split).Trim();
                var value = line.Substring(split + 1).Trim();
                switch (name)
                {
                    case "port": port = int.Parse(value); break;
                    case "firmware": _image = File.ReadAllBytes(value); break;
                    case "numbering": _numbering = int.Parse(value); break;
                    case "amplitude": _amplitude = Parse(value); break;
                    case "period": _period = Parse(value); break;
                    case "amp-type": DATA["00,204"] = value.PadRight(10); break;
                    case "amp-serial": DATA["00,205"] = value; break;
                    case "revision": DATA["00,194"] = value; break;
                    case "head-type": DATA["00,195"] = value; break;
                    case "head-range": DATA["00,196"] = value; break;
                    case "sensor":
                        var parts = value.Split(',');
                        heads.Add(parts[0].Trim());
                        VALUES.Add(Parse(parts[1]));
                        break;
                    case "refuse":
                        var refused = value.Split(',');
                        REFUSED.Add(Key(int.Parse(refused[0]), int.Parse(refused[1])));
                        break;
                    case "set":
                        var fields = value.Split(new[] { ',' }, 3);
                        DATA[Key(int.Parse(fields[0]), int.Parse(fields[1]))] = fields[2];
                        break;
                }
            }
            for (var i = 0; i < heads.Count; i++)
            {
                var no = i + _numbering;
                Default(Key(no, 197), heads[i]);
                Default(Key(no, 6), "+000000000");
                if (Get(Key(0, 195)) != null) Default(Key(no, 195), Get(Key(0, 195)));
                if (Get(Key(0, 196)) != null) Default(Key(no, 196), Get(Key(0, 196)));
            }
            Default(Key(0, 48), "4");
            Default(Key(0, 305), "01");
            Default(Key(0, 303), "0100");
            Default(Key(0, 301), "0000");
            return port;
        }

        private static void Serve(TcpClient client)
        {
            client.NoDelay = true;
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var text = new StringBuilder();
                    int b;
                    while ((b = stream.ReadByte()) >= 0)
                    {
                        if (text.Length == 0 && b == SOH) ReceiveImage(stream);
                        else if (text.Length == 0 && b == NAK) SendImage(stream);
                        else if (b != '\n') { if (b != '\r') text.Append((char)b); }
                        else if (text.Length > 0)
                        {
                            var line = text.ToString();
                            text.Length = 0;
                            string reply;
                            lock (LOCK) reply = Answer(line);
                            Console.WriteLine("{0} -> {1}", line, reply);
                            var bytes = Encoding.ASCII.GetBytes(reply + "\r\n");
                            stream.Write(bytes, 0, bytes.Length);
                            // One reply per segment: the Ethernet client reads one line per read.
                            Thread.Sleep(2);
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>Receives packets, the first one's SOH already read, until EOT; their data becomes the image.</summary>
        private static void ReceiveImage(Stream stream)
        {
            var image = new List<byte>();
            var head = SOH;
            for (; head == SOH; head = stream.ReadByte())
            {
                var packet = ReadBytes(stream, 131);
                var good = packet[0] == (byte)~packet[1] && packet[130] == CheckSum(packet, 2);
                // A good packet with the previous number is a repeat: acknowledged, not kept.
                if (good && packet[0] == (byte)(image.Count / 128 + 1)) image.AddRange(packet.Skip(2).Take(128));
                Console.WriteLine("firmware packet {0} -> {1}", packet[0], good ? "ACK" : "NAK");
                stream.WriteByte((byte)(good ? ACK : NAK));
            }
            if (head != EOT) return;
            lock (LOCK) _image = image.ToArray();
            Console.WriteLine("firmware EOT -> ACK, {0} bytes", image.Count);
            stream.WriteByte(ACK);
        }

        /// <summary>Sends the image as packets, each one again on NAK, then EOT.</summary>
        private static void SendImage(Stream stream)
        {
            byte[] image;
            lock (LOCK) image = _image;
            Console.WriteLine("firmware NAK -> {0}", image == null ? "no image" : image.Length + " bytes");
            if (image == null) return;
            for (var i = 0; i * 128 < image.Length; i++)
            {
                var packet = new byte[132];
                packet[0] = SOH;
                packet[1] = (byte)(i + 1);
                packet[2] = (byte)~packet[1];
                var count = Math.Min(128, image.Length - i * 128);
                Array.Copy(image, i * 128, packet, 3, count);
                for (var k = 3 + count; k < 131; k++) packet[k] = 0x1A;
                packet[131] = CheckSum(packet, 3);
                int reply;
                do
                {
                    stream.Write(packet, 0, packet.Length);
                    reply = stream.ReadByte();
                } while (reply == NAK);
                if (reply != ACK) return;
            }
            stream.WriteByte(EOT);
            stream.ReadByte();
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            var bytes = new byte[count];
            for (var read = 0; read < count; )
            {
                var n = stream.Read(bytes, read, count - read);
                if (n <= 0) throw new IOException("closed in a firmware packet");
                read += n;
            }
            return bytes;
        }

        /// <summary>The sum of the 128 data bytes from the offset, modulo 256.</summary>
        private static byte CheckSum(byte[] packet, int offset)
        {
            return (byte)packet.Skip(offset).Take(128).Sum(c => c);
        }

        private static string Answer(string line)
        {
            var fields = line.Split(',');
            var command = fields[0];
            try
            {
                switch (command)
                {
                    case "M0":
                        return "M0," + string.Join(",", Enumerable.Range(0, VALUES.Count).Select(i => Format(ValueAt(i, DateTime.UtcNow))).ToArray());
                    case "SR":
                        {
                            var key = Key(int.Parse(fields[1]), int.Parse(fields[2]));
                            var value = Read(int.Parse(fields[1]), int.Parse(fields[2])) ?? Get(key);
                            return value == null ? "ER,SR,20" : string.Format("SR,{0},{1},{2}", fields[1], fields[2], value);
                        }
                    case "SW":
                        {
                            var no = int.Parse(fields[1]);
                            var dataNo = int.Parse(fields[2]);
                            var value = string.Join(",", fields.Skip(3).ToArray());
                            if (fields.Length < 4 || !Write(no, dataNo, value)) return "ER,SW,22";
                            return string.Format("SW,{0},{1}", fields[1], fields[2]);
                        }
                    case "AW":
                        {
                            var dataNo = int.Parse(fields[1]);
                            for (var i = 0; i < VALUES.Count; i++) Write(i + _numbering, dataNo, fields[2]);
                            return string.Format("AW,{0}", fields[1]);
                        }
                }
            }
            catch (Exception)
            {
                return "ER," + command + ",22";
            }
            return "ER," + command + ",00";
        }

        /// <summary>Values computed at read time: the dynamic-read buffer.</summary>
        private static string Read(int no, int dataNo)
        {
            if (no != 0) return null;
            switch (dataNo)
            {
                case 302: return Buffered().Length.ToString(CultureInfo.InvariantCulture);
                case 300:
                    var start = int.Parse(Get(Key(0, 301)));
                    return string.Join(",", Buffered().Skip(start).Concat(Enumerable.Repeat(0.0, 5)).Take(5).Select(Plain).ToArray());
                case 306: return Plain(Buffered().DefaultIfEmpty(0).Max());
                case 307: return Plain(Buffered().DefaultIfEmpty(0).Min());
            }
            return null;
        }

        private static bool Write(int no, int dataNo, string value)
        {
            if (REFUSED.Contains(Key(no, dataNo)) || (dataNo == 303 && int.Parse(value) > 3600)) return false;
            if (dataNo == 53 && value == "1") _bufferStart = DateTime.UtcNow;
            DATA[Key(no, dataNo)] = value;
            return true;
        }

        private static double[] Buffered()
        {
            var interval = Math.Max(1, int.Parse(Get(Key(0, 305))));
            var size = int.Parse(Get(Key(0, 303)));
            var count = (int)Math.Min(size, (DateTime.UtcNow - _bufferStart).TotalMilliseconds / interval);
            return Enumerable.Range(0, count).Select(k => ValueAt(0, _bufferStart.AddMilliseconds(k * interval))).ToArray();
        }

        private static double ValueAt(int sensor, DateTime time)
        {
            var t = (time - START).TotalMilliseconds;
            return Math.Round(VALUES[sensor] + _amplitude * Math.Sin(2 * Math.PI * t / _period), 4);
        }

        private static string Format(double value)
        {
            return (value < 0 ? "-" : "+") + Math.Abs(value).ToString("000.0000", CultureInfo.InvariantCulture);
        }

        private static string Plain(double value)
        {
            return value.ToString("0.0000", CultureInfo.InvariantCulture);
        }

        private static double Parse(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string Key(int no, int dataNo)
        {
            return string.Format("{0:00},{1:000}", no, dataNo);
        }

        private static string Get(string key)
        {
            string value;
            return DATA.TryGetValue(key, out value) ? value : null;
        }

        private static void Default(string key, string value)
        {
            if (!DATA.ContainsKey(key)) DATA[key] = value;
        }
    }
}
