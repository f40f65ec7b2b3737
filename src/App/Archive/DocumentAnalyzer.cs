using System.IO;

namespace App.Archive {
	/// <summary>
	/// Scores a document by how much of the archive size limit one copy of it takes.
	/// </summary>
	public class DocumentAnalyzer {
		private ArchiveSettings settings;

		public DocumentAnalyzer(ArchiveSettings archiveSettings) {
			settings=archiveSettings;
		}

		/// <summary>
		/// Sets score to the file's length in bytes.
		/// </summary>
		public void Analyze(string fileName,ref long score) {
			score=new FileInfo(fileName).Length;
		}

		/// <summary>
		/// The archive size limit in bytes.
		/// </summary>
		public long TotalScore {
			get {
				return long.Parse(settings.ArchiveSizeLimit)*1048576;
			}
		}
	}
}
