using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Velbero.FT.Manager
{
    public class DirectoryFileListResponseCommand : Command
    {
        private String mDirectoryName;
        private String[] mFileFolderList;

        public String[] FileFolderList
        {
            get { return mFileFolderList; }
        }

        public DirectoryFileListResponseCommand()
            : base(SocketCommand.DirectoryFileListResponse)
        {
            Buffer = new byte[1];
        }

        public DirectoryFileListResponseCommand(String pDirectoryName)
            : base(SocketCommand.DirectoryFileListResponse)
        {
            this.mDirectoryName = pDirectoryName;
        }

        public override byte[] ToBytes()
        {
            try{
                String filelist = String.Empty;

                if (mDirectoryName.EndsWith("\\"))
                    mDirectoryName = mDirectoryName.Remove(mDirectoryName.Length - 1, 1);

                DirectoryInfo dirinfo = new DirectoryInfo(mDirectoryName);
                if (dirinfo.Exists && FileManager.FilePaths.IsOnStorageCard(mDirectoryName))
                {
                    foreach (FileSystemInfo fsinfo in dirinfo.GetFileSystemInfos())
                    {
                        if (fsinfo.GetType() == typeof(System.IO.DirectoryInfo))
                        {
                            filelist += "Dir" + fsinfo.Name + "|";
                        }
                        else if (fsinfo.GetType() == typeof(System.IO.FileInfo))
                        {
                            filelist += "File" + fsinfo.Name + "|";
                        }
                    }
                }

                byte[] bFilePath = System.Text.Encoding.ASCII.GetBytes(filelist);
                byte[] buffer = new byte[5 + bFilePath.Length];
                mLength = buffer.Length + 2;
                byte[] lbytes = BitConverter.GetBytes(mLength);
                buffer[0] = Convert.ToByte((int)mCommand);
                Array.Copy(lbytes, 0, buffer, 1, 4);

                bFilePath.CopyTo(buffer, 5);

                buffer = this.AddCRC16(buffer);

                return buffer;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public byte[] ProcessBytes(byte[] pBytes)
        {
            try
            {
                byte[] mlen = new byte[4];
                Array.Copy(pBytes, 1, mlen, 0, 4);
                Int32 length = BitConverter.ToInt32(mlen, 0);
                Int32 count = length - 5;
                byte[] filelist = new byte[count];
                Array.Copy(pBytes, 5, filelist, 0, count);
                this.mFileFolderList = System.Text.Encoding.ASCII.GetString(filelist, 0, filelist.Length).Split(new Char[] { '|' });
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
