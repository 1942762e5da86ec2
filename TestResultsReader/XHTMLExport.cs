/*
 * Turns a test results XML document into one styled XHTML report, which is held in memory until
 * Save writes it to a file. ImportTestResultsXml rebuilds the report from scratch each time: a
 * page heading, a table of contents when there are two or more testRun elements, then for each run
 * an anchor followed by the output of BuildTestRun. BuildTestRun lays out a header, a summary from
 * BuildSummary, a results table from BuildTable and a log from BuildLog, in that order. BuildTable
 * fills a dictionary that maps each test case's name and stamp to a generated link name, and
 * BuildLog reads it back so that each table row links to its log entry. The document and the link
 * counter are fields shared by every run, and the constructor's flag decides whether requirement
 * levels appear in columns, summary rows and log headers.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace TestResultsReader
{
    /// <summary>
    /// Class to export test results data into XML-XHTML documents.
    /// </summary>
    public partial class XHTMLExport : IResultsExport
    {
        /// <summary>
        /// Constructor for the XHTML Export class.
        /// </summary>
        /// <param name="useLevels">Whether or not to use test script levels in generating the export document.</param>
        public XHTMLExport(bool useLevels)
        {
            // The flag is only stored here. It is read later to decide whether the results table
            // gets a Level column, whether the summary shows the script failure row and the
            // per-level breakdown rows, which default text a row without a result gets, and
            // whether log headers show the level.
            _useLevels = useLevels;
        }

        #region IResultsExport Members

        /// <summary>
        /// Imports and translates the supplied test results XML document into an XHTML document.
        /// </summary>
        /// <param name="results">The test results XML document to translate.</param>
        public override void ImportTestResultsXml(XmlDocument results)
        {
            // Start constructing the XHTML document.
            _xhtml = new XmlDocument();
            // Each call replaces _xhtml with a fresh document, so importing again discards the
            // previous report instead of adding to it. The declaration is appended before the html
            // root so that it comes first in the saved file.
            _xhtml.AppendChild(_xhtml.CreateXmlDeclaration("1.0", "UTF-8", null));

            XmlNode html = _xhtml.CreateElement("html");
            _xhtml.AppendChild(html);

            XmlAttribute a = _xhtml.CreateAttribute("version");
            a.Value = "1.0";
            html.Attributes.Append(a);

            a = _xhtml.CreateAttribute("lang");
            a.Value = "en";
            html.Attributes.Append(a);

            XmlNode head = _xhtml.CreateElement("head");
            html.AppendChild(head);

            XmlNode title = _xhtml.CreateElement("title");
            title.InnerText = "Test Results Output File";
            head.AppendChild(title);

            XmlNode body = _xhtml.CreateElement("body");
            html.AppendChild(body);
            a = _xhtml.CreateAttribute("bgcolor");
            a.Value = "Ivory";
            body.Attributes.Append(a);

            // The page heading is written once at the top, whatever the number of runs that
            // follow.
            XmlNode heading = _xhtml.CreateElement("div");
            a = _xhtml.CreateAttribute("style");
            a.Value = "font-size: xx-large; font-weight: bold; text-decoration: underline";
            heading.Attributes.Append(a);
            heading.InnerText = "Test Results Report";
            body.AppendChild(heading);
            body.AppendChild(_xhtml.CreateElement("br"));

            // The table of contents is built apart from the body and attached only after the loop,
            // once the number of runs is known.
            XmlNode list = _xhtml.CreateElement("ol");

            // index counts only testRun elements, so the Nth run gets the href index-N, starting
            // at 0. The second loop below recounts in the same way to create the matching anchors.
            int index = 0;
            // results must have a root element. Only its direct children named testRun are treated
            // as runs, and both loops skip any other children.
            foreach (XmlNode testRun in results.DocumentElement.ChildNodes)
            {
                if (testRun.Name == "testRun")
                {
                    // A run without a stamp attribute is labelled with the current time instead. A
                    // stamp that DateTime.Parse cannot read throws a FormatException and stops the
                    // import.
                    XmlNode stamp = testRun.Attributes.GetNamedItem("stamp");
                    DateTime now = DateTime.Now;

                    if (stamp != null)
                        now = DateTime.Parse(testRun.Attributes.GetNamedItem("stamp").InnerText);

                    XmlNode item = _xhtml.CreateElement("li");
                    XmlNode link = _xhtml.CreateElement("a");
                    a = _xhtml.CreateAttribute("href");
                    a.Value = "#index-" + index++;
                    link.Attributes.Append(a);
                    // Format D is the long date pattern and T the long time pattern of the current
                    // culture, so the label reads Run Made on, the long date, at, and the long
                    // time.
                    link.InnerText = "Run Made on " + now.ToString("D") + " at " + now.ToString("T");
                    item.AppendChild(link);

                    list.AppendChild(item);
                }
            }
            // The list is attached only when at least two runs exist. With a single run, index
            // ends at 1 and no contents section is written, although that run's anchor is still
            // created below.
            if (index > 1)
            {
                heading = _xhtml.CreateElement("div");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-size: larger; font-weight: bold";
                heading.Attributes.Append(a);
                heading.InnerText = "List of Test Runs in this Document";
                body.AppendChild(heading);
                body.AppendChild(list);
            }

            bool firstOne = true;

            // Reset so the anchor names line up with the hrefs above: the first run again gets
            // index-0, the second index-1, and so on.
            index = 0;
            foreach (XmlNode testRun in results.DocumentElement.ChildNodes)
            {
                if (testRun.Name == "testRun")
                {
                    // The anchor is empty and sits just before the run's content, so following a
                    // contents link lands at the start of that run.
                    XmlNode tag = _xhtml.CreateElement("a");
                    a = _xhtml.CreateAttribute("name");
                    a.Value = "index-" + index++;
                    tag.Attributes.Append(a);
                    body.AppendChild(tag);

                    // BuildTestRun appends everything for the run straight to body, so each run
                    // follows its own anchor in document order.
                    BuildTestRun(body, testRun, firstOne);

                    firstOne = false;
                }
            }
        }

        /// <summary>
        /// Saves the XHTML document.
        /// </summary>
        /// <param name="filename">The filename to use to save the XHTML document.</param>
        public override void Save(string filename)
        {
            // _xhtml is created only by ImportTestResultsXml, so that call has to come first. The
            // file holds the document exactly as it was last built.
            _xhtml.Save(filename);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Shared by every run and never reset, so link names stay distinct across all runs of one
        /// import and keep counting on a later import with the same instance. As a ushort it wraps
        /// back to 0 after 65535 in the default unchecked context.
        /// </summary>
        private ushort _linkcounter;
        /// <summary>
        /// The report being built. It is replaced on every import and written to by all the Build
        /// methods before Save reads it.
        /// </summary>
        private XmlDocument _xhtml;
        private bool _useLevels;

        /// <summary>
        /// Each read returns a new name and advances the counter, for example internal-0 and then
        /// internal-1. Because reading it has this side effect, it is read once per test case and
        /// the result is kept.
        /// </summary>
        private string NextLink { get { return "internal-" + _linkcounter++; } }

        /// <summary>
        /// Lays out one run in a fixed order: a thick rule, a header with the date and device, the
        /// summary, the results table and the log. BuildTable has to run before BuildLog because
        /// the dictionary it returns supplies the link names that BuildLog turns into anchors.
        /// </summary>
        private void BuildTestRun(XmlNode body, XmlNode testRun, bool firstOne)
        {
            XmlAttribute a = null;

            XmlNode hline = _xhtml.CreateElement("hr");
            a = _xhtml.CreateAttribute("style");
            a.Value = "height: 4pt; background-color: maroon; color: maroon; border-stye: solid";
            hline.Attributes.Append(a);
            body.AppendChild(hline);    // line serves as body decoration

            XmlNode header = _xhtml.CreateElement("div");
            a = _xhtml.CreateAttribute("class");
            a.Value = "header";
            header.Attributes.Append(a);

            XmlNode htag = _xhtml.CreateElement("span");
            a = _xhtml.CreateAttribute("style");
            a.Value = "font-weight: bold; font-size: x-large";
            htag.Attributes.Append(a);
            htag.InnerText = "Test Run Results";
            header.AppendChild(htag);

            header.AppendChild(_xhtml.CreateElement("br"));
            header.AppendChild(_xhtml.CreateElement("br"));

            // A borderless layout table of label and value pairs in bold italic. It ends up with
            // no rows if the run has neither a stamp nor a device attribute.
            XmlNode table = _xhtml.CreateElement("table");
            a = _xhtml.CreateAttribute("border");
            a.Value = "0";
            table.Attributes.Append(a);

            a = _xhtml.CreateAttribute("style");
            a.Value = "text-indent: 24pt; font-weight: bold; font-style: italic; font-size: large";
            table.Attributes.Append(a);

            XmlNode tb = _xhtml.CreateElement("tbody");
            table.AppendChild(tb);

            // The Date row is added only when the run has a stamp. Unlike the contents list, there
            // is no fallback to the current time here, so a run without a stamp simply has no Date
            // row.
            if (testRun.Attributes.GetNamedItem("stamp") != null)
            {
                a = testRun.Attributes.GetNamedItem("stamp") as XmlAttribute;
                DateTime stamp = DateTime.Parse(a.Value);

                XmlNode tr = _xhtml.CreateElement("tr");
                XmlNode td = _xhtml.CreateElement("td");
                td.InnerText = "Date:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = stamp.ToString("D") + " at " + stamp.ToString("T");
                tr.AppendChild(td);
                tb.AppendChild(tr);
            }

            // The Device row likewise appears only when a device attribute exists, and its value
            // is copied as plain text.
            if (testRun.Attributes.GetNamedItem("device") != null)
            {
                a = testRun.Attributes.GetNamedItem("device") as XmlAttribute;

                XmlNode tr = _xhtml.CreateElement("tr");
                XmlNode td = _xhtml.CreateElement("td");
                td.InnerText = "Device:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = a.Value;
                tr.AppendChild(td);
                tb.AppendChild(tr);
            }

            header.AppendChild(table);

            header.AppendChild(table);

            header.AppendChild(_xhtml.CreateElement("br"));
            header.AppendChild(_xhtml.CreateElement("hr"));

            body.AppendChild(header);

            // The class values header, summary, table and log mark each section. No stylesheet is
            // added in this code, so the visible styling comes from the inline style attributes.
            XmlNode summaryDiv = _xhtml.CreateElement("div");
            a = _xhtml.CreateAttribute("class");
            a.Value = "summary";
            summaryDiv.Attributes.Append(a);

            a = _xhtml.CreateAttribute("style");
            a.Value = "text-align: center";
            summaryDiv.Attributes.Append(a);

            body.AppendChild(summaryDiv);

            // BuildSummary fills the div in place after it is already attached to body, so its
            // contents appear without a further append.
            BuildSummary(summaryDiv, testRun);

            body.AppendChild(summaryDiv);
            body.AppendChild(_xhtml.CreateElement("hr"));

            XmlNode tableDiv = _xhtml.CreateElement("div");
            a = _xhtml.CreateAttribute("class");
            a.Value = "table";
            tableDiv.Attributes.Append(a);

            body.AppendChild(tableDiv);

            // The returned dictionary maps each test case's name and stamp to the link name used
            // in its table row.
            StringDictionary dict = BuildTable(tableDiv, testRun);

            body.AppendChild(tableDiv);

            body.AppendChild(_xhtml.CreateElement("hr"));

            XmlNode logDiv = _xhtml.CreateElement("div");
            a = _xhtml.CreateAttribute("class");
            a.Value = "log";
            logDiv.Attributes.Append(a);

            body.AppendChild(logDiv);

            // Uses the same dictionary, so each log entry's anchor name equals the href of its
            // table row.
            BuildLog(logDiv, testRun, dict);
        }

        /// <summary>
        /// Counts each testCase child of the run by outcome and, when levels are present, by level.
        /// It then writes a bordered summary table followed by the device profile's HTML. Rows
        /// appear in the order script failures, failures, passes, warnings, NA and total, and each
        /// outcome row may be followed by Baseline, Recommended and Optional breakdown rows.
        /// </summary>
        private void BuildSummary(XmlNode div, XmlNode testRun)
        {
            XmlNode summary = _xhtml.CreateElement("table");
            XmlAttribute a = _xhtml.CreateAttribute("border");
            a.Value = "1";
            summary.Attributes.Append(a);

            a = _xhtml.CreateAttribute("style");
            a.Value = "background-color: white; text-indent: 8pt";
            summary.Attributes.Append(a);

            XmlNode caption = _xhtml.CreateElement("caption");
            a = _xhtml.CreateAttribute("style");
            a.Value = "font-size: larger; font-weight: bold; font-style: italic; align: left";
            caption.Attributes.Append(a);
            caption.InnerText = "Test Run Summary";
            summary.AppendChild(caption);

            XmlNode tb = _xhtml.CreateElement("tbody");
            summary.AppendChild(tb);

            // scriptIssues counts test cases that have no result element. The f, p, w and n
            // prefixes split failures, passes, warnings and NA by level: Requirement takes level
            // mandatory, Recommended takes should and Optional takes optional.
            int scriptIssues = 0;
            int failures = 0;
            int passed = 0;
            int warnings = 0;
            int na = 0;
            int total = 0;
            int fRequirement = 0;
            int fRecommended = 0;
            int fOptional = 0;
            int pRequirement = 0;
            int pRecommended = 0;
            int pOptional = 0;
            int wRequirement = 0;
            int wRecommended = 0;
            int wOptional = 0;
            int nRequirement = 0;
            int nRecommended = 0;
            int nOptional = 0;
            // Set true by the first testCase that has a level attribute and never set back, so
            // level counting runs from that case onward. It also decides whether the breakdown
            // rows are written at all.
            bool usingLevels = false;
            // This default is used when no child of the run has a supported device profile name;
            // if several do, the last one replaces the earlier ones.
            IDeviceProfileParser deviceProfileParser = new DeviceProfileParserFactory.DefaultDeviceProfileParser();

            // Single pass over the run's direct children; nested elements are not searched.
            foreach (XmlNode tc in testRun.ChildNodes)
            {
                if (tc.Name == "testCase")
                {
                    XmlAttribute level = tc.Attributes.GetNamedItem("level") as XmlAttribute;
                    string lv = "";

                    if (level != null)
                    {
                        // Lowercased so that levels such as Mandatory or MANDATORY match the
                        // comparisons below. A case without a level attribute matches none of the
                        // level names, so even after usingLevels is set it adds only to the
                        // outcome counts.
                        lv = level.Value.ToLower();
                        usingLevels = true;
                    }

                    // A missing result element counts as a script issue, not as a failure, and
                    // total is still incremented for it.
                    XmlNode res = tc.SelectSingleNode("result");
                    if (res == null)
                    {
                        scriptIssues++;
                    }
                    else
                    {
                        // The outcome comes from the result's test attribute. A level other than
                        // mandatory, should or optional adds only to the outcome count, so the
                        // breakdown rows need not sum to it. Example: a mandatory Pass, a should
                        // Fail and a case with no result give passed 1 with pRequirement 1,
                        // failures 1 with fRecommended 1, scriptIssues 1 and total 3.
                        switch (DeterminePassedFailedException(tc))
                        {
                            case TestResult.None:
                                scriptIssues++;
                                break;

                            case TestResult.Passed:
                                passed++;
                                if (usingLevels)
                                {
                                    if (lv == "mandatory")
                                        pRequirement++;
                                    else if (lv == "should")
                                        pRecommended++;
                                    else if (lv == "optional")
                                        pOptional++;
                                }
                                break;

                            case TestResult.NA:
                                na++;
                                if (usingLevels)
                                {
                                    if (lv == "mandatory")
                                        nRequirement++;
                                    else if (lv == "should")
                                        nRecommended++;
                                    else if (lv == "optional")
                                        nOptional++;
                                }
                                break;

                            case TestResult.Warning:
                                warnings++;
                                if (usingLevels)
                                {
                                    if (lv == "mandatory")
                                        wRequirement++;
                                    else if (lv == "should")
                                        wRecommended++;
                                    else if (lv == "optional")
                                        wOptional++;
                                }
                                break;

                            case TestResult.Failed:
                                failures++;
                                if (usingLevels)
                                {
                                    if (lv == "mandatory")
                                        fRequirement++;
                                    else if (lv == "should")
                                        fRecommended++;
                                    else if (lv == "optional")
                                        fOptional++;
                                }
                                break;
                        }
                    }
                    // Every testCase adds to exactly one of the outcome counts or to scriptIssues,
                    // so total equals passes plus failures plus warnings plus NA plus script
                    // issues.
                    total++;
                }
                else if (DeviceProfileParserFactory.SupportedDeviceProfiles.Contains(tc.Name))
                {
                    //
                    // Create a device profile parser for the device profile.
                    //

                    deviceProfileParser = DeviceProfileParserFactory.CreateDeviceProfileParser(tc);
                }
            }

            XmlNode tr = null;
            XmlNode td = null;

            // This row needs both the constructor flag and at least one case without a result.
            // Without levels, those cases are counted in the total but get no row of their own.
            if (_useLevels && scriptIssues > 0)
            {
                tr = _xhtml.CreateElement("tr");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-weight: bold; font-style: italic; color: blue";
                tr.Attributes.Append(a);
                td = _xhtml.CreateElement("td");
                td.InnerText = "Script Failures:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = scriptIssues.ToString();
                tr.AppendChild(td);
                tb.AppendChild(tr);
            }

            tr = _xhtml.CreateElement("tr");
            a = _xhtml.CreateAttribute("style");
            a.Value = "font-weight: bold; font-style: italic; color: red";
            tr.Attributes.Append(a);
            td = _xhtml.CreateElement("td");
            td.InnerText = "Failures:";
            tr.AppendChild(td);
            td = _xhtml.CreateElement("td");
            td.InnerText = failures.ToString();
            tr.AppendChild(td);
            tb.AppendChild(tr);

            // Breakdown rows need the constructor flag and at least one leveled case. Baseline
            // shows the mandatory count, Recommended the should count and Optional the optional
            // count, indented under the Failures row.
            if (usingLevels && _useLevels)
            {
                tr = _xhtml.CreateElement("tr");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-weight: bold; font-style: italic; color: red; text-indent: 18pt";
                tr.Attributes.Append(a);
                td = _xhtml.CreateElement("td");
                td.InnerText = "Baseline:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = fRequirement.ToString();
                tr.AppendChild(td);
                tb.AppendChild(tr);

                tr = _xhtml.CreateElement("tr");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-weight: bold; font-style: italic; color: red; text-indent: 18pt";
                tr.Attributes.Append(a);
                td = _xhtml.CreateElement("td");
                td.InnerText = "Recommended:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = fRecommended.ToString();
                tr.AppendChild(td);
                tb.AppendChild(tr);

                tr = _xhtml.CreateElement("tr");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-weight: bold; font-style: italic; color: red; text-indent: 18pt";
                tr.Attributes.Append(a);
                td = _xhtml.CreateElement("td");
                td.InnerText = "Optional:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = fOptional.ToString();
                tr.AppendChild(td);
                tb.AppendChild(tr);
            }

            tr = _xhtml.CreateElement("tr");
            a = _xhtml.CreateAttribute("style");
            a.Value = "font-weight: bold; font-style: italic; color: green";
            tr.Attributes.Append(a);
            td = _xhtml.CreateElement("td");
            td.InnerText = "Passes:";
            tr.AppendChild(td);
            td = _xhtml.CreateElement("td");
            td.InnerText = passed.ToString();
            tr.AppendChild(td);
            tb.AppendChild(tr);

            // The same breakdown for passes, in green to match the Passes row.
            if (usingLevels && _useLevels)
            {
                tr = _xhtml.CreateElement("tr");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-weight: bold; font-style: italic; color: green; text-indent: 18pt";
                tr.Attributes.Append(a);
                td = _xhtml.CreateElement("td");
                td.InnerText = "Baseline:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = pRequirement.ToString();
                tr.AppendChild(td);
                tb.AppendChild(tr);

                tr = _xhtml.CreateElement("tr");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-weight: bold; font-style: italic; color: green; text-indent: 18pt";
                tr.Attributes.Append(a);
                td = _xhtml.CreateElement("td");
                td.InnerText = "Recommended:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = pRecommended.ToString();
                tr.AppendChild(td);
                tb.AppendChild(tr);

                tr = _xhtml.CreateElement("tr");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-weight: bold; font-style: italic; color: green; text-indent: 18pt";
                tr.Attributes.Append(a);
                td = _xhtml.CreateElement("td");
                td.InnerText = "Optional:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = pOptional.ToString();
                tr.AppendChild(td);
                tb.AppendChild(tr);
            }

            tr = _xhtml.CreateElement("tr");
            a = _xhtml.CreateAttribute("style");
            a.Value = "font-weight: bold; font-style: italic; color: blue";
            tr.Attributes.Append(a);
            td = _xhtml.CreateElement("td");
            td.InnerText = "Warnings:";
            tr.AppendChild(td);
            td = _xhtml.CreateElement("td");
            td.InnerText = warnings.ToString();
            tr.AppendChild(td);
            tb.AppendChild(tr);

            // The same breakdown for warnings, in blue to match the Warnings row.
            if (usingLevels && _useLevels)
            {
                tr = _xhtml.CreateElement("tr");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-weight: bold; font-style: italic; color: blue; text-indent: 18pt";
                tr.Attributes.Append(a);
                td = _xhtml.CreateElement("td");
                td.InnerText = "Baseline:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = wRequirement.ToString();
                tr.AppendChild(td);
                tb.AppendChild(tr);

                tr = _xhtml.CreateElement("tr");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-weight: bold; font-style: italic; color: blue; text-indent: 18pt";
                tr.Attributes.Append(a);
                td = _xhtml.CreateElement("td");
                td.InnerText = "Recommended:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = wRecommended.ToString();
                tr.AppendChild(td);
                tb.AppendChild(tr);

                tr = _xhtml.CreateElement("tr");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-weight: bold; font-style: italic; color: blue; text-indent: 18pt";
                tr.Attributes.Append(a);
                td = _xhtml.CreateElement("td");
                td.InnerText = "Optional:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = wOptional.ToString();
                tr.AppendChild(td);
                tb.AppendChild(tr);
            }

            tr = _xhtml.CreateElement("tr");
            a = _xhtml.CreateAttribute("style");
            a.Value = "font-weight: bold; font-style: italic; color: black";
            tr.Attributes.Append(a);
            td = _xhtml.CreateElement("td");
            td.InnerText = "NA:";
            tr.AppendChild(td);
            td = _xhtml.CreateElement("td");
            td.InnerText = na.ToString();
            tr.AppendChild(td);
            tb.AppendChild(tr);

            // The same breakdown for NA results, in black.
            if (usingLevels && _useLevels)
            {
                tr = _xhtml.CreateElement("tr");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-weight: bold; font-style: italic; color: black; text-indent: 18pt";
                tr.Attributes.Append(a);
                td = _xhtml.CreateElement("td");
                td.InnerText = "Baseline:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = nRequirement.ToString();
                tr.AppendChild(td);
                tb.AppendChild(tr);

                tr = _xhtml.CreateElement("tr");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-weight: bold; font-style: italic; color: black; text-indent: 18pt";
                tr.Attributes.Append(a);
                td = _xhtml.CreateElement("td");
                td.InnerText = "Recommended:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = nRecommended.ToString();
                tr.AppendChild(td);
                tb.AppendChild(tr);

                tr = _xhtml.CreateElement("tr");
                a = _xhtml.CreateAttribute("style");
                a.Value = "font-weight: bold; font-style: italic; color: black; text-indent: 18pt";
                tr.Attributes.Append(a);
                td = _xhtml.CreateElement("td");
                td.InnerText = "Optional:";
                tr.AppendChild(td);
                td = _xhtml.CreateElement("td");
                td.InnerText = nOptional.ToString();
                tr.AppendChild(td);
                tb.AppendChild(tr);
            }

            // The Total row is always written; a run with no test cases shows 0 in every count
            // row.
            tr = _xhtml.CreateElement("tr");
            a = _xhtml.CreateAttribute("style");
            a.Value = "font-weight: bold; font-style: italic; color: black";
            tr.Attributes.Append(a);
            td = _xhtml.CreateElement("td");
            td.InnerText = "Total:";
            tr.AppendChild(td);
            td = _xhtml.CreateElement("td");
            td.InnerText = total.ToString();
            tr.AppendChild(td);
            tb.AppendChild(tr);

            //
            // Add the Summary Table
            //
            div.AppendChild(summary);

            //
            // Show the Device Profile
            //
            string device = deviceProfileParser.GetDeviceProfileHTML();

            XmlNode profile = _xhtml.CreateElement("div");
            // The InnerXml setter parses the profile text as XML, so GetDeviceProfileHTML has to
            // return well-formed markup or an XmlException is thrown. The div goes below the
            // summary table in the same section.
            profile.InnerXml = device;

            div.AppendChild(profile);
        }

        /// <summary>
        /// Builds the results table with one row per entry of SpecialSort's list and returns the
        /// dictionary that BuildLog needs. Each key is a case's name and stamp, and each value is a
        /// link name.
        /// </summary>
        private StringDictionary BuildTable(XmlNode tableDiv, XmlNode testRun)
        {
            XmlNode table = _xhtml.CreateElement("table");
            XmlAttribute a = _xhtml.CreateAttribute("border");
            a.Value = "2";
            table.Attributes.Append(a);

            a = _xhtml.CreateAttribute("style");
            a.Value = "background-color: white; color: black";
            table.Attributes.Append(a);

            XmlNode caption = _xhtml.CreateElement("caption");
            a = _xhtml.CreateAttribute("style");
            a.Value = "font-size: larger; font-weight: bold; font-style: italic";
            caption.Attributes.Append(a);
            caption.InnerText = "Test Run Results";

            table.AppendChild(caption);

            // Column widths always total 100 percent. With levels the widths are 30, 10, 10, 10
            // and 40. Without levels the 10 percent Level column is created but not appended, and
            // the first and last columns widen to 35 and 45, giving 35, 10, 10 and 45.
            XmlNode colgrp = _xhtml.CreateElement("colgroup");
            XmlNode col = _xhtml.CreateElement("col");
            a = _xhtml.CreateAttribute("width");
            if (_useLevels)
            {
                a.Value = "30%";
            }
            else
            {
                a.Value = "35%";
            }
            col.Attributes.Append(a);
            colgrp.AppendChild(col);

            col = _xhtml.CreateElement("col");
            a = _xhtml.CreateAttribute("width");
            a.Value = "10%";
            col.Attributes.Append(a);
            if (_useLevels)
                colgrp.AppendChild(col);

            col = _xhtml.CreateElement("col");
            a = _xhtml.CreateAttribute("width");
            a.Value = "10%";
            col.Attributes.Append(a);
            colgrp.AppendChild(col);

            col = _xhtml.CreateElement("col");
            a = _xhtml.CreateAttribute("width");
            a.Value = "10%";
            col.Attributes.Append(a);
            colgrp.AppendChild(col);

            col = _xhtml.CreateElement("col");
            a = _xhtml.CreateAttribute("width");
            if (_useLevels)
            {
                a.Value = "40%";
            }
            else
            {
                a.Value = "45%";
            }
            col.Attributes.Append(a);
            colgrp.AppendChild(col);

            table.AppendChild(colgrp);

            // Header cells follow the order of the cells BuildTableRow writes: title, version,
            // level when levels are on, pass or fail, then comments.
            XmlNode thead = _xhtml.CreateElement("thead");
            a = _xhtml.CreateAttribute("style");
            a.Value = "background-color: black; color: white";
            thead.Attributes.Append(a);
            XmlNode tr = _xhtml.CreateElement("tr");
            a = _xhtml.CreateAttribute("style");
            a.Value = "font-weight: bold; font-style: italic; font-size: larger";
            tr.Attributes.Append(a);
            XmlNode th = _xhtml.CreateElement("th");
            th.InnerText = "Test Case Title";
            tr.AppendChild(th);
            tr.Attributes.Append(a);
            th = _xhtml.CreateElement("th");
            th.InnerText = "Version";
            tr.AppendChild(th);
            tr.Attributes.Append(a);
            if (_useLevels)
            {
                th = _xhtml.CreateElement("th");
                th.InnerText = "Level";
                tr.AppendChild(th);
                tr.Attributes.Append(a);
            }
            th = _xhtml.CreateElement("th");
            th.InnerText = "Pass/Fail";
            tr.AppendChild(th);
            tr.Attributes.Append(a);
            th = _xhtml.CreateElement("th");
            th.InnerText = "Result Comments";
            tr.AppendChild(th);
            thead.AppendChild(tr);
            table.AppendChild(thead);

            XmlNode tbody = _xhtml.CreateElement("tbody");
            a = _xhtml.CreateAttribute("style");
            a.Value = "font-size: smaller";
            tbody.Attributes.Append(a);
            table.AppendChild(tbody);

            // BuildTableRow fills this dictionary. A StringDictionary compares keys without regard
            // to case and throws an ArgumentException on a second Add of the same key.
            StringDictionary dict = new StringDictionary();

            // Null entries from SpecialSort are skipped here and in BuildLog, which calls
            // SpecialSort the same way on the same children.
            List<XmlNode> test_cases = SpecialSort(testRun.ChildNodes);

            foreach (XmlNode tc in test_cases)
            {
                if (tc != null)
                {
                    BuildTableRow(tbody, tc, dict);
                }
            }
            tableDiv.AppendChild(table);

            return dict;
        }

        /// <summary>
        /// Writes one table row and registers the test case's link name in dict under its name, an
        /// underscore and its stamp. The node must have a name attribute.
        /// </summary>
        private void BuildTableRow(XmlNode tbody, XmlNode tc, StringDictionary dict)
        {
            string name = tc.Attributes.GetNamedItem("name").Value;
            XmlNode stamp = tc.Attributes.GetNamedItem("stamp");
            DateTime now = DateTime.Now;

            if (stamp != null)
                DateTime.Parse(tc.Attributes.GetNamedItem("stamp").Value);

            // These defaults are shown when the matching attribute or element is absent. With
            // levels on, a case with no result element reads Script Failure; without levels it
            // reads Unknown Failure.
            string level = "(unknown)";
            string version = "(unknown)";
            string result = "Script Failure";
            string comment = "None.";

            // Read once, so the same name goes into the href below and into dict for the matching
            // log anchor.
            string link = NextLink;

            // A missing stamp adds nothing after the underscore, so a case named Login without a
            // stamp has the key Login_. Two cases with the same name and stamp, or the same name
            // and no stamps, produce the same key, and Add throws.
            dict.Add(name + "_" + stamp?.Value, link);

            if (!_useLevels)
                result = "Unknown Failure.";

            if (tc.SelectSingleNode("result") != null)
            {
                // The label is the test attribute with ed appended, so Pass becomes Passed and
                // Fail becomes Failed, while Warning becomes Warninged and NA becomes NAed. The
                // result element must have a test attribute.
                result = tc.SelectSingleNode("result").Attributes.GetNamedItem("test").InnerText + "ed";

                if (tc.SelectSingleNode("result/comment") != null)
                    comment = tc.SelectSingleNode("result/comment").InnerText;
            }

            if (tc.Attributes.GetNamedItem("scriptVersion") != null)
                version = tc.Attributes.GetNamedItem("scriptVersion").InnerText;

            if (tc.Attributes.GetNamedItem("level") != null)
                level = tc.Attributes.GetNamedItem("level").InnerText;

            XmlNode tr = _xhtml.CreateElement("tr");
            XmlNode td = _xhtml.CreateElement("td");
            XmlAttribute a = _xhtml.CreateAttribute("style");
            a.Value = "font-weight: bold";
            td.Attributes.Append(a);
            XmlNode acref = _xhtml.CreateElement("a");
            a = _xhtml.CreateAttribute("href");
            a.Value = "#" + link;
            acref.Attributes.Append(a);
            acref.InnerText = name;
            td.AppendChild(acref);
            tr.AppendChild(td);

            td = _xhtml.CreateElement("td");
            td.InnerText = version;
            tr.AppendChild(td);

            // The Level cell is written only with levels on, which keeps the row's cell count
            // equal to the header's.
            if (_useLevels)
            {
                td = _xhtml.CreateElement("td");
                td.InnerText = level;
                tr.AppendChild(td);
            }

            td = _xhtml.CreateElement("td");
            a = _xhtml.CreateAttribute("style");
            a.Value = "font-weight: bold";

            // Only the exact texts Passed and Failed get green or red. Every other text, including
            // the defaults and the Warning and NA labels, is blue; a test value of fail gives
            // failed, which is also blue because the comparison is case-sensitive.
            if (result == "Passed")
                a.Value += "; color: green";
            else if (result == "Failed")
                a.Value += "; color: red";
            else
                a.Value += "; color: blue";

            td.Attributes.Append(a);
            td.InnerText = result;
            tr.AppendChild(td);

            td = _xhtml.CreateElement("td");
            td.InnerText = comment;
            tr.AppendChild(td);

            tbody.AppendChild(tr);
        }

        /// <summary>
        /// Writes a heading and then one log entry for each non-null test case, in the order
        /// SpecialSort returns them. Each entry's anchor name is looked up in dict.
        /// </summary>
        private void BuildLog(XmlNode logDiv, XmlNode testRun, StringDictionary dict)
        {
            XmlNode h = _xhtml.CreateElement("h2");
            h.InnerText = "Test Results Log Entries";

            logDiv.AppendChild(h);

            List<XmlNode> test_cases = SpecialSort(testRun.ChildNodes);

            foreach (XmlNode tc in test_cases)
            {
                if (tc != null)
                {
                    BuildLogEntry(logDiv, tc, dict);
                }
            }
        }

        /// <summary>
        /// Writes an anchor named after the case's link and a header with the name, level, version
        /// and annotation. After the header comes a boxed list of the case's result and log
        /// children with their times.
        /// </summary>
        private void BuildLogEntry(XmlNode logDiv, XmlNode tc, StringDictionary dict)
        {
            string name = tc.Attributes.GetNamedItem("name").InnerText;
            // The key is formed exactly as in BuildTableRow, from the name, an underscore and the
            // stamp, so the anchor name matches the table row's href. BuildTableRow must already
            // have added it.
            string link = dict[name + "_" + tc.Attributes.GetNamedItem("stamp")?.Value];

            XmlNode textNode = null;

            XmlNode hline = _xhtml.CreateElement("a");
            XmlAttribute a = _xhtml.CreateAttribute("name");
            a.Value = link;
            hline.Attributes.Append(a);
            logDiv.AppendChild(hline);

            // The header span starts with a br, so each entry begins on its own line after the
            // previous entry's box.
            XmlNode div = _xhtml.CreateElement("span");
            a = _xhtml.CreateAttribute("style");
            a.Value = "font-size: larger; font-weight: bold";
            div.Attributes.Append(a);
            XmlNode ut = _xhtml.CreateElement("u");
            ut.InnerText = "Test Case: " + name;
            div.AppendChild(_xhtml.CreateElement("br"));
            div.AppendChild(ut);

            // The level line needs both the attribute and the constructor flag, whereas the
            // version line below depends only on the attribute.
            if ((tc.Attributes.GetNamedItem("level") != null) && _useLevels)
            {
                textNode = _xhtml.CreateTextNode("Script Requirements Level: " + tc.Attributes.GetNamedItem("level").Value);
                div.AppendChild(_xhtml.CreateElement("br"));
                div.AppendChild(textNode);
            }

            if (tc.Attributes.GetNamedItem("scriptVersion") != null)
            {
                textNode = _xhtml.CreateTextNode("Script Version: " + tc.Attributes.GetNamedItem("scriptVersion").Value);
                div.AppendChild(_xhtml.CreateElement("br"));
                div.AppendChild(textNode);
            }

            // Only the first userComment child is shown as the annotation, and the entry loop
            // below skips every userComment child. The text goes into a text node, so any markup
            // in it is written out as plain text.
            XmlNode userComment = tc.SelectSingleNode("userComment");
            if (userComment != null)
            {
                textNode = _xhtml.CreateTextNode("Annotation: ");
                div.AppendChild(_xhtml.CreateElement("br"));
                div.AppendChild(textNode);

                XmlNode span = _xhtml.CreateElement("span");
                a = _xhtml.CreateAttribute("style");
                a.Value = "color: red; font-style: italic";

                textNode = _xhtml.CreateTextNode(userComment.InnerText);

                span.Attributes.Append(a);
                span.AppendChild(textNode);

                div.AppendChild(span);
            }

            logDiv.AppendChild(div);

            // The box holds the case's result and log entries, so they stand apart from the header
            // above.
            XmlNode block = _xhtml.CreateElement("blockquote");
            a = _xhtml.CreateAttribute("style");
            a.Value = "background-color: white; border: thin solid black";
            block.Attributes.Append(a);

            // Walks the children in document order, so results and logs appear interleaved as
            // recorded. Children named anything other than result or log produce no output.
            foreach (XmlNode entry in tc.ChildNodes)
            {
                if (entry.Name == "userComment")
                    continue;

                // An entry without a stamp shows the current time, and only the time of day is
                // printed, in format T.
                XmlNode stamp = entry.Attributes.GetNamedItem("stamp");
                DateTime now = DateTime.Now;

                if (stamp != null)
                    now = DateTime.Parse(entry.Attributes.GetNamedItem("stamp").InnerText);

                if (entry.Name == "result")
                {
                    string comment = "None.";
                    // Uppercased after ed is appended, so Pass prints as PASSED and Fail as
                    // FAILED.
                    string result = entry.Attributes.GetNamedItem("test").InnerText + "ed";
                    result = result.ToUpper();

                    if (entry.SelectSingleNode("comment") != null)
                        comment = entry.SelectSingleNode("comment").InnerText;

                    XmlNode span = _xhtml.CreateElement("span");
                    a = _xhtml.CreateAttribute("style");
                    a.Value = "font-weight: bold; line-height: 100%";
                    span.Attributes.Append(a);
                    span.InnerText = now.ToString("T") + ": " + result + ": " + comment;
                    block.AppendChild(span);
                    block.AppendChild(_xhtml.CreateElement("br"));
                }
                else if (entry.Name == "log")
                {
                    // A log entry must carry a level attribute. Its text is split on newline
                    // characters, and each trimmed line becomes its own line in the span.
                    string level = entry.Attributes.GetNamedItem("level").InnerText;
                    string logtext = entry.InnerText;
                    string[] lines = logtext.Split('\n');

                    XmlNode span = _xhtml.CreateElement("span");
                    a = _xhtml.CreateAttribute("style");

                    // The level is matched without regard to case. Any other level leaves the
                    // style attribute with no color or line height.
                    switch (level.ToLower())
                    {
                        case "debug":
                            a.Value = "color: green; line-height: 100%";
                            break;

                        case "information":
                            a.Value = "color: navy; line-height: 100%";
                            break;

                        case "warning":
                            a.Value = "color: maroon; line-height: 100%";
                            break;

                        case "error":
                            a.Value = "color: red; line-height: 100%";
                            break;
                    }

                    span.Attributes.Append(a);
                    // InnerText replaces the span's content with the time and level prefix before
                    // the lines are appended.
                    span.InnerText = now.ToString("T") + ": " + level + ": ";

                    foreach (string line in lines)
                    {
                        // Ampersands are escaped first because the next two replacements insert
                        // ampersands of their own, which must not be escaped again; a less-than
                        // sign therefore ends up as &lt; and not &amp;lt;. Trim also drops a
                        // trailing carriage return left by Windows line endings.
                        string newstring = line.Trim().Replace("&", "&amp;");
                        newstring      = newstring.Replace("<", "&lt;");
                        newstring      = newstring.Replace(">", "&gt;");

                        // The span's InnerXml is read back and reparsed for each line, so the
                        // escaping above keeps log text from being read as markup. Each line ends
                        // in a br; a log of three lines gives three br elements after the prefix,
                        // and a trailing newline adds one more.
                        span.InnerXml = span.InnerXml + newstring + "<br />";
                    }

                    block.AppendChild(span);
                }
            }

            // The box is appended even when the case has no result or log children, in which case
            // it is empty.
            logDiv.AppendChild(block);
        }

        /// <summary>
        /// Determines whether a test case has passed or failed.
        /// </summary>
        /// <param name="tc">The test case node to examine, </param>
        /// <returns>An enumerated value indicating Passed, Failed, Warning, NA, or no result at all.</returns>
        private TestResult DeterminePassedFailedException(XmlNode tc)
        {
            // Only the first result child is examined. Whenever a result element exists it must
            // carry a test attribute, because that attribute's InnerText is read directly.
            XmlNode result = tc.SelectSingleNode("result");
            if (result == null)
            {
                return TestResult.None;
            }

            // Matching is exact and case-sensitive, and only Pass, NA and Warning are recognised.
            // Any other value, such as Fail or pass, falls through to Failed.
            if (result.Attributes.GetNamedItem("test").InnerText == "Pass")
            {
                return TestResult.Passed;
            }

            if (result.Attributes.GetNamedItem("test").InnerText == "NA")
            {
                return TestResult.NA;
            }

            if (result.Attributes.GetNamedItem("test").InnerText == "Warning")
            {
                return TestResult.Warning;
            }

            return TestResult.Failed;
        }

        /// <summary>
        /// None marks a test case with no result element, which BuildSummary counts as a script
        /// issue.
        /// </summary>
        private enum TestResult
        {
            None,
            Passed,
            Failed,
            Warning,
            NA
        }
        #endregion
    }
}
