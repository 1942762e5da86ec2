/*
 * Checks the three exporters and the Save As menu against the sample results file. Each export
 * test loads the file the same way the program does, through Load. It passes the document to an
 * exporter through Export and reads back what was written under Ui.Work. The Save As test instead
 * runs the whole window through Ui.Run and reads the HTML report it leaves beside the results
 * file.
 */
using System.IO;
using System.Linq;
using System.Xml;
using SecureLogs;
using Xunit;

namespace TestResultsReader.Tests
{
    public class ExportTests
    {
        /// <summary>Reads a results file as MainForm.LoadFile does.</summary>
        internal static XmlDocument Load(string path)
        {
            XmlDocument document = new XmlDocument();
            // SecureLogsReader hands over the XML without its SecureLogs part, so exporters see
            // only the results. The reader is disposed only after document.Load has read the whole
            // stream.
            using (SecureLogsReader reader = new SecureLogsReader(path, Path.GetTempPath()))
            {
                document.Load(reader.MainXmlReader);
            }
            return document;
        }

        private static string Export(IResultsExport exporter, XmlDocument document, string name)
        {
            // The returned path is the one asked for, not always a written file. The CSV test
            // shows that exporter writing numbered files beside it instead.
            string path = Path.Combine(Ui.Work, name);
            exporter.ImportTestResultsXml(document);
            exporter.Save(path);
            return path;
        }

        [Fact]
        public void SaveAsWritesTheHtmlReportBesideTheResultsFile()
        {
            // A test case without a stamp is reported too.
            string results = Path.Combine(Ui.Work, "report.trf");
            // Writes a copy with that one stamp attribute removed, so the report must still list a
            // test case whose stamp is missing.
            File.WriteAllText(results, File.ReadAllText(Ui.Sample).Replace(" stamp=\"2026-11-30T10:00:30\"", ""));
            Ui.Run(new[] { results }, form => Ui.Click(form, "_saveAsMenuItem_Click"));
            // Lines are trimmed and joined, so the checks below do not depend on the report's
            // indentation or line breaks.
            string html = string.Concat(File.ReadAllLines(Path.ChangeExtension(results, "html")).Select(l => l.Trim()));
            Assert.Contains("<td>Failures:</td><td>1</td>", html);
            Assert.Contains("<td>Total:</td><td>4</td>", html);
            // Plain string order would put 7.2.10 before 7.2.9. The report must compare the
            // numbers part by part, so 9 comes before 10.
            Assert.True(html.IndexOf(">7.2.9 Seek Requests<") < html.IndexOf(">7.2.10 Media Transport<"));
            Assert.Contains("Test Case: 7.3.1 Time Seek", html);
            Assert.Contains("Test Case: 7.4.2 Playspeed", html);
            Assert.Contains("Warning: The seek took longer than expected", html);
            Assert.Contains("<H3>DEVICE PROFILE</H3>", html);
        }

        [Fact]
        public void ExcelWorkbookHasARunSheetWithSummaryAndOneRowPerTestCase()
        {
            XmlDocument book = new XmlDocument();
            // The .xls output is SpreadsheetML, which is XML, so it loads as an XmlDocument.
            book.Load(Export(new Excel2002Export(true), Load(Ui.Sample), "results.xls"));
            XmlNamespaceManager ns = new XmlNamespaceManager(book.NameTable);
            ns.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
            // The run's worksheet is named after the run's device.
            XmlNode sheet = book.SelectSingleNode("//ss:Worksheet[@ss:Name='Living Room Player']", ns);
            // The InnerText of a row joins its cells with nothing between them, so "Failures:1" is
            // the two cells "Failures:" and "1".
            string[] rows = sheet.SelectNodes("ss:Table/ss:Row", ns).Cast<XmlNode>().Select(r => r.InnerText).ToArray();
            Assert.Equal(new[] { "Failures:1", "    Baseline:0", "    Recommended:1", "    Optional:0",
                "Passes:1", "    Baseline:1", "    Recommended:0", "    Optional:0", "Total:2" }, rows.Take(9));
            int header = System.Array.IndexOf(rows, "Test Case TitleVersionLevelResultComments");
            // The rows after the heading row are exactly the four test cases, with nothing after
            // them.
            Assert.Equal(4, rows.Length - header - 1);
            // The cells are title, version, level, result and comments, joined.
            Assert.Equal("7.2.9 Seek Requests1.0shouldFailedRange request failed.", rows[header + 1]);

            // Without levels the Comments heading keeps its left-aligned style.
            book.Load(Export(new Excel2002Export(false), Load(Ui.Sample), "results.xls"));
            // Collects the style of every cell in the heading row. Four values mean the Level
            // column is gone when levels are off.
            XmlNodeList headings = book.SelectNodes("//ss:Row[ss:Cell/ss:Data='Test Case Title']/ss:Cell/@ss:StyleID", ns);
            Assert.Equal(new[] { "HeaderStyleLeft", "HeaderStyleCenter", "HeaderStyleCenter", "HeaderStyleLeft" },
                headings.Cast<XmlNode>().Select(h => h.Value));
        }

        [Fact]
        public void CsvHasALinePerTestCaseInNameOrderAndAFilePerRun()
        {
            XmlDocument document = Load(Ui.Sample);
            // The comment gets embedded double quotes so the last check can test CSV quoting.
            document.SelectSingleNode("//testCase[@name='7.4.2 Playspeed']/result/comment").InnerText = "No \"playspeed\" values.";
            // Appends a deep copy of the root's first child, giving a second run identical to the
            // first.
            document.DocumentElement.AppendChild(document.DocumentElement.FirstChild.CloneNode(true));
            string path = Export(new CSVExport(false), document, "results.csv");
            // Each run goes to its own file, named from the requested one with "-1", "-2" and so
            // on. The requested path itself is not written.
            string[] lines = File.ReadAllLines(Path.Combine(Ui.Work, "results-2.csv"));
            Assert.False(File.Exists(path));
            Assert.Equal(File.ReadAllLines(Path.Combine(Ui.Work, "results-1.csv")), lines);
            // Takes the number between each line's opening quote and its first space, checking
            // numeric order as in the HTML report.
            Assert.Equal(new[] { "7.2.9", "7.2.10", "7.3.1", "7.4.2" }, lines.Select(l => l.Substring(1, l.IndexOf(' ') - 1)));
            Assert.Equal("\"7.2.9 Seek Requests\",\"1.0\",\"Failed\",\"Range request failed.\"", lines[0]);
            // Quotes inside a field are doubled, as CSV requires.
            Assert.Equal("\"7.4.2 Playspeed\",\"1.0\",\"NAed\",\"No \"\"playspeed\"\" values.\"", lines[3]);
        }

        [Fact]
        public void CsvOfADocumentWithoutRunsIsRefused()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<testResults><signature>abc</signature></testResults>");
            // A root holding only a signature has no run, so the exporter throws instead of
            // writing an empty file.
            ResultsExportException error = Assert.Throws<ResultsExportException>(() => Export(new CSVExport(false), document, "empty.csv"));
            Assert.Equal("There is no run information to save!", error.Message);
        }
    }
}
