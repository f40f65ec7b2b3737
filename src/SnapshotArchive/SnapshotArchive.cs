/*
 * Keeps a single archive file of document snapshots: a header, then a chain of entry headers, each
 * followed by that snapshot's stored bytes, which are LZW-compressed when that makes them smaller.
 * DocumentArchive holds an in-memory list of ArchiveEntry objects read from or appended to that
 * file. One constructor reads an existing file and folds its live entries into the caller's
 * ArchiveRecord summaries; the other creates a new file with only a header, renaming any existing
 * file aside first. Snapshots are appended at the end of the file. Removing a snapshot, or
 * changing its active flag or color, rewrites only that entry's header at its HeaderLocation, so
 * the data stays in the file until Compact copies the live entries to a new file. When a write
 * fails and more than one destination is configured, ArchivePath moves to the next destination and
 * a message is queued on the host.
 */
namespace SnapshotArchive {
    using System;
    using System.IO;
    using System.Collections;
    using System.Threading;
    using System.Windows.Forms;
    
    /// <summary>
    /// Is built with one of the two constructors, then serves adds, lookups, flag changes and
    /// extraction. The public mutating methods other than RemoveOldEntries and Compact are marked
    /// Synchronized, so they lock on the instance.
    /// </summary>
    public class DocumentArchive {
        
        /// <summary>
        /// ArchiveEntry objects in file order, including entries whose Remove flag is set; only
        /// Compact drops those. Stays null when the first constructor finds no file or rejects the
        /// magic string.
        /// </summary>
        private ArrayList documentList;
        
        /// <summary>
        /// Is set only once a file has been read or created successfully; SwitchDestination
        /// replaces it with a path under the next destination.
        /// </summary>
        public string ArchivePath;
        
        /// <summary>
        /// Counts the bytes of the archive header plus the header and stored data of every live
        /// entry, as computed by UpdateSummary; RemoveOldEntries lowers it in place.
        /// </summary>
        public long DiskSpaceUsed;
        
        private App.Archive.ArchiveHost host;
        
        /// <summary>
        /// Is used by UpdateSummary for its byte count, so UpdateSummary needs a constructor to
        /// have set it.
        /// </summary>
        private ArchiveHeader header = null;
        
        /// <summary>
        /// Holds the size text that UpdateSummary builds, for example "3 Kb".
        /// </summary>
        public string Summary = "empty";
        
        /// <summary>
        /// Is set by ReadEntries when the file holds a removed entry, which means Compact could
        /// reclaim space, and is cleared by Compact once it succeeds.
        /// </summary>
        public bool ShuffleNeeded = false;
        
        /// <summary>
        /// Stays false when the file is missing, its magic string differs, reading throws, or
        /// creating the file fails.
        /// </summary>
        public bool FileOpened = false;
        
