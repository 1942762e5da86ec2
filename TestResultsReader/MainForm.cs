/*
 * Implements a Windows Forms viewer for test results files. A file is opened through
 * SecureLogsReader, its main XML is loaded into an XmlDocument, and FillTree turns the run and
 * testCase elements into tree nodes whose Tag holds the element. Selecting a node calls FillView,
 * which picks a renderer by element name and passes an HTML string to DisplayHtml, which writes it
 * into the body of the WebBrowser page that GoHome prepares at startup. Test case nodes also show
 * a comment box whose edits add, change or remove a userComment child in the same XmlDocument,
 * which can then be saved over the opened file. Export, print and report commands pass the
 * document to IResultsExport implementations, and a normal launch of Main first registers the
 * results extension with the shell.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Configuration.Install;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;
using SecureLogs;

namespace TestResultsReader
{
	/// <summary>
	/// Holds one open document at a time: HandleOpenSuccess replaces _document, _filename and
	/// _reader together, and the menu, idle and view code treat a null _document as meaning no file
	/// is open.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
    /// <summary>
    /// Path of the open file, used as the starting name for Save As and as the target of every
    /// re-save; it is empty while no load has succeeded.
    /// </summary>
    string _filename = "";
    /// <summary>
    /// Both are set by the DocumentCompleted handler; GoHome waits for _logDisplayBody to become
    /// non-null, and DisplayHtml writes nothing while it is null.
    /// </summary>
    HtmlDocument _logDisplayDoc;
    HtmlElement _logDisplayBody;
    /// <summary>
    /// The loaded results XML; comment edits change this tree directly and are saved from it.
    /// </summary>
    XmlDocument _document;
    /// <summary>
    /// Reader for the opened file, kept so the security details dialog can inspect its
    /// SecureLogsState after loading.
    /// </summary>
    SecureLogsReader _reader;
    /// <summary>
    /// Shared HTML file that Quick Print and View Report overwrite, and that Dispose deletes.
    /// </summary>
    private string _previewFilename = "";
    /// <summary>
    /// Comment box text captured at the end of each selection change; an edit marks the file as
    /// changed only when the text differs from it.
    /// </summary>
    private string _savedComment = "";
    /// <summary>
    /// Loaded in MainForm_Load; it supplies the log-level filter read by IncludeLogLine and the
    /// view menu, and it stores the window layout saved on closing.
    /// </summary>
    private Configuration _config;
    /// <summary>
    /// Command-line arguments; when a first one is present, it is opened once the form has loaded.
    /// </summary>
    private string[] _args = null;
    /// <summary>
    /// Results extension without its dot; it is replaced by the branding value when a branding file
    /// is present.
    /// </summary>
    private string _resultsExt = "trf";
    /// <summary>
    /// Dirty flag for user comments; OnIdle uses it to enable Re-save, closing uses it to ask about
    /// saving, and only a successful save clears it.
    /// </summary>
    private bool _commentsAdded = false;
    /// <summary>
    /// The userComment element of the selected test case, or null when the case has none; the
    /// comment box edits this element.
    /// </summary>
    private XmlNode _currentUserComment = null;
    /// <summary>
    /// True while AfterSelect fills the comment box, so the TextChanged handler does not treat that
    /// programmatic text as a user edit.
    /// </summary>
    private bool _inAfterSelect = false;
    /// <summary>
    /// Turns on the level breakdown rows and level-aware exports; HandleOpenSuccess derives it from
    /// the root ignoreLevels attribute.
    /// </summary>
    private bool _useLevels = false;
    /// <summary>
    /// Explicit status message; when it is null, SetStatusBarText shows _defaultBarText instead.
    /// </summary>
    private string _statusBarText = null;
    /// <summary>
    /// Fallback status text for when no explicit message is set; UpdateUIBeforeOpen resets it to
    /// Ready. for each load.
    /// </summary>
    private string _defaultBarText = "Ready.";
    #region Private Data
    private System.Windows.Forms.TreeView _treeView;
    private System.Windows.Forms.Splitter _splitter;
    /// <summary>
    /// Read-only and hidden; FillView clears it and the Copy and Select All context items act on
    /// it, while results are actually shown in the browser control.
    /// </summary>
    private CTTResultsReader.RichScrollBox _richTextBox;
    private System.Windows.Forms.MainMenu _mainMenu;
    private System.Windows.Forms.StatusBar _statusBar;
    private System.Windows.Forms.MenuItem _openMenuItem;
    private System.Windows.Forms.OpenFileDialog _openFileDialog;
    private System.Windows.Forms.ContextMenu _textContextMenu;
    private System.Windows.Forms.MenuItem _copyMenuItem;
    private System.Windows.Forms.MenuItem _selectMenuItem;
    private System.Windows.Forms.MenuItem _fileMenuItem;
    private System.Windows.Forms.MenuItem _secureLogsMenuItem;
    private System.Windows.Forms.MenuItem _showSecureLogsMenuItem;
    private System.Windows.Forms.MenuItem _addCertificateMenuItem;
    private System.Windows.Forms.MenuItem _viewMenuItem;
    private System.Windows.Forms.MenuItem _debugViewMenuItem;
    private System.Windows.Forms.MenuItem _infoViewMenuItem;
    private System.Windows.Forms.MenuItem _warningViewMenuItem;
    private System.Windows.Forms.MenuItem _errorViewMenuItem;
    private System.Windows.Forms.MenuItem menuItem1;
    private System.Windows.Forms.MenuItem _exitFileMenuItem;
    private System.Windows.Forms.ImageList _treeImageList;
    private System.Windows.Forms.Panel _leftPanel;
    private System.Windows.Forms.TabControl _filterTabControl;
    private System.Windows.Forms.TabPage _passedTabPage;
    private System.Windows.Forms.TabPage _failedTabPage;
    private System.Windows.Forms.TabPage _allTabPage;
    private System.Windows.Forms.MenuItem menuItem2;
    private System.Windows.Forms.MenuItem _aboutMenuItem;
    private System.Windows.Forms.MenuItem _saveAsMenuItem;
    private System.Windows.Forms.MenuItem menuItem4;
    private System.Windows.Forms.SaveFileDialog _saveAsFileDialog;
    private System.Windows.Forms.MenuItem menuItem3;
    private System.Windows.Forms.MenuItem _viewReportMenuItem;
    private System.Windows.Forms.MenuItem menuItem5;
    private System.Windows.Forms.MenuItem _quickPrintMenuItem;
    private System.Windows.Forms.TextBox _annotationTextBox;
    private System.Windows.Forms.MenuItem _resaveMenuItem;
    private System.Windows.Forms.WebBrowser _browserControl;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Label _userCommentLabel;
    private System.Windows.Forms.MenuItem helpMenuItem;
    private System.Windows.Forms.MenuItem menuItem6;
    private System.Windows.Forms.OpenFileDialog _openCertificateDialog;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="MainForm"/> class.
    /// </summary>
    /// <param name="args">The args.</param>
    public MainForm(string[] args)
		{
      // The branding file, when present, overrides the extension before the dialog filter is built
      // from it below.
      if (Branding.BrandingFilePresent)
      {
        _resultsExt = Branding.GetExtProperty("ResultsExt");
      }
      // The preview page is placed in a folder under the executable's directory, so Quick Print
      // and View Report write there.
      _previewFilename = Application.StartupPath + @"\CttData\~preview~.html";
      _args = args;
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      // These dialog and title settings must come after InitializeComponent, because that method
      // assigns the default trf filter and title and would overwrite anything set earlier.
      if (Branding.BrandingFilePresent)
      {
        _openFileDialog.DefaultExt = _resultsExt;
        _openFileDialog.Filter = "Test Results File (*." + _resultsExt + ")|*." + _resultsExt;
        _openFileDialog.RestoreDirectory = true;
        _openFileDialog.Title = "Open Test Results File";
        Text = Branding.ApplicationTitle;
        Icon = Branding.AppIcon;
      }
    }

    /// <summary>
    /// Dispose of all resources used by the form.
    /// </summary>
    /// <param name="disposing">Set to <c>true</c> to dispose of resources.</param>
    protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
        // Removes the preview HTML left by Quick Print or View Report so it does not outlive the
        // window.
        if (File.Exists(_previewFilename))
        {
          File.Delete(_previewFilename);
        }
        if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

    /// <summary>
    /// Initialize all the GUI components.
    /// </summary>
    private void InitializeComponent()
		{
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
      this._treeView = new System.Windows.Forms.TreeView();
      this._treeImageList = new System.Windows.Forms.ImageList(this.components);
      this._splitter = new System.Windows.Forms.Splitter();
      this._textContextMenu = new System.Windows.Forms.ContextMenu();
      this._copyMenuItem = new System.Windows.Forms.MenuItem();
      this._selectMenuItem = new System.Windows.Forms.MenuItem();
      this._mainMenu = new System.Windows.Forms.MainMenu(this.components);
      this._fileMenuItem = new System.Windows.Forms.MenuItem();
      this._openMenuItem = new System.Windows.Forms.MenuItem();
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      this._secureLogsMenuItem = new System.Windows.Forms.MenuItem();
      this._showSecureLogsMenuItem = new System.Windows.Forms.MenuItem();
      this._addCertificateMenuItem = new System.Windows.Forms.MenuItem();
      this._resaveMenuItem = new System.Windows.Forms.MenuItem();
      this._saveAsMenuItem = new System.Windows.Forms.MenuItem();
      this.menuItem4 = new System.Windows.Forms.MenuItem();
      this._quickPrintMenuItem = new System.Windows.Forms.MenuItem();
      this.menuItem5 = new System.Windows.Forms.MenuItem();
      this._exitFileMenuItem = new System.Windows.Forms.MenuItem();
      this._viewMenuItem = new System.Windows.Forms.MenuItem();
      this._debugViewMenuItem = new System.Windows.Forms.MenuItem();
      this._infoViewMenuItem = new System.Windows.Forms.MenuItem();
      this._warningViewMenuItem = new System.Windows.Forms.MenuItem();
      this._errorViewMenuItem = new System.Windows.Forms.MenuItem();
      this.menuItem3 = new System.Windows.Forms.MenuItem();
      this._viewReportMenuItem = new System.Windows.Forms.MenuItem();
      this.menuItem2 = new System.Windows.Forms.MenuItem();
      this.helpMenuItem = new System.Windows.Forms.MenuItem();
      this.menuItem6 = new System.Windows.Forms.MenuItem();
      this._aboutMenuItem = new System.Windows.Forms.MenuItem();
      this._statusBar = new System.Windows.Forms.StatusBar();
      this._openFileDialog = new System.Windows.Forms.OpenFileDialog();
      this._leftPanel = new System.Windows.Forms.Panel();
      this._filterTabControl = new System.Windows.Forms.TabControl();
      this._allTabPage = new System.Windows.Forms.TabPage();
      this._failedTabPage = new System.Windows.Forms.TabPage();
      this._passedTabPage = new System.Windows.Forms.TabPage();
      this._saveAsFileDialog = new System.Windows.Forms.SaveFileDialog();
      this._annotationTextBox = new System.Windows.Forms.TextBox();
      this._browserControl = new System.Windows.Forms.WebBrowser();
      this.panel1 = new System.Windows.Forms.Panel();
      this._userCommentLabel = new System.Windows.Forms.Label();
      this._richTextBox = new CTTResultsReader.RichScrollBox();
      this._openCertificateDialog = new System.Windows.Forms.OpenFileDialog();
      this._leftPanel.SuspendLayout();
      this._filterTabControl.SuspendLayout();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // _treeView
      // 
      this._treeView.AllowDrop = true;
      this._treeView.BackColor = System.Drawing.Color.Azure;
      this._treeView.Dock = System.Windows.Forms.DockStyle.Fill;
      this._treeView.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this._treeView.HideSelection = false;
      this._treeView.ImageIndex = 0;
      this._treeView.ImageList = this._treeImageList;
      this._treeView.Location = new System.Drawing.Point(0, 24);
      this._treeView.Name = "_treeView";
      this._treeView.SelectedImageIndex = 0;
      this._treeView.Size = new System.Drawing.Size(200, 436);
      this._treeView.TabIndex = 0;
      this._treeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this._treeView_BeforeSelect);
      this._treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this._treeView_AfterSelect);
      this._treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.DragDropSink);
      this._treeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.DragEnterSink);
      // 
      // _treeImageList
      // 
      this._treeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_treeImageList.ImageStream")));
      this._treeImageList.TransparentColor = System.Drawing.Color.Transparent;
      this._treeImageList.Images.SetKeyName(0, "");
      this._treeImageList.Images.SetKeyName(1, "");
      this._treeImageList.Images.SetKeyName(2, "");
      this._treeImageList.Images.SetKeyName(3, "");
      this._treeImageList.Images.SetKeyName(4, "");
      this._treeImageList.Images.SetKeyName(5, "disabledtestcase.ico");
      // 
      // _splitter
      // 
      this._splitter.Location = new System.Drawing.Point(200, 0);
      this._splitter.Name = "_splitter";
      this._splitter.Size = new System.Drawing.Size(3, 460);
      this._splitter.TabIndex = 1;
      this._splitter.TabStop = false;
      // 
      // _textContextMenu
      // 
      this._textContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._copyMenuItem,
            this._selectMenuItem});
      this._textContextMenu.Popup += new System.EventHandler(this._textContextMenu_Popup);
      // 
      // _copyMenuItem
      // 
      this._copyMenuItem.Index = 0;
      this._copyMenuItem.Text = "&Copy";
      this._copyMenuItem.Click += new System.EventHandler(this._copyMenuItem_Click);
      // 
      // _selectMenuItem
      // 
      this._selectMenuItem.Index = 1;
      this._selectMenuItem.Text = "Select &All";
      this._selectMenuItem.Click += new System.EventHandler(this._selectMenuItem_Click);
      // 
      // _mainMenu
      // 
      this._mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._fileMenuItem,
            this._viewMenuItem,
            this.menuItem2});
      // 
      // _fileMenuItem
      // 
      this._fileMenuItem.Index = 0;
      this._fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._openMenuItem,
            this.menuItem1,
            this._secureLogsMenuItem,
            this._resaveMenuItem,
            this._saveAsMenuItem,
            this.menuItem4,
            this._quickPrintMenuItem,
            this.menuItem5,
            this._exitFileMenuItem});
      this._fileMenuItem.Text = "&File";
      // 
      // _openMenuItem
      // 
      this._openMenuItem.Index = 0;
      this._openMenuItem.Text = "&Open";
      this._openMenuItem.Click += new System.EventHandler(this._openMenuItem_Click);
      // 
      // menuItem1
      // 
      this.menuItem1.Index = 1;
      this.menuItem1.Text = "-";
      // 
      // _secureLogsMenuItem
      // 
      this._secureLogsMenuItem.Index = 2;
      this._secureLogsMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._showSecureLogsMenuItem,
            this._addCertificateMenuItem});
      this._secureLogsMenuItem.Text = "Sec&urity";
      // 
      // _showSecureLogsMenuItem
      // 
      this._showSecureLogsMenuItem.Index = 0;
      this._showSecureLogsMenuItem.Text = "&Show Details";
      this._showSecureLogsMenuItem.Click += new System.EventHandler(this._showSecureLogsMenuItem_Click);
      // 
      // _addCertificateMenuItem
      // 
      this._addCertificateMenuItem.Index = 1;
      this._addCertificateMenuItem.Text = "&Import Certificate";
      this._addCertificateMenuItem.Click += new System.EventHandler(this._addCertificateMenuItem_Click);
      // 
      // _resaveMenuItem
      // 
      this._resaveMenuItem.Enabled = false;
      this._resaveMenuItem.Index = 3;
      this._resaveMenuItem.Text = "&Re-save With Comments";
      this._resaveMenuItem.Click += new System.EventHandler(this._resaveMenuItem_Click);
      // 
      // _saveAsMenuItem
      // 
      this._saveAsMenuItem.Enabled = false;
      this._saveAsMenuItem.Index = 4;
      this._saveAsMenuItem.Text = "Save &As...";
      this._saveAsMenuItem.Click += new System.EventHandler(this._saveAsMenuItem_Click);
      // 
      // menuItem4
      // 
      this.menuItem4.Index = 5;
      this.menuItem4.Text = "-";
      // 
      // _quickPrintMenuItem
      // 
      this._quickPrintMenuItem.Index = 6;
      this._quickPrintMenuItem.Text = "&Quick Print";
      this._quickPrintMenuItem.Click += new System.EventHandler(this._quickPrintMenuItem_Click);
      // 
      // menuItem5
      // 
      this.menuItem5.Index = 7;
      this.menuItem5.Text = "-";
      // 
      // _exitFileMenuItem
      // 
      this._exitFileMenuItem.Index = 8;
      this._exitFileMenuItem.Text = "E&xit";
      this._exitFileMenuItem.Click += new System.EventHandler(this._exitFileMenuItem_Click);
      // 
      // _viewMenuItem
      // 
      this._viewMenuItem.Index = 1;
      this._viewMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._debugViewMenuItem,
            this._infoViewMenuItem,
            this._warningViewMenuItem,
            this._errorViewMenuItem,
            this.menuItem3,
            this._viewReportMenuItem});
      this._viewMenuItem.Text = "&View";
      this._viewMenuItem.Popup += new System.EventHandler(this._viewMenuItem_Popup);
      // 
      // _debugViewMenuItem
      // 
      this._debugViewMenuItem.Index = 0;
      this._debugViewMenuItem.RadioCheck = true;
      this._debugViewMenuItem.Text = "Debug Level";
      this._debugViewMenuItem.Click += new System.EventHandler(this._debugViewMenuItem_Click);
      // 
      // _infoViewMenuItem
      // 
      this._infoViewMenuItem.Checked = true;
      this._infoViewMenuItem.Index = 1;
      this._infoViewMenuItem.RadioCheck = true;
      this._infoViewMenuItem.Text = "Information Level";
      this._infoViewMenuItem.Click += new System.EventHandler(this._infoViewMenuItem_Click);
      // 
      // _warningViewMenuItem
      // 
      this._warningViewMenuItem.Index = 2;
      this._warningViewMenuItem.RadioCheck = true;
      this._warningViewMenuItem.Text = "Warning Level";
      this._warningViewMenuItem.Click += new System.EventHandler(this._warningViewMenuItem_Click);
      // 
      // _errorViewMenuItem
      // 
      this._errorViewMenuItem.Index = 3;
      this._errorViewMenuItem.RadioCheck = true;
      this._errorViewMenuItem.Text = "Error Level";
      this._errorViewMenuItem.Click += new System.EventHandler(this._errorViewMenuItem_Click);
      // 
      // menuItem3
      // 
      this.menuItem3.Index = 4;
      this.menuItem3.Text = "-";
      // 
      // _viewReportMenuItem
      // 
      this._viewReportMenuItem.Index = 5;
      this._viewReportMenuItem.Text = "View &Report...";
      this._viewReportMenuItem.Click += new System.EventHandler(this._viewReportMenuItem_Click);
      // 
      // menuItem2
      // 
      this.menuItem2.Index = 2;
      this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.helpMenuItem,
            this.menuItem6,
            this._aboutMenuItem});
      this.menuItem2.Text = "&Help";
      // 
      // helpMenuItem
      // 
      this.helpMenuItem.Index = 0;
      this.helpMenuItem.Text = "&Help";
      this.helpMenuItem.Click += new System.EventHandler(this._helpMenuItem_Click);
      // 
      // menuItem6
      // 
      this.menuItem6.Index = 1;
      this.menuItem6.Text = "-";
      // 
      // _aboutMenuItem
      // 
      this._aboutMenuItem.Index = 2;
      this._aboutMenuItem.Text = "&About...";
      this._aboutMenuItem.Click += new System.EventHandler(this._aboutMenuItem_Click);
      // 
      // _statusBar
      // 
      this._statusBar.AllowDrop = true;
      this._statusBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this._statusBar.Location = new System.Drawing.Point(0, 460);
      this._statusBar.Name = "_statusBar";
      this._statusBar.Size = new System.Drawing.Size(632, 22);
      this._statusBar.TabIndex = 3;
      this._statusBar.Text = "Ready.";
      this._statusBar.DragDrop += new System.Windows.Forms.DragEventHandler(this.DragDropSink);
      this._statusBar.DragEnter += new System.Windows.Forms.DragEventHandler(this.DragEnterSink);
      // 
      // _openFileDialog
      // 
      this._openFileDialog.DefaultExt = "trf";
      this._openFileDialog.Filter = "Test Results File (*.trf)|*.trf";
      this._openFileDialog.RestoreDirectory = true;
      this._openFileDialog.Title = "Open Test Results File";
      // 
      // _leftPanel
      // 
      this._leftPanel.Controls.Add(this._treeView);
      this._leftPanel.Controls.Add(this._filterTabControl);
      this._leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
      this._leftPanel.Location = new System.Drawing.Point(0, 0);
      this._leftPanel.Name = "_leftPanel";
      this._leftPanel.Size = new System.Drawing.Size(200, 460);
      this._leftPanel.TabIndex = 4;
      // 
      // _filterTabControl
      // 
      this._filterTabControl.Controls.Add(this._allTabPage);
      this._filterTabControl.Controls.Add(this._failedTabPage);
      this._filterTabControl.Controls.Add(this._passedTabPage);
      this._filterTabControl.Dock = System.Windows.Forms.DockStyle.Top;
      this._filterTabControl.ImageList = this._treeImageList;
      this._filterTabControl.Location = new System.Drawing.Point(0, 0);
      this._filterTabControl.Name = "_filterTabControl";
      this._filterTabControl.SelectedIndex = 0;
      this._filterTabControl.Size = new System.Drawing.Size(200, 24);
      this._filterTabControl.TabIndex = 1;
      this._filterTabControl.SelectedIndexChanged += new System.EventHandler(this._filterTabControl_SelectedIndexChanged);
      // 
      // _allTabPage
      // 
      this._allTabPage.ImageIndex = 4;
      this._allTabPage.Location = new System.Drawing.Point(4, 23);
      this._allTabPage.Name = "_allTabPage";
      this._allTabPage.Size = new System.Drawing.Size(192, 0);
      this._allTabPage.TabIndex = 2;
      this._allTabPage.Text = "All";
      // 
      // _failedTabPage
      // 
      this._failedTabPage.ImageIndex = 2;
      this._failedTabPage.Location = new System.Drawing.Point(4, 23);
      this._failedTabPage.Name = "_failedTabPage";
      this._failedTabPage.Size = new System.Drawing.Size(192, 0);
      this._failedTabPage.TabIndex = 1;
      this._failedTabPage.Text = "Failed";
      // 
      // _passedTabPage
      // 
      this._passedTabPage.ImageIndex = 1;
      this._passedTabPage.Location = new System.Drawing.Point(4, 23);
      this._passedTabPage.Name = "_passedTabPage";
      this._passedTabPage.Size = new System.Drawing.Size(192, 0);
      this._passedTabPage.TabIndex = 0;
      this._passedTabPage.Text = "Passed";
      // 
      // _saveAsFileDialog
      // 
      this._saveAsFileDialog.DefaultExt = "html";
      this._saveAsFileDialog.FileName = "Test Results.html";
      this._saveAsFileDialog.Filter = "Web Page (*.html)|*.html|Excel XML Spreadsheet Files (*.xls)|*.xls|CSV Files (*.c" +
          "sv)|*.csv";
      this._saveAsFileDialog.RestoreDirectory = true;
      this._saveAsFileDialog.Title = "Save Test Results As";
      // 
      // _annotationTextBox
      // 
      this._annotationTextBox.BackColor = System.Drawing.SystemColors.Window;
      this._annotationTextBox.Dock = System.Windows.Forms.DockStyle.Bottom;
      this._annotationTextBox.Location = new System.Drawing.Point(203, 388);
      this._annotationTextBox.Multiline = true;
      this._annotationTextBox.Name = "_annotationTextBox";
      this._annotationTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this._annotationTextBox.Size = new System.Drawing.Size(429, 72);
      this._annotationTextBox.TabIndex = 5;
      this._annotationTextBox.Visible = false;
      this._annotationTextBox.TextChanged += new System.EventHandler(this._annotationTextBox_TextChanged);
      // 
      // _browserControl
      // 
      this._browserControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this._browserControl.Location = new System.Drawing.Point(203, 0);
      this._browserControl.Name = "_browserControl";
      this._browserControl.Size = new System.Drawing.Size(429, 366);
      this._browserControl.TabIndex = 6;
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this._userCommentLabel);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel1.Location = new System.Drawing.Point(203, 366);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(429, 22);
      this.panel1.TabIndex = 7;
      this.panel1.Visible = false;
      // 
      // _userCommentLabel
      // 
      this._userCommentLabel.AutoSize = true;
      this._userCommentLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this._userCommentLabel.Location = new System.Drawing.Point(4, 4);
      this._userCommentLabel.Name = "_userCommentLabel";
      this._userCommentLabel.Size = new System.Drawing.Size(72, 16);
      this._userCommentLabel.TabIndex = 6;
      this._userCommentLabel.Text = "Comments";
      // 
      // _richTextBox
      // 
      this._richTextBox.AllowDrop = true;
      this._richTextBox.BackColor = System.Drawing.Color.Ivory;
      this._richTextBox.ContextMenu = this._textContextMenu;
      this._richTextBox.DetectUrls = false;
      this._richTextBox.Font = new System.Drawing.Font("Arial", 9F);
      this._richTextBox.Location = new System.Drawing.Point(203, 0);
      this._richTextBox.Name = "_richTextBox";
      this._richTextBox.ReadOnly = true;
      this._richTextBox.Size = new System.Drawing.Size(429, 352);
      this._richTextBox.TabIndex = 2;
      this._richTextBox.Text = "";
      this._richTextBox.Visible = false;
      // 
      // _openCertificateDialog
      // 
      this._openCertificateDialog.Filter = "Certificates (*.pfx)|*.pfx|All files (*.*)|*.*";
      // 
      // MainForm
      // 
      this.AllowDrop = true;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(632, 482);
      this.Controls.Add(this._browserControl);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this._richTextBox);
      this.Controls.Add(this._annotationTextBox);
      this.Controls.Add(this._splitter);
      this.Controls.Add(this._leftPanel);
      this.Controls.Add(this._statusBar);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Menu = this._mainMenu;
      this.MinimumSize = new System.Drawing.Size(640, 480);
      this.Name = "MainForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "DORTETIA Test Results Reader";
      this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
      this.Load += new System.EventHandler(this.MainForm_Load);
      this.DragDrop += new System.Windows.Forms.DragEventHandler(this.DragDropSink);
      this.DragEnter += new System.Windows.Forms.DragEventHandler(this.DragEnterSink);
      this._leftPanel.ResumeLayout(false);
      this._filterTabControl.ResumeLayout(false);
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    /// <summary>
    /// The main entry point for the application.  Handle any registration and/or unregistration of target files.
    /// </summary>
    /// <param name="args">The arguments.</param>
    [STAThread]
		private static void Main(string[] args)
		{
      // Determine the file name extension
      string extension = "trf";
      // Main repeats the constructor's extension lookup because registration happens before any
      // form exists.
      if (Branding.BrandingFilePresent)
      {
        extension = Branding.GetExtProperty("ResultsExt");
      }
      // Check to register the application for ".trf" or the branded extension's files
      if (args != null && args.Length == 1 && args[0].ToLower() == "/register")
      {
        // A single /register argument, matched in any letter case, registers the association and
        // exits without showing the window. If further arguments follow /register or /unregister,
        // none of the three branches runs and the program simply ends.
        RegisterFileType("TestResultsFile", "Test Results File", extension,
          "text/xml", "open",
          "\"" + Application.ExecutablePath + "\"" + " \"%1\"");
      }

      // Check to unregister the application for ".trf" or the branded extension's files
      if (args != null && args.Length == 1 && args[0].ToLower() == "/unregister")
      {
        // The /unregister branch also ends the program without opening the window.
        UnregisterFileType("TestResultsFile", extension);
      }

      // If not unregistering or regesitering then assume registering.
      if (
          args == null || args.Length == 0 || 
          (args[0].ToLower() != "/register" && args[0].ToLower() != "/unregister")
      )
      {
        // A user without the rights to write the file type's keys still gets the window.
        try
        {
          // A normal launch registers the association again each time. Access and security errors
          // are swallowed so that users without registry write rights still get the window; other
          // exception types still propagate.
          RegisterFileType("TestResultsFile", "Test Results File", extension,
            "text/xml", "open",
            "\"" + Application.ExecutablePath + "\"" + " \"%1\"");
        }
        catch (UnauthorizedAccessException)
        {
        }
        catch (System.Security.SecurityException)
        {
        }

        // launch the main window of the application.
        Application.Run(new MainForm(args));
      }
		}
    /// <summary>
    /// Removes the mapping of a file extension to a filetype, a MIME type and an application, invoked by verb \ commandline
    /// </summary>
    /// <param name="name">Name of the file type we wish to remove.</param>
    /// <param name="extension">File extension to which file type the mapping is removed.</param>
    private static void UnregisterFileType(string name, string extension)
    {
      // Normalises the extension to the dotted key name that RegisterFileType created; the
      // file-type key named by name is deleted first, then the extension key.
      if (extension[0] != '.')
      {
        extension = "." + extension;
      }
      // Remove the extension under ClassesRoot
      Registry.ClassesRoot.DeleteSubKeyTree(name);
      // Remove the classname under ClassesRoot
      Registry.ClassesRoot.DeleteSubKeyTree(extension);
    }
    /// <summary>
    /// Maps a file extension to a file type, a MIME type and an application, invoked by verb \ commandline
    /// </summary>
    /// <param name="name"></param>
    /// <param name="description"></param>
    /// <param name="extension"></param>
    /// <param name="mimeType"></param>
    /// <param name="verb"></param>
    /// <param name="commandline"></param>
    private static void RegisterFileType(
	    string name,			    // eg. Wavefile
	    string description,		// eg. MicrosoftWaveFile
	    string extension,		    // eg. .wav
	    string mimeType,			// eg. audio/wav
	    string verb,			    // eg. Play
	    string commandline		// either your soundplayer or the system default player with the path to the .wav
	    )
    {
	    // The four required values become key names or the command, so null and empty are
	    // rejected; description and mimeType are optional.
	    if (name == null || name == "")
		    throw new ArgumentException("The parameter must be non-null and non-empty.", "name");
	    if (extension == null || extension == "")
		    throw new ArgumentException("The parameter must be non-null and non-empty.", "extension");
	    if (verb == null || verb == "")
		    throw new ArgumentException("The parameter must be non-null and non-empty.", "verb");
	    if (commandline == null || commandline == "")
		    throw new ArgumentException("The parameter must be non-null and non-empty.", "commandline");

	    // Example: trf becomes .trf, the key under ClassesRoot that the shell reads for that
	    // extension.
	    if (extension[0] != '.')
		    extension = "." + extension;

	    RegistryKey root = Registry.ClassesRoot;
	    RegistryKey extkey = root.CreateSubKey(extension);
	    // The default value of the extension key names the file-type key created below, which is
	    // what ties the extension to the command.
	    extkey.SetValue(null, name);

	    // If MIME type was requested...
	    if (mimeType != null && mimeType != "")
		    extkey.SetValue("Content Type", mimeType);
	    extkey.Close();

	    // Create base key for the file name
	    RegistryKey appkey = root.CreateSubKey(name);

	    // Prepopulate the given argument (if any)
	    if (description != null && description != "")
		    appkey.SetValue(null, description);

	    // Create following three keys
	    RegistryKey shellkey = appkey.CreateSubKey("shell");
	    // Keys are created as name\shell\<verb in lower case>\command; for the verb open this is
	    // TestResultsFile\shell\open\command.
	    RegistryKey verbkey = shellkey.CreateSubKey(verb.ToLower());
    	
	    // The display text keeps only the first letter upper-case, so open and OPEN both give
	    // Open.
	    verbkey.SetValue(null, verb.Substring(0, 1).ToUpper() + verb.Substring(1).ToLower());
	
	    RegistryKey cmdkey = verbkey.CreateSubKey("command");
	    // The command quotes the executable path and %1, which the shell replaces with the opened
	    // file's path; a path with spaces therefore arrives as one argument, which MainForm_Load
	    // opens.
	    cmdkey.SetValue(null, commandline);
	    cmdkey.Close();

	    verbkey.Close();
	    shellkey.Close();

	    appkey.Close();
	    root.Close();
    }

    /// <summary>
    /// Overwrites the opened file with the in-memory document, including its userComment elements;
    /// the handler does nothing when no comment change is pending.
    /// </summary>
    private void _resaveMenuItem_Click(object sender, System.EventArgs e)
    {
      if (_commentsAdded)
      {
        try
        {
          _document.Save(_filename);
          _commentsAdded = false;
        }
        catch
        {
          // After the first failure, the read-only attribute is cleared while the other attributes
          // are kept, and the save is tried once more; for example, ReadOnly|Archive becomes
          // Archive. If both attempts fail, the dirty flag stays set.
          FileAttributes attributes = File.GetAttributes(_filename);
          File.SetAttributes(_filename, attributes & ~(FileAttributes.ReadOnly));
          try
          {
            _document.Save(_filename);
            _commentsAdded = false;
          }
          catch
          {
            MessageBox.Show(this, "Failed to save the file!", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
        }
      }
    }

    /// <summary>
    /// Mirrors the comment box into the XML. The first non-empty text creates a userComment element
    /// under the selected test case, clearing the text removes that element, and any other edit
    /// updates its text.
    /// </summary>
    private void _annotationTextBox_TextChanged(object sender, System.EventArgs e)
    {
      // Assumes a tree node is selected; AfterSelect makes the box visible only for a selected
      // testCase node.
      XmlNode node = _treeView.SelectedNode.Tag as XmlNode;
      // Skipped while AfterSelect fills the box, so that loading an existing comment is not
      // written back as an edit.
      if (!_inAfterSelect)
      {
        if (_currentUserComment == null && _annotationTextBox.Text != "")
        {
          _currentUserComment = _document.CreateElement("userComment");
          node.AppendChild(_currentUserComment);
          _currentUserComment.InnerText = _annotationTextBox.Text;
        }
        else if (_currentUserComment != null && _annotationTextBox.Text == "")
        {
          node.RemoveChild(_currentUserComment);
          _currentUserComment = null;
        }
        else if (_currentUserComment != null)
        {
          _currentUserComment.InnerText = _annotationTextBox.Text;
        }
        // The flag is sticky. Typing a and then deleting it leaves the text equal to the saved
        // empty value, but the flag was already set at the a step and stays true until a save.
        _commentsAdded = _commentsAdded || _savedComment != _annotationTextBox.Text;
      }
    }

    private void _saveAsMenuItem_Click(object sender, System.EventArgs args)
    {
      // The dialog starts in the opened file's folder and proposes its base name without an
      // extension.
      string path = System.IO.Path.GetFullPath(_filename);
      _saveAsFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(path);
      path = System.IO.Path.GetDirectoryName(path);
      _saveAsFileDialog.InitialDirectory = path;
      if (_saveAsFileDialog.ShowDialog(this) == DialogResult.OK)
      {
        IResultsExport exporter = null;
        string filename = _saveAsFileDialog.FileName;
        // Strips a known extension but keeps the dot, so the extension added below matches the
        // chosen filter. For example, Results.csv saved with filter 1 becomes Results. and then
        // Results.html.
        if (filename.EndsWith(".xls") || filename.EndsWith(".csv") || filename.EndsWith(".html"))
        {
          filename = filename.Substring(0, filename.LastIndexOf(".") + 1);
        }
        // FilterIndex is one-based: 1 is HTML, 2 is the Excel XML format, and any other value
        // falls back to CSV. Each exporter gets _useLevels, so its level handling matches the
        // on-screen view.
        if (_saveAsFileDialog.FilterIndex == 1)
        {
          filename += "html";
          exporter = new XHTMLExport(_useLevels);
        }
        else if (_saveAsFileDialog.FilterIndex == 2)
        {
          filename += "xls";
          exporter = new Excel2002Export(_useLevels);
        }
        else
        {
          filename += "csv";
          exporter = new CSVExport(_useLevels);
        }
        try
        {
          // Only ResultsExportException is reported to the user; any other exception from the
          // import or the save propagates out of the handler.
          exporter.ImportTestResultsXml(_document);
          exporter.Save(filename);
        }
        catch (ResultsExportException ree)
        {
          MessageBox.Show(this, ree.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }
      }
    }

    private void _quickPrintMenuItem_Click(object sender, System.EventArgs e)
    {
      // Renders the whole document to the shared preview file, overwriting the previous copy, and
      // hands that file to the shell to print.
      IResultsExport exporter = new XHTMLExport(_useLevels);
      exporter.ImportTestResultsXml(_document);
      exporter.Save(_previewFilename);
      Shell.Print(_previewFilename);
    }

    private void _viewReportMenuItem_Click(object sender, System.EventArgs e)
    {
      // Same rendering as Quick Print, but the shell opens the page in a normal window with the
      // startup folder as its working directory.
      IResultsExport exporter = new XHTMLExport(_useLevels);
      exporter.ImportTestResultsXml(_document);
      exporter.Save(_previewFilename);
      Shell.Open(_previewFilename, null, Application.StartupPath, Shell.ShowWindowCommands.SW_SHOWNORMAL);
    }

    private void _aboutMenuItem_Click(object sender, System.EventArgs e)
    {
      AboutDialog dlg = new AboutDialog();
      dlg.ShowDialog(this);
    }

    /// <summary>
    /// Runs before every load attempt, so the title shows the requested path even if the load then
    /// fails; it also resets the default status to Ready.
    /// </summary>
    private void UpdateUIBeforeOpen(string filename)
    {
      Text = "Test Results Reader - " + filename;
      _defaultBarText = "Ready.";
      // OnIdle replaces this message with Ready. the next time the application goes idle, so it is
      // seen mainly while loading blocks the UI thread.
      SetStatusBarText("Loading the test results....Please wait...");
    }

    private void HandleOpenFailure(string failureReason)
    {
      // The exception message from the reader or the XML loader goes inside the parentheses.
      string msg = string.Format("The file is not a valid test results file or is an old version that is no longer supported ({0})!", failureReason);
      MessageBox.Show(
        this,
        msg,
        Text,
        MessageBoxButtons.OK,
        MessageBoxIcon.Error);
    }

    /// <summary>
    /// Publishes a loaded file as the current one and rebuilds the tree, which also selects and
    /// draws the first run.
    /// </summary>
    private void HandleOpenSuccess(string path, XmlDocument document, SecureLogsReader reader)
    {
      SetStatusBarText();
      _filename = path;
      _document = document;
      _reader = reader;
      // The attribute is inverted: ignoreLevels="false" or "0" turns levels on, "true" or "1"
      // turns them off, and a missing attribute leaves them off. XmlConvert.ToBoolean throws on
      // other spellings, such as True.
      XmlAttribute attrib = _document.DocumentElement.Attributes.GetNamedItem("ignoreLevels") as XmlAttribute;
      _useLevels = false;
      if (attrib != null)
      {
        _useLevels = !XmlConvert.ToBoolean(attrib.Value);
      }
      FillTree();
    }
    /// <summary>
    /// Returns a temp folder under the startup directory, creating it when needed; if it cannot be
    /// created, the user's system temp path is used instead.
    /// </summary>
    private string GetTempDirectory()
    {
      string tempPath = Path.Combine(Application.StartupPath, "temp");
      if (!Directory.Exists(tempPath))
      {
        try
        {
          Directory.CreateDirectory(tempPath);
        }
        catch
        {
          tempPath = Path.GetTempPath();
        }
      }
      return tempPath;
    }

    /// <summary>
    /// Loads a results file and makes it current. The previous document and file name are cleared
    /// first, so during the load and after a failure the form behaves as if no file is open.
    /// </summary>
    private void LoadFile(string path)
    {
      XmlDocument document = null;
      SecureLogsReader reader = null;
      string tempPath = GetTempDirectory();

      _document = null;
      _filename = "";
      UpdateUIBeforeOpen(path);
      try
      {
        // The reader gets the temp folder as its working directory and exposes the main XML
        // through MainXmlReader, which the XmlDocument parses here.
        reader = new SecureLogsReader(path, tempPath);
        document = new XmlDocument();
        document.Load(reader.MainXmlReader);
      }
      catch (Exception ex)
      {
        // Any exception from reading or parsing is reported as an invalid or unsupported file.
        HandleOpenFailure(ex.Message);
      }
      if (document != null)
      {
        HandleOpenSuccess(path, document, reader);
      }
    }
    private void _openMenuItem_Click(object sender, System.EventArgs e)
    {
      if (_openFileDialog.ShowDialog(this) == DialogResult.OK)
      {
        LoadFile(_openFileDialog.FileName);
      }
    }

    private void HandleFileNotOpen()
    {
      string msg = "Cannot view secuirty details when no file is open.";
      MessageBox.Show(
        this,
        msg,
        Text,
        MessageBoxButtons.OK,
        MessageBoxIcon.Error);
    }

    private void HandleCertificateLoadFailure(string reason)
    {
      string msg = string.Format("Failed to load the certificate file: {0}", reason);
      MessageBox.Show(
        this,
        msg,
        Text,
        MessageBoxButtons.OK,
        MessageBoxIcon.Error);
    }

    /// <summary>
    /// Asks for a certificate file and then its password, and imports the certificate with
    /// SecureUtils. If a file is open, it is then reloaded so that a new reader is created after
    /// the import.
    /// </summary>
    private void LoadCertificateFile()
    {
      TestResultsReader.Dialogs.CertificatePasswordDialog pwDialog = null;
      if (_openCertificateDialog.ShowDialog(this) == DialogResult.OK)
      {
        pwDialog = new TestResultsReader.Dialogs.CertificatePasswordDialog();
        // Cancelling either dialog ends the method without importing anything.
        if (pwDialog.ShowDialog() == DialogResult.OK)
        {
          try
          {
            SecureUtils.ImportReaderCertificate(_openCertificateDialog.FileName, pwDialog.Password);
            // The reload goes through LoadFile, which replaces the in-memory document with a fresh
            // parse of the file on disk.
            if (!string.IsNullOrEmpty(_filename))
            {
              LoadFile(_filename);
            }
          }
          catch (Exception ex)
          {
            // Any exception from the import or the reload is shown with its message.
            HandleCertificateLoadFailure(ex.Message);
          }
        }
      }
    }

    private void HandleCertificateError()
    {
      string msg =
        "Security details dialog cannot be shown. The certificate has not been imported or it is invalid. " +
        "Do you want to (re)load the certificate now?";
      // Offers to import a certificate now; Yes runs the same steps as the Import Certificate menu
      // item.
      DialogResult result = MessageBox.Show(
        this,
        msg,
        Text,
        MessageBoxButtons.YesNo,
        MessageBoxIcon.Question);
      if (result == DialogResult.Yes)
      {
        LoadCertificateFile();
      }
    }

    private void HandleUnsupportedReaderState(string reason)
    {
      string msg = "Security details dialog cannot be shown. " + reason;
      MessageBox.Show(
        this,
        msg,
        Text,
        MessageBoxButtons.OK,
        MessageBoxIcon.Error);
    }
    private void HandleInvalidReaderState()
    {
      // Explains why the details dialog cannot be created; only the CertificateError state offers
      // a way forward, by importing a certificate.
      SecureLogsReaderState state = _reader.SecureLogsState;
      switch (state)
      {
        case SecureLogsReaderState.NotPresent:
          HandleUnsupportedReaderState("Secure logs part not present.");
          break;
        case SecureLogsReaderState.DataError:
          HandleUnsupportedReaderState("Cannot parse secure logs part of the " +
                                       "test results file.");
          break;
        case SecureLogsReaderState.CertificateError:
          HandleCertificateError();
          break;

        default:
          HandleUnsupportedReaderState("Unsupported reader state.");
          break;
      }
    }

    private void _addCertificateMenuItem_Click(object sender, System.EventArgs e)
    {
      LoadCertificateFile();
    }

    /// <summary>
    /// Requires an open document and a reader state that SecurityDetailsDialog accepts; otherwise
    /// the reader state is explained to the user.
    /// </summary>
    private void _showSecureLogsMenuItem_Click(object sender, System.EventArgs e)
    {
      if (_document == null)
      {
        HandleFileNotOpen();
        return;
      }
      if (TestResultsReader.Dialogs.SecurityDetailsDialog.CanCreateDialogFor(_reader))
      {
        TestResultsReader.Dialogs.SecurityDetailsDialog dialog = 
          new TestResultsReader.Dialogs.SecurityDetailsDialog(_reader);
        // Show is modeless, so each click opens another details window next to the main form.
        dialog.Show();
      }
      else
      {
        HandleInvalidReaderState();
      }
    }

    /// <summary>
    /// Switching tabs rebuilds the whole tree with the new filter and selects the first run again.
    /// </summary>
    private void _filterTabControl_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      FillTree();
    }

    private void _treeView_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
    {
    }

    /// <summary>
    /// Refreshes the page and the comment box for the new selection; the flag set here stops
    /// TextChanged from editing the XML while the box is being filled.
    /// </summary>
    private void _treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
    {
      _inAfterSelect = true;
      FillView();
      if (_treeView.SelectedNode != null)
      {
        XmlNode node = _treeView.SelectedNode.Tag as XmlNode;
        // Only testCase elements carry user comments, so only they show the comment label and box.
        if (node != null && node.Name == "testCase")
        {
          panel1.Visible = true;
          _annotationTextBox.Visible = true;
          // Takes the first userComment child; later edits change or remove that element.
          XmlNode comment = node.SelectSingleNode("userComment");
          if (comment != null)
          {
            _annotationTextBox.Text = comment.InnerText;
            _currentUserComment = comment;
          }
          else
          {
            _annotationTextBox.Text = "";
            _currentUserComment = null;
          }
        }
        else
        {
          panel1.Visible = false;
          _annotationTextBox.Visible = false;
          _annotationTextBox.Text = "";
          _currentUserComment = null;
        }
      }
      else
      {
        panel1.Visible = false;
        _annotationTextBox.Visible = false;
        _annotationTextBox.Text = "";
        _currentUserComment = null;
      }
      // The loaded text becomes the baseline that TextChanged compares against to decide whether
      // the comments changed.
      _savedComment = _annotationTextBox.Text;
      _inAfterSelect = false;
    }

    private void _textContextMenu_Popup(object sender, System.EventArgs e)
    {
      // Copy needs a selection. Select All is disabled when everything is already selected, which
      // includes an empty box, where both lengths are 0.
      if (_richTextBox.SelectionLength > 0)
      {
        _copyMenuItem.Enabled = true;
      }
      else
      {
        _copyMenuItem.Enabled = false;
      }
      if (_richTextBox.SelectionLength == _richTextBox.TextLength)
      {
        _selectMenuItem.Enabled = false;
      }
      else
      {
        _selectMenuItem.Enabled = true;
      }
    }

    private void _copyMenuItem_Click(object sender, System.EventArgs e)
    {
      _richTextBox.Copy();
    }

    private void _selectMenuItem_Click(object sender, System.EventArgs e)
    {
      _richTextBox.SelectAll();
    }

    /// <summary>
    /// Sets the radio checks to match the current filter each time the menu opens, so the click
    /// handlers can recognise the level that is already checked and skip it.
    /// </summary>
    private void _viewMenuItem_Popup(object sender, System.EventArgs e)
    {
      _debugViewMenuItem.Checked = false;
      _infoViewMenuItem.Checked = false;
      _warningViewMenuItem.Checked = false;
      _errorViewMenuItem.Checked = false;
      switch (_config.Filter)
      {
        case ViewFilter.Debug:
          _debugViewMenuItem.Checked = true;
          break;
        case ViewFilter.Information:
          _infoViewMenuItem.Checked = true;
          break;
        case ViewFilter.Warning:
          _warningViewMenuItem.Checked = true;
          break;
        case ViewFilter.Error:
          _errorViewMenuItem.Checked = true;
          break;
      }
    }

    private void _debugViewMenuItem_Click(object sender, System.EventArgs e)
    {
      // Only a change of level redraws the page; IncludeLogLine reads the new filter while the
      // case log is rebuilt.
      if (_debugViewMenuItem.Checked == false)
      {
        _config.Filter = ViewFilter.Debug;
        FillView();
      }
    }

    private void _infoViewMenuItem_Click(object sender, System.EventArgs e)
    {
      if (_infoViewMenuItem.Checked == false)
      {
        _config.Filter = ViewFilter.Information;
        FillView();
      }
    }

    private void _warningViewMenuItem_Click(object sender, System.EventArgs e)
    {
      if (_warningViewMenuItem.Checked == false)
      {
        _config.Filter = ViewFilter.Warning;
        FillView();
      }
    }

    private void _errorViewMenuItem_Click(object sender, System.EventArgs e)
    {
      if (_errorViewMenuItem.Checked == false)
      {
        _config.Filter = ViewFilter.Error;
        FillView();
      }
    }

    private void _helpMenuItem_Click(object sender, System.EventArgs e)
    {
      // The help file must sit beside the executable and is opened through Shell.Open.
      string helpfile = Path.Combine(Application.StartupPath, "TestResultReader.chm");
      if (!File.Exists(helpfile))
      {
        MessageBox.Show("Help cannot be found.");
        return;
      }
      Shell.Open(helpfile);
    }

    private void _exitFileMenuItem_Click(object sender, System.EventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// Renders the selected node according to its XML element name: testRun gets the run summary,
    /// testCase the case log, and SummaryTable its stored markup. Any other element name leaves the
    /// page unchanged.
    /// </summary>
    private void FillView()
    {
      XmlNode node;
      if (_document != null && _treeView.SelectedNode != null)
      {
        _richTextBox.Clear();
        node = _treeView.SelectedNode.Tag as XmlNode;
        if (node.Name == "testRun")
        {
          FillRunView(node);
        }
        else if (node.Name == "testCase")
        {
          FillCaseView(node, true);
        }
        else if (node.Name == "SummaryTable")
        {
          BuildSummaryTableMcvtV3(node);
        }
      }
    }

    /// <summary>
    /// Parses the test run results and builds an HTML table of classified results
    /// </summary>
    /// <param name="node">run node</param>
    private void FillRunView(XmlNode node)
    {
      // Builds one HTML page: a header with the stamp, device and optional build; per-result
      // counts with optional level breakdowns; the running time; an optional profile id; the
      // device profile HTML; and, when method results exist, a summary table.
      string html = "";
      bool hasSummaryTable = false;
      // The run element must have stamp and device attributes; if either is missing, the code that
      // reads it throws.
      XmlAttribute attrib = node.Attributes.GetNamedItem("stamp") as XmlAttribute;
      DateTime dt = DateTime.Parse(attrib.InnerText);
      // Format f gives the full date with a short time in the current culture.
      string stamp = dt.ToString("f");
      attrib = node.Attributes.GetNamedItem("device") as XmlAttribute;
      string device = attrib.InnerText;
      IDeviceProfileParser deviceProfileParser = new DeviceProfileParserFactory.DefaultDeviceProfileParser();
      html = "<table>";
      html += "<tr style=\"font-size: 16pt\"><td style=\"font-weight: bold\">Run&nbsp;On:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + stamp.Replace(" ", "&nbsp;") + "</td></tr>";
      // Spaces become &nbsp; so the value stays on one line, and each hyphen is written as &#x5f;,
      // which the browser shows as an underscore: ABC-1 displays as ABC_1.
      html += "<tr style=\"font-size: 16pt\"><td style=\"font-weight: bold\">Device:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + device.Replace(" ", "&nbsp;").Replace("-", "&#x5f;") + "</td></tr>";
      XmlNode signatureNode = _document.DocumentElement.SelectSingleNode("signature");
      string cttBuildStr = null;
      attrib = node.Attributes.GetNamedItem("cttBuild") as XmlAttribute;
      if(attrib != null)
        cttBuildStr = attrib.InnerText;
      // The build row is added only when the build attribute exists and is not empty.
      if (cttBuildStr != null && !cttBuildStr.Equals(""))
      {
        html += "<tr style=\"font-size: 16pt\"><td style=\"font-weight: bold\">CTT Build:</td>";
        html += "<td style=\"color: black\">&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + cttBuildStr + "&nbsp;</td>";
      }
      html += "</table><hr /><blockquote>";
      // Both ends start at the run stamp; end then moves to each stamped test case in document
      // order, so the running time spans from the run stamp to the last stamped case.
      DateTime start = dt;
      DateTime end = dt;
      int noResultCount = 0;
      int passedCount = 0;
      int failedCount = 0;
      int warningCount = 0;
      int notApplicableCount = 0;
      int testCaseCount = 0;
      int baselinePassedCount = 0;
      int baselineFailedCount = 0;
      int baselineWarningCount = 0;
      int baselineNotApplicableCount = 0;
      int recommendedPassedCount = 0;
      int recommendedFailedCount = 0;
      int recommendedWarningCount = 0;
      int recommendedNotApplicableCount = 0;
      int optionalPassedCount = 0;
      int optionalFailedCount = 0;
      int optionalWarningCount = 0;
      int optionalNotApplicableCount = 0;
      // Becomes true at the first test case with a level attribute and stays true; a case without
      // the attribute keeps an empty level and so falls into none of the three level buckets.
      bool usesLevels = false;
      Dictionary<string, List<MethodResult>> devCapTestResults = new Dictionary<string, List<MethodResult>>();
      string wcsProfileId = null;

      foreach (XmlNode tcNode in node.ChildNodes)
      {
        if (tcNode.Name == "testCase")
        {
          attrib = tcNode.Attributes.GetNamedItem("stamp") as XmlAttribute;
          if (attrib != null)
          {
            end = DateTime.Parse(attrib.InnerText);
          }
          string level = "";
          attrib = tcNode.Attributes.GetNamedItem("level") as XmlAttribute;
          if (attrib != null)
          {
            usesLevels = true;
            // Lowercased so that Mandatory and mandatory both count as baseline; should maps to
            // recommended, optional to optional, and any other level counts only in the overall
            // totals.
            level = attrib.Value.ToLower();
          }
          // A case with no result element counts as a script failure, and that row is shown only
          // when the count is above zero.
          MainForm.TestResult result = DeterminePassedFailedException(tcNode);
          switch (result)
          {
            case MainForm.TestResult.None:
              noResultCount++;
              break;

            case MainForm.TestResult.Passed:
              passedCount++;
              if (usesLevels)
              {
                if (level == "mandatory")
                {
                  baselinePassedCount++;
                }
                else if (level == "should")
                {
                  recommendedPassedCount++;
                }
                else if (level == "optional")
                {
                  optionalPassedCount++;
                }
              }
              break;

            case MainForm.TestResult.NA:
              notApplicableCount++;
              if (usesLevels)
              {
                if (level == "mandatory")
                {
                  baselineNotApplicableCount++;
                }
                else if (level == "should")
                {
                  recommendedNotApplicableCount++;
                }
                else if (level == "optional")
                {
                  optionalNotApplicableCount++;
                }
              }
              break;

            case MainForm.TestResult.Warning:
              warningCount++;
              if (usesLevels)
              {
                if (level == "mandatory")
                {
                  baselineWarningCount++;
                }
                else if (level == "should")
                {
                  recommendedWarningCount++;
                }
                else if (level == "optional")
                {
                  optionalWarningCount++;
                }
              }
              break;

            case MainForm.TestResult.Failed:
              failedCount++;
              if (usesLevels)
              {
                if (level == "mandatory")
                {
                  baselineFailedCount++;
                }
                else if (level == "should")
                {
                  recommendedFailedCount++;
                }
                else if (level == "optional")
                {
                  optionalFailedCount++;
                }
              }
              break;
          }

          // Every testCase element counts toward Total, including those with no result.
          testCaseCount++;
          foreach (XmlNode methodResultsNode in tcNode.ChildNodes)
          {
            // Each child with the tag named by MethodResult.METHOD_RESULTS_TAG_NAME turns on the
            // summary table and merges its data into devCapTestResults, which collects data from
            // all cases of this run.
            if (methodResultsNode.Name == MethodResult.METHOD_RESULTS_TAG_NAME)
            {
              hasSummaryTable = true;
              MethodResult.ParseMethodResultsNode(devCapTestResults, methodResultsNode);
            }
          }
        }
        else if(DeviceProfileParserFactory.SupportedDeviceProfiles.Contains(tcNode.Name))
        {
          // A supported device profile element replaces the default parser; if there are several,
          // the last one in document order is used.
          deviceProfileParser = DeviceProfileParserFactory.CreateDeviceProfileParser(tcNode);
        }
        else if (tcNode.Name == "WcsProfileId")
        {
          // If several such elements exist, the last one wins.
          wcsProfileId = tcNode.InnerText;
        }
      }
      html += "<table>";
      if (noResultCount > 0)
      {
        html += "<tr style=\"color: blue; font-weight: bold; font-style: italic\"><td>Script Failures:</td><td>" + noResultCount + "</td></tr>";
      }
      html += "<tr style=\"color: red; font-weight: bold; font-style: italic\"><td>Failures:</td><td>" + failedCount + "</td></tr>";
      // The level rows need both a level in the data and levels enabled by the file's ignoreLevels
      // attribute.
      if (usesLevels && _useLevels)
      {
        html += "<tr style=\"color: darkred\"><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Baseline:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + baselineFailedCount + "</td></tr>";
        html += "<tr style=\"color: darkred\"><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Recommended:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + recommendedFailedCount + "</td></tr>";
        html += "<tr style=\"color: darkred\"><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Optional:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + optionalFailedCount + "</td></tr>";
      }
      html += "<tr style=\"color: green; font-weight: bold; font-style: italic\"><td>Passed:</td><td>" + passedCount + "</td></tr>";
      if (usesLevels && _useLevels)
      {
        html += "<tr style=\"color: darkgreen\"><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Baseline:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + baselinePassedCount + "</td></tr>";
        html += "<tr style=\"color: darkgreen\"><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Recommended:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + recommendedPassedCount + "</td></tr>";
        html += "<tr style=\"color: darkgreen\"><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Optional:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + optionalPassedCount + "</td></tr>";
      }
      html += "<tr style=\"color: blue; font-weight: bold; font-style: italic\"><td>Warning:</td><td>" + warningCount + "</td></tr>";
      if (usesLevels && _useLevels)
      {
        html += "<tr style=\"color: darkblue\"><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Baseline:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + baselineWarningCount + "</td></tr>";
        html += "<tr style=\"color: darkblue\"><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Recommended:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + recommendedWarningCount + "</td></tr>";
        html += "<tr style=\"color: darkblue\"><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Optional:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + optionalWarningCount + "</td></tr>";
      }
      html += "<tr style=\"color: black; font-weight: bold; font-style: italic\"><td>Not applicable:</td><td>" + notApplicableCount + "</td></tr>";
      if (usesLevels && _useLevels)
      {
        html += "<tr style=\"color: black\"><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Baseline:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + baselineNotApplicableCount + "</td></tr>";
        html += "<tr style=\"color: black\"><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Recommended:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + recommendedNotApplicableCount + "</td></tr>";
        html += "<tr style=\"color: black\"><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;Optional:</td><td>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;" + optionalNotApplicableCount + "</td></tr>";
      }
      html += "<tr style=\"color: black; font-weight: bold; font-style: italic\"><td>Total:</td><td>" + testCaseCount + "</td></tr>";
      html += "</table>";
      html += "</blockquote>";
      // Example: a run stamp of 10:00 and a last case stamp of 12:05 give 2:5, because minutes are
      // not zero-padded; Math.Abs prints a negative span without its sign.
      TimeSpan span = end - start;
      html += "<hr/><div style=\"font-size: 12pt; font-style: italic; font-weight: bold\">Total Running Time (hours:minutes):&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;"
        + Math.Abs((int)span.TotalHours) + ":" + Math.Abs(span.Minutes) + "</div>";
      if (!string.IsNullOrWhiteSpace(wcsProfileId))
      {
        html += "<br/><br/><hr/><div style=\"font-size: 12pt;\"><span style=\"font-weight: bold\">WCS Profile ID:</span> " + wcsProfileId + "</div>";
      }

      // The device profile HTML is added even when only the default parser exists; its device
      // class also decides the columns of the summary table.
      html += deviceProfileParser.GetDeviceProfileHTML();
      string deviceClass = deviceProfileParser.GetDeviceClass();
      string summaryTable = MethodResult.BuildSummaryTableHead(deviceClass);
      // The table head is always built, but it is closed and added to the page only when at least
      // one method results element was found.
      if (hasSummaryTable)
      {
        summaryTable = MethodResult.AddRowToSummaryTable(summaryTable, devCapTestResults, deviceClass);
        summaryTable += "</table>";
        html += "<BR>";
        html += summaryTable;
      }
      DisplayHtml(html);
    }

    /// <summary>
    /// Writes a two-row header for the DMS layout: seven columns span both rows, and Scan spans the
    /// four PS columns of the second row.
    /// </summary>
    private void CreateSummaryTableForDMS(ref System.Text.StringBuilder SummaryTable)
    {
        SummaryTable.Append("<tr>");
        SummaryTable.Append("<td rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Group<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Profile Name<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Http<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Trans<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Stall<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Range<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Time<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td colspan=4 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Scan<o:p></o:p></span></p>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'><o:p>&nbsp;</o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("</tr>");
        SummaryTable.Append("<tr style='mso-yfti-irow:1;mso-yfti-lastrow:yes;height:9.1pt'>");
        SummaryTable.Append("<td valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>FF - PS<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td valign=top'>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>SF - PS<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>FB -PS<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>SB - PS<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("</tr>");
    }

    /// <summary>
    /// Writes a two-row header for the DMR layout; the first-row column spans 3, 4, 3, 3, 3 and 2
    /// add up to the 18 cells of the second row, so the two rows line up.
    /// </summary>
    private void CreateSummaryTableForDMR(ref System.Text.StringBuilder SummaryTable)
    {
        SummaryTable.Append("<tr>");
        SummaryTable.Append("<td width=5% rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Group<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");

        SummaryTable.Append("<td width=5% rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal><span style='font-size:11.0pt'>Profile<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");

        SummaryTable.Append("<td width=4% rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Play<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");

        SummaryTable.Append("<td width=4% rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Stop<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=14% colspan=3 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Pause<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=18% colspan=4 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Seek<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");

        SummaryTable.Append("<td width=13% colspan=3 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>FF<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=12% colspan=3 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>SF<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=13% colspan=3 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>FB<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=8% colspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>SB<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("</tr>");

        SummaryTable.Append("<tr>");
        SummaryTable.Append("<td width=4% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Stall<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=5% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Range<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=4% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Time<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=4% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Byte<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=4% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Time<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=4% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Ctrl Byte<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=4% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><spanstyle='font-size:11.0pt'>Ctrl Time<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=5% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Range<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=4% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Time<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=3% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>PS<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=5% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Range<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=4% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Stall <o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=3% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>PS<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=5% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><spanstyle='font-size:11.0pt'>Range<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=4% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Time<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=3% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>PS<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=5% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>Range<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=3% valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'>PS<o:p></o:p></span></p>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span style='font-size:11.0pt'><o:p>&nbsp;</o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("</tr>");
    }

    /// <summary>
    /// Writes a three-row header whose first row spans Pause/Release over 3 columns, Seek over 2
    /// and Scan over 11; in the full layout, Scan's 11 equals the FF, SF, FB and SB spans of
    /// 3+3+3+2. With isPu, the Byte, Time and Stall sub-columns are left out, and FF, SF and FB
    /// shrink to a single PS column each.
    /// </summary>
    private void CreateSummaryTableHeader(ref System.Text.StringBuilder SummaryTable, bool isPu)
    {
        // Start to add Head for Header.
        SummaryTable.Append("<tr>");
        SummaryTable.Append("<td width=53 rowspan=3 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Group<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");

        SummaryTable.Append("<td width=54 rowspan=3 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Profile<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");

        SummaryTable.Append("<td width=39 rowspan=3 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Play<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");

        SummaryTable.Append("<td width=42 rowspan=3 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Stop<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=136 colspan=3 valign=top>");
        SummaryTable.Append("<p class=MsoNormal><span style='font-size:11.0pt'>Pause/Release<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=106 colspan=2 valign=top >");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Seek<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=469 colspan=11 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Scan<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append(" </tr>");

        SummaryTable.Append("<tr style='mso-yfti-irow:1;height:6.75pt'>");
        SummaryTable.Append("<td width=39 rowspan=2 valign=top >");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Stall<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=52 rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Range<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=44 rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Time<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=58 rowspan=2 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Range<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("<td width=48 rowspan=2 valign=to>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Time<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        // With isPu these spans drop to 1, because only the PS cell is written under them in the
        // third row.
        if (!isPu)
        {
            SummaryTable.Append("<td width=150 colspan=3 valign=to>");
        }
        else
        {
            SummaryTable.Append("<td width=150 colspan=1 valign=to>");
        }
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>FF<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        if (!isPu)
        {
            SummaryTable.Append("<td width=114 colspan=3 valign=top>");
        }
        else
        {
            SummaryTable.Append("<td width=114 colspan=1 valign=top>");
        }
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>SF<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        if (!isPu)
        {
            SummaryTable.Append("<td width=120 colspan=3 valign=top >");
        }
        else
        {
            SummaryTable.Append("<td width=120 colspan=1 valign=top >");
        }
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>FB<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");

        // Both branches write the same SB cell; only the Byte cell below it depends on isPu.
        if (!isPu)
        {
            SummaryTable.Append("<td width=85 colspan=2 valign=top>");
        }
        else
        {
            SummaryTable.Append("<td width=85 colspan=2 valign=top>");
        }
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>SB<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("</tr>");

        SummaryTable.Append("<tr>");
        if (!isPu)
        {
            SummaryTable.Append("<td width=67 valign=top>");
            SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Byte<o:p></o:p></span></p>");
            SummaryTable.Append("</td>");
            SummaryTable.Append("<td width=53 valign=top>");
            SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Time<o:p></o:p></span></p>");
            SummaryTable.Append("</td>");
        }
        SummaryTable.Append("<td width=30 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>PS<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        if (!isPu)
        {
            SummaryTable.Append("<td width=42 valign=top>");
            SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Byte<o:p></o:p></span></p>");
            SummaryTable.Append("</td>");
            SummaryTable.Append("<td width=41 valign=top>");
            SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Stall<o:p></o:p></span></p>");
            SummaryTable.Append("</td>");
        }
        SummaryTable.Append("<td width=30 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>PS<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        if (!isPu)
        {
            SummaryTable.Append("<td width=42 valign=top>");
            SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Byte<o:p></o:p></span></p>");
            SummaryTable.Append("</td>");
            SummaryTable.Append("<td width=48 valign=top>");
            SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Time<o:p></o:p></span></p>");
            SummaryTable.Append("</td>");
        }
        SummaryTable.Append("<td width=30 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>PS<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        if (!isPu)
        {
            SummaryTable.Append("<td width=42 valign=top>");
            SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Byte<o:p></o:p></span></p>");
            SummaryTable.Append("</td>");
        }
        SummaryTable.Append("<td width=42 valign=top>");
        SummaryTable.Append("<p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>PS<o:p></o:p></span></p>");
        SummaryTable.Append("</td>");
        SummaryTable.Append("</tr>");
    }

    /// <summary>
    /// Decides which log lines become body rows. Empty lines, lines containing -- and lines
    /// containing Group, Stall, Fast or PlaySpeed are dropped, because the CreateSummaryTable
    /// methods write the headings. Matching is case-sensitive and can hit anywhere in the line, so
    /// a data row containing one of these words is dropped as well.
    /// </summary>
    private bool IgnoreLog(string replacedString)
    {

        if (string.IsNullOrEmpty(replacedString))
        {
            return true;
        }
        if (replacedString.Contains("--"))
        {
            return true;
        }
        if (replacedString.Contains("Group"))
        {
            return true;
        }
        if (replacedString.Contains("Stall"))
        {
            return true;
        }
        if (replacedString.Contains("Fast"))
        {
            return true;
        }
        if (replacedString.Contains("PlaySpeed"))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The SummaryTable element's text is used as the page markup exactly as it stands.
    /// </summary>
    private void BuildSummaryTableMcvtV3(XmlNode summaryTableNode)
    {
        DisplayHtml(summaryTableNode.InnerText);
    }

    /// <summary>
    /// Renders a test case named Summary Table as HTML tables. Each child element's first comment
    /// child produces one table, and the header is chosen from the first comment's content.
    /// </summary>
    private void FillCaseViewSummary(XmlNode tcNode, Boolean first)
    {
        System.Text.StringBuilder parseData = new System.Text.StringBuilder();
        // Shared by all comments of the case, so only the first table gets a header; later tables
        // contain body rows only.
        bool addTableHeader = false;
        if (tcNode != null)
        {
            var subNodes = tcNode.ChildNodes.GetEnumerator();
            while (subNodes.MoveNext())
            {
                XmlNode node = (XmlNode)subNodes.Current;
                string strLog = null;
                // find the "comment" node from its subnodes.
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.Name == "comment")
                    {
                        strLog = child.InnerText;
                        break;
                    }
                }
                // Build a <table> html element to be returned by this method.
                if (strLog != null)
                {
                    // Splitting on both CRLF and LF gives the same lines for either line ending.
                    string[] sLogArray = strLog.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

                    parseData.Append("<table border='1'>");

                    // Header choice: text containing Tran uses the DMS header, and Ctrl-Byte uses
                    // the DMR header. Otherwise, a PlaySpeed line with fewer than 15 columns
                    // selects the reduced isPu header, and anything else gets the full header; for
                    // example, PlaySpeed|a|b has 3 columns and selects isPu.
                    if (strLog.Contains("Tran"))
                    {
                        if (!addTableHeader)
                        {
                            CreateSummaryTableForDMS(ref parseData);
                            addTableHeader = true;
                        }
                    }
                    else if (strLog.Contains("Ctrl-Byte"))
                    {
                        if (!addTableHeader)
                        {
                            CreateSummaryTableForDMR(ref parseData);
                            addTableHeader = true;
                        }
                    }
                    else
                    {
                        foreach (string logLine in sLogArray)
                        {
                            if (logLine.Contains("PlaySpeed"))
                            {
                                // Each | becomes " ," before the split on commas, so a|b gives the
                                // columns "a " and "b"; commas already in the text also split
                                // columns.
                                string replacedString = logLine.Replace("|", " ,");

                                String[] columns = replacedString.Split(',');

                                if (columns.Length < 15)
                                {
                                    if (!addTableHeader)
                                    {
                                        CreateSummaryTableHeader(ref parseData, true);
                                        addTableHeader = true;
                                    }
                                }
                            }
                        }
                        if (!addTableHeader)
                        {
                            CreateSummaryTableHeader(ref parseData, false);
                            addTableHeader = true;
                        }
                    }

                    // dispaly the result of the log <test case>
                    for (int i = 0; i < sLogArray.Length - 1; i++)
                    {
                        // The loop stops before the last element; a log ending in a newline leaves
                        // an empty final element there, and a last line without a newline is
                        // skipped as well.
                        string scol = sLogArray[i].Replace("|", " ,");
                        // ignore unwanted lines
                        if (!IgnoreLog(scol))
                        {
                            string[] cells = scol.Split(',');

                            parseData.Append("<tr align='left' valign='top'>");
                            foreach (string cell in cells)
                            {
                                const string alignTableProperty = "align='left' valign='top'";

                                parseData.Append("<td " + alignTableProperty + ">");
                                // A cell starting with three spaces is treated as blank and shown
                                // as a non-breaking space.
                                if (cell.StartsWith("   "))
                                {
                                    parseData.Append("&nbsp");
                                }
                                else
                                {
                                    // The colour rules apply in order and the last match wins:
                                    // BLUE by default, darkblue for an exact NA, red for text
                                    // containing F followed by two spaces, and green for P
                                    // followed by two spaces. A cell holding both the F and P
                                    // markers therefore ends up green.
                                    string htmlFormat = "BLUE";
                                    if (cell.Trim().Equals("NA"))
                                    {
                                        htmlFormat = "darkblue";
                                    }
                                    if (cell.Contains("F  "))
                                    {
                                        htmlFormat = "red";
                                    }
                                    if (cell.Contains("P  "))
                                    {
                                        htmlFormat = "green";
                                    }
                                    parseData.Append("<FONT COLOR=" + htmlFormat + ">");
                                    parseData.Append(cell);
                                    parseData.Append("</FONT>");
                                }

                                parseData.Append("</td>");
                            }
                            parseData.Append("</tr>");

                        }
                    }
                    parseData.Append("</table>");
                }
            }
        }

        // An empty string clears the page, so a case whose children have no comments shows a blank
        // view.
        DisplayHtml(parseData.ToString());
    }

    /// <summary>
    /// Renders one test case: a header table with placeholders, then the case's log lines from
    /// BuildTestCaseHtml. The placeholders are filled afterwards, because the end time and the
    /// result are known only once the children have been walked.
    /// </summary>
    private void FillCaseView(XmlNode tc, bool first)
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      XmlAttribute attrib = tc.Attributes.GetNamedItem("name") as XmlAttribute;
      // The name attribute is required; the case named Summary Table is drawn as tables instead of
      // as a log.
      if (attrib.Value == "Summary Table")
      {
        FillCaseViewSummary(tc, first);
        return;
      }

      string name = attrib.InnerText;
      attrib = tc.Attributes.GetNamedItem("level") as XmlAttribute;
      string level = "(none)";
      if (attrib != null)
      {
        level = attrib.InnerText;
      }

      string scriptVersion = "(none)";
      attrib = tc.Attributes.GetNamedItem("scriptVersion") as XmlAttribute;
      if (attrib != null)
      {
        scriptVersion = attrib.InnerText;
      }

      // Without a stamp attribute, the start stays at DateTime.MinValue.
      DateTime start = DateTime.MinValue;
      DateTime end = DateTime.MinValue;
      attrib = tc.Attributes.GetNamedItem("stamp") as XmlAttribute;
      if (attrib != null)
      {
        start = DateTime.Parse(attrib.InnerText);
      }

      sb.Append("<table>");
      sb.AppendFormat("<tr style=\"font-size: 16pt\"><td style=\"font-weight: bold\">Title:</td><td>{0}</td></tr>", name.Replace(" ", "&nbsp;").Replace("-", "&#x5f;"));
      sb.AppendFormat("<tr style=\"font-size: 16pt\"><td style=\"font-weight: bold\">Level:</td><td>{0}</td></tr>", level.Replace(" ", "&nbsp;"));
      sb.AppendFormat("<tr style=\"font-size: 16pt\"><td style=\"font-weight: bold\">Version:</td><td>{0}</td></tr>", scriptVersion.Replace(" ", "&nbsp;"));
      sb.Append("<tr style=\"font-size: 16pt\"><td style=\"font-weight: bold\">Length&nbsp;(h:m:s):</td><td>%__TIME__%</td></tr>");
      sb.Append("<tr style=\"font-size: 16pt\"><td style=\"font-weight: bold\">Test&nbsp;Result:</td><td style=\"color: %__COLOR__%\">%__RESULT__%</td></tr>");
      sb.Append("</table><hr />");

      MainForm.TestResult result = BuildTestCaseHtml(sb, tc, out end);
      TimeSpan span = end - start;
      string ts = span.ToString();
      // TimeSpan text such as 01:02:03.5000000 is cut at the dot to 01:02:03; text without a dot
      // is used whole.
      int index = ts.IndexOf(".");
      if (index < 0)
      {
        sb.Replace("%__TIME__%", ts.Replace(" ", "&nbsp;"));
      }
      else
      {
        sb.Replace("%__TIME__%", ts.Substring(0, index).Replace(" ", "&nbsp;"));
      }
      // A result of None, meaning no result element, falls into the last branch and shows FAILED
      // in red.
      if (result == MainForm.TestResult.Passed)
      {
        sb.Replace("%__COLOR__%", "green");
        sb.Replace("%__RESULT__%", "PASSED");
      }
      else if (result == MainForm.TestResult.Warning)
      {
        sb.Replace("%__COLOR__%", "blue");
        sb.Replace("%__RESULT__%", "WARNING");
      }
      else if (result == MainForm.TestResult.NA)
      {
        sb.Replace("%__COLOR__%", "black");
        sb.Replace("%__RESULT__%", "NA");
      }
      else
      {
        sb.Replace("%__COLOR__%", "red");
        sb.Replace("%__RESULT__%", "FAILED");
      }
      DisplayHtml(sb.ToString());
    }

    /// <summary>
    /// Rebuilds the tree from the document. Each stamped run element other than signature gets a
    /// node, with children for the test cases that pass the tab filter and for SummaryTable
    /// elements once a listed case has a version-3 script.
    /// </summary>
    private void FillTree()
    {
      bool showSummaryTable = false;
      if (_document != null)
      {
        SetStatusBarText("Filling the tree view...Please wait...");
        // BeginUpdate stops repainting while nodes are cleared and added; EndUpdate below repaints
        // once.
        _treeView.BeginUpdate();
        _treeView.Nodes.Clear();
        foreach (XmlNode run in _document.DocumentElement.ChildNodes)
        {
          if (run.Name != "signature")
          {
            string label = "Test Run: ";
            XmlAttribute attrib = run.Attributes.GetNamedItem("stamp") as XmlAttribute;
            // A run without a stamp attribute is left out of the tree together with its test
            // cases; a stamped run must also have a device attribute.
            if (attrib != null)
            {
              DateTime dt = DateTime.Parse(attrib.InnerText);
              label += dt.ToString("d");
              label += " (";
              attrib = run.Attributes.GetNamedItem("device") as XmlAttribute;
              label += attrib.InnerText + ")";
              TreeNode runNode = new TreeNode(label);
              // Tag holds the XML element, which FillView, AfterSelect and the comment box all
              // read back.
              runNode.Tag = run;
              runNode.ImageIndex = 0;
              runNode.SelectedImageIndex = 0;
              foreach (XmlNode tc in run.ChildNodes)
              {
                // If it is a test case, and it matches the current view filter...
                if (tc.Name == "testCase" && DoAdd(tc))
                {
                  attrib = tc.Attributes.GetNamedItem("scriptVersion") as XmlAttribute;
                  // A scriptVersion starting with 3 sets the flag, and it stays set for the rest
                  // of the fill. A SummaryTable element is therefore shown only if such a case was
                  // listed before it, in this run or an earlier one.
                  if (attrib != null && !String.IsNullOrEmpty(attrib.InnerText) && attrib.InnerText.StartsWith("3"))
                  {
                    showSummaryTable = true;
                  }

                  attrib = tc.Attributes.GetNamedItem("name") as XmlAttribute;
                  string tctitle = attrib.InnerText;
                  // SSDP tests won't have a level attribute...
                  attrib = tc.Attributes.GetNamedItem("level") as XmlAttribute;
                  if (attrib != null)
                  {
                    // Example: the name Basic with the level Mandatory gives the title Basic
                    // (Mandatory).
                    tctitle = tctitle + " (" + attrib.InnerText + ")";
                  }
                  TreeNode tcNode = new TreeNode(tctitle);
                  tcNode.Tag = tc;
                  // The same index is used for the selected and unselected states, so the result
                  // icon does not change on selection.
                  int idx = DetermineImageIndex(tc);
                  tcNode.ImageIndex = idx;
                  tcNode.SelectedImageIndex = idx;
                  runNode.Nodes.Add(tcNode);
                }
                if (tc.Name == "SummaryTable")
                {
                  if (showSummaryTable)
                  {
                    // Summary nodes get no image index of their own, so the tree's default index 0
                    // applies.
                    var sumNode = new TreeNode("Summary Table");
                    sumNode.Tag = tc;
                    runNode.Nodes.Add(sumNode);
                  }
                }
              }
              _treeView.Nodes.Add(runNode);
            }
          }
        }
        // Setting the selection to the first run raises AfterSelect, so the run summary is drawn
        // as soon as the tree is built.
        _treeView.ExpandAll();
        if (_treeView.Nodes.Count > 0)
        {
          _treeView.SelectedNode = _treeView.Nodes[0];
          _treeView.SelectedNode.EnsureVisible();
        }
        _treeView.EndUpdate();
        SetStatusBarText();
      }
    }

    /// <summary>
    /// The tab indices follow the order in which the pages were added to the tab control: 0 is All,
    /// 1 is Failed and 2 is Passed.
    /// </summary>
    private bool DoAdd(XmlNode tc)
    {
      int index = _filterTabControl.SelectedIndex;
      if (index == 0)
      {
        // "ALL" tab, add in all testcases...
        return true;
      }
      else
      {
        bool passed = DeterminePassed(tc);
        // The Failed tab lists every case that did not pass, so cases with NA, Warning or no
        // result element appear there too.
        if (index == 2)
        {
          // "Passed" tab, return true only if this was passed
          return passed;
        }
        else
        {
          // "Failed" tab, return the opposite
          return !passed;
        }
      }
    }
    /// <summary>
    /// Outcome of one test case: None when it has no result element; the other values come from the
    /// result's test attribute.
    /// </summary>
    private enum TestResult
    {
      None,
      Passed,
      Failed,
      Warning,
      NA
    };
    /// <summary>
    /// Maps the result's test attribute by exact text: Pass, NA and Warning map to their own
    /// values, and any other text, including Fail, maps to Failed. A result element without a test
    /// attribute makes this throw.
    /// </summary>
    private MainForm.TestResult DeterminePassedFailedException(XmlNode tc)
    {
      XmlNode result = tc.SelectSingleNode("result");
      if (result == null)
      {
        return MainForm.TestResult.None;
      }
      if (result.Attributes.GetNamedItem("test").InnerText == "Pass")
      {
        return MainForm.TestResult.Passed;
      }
      else if (result.Attributes.GetNamedItem("test").InnerText == "NA")
      {
        return MainForm.TestResult.NA;
      }
      else if (result.Attributes.GetNamedItem("test").InnerText == "Warning")
      {
        return MainForm.TestResult.Warning;
      }
      return MainForm.TestResult.Failed;
    }

    /// <summary>
    /// Only an exact Pass counts as passed; this two-way split drives the Passed and Failed tabs.
    /// </summary>
    private bool DeterminePassed(XmlNode tc)
    {
      XmlNode result = tc.SelectSingleNode("result");
      if (result == null)
      {
        return false;
      }
      if (result.Attributes.GetNamedItem("test").InnerText == "Pass")
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Picks the tree icon: 4 for no result, 1 for Pass, 2 for Fail, 3 for Warning and 5 for
    /// anything else, such as NA. The tab pages reuse 4, 2 and 1 for All, Failed and Passed.
    /// </summary>
    private int DetermineImageIndex(XmlNode tc)
    {
      XmlNode result = tc.SelectSingleNode("result");
      if (result == null)
      {
        return 4;
      }
      if (result.Attributes.GetNamedItem("test").InnerText == "Pass")
      {
        return 1;
      }
      if (result.Attributes.GetNamedItem("test").InnerText == "Fail")
      {
        return 2;
      }
      if (result.Attributes.GetNamedItem("test").InnerText == "Warning")
      {
        return 3;
      }
      return 5;
    }
    private void SetStatusBarText()
    {
      SetStatusBarText(null);
    }

    /// <summary>
    /// Null or whitespace clears the explicit message, so _defaultBarText is shown; other text is
    /// shown trimmed. The control is written only when its text actually changes.
    /// </summary>
    private void SetStatusBarText(string text)
    {
      if (text == null || text.Trim() == "")
      {
        _statusBarText = null;
      }
      else
      {
        _statusBarText = text.Trim();
      }
      string val = _defaultBarText;
      if (_statusBarText != null)
      {
        val = _statusBarText;
      }
      if (val != _statusBar.Text)
      {
        _statusBar.Text = val;
      }
    }

    /// <summary>
    /// Runs each time the message queue empties. The export, report and print commands need an open
    /// document, Re-save also needs pending comment changes, and the status text is reset to Ready
    /// every time.
    /// </summary>
    private void OnIdle(object sender, System.EventArgs args)
    {
      if (_document == null)
      {
        _resaveMenuItem.Enabled = false;
        _saveAsMenuItem.Enabled = false;
        _viewReportMenuItem.Enabled = false;
        _quickPrintMenuItem.Enabled = false;
        SetStatusBarText("Ready.");
      }
      else
      {
        _resaveMenuItem.Enabled = _commentsAdded;
        _saveAsMenuItem.Enabled = true;
        _viewReportMenuItem.Enabled = true;
        _quickPrintMenuItem.Enabled = true;
        SetStatusBarText("Ready.");
      }
    }
    /// <summary>
    /// Loads a blank page and pumps messages until the DocumentCompleted handler sets
    /// _logDisplayBody; that handler must therefore be attached first, or this loop never ends.
    /// </summary>
    private void GoHome()
    {
      // Yield until the browser is all the way home.
      _logDisplayBody = null;
      _browserControl.Navigate("about:blank");
      while (_logDisplayBody == null)
      {
        Application.DoEvents();
      }
      // Later DisplayHtml calls replace only the body's inner HTML, so this light grey background
      // stays.
      _logDisplayBody.Style = "background-color: #F5F5F5";
      _logDisplayBody.InnerHtml = "";
    }

    private void _browserControl_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
    {
      // Each completed navigation caches again the document and body that DisplayHtml writes into.
      _logDisplayDoc = _browserControl.Document;
      _logDisplayBody = _logDisplayDoc.Body;
    }

    private bool _logDisplayDoc_HTMLDocumentEvents2_Event_onclick(mshtml.IHTMLEventObj pEvtObj)
    {
      if (pEvtObj.button == 2 || pEvtObj.button == 3)
      {
        pEvtObj.returnValue = false;
        return false;
      }
      pEvtObj.returnValue = true;
      return true;
    }

    /// <summary>
    /// Order matters here. The DocumentCompleted handler must be attached before GoHome waits on
    /// it, the page body must exist before LoadFile draws anything, and _config must be loaded
    /// before the view menu or a case log reads its Filter.
    /// </summary>
    private void MainForm_Load(object sender, System.EventArgs e)
    {
      _browserControl.Dock = DockStyle.Fill;
      _browserControl.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(_browserControl_DocumentCompleted);
      GoHome();
      _config = Configuration.Load();
      // A manual start position lets the saved location take effect instead of centring the
      // window.
      StartPosition = FormStartPosition.Manual;
      Location = _config.WindowLocation;
      Size = _config.WindowSize;
      if (_config.WindowMaximized)
      {
        WindowState = FormWindowState.Maximized;
      }
      _splitter.SplitPosition = _config.SplitterPosition;
      if (_args != null && _args.Length > 0)
      {
        // The first argument is the path that the shell passes when an associated file is opened.
        LoadFile(_args[0]);
      }
      // OnIdle is attached last, after any initial load.
      Application.Idle += new System.EventHandler(this.OnIdle);
    }

    /// <summary>
    /// Offers to save comment changes before closing. Cancel keeps the window open, and so does a
    /// save that still fails after read-only is cleared; No closes without saving.
    /// </summary>
    private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (_commentsAdded)
      {
        DialogResult result = MessageBox.Show(this, "You have added or removed comments from this file.  Do you want to save the changes?  This will overwrite the original!", Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
        if (result == DialogResult.Cancel)
        {
          e.Cancel = true;
          return;
        }
        if (result == DialogResult.Yes)
        {
          try
          {
            _document.Save(_filename);
          }
          catch
          {
            FileAttributes attributes = File.GetAttributes(_filename);
            File.SetAttributes(_filename, attributes & ~(FileAttributes.ReadOnly));
            try
            {
              _document.Save(_filename);
            }
            catch
            {
              MessageBox.Show(this, "Failed to save the file!  Cancelling the closing of this application.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
              e.Cancel = true;
              return;
            }
          }
        }
      }
      // The layout is stored only when the window is not minimized. Location and size are stored
      // only for a normal window, so closing while maximized keeps the last normal bounds.
      if (WindowState != FormWindowState.Minimized)
      {
        Application.Idle -= new System.EventHandler(this.OnIdle);
        _config.SplitterPosition = _splitter.SplitPosition;
        _config.WindowMaximized = WindowState == FormWindowState.Maximized;
        if (!_config.WindowMaximized)
        {
          _config.WindowLocation = Location;
          _config.WindowSize = Size;
        }
        _config.Save();
      }
    }

    /// <summary>
    /// Only the first dropped file is opened; the tree, the status bar and the form all share this
    /// handler.
    /// </summary>
    private void DragDropSink(object sender, DragEventArgs e)
    {
      string[] filenames = e.Data.GetData(DataFormats.FileDrop, false) as string[];
      if (filenames != null && filenames.Length > 0)
      {
        LoadFile(filenames[0]);
      }
    }

    private void DragEnterSink(object sender, DragEventArgs e)
    {
      // Only file drops are accepted; any other data gets the no-drop effect.
      if (e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        e.Effect = DragDropEffects.All;
      }
      else
      {
        e.Effect = DragDropEffects.None;
      }
    }

    private string StripWS(ref string input)
    {
      int p = 0;
      char ch;
      char[] ca = new char[input.Length + 1];
      ca[input.Length] = '\0';
      for (int i = 0; i < input.Length; i++)
      {
        ch = input[i];
        if (ch != ' ' && ch != '\t' && ch != '\r' && ch != '\n')
        {
          ca[p++] = ch;
        }
      }
      ca[p] = '\0';
      return new string(ca, 0, p);
    }

    private bool Verify(XmlDocument doc)
    {
      bool ret = false;
      try
      {
        XmlNode signature = doc.DocumentElement.SelectSingleNode("signature");
        if (signature != null)
        {
          doc.DocumentElement.RemoveChild(signature);
          StringWriter sw = new StringWriter();
          doc.Save(sw);
          string data = sw.ToString();
          string stripped = StripWS(ref data);
          byte[] bytes = System.Text.UTF8Encoding.UTF8.GetBytes(stripped);
          SHA512Managed hasher = new SHA512Managed();
          hasher.ComputeHash(bytes);
          byte[] md = hasher.Hash;
          string computedSignature = Convert.ToBase64String(md);
          string loadedSignature = signature.InnerText.Trim();
          if (computedSignature == loadedSignature)
          {
            ret = true;
          }
          doc.DocumentElement.AppendChild(signature);
          SetStatusBarText();
        }
      }
      catch
      {
      }

      if (ret == false)
      {
        _defaultBarText = "*** Invalid or Missing Signature ****";
      }

      return ret;
    }

    private void Resign(XmlDocument doc)
    {
      XmlNode signature = doc.DocumentElement.SelectSingleNode("signature");
      if (signature != null)
      {
        // If an existing signature present, remove it
        doc.DocumentElement.RemoveChild(signature);
        signature = null;
      }
      // Convert the document element to a string with no whitesapce
      StringWriter sw = new StringWriter();
      doc.Save(sw);
      string data = sw.ToString();
      string stripped = StripWS(ref data);
      // Convert the stripped data to an array of bytes
      byte[] bytes = System.Text.UTF8Encoding.UTF8.GetBytes(stripped);
      // Run the hash algorithm
      SHA512Managed hasher = new SHA512Managed();
      hasher.ComputeHash(bytes);
      // And convert the hash to a string
      byte[] md = hasher.Hash;
      string loadedSignature = Convert.ToBase64String(md);
      // Update (or add) the signature 
      XmlNode newSignature = signature;
      if (newSignature == null)
      {
        newSignature = doc.CreateElement("signature");
        doc.DocumentElement.AppendChild(newSignature);
      }
      newSignature.InnerText = loadedSignature;
    }

    /// <summary>
    /// Threshold filter: a line is shown when its level is at least as severe as the configured
    /// one, in the order Debug, Information, Warning, Error. Example: with the Warning filter,
    /// Information lines are hidden and Error lines are shown.
    /// </summary>
    private bool IncludeLogLine(ViewFilter level)
    {
      if (_config.Filter == ViewFilter.Debug)
      {
        return true;
      }
      if (_config.Filter == ViewFilter.Information)
      {
        if (level == ViewFilter.Information || level == ViewFilter.Warning || level == ViewFilter.Error)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      if (_config.Filter == ViewFilter.Warning)
      {
        if (level == ViewFilter.Warning || level == ViewFilter.Error)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      if (_config.Filter == ViewFilter.Error)
      {
        if (level == ViewFilter.Error)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      return false;
    }

    /// <summary>
    /// Appends the case's children in document order and returns the outcome of the last result
    /// element with a recognised test value. endTime receives the stamp of the last child that had
    /// a comment, or DateTime.MinValue when none had one.
    /// </summary>
    private MainForm.TestResult BuildTestCaseHtml(System.Text.StringBuilder builder, XmlNode tcNode, out DateTime endTime)
    {
      MainForm.TestResult result = MainForm.TestResult.None;
      endTime = DateTime.MinValue;
      if (tcNode == null)
      {
        return MainForm.TestResult.None;
      }
      if (tcNode != null)
      {
        foreach (XmlNode node in tcNode.ChildNodes)
        {
          if (node.Name == "embeddedHTML")
          {
            // embeddedHTML content is appended as raw markup, unlike the comment text handled
            // below.
            builder.Append(node.InnerXml);
          }
          if (node.Name == MethodResult.METHOD_RESULTS_TAG_NAME)
          {
            MethodResult.AddMethodResultsHTML(builder, node);
          }
          string str = null;  // will contain the contents of the comment node, if any
          // Only the first comment child of each element is used.
          foreach (XmlNode child in node.ChildNodes)
          {
            if (child.Name == "comment")
            {
              str = child.InnerText;
              XmlAttribute attrib = child.Attributes["MCVTSummary"];
              if (attrib != null)
              {
                // Comments with MCVTSummary="true" are escaped and wrapped in pre, which keeps
                // their column alignment; the pre check below then skips escaping them a second
                // time. Any other comment that itself contains <pre> is also left unescaped.
                if (attrib.Value == "true")
                {
                  str = str.Replace("<", "&lt;");
                  str = str.Replace(">", "&gt;");
                  str = "<pre>" + str;
                  str += "</pre>";
                }
              }
              break;
            }
          }
          if (str != null)
          {
            // Always display inner XML message in pre-formated form...
            if (!str.Contains("<pre>"))
            {
              str = str.Replace("<", "&lt;");
              str = str.Replace(">", "&gt;");
            }
            // Replace newline literals with html break literals
            str = str.Replace("\n", "<br />");
            // Every element that has a comment must have a stamp attribute; its value, parsed
            // without time-zone conversion, becomes the latest end time.
            DateTime timestamp = XmlConvert.ToDateTime(node.Attributes.GetNamedItem("stamp").Value, XmlDateTimeSerializationMode.Unspecified);
            endTime = timestamp;
            if (node.Name == "log")
            {
              endTime = XmlConvert.ToDateTime(node.Attributes.GetNamedItem("stamp").Value, XmlDateTimeSerializationMode.Unspecified);
              ViewFilter filter = ViewFilter.Debug;
              string color = "black";
              // A log element needs a level attribute; an unknown value keeps the default black
              // colour and the Debug filter.
              string level = node.Attributes.GetNamedItem("level").Value;
              switch (level)
              {
                case "Information":
                  color = "darkblue";
                  filter = ViewFilter.Information;
                  break;
                case "Error":
                  color = "red";
                  filter = ViewFilter.Error;
                  break;
                case "Warning":
                  color = "darkred";
                  filter = ViewFilter.Warning;
                  break;
                case "Debug":
                  color = "green";
                  filter = ViewFilter.Debug;
                  break;
              }
              if (IncludeLogLine(filter))
              {
                // Example: an Error log is written as a red div holding the time in general
                // format, a colon and then the comment.
                builder.AppendFormat("<div style=\"color: {0}\">{1}: {2}</div>", color, timestamp.ToString("G"), str);
              }
            }
            else if (node.Name == "result")
            {
              endTime = XmlConvert.ToDateTime(node.Attributes.GetNamedItem("stamp").Value, XmlDateTimeSerializationMode.Unspecified);
              // The test values Pass, NA, Warning and Fail set the outcome and a prefix, and the
              // result line is written in bold.
              string pass = node.Attributes.GetNamedItem("test").Value;
              if (pass == "Pass")
              {
                pass = "PASSED: ";
                result = MainForm.TestResult.Passed;
              }
              else if (pass == "NA")
              {
                pass = "NA: ";
                result = MainForm.TestResult.NA;
              }
              else if (pass == "Warning")
              {
                pass = "WARNING: ";
                result = MainForm.TestResult.Warning;
              }
              else if (pass == "Fail")
              {
                pass = "FAILED: ";
                result = MainForm.TestResult.Failed;
              }
              builder.AppendFormat("<div style=\"font-weight: bold\">{0}: {1}{2}</div>", timestamp.ToString("G"), pass, str);
            }
          }
        }
      }
      return result;
    }

    private void DisplayHtml(string html)
    {
      // Does nothing until GoHome has prepared the body. Null clears the body; any other text,
      // even blank, replaces it.
      if (_logDisplayBody != null)
      {
        if (html == null || (html.Trim() == "" && _logDisplayBody.InnerHtml != ""))
        {
          _logDisplayBody.InnerHtml = "";
        }
        else
        {
          _logDisplayBody.InnerHtml = html;
        }
      }
    }
	}
}
