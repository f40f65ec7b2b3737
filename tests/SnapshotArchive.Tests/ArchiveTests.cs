/*
 * Exercises the snapshot archive through a main window that Harness starts on a fresh temp data
 * folder. The tests add snapshots, then reopen or restart to see what the archive file gives back.
 * They also extract copies to compare their text and read the messages the archive queues for the
 * window. They cover merging into records, when snapshots are compressed, compaction of removed
 * entries at start, moving to the next destination after a write error, and the cipher's round
 * trip.
 */
using System;
using System.Collections;
using System.IO;
using App.Archive;
using App.Archive.Security;
using SnapshotArchive;
using Xunit;

public class ArchiveTests {
	[Fact]
	public void ReopenedArchiveMergesEntriesIntoRecordsAndExtractsThem() {
		string folder = Harness.Folder();
		string path = Harness.Document(folder, "plan.txt", "first draft of the plan, first draft of the plan", Harness.Monday);
		using (ArchiveHost host = Harness.Start(folder)) {
			long stored = 0;
			// Both adds succeed because the second write changes both the text and the write time.
			Assert.True(host.Archive.AddSnapshotIfChanged(path, ref stored));
			Harness.Document(folder, "plan.txt", "second draft", Harness.Monday.AddDays(1));
			Assert.True(host.Archive.AddSnapshotIfChanged(path, ref stored));
			ArchiveRecord record = new ArchiveRecord("plan.txt", folder);
			host.Archive.SetActive(record.FullName, false);
			host.Archive.SetColor(record.FullName, 0xFF00FF00);

			ArrayList records = new ArrayList();
			// A second archive on the same file, given an empty list, builds one merged record
			// from the stored entries.
			DocumentArchive reopened = new DocumentArchive(host.Archive.ArchivePath, records, host);
			Assert.True(reopened.FileOpened);
			ArchiveRecord merged = (ArchiveRecord) Assert.Single(records);
			Assert.Equal(record.FullName, merged.FullName);
			Assert.Equal(2, merged.SnapshotCount);
			// The merged TotalSize matches the size the archive reports for the document.
			Assert.Equal(reopened.GetCompressedSize(record.FullName), merged.TotalSize);
			Assert.Equal(Harness.Monday, merged.FirstSnapshot);
			Assert.Equal(Harness.Monday.AddDays(1), merged.LastSnapshot);
			// The active flag and colour set through the archive come back in the merged record.
			Assert.False(merged.Active);
			Assert.Equal(0xFF00FF00, merged.Color);

			string copy = Path.Combine(folder, "copy.txt");
			Assert.True(reopened.ExtractSnapshot(record.FullName, Harness.Monday, copy));
			Assert.Equal("first draft of the plan, first draft of the plan", File.ReadAllText(copy));
		}
	}

	[Fact]
	public void SnapshotsAreCompressedUnlessPictureTinyOrNoGain() {
		string folder = Harness.Folder();
		// A folder name past ASCII and past 127 bytes takes more header bytes than characters.
		string wideFolder = Directory.CreateDirectory(Path.Combine(folder, "Ünïcödé " + new string('x', 120))).FullName;
		string text = "";
		// Two hundred lines cycling through seven variants, so the text is highly repetitive.
		for (int i = 0; i < 200; i++) text += "shield the document " + (i % 7) + "\n";
		string[] paths = {
			Harness.Document(folder, "notes.txt", text, Harness.Monday),
			Harness.Document(folder, "photo.jpg", text, Harness.Monday),
			Harness.Document(folder, "tiny.txt", "hi\n", Harness.Monday),
			Harness.Document(folder, "empty.txt", "", Harness.Monday),
			Harness.Document(wideFolder, "notes.txt", text, Harness.Monday)};
		using (ArchiveHost host = Harness.Start(folder)) {
			foreach (string path in paths) {
				long stored = -1;
				Assert.True(host.Archive.AddSnapshotIfChanged(path, ref stored));
				long length = new FileInfo(path).Length;
				// The repetitive text, in both folders, must be stored in at most a third of its
				// length, while the picture, the tiny file and the empty one are stored at full
				// length.
				if (path.EndsWith("notes.txt")) Assert.InRange(stored, 1, length / 3);
				else Assert.Equal(length, stored);
				FileInfo info = new FileInfo(path);
				string copy = path + ".out";
				Assert.True(host.Archive.ExtractSnapshot(info.DirectoryName + "\\" + info.Name, Harness.Monday, copy));
				Assert.Equal(File.ReadAllText(path), File.ReadAllText(copy));
			}
			// An empty queue means that no add or extract reported an error.
			Assert.Empty(Harness.Queued(host));
		}
		// The decoder reads ahead of the end code, and still takes the encoder's output at its
		// exact length.
		byte[] data = File.ReadAllBytes(paths[0]);
		// Twice the input plus four bytes leaves the encoder room even if it enlarges the data.
		byte[] packed = new byte[data.Length * 2 + 4];
		// The coder types are found by name through reflection, and their static methods are
		// called directly.
		int packedLength = (int) typeof(ArchiveHost).Assembly.GetType("App.Archive.Lzw.LzwEncoder").GetMethod("Encode").Invoke(null, new object[] {data, packed, data.Length});
		Array.Resize(ref packed, packedLength);
		// Decode must return the original byte count from a buffer cut to the encoder's exact
		// length.
		Assert.Equal(data.Length, typeof(ArchiveHost).Assembly.GetType("App.Archive.Lzw.LzwDecoder").GetMethod("Decode").Invoke(null, new object[] {packed, new byte[data.Length * 2]}));
	}

