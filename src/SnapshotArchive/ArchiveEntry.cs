/*
 * Fills an archive entry from its header bytes. The read order must match the order Write uses, or
 * every later field comes from the wrong bytes.
 */
namespace SnapshotArchive {
    using System;
    using System.IO;
    
    internal partial class ArchiveEntry {
        
        /// <summary>
        /// Reads one entry header, field by field in the order Write puts them.
        /// </summary>
        public void Read(BinaryReader reader) {
            this.sName = reader.ReadString();
            this.DirectoryName = reader.ReadString();
            this.Length = reader.ReadInt64();
            this.Compressed = reader.ReadBoolean();
            this.CompressedLength = reader.ReadInt64();
            this.FileLocation = reader.ReadInt64();
            this.Remove = reader.ReadBoolean();
            this.Active = reader.ReadBoolean();
            // Six Int16 values from year to second, so stamps keep no milliseconds.
            this.TimeStamp = new DateTime(reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt16());
            this.Color = reader.ReadUInt32();
        }
    }
}
