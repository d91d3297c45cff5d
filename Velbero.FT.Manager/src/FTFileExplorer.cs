/*
 * Handles file-system requests from the connected client, which are deleting a file, renaming a
 * file and creating a directory. ProcessBytes dispatches on the first byte of the packet. Each
 * handler parses its request command and rejects paths that are not on the storage card, using
 * FileManager.FilePaths.IsOnStorageCard. It then performs the operation, confirms the result on
 * disk and sends a response carrying IsSuccess through the shared SocketServer. A handler's return
 * value reports whether parsing and sending worked, not whether the file operation succeeded.
 */
using System;
using System.IO;

namespace Velbero.FT.Manager
{
	public class FTFileExplorer
	{
        /// <summary>
        /// Every response goes out through this server's SendData, which queues the bytes and waits
        /// for the client's CRC acknowledgement.
        /// </summary>
        private SocketServer mSocketServer;

        public FTFileExplorer(SocketServer pSocketServer)
		{
            mSocketServer = pSocketServer;
		}

        /// <summary>
        /// Returns false for an empty array (pData[0] throws and is caught), for any command not
        /// listed, and for any exception from a handler.
        /// </summary>
        public bool ProcessBytes(byte[] pData)
        {
            try
            {
                // The cast does not validate the byte, so values outside the three cases fall
                // through to return false.
                SocketCommand command = (SocketCommand)pData[0];

                switch (command)
                {
                    case SocketCommand.DeleteFileRequest:
                        return DeleteFile(pData);
                    case SocketCommand.RenameFileRequest:
                        return RenameFile(pData);
                    case SocketCommand.CreateNewDirectoryRequest:
                        return CreateNewDirectory(pData);
                };
            }
            catch (Exception)
            { }
            return false;
        }

        public bool RenameFile(byte[] pData)
        {
            RenameFileRequestCommand recievedCommand = new RenameFileRequestCommand();

            /// Parse the incoming data
            if (recievedCommand.ProcessBytes(pData))
            {
                // An empty source path produces no response at all, and the caller gets false.
                if (recievedCommand.FilePath != string.Empty)
                {
                    RenameFileResponseCommand cmd = new RenameFileResponseCommand();

                    /// Check whether the file exists
                    FileInfo file = new FileInfo(recievedCommand.FilePath);
                    if (file.Exists)
                    {
                        try
                        {
                            // Both the source and the destination must be on the storage card. The
                            // exception is caught below and reported as IsSuccess = false instead
                            // of propagating.
                            if (!FileManager.FilePaths.IsOnStorageCard(recievedCommand.FilePath) || !FileManager.FilePaths.IsOnStorageCard(recievedCommand.NewFilePath))
                            {
                                throw new ArgumentException("Invalid path: " + recievedCommand.FilePath + " or " + recievedCommand.NewFilePath);
                            }
                            /// Rename the file
                            file.MoveTo(recievedCommand.NewFilePath);

                            // The move counts as a success only if the destination exists
                            // afterwards.
                            if (File.Exists(recievedCommand.NewFilePath))
                            {
                                cmd.IsSuccess = true;
                            }
                            else
                            {
                                cmd.IsSuccess = false;
                            }
                        }
                        catch (Exception)
                        {
                            cmd.IsSuccess = false;
                        }
                    }
                    else
                    {
                        // A missing source file gets the same IsSuccess = true answer as a
                        // completed rename, and the storage-card check is never reached.
                        cmd.IsSuccess = true;
                    }

                    /// Send Response
                    byte[] buffer = cmd.ToBytes();
                    // The return value is SendData's result, independent of cmd.IsSuccess.
                    return mSocketServer.SendData(buffer);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool DeleteFile(byte[] pData)
		{
            DeleteFileRequestCommand recievedCommand = new DeleteFileRequestCommand();

            // Parse the incoming data
            if (recievedCommand.ProcessBytes(pData))
            {
                // An empty path falls through to return false without sending a response.
                if (recievedCommand.FilePath != string.Empty)
                {
                    DeleteFileResponseCommand cmd = new DeleteFileResponseCommand();

                    /// Check whether the file exists
                    FileInfo file = new FileInfo(recievedCommand.FilePath);
                    if (file.Exists)
                    {
                        /// If the file exists then delete it
                        try
                        {
                            if (!FileManager.FilePaths.IsOnStorageCard(recievedCommand.FilePath))
                            {
                                throw new ArgumentException("Invalid path: " + recievedCommand.FilePath);
                            }
                            file.Delete();
                            // The deletion is confirmed by checking that the path no longer
                            // exists.
                            if (!File.Exists(recievedCommand.FilePath))
                            {
                                cmd.IsSuccess = true;
                            }
                            else
                            {
                                cmd.IsSuccess = false;
                            }
                        }
                        catch (Exception)
                        {
                            cmd.IsSuccess = false;
                        }
                    }
                    else
                    {
                        // A file that is already absent is answered as a successful delete.
                        cmd.IsSuccess = true;
                    }

                    /// Send Response
                    byte[] buffer = cmd.ToBytes();
                    return mSocketServer.SendData(buffer);
                }
            }

            return false;
		}

        public bool CreateNewDirectory(byte[] pData)
        {
            NewDirectoryRequestCommand recievedCommand = new NewDirectoryRequestCommand();

            /// Parse the incoming data
            if (recievedCommand.ProcessBytes(pData))
            {
                if (recievedCommand.DirectoryPath != string.Empty)
                {
                    // cmd.IsSuccess is only ever set to true, when the directory exists
                    // afterwards. A rejected path or any exception leaves it untouched and still
                    // sends the response.
                    NewDirectoryResponseCommand cmd = new NewDirectoryResponseCommand();

                    try
                    {
                        if (!FileManager.FilePaths.IsOnStorageCard(recievedCommand.DirectoryPath))
                        {
                            throw new ArgumentException("Invalid path: " + recievedCommand.DirectoryPath);
                        }
                        // Directory.CreateDirectory does not fail if the directory already exists,
                        // so an existing directory is reported as a success.
                        Directory.CreateDirectory(recievedCommand.DirectoryPath);

                        if(Directory.Exists(recievedCommand.DirectoryPath))
                        {
                            cmd.IsSuccess = true;
                        }
                    }
                    catch
                    {}

                    /// Send Response
                    byte[] buffer = cmd.ToBytes();
                    return mSocketServer.SendData(buffer);
                }
            }

            return false;
        }
    }
}