        /// <summary>
        /// Opens an existing archive for reading only. If the path does not exist, nothing is read
        /// and FileOpened stays false.
        /// </summary>
        public DocumentArchive(string archivePath, ArrayList records, App.Archive.ArchiveHost archiveHost) {
            FileStream stream = null;
            BinaryReader reader = null;
            this.host = archiveHost;
            if (File.Exists(archivePath)) {
                try {
                    stream = new FileStream(archivePath, FileMode.Open, FileAccess.Read);
                    reader = new BinaryReader(stream);
                    this.header = new ArchiveHeader();
                    this.header.Read(reader);
                    // Files that do not start with the expected magic string are left untouched
                    // and unopened.
                    if ((this.header.MagicHeader.Equals("4m46-u454371-u533") == false)) {
                        stream.Close();
                        reader.Close();
                        this.FileOpened = false;
                        return;
                    }
                    this.documentList = new ArrayList();
                    // Reads entry headers until the end of the stream; the file is closed straight
                    // after, so each later operation opens it again.
                    this.ReadEntries(reader);
                    reader.Close();
                    // Folds each live entry into one record per file, matched without regard to
                    // case. Example: live entries of one file with stored sizes 100, 200 and 50
                    // give SnapshotCount 3, TotalSize 350, FirstSnapshot from the first entry and
                    // LastSnapshot from the third.
                    foreach (ArchiveEntry entry in this.documentList) {
                        if ((entry.Remove == false)) {
                            App.Archive.ArchiveRecord record = this.FindRecord(entry.FullName(), records);
                            if ((record == null)) {
                                // A new record takes Active and Color from the first live entry
                                // found for that file; later entries do not change them.
                                record = new App.Archive.ArchiveRecord(entry.sName, entry.DirectoryName);
                                record.SnapshotCount = 1;
                                record.Active = entry.Active;
                                record.TotalSize = entry.CompressedLength;
                                record.FirstSnapshot = record.LastSnapshot = entry.TimeStamp;
                                record.Color = entry.Color;
                                records.Add(record);
                            }
                            else {
                                record.SnapshotCount++;
                                record.TotalSize += entry.CompressedLength;
                                record.LastSnapshot = entry.TimeStamp;
                            }
                        }
                    }
                    this.ArchivePath = archivePath;
                    this.UpdateSummary();
                    this.FileOpened = true;
                }
                catch (Exception E) {
                    // An unreadable file is renamed aside next, so it must not stay open.
                    if ((stream != null)) {
                        stream.Close();
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates a new archive at archivePath that holds only a header. An existing file at that
        /// path is moved aside first and the user is told through the host's message queue.
        /// </summary>
        public DocumentArchive(string archivePath, App.Archive.ArchiveHost archiveHost) {
            FileStream stream = null;
            BinaryWriter writer = null;
            this.host = archiveHost;
            this.documentList = new ArrayList();
            try {
                if (File.Exists(archivePath)) {
                    Random random = new Random();
                    // Example: random.Next(10000) returning 42 gives "dserr42.dsv", placed in the
                    // same directory as the old archive.
                    string renamedName = ("dserr" + (random.Next(10000) + ".dsv"));
                    FileInfo info = new FileInfo(archivePath);
                    // Clears the attributes, including the read-only flag these methods leave on
                    // archive files, before the file is moved.
                    File.SetAttributes(archivePath, FileAttributes.Normal);
                    File.Move(archivePath, (info.DirectoryName + ("\\" + renamedName)));
                    App.Archive.Message message = new App.Archive.Message();
                    message.Text = ("Invalid or corrupt archive at location " + (info.DirectoryName + (".\nRenamed to " + renamedName)));
                    message.Caption = "Create Archive";
                    message.Buttons = MessageBoxButtons.OK;
                    message.Icon = MessageBoxIcon.Information;
                    host.MessageQueue.Enqueue(message);
                    host.Log((("Invalid or corrupt archive at location " + (info.DirectoryName + ". Renamed to ")) + renamedName));
                }
                // FileMode.Create truncates any file still at the path, so the new archive starts
                // empty.
                stream = new FileStream(archivePath, FileMode.Create, FileAccess.Write);
                writer = new BinaryWriter(stream);
                // The header has version "1.0", MaxVersions 1, Revision 0 and two zero-filled
                // 16-byte salts.
                this.header = new ArchiveHeader("4m46-u454371-u533", "1.0", 1, 0);
                this.header.Write(writer);
                writer.Close();
                // Archive files are kept read-only between writes; every writing method clears the
                // flag and sets it again.
                File.SetAttributes(archivePath, FileAttributes.ReadOnly);
                this.ArchivePath = archivePath;
                this.UpdateSummary();
                this.FileOpened = true;
            }
            catch (Exception E) {
            }
        }
        
        /// <summary>
        /// Recounts the archive size from the in-memory list rather than from the file length, so
        /// bytes of removed entries are left out. Summary rounds down to whole kilobytes and adds
        /// one: a total of 0 to 1023 bytes shows "1 Kb", 2048 shows "3 Kb".
        /// </summary>
        public void UpdateSummary() {
            long total = this.header.HeaderSize();
            foreach (ArchiveEntry entry in this.documentList) {
                if ((entry.Remove == false)) {
                    total = (total + entry.HeaderSize());
                    total = (total + entry.CompressedLength);
                }
            }
            this.Summary = ("" + ((total / 1024) + 1 + " Kb"));
            this.DiskSpaceUsed = total;
        }
        
        /// <summary>
        /// Matches FullName without regard to case; returns the first matching record, or null.
        /// </summary>
        private App.Archive.ArchiveRecord FindRecord(string fullName, ArrayList records) {
            foreach (App.Archive.ArchiveRecord record in records) {
                if (record.FullName.ToLower().Equals(fullName.ToLower())) {
                    return record;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Only .jpg, .jpeg and .gif are skipped, matched without regard to case. A file with no
        /// extension counts as compressible.
        /// </summary>
        private bool IsCompressible(string fileName) {
            FileInfo info = new FileInfo(fileName);
            string extension = info.Extension.ToLower();
            if ((extension.Equals(".jpg") || (extension.Equals(".jpeg") || extension.Equals(".gif")))) {
                return false;
            }
            else {
                return true;
            }
        }
        
        /// <summary>
        /// Sums the stored size of every live snapshot of one file. Unlike most lookups here, the
        /// path must match exactly, case included.
        /// </summary>
        public long GetCompressedSize(string fullName) {
            long size = 0;
            foreach (ArchiveEntry entry in this.documentList) {
                if ((entry.FullName().Equals(fullName) && (entry.Remove == false))) {
                    size = (size + entry.CompressedLength);
                }
            }
            return size;
        }
        
        /// <summary>
        /// Moves to the next configured destination, wrapping to the first. Example: with three
        /// destinations and index 2 the index becomes 0. Only ArchivePath changes; no file is
        /// opened or created and the entry list is kept.
        /// </summary>
        private void SwitchDestination() {
            this.host.Settings.DestinationIndex++;
            if ((this.host.Settings.DestinationIndex >= this.host.Settings.Destinations.Count)) {
                this.host.Settings.DestinationIndex = 0;
            }
            this.ArchivePath = (this.host.Settings.Destinations[this.host.Settings.DestinationIndex] 
                        + "\\docshld.dsv");
        }
        
        /// <summary>
        /// Reads fileName whole, compresses it if worthwhile, and appends a new entry header and
        /// its data to the end of the archive. Returns the entry's timestamp, which is the source
        /// file's last write time, on success, and DateTime.Now when anything fails. storedLength
        /// gets the stored byte count before the append is tried.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public DateTime AddSnapshot(string fileName, ref long storedLength) {
            FileStream stream = null;
            BinaryReader reader = null;
            BinaryWriter writer = null;
            long length;
            long compressedLength;
            bool compressed = false;
            byte[] data = null;
            byte[] packed;
            string message = null;
            try {
                // FileShare.ReadWrite lets the snapshot be read while another process holds the
                // file open for writing.
                stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                length = stream.Length;
                if ((length > 0)) {
                    reader = new BinaryReader(stream);
                    // The whole file is read at once; its length is cast to int, so a single file
                    // is handled as one byte array.
                    data = reader.ReadBytes(((int)(stream.Length)));
                    reader.Close();
                }
                stream.Close();
                if (((length > 0) 
                            && this.IsCompressible(fileName))) {
                    // The output buffer is twice the input size plus a few bytes, to leave room
                    // for output that grows on incompressible or very small data.
                    packed = new byte[((data.Length * 2) + 4)];
                    compressedLength = App.Archive.Lzw.LzwEncoder.Encode(data, packed, data.Length);
                    // Compressed output no smaller than the input is discarded and the raw bytes
                    // are stored instead. Example: 1000 bytes packing to 400 are stored
                    // compressed; packing to 1000 or more stores the original 1000.
                    if ((compressedLength >= length)) {
                        packed = data;
                        compressedLength = length;
                    }
                    else {
                        compressed = true;
                    }
                }
                else {
                    // An empty file gives packed == null and a stored length of 0; its entry is
                    // appended with no data after the header.
                    packed = data;
                    compressedLength = length;
                }
                storedLength = compressedLength;
                FileInfo info = new FileInfo(fileName);
                ArchiveEntry entry = new ArchiveEntry(info.Name, info.DirectoryName);
                entry.CompressedLength = compressedLength;
                entry.Length = length;
                entry.Compressed = compressed;
                // The entry joins the in-memory list before the file write is attempted and stays
                // in the list if that write throws.
                this.documentList.Add(entry);
                try {
                    File.SetAttributes(this.ArchivePath, FileAttributes.Normal);
                    stream = new FileStream(this.ArchivePath, FileMode.Open, FileAccess.Write);
                    writer = new BinaryWriter(stream);
                    // The header goes at the current end of the file and the data follows it
                    // directly. Example: end at 5000 with a 57-byte header gives HeaderLocation
                    // 5000 and FileLocation 5057. This holds only while HeaderSize equals the
                    // bytes that Write emits.
                    entry.FileLocation = ((writer.Seek(0, SeekOrigin.End) + entry.HeaderSize()));
                    entry.HeaderLocation = (entry.FileLocation - entry.HeaderSize());
                    entry.Write(writer);
                    if ((length > 0)) {
                        writer.Write(packed, 0, ((int)(compressedLength)));
                    }
                    writer.Close();
                    File.SetAttributes(this.ArchivePath, FileAttributes.ReadOnly);
                    message = ("Added snapshot of " + (fileName + " to archive "));
                    if (compressed) {
                        // Shows the stored size as a whole percentage of the original: 400 of 1000
                        // bytes shows "compressed to 40%".
                        message = (message + ("(compressed to " + ((compressedLength * 100) / length) + "%)"));
                    }
                    else {
                        message = (message + "(not compressed)");
                    }
                    this.UpdateSummary();
                    if (this.host.Settings.VerboseLogging) {
                        this.host.Log(message);
                    }
                    return entry.TimeStamp;
                }
                catch (Exception E) {
                    // A failure while writing the archive is blamed on the destination, so the
                    // next destination becomes the archive path when there is one.
                    stream.Close();
                    if ((this.host.Settings.Destinations.Count > 1)) {
                        SwitchDestination();
                        this.host.Log(("Add Snapshot Error - Switching to use destination " 
                                        + (this.host.Settings.Destinations[this.host.Settings.DestinationIndex] 
                                        + " as primary archive location")));
                        App.Archive.Message switchMessage = new App.Archive.Message();
                        switchMessage.Text = ("Switching to use destination " 
                                    + (this.host.Settings.Destinations[this.host.Settings.DestinationIndex] + " as primary archive location"));
                        switchMessage.Caption = "Add Snapshot Error";
                        switchMessage.Buttons = MessageBoxButtons.OK;
                        switchMessage.Icon = MessageBoxIcon.Error;
                        this.host.MessageQueue.Enqueue(switchMessage);
                    }
                    else {
                        this.host.Log("Fatal archive error adding snapshot - could not switch to new destination because only a single destination is defined");
                        App.Archive.Message fatalMessage = new App.Archive.Message();
                        fatalMessage.Text = "Error when adding snapshot.  Cannot switch to new destination because only a single destination is defined";
                        fatalMessage.Caption = "Fatal Archive Error";
                        fatalMessage.Buttons = MessageBoxButtons.OK;
                        fatalMessage.Icon = MessageBoxIcon.Error;
                        this.host.MessageQueue.Enqueue(fatalMessage);
                    }
                }
            }
            catch (Exception E) {
                message = ("There was an error preparing a snapshot of " 
                            + (fileName + " while trying to add to archive"));
                this.host.Log(message);
                App.Archive.Message errorMessage = new App.Archive.Message();
                errorMessage.Text = ("There was an error preparing a snapshot of " 
                            + (fileName + " while trying to add to archive"));
                errorMessage.Caption = "Add File Error";
                errorMessage.Buttons = MessageBoxButtons.OK;
                errorMessage.Icon = MessageBoxIcon.Error;
                this.host.MessageQueue.Enqueue(errorMessage);
            }
            return DateTime.Now;
        }
        
        /// <summary>
        /// Marks expired snapshots as removed until the host reports that the archive is no longer
        /// over its limit. It waits for the host's ArchiveBusy flag to clear, polling every 100 ms,
        /// and holds that flag while it works. Entries are flagged in memory only; no entry header
        /// is rewritten in this method.
        /// </summary>
        public void RemoveOldEntries() {
            while (true) {
                if ((this.host.ArchiveBusy == true)) {
                    this.host.Log("remove old entries sleep");
                    System.Threading.Thread.Sleep(100);
                    continue;
                }
                this.host.ArchiveBusy = true;
                break;
            }
            this.host.Log("remove old entries thread begin");
            // Example: RemoveOlderThanDays of 30 puts the cutoff 30 days before now; entries
            // timestamped before that qualify.
            int daysToKeep = this.host.RemoveOlderThanDays;
            TimeSpan age = new TimeSpan(daysToKeep, 0, 0, 0);
            DateTime cutoff = DateTime.Now;
            cutoff = cutoff.Subtract(age);
            this.host.Log("Removing old entries...");
            foreach (ArchiveEntry entry in this.documentList) {
                // An entry is expired when its timestamp is earlier than now minus RemoveOlderThanDays
                // days. One already removed is counted out already.
                if (((entry.Remove == false) 
                            && (cutoff.CompareTo(entry.TimeStamp) > 0))) {
                    App.Archive.ArchiveRecord record = this.host.FindRecord(entry.FullName());
                    // A snapshot is dropped only while its file still has more than one, so the
                    // newest remaining snapshot of each file is kept however old it is.
                    if (((record != null) 
                                && (record.SnapshotCount > 1))) {
                        this.host.StatusLabel.Text = ("Overflow action - deleting old snapshot of " 
                                    + record.FullName);
                        record.SnapshotCount--;
                        entry.Remove = true;
                        // Updates the totals directly rather than through UpdateSummary, using the
                        // same kilobyte formula.
                        this.DiskSpaceUsed = (this.DiskSpaceUsed - entry.CompressedLength);
                        record.TotalSize = (record.TotalSize - entry.CompressedLength);
                        this.Summary = ("" + ((this.DiskSpaceUsed / 1024) + 1 + " Kb"));
                        if (this.host.Settings.VerboseLogging) {
                            this.host.Log(("Overflow action - deleted old snapshot of " + record.FullName));
                        }
                        this.host.RefreshDisplay();
                        this.host.UpdateRecord(record);
                        // Stops after the first removal that brings the archive within its limit;
                        // otherwise every qualifying entry in list order is flagged.
                        if ((this.host.IsOverLimit() == false)) {
                            break;
                        }
                    }
                }
            }
            this.host.ArchiveBusy = false;
            this.host.Log("remove old entries thread end");
            this.host.ArchiveChanged = true;
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public bool AddSnapshotIfChanged(string fullName, ref long storedLength) {
            int matches = 0;
            int newer = 0;
            if ((File.Exists(fullName) == false)) {
                return false;
            }
            foreach (ArchiveEntry entry in this.documentList) {
                if (entry.FullName().ToLower().Equals(fullName.ToLower())) {
                    matches++;
                    DateTime lastWrite = File.GetLastWriteTime(fullName);
                    // Example: entries at 10:00:05 and 10:05:00 and a last write at 10:05:00.700,
                    // cut to 10:05:00, give matches 2 and newer 1, so no snapshot is taken.
                    DateTime snapshotTime = new DateTime(entry.TimeStamp.Year, entry.TimeStamp.Month, entry.TimeStamp.Day, entry.TimeStamp.Hour, entry.TimeStamp.Minute, entry.TimeStamp.Second, 0);
                    DateTime fileTime = new DateTime(lastWrite.Year, lastWrite.Month, lastWrite.Day, lastWrite.Hour, lastWrite.Minute, lastWrite.Second, 0);
                    int comparison = fileTime.CompareTo(snapshotTime);
                    if ((comparison > 0)) {
                        newer++;
                    }
                }
            }
            if (((matches == 0) 
                        || (matches == newer))) {
                this.AddSnapshot(fullName, ref storedLength);
                return true;
            }
            else {
                return false;
            }
        }
        
        public ArrayList GetSnapshotTimes(string fullName) {
            ArrayList times = new ArrayList();
            foreach (ArchiveEntry entry in this.documentList) {
                if (((entry.Remove == false) 
                            && entry.FullName().ToLower().Equals(fullName.ToLower()))) {
                    times.Add(entry.TimeStamp);
                }
            }
            return times;
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveSnapshot(string fileName, DateTime timeStamp, bool removeAll) {
            foreach (ArchiveEntry entry in this.documentList) {
                if ((fileName == (entry.DirectoryName + ("\\" + entry.sName)))) {
                    if ((removeAll || timeStamp.Equals(entry.TimeStamp))) {
                        try {
                            App.Archive.ArchiveRecord record = this.host.FindRecord(entry.FullName());
                            // SnapshotCount never drops below 1 here, even when removeAll flags
                            // the last snapshot.
                            if (((record != null) 
                                        && (record.SnapshotCount > 1))) {
                                record.SnapshotCount--;
                                this.host.UpdateRecord(record);
                            }
                            entry.Remove = true;
                            this.host.ArchiveChanged = true;
                            File.SetAttributes(this.ArchivePath, FileAttributes.Normal);
                            FileStream stream = new FileStream(this.ArchivePath, FileMode.Open, FileAccess.ReadWrite);
                            BinaryWriter writer = new BinaryWriter(stream);
                            // Rewriting a header in place is possible because only fixed-size
                            // fields change, so the header keeps its byte length and the data
                            // after it is not disturbed.
                            stream.Seek(entry.HeaderLocation, SeekOrigin.Begin);
                            entry.Write(writer);
                            writer.Close();
                            stream.Close();
                            File.SetAttributes(this.ArchivePath, FileAttributes.ReadOnly);
                        }
                        catch (Exception E) {
                            if ((this.host.Settings.Destinations.Count > 1)) {
                                SwitchDestination();
                                this.host.Log(("Snapshot Removal Error - Switching to use destination " 
                                                + (this.host.Settings.Destinations[this.host.Settings.DestinationIndex] 
                                                + " as primary archive location")));
                                App.Archive.Message switchMessage = new App.Archive.Message();
                                switchMessage.Text = ("Switching to use destination " 
                                            + (this.host.Settings.Destinations[this.host.Settings.DestinationIndex] + " as primary archive location"));
                                switchMessage.Caption = "Snapshot Removal Error";
                                switchMessage.Buttons = MessageBoxButtons.OK;
                                switchMessage.Icon = MessageBoxIcon.Error;
                                this.host.MessageQueue.Enqueue(switchMessage);
                            }
                            else {
                                this.host.Log("Fatal archive error removing snapshot - could not switch to new destination because only a single destination is defined");
                                App.Archive.Message fatalMessage = new App.Archive.Message();
                                fatalMessage.Text = "Error when removing snapshot.  Cannot switch to new destination because only a single destination is defined";
                                fatalMessage.Caption = "Fatal Archive Error";
                                fatalMessage.Buttons = MessageBoxButtons.OK;
                                fatalMessage.Icon = MessageBoxIcon.Error;
                                this.host.MessageQueue.Enqueue(fatalMessage);
                            }
                        }
                    }
                }
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void SetActive(string fileName, bool active) {
            foreach (ArchiveEntry entry in this.documentList) {
                if ((fileName == (entry.DirectoryName + ("\\" + entry.sName)))) {
                    try {
                        entry.Active = active;
                        File.SetAttributes(this.ArchivePath, FileAttributes.Normal);
                        FileStream stream = new FileStream(this.ArchivePath, FileMode.Open, FileAccess.ReadWrite);
                        BinaryWriter writer = new BinaryWriter(stream);
                        stream.Seek(entry.HeaderLocation, SeekOrigin.Begin);
                        entry.Write(writer);
                        writer.Close();
                        stream.Close();
                        File.SetAttributes(this.ArchivePath, FileAttributes.ReadOnly);
                    }
                    catch (Exception E) {
                        this.host.Log(("Error changing \'active\' flag for " + (fileName + " in archive")));
                        if ((this.host.Settings.Destinations.Count > 1)) {
                            SwitchDestination();
                            this.host.Log(("Archive error while toggling \'Active\' (Operation Failed) - Switching to use destination " 
                                            + (this.host.Settings.Destinations[this.host.Settings.DestinationIndex] 
                                            + " as primary archive location")));
                            App.Archive.Message switchMessage = new App.Archive.Message();
                            switchMessage.Text = ("Operation Failed.  Switching to use destination " 
                                        + (this.host.Settings.Destinations[this.host.Settings.DestinationIndex] + " as primary archive location"));
                            switchMessage.Caption = "Archive Error";
                            switchMessage.Buttons = MessageBoxButtons.OK;
                            switchMessage.Icon = MessageBoxIcon.Error;
                            this.host.MessageQueue.Enqueue(switchMessage);
                        }
                        else {
                            this.host.Log("Fatal archive error while toggling \'Active\' - could not switch to new destination because only a single destination is defined");
                            App.Archive.Message fatalMessage = new App.Archive.Message();
                            fatalMessage.Text = "Error while toggling \'Active\'.  Cannot switch to new destination because only a single destination is defined";
                            fatalMessage.Caption = "Fatal Archive Error";
                            fatalMessage.Buttons = MessageBoxButtons.OK;
                            fatalMessage.Icon = MessageBoxIcon.Error;
                            this.host.MessageQueue.Enqueue(fatalMessage);
                        }
                    }
                }
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void SetColor(string fileName, uint color) {
            foreach (ArchiveEntry entry in this.documentList) {
                if ((fileName == (entry.DirectoryName + ("\\" + entry.sName)))) {
                    try {
                        entry.Color = color;
                        File.SetAttributes(this.ArchivePath, FileAttributes.Normal);
                        FileStream stream = new FileStream(this.ArchivePath, FileMode.Open, FileAccess.ReadWrite);
                        BinaryWriter writer = new BinaryWriter(stream);
                        stream.Seek(entry.HeaderLocation, SeekOrigin.Begin);
                        entry.Write(writer);
                        writer.Close();
                        stream.Close();
                        File.SetAttributes(this.ArchivePath, FileAttributes.ReadOnly);
                    }
                    catch (Exception E) {
                        this.host.Log(("Error setting color for " + (fileName + " in archive")));
                        if ((this.host.Settings.Destinations.Count > 1)) {
                            SwitchDestination();
                            this.host.Log(("Archive error while setting color (Operation Failed) - Switching to use destination " 
                                            + (this.host.Settings.Destinations[this.host.Settings.DestinationIndex] 
                                            + " as primary archive location")));
                            App.Archive.Message switchMessage = new App.Archive.Message();
                            switchMessage.Text = ("Operation Failed.  Switching to use destination " 
                                        + (this.host.Settings.Destinations[this.host.Settings.DestinationIndex] + " as primary archive location"));
                            switchMessage.Caption = "Archive Error";
                            switchMessage.Buttons = MessageBoxButtons.OK;
                            switchMessage.Icon = MessageBoxIcon.Error;
                            this.host.MessageQueue.Enqueue(switchMessage);
                        }
                        else {
                            this.host.Log("Fatal archive error while setting color - could not switch to new destination because only a single destination is defined");
                            App.Archive.Message fatalMessage = new App.Archive.Message();
                            fatalMessage.Text = "Error while setting color.  Cannot switch to new destination because only a single destination is defined";
                            fatalMessage.Caption = "Fatal Archive Error";
                            fatalMessage.Buttons = MessageBoxButtons.OK;
                            fatalMessage.Icon = MessageBoxIcon.Error;
                            this.host.MessageQueue.Enqueue(fatalMessage);
                        }
                    }
                }
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public bool ExtractSnapshot(string fileName, DateTime timeStamp, string destination) {
            FileStream stream = null;
            BinaryReader reader = null;
            BinaryWriter writer = null;
            byte[] data = null;
            bool writing = false;
            foreach (ArchiveEntry entry in this.documentList) {
                if (((fileName == (entry.DirectoryName + ("\\" + entry.sName))) 
                            && timeStamp.Equals(entry.TimeStamp))) {
                    stream = new FileStream(this.ArchivePath, FileMode.Open, FileAccess.Read);
                    reader = new BinaryReader(stream);
                    reader.BaseStream.Seek(entry.FileLocation, SeekOrigin.Begin);
                    data = reader.ReadBytes(((int)(entry.CompressedLength)));
                    reader.Close();
                    stream.Close();
                    try {
                        if (entry.Compressed) {
                            // Copies the stored bytes into a buffer 10 bytes longer than they are,
                            // then decodes into a buffer twice the original length and writes only
                            // the first Length bytes. Example: Length 1000, CompressedLength 400
                            // gives a 410-byte input, a 2000-byte output, and 1000 bytes written.
                            byte[] packed = new byte[(entry.CompressedLength + 10)];
                            for (int index = 0; (index < data.Length); index++) {
                                packed[index] = data[index];
                            }
                            data = new byte[(entry.Length * 2)];
                            App.Archive.Lzw.LzwDecoder.Decode(packed, data);
                        }
                        // Marks that failures from here on concern the destination file rather
                        // than the archive.
                        writing = true;
                        stream = new FileStream(destination, FileMode.Create, FileAccess.Write);
                        writer = new BinaryWriter(stream);
                        writer.Write(data, 0, ((int)(entry.Length)));
                        writer.Close();
                        return true;
                    }
                    catch (Exception E) {
                        if (writing) {
                            // The target the user chose cannot be written, which is no fault of
                            // the archive, so the archive stays where it is.
                            stream.Close();
                            return false;
                        }
                        if ((this.host.Settings.Destinations.Count > 1)) {
                            SwitchDestination();
                            this.host.Log(("Error extracting document from archive (Operation Failed) - Switching to use destination " 
                                            + (this.host.Settings.Destinations[this.host.Settings.DestinationIndex] 
                                            + " as primary archive location")));
                            App.Archive.Message switchMessage = new App.Archive.Message();
                            switchMessage.Text = ("Operation Failed.  Switching to use destination " 
                                        + (this.host.Settings.Destinations[this.host.Settings.DestinationIndex] + " as primary archive location"));
                            switchMessage.Caption = "Document Extract Error";
                            switchMessage.Buttons = MessageBoxButtons.OK;
                            switchMessage.Icon = MessageBoxIcon.Error;
                            this.host.MessageQueue.Enqueue(switchMessage);
                        }
                        else {
                            this.host.Log("Fatal archive error while extracting document from archive - could not switch to new destination because only a single destination is defined");
                            App.Archive.Message fatalMessage = new App.Archive.Message();
                            fatalMessage.Text = "Error while extracting document from archive.  Cannot switch to new destination because only a single destination is defined";
                            fatalMessage.Caption = "Fatal Document Extract Error";
                            fatalMessage.Buttons = MessageBoxButtons.OK;
                            fatalMessage.Icon = MessageBoxIcon.Error;
                            this.host.MessageQueue.Enqueue(fatalMessage);
                        }
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Rewrites the archive with only live entries: it copies each one to a temporary file in
        /// the first destination with new header and data positions, then deletes the archive and
        /// moves the temporary file into its place. The in-memory list is replaced only if copying
        /// succeeds. UpdateSummary runs whether or not the work failed.
        /// </summary>
        public void Compact() {
            Random random = new Random();
            string tempPath = (this.host.Settings.Destinations[0] 
                        + ("\\dstmp" 
                        + (random.Next(10000) + ".bin")));
            ArrayList newList = new ArrayList();
            try {
                FileStream source = new FileStream(this.ArchivePath, FileMode.Open, FileAccess.Read);
                FileStream target = new FileStream(tempPath, FileMode.Create, FileAccess.Write);
                BinaryReader reader = new BinaryReader(source);
                BinaryWriter writer = new BinaryWriter(target);
                ArchiveHeader newHeader = new ArchiveHeader("4m46-u454371-u533", "1.0", 1, 0);
                newHeader.Write(writer);
                foreach (ArchiveEntry entry in this.documentList) {
                    if ((entry.Remove == false)) {
                        reader.BaseStream.Seek(entry.FileLocation, SeekOrigin.Begin);
                        byte[] data = reader.ReadBytes(((int)(entry.CompressedLength)));
                        ArchiveEntry copy = new ArchiveEntry(entry);
                        // The copy constructor leaves HeaderLocation at 0, so it is set here from
                        // where the copy is about to be written.
                        copy.HeaderLocation = target.Position;
                        // Writing is strictly sequential, so the end of the target equals its
                        // current position and the data starts right after the new header.
                        copy.FileLocation = (writer.Seek(0, SeekOrigin.End) + copy.HeaderSize());
                        newList.Add(copy);
                        copy.Write(writer);
                        writer.Write(data);
                    }
                }
                reader.Close();
                writer.Close();
                source.Close();
                target.Close();
                // The new list holds the recomputed positions, which are valid only once the
                // temporary file replaces the archive below.
                this.documentList = newList;
                File.SetAttributes(this.ArchivePath, FileAttributes.Normal);
                File.Delete(this.ArchivePath);
                File.Move(tempPath, this.ArchivePath);
                File.SetAttributes(this.ArchivePath, FileAttributes.ReadOnly);
                this.ShuffleNeeded = false;
            }
            catch (Exception E) {
                if ((this.host.Settings.Destinations.Count > 1)) {
                    SwitchDestination();
                    this.host.Log(((("Archive maintenance error.  Switching to use destination " + this.host.Settings.Destinations[this.host.Settings.DestinationIndex]) 
                                    + " as primary archive location")));
                    App.Archive.Message switchMessage = new App.Archive.Message();
                    switchMessage.Text = ("Switching to use destination " 
                                + (this.host.Settings.Destinations[this.host.Settings.DestinationIndex] + " as primary archive location"));
                    switchMessage.Caption = "Archive Maintenance Error";
                    switchMessage.Buttons = MessageBoxButtons.OK;
                    switchMessage.Icon = MessageBoxIcon.Error;
                    this.host.MessageQueue.Enqueue(switchMessage);
                }
                else {
                    this.host.Log("Fatal archive maintenance error - cannot correct because only a single destination is defined");
                    App.Archive.Message fatalMessage = new App.Archive.Message();
                    fatalMessage.Text = "Cannot switch to new destination because only a single destination is defined";
                    fatalMessage.Caption = "Fatal Archive Maintenance Error";
                    fatalMessage.Buttons = MessageBoxButtons.OK;
                    fatalMessage.Icon = MessageBoxIcon.Error;
                    this.host.MessageQueue.Enqueue(fatalMessage);
                }
            }
            this.UpdateSummary();
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void ReadEntries(BinaryReader reader) {
            this.ShuffleNeeded = false;
            while (true) {
                try {
                    ArchiveEntry entry = new ArchiveEntry();
                    // HeaderLocation is not stored in the file; it is taken from the stream
                    // position before each header is read.
                    entry.HeaderLocation = reader.BaseStream.Position;
                    entry.Read(reader);
                    if ((entry.Remove == true)) {
                        ShuffleNeeded = true;
                    }
                    this.documentList.Add(entry);
                    reader.BaseStream.Seek(entry.CompressedLength, SeekOrigin.Current);
                }
                catch (Exception E) {
                    break;
                }
            }
        }
    }
    
    internal partial class ArchiveEntry {
        
        /// <summary>
        /// Leaf file name; FullName joins it to DirectoryName with a backslash.
        /// </summary>
        public string sName = null;
        
        public string DirectoryName = null;
        
        /// <summary>
        /// Byte count of the original file; ExtractSnapshot writes exactly this many bytes.
        /// </summary>
        public long Length = 0L;
        
        /// <summary>
        /// Byte count of the data stored after the header, equal to Length when Compressed is
        /// false.
        /// </summary>
        public long CompressedLength = 0L;
        
        /// <summary>
        /// Last write time of the source file when the snapshot was taken; the file keeps only
        /// whole seconds.
        /// </summary>
        public DateTime TimeStamp;
        
        /// <summary>
        /// File offset of this entry's header, where in-place rewrites seek to; not part of the
        /// stored header.
        /// </summary>
        public long HeaderLocation = 0L;
        
        /// <summary>
        /// File offset of the stored data, written in the header.
        /// </summary>
        public long FileLocation;
        
        public bool Compressed = false;
        
        /// <summary>
        /// Marks a snapshot as deleted while its bytes stay in the file until Compact.
        /// </summary>
        public bool Remove = false;
        
        public bool Active = true;
        
        public uint Color = 0;
        
        /// <summary>
        /// Takes the timestamp from the named file's last write time, so the file should exist when
        /// the entry is created.
        /// </summary>
        public ArchiveEntry(string leafName, string directoryName) {
            this.sName = leafName;
            this.DirectoryName = directoryName;
            this.TimeStamp = File.GetLastWriteTime((directoryName + ("\\" + leafName)));
        }
        
        /// <summary>
        /// Copies every stored field; HeaderLocation is left for the caller to set.
        /// </summary>
        public ArchiveEntry(ArchiveEntry other) {
            this.sName = other.sName;
            this.DirectoryName = other.DirectoryName;
            this.Length = other.Length;
            this.CompressedLength = other.CompressedLength;
            this.TimeStamp = other.TimeStamp;
            this.FileLocation = other.FileLocation;
            this.Compressed = other.Compressed;
            this.Remove = other.Remove;
            this.Active = other.Active;
            this.Color = other.Color;
        }
        
        public ArchiveEntry() {
        }
        
        public string FullName() {
            return (this.DirectoryName + ("\\" + this.sName));
        }
        
        /// <summary>
        /// Size in bytes of this entry's header as BinaryWriter stores it. Each string costs its
        /// UTF-8 bytes plus a length prefix of one byte for each started 7 bits of that count. 24
        /// covers the three longs (Length, CompressedLength, FileLocation), 12 the six short date
        /// parts, 1+1+1 the three bools and 4 the uint Color. Example: name "a.txt" in "C:\docs"
        /// gives 5+1+7+1+24+12+3+4 = 57 bytes.
        /// </summary>
        public int HeaderSize() {
            return (StringSize(sName) 
                        + ((StringSize(DirectoryName) + (24 + (12 + (1 + (1 + (1 + 4))))))));
        }
        
        /// <summary>
        /// Mirrors BinaryWriter's string length prefix of 7 bits per byte. Example: a 200-byte
        /// string costs 200 + 1, and 200 &gt;&gt; 7 = 1 adds one more byte, giving 202.
        /// </summary>
        private static int StringSize(string text) {
            int length = System.Text.Encoding.UTF8.GetByteCount(text);
            int size = (length + 1);
            for (int rest = (length >> 7); (rest > 0); rest = (rest >> 7)) {
                size++;
            }
            return size;
        }
        
        /// <summary>
        /// Writes the header fields in a fixed order, with Compressed between Length and
        /// CompressedLength and the date as six shorts. Reading must use the same order, and
        /// HeaderSize must match the byte count. Returns the stream position after the header.
        /// </summary>
        public long Write(BinaryWriter writer) {
            long position = 0;
            try {
                writer.Write(this.sName);
                writer.Write(this.DirectoryName);
                writer.Write(this.Length);
                writer.Write(this.Compressed);
                writer.Write(this.CompressedLength);
                writer.Write(this.FileLocation);
                writer.Write(this.Remove);
                writer.Write(this.Active);
                writer.Write(((short)(this.TimeStamp.Year)));
                writer.Write(((short)(this.TimeStamp.Month)));
                writer.Write(((short)(this.TimeStamp.Day)));
                writer.Write(((short)(this.TimeStamp.Hour)));
                writer.Write(((short)(this.TimeStamp.Minute)));
                writer.Write(((short)(this.TimeStamp.Second)));
                writer.Write(this.Color);
                writer.Flush();
                position = writer.Seek(0, SeekOrigin.Current);
            }
            finally {
            }
            return position;
        }
    }
    
    /// <summary>
    /// Fixed header at the very start of the archive file, holding the magic string that the first
    /// constructor checks.
    /// </summary>
    internal class ArchiveHeader {
        
        public string MagicHeader;
        
        /// <summary>
        /// 16 bytes, all zero when made by the four-argument constructor.
        /// </summary>
        public byte[] Salt;
        
        /// <summary>
        /// 16 bytes, all zero when made by the four-argument constructor.
        /// </summary>
        public byte[] VerificationSalt;
        
        public string Version;
        
        public int MaxVersions;
        
        public int Revision;
        
        public ArchiveHeader(string magicHeader, string version, int maxVersions, int revision) {
            this.MagicHeader = magicHeader;
            this.Version = version;
            this.MaxVersions = maxVersions;
            this.Revision = revision;
            this.Salt = new byte[16];
            this.VerificationSalt = new byte[16];
        }
        
        public ArchiveHeader() {
        }
        
        /// <summary>
        /// Counts each string as its character count plus one prefix byte, which matches Write for
        /// ASCII strings shorter than 128 bytes; the two 16-byte salts and two ints make up the
        /// rest.
        /// </summary>
        public int HeaderSize() {
            return (MagicHeader.Length 
                        + (1 
                        + (16 + (16 + ((Version.Length + (1 + (4 + 4))))))));
        }
        
        /// <summary>
        /// Seeks to offset 0 before writing, so the header always overwrites the start of the file.
        /// Returns the position after it.
        /// </summary>
        public long Write(BinaryWriter writer) {
            long position = 0;
            try {
                writer.BaseStream.Seek(0, SeekOrigin.Begin);
                writer.Write(this.MagicHeader);
                writer.Write(this.Salt);
                writer.Write(this.VerificationSalt);
                writer.Write(this.Version);
                writer.Write(this.MaxVersions);
                writer.Write(this.Revision);
                writer.Flush();
                position = writer.Seek(0, SeekOrigin.Current);
            }
            finally {
            }
            return position;
        }
        
        /// <summary>
        /// Seeks to offset 0 first. ReadString throws on a file too short to hold the strings,
        /// which the first constructor catches.
        /// </summary>
        public void Read(BinaryReader reader) {
            try {
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                this.MagicHeader = reader.ReadString();
                this.Salt = reader.ReadBytes(16);
                this.VerificationSalt = reader.ReadBytes(16);
                this.Version = reader.ReadString();
                this.MaxVersions = reader.ReadInt32();
                this.Revision = reader.ReadInt32();
            }
            finally {
            }
        }
    }
}
