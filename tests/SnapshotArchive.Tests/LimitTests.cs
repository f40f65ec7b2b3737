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

	/// <summary>
	/// Done, or with closing, the user's own close of the window, which counts as Done.
	/// </summary>
	static void Done(ArchiveHost host, ArchiveLimitForm form, bool closing = false) {
		if (closing) form.Close();
		else Harness.Click(form, "doneButton_Click");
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
			TextBox days = (TextBox) Harness.Get(form, "daysTextBox");
			form.RemoveRadioButton.Checked = true;
			// Empty, past an int, and further back than the calendar goes.
			foreach (string typed in new[] {"", "99999999999", "9999999"}) {
				days.Text = typed;
				Assert.Equal(new[] {": Please enter the number of days"}, Harness.Answering(() => Harness.Click(form, "doneButton_Click"), box => DialogResult.OK));
				Assert.True(form.Visible);
			}
			// The system's shutdown closes the window without choosing for the user.
			FormClosingEventArgs shutdown = new FormClosingEventArgs(CloseReason.WindowsShutDown, false);
			Assert.Empty(Harness.Answering(() => Harness.Call(form, "OverflowForm_Closing", form, shutdown), box => DialogResult.OK));
			Assert.False(shutdown.Cancel);
			Assert.False(host.ShieldingCheckBox.Checked);
			form.IgnoreRadioButton.Checked = true;
			Done(host, form, true);
			Harness.Poll(host);
			Assert.True(host.ShieldingCheckBox.Checked);
			// A third snapshot, and the oldest removed by hand before the limit is dealt with.
			byte[] data = new byte[600000];
			new Random(8).NextBytes(data);
			File.WriteAllBytes(record.FullName.Replace('\\', '/'), data);
			File.SetLastWriteTime(record.FullName.Replace('\\', '/'), DateTime.Now.AddHours(-1));
			Harness.Poll(host);
			host.Archive.RemoveSnapshot(record.FullName, (DateTime) host.Archive.GetSnapshotTimes(record.FullName)[0], false);
			host.Archive.UpdateSummary();

			form = Asked(host);
			((TextBox) Harness.Get(form, "daysTextBox")).Text = "0";
			Done(host, form);
			for (int wait = 0; wait < 200 && (record.SnapshotCount > 1 || host.ArchiveBusy || host.StatusLabel.Text != "Idle"); wait++) Thread.Sleep(50);
			Assert.Equal(1, record.SnapshotCount);
			Assert.InRange(new FileInfo(host.Archive.ArchivePath).Length, 600000, 1048576);
			Assert.Equal(DateTime.Now.AddHours(-1).Date, ((DateTime) Assert.Single(host.Archive.GetSnapshotTimes(record.FullName))).Date);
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
