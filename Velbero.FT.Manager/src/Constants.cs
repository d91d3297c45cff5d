/*
 * Shared constants: the firmware executable name, the socket receive timeout and retry count, and
 * the loopback address and the ports for monitor and server listening.
 */
using System;

namespace Velbero.FT.Manager
{
    public class Constants
    {
        public const string FIRMWARE_APP_NAME = "Velbero.FT.exe";
        
        // Socket Receive Time Out in Milli Seconds
        public const Int32 SocketReceiveTimeout = 10000;
        public const int SocketReceiveMaxRetryCount = 3;

        public const string MonitorListeningIP = "127.0.0.1";
        public const Int32 MonitorListeningPort = 6660;
        public const Int32 ServerListeningPort = 6661;
    }
}
