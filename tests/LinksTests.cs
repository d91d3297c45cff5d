using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Velbero.FT;
using Velbero.FT.Application.Commands;
using Velbero.FT.Application.Commands.Gateway;
using Velbero.FT.Modem;
using Velbero.FT.TCPIP;
using Xunit;

namespace Velbero.Tests
{
    public class LinksTests
    {
        private static byte[] Hex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }

        private static byte[] Concat(params byte[][] parts)
        {
            int length = 0, pos = 0;
            foreach (byte[] part in parts) length += part.Length;
            byte[] all = new byte[length];
            foreach (byte[] part in parts) { part.CopyTo(all, pos); pos += part.Length; }
            return all;
        }

        private static byte[] Reading(byte header, int length)
        {
            byte[] reading = new byte[length];
            reading[0] = header;
            reading[length - 1] = 0xED;
            return reading;
        }

        [Fact]
        public void GatewayAuthenticatesTakesTheMastersTimeAndReportsTheLossOnce()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            GatewayConnection gateway = new GatewayConnection(IPAddress.Loopback, ((IPEndPoint)server.LocalEndpoint).Port);
            ArrayList commands = new ArrayList(), readings = new ArrayList();
            int losses = 0;
            gateway.ApplicationCommandData += (s, e) => { lock (commands) commands.Add(e); };
            gateway.TransmitterData += (s, e) => { lock (commands) readings.Add(e); };
            gateway.Disconnected += (s, e) => Interlocked.Increment(ref losses);

            try
            {
                Assert.True(gateway.Connect());
                TcpClient master = server.AcceptTcpClient();
                NetworkStream stream = master.GetStream();
                Assert.True(gateway.SendFTSerialNumber(12345));
                Assert.True(gateway.RequestMasterTime(12345));

                byte[] received = new byte[14];
                for (int n = 0; n < 14; ) n += stream.Read(received, n, 14 - n);
                Assert.Equal(Hex("ED000739302B92" + "ED070739302AE6"), received);

                // The master's StatusResponse and a reading, cut across two writes.
                DateTime masterTime = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                FTGCommand status = new FTGCommand((short)0, ApplicationCommandType.GatewayTimeResponse);
                status.CommandData = BitConverter.GetBytes(masterTime.Ticks);
                byte[] bytes = Concat(status.ToBytes(), Reading(129, 18));
                stream.Write(bytes, 0, 20);
                gateway.StartListening();
                Thread.Sleep(200);
                stream.Write(bytes, 20, bytes.Length - 20);
                Thread.Sleep(300);
                master.Close();
                for (int i = 0; i < 50 && losses == 0; i++) Thread.Sleep(100);

                TransmitterDataEventArgs command = Assert.IsType<TransmitterDataEventArgs>(Assert.Single(commands));
                Assert.Equal(237, command.TransmitterType);
                Assert.Equal(ApplicationCommandType.GatewayTimeResponse, new FTGCommand(command.TransmitterData).CommandType);
                Assert.Equal(masterTime.Ticks, new FTGMasterTimeResponseCommand(command.TransmitterData).MasterTime.Ticks);
                TransmitterDataEventArgs reading = Assert.IsType<TransmitterDataEventArgs>(Assert.Single(readings));
                Assert.Equal(129, reading.TransmitterType);
                Assert.Equal(Reading(129, 18), reading.TransmitterData);
                Thread.Sleep(200);
                Assert.Equal(1, losses);
                Assert.False(gateway.IsConnected);
            }
            finally
            {
                gateway.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void SerialStreamSplitsByHeaderAndDropsWhatItCannotTell()
        {
            PacketStream stream = new PacketStream(false);
            byte[] confirmation = new FTGConnectionConfirmationCommand((short)7).ToBytes();
            byte[] bytes = Concat(new byte[] { 0x01 }, Reading(117, 16), confirmation, Reading(130, 18));
            byte[] middle = new byte[bytes.Length - 15], last = new byte[5];
            Array.Copy(bytes, 10, middle, 0, middle.Length);
            Array.Copy(bytes, bytes.Length - 5, last, 0, 5);

            Assert.Empty(stream.Add(bytes, 10));
            ArrayList packets = stream.Add(middle, middle.Length);
            Assert.Equal(2, packets.Count);
            Assert.Equal(Reading(117, 16), packets[0]);
            Assert.Equal(confirmation, packets[1]);
            Assert.Equal(Reading(130, 18), Assert.Single(stream.Add(last, 5)));
        }

        [Fact]
        public void TheFTsTimeAnswerCarriesItsClockAndABadCrcGivesNoTime()
        {
            byte[] answer = new FTGMasterTimeResponseCommand((short)0).ToBytes();

            Assert.Equal(15, answer.Length);
            Assert.Equal(Hex("ED080F0000"), new ArraySegment<byte>(answer, 0, 5));
            FTGMasterTimeResponseCommand parsed = new FTGMasterTimeResponseCommand(answer);
            Assert.True(parsed.IsValid);
            Assert.InRange(parsed.MasterTime, DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));

            answer[14] ^= 0xFF;
            Assert.False(new FTGCommand(answer).IsValid);
            Assert.Equal(DateTime.MinValue, new FTGMasterTimeResponseCommand(answer).MasterTime);
        }
    }
}
