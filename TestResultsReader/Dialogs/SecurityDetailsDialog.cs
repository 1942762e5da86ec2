/*
 * Shows the signature status and the per-file tamper status from a secure-logs reader, and lets
 * the user save the attached files as a ZIP. The constructor stores the reader, hooks the
 * owner-drawn file list's draw and selection events, then fills the label and the list once;
 * nothing refreshes them later. Each list item is the FileStateReport itself, and its text and
 * colour are produced at paint time by CreateDisplayName and GetDisplayNameBrush.
 * CanCreateDialogFor lets callers check beforehand whether the reader's state is worth showing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SecureLogs;

namespace TestResultsReader.Dialogs
{
    public partial class SecurityDetailsDialog : Form
    {
        private static readonly Color COLOR_SIG_DEFAULT = Color.Black;
        private static readonly Color COLOR_SIG_VALID = Color.DarkGreen;
        private static readonly Color COLOR_SIG_INVALID = Color.DarkRed;

        private const string STRING_SIG_DEFAULT = "Unknown signature status.";
        private const string STRING_SIG_VALID = "Signature is valid.";
        private const string STRING_SIG_INVALID = "Signature is invalid!";

        private readonly SecureLogsReader _reader;

        public SecurityDetailsDialog(SecureLogsReader reader)
        {
            // InitializeComponent must run first, because it creates the list box and label that
            // the lines below and UpdateUI use.
            InitializeComponent();

            _reader = reader;
            _filesListBox.DrawItem += FileListDrawItem;
            _filesListBox.SelectedIndexChanged += FileListSelectedIndexChanged;

            // Replaces the designer's placeholder label text with the reader's actual state.
            UpdateUI();
        }

        private void UpdateUI()
        {
            UpdateSignatureStatus();
            UpdateFileList();
        }

        private void UpdateSignatureStatus()
        {
            SecureLogsReaderState state = _reader.SecureLogsState;
            // Only PresentGenuine and PresentTampered get their own text and colour; every other
            // state, including Unknown, shows the black default text.
            if (state == SecureLogsReaderState.PresentGenuine)
            {
                _signatureStatusLabel.Text = STRING_SIG_VALID;
                _signatureStatusLabel.ForeColor = COLOR_SIG_VALID;
            }
            else if (state == SecureLogsReaderState.PresentTampered)
            {
                _signatureStatusLabel.Text = STRING_SIG_INVALID;
                _signatureStatusLabel.ForeColor = COLOR_SIG_INVALID;
            }
            else
            {
                _signatureStatusLabel.Text = STRING_SIG_DEFAULT;
                _signatureStatusLabel.ForeColor = COLOR_SIG_DEFAULT;
            }
        }

        private void UpdateFileList()
        {
            // Reports are added as objects, not strings. The list box is owner-drawn, so their
            // text comes from FileListDrawItem rather than from ToString.
            foreach (FileStateReport report in _reader.FileReports)
            {
                _filesListBox.Items.Add(report);
            }
        }

        private static String CreateDisplayName(FileStateReport report)
        {
            String displayName = "[unknown file]";
            String fileState = null;

            //Build the start of the name
            if (report.Tampered)
            { 
                fileState = "tampered";
            }
            else
            {
                fileState = "valid";
            }

            if (report != null)
            {
                // For example, a report whose OriginalProperties.Id prints as "run1" and that is
                // not tampered is shown as "run1 [valid]".
                displayName = String.Format("{0} [{1}]", report.OriginalProperties.Id, fileState);
            }

            return displayName;
        }

        private static Brush GetDisplayNameBrush(FileStateReport report, Boolean isSelected)
        {
            Brush brush = Brushes.Black;

            if (report != null)
            {
                if (report.Tampered)
                {
                    brush = Brushes.DarkRed;
                }
                else
                {
                    brush = Brushes.DarkGreen;
                }
            }

            // Selection overrides the red or green colour with white, so the text stays readable
            // on the highlight background that DrawBackground paints for a selected item.
            if (isSelected)
            {
                brush = Brushes.White;
            }

            return brush;
        }

        private void FileListDrawItem(object sender, DrawItemEventArgs e)
        {
            FileStateReport report = null;
            Boolean isSelected = false;
            Brush drawStringBrush = Brushes.Black;
            String displayName = null;

            //Draw the background white
            e.DrawBackground();

            //Get the report
            if (e.Index >= 0 && e.Index < _filesListBox.Items.Count)
            {
                // e.Index can be -1; the bounds check then leaves report null, so no text is
                // drawn, while the background and focus rectangle are still drawn.
                report = _filesListBox.Items[e.Index] as FileStateReport;
            }

            if (report != null)
            {
                //Get the selection status
                isSelected = (_filesListBox.SelectedIndex == e.Index);

                //Create the color
                drawStringBrush = GetDisplayNameBrush(report, isSelected);

                //Create the title
                displayName = CreateDisplayName(report);

                //Draw it
                e.Graphics.DrawString(displayName, e.Font, drawStringBrush, e.Bounds, StringFormat.GenericDefault);
            }

            //Draw focus rectangle
            e.DrawFocusRectangle();
        }


        private void FileListSelectedIndexChanged(object sender, EventArgs e)
        {
            FileStateReport report = null;

            //Ensure the list box will paint
            _filesListBox.Invalidate();

            //Get the report
            report = _filesListBox.SelectedItem as FileStateReport;

            //Pass along the report for display
            if (report != null)
            {
                // A cleared selection leaves the viewer showing the last report it was given.
                _fileStatusViewer.UpdateValues(report);
            }
        }

        private void SaveButtonClick(object sender, EventArgs e)
        {
            String filePath = null;
            String errorMessage = null;

            //Show dialog for user to select file name and path
            if (_saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                filePath = _saveFileDialog.FileName;
                try
                {
                    // Any exception from saving is caught and reported in a message box with the
                    // path and the exception message, and the dialog stays open.
                    _reader.SaveFilesAsZip(filePath);
                }
                catch (Exception ex)
                {
                    errorMessage = String.Format("Failed to save attached files as: '{0}'.\nFailure reason: {1}", filePath, ex.Message);
                    MessageBox.Show(errorMessage, "Save Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        public static bool CanCreateDialogFor(SecureLogsReader reader)
        {
            SecureLogsReaderState state = SecureLogsReaderState.Unknown;
            bool shouldShow = false;

            if (reader != null)
            {
                state = reader.SecureLogsState;
                // A null reader yields false. Returning true only for the two present states means
                // a dialog built after this check never shows the default unknown-status text.
                shouldShow = (state == SecureLogsReaderState.PresentGenuine) || (state == SecureLogsReaderState.PresentTampered);
            }

            return shouldShow;
        }
    }
}
