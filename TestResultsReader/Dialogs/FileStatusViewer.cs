/*
 * Lays out two fixed-height labels at the top above a history list that fills the rest.
 * UpdateValues then refills all three from one FileStateReport. The first label lists the original
 * file properties. The second summarizes tampering, one line per flag that is set, and turns red
 * or green. The list gets one row per history entry. Nothing is kept between calls, so each call
 * replaces what the previous one showed.
 */
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using SecureLogs;

namespace TestResultsReader.Dialogs
{
    /// <summary>
    /// Shows the state report of one file protected by the secure logs: its original properties,
    /// whether and why it was tampered with, and the history of its checks.
    /// </summary>
    public class FileStatusViewer : UserControl
    {
        private readonly Label _propertiesLabel;
        private readonly Label _tamperedLabel;
        private readonly ListView _historyListView;

        public FileStatusViewer()
        {
            _propertiesLabel = new Label();
            _propertiesLabel.Name = "_propertiesLabel";
            _propertiesLabel.Dock = DockStyle.Top;
            _propertiesLabel.Height = 80;

            _tamperedLabel = new Label();
            _tamperedLabel.Name = "_tamperedLabel";
            _tamperedLabel.Dock = DockStyle.Top;
            _tamperedLabel.Height = 80;

            _historyListView = new ListView();
            _historyListView.Name = "_historyListView";
            _historyListView.Dock = DockStyle.Fill;
            _historyListView.View = View.Details;
            _historyListView.FullRowSelect = true;
            // Each column starts 80 pixels wide, and the row arrays in UpdateValues must keep this
            // same order of six values.
            foreach (string column in new string[] { "Trigger", "Time", "Exists", "Size", "Checksum", "Additional Info" })
            {
                _historyListView.Columns.Add(column, 80);
            }

            // Docking lays out the last-added control first, so the Fill list is added first and
            // the properties label, added last, ends up topmost.
            Controls.Add(_historyListView);
            Controls.Add(_tamperedLabel);
            Controls.Add(_propertiesLabel);
        }

        public void UpdateValues(FileStateReport report)
        {
            // The report and its OriginalProperties must not be null.
            FileProperties properties = report.OriginalProperties;
            _propertiesLabel.Text = string.Format(CultureInfo.CurrentCulture,
                "ID: {0}\nFull path: {1}\nOriginal checksum: {2}\nOriginal size: {3}",
                properties.Id, properties.FullPath, properties.Checksum, properties.Size);

            // The flags are appended after the Yes/No line in a fixed order. For example, a report
            // with only ModifiedInRuntime and InvalidSize set gives three lines: Tampered,
            // Modified in runtime, Invalid size.
            string tampered = "Tampered: " + (report.Tampered ? "Yes" : "No");
            if (report.ModifiedOnStartup)
            {
                tampered += "\nModified on startup";
            }
            if (report.ModifiedInRuntime)
            {
                tampered += "\nModified in runtime";
            }
            if (report.InvalidChecksum)
            {
                tampered += "\nInvalid checksum";
            }
            if (report.InvalidSize)
            {
                tampered += "\nInvalid size";
            }
            _tamperedLabel.Text = tampered;
            // The color follows Tampered alone, not the individual flags.
            _tamperedLabel.ForeColor = report.Tampered ? Color.DarkRed : Color.DarkGreen;

            // BeginUpdate stops the list from repainting per row until EndUpdate. Clear keeps rows
            // from a previous report from piling up.
            _historyListView.BeginUpdate();
            _historyListView.Items.Clear();
            foreach (FileState state in report.History)
            {
                // The time uses the current culture's general pattern, a short date with a long
                // time.
                _historyListView.Items.Add(new ListViewItem(new string[]
                {
                    state.Trigger.ToString(),
                    state.TimeStamp.ToString("G", CultureInfo.CurrentCulture),
                    state.Exists ? "Yes" : "No",
                    state.Size.ToString(CultureInfo.CurrentCulture),
                    state.Checksum,
                    state.AdditionalInfo
                }));
            }
            _historyListView.EndUpdate();
        }
    }
}
