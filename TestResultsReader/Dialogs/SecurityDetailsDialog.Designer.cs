namespace TestResultsReader.Dialogs
{
    partial class SecurityDetailsDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._signatureGroupBox = new System.Windows.Forms.GroupBox();
            this._signatureStatusLabel = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this._modifiedFilesGroupBox = new System.Windows.Forms.GroupBox();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this._filesListBox = new System.Windows.Forms.ListBox();
            this._fileStatusViewer = new FileStatusViewer();
            this._attachedFilesGroupBox = new System.Windows.Forms.GroupBox();
            this._saveButton = new System.Windows.Forms.Button();
            this._saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this._signatureGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this._modifiedFilesGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this._attachedFilesGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _signatureGroupBox
            // 
            this._signatureGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._signatureGroupBox.Controls.Add(this._signatureStatusLabel);
            this._signatureGroupBox.Location = new System.Drawing.Point(12, 12);
            this._signatureGroupBox.Name = "_signatureGroupBox";
            this._signatureGroupBox.Size = new System.Drawing.Size(477, 66);
            this._signatureGroupBox.TabIndex = 0;
            this._signatureGroupBox.TabStop = false;
            this._signatureGroupBox.Text = "Signature Status";
            // 
            // _signatureStatusLabel
            // 
            this._signatureStatusLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._signatureStatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this._signatureStatusLabel.Location = new System.Drawing.Point(3, 16);
            this._signatureStatusLabel.Name = "_signatureStatusLabel";
            this._signatureStatusLabel.Size = new System.Drawing.Size(471, 47);
            this._signatureStatusLabel.TabIndex = 0;
            this._signatureStatusLabel.Text = "Signature Is Valid";
            this._signatureStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(12, 84);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this._modifiedFilesGroupBox);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this._attachedFilesGroupBox);
            this.splitContainer1.Size = new System.Drawing.Size(477, 475);
            this.splitContainer1.SplitterDistance = 409;
            this.splitContainer1.TabIndex = 1;
            // 
            // _modifiedFilesGroupBox
            // 
            this._modifiedFilesGroupBox.Controls.Add(this.splitContainer2);
            this._modifiedFilesGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this._modifiedFilesGroupBox.Location = new System.Drawing.Point(0, 0);
            this._modifiedFilesGroupBox.Name = "_modifiedFilesGroupBox";
            this._modifiedFilesGroupBox.Size = new System.Drawing.Size(477, 409);
            this._modifiedFilesGroupBox.TabIndex = 0;
            this._modifiedFilesGroupBox.TabStop = false;
            this._modifiedFilesGroupBox.Text = "File Modification Status";
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(3, 16);
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this._filesListBox);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this._fileStatusViewer);
            this.splitContainer2.Size = new System.Drawing.Size(471, 390);
            this.splitContainer2.SplitterDistance = 218;
            this.splitContainer2.TabIndex = 0;
            // 
            // _filesListBox
            // 
            this._filesListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this._filesListBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this._filesListBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this._filesListBox.FormattingEnabled = true;
            this._filesListBox.ItemHeight = 16;
            this._filesListBox.Location = new System.Drawing.Point(0, 0);
            this._filesListBox.Name = "_filesListBox";
            this._filesListBox.Size = new System.Drawing.Size(218, 390);
            this._filesListBox.TabIndex = 0;
            // 
            // _fileStatusViewer
            // 
            this._fileStatusViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this._fileStatusViewer.Location = new System.Drawing.Point(0, 0);
            this._fileStatusViewer.Name = "_fileStatusViewer";
            this._fileStatusViewer.Size = new System.Drawing.Size(249, 390);
            this._fileStatusViewer.TabIndex = 1;
            // 
            // _attachedFilesGroupBox
            // 
            this._attachedFilesGroupBox.Controls.Add(this._saveButton);
            this._attachedFilesGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this._attachedFilesGroupBox.Location = new System.Drawing.Point(0, 0);
            this._attachedFilesGroupBox.Name = "_attachedFilesGroupBox";
            this._attachedFilesGroupBox.Size = new System.Drawing.Size(477, 62);
            this._attachedFilesGroupBox.TabIndex = 0;
            this._attachedFilesGroupBox.TabStop = false;
            this._attachedFilesGroupBox.Text = "Files Attached To Results File";
            // 
            // _saveButton
            // 
            this._saveButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._saveButton.Location = new System.Drawing.Point(178, 19);
            this._saveButton.Name = "_saveButton";
            this._saveButton.Size = new System.Drawing.Size(150, 33);
            this._saveButton.TabIndex = 0;
            this._saveButton.Text = "Save Attached Files as ZIP";
            this._saveButton.UseVisualStyleBackColor = true;
            this._saveButton.Click += new System.EventHandler(this.SaveButtonClick);
            // 
            // _saveFileDialog
            // 
            this._saveFileDialog.DefaultExt = "zip";
            // 
            // SecurityDetailsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(501, 571);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this._signatureGroupBox);
            this.MinimumSize = new System.Drawing.Size(512, 560);
            this.Name = "SecurityDetailsDialog";
            this.Text = "Security Details";
            this._signatureGroupBox.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this._modifiedFilesGroupBox.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this._attachedFilesGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox _signatureGroupBox;
        private System.Windows.Forms.Label _signatureStatusLabel;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.GroupBox _modifiedFilesGroupBox;
        private System.Windows.Forms.GroupBox _attachedFilesGroupBox;
        private System.Windows.Forms.ListBox _filesListBox;
        private FileStatusViewer _fileStatusViewer;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.SaveFileDialog _saveFileDialog;
        private System.Windows.Forms.Button _saveButton;
    }
}
