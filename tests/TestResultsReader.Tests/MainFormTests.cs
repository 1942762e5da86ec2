/*
 * Drives the main window end to end through Ui.Run, mostly on Ui.Sample and on edited copies
 * written by Copy. Each step reads the window's private controls and the HTML in its browser
 * through Ui, so the checks cover what a user would see. Message boxes are recorded in Ui.Messages
 * and answered with Ui.Answer. The tests cover the start-up view, file type registration, bad and
 * dropped files, filter tabs, test case and summary table views, and settings that outlast a
 * restart. They also cover saving user comments, handing reports and help to desktop programs, and
 * the security details messages. Ui.Answer is static, so each test that changes it puts OK back in
 * a finally block.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;

namespace TestResultsReader.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// One run with a single test case whose log comment is a pipe-separated table. It also
        /// holds a SummaryTable element with escaped HTML, which the window must show unescaped.
        /// </summary>
        private const string SummaryTableFile =
            "<testResults><testRun stamp='2026-11-30T10:00:00' device='Player'>" +
            "<testCase name='Summary Table' scriptVersion='3.0' stamp='2026-11-30T10:00:01'>" +
            "<log stamp='2026-11-30T10:00:02' level='Information'><comment>Group|Profile|Play\nG1|MP3|P  \n</comment></log>" +
            "</testCase><SummaryTable>&lt;b&gt;MCVT summary&lt;/b&gt;</SummaryTable></testRun></testResults>";

        private static string Copy(string name, string content)
        {
            string path = Path.Combine(Ui.Work, name);
            // Null content copies the sample unchanged, giving a file the test may rewrite without
            // touching the shared sample.
            File.WriteAllText(path, content ?? File.ReadAllText(Ui.Sample));
            return path;
        }

        private static void Select(MainForm form, string testCase)
        {
            TreeView tree = Ui.Tree(form);
            // Picks the first test case under the first run whose text starts with the prefix;
            // First throws if none does, failing the test. Setting SelectedNode raises the tree's
            // selection events as a click would.
            tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text.StartsWith(testCase));
        }

        [Fact]
        public void StartsOnAFileAndShowsItsRun()
        {
            TreeView tree = null;
            string shown = null;
            string status = null;
            Ui.Run(new[] { Ui.Sample }, form =>
            {
                tree = Ui.Tree(form);
                shown = Ui.Shown(form);
                // Values are copied out inside the step because Ui.Run closes the form once the
                // steps are done.
                status = Ui.Get<StatusBar>(form, "_statusBar").Text;
            });
            Assert.Equal("Ready.", status);
            Assert.Single(tree.Nodes);
            Assert.StartsWith("Test Run: ", tree.Nodes[0].Text);
            // One image index per test case, in tree order.
            Assert.Equal(new[] { 1, 2, 3, 5 }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.ImageIndex));
            // The sample holds one case of each result, four in all, and the run summary must show
            // each count.
            foreach (string count in new[] { "Failures:</td><td>1", "Passed:</td><td>1", "Warning:</td><td>1", "Not applicable:</td><td>1", "Total:</td><td>4" })
            {
                Assert.Contains(count, shown);
            }
            Assert.Contains("Total Running Time", shown);
            Assert.Contains("WCS-0042", shown);
            Assert.Contains("<P>DeviceClass: DMP</P>", shown);
            // Method results appear as table cells coloured by outcome.
            Assert.Contains("<tr><td>AVC_TS_NA_ISO</td><td style=\"color: green\">Pass</td><td style=\"color: red\">Fail</td>", shown);

            // A run that goes on past a day counts the whole hours.
            Ui.Run(new[] { Copy("long.trf", File.ReadAllText(Ui.Sample).Replace("2026-11-30T10:00:30", "2026-12-01T12:30:30")) },
                form => shown = Ui.Shown(form));
            // The run now lasts over a day. Hours are not wrapped at 24, so the time shows as 26
            // hours and 30 minutes.
            Assert.Contains("(hours:minutes):&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;26:30</div>", shown);
        }

        [Fact]
        public void RegisterAndUnregisterWriteAndRemoveTheFileTypeKeys()
        {
            // Only the switch is given and no step is run; the program writes the file type keys.
            Ui.Run(new[] { "/register" });
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(".trf"))
            {
                Assert.Equal("TestResultsFile", key.GetValue(null));
            }
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"TestResultsFile\shell\open\command"))
            {
                // The open command quotes the program path and passes the opened file as "%1".
                Assert.EndsWith(".exe\" \"%1\"", (string)key.GetValue(null));
            }
            Ui.Run(new[] { "/unregister" });
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".trf"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey("TestResultsFile"));
        }

        [Fact]
        public void ABadFileIsRefusedAndADroppedFileOpens()
        {
            TreeView tree = null;
            // The bad file fails to load before the first step runs, leaving the tree empty and
            // one message recorded.
            Ui.Run(new[] { Copy("bad.trf", "not a results file") }, form =>
            {
                Assert.Empty(Ui.Tree(form).Nodes);
                // A file without the scriptVersion attribute is still accepted.
                string unversioned = Copy("unversioned.trf", File.ReadAllText(Ui.Sample).Replace(" scriptVersion=\"1.1\"", ""));
                IDataObject data = new DataObject(DataFormats.FileDrop, new[] { unversioned });
                // Calls the drop handler directly, with the form as sender and a file-drop
                // payload, as a drag from a file manager would.
                Ui.Call(form, "DragDropSink", form, new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.All));
                tree = Ui.Tree(form);
            });
            // Single also shows that the dropped file raised no second message.
            Assert.Contains("The file is not a valid test results file", Ui.Messages.Single());
            Assert.Equal(4, tree.Nodes[0].Nodes.Count);
        }

        [Fact]
        public void FilterTabsListFailedAndPassedTestCases()
        {
            Ui.Run(new[] { Ui.Sample }, form =>
            {
                // Tab 1 lists the three cases other than the passed one, each with its level in
                // parentheses.
                Ui.Get<TabControl>(form, "_filterTabControl").SelectedIndex = 1;
                Assert.Equal(new[] { "7.2.9 Seek Requests (should)", "7.3.1 Time Seek (optional)", "7.4.2 Playspeed (optional)" },
                    Ui.Tree(form).Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Ui.Get<TabControl>(form, "_filterTabControl").SelectedIndex = 2;
                // Tab 2 lists only the passed case.
                Assert.Equal("7.2.10 Media Transport (mandatory)", Ui.Tree(form).Nodes[0].Nodes.Cast<TreeNode>().Single().Text);
            });
        }

        [Fact]
        public void TestCaseViewShowsItsLogAndMethodResults()
        {
            Ui.Run(new[] { Ui.Sample }, form =>
            {
                Select(form, "7.2.10");
                string shown = Ui.Shown(form);
                // Spaces in the title are written as &nbsp; in the view.
                Assert.Contains("7.2.10&nbsp;Media&nbsp;Transport", shown);
                Assert.Contains("PASSED", shown);
                Assert.Contains("Requested the first media item", shown);
                // Not every log line of the case is shown under the default settings.
                Assert.DoesNotContain("Opening the HTTP connection", shown);
                Assert.Contains("<tr><td>AVC_TS_NA_ISO</td><td>Stop</td><td style=\"color: red\">Fail</td></tr>", shown);
            });
        }

        [Fact]
        public void SummaryTableTestCaseAndNodeShowTheirTables()
        {
            Ui.Run(new[] { Copy("summary.trf", SummaryTableFile) }, form =>
            {
                Select(form, "Summary Table");
                // The P cell of the pipe table is coloured green and keeps its trailing spaces.
                Assert.Contains("<FONT COLOR=green>P  </FONT>", Ui.Shown(form));
                // The run's second child node is the one for the SummaryTable element.
                Ui.Tree(form).SelectedNode = Ui.Tree(form).Nodes[0].Nodes[1];
                // The element's text is shown exactly as it reads after XML unescaping.
                Assert.Equal("<b>MCVT summary</b>", Ui.Shown(form));
            });
            Ui.Run(new[] { Copy("dms.trf", SummaryTableFile.Replace("Play\n", "Tran\n")) }, form =>
            {
                Select(form, "Summary Table");
                // With Tran in place of Play, the table gets another layout in which the first
                // heading spans two rows.
                Assert.Contains("<td rowspan=2 valign=top><p class=MsoNormal align=center style='text-align:center'><span  style='font-size:11.0pt'>Group", Ui.Shown(form));
            });
        }

        [Fact]
        public void LevelFilterAndWindowSettingsSurviveANewStart()
        {
            Ui.Run(new[] { Ui.Sample }, form =>
            {
                // Switches the log filter to the warning level.
                Ui.Click(form, "_warningViewMenuItem_Click");
                Select(form, "7.2.10");
                // The information line seen in the test case view is now hidden, while the warning
                // of 7.2.9 stays.
                Assert.DoesNotContain("Requested the first media item", Ui.Shown(form));
                Select(form, "7.2.9");
                Assert.Contains("The seek took longer than expected", Ui.Shown(form));
                form.Location = new Point(40, 30);
                form.Size = new Size(700, 560);
                Ui.Get<Splitter>(form, "_splitter").SplitPosition = 250;
            });
            // A start without a file reads the settings the first run saved under the
            // XDG_CONFIG_HOME that Ui sets.
            Ui.Run(new string[0], form =>
            {
                // The check marks are set when the View menu opens, so its popup handler has to
                // run first.
                Ui.Call(form, "_viewMenuItem_Popup", form, EventArgs.Empty);
                Assert.True(Ui.Get<MenuItem>(form, "_warningViewMenuItem").Checked);
                Assert.False(Ui.Get<MenuItem>(form, "_infoViewMenuItem").Checked);
                Assert.Equal(new Size(700, 560), form.Size);
                Assert.Equal(new Point(40, 30), form.Location);
                Assert.Equal(250, Ui.Get<Splitter>(form, "_splitter").SplitPosition);
            });
        }

        [Fact]
        public void ABrokenSettingsFileGivesTheDefaults()
        {
            // The settings path lies under the XDG_CONFIG_HOME that Ui points into its work
            // folder.
            string settings = Path.Combine(Ui.Work, "config", "TestResultsReader", "settings.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(settings));
            // Truncated XML that cannot be parsed.
            File.WriteAllText(settings, "<Configuration><Filter>Loud");
            Ui.Run(new string[0], form =>
            {
                Configuration config = Ui.Get<Configuration>(form, "_config");
                Assert.Equal(ViewFilter.Information, config.Filter);
                // The defaults are the Information filter, the splitter at 200, and a window that
                // is not maximized.
                Assert.Equal(200, config.SplitterPosition);
                Assert.False(config.WindowMaximized);
            });
        }

        [Fact]
        public void CommentsAreResavedAndClosingAsksBeforeDroppingThem()
        {
            string path = Copy("comments.trf", null);
            // No answers the close prompt, so unsaved edits are dropped.
            Ui.Answer = DialogResult.No;
            try
            {
                Ui.Run(new[] { path }, form =>
                {
                    Select(form, "7.2.9");
                    Ui.Get<TextBox>(form, "_annotationTextBox").Text = "Checked by hand";
                    // Resave writes the first comment into the file; the edit after it stays
                    // unsaved.
                    Ui.Click(form, "_resaveMenuItem_Click");
                    Ui.Get<TextBox>(form, "_annotationTextBox").Text = "Not kept";
                });
            }
            finally
            {
                Ui.Answer = DialogResult.OK;
            }
            // Closing with the unsaved edit asks once, and No keeps the file as it was resaved.
            Assert.StartsWith("You have added or removed comments", Ui.Messages.Single());
            XmlDocument saved = new XmlDocument();
            saved.Load(path);
            // The comment is stored as a userComment element of its test case.
            Assert.Equal("Checked by hand", saved.SelectSingleNode("//testCase[@name='7.2.9 Seek Requests']/userComment").InnerText);

            // Removing that comment, then typing and clearing another, still leaves a change to save.
            Ui.Answer = DialogResult.Yes;
            try
            {
                Ui.Run(new[] { path }, form =>
                {
                    Select(form, "7.2.9");
                    Ui.Get<TextBox>(form, "_annotationTextBox").Text = "";
                    Select(form, "7.2.10");
                    Ui.Get<TextBox>(form, "_annotationTextBox").Text = "Draft";
                    // Typing and clearing on 7.2.10 leaves nothing there. The cleared 7.2.9
                    // comment is still a change, so closing asks again.
                    Ui.Get<TextBox>(form, "_annotationTextBox").Text = "";
                });
            }
            finally
            {
                Ui.Answer = DialogResult.OK;
            }
            // Yes saves on close.
            Assert.StartsWith("You have added or removed comments", Ui.Messages.Single());
            saved.Load(path);
            // Neither the removed comment nor the empty draft leaves a userComment element.
            Assert.Null(saved.SelectSingleNode("//userComment"));
        }

        [Fact]
        public void ViewReportAndQuickPrintHandTheReportToTheDesktop()
        {
            // Fake xdg-open and lp programs record the paths the window hands them.
            string opened = Ui.FakeProgram("xdg-open");
            string printed = Ui.FakeProgram("lp");
            Ui.Run(new[] { Ui.Sample }, form =>
            {
                Ui.Click(form, "_viewReportMenuItem_Click");
                // The window writes a preview file and opens it with the desktop's default
                // program.
                string report = Ui.WaitForFile(opened);
                Assert.EndsWith("~preview~.html", report);
                Assert.Contains("Test Results Report", File.ReadAllText(report));
                Ui.Click(form, "_quickPrintMenuItem_Click");
                // Quick print sends the same preview file to lp.
                Assert.Equal(report, Ui.WaitForFile(printed));
            });
        }

        [Fact]
        public void SecurityDetailsExplainWhyTheyCannotBeShown()
        {
            string secured = Copy("secured.trf", File.ReadAllText(Ui.Sample).Replace("</testRun>", "</testRun><SecureLogs><Stamp>AA==</Stamp></SecureLogs>"));
            Ui.Answer = DialogResult.No;
            try
            {
                // No file is open.
                Ui.Run(new string[0], form => Ui.Click(form, "_showSecureLogsMenuItem_Click"));
                Assert.Equal("Cannot view secuirty details when no file is open.", Ui.Messages.Single());
                // The sample has no SecureLogs part.
                Ui.Run(new[] { Ui.Sample }, form => Ui.Click(form, "_showSecureLogsMenuItem_Click"));
                Assert.Equal("Security details dialog cannot be shown. Secure logs part not present.", Ui.Messages.Single());
                Ui.Run(new[] { secured }, form => Ui.Click(form, "_showSecureLogsMenuItem_Click"));
                // A secured file while no reader certificate is installed; No declines loading
                // one.
                Assert.Contains("Do you want to (re)load the certificate now?", Ui.Messages.Single());
            }
            finally
            {
                Ui.Answer = DialogResult.OK;
            }
        }

        [Fact]
        public void HelpOpensTheHelpFileAndAboutShowsTheTitle()
        {
            // The build puts the help file beside TestResultsReader.exe, here in the test's output folder;
            // the program looks for it beside the test host.
            string opened = Ui.FakeProgram("xdg-open");
            string help = Path.Combine(Application.StartupPath, "TestResultReader.chm");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestResultReader.chm"), help, true);
            try
            {
                Ui.Run(new string[0], form =>
                {
                    Ui.Click(form, "_helpMenuItem_Click");
                    // The help file opens with the desktop program. After it is deleted, the next
                    // click shows a message instead.
                    Assert.Equal(help, Ui.WaitForFile(opened));
                    File.Delete(help);
                    Ui.Click(form, "_helpMenuItem_Click");
                    Ui.Click(form, "_aboutMenuItem_Click");
                });
            }
            finally
            {
                // File.Delete does nothing if the file is already gone, so cleanup holds whether
                // or not the step deleted it.
                File.Delete(help);
            }
            // Messages keeps the order shown: the missing-help box first, then the About box.
            Assert.Equal("Help cannot be found.", Ui.Messages[0]);
            Assert.StartsWith("DORTETIA Test Results Reader\nVersion ", Ui.Messages[1]);
        }
    }
}
