using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.CSharp;
using Velbero.FT.Manager;
using Xunit;

namespace Velbero.Tests
{
    /// <summary>The FT Configuration Server started as the program starts it, with the files the tests need.</summary>
    public class ManagerServer : IDisposable
    {
        public const string Card = "/Storage Card", Startup = Card + "/Startup", Firmware = Startup + "/Velbero.FT.exe";
        public const string Work = Card + "/mgrtest", Config = Card + "/Velbero/contrlparam.txt";
        public readonly TimeSpan ListeningAfter;

        // The firmware's own reader keeps contrlparam.txt open: move it with the C library.
        [System.Runtime.InteropServices.DllImport("libc")] static extern int rename(string from, string to);
        [System.Runtime.InteropServices.DllImport("libc")] static extern int unlink(string path);

        public ManagerServer()
        {
            Directory.CreateDirectory(Work);
            Directory.CreateDirectory(Path.GetDirectoryName(Config));
            rename(Config, Config + ".saved");
            File.WriteAllText(Config, "SERIAL NO = FT-0042\nVERSION_NO = 4.5.6\n");

            Stopwatch watch = Stopwatch.StartNew();
            new Thread(() => Form1.Main(new string[0])) { IsBackground = true }.Start();
            while (watch.Elapsed.TotalSeconds < 20)
            {
                try { new TcpClient("127.0.0.1", 6661).Close(); ListeningAfter = watch.Elapsed; Thread.Sleep(300); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        /// <summary>A program that stays running, saved as the firmware.</summary>
        public static byte[] MakeFirmware(string version)
        {
            string path = Path.Combine(Path.GetTempPath(), "fw" + version + ".exe");
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = path },
                "class F { static void Main() { System.Console.WriteLine(\"firmware " + version + "\"); System.Threading.Thread.Sleep(-1); } }");
            Assert.False(results.Errors.HasErrors);
            byte[] bytes = File.ReadAllBytes(path);
            File.Delete(path);
            return bytes;
        }

        public void Dispose()
        {
            Velbero.FT.Manager.Firmware.KillProcess();
            foreach (string dir in new[] { Work, Startup })
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            unlink(Config);
            rename(Config + ".saved", Config);
        }
    }

    [CollectionDefinition("Manager", DisableParallelization = true)]
    public class ManagerCollection : ICollectionFixture<ManagerServer> { }

    /// <summary>The PC client's side of the protocol (specs/manager.txt §1).</summary>
    class FTClient : IDisposable
    {
        readonly TcpClient mClient = new TcpClient("127.0.0.1", 6661);
        readonly NetworkStream mStream;

        public FTClient(int timeout = 20000)
        {
            mClient.ReceiveTimeout = timeout;
            mStream = mClient.GetStream();
        }

        public static byte[] Packet(SocketCommand command, byte[] payload)
        {
            byte[] packet = new byte[5 + payload.Length];
            packet[0] = (byte)command;
            BitConverter.GetBytes(packet.Length + 2).CopyTo(packet, 1);
            payload.CopyTo(packet, 5);
            return CRC16.AddCRC16(packet);
        }

        public static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        /// <summary>Sends a packet, its first <paramref name="split"/> bytes apart from the rest when given;
        /// returns the status of the server's ack (0 valid, 1 invalid).</summary>
        public byte Send(byte[] packet, int split = 0)
        {
            mStream.Write(packet, 0, split);
            Thread.Sleep(split > 0 ? 200 : 0);
            mStream.Write(packet, split, packet.Length - split);
            byte[] ack = Read(4);
            Assert.Equal((byte)SocketCommand.CRCReturn, ack[0]);
            Assert.True(CRC16.CheckCRC16(ack));
            return ack[1];
        }

        public void Request(SocketCommand command, byte[] payload, int split = 0)
        {
            Assert.Equal(0, Send(Packet(command, payload), split));
        }

        /// <summary>Receives and acks the server's next packet; returns it without its CRC.</summary>
        public byte[] Receive()
        {
            byte[] head = Read(5);
            byte[] packet = new byte[BitConverter.ToInt32(head, 1)];
            head.CopyTo(packet, 0);
            Read(packet.Length - 5).CopyTo(packet, 5);
            Assert.True(CRC16.CheckCRC16(packet));
            mStream.Write(new byte[] { 0x16, 0x00, 0x0f, 0xd0 }, 0, 4);
            return CRC16.RemoveCRC16(packet);
        }

