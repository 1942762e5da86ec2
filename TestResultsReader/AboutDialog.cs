using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TestResultsReader
{
    /// <summary>
    /// Shows the program's title, version and copyright: from the branding file when there is one,
    /// else from the assembly.
    /// </summary>
    public class AboutDialog : Form
    {
        private readonly Label _aboutLabel;

        public AboutDialog()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string title = assembly.GetCustomAttribute<AssemblyTitleAttribute>().Title;
            string version = assembly.GetName().Version.ToString();
            string copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright;
            // All three values switch together, so a branding file's version is shown instead of
            // the assembly version.
            if (Branding.BrandingFilePresent)
            {
                title = Branding.DialogTitle;
                version = Branding.Version;
                copyright = Branding.Copyright;
            }

            _aboutLabel = new Label();
            _aboutLabel.Name = "_aboutLabel";
            _aboutLabel.Text = title + "\nVersion " + version + "\n" + copyright;
            _aboutLabel.Location = new Point(12, 12);
            _aboutLabel.Size = new Size(300, 60);

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(237, 80);

            Text = "About " + title;
            ClientSize = new Size(324, 115);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // The OK button is both the accept and the cancel button, so Enter and Escape each
            // close the dialog with DialogResult.OK.
            AcceptButton = okButton;
            CancelButton = okButton;
            Controls.Add(_aboutLabel);
            Controls.Add(okButton);
        }
    }
}
