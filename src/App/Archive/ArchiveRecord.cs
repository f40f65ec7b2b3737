using System;
using System.Windows.Forms;

namespace App.Archive {
	/// <summary>
	/// One document on the shielded list: what the records list keeps of it, what the archive
	/// holds of it, and its row in the main window.
	/// </summary>
	public class ArchiveRecord {
		public string sName;
		public string DirectoryName;
		public int SnapshotCount=0;
		public bool Active=true;
		public long TotalSize=0;
		public DateTime FirstSnapshot;
		public DateTime LastSnapshot;
		public uint Color=0;
		public int Status=0;
		public long Score=0;
		public ListViewItem ListItem;

		public ArchiveRecord(string name,string directoryName) {
			sName=name;
			DirectoryName=directoryName;
		}

		/// <summary>
		/// The same form as ArchiveEntry.FullName(), which the archive compares exactly.
		/// </summary>
		public string FullName {
			get {
				return DirectoryName+"\\"+sName;
			}
		}
	}
}
