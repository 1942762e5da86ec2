/*
 * Checks the security parts of the window: importing a certificate through the menu, and the
 * dialog that shows a monitored file's state. The tamper case builds a registry and changes the
 * watched file between two Update calls. It then feeds the resulting report into FileStatusViewer.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SecureLogs;
using TestResultsReader.Dialogs;
using Xunit;

namespace TestResultsReader.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// A certificate file kept under Data beside the tests, not the reader certificate.
        /// </summary>
        internal static readonly string SelfMadeCertificate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "selfmade.pfx");

        [Fact]
        public void ImportCertificateRefusesASelfMadeCertificate()
        {
            Ui.Run(new string[0], form =>
            {
                // Presets the file name the menu handler reads from the open dialog.
                Ui.Get<OpenFileDialog>(form, "_openCertificateDialog").FileName = SelfMadeCertificate;
                Ui.Click(form, "_addCertificateMenuItem_Click");
            });
            Assert.Equal("Failed to load the certificate file: Certificate cannot be identified", Ui.Messages.Last());
            Assert.False(SecureUtils.IsReaderCertificateInstalled());
        }

        [Fact]
        public void FileStatusViewerShowsATamperedReportsReasonsAndHistory()
        {
            string file = Path.Combine(Ui.Work, "watched.log");
            File.WriteAllText(file, "original");
            // The registered size is 8, the length of "original".
            MonitoredFileRegistry registry = new MonitoredFileRegistry(SecureUtils.ComputeSha256(file) + ",8," + file);
            registry.Update();
            File.WriteAllText(file, "changed!!");
            // The content is now 9 bytes with another checksum, so this check records the file as
            // changed, with the wrong checksum and size.
            registry.Update("watched.log");
            MonitoredFile monitored = registry.Find("watched.log");
            // GenerateReport is private, so reflection builds the report the dialog would get.
            FileStateReport report = (FileStateReport)typeof(MonitoredFile)
                .GetMethod("GenerateReport", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(monitored, null);

            FileStatusViewer viewer = new FileStatusViewer();
            viewer.UpdateValues(report);

            Assert.Contains("ID: watched.log\nFull path: " + file, viewer.Controls["_propertiesLabel"].Text);
            Assert.Equal("Tampered: Yes\nModified in runtime\nInvalid checksum\nInvalid size", viewer.Controls["_tamperedLabel"].Text);
            ListView history = (ListView)viewer.Controls["_historyListView"];
            Assert.Equal(new[] { "RequestedOnStartup", "Requested" }, history.Items.Cast<ListViewItem>().Select(i => i.Text));
            // Column 3 of the second entry is the size, 9 bytes; column 4 is the new checksum.
            Assert.Equal("9", history.Items[1].SubItems[3].Text);
            Assert.Equal(SecureUtils.ComputeSha256(file), history.Items[1].SubItems[4].Text);
        }
    }
}
