/*
 * Receives firmware upgrade packets, rebuilds the uploaded files in the Upgrade folder under
 * \Storage Card\Startup, swaps them into place and checks that the firmware comes back up.
 * ProcessBytes reads the step from byte 5 and dispatches it. StartUpgrade empties the Backup and
 * Upgrade folders, FileTransfer packets are collected per file until all parts arrive and are then
 * written out, FirmwareTransferComplete reports whether any file failed, and ApplyUpgrade moves
 * current files to Backup and upgrade files into Startup. Killing, starting and probing the
 * firmware are left to the host through events, and progress goes back to the client as
 * FirmwareCommand replies. After a restart, one-shot timers poll the status once a second on
 * thread-pool threads, and a failed start restores the Backup files.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Velbero.FT.Manager;
using System.Threading;

namespace Velbero.FT.Manager
{
    /// <summary>
    /// State for one incoming file lives in the part fields and is reset after that file is written
    /// or fails, while the upgrade-wide failure flag lasts until the next StartUpgrade.
    /// </summary>
    public class FirmwareUpgradeManager
    {
        #region "Private Members"

        /// <summary>
        /// Count of files announced by the StartUpgrade packet.
        /// </summary>
        short mTotalFilesExpected = 0;
        /// <summary>
        /// Target path for the file being received; it is set from part 1's name and cleared after
        /// the file is written.
        /// </summary>
        string mCurrentFilePath;
        /// <summary>
        /// Part count of the file in progress, taken from byte 6 of its first packet; 0 means no
        /// file is in progress, so the next FileTransfer packet starts a new one.
        /// </summary>
        int mTotalParts = 0;
        /// <summary>
        /// FileTransfer packets counted for the current file; the file is written when this reaches
        /// mTotalParts.
        /// </summary>
        int mPartsReceived = 0;
        /// <summary>
        /// Parts of the current file, indexed by part number minus one, so part 1 sits in slot 0.
        /// </summary>
        FilePart[] mFileParts;
        /// <summary>
        /// Set only when a file transfer throws and cleared only by StartFirmwareUpgrade, so one
        /// bad file makes FirmwareTransferComplete answer UpgradeFailed.
        /// </summary>
        bool mIsFileTransferFailed = false;

        /// <summary>
        /// Every reply to the client is sent through this server.
        /// </summary>
        SocketServer mSocketServer;
        /// <summary>
        /// One-shot timer (period Timeout.Infinite) that drives status polling; each retry replaces
        /// it with a new timer.
        /// </summary>
        System.Threading.Timer mFirmwareStatusTimer;
        /// <summary>
        /// Failed status checks in the current polling run; it is reset to 0 before each run.
        /// </summary>
        short mFirmwareStatusCheckRetryCount = 0; 

        #endregion

        #region "Events"

        public delegate void FirmwareUpgradeCompleteEventHandler();
        public delegate void KillFirmwareEventHandler();
        public delegate void StartFirmwareEventHandler();
        /// <summary>
        /// With several subscribers, the caller sees the out value left by the last handler
        /// invoked.
        /// </summary>
        public delegate void GetFirmwareStatusEventHandler(out FirmwareStatus pStatus);
        
        public event FirmwareUpgradeCompleteEventHandler FirmwareUpgradeCompleted;
        public event KillFirmwareEventHandler KillFirmware;
        public event StartFirmwareEventHandler StartFirmware;
        public event GetFirmwareStatusEventHandler GetFirmwareStatus;

        #endregion

        #region "Constructor"

        /// <summary>
        /// Keeps only the socket server; the part fields start at their declared defaults.
        /// </summary>
        public FirmwareUpgradeManager(SocketServer pSocketServer)
        {
            mTotalFilesExpected = 0;
            mSocketServer = pSocketServer;
        }

        #endregion

        #region "Public Methods"

        /// <summary>
        /// Returns null on every path; replies go to the client through SendCommandToClient
        /// instead.
        /// </summary>
        public byte[] ProcessBytes(byte[] pBytes)
        {
            try
            {
                // Bytes 1 to 4 hold the packet length as an Int32 in the machine's byte order, and
                // byte 5 holds the upgrade step; byte 0 is the socket command the caller already
                // dispatched on.
                byte[] lengthBytes = new byte[4];
                Array.Copy(pBytes, 1, lengthBytes, 0, 4);
                Int32 length = BitConverter.ToInt32(lengthBytes, 0);

                FirmwareUpgradeHeaders header = (FirmwareUpgradeHeaders)(pBytes[5]);

                // A header value with no matching case falls out of the switch and is ignored.
                switch (header)
                {
                    case FirmwareUpgradeHeaders.StartUpgrade:
                        // StartUpgrade carries the file count as an Int16 in bytes 6 and 7.
                        byte[] filesBytes = new byte[2];
                        filesBytes[0] = pBytes[6];
                        filesBytes[1] = pBytes[7];
                        short totalFiles = BitConverter.ToInt16(filesBytes, 0);

                        StartFirmwareUpgrade(totalFiles);

                        break;
                    case FirmwareUpgradeHeaders.FileTransfer:
    
                        // The whole packet is passed on because ProcessFileTransfer reads its own
                        // offsets from the start of the buffer.
                        ProcessFileTransfer( pBytes);
                        
                        break;

                    case FirmwareUpgradeHeaders.FirmwareTransferComplete:

                        ProcessFirmwareTransferComplete();

                        break;

                    case FirmwareUpgradeHeaders.ApplyUpgrade:
                        ApplyUpgrade();
                        break;

                    case FirmwareUpgradeHeaders.CancelUpgrade:
                        CancelUpgrade();
                        break;
                }

            }
            catch (Exception ex)
            { 
            }

            // An exception in any step is caught above, so the caller sees no error and gets null
            // as for any other packet.
            return null;
        }

        /// <summary>
        /// Returns true once the files are swapped and polling has started; an exception during the
        /// swap sends UpgradeFailed and starts the restore instead, returning false.
        /// </summary>
        private bool ApplyUpgrade()
        {
            try
            {
                //Kill Fimware
                OnKillFirmware();
                
                // StartFirmwareUpgrade emptied Backup, so after this loop it holds the files this
                // upgrade replaced.
                DirectoryInfo backupDir = new DirectoryInfo(@"\Storage Card\Startup\Backup");
                //Move each current file that an upgrade file replaces to the backup directory
                
                string[] files = System.IO.Directory.GetFiles(@"\Storage Card\Startup\Upgrade");
                foreach (string file in files)
                {
                    FileInfo upgradeFileInfo = new FileInfo(file);
                    // A file with the same name in Startup means the upgrade replaces an existing
                    // file.
                    FileInfo currentFileInfo = new FileInfo(@"\Storage Card\Startup\" + @"\" + upgradeFileInfo.Name);

                    if (currentFileInfo.Exists)
                    {
                        string backupFilePath = backupDir.FullName + @"\" + upgradeFileInfo.Name;
                        currentFileInfo.MoveTo(backupFilePath);
                    }

                    string currentFilePath = @"\Storage Card\Startup\" + @"\" + upgradeFileInfo.Name;

                    // FileInfo.MoveTo does not overwrite, so the target must be absent before the
                    // upgrade file is moved in.
                    if (File.Exists(currentFilePath))
                    {
                        File.Delete(currentFilePath);
                    }

                    upgradeFileInfo.MoveTo(currentFilePath);                    
                }

                // UpgradeApplied is reported before the restart; the form's IsResponseExpected
                // returns false for this header.
                SendCommandToClient(FirmwareUpgradeHeaders.UpgradeApplied);

                //Restart firmware
                OnStartFirmware();

                //Check if Firmware is successfully applied
                mFirmwareStatusCheckRetryCount = 0;
                // The first check runs 1000 ms later, and CheckFirmwareStatus schedules each
                // further one.
                mFirmwareStatusTimer = new System.Threading.Timer(new TimerCallback(CheckFirmwareStatus), null, 1000, Timeout.Infinite);

                return true;
            }
            catch (Exception ex)
            {            
                // Files already moved stay where they are; RestoreBackupFirmware copies the
                // backed-up ones back over them.
                SendCommandToClient(FirmwareUpgradeHeaders.UpgradeFailed );

                //Restore firmware to the old version and restart it
                RestoreBackupFirmware();
            }

            return false;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Trace: ApplyUpgrade sets the count to 0, each failed check
        /// adds 1, and the 11th failed check makes it 11, which exceeds 10, so polling gives up
        /// after about 11 seconds.
        /// </summary>
        private void CheckFirmwareStatus(Object state)
        {
            FirmwareStatus status = FirmwareStatus.Unknown;
            OnGetFirmwareStatus(out status);

            // Unknown counts as not started, so with no status handler every check fails and the
            // run ends in a restore.
            if (status == FirmwareStatus.Started)
            {
                //Firmware upgrade successful
                mFirmwareStatusTimer.Dispose();
                mFirmwareStatusTimer = null;

                SendCommandToClient(FirmwareUpgradeHeaders.UpgradeSuccessful);
            }
            else
            {
                //Try to check firmware status every second
                mFirmwareStatusTimer = new System.Threading.Timer(new TimerCallback(CheckFirmwareStatus), null, 1000, Timeout.Infinite);
                mFirmwareStatusCheckRetryCount++;

                //After 10 retries no luck starting firmware
                //Firmware upgrade failed
                //Restore firmware to the old version
                if (mFirmwareStatusCheckRetryCount > 10)
                {
                    // The timer created just above is disposed before it fires, which ends the
                    // polling.
                    mFirmwareStatusTimer.Dispose();
                    mFirmwareStatusTimer = null;

                    SendCommandToClient(FirmwareUpgradeHeaders.UpgradeFailed);

                    // The client is told about the failure before the old files are put back.
                    RestoreBackupFirmware();
                }
            }
        }

        /// <summary>
        /// Copies rather than moves, so Backup keeps its files until the next StartUpgrade empties
        /// it. Only files the upgrade replaced are restored; a file the upgrade added with no
        /// earlier counterpart stays in Startup.
        /// </summary>
        private void RestoreBackupFirmware()
        {
            try
            {
                DirectoryInfo backupDir = new DirectoryInfo(@"\Storage Card\Startup\Backup");
                FileInfo[] backupfiles = backupDir.GetFiles();

                foreach (FileInfo backupFileInfo in backupfiles)
                {
                    string currentFilePath = @"\Storage Card\Startup\" + @"\" + backupFileInfo.Name;
                    if (File.Exists(currentFilePath))
                    {
                        File.Delete(currentFilePath);
                    }

                    // With overwrite set to true, the copy replaces the target even if the delete
                    // above left it in place.
                    backupFileInfo.CopyTo(currentFilePath, true);
                }

                OnStartFirmware();

                mFirmwareStatusCheckRetryCount = 0;
                // Polls the restored firmware in the same way, but sends nothing to the client
                // whatever the outcome.
                mFirmwareStatusTimer = new System.Threading.Timer(new TimerCallback(CheckRestoredFirmwareStatus), null, 1000, Timeout.Infinite);
            }
            catch (Exception ex)
            {
                //Restart the firmware that is there
                OnStartFirmware();
            }
        }

        private void CheckRestoredFirmwareStatus(Object state)
        {
            FirmwareStatus status = FirmwareStatus.Unknown;
            OnGetFirmwareStatus(out status);

            if (status == FirmwareStatus.Started)
            {
                //Restored firmware started
                mFirmwareStatusTimer.Dispose();
                mFirmwareStatusTimer = null;
            }
            else
            {
                //Try to check firmware status every second
                mFirmwareStatusTimer = new System.Threading.Timer(new TimerCallback(CheckRestoredFirmwareStatus), null, 1000, Timeout.Infinite);
                mFirmwareStatusCheckRetryCount++;

                //After 10 retries no luck starting firmware
                if (mFirmwareStatusCheckRetryCount > 10)
                {
                    // Giving up here leaves the firmware as it is; no further restore or message
                    // follows.
                    mFirmwareStatusTimer.Dispose();
                    mFirmwareStatusTimer = null;
                }
            }
        }

        /// <summary>
        /// Raises KillFirmware; with no subscriber nothing is killed and no wait happens, and
        /// ApplyUpgrade still goes on to move the files.
        /// </summary>
        void OnKillFirmware()
        {
            if (KillFirmware != null)
            {
                KillFirmware();
                //Wait for a second to allow process to terminate
                System.Threading.Thread.Sleep(1000);
            }
        }

        void OnStartFirmware()
        {
            if (StartFirmware != null)
            {
                StartFirmware();
            }
        }

        /// <summary>
        /// Falls back to Unknown when nothing is subscribed, so the out parameter is always
        /// assigned.
        /// </summary>
        void OnGetFirmwareStatus(out FirmwareStatus pStatus)
        {
            if (GetFirmwareStatus != null)
            {
                GetFirmwareStatus(out pStatus);
            }
            else
            {
                pStatus = FirmwareStatus.Unknown;
            }
        }

        #endregion

        #region "Private Methods"

        /// <summary>
        /// Wraps the header in a FirmwareCommand and returns whatever SendData reports.
        /// </summary>
        bool SendCommandToClient(FirmwareUpgradeHeaders pHeader)
        {
            FirmwareCommand command = new FirmwareCommand(pHeader);
            byte[] bytes = command.ToBytes();
            return mSocketServer.SendData(bytes);
        }

        /// <summary>
        /// Only reports UpgradeFailed; files already received stay in the Upgrade folder until the
        /// next StartUpgrade.
        /// </summary>
        bool CancelUpgrade()
        {
            return SendCommandToClient(FirmwareUpgradeHeaders.UpgradeFailed);
        }

        bool ProcessFirmwareTransferComplete()
        {
            // The failure flag decides the reply: true gives UpgradeFailed and false gives
            // ReadyToApplyUpgrade.
            return SendCommandToClient(mIsFileTransferFailed ? FirmwareUpgradeHeaders.UpgradeFailed : FirmwareUpgradeHeaders.ReadyToApplyUpgrade);
        }

        /// <summary>
        /// Clears the failure flag and empties both working folders before replying
        /// ReadyToReceiveUpgrade, so files left from an earlier attempt can be neither applied nor
        /// restored.
        /// </summary>
        bool StartFirmwareUpgrade(short pTotalFilesExpected)
        {
            mTotalFilesExpected = pTotalFilesExpected;
            mIsFileTransferFailed = false;

            //Empty the Backup folder; ApplyUpgrade moves the replaced files into it
            BackupFirmware();

            DirectoryInfo updateDir = new DirectoryInfo(@"\Storage Card\Startup\Upgrade");
            // Delete(true) removes the folder together with its contents, and Create then leaves
            // it empty.
            if (updateDir.Exists)
            {
                updateDir.Delete(true);
            }

            updateDir.Create();

            return SendCommandToClient(FirmwareUpgradeHeaders.ReadyToReceiveUpgrade );
        }

        /// <summary>
        /// Copies nothing: it deletes Backup with its contents, recreates it empty, and returns
        /// true unless a folder operation throws.
        /// </summary>
        bool BackupFirmware()
        {
            DirectoryInfo currentFirmwareDir = new DirectoryInfo(@"\Storage Card\Startup\" );
            DirectoryInfo backupDir = new DirectoryInfo(@"\Storage Card\Startup\Backup");

            if (backupDir.Exists) 
            { 
                backupDir.Delete(true); 
            }

            backupDir.Create();

            return true;
        }

        /// <summary>
        /// Raises FirmwareUpgradeCompleted if anyone has subscribed, then returns true.
        /// </summary>
        bool CompleteFirmwareUpgrade()
        {
            if (FirmwareUpgradeCompleted != null)
            {
                FirmwareUpgradeCompleted();
            }

            return true;
        }

        /// <summary>
        /// Layout, read by offset from the packet start: byte 6 gives the file's total parts and
        /// byte 7 this part's number. Part 1 adds an Int32 name length at bytes 12 to 15, the ASCII
        /// name from byte 16 and then data; every other part carries data from byte 8.
        /// </summary>
        void ProcessFileTransfer(byte[] pBytes)
        {
            try
            {
                byte[] lengthBytes = new byte[4];
                Array.Copy(pBytes, 1, lengthBytes, 0, 4);
                Int32 length = BitConverter.ToInt32(lengthBytes, 0);

                if (mTotalParts == 0)
                {
                    // Only a file's first packet sets the part count and the array, and byte 6 of
                    // later packets is not read; because the count is one byte, a file has at most
                    // 255 parts.
                    mTotalParts = pBytes[6];
                    mFileParts = new FilePart[mTotalParts];
                }

                FilePart filePart = new FilePart();
                filePart.PartNumber = pBytes[7];

                if (filePart.PartNumber == 1)
                {
                    // Example: with a length of 100 and a name length of 10, the name occupies
                    // bytes 16 to 25 and 74 data bytes occupy bytes 26 to 99.
                    Int32 nameLength = BitConverter.ToInt32( pBytes, 12 );        
                    Int32 fileDataStartIndex = 16 + nameLength;
                    Int32 fileDataLength = length - 16 - nameLength;

                    filePart.Data = new byte[fileDataLength];
                    Array.Copy(pBytes, fileDataStartIndex, filePart.Data, 0, fileDataLength);
                    
                    string fileName = Encoding.ASCII.GetString(pBytes, 16, nameLength);
                    // Rejects an empty name, any name with a directory part, and . or .., so the
                    // file can land only directly in the Upgrade folder; the throw is caught below
                    // and marks the transfer failed.
                    if (fileName.Length == 0 || fileName != Path.GetFileName(fileName) || fileName == "." || fileName == "..")
                    {
                        throw new ArgumentException("Invalid file name: " + fileName);
                    }
                    mCurrentFilePath = @"\Storage Card\Startup\Upgrade\" + fileName;

                }
                else
                {
                    Int32 startIndex = 8;
                    // Example: a 108-byte packet carries 100 data bytes starting at byte 8.
                    Int32 fileDataLength = length - 8;

                    filePart.Data = new byte[fileDataLength];                    
                    Array.Copy(pBytes, startIndex, filePart.Data, 0, length - 8);
                }

                // Part number 0, or a number above the part count, falls outside the array; the
                // exception is caught below and marks the transfer failed. A repeated part number
                // overwrites its slot but is counted again.
                mFileParts[filePart.PartNumber - 1] = filePart;
                mPartsReceived++;

                // Parts are written in part-number order whatever order they arrived in, and any
                // slot still null is skipped.
                if (mPartsReceived == mTotalParts)
                {
                    for (Int32 partNumber = 1; partNumber <= mTotalParts; partNumber++)
                    {
                        FilePart part = mFileParts[partNumber - 1];

                        if (part != null)
                        {
                            FileStream fileStream = null;
                            // Part 1 starts a fresh file and every later part opens it in Append
                            // mode, so the file is built with one open and close per part.
                            if (partNumber == 1)
                            {
                                //Overwritte if file exists
                                if (File.Exists(mCurrentFilePath))
                                {
                                    File.Delete(mCurrentFilePath);
                                }

                                fileStream = File.Open(mCurrentFilePath, FileMode.Create, FileAccess.Write, FileShare.Write);
                            }
                            else
                            {
                                fileStream = File.Open(mCurrentFilePath, FileMode.Append);
                            }

                            if (fileStream != null)
                            {
                                // Disposing the writer also closes fileStream, which releases the
                                // file before the next part opens it.
                                using (BinaryWriter writer = new BinaryWriter(fileStream))
                                {
                                    writer.Write(part.Data, 0, part.Data.Length);
                                }
                            }
                        }
                    }
                    // These resets make the next FileTransfer packet count as the first packet of
                    // a new file.
                    mCurrentFilePath = "";

                    mTotalParts = 0;
                    mPartsReceived = 0;

                    mFileParts = null;
                }
            }
            catch (Exception ex)
            {
                //The upgrade is not complete: the next file starts with its own parts
                mIsFileTransferFailed = true;
                mTotalParts = 0;
                mPartsReceived = 0;
                mFileParts = null;
            }
        }

        /// <summary>
        /// Scans the slots in order and returns the part whose PartNumber matches, or null when
        /// none does.
        /// </summary>
        FilePart GetFilePart(int pPartNumber)
        {
            FilePart part = null;

            for (Int32 i = 0; i < mTotalParts; i++)
            {
                part = mFileParts[i];
                if (part.PartNumber == pPartNumber)
                {
                    return part;
                }
            }

            return null;
        }
        #endregion
    }
}
