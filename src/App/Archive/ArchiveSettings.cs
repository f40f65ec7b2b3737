using System;
using System.Collections;

namespace App.Archive {
	/// <summary>
	/// The main window's settings, kept in the data folder between runs.
	/// </summary>
	[Serializable]
	public class ArchiveSettings {
		/// <summary>
		/// Folders that can hold docshld.dsv; DestinationIndex is the one in use.
		/// </summary>
		public ArrayList Destinations=new ArrayList();
		public int DestinationIndex=0;
		public bool VerboseLogging=true;
		/// <summary>
		/// Entries of the form "Description (.ext)".
		/// </summary>
		public ArrayList DocumentTypes=new ArrayList();
		/// <summary>
		/// The tick of each document type, keyed by its position in DocumentTypes.
		/// </summary>
		public Hashtable DocumentTypeChecked=new Hashtable();
		/// <summary>
		/// Megabytes.
		/// </summary>
		public string ArchiveSizeLimit="100";
		/// <summary>
		/// Snapshot copies opened from the temp folder, deleted when the program closes.
		/// </summary>
		public ArrayList TempFiles=new ArrayList();

		public ArchiveSettings(string dataFolder) {
			Destinations.Add(dataFolder);
		}
	}
}