        public void Complete()
        {
            Request(SocketCommand.OperationComplete, new byte[0]);
        }

        byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            for (int n = 0, got; n < count; n += got)
                if ((got = mStream.Read(buffer, n, count - n)) == 0) throw new IOException("connection closed");
            return buffer;
        }

        public void Dispose()
        {
            mClient.Close();
            Thread.Sleep(300); // the server drops its client when it sees the close
        }
    }

    [Collection("Manager")]
    public class ManagerTests
    {
        readonly ManagerServer mServer;

        public ManagerTests(ManagerServer server)
        {
            mServer = server;
        }

        static string Reply(FTClient client, SocketCommand request, byte[] payload, SocketCommand response)
        {
            client.Request(request, payload);
            byte[] reply = client.Receive();
            client.Complete();
            Assert.Equal((byte)response, reply[0]);
            return Encoding.ASCII.GetString(reply, 5, reply.Length - 5);
        }

        static bool FirmwareRunning(FTClient client)
        {
            string reply = Reply(client, SocketCommand.FirmwareStatusRequest, new byte[0], SocketCommand.OperationResult);
            Assert.Equal((char)SocketCommand.FirmwareStatusResponse, reply[0]);
            return reply[1] == 1;
        }

        static void Upgrade(FTClient client, byte[] firmware, FirmwareUpgradeHeaders action, params FirmwareUpgradeHeaders[] expected)
        {
            List<FirmwareUpgradeHeaders> replies = new List<FirmwareUpgradeHeaders>();
            Func<FirmwareUpgradeHeaders> next = () => { byte[] r = client.Receive(); replies.Add((FirmwareUpgradeHeaders)r[5]); return (FirmwareUpgradeHeaders)r[5]; };
            Assert.Equal(0, client.Send(new StartFirmwareUpgradeCommand(1).ToBytes()));
            next();
            // [FileTransfer][1 part][part 1][4 bytes the server skips][name length][name][file]
            byte[] name = FTClient.Ascii("Velbero.FT.exe"), part = new byte[11 + name.Length + firmware.Length];
            part[0] = (byte)FirmwareUpgradeHeaders.FileTransfer; part[1] = 1; part[2] = 1;
            BitConverter.GetBytes(name.Length).CopyTo(part, 7);
            name.CopyTo(part, 11);
            firmware.CopyTo(part, 11 + name.Length);
            client.Request(SocketCommand.FirmwareUpgrade, part);
            Assert.Equal(0, client.Send(new FirmwareCommand(FirmwareUpgradeHeaders.FirmwareTransferComplete).ToBytes()));
            next();
            Assert.Equal(0, client.Send(new FirmwareCommand(action).ToBytes()));
            while (next() == FirmwareUpgradeHeaders.UpgradeApplied) { }
            client.Complete();
            Assert.Equal(expected, replies.ToArray());
        }

        [Fact]
        public void M1_ListensOnPort6661FiveSecondsAfterLoad()
        {
            Assert.InRange(mServer.ListeningAfter.TotalSeconds, 5, 15);
        }