	[Fact]
	public void ArchiveOpenedWithRemovedEntriesIsCompacted() {
		string folder = Harness.Folder();
		string path = Harness.Document(folder, "memo.txt", "memo one", Harness.Monday);
		// The records list makes the window start with memo.txt listed and active, so a poll
		// snapshots it.
		Harness.Listed(folder, path);
		string archivePath;
		long before;
		using (ArchiveHost host = Harness.Start(folder)) {
			Harness.Poll(host);
			Harness.Document(folder, "memo.txt", "memo two", Harness.Monday.AddHours(1));
			Harness.Poll(host);
			// Removing the first snapshot leaves a removed entry in the file for the next start to
			// compact.
			host.Archive.RemoveSnapshot(Harness.Record(host, path).FullName, Harness.Monday, false);
			archivePath = host.Archive.ArchivePath;
			before = new FileInfo(archivePath).Length;
		}
		using (ArchiveHost host = Harness.Start(folder)) {
			Assert.False(host.Archive.ShuffleNeeded);
			// The constructor compacted the file on open, so it shrank and only the later snapshot
			// remains.
			Assert.True(new FileInfo(archivePath).Length < before);
			Assert.Equal(1, Harness.Record(host, path).SnapshotCount);
			Assert.Equal(Harness.Monday.AddHours(1), Assert.Single(host.Archive.GetSnapshotTimes(Harness.Record(host, path).FullName)));
		}
	}

	[Fact]
	public void WriteErrorMovesToTheNextDestinationOnlyWhenThereIsOne() {
		string folder = Harness.Folder();
		string spare = Harness.Folder();
		string path = Harness.Document(folder, "memo.txt", "memo", Harness.Monday);
		using (ArchiveHost host = Harness.Start(folder)) {
			long stored = 0;
			// A target the user chose that cannot be written is no archive error.
			host.Archive.AddSnapshot(path, ref stored);
			host.Settings.Destinations.Add(spare);
			// The failed extract leaves the archive at its first destination even though a spare
			// is listed.
			Assert.False(host.Archive.ExtractSnapshot(folder + "\\memo.txt", Harness.Monday, Path.Combine(folder, "missing", "memo.txt")));
			Assert.Equal(folder + "\\docshld.dsv", host.Archive.ArchivePath);
			host.Settings.Destinations.Remove(spare);
			File.SetAttributes(host.Archive.ArchivePath, FileAttributes.Normal);
			// With the archive file deleted, the next add fails, as the queued message shows.
			File.Delete(host.Archive.ArchivePath);
			host.Archive.AddSnapshot(path, ref stored);
			Assert.Contains("Cannot switch to new destination because only a single destination is defined", Assert.Single(Harness.Queued(host)));

			host.Settings.Destinations.Add(spare);
			host.Archive.AddSnapshot(path, ref stored);
			// When a spare exists, the failure moves DestinationIndex to it and queues one notice.
			Assert.Equal(1, host.Settings.DestinationIndex);
			Assert.Equal(spare + "\\docshld.dsv", host.Archive.ArchivePath);
			Assert.Equal("Switching to use destination " + spare + " as primary archive location", Assert.Single(Harness.Queued(host)));
		}
	}

	[Fact]
	public void StreamCipherDecryptsWhatItEncrypted() {
		StreamCipher cipher = new StreamCipher();
		cipher.Key = "secret";
		cipher.InClearText = "Hello shielded world";
		Assert.True(cipher.Encrypt());
		Assert.NotEqual("Hello shielded world", cipher.CipherText);
		// Cleared so that Decrypt has to refill the clear text from CipherText.
		cipher.InClearText = "";
		Assert.True(cipher.Decrypt());
		Assert.Equal("Hello shielded world", cipher.InClearText);
	}
}
