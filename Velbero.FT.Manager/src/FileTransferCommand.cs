using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections;

namespace Velbero.FT.Manager
{
    public class FilePart
    {
        public Int32 PartNumber;
        public byte[] Data;
    }

    public class FileTransferCommand : Command
    {
        private FilePart[] mFileParts;
        private String mFilePath = "";
        private int mTotalParts = 0;
        private int mPartsReceived = 0;

        private int MAX_PART_SIZE = 1000;

        public FileTransferCommand()
            : base(SocketCommand.FileTransfer)
        {

        }

        public FileTransferCommand(String pFilePath)
            : base(SocketCommand.FileTransfer)
        {
            this.mFilePath = pFilePath;
        }

        internal ArrayList ToBytesList()
        {
            ArrayList finalFileParts = new ArrayList();
            byte[] bFilePath = System.Text.Encoding.ASCII.GetBytes(mFilePath);

            if (bFilePath.Length > 870400 || !FileManager.FilePaths.IsOnStorageCard(mFilePath))
                return null;

            byte[] filedata = ReadAllBytes(mFilePath);
            double l = (double)filedata.Length;
            // The part count and numbers are one byte each: a file of more than 255 parts is sent in bigger parts
            int partSize = Math.Max(MAX_PART_SIZE, (int)Math.Ceiling(l / 255));
            double tf = l / partSize;
            tf = Math.Ceiling(tf);

            int totalfiles = (int)tf;

            int flength = filedata.Length;
            int counted = 0;
            for (int i = 0; i < totalfiles; i++)
            {
                int pSize = ((flength - counted) > partSize) ? partSize : (flength - counted);
                byte[] pData = new byte[pSize];
                byte[] bFilePart = null;
                int j = 0;

                for (int k = counted; k < (counted + pSize); k++)
                {
                    pData[j++] = filedata[k];
                }

                counted += pData.Length;

                if (i == 0)
                {
                    int magLen = 1 + 4 + 1 + 1 + 4 + bFilePath.Length + pSize;
                    bFilePart = new byte[magLen];
                    magLen += 2; // for CRC16
                    byte[] plen = BitConverter.GetBytes(magLen);

                    bFilePart[0] = (byte)SocketCommand.FileTransfer;
                    Array.Copy(plen, 0, bFilePart, 1, 4);

                    bFilePart[5] = (byte)totalfiles;
                    bFilePart[6] = (byte)(i + 1);

                    byte[] pathLength = BitConverter.GetBytes(bFilePath.Length);
                    pathLength.CopyTo(bFilePart, 7);
                    bFilePath.CopyTo(bFilePart, 11);
                    pData.CopyTo(bFilePart, 11 + bFilePath.Length);
                }
                else
                {
                    bFilePart = new byte[1 + 4 + 1 + 1 + pSize];
                    int magLen = bFilePart.Length + 2; // for CRC16
                    byte[] plen = BitConverter.GetBytes(magLen);

                    bFilePart[0] = (byte)SocketCommand.FileTransfer;
                    Array.Copy(plen, 0, bFilePart, 1, 4);

                    bFilePart[5] = (byte)totalfiles;
                    bFilePart[6] = (byte)(i + 1);

                    pData.CopyTo(bFilePart, 7);
                }

                bFilePart = this.AddCRC16(bFilePart);
                finalFileParts.Add(bFilePart);
            }

            return finalFileParts;
        }

        private byte[] ReadAllBytes(string pPath)
        {
            byte[] buffer;
            // READ ALL FILE CONTENTS
            using (FileStream fs = new FileStream(pPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                int length = (int)fs.Length;  // get file length
                buffer = new byte[length];            // create buffer
                BinaryReader reader = new BinaryReader(fs);
                buffer = reader.ReadBytes(length);
            }
            // READ ALL FILE CONTENTS
            return buffer;
        }

        public void ProcessBytes(byte[] pBytes)
        {
            try
            {
                byte[] bLength = new byte[4];
                Array.Copy(pBytes, 1, bLength, 0, 4);
                Int32 length = BitConverter.ToInt32(bLength, 0);

                if (mTotalParts == 0)
                {
                    mTotalParts = pBytes[5];
                    mFileParts = new FilePart[mTotalParts];
                }

                FilePart fPart = new FilePart();
                fPart.PartNumber = pBytes[6];

                if (fPart.PartNumber == 1)
                {
                    Int32 pathLen = BitConverter.ToInt32(pBytes, 7);

                    this.mFilePath = System.Text.Encoding.ASCII.GetString(pBytes, 11, pathLen);
                    Int32 dataLen = length - 11 - pathLen;
                    fPart.Data = new byte[dataLen];
                    Array.Copy(pBytes, 11 + pathLen, fPart.Data, 0, dataLen);
                }
                else
                {
                    fPart.Data = new byte[length - 7];
                    Array.Copy(pBytes, 7, fPart.Data, 0, length - 7);
                }

                this.mFileParts[fPart.PartNumber - 1] = fPart;
                mPartsReceived++;

                if (mPartsReceived == mTotalParts)
                {
                    for (int i = 1; i <= mTotalParts; i++)
                    {
                        FilePart fpart = this.mFileParts[i - 1];
                        if (fpart != null)
                        {
                            FileStream fs = null;

                            if (i == 1)
                            {
                                if (!FileManager.FilePaths.IsOnStorageCard(mFilePath))
                                {
                                    throw new ArgumentException("Invalid path: " + mFilePath);
                                }
                                if (File.Exists(mFilePath))
                                {
                                    String backup_path = mFilePath + ".bak";
                                    if (File.Exists(backup_path))
                                    {
                                        File.Delete(backup_path);
                                    }

                                    try
                                    {
                                        File.Move(mFilePath, backup_path);
                                    }
                                    catch (Exception)
                                    { }
                                }
                                fs = File.Open(mFilePath, FileMode.Create, FileAccess.Write, FileShare.Write);
                            }
                            else
                            {
                                fs = File.Open(mFilePath, FileMode.Append);
                            }

                            if (fs != null)
                            {
                                using (BinaryWriter writer = new BinaryWriter(fs))
                                {
                                    writer.Write(fpart.Data, 0, fpart.Data.Length);
                                }
                            }
                        }
                    }

                    mFilePath = "";
                    mTotalParts = 0;
                    mPartsReceived = 0;
                    mFileParts = null;
                }
            }
            catch (Exception)
            {
                // The transfer is dropped, so that the next one starts with its own parts
                mFilePath = "";
                mTotalParts = 0;
                mPartsReceived = 0;
                mFileParts = null;
            }
        }

        private FilePart GetFilePart(Int32 pPartNumber)
        {
            FilePart fpart = null;
            for (Int32 i = 0; i < this.mTotalParts; i++)
            {
                fpart = mFileParts[i];
                if (fpart.PartNumber == pPartNumber)
                {
                    return fpart;
                }
            }
            return null;
        }
    }
}
