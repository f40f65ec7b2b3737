using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using App.Archive;
using Xunit;

public class LimitTests {
	/// <summary>
	/// A data folder whose archive holds two 600 KB snapshots of photo.jpg, ten days and one day
	/// old, under a 1 MB limit, so the second poll passes it.
	/// </summary>
	static ArchiveHost OverLimit(out ArchiveRecord record) {
		string folder = Harness.Folder();
		string path = Path.Combine(folder, "photo.jpg");
		Random random = new Random(7);
		byte[] data = new byte[600000];
		random.NextBytes(data);
		File.WriteAllBytes(path, data);
		File.SetLastWriteTime(path, DateTime.Now.AddDays(-10));
		Harness.Listed(folder, path);
		ArchiveHost host = Harness.Start(folder);
		host.ArchiveSizeTextBox.Text = "1";
		Harness.Poll(host);
		Assert.True(host.ShieldingCheckBox.Checked);
		random.NextBytes(data);
		File.WriteAllBytes(path, data);
		File.SetLastWriteTime(path, DateTime.Now.AddDays(-1));
		Harness.Poll(host);
		record = Harness.Record(host, path);
		Assert.Equal(2, record.SnapshotCount);
		return host;
	}

	static ArchiveLimitForm Asked(ArchiveHost host) {
		Assert.False(host.ShieldingCheckBox.Checked);
		Assert.False(host.ShieldingCheckBox.Enabled);
		return Assert.Single(Application.OpenForms.OfType<ArchiveLimitForm>(), form => form.Visible);
	}

	static void Done(ArchiveHost host, ArchiveLimitForm form) {
		Harness.Click(form, "button1_Click");
		Assert.False(form.Visible);
		Assert.True(host.ShieldingCheckBox.Checked);
		Assert.True(host.ShieldingCheckBox.Enabled);
		Assert.Equal(600, host.PollIntervalSeconds);
	}

	[Fact]
	public void IgnoreAsksAgainAtTheNextCheckAndRemoveDropsOldSnapshots() {
		ArchiveRecord record;
		using (ArchiveHost host = OverLimit(out record)) {
			ArchiveLimitForm form = Asked(host);
			form.RemoveRadioButton.Checked = true;
			Assert.Equal(new[] {": Please enter the number of days"}, Harness.Answering(() => Harness.Click(form, "button1_Click"), box => DialogResult.OK));
			Assert.True(form.Visible);
			form.IgnoreRadioButton.Checked = true;
			Done(host, form);
			Harness.Poll(host);
			Assert.True(host.ShieldingCheckBox.Checked);
			Harness.Poll(host);

			form = Asked(host);
			((TextBox) Harness.Get(form, "daysTextBox")).Text = "3";
			Done(host, form);
			for (int wait = 0; wait < 200 && (record.SnapshotCount > 1 || host.Archive.DiskSpaceUsed > 1048576 || host.ArchiveBusy); wait++) Thread.Sleep(50);
			Assert.Equal(1, record.SnapshotCount);
			Assert.InRange(new FileInfo(host.Archive.ArchivePath).Length, 600000, 1048576);
			Assert.Equal(DateTime.Now.AddDays(-1).Date, ((DateTime) Assert.Single(host.Archive.GetSnapshotTimes(record.FullName))).Date);
		}
	}

	[Fact]
	public void StartNewArchiveKeepsTheOldOneAside() {
		ArchiveRecord record;
		using (ArchiveHost host = OverLimit(out record)) {
			ArchiveLimitForm form = Asked(host);
			form.NewArchiveRadioButton.Checked = true;
			Done(host, form);
			string kept = Assert.Single(Directory.GetFiles(host.DataFolder, "docshld2*.dsv"));
			Assert.True(new FileInfo(kept).Length > 1048576);
			Assert.True(new FileInfo(host.Archive.ArchivePath).Length < 100);
			Assert.Equal(0, record.SnapshotCount);
			Assert.Equal(0, record.TotalSize);
			Harness.Poll(host);
			Assert.Equal(1, record.SnapshotCount);
		}
	}
}
