/*
 * Appends, strips and checks a two-byte CRC trailer on packets, with the checksum itself computed
 * by Velbero.RTComCRC.CRC16.GetCRC16 as a low and a high byte. AddCRC16 writes the low byte before
 * the high byte at the end, and CheckCRC16 expects that same order. RemoveCRC16 drops the trailer
 * and also rewrites the Int32 length at offset 1, so it assumes the command-byte-then-length
 * layout the command classes here write.
 */
using System;
using System.Text;

namespace Velbero.FT.Manager
{
    public class CRC16
    {
        public CRC16()
        { }

        /// <summary>
        /// Returns a new array two bytes longer and leaves the caller's array as it was. A 10-byte
        /// packet comes back as 12 bytes, with the CRC low byte at index 10 and the high byte at
        /// 11.
        /// </summary>
        public static byte[] AddCRC16(byte[] pBytes)
        {
            byte crc16Lo = 0;
            byte crc16Hi = 0;

            Velbero.RTComCRC.CRC16.GetCRC16(pBytes, ref crc16Lo, ref crc16Hi);

            byte[] bytes = new byte[pBytes.Length];
            Array.Copy(pBytes, 0, bytes, 0, bytes.Length);

            pBytes = new byte[bytes.Length + 2];
            Array.Copy(bytes, 0, pBytes, 0, bytes.Length);

            pBytes[pBytes.Length - 2] = crc16Lo;
            pBytes[pBytes.Length - 1] = crc16Hi;

            return pBytes;
        }

        /// <summary>
        /// Does not verify the CRC. Needs at least 7 bytes (5-byte header plus trailer) or
        /// Array.Copy throws.
        /// </summary>
        public static byte[] RemoveCRC16(byte[] pBytes)
        {
            byte[] dataBytes = new byte[pBytes.Length - 2];
            Array.Copy(pBytes, 0, dataBytes, 0, dataBytes.Length);

            /* Modify the length in the command byte*/
            byte[] lengthBytes = new byte[4];
            Array.Copy(dataBytes, 1, lengthBytes, 0, 4);
            Int32 length = System.BitConverter.ToInt32(lengthBytes, 0);
            // The stored length counts the trailer, so it drops by two with it, e.g. 14 becomes
            // 12.
            length = length - 2;
            lengthBytes = System.BitConverter.GetBytes(length);
            Array.Copy(lengthBytes, 0, dataBytes, 1, 4);


            return dataBytes;
        }

        /// <summary>
        /// Recomputes the CRC over all but the last two bytes and compares both bytes. An array
        /// shorter than two bytes throws.
        /// </summary>
        public static bool CheckCRC16(byte[] pBytes)
        {
            byte crc16Lo = 0;
            byte crc16Hi = 0;
            byte checkLo = 0;
            byte checkHi = 0;

            byte[] dataBytes = new byte[pBytes.Length - 2];
            Array.Copy(pBytes, 0, dataBytes, 0, dataBytes.Length);

            Velbero.RTComCRC.CRC16.GetCRC16(dataBytes, ref crc16Lo, ref crc16Hi);

            checkLo = pBytes[pBytes.Length - 2];
            checkHi = pBytes[pBytes.Length - 1];

            if ((checkLo == crc16Lo) && (checkHi == crc16Hi))
                return true;
            else
                return false;

        }
    }
}
