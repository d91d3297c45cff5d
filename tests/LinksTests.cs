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
        public void GatewayJoinsAReadingSplitAcrossTwoWritesAndReportsTheLossOnce()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            GatewayConnection gateway = new GatewayConnection(IPAddress.Loopback, ((IPEndPoint)server.LocalEndpoint).Port);
            ArrayList readings = ArrayList.Synchronized(new ArrayList());
            int losses = 0;
            gateway.TransmitterData += (s, e) => readings.Add(e.TransmitterData);
            gateway.Disconnected += (s, e) => Interlocked.Increment(ref losses);

            try
            {
                Assert.True(gateway.Connect());
                TcpClient master = server.AcceptTcpClient();
                NetworkStream stream = master.GetStream();
                byte[] bytes = Reading(129, 18);
                stream.Write(bytes, 0, 7);
                gateway.StartListening();
                Thread.Sleep(200);
                stream.Write(bytes, 7, bytes.Length - 7);
                Thread.Sleep(300);
                master.Close();
                for (int i = 0; i < 50 && losses == 0; i++) Thread.Sleep(100);

                Assert.Equal(bytes, Assert.Single(readings));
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
        public void ATimeAnswerWithABadCrcGivesNoTime()
        {
            byte[] answer = new FTGMasterTimeResponseCommand((short)0).ToBytes();
            answer[14] ^= 0xFF;
            Assert.False(new FTGCommand(answer).IsValid);
            Assert.Equal(DateTime.MinValue, new FTGMasterTimeResponseCommand(answer).MasterTime);

            // A command read from its packet sends the same packet again.
            byte[] name = new FTSerialNumberSendCommand((short)12).ToBytes();
            Assert.Equal(name, new Command(name).ToBytes());
        }
    }
}