        [Fact]
        public void M2_ListsUploadsDownloadsRenamesDeletesAndMakesDirectories()
        {
            Directory.CreateDirectory(ManagerServer.Work + "/handmade");
            byte[] data = new byte[2500];
            new Random(1).NextBytes(data);
            using (FTClient client = new FTClient())
            {
                byte[] path = FTClient.Ascii(@"\Storage Card\mgrtest\up.bin");
                // an upload into a folder that is not there writes nothing, and the next upload is written whole;
                // part 2 and the file request reach the server in two pieces
                foreach (byte[] to in new[] { FTClient.Ascii(@"\Storage Card\mgrtest\nofolder\up.bin"), path })
                {
                    for (int n = 1; n <= 3; n++)
                    {
                        int start = (n - 1) * 1000, size = Math.Min(1000, data.Length - start);
                        MemoryStream part = new MemoryStream();
                        part.Write(new byte[] { 3, (byte)n }, 0, 2); // 3 parts, this one n
                        if (n == 1) { part.Write(BitConverter.GetBytes(to.Length), 0, 4); part.Write(to, 0, to.Length); }
                        part.Write(data, start, size);
                        client.Request(SocketCommand.FileTransfer, part.ToArray(), n == 2 ? 9 : 0);
                    }
                    client.Complete();
                }
                Assert.False(Directory.Exists(ManagerServer.Work + "/nofolder"));
                Assert.Equal(data, File.ReadAllBytes(ManagerServer.Work + "/up.bin"));

                client.Request(SocketCommand.RequestFile, path, 9);
                MemoryStream download = new MemoryStream();
                for (byte[] p = client.Receive(); p[0] == (byte)SocketCommand.FileTransfer; p = client.Receive())
                {
                    int offset = p[6] == 1 ? 11 + BitConverter.ToInt32(p, 7) : 7;
                    download.Write(p, offset, p.Length - offset);
                }
                client.Complete();
                Assert.Equal(data, download.ToArray());

                string list = Reply(client, SocketCommand.DirectoryFileListRequest, FTClient.Ascii(@"\Storage Card\mgrtest"), SocketCommand.DirectoryFileListResponse);
                Assert.Contains("Dirhandmade|", list);
                Assert.Contains("Fileup.bin|", list);

                byte[] rename = new RenameFileRequestCommand(@"\Storage Card\mgrtest\up.bin", @"\Storage Card\mgrtest\renamed.bin").ToBytes();
                Assert.Equal("\u0001", Reply(client, SocketCommand.RenameFileRequest, CRC16.RemoveCRC16(rename).Skip(5).ToArray(), SocketCommand.RenameFileResponse));
                Assert.True(File.Exists(ManagerServer.Work + "/renamed.bin") && !File.Exists(ManagerServer.Work + "/up.bin"));
                Assert.Equal("\u0001", Reply(client, SocketCommand.DeleteFileRequest, FTClient.Ascii(@"\Storage Card\mgrtest\renamed.bin"), SocketCommand.DeleteFileResponse));
                Assert.False(File.Exists(ManagerServer.Work + "/renamed.bin"));
                Assert.Equal("\u0001", Reply(client, SocketCommand.CreateNewDirectoryRequest, FTClient.Ascii(@"\Storage Card\mgrtest\new"), SocketCommand.CreateNewDirectoryResponse));
                Assert.True(Directory.Exists(ManagerServer.Work + "/new"));
            }
        }

        [Fact]
        public void M3_AnswersTheVersionOfContrlparam()
        {
            using (FTClient client = new FTClient())
                Assert.Equal("\u00154.5.6", Reply(client, SocketCommand.ConfigParameterRequest, new byte[] { 21 }, SocketCommand.ConfigParameterResponse));
            File.AppendAllText(ManagerServer.Config, "DEBUG_FILE = false\n"); // read and closed: the firmware can write it
        }

        [Fact]
        public void M4_ReportsStartsAndKillsTheFirmware()
        {
            Directory.CreateDirectory(ManagerServer.Startup);
            File.WriteAllBytes(ManagerServer.Firmware, ManagerServer.MakeFirmware("1"));
            Velbero.FT.Manager.Firmware.KillProcess();
            using (FTClient client = new FTClient())
            {
                Assert.False(FirmwareRunning(client));
                Assert.Equal("\u0003\u0001Velbero.FT.exe started successfully", Reply(client, SocketCommand.StartFTApplication, new byte[0], SocketCommand.OperationResult));
                Thread.Sleep(500);
                Assert.True(FirmwareRunning(client));
                Assert.Equal("\u0002\u0001Velbero.FT.exe terminated successfully", Reply(client, SocketCommand.KillFTApplication, new byte[0], SocketCommand.OperationResult));
                Assert.False(FirmwareRunning(client));
            }
        }

        [Fact]
        public void M5_AppliesAnUpgradeAndRestartsTheFirmware()
        {
            Directory.CreateDirectory(ManagerServer.Startup);
            byte[] old = ManagerServer.MakeFirmware("1"), upgrade = ManagerServer.MakeFirmware("2");
            File.WriteAllBytes(ManagerServer.Firmware, old);
            using (FTClient client = new FTClient())
            {
                Upgrade(client, upgrade, FirmwareUpgradeHeaders.ApplyUpgrade, FirmwareUpgradeHeaders.ReadyToReceiveUpgrade, FirmwareUpgradeHeaders.ReadyToApplyUpgrade,
                        FirmwareUpgradeHeaders.UpgradeApplied, FirmwareUpgradeHeaders.UpgradeSuccessful);
                Assert.Equal(upgrade, File.ReadAllBytes(ManagerServer.Firmware));
                Assert.Equal(old, File.ReadAllBytes(ManagerServer.Startup + "/Backup/Velbero.FT.exe"));
                Assert.True(FirmwareRunning(client));
            }
        }

