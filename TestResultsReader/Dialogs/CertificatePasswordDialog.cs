/*
 * Builds a small fixed dialog in code with a masked text box and OK and Cancel buttons. Password
 * reads the text box directly, so it returns whatever was typed however the dialog closed, and the
 * result has to be checked for OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TestResultsReader.Dialogs
{
    /// <summary>
    /// Asks for the password of the certificate file being imported.
    /// </summary>
    public class CertificatePasswordDialog : Form
    {
        private readonly TextBox _passwordTextBox;

        public string Password
        {
            get { return _passwordTextBox.Text; }
        }

        public CertificatePasswordDialog()
        {
            Label promptLabel = new Label();
            promptLabel.Text = "Certificate password:";
            promptLabel.Location = new Point(12, 15);
            promptLabel.AutoSize = true;

            _passwordTextBox = new TextBox();
            _passwordTextBox.Name = "_passwordTextBox";
            // The typed characters are displayed as the system's password character.
            _passwordTextBox.UseSystemPasswordChar = true;
            _passwordTextBox.Location = new Point(12, 36);
            _passwordTextBox.Size = new Size(260, 20);

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(116, 70);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(197, 70);

            Text = "Import Certificate";
            ClientSize = new Size(284, 105);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // Enter clicks OK and Escape clicks Cancel, and each closes the dialog with its
            // button's DialogResult.
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Controls.AddRange(new Control[] { promptLabel, _passwordTextBox, okButton, cancelButton });
        }
    }
}