        [Fact]
        public void M5_UpgradeThatDoesNotStartFailsAndTheOldFirmwareComesBack()
        {
            Directory.CreateDirectory(ManagerServer.Startup);
            byte[] old = ManagerServer.MakeFirmware("1");
            File.WriteAllBytes(ManagerServer.Firmware, old);
            using (FTClient client = new FTClient())
            {
                Upgrade(client, Encoding.ASCII.GetBytes("not a program"), FirmwareUpgradeHeaders.ApplyUpgrade, FirmwareUpgradeHeaders.ReadyToReceiveUpgrade,
                        FirmwareUpgradeHeaders.ReadyToApplyUpgrade, FirmwareUpgradeHeaders.UpgradeApplied, FirmwareUpgradeHeaders.UpgradeFailed);
                for (int i = 0; i < 50 && !FirmwareRunning(client); i++) Thread.Sleep(100); // restored after the reply
                Assert.True(FirmwareRunning(client));
                Assert.Equal(old, File.ReadAllBytes(ManagerServer.Firmware));
                Thread.Sleep(1500); // the server checks the restored firmware each second: let that end before the next test

                // an apply with no upgrade received fails, and the firmware it stopped runs again
                Directory.Delete(ManagerServer.Startup + "/Upgrade", true);
                Assert.Equal(0, client.Send(new FirmwareCommand(FirmwareUpgradeHeaders.ApplyUpgrade).ToBytes()));
                Assert.Equal((byte)FirmwareUpgradeHeaders.UpgradeFailed, client.Receive()[5]);
                client.Complete();
                for (int i = 0; i < 50 && !FirmwareRunning(client); i++) Thread.Sleep(100);
                Assert.True(FirmwareRunning(client));
                Thread.Sleep(1500);
            }
        }

        [Fact]
        public void M5_CancelledUpgradeAppliesNothing()
        {
            Directory.CreateDirectory(ManagerServer.Startup);
            byte[] old = ManagerServer.MakeFirmware("1");
            File.WriteAllBytes(ManagerServer.Firmware, old);
            Velbero.FT.Manager.Firmware.KillProcess();
            string[] files = Directory.GetFiles(ManagerServer.Startup);
            using (FTClient client = new FTClient())
            {
                Upgrade(client, ManagerServer.MakeFirmware("2"), FirmwareUpgradeHeaders.CancelUpgrade,
                        FirmwareUpgradeHeaders.ReadyToReceiveUpgrade, FirmwareUpgradeHeaders.ReadyToApplyUpgrade, FirmwareUpgradeHeaders.UpgradeFailed);
                Assert.Equal(old, File.ReadAllBytes(ManagerServer.Firmware));
                Assert.Equal(files, Directory.GetFiles(ManagerServer.Startup));
                Assert.False(FirmwareRunning(client));
            }
        }

        [Fact]
        public void PacketWithABadCrcGetsAnInvalidAckAndIsNotCarriedOut()
        {
            byte[] packet = FTClient.Packet(SocketCommand.CreateNewDirectoryRequest, FTClient.Ascii(@"\Storage Card\mgrtest\crc"));
            packet[packet.Length - 1] ^= 0xFF;
            using (FTClient client = new FTClient(3000))
            {
                Assert.Equal(1, client.Send(packet));
                Assert.False(Directory.Exists(ManagerServer.Work + "/crc"));
                // sent again whole, as the client does after an invalid ack, it is read and carried out
                Assert.Equal("\u0001", Reply(client, SocketCommand.CreateNewDirectoryRequest, FTClient.Ascii(@"\Storage Card\mgrtest\crc"), SocketCommand.CreateNewDirectoryResponse));
            }
            Assert.True(Directory.Exists(ManagerServer.Work + "/crc"));
        }

        [Fact]
        public void MissingPathListsEmptyAndDownloadsNothing()
        {
            using (FTClient client = new FTClient(3000))
            {
                Assert.Equal("", Reply(client, SocketCommand.DirectoryFileListRequest, FTClient.Ascii(@"\Storage Card\mgrtest\none"), SocketCommand.DirectoryFileListResponse));
                client.Request(SocketCommand.RequestFile, FTClient.Ascii(@"\Storage Card\mgrtest\none.bin"));
                Assert.Throws<IOException>(() => client.Receive());
            }
            using (FTClient client = new FTClient())
                Assert.Equal("\u00154.5.6", Reply(client, SocketCommand.ConfigParameterRequest, new byte[] { 21 }, SocketCommand.ConfigParameterResponse));
        }
    }
}
