/*
 * Reads methodResult elements and renders them as HTML tables. ParseMethodResultsNode groups
 * results by profile, across any number of methodResults elements, into a dictionary the caller
 * owns. BuildSummaryTableHead opens a summary table and AddRowToSummaryTable fills it, with
 * columns taken from one of three fixed method lists chosen by device class. Neither adds the
 * closing table tag. AddMethodResultsHTML instead lists one node's results in document order as a
 * complete table. ResultCell colors every result cell by its value.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;

namespace TestResultsReader
{
    /// <summary>
    /// The result of one method tried on a media profile: a methodResult element (profile, method, result)
    /// inside a test case's methodResults element.
    /// </summary>
    public class MethodResult
    {
        public const string METHOD_RESULTS_TAG_NAME = "methodResults";
        private const string METHOD_RESULT_TAG_NAME = "methodResult";

        // The methods of each device class, named after the columns of the summary tables' headers.
        private static readonly string[] DMS_METHODS =
        {
            "Http", "Trans", "Stall", "Range", "Time", "FF-PS", "SF-PS", "FB-PS", "SB-PS"
        };
        /// <summary>
        /// A result whose method attribute matches none of the chosen list's names never appears in
        /// a summary column.
        /// </summary>
        private static readonly string[] DMR_METHODS =
        {
            "Play", "Stop", "Pause-Stall", "Pause-Range", "Pause-Time",
            "Seek-Byte", "Seek-Time", "Seek-Ctrl Byte", "Seek-Ctrl Time",
            "FF-Range", "FF-Time", "FF-PS", "SF-Range", "SF-Stall", "SF-PS",
            "FB-Range", "FB-Time", "FB-PS", "SB-Range", "SB-PS"
        };
        /// <summary>
        /// Used for any device class other than DMS or DMR, including null or empty.
        /// </summary>
        private static readonly string[] DEFAULT_METHODS =
        {
            "Play", "Stop", "Pause/Release-Stall", "Pause/Release-Range", "Pause/Release-Time",
            "Seek-Range", "Seek-Time", "FF-Byte", "FF-Time", "FF-PS", "SF-Byte", "SF-Stall", "SF-PS",
            "FB-Byte", "FB-Time", "FB-PS", "SB-Byte", "SB-PS"
        };

        public string Profile { get; private set; }
        public string Method { get; private set; }
        public string Result { get; private set; }

        private MethodResult(XmlNode node)
        {
            // A missing attribute reads as an empty string, so results without a profile attribute
            // are grouped under the empty key.
            Profile = Attribute(node, "profile");
            Method = Attribute(node, "method");
            Result = Attribute(node, "result");
        }

        /// <summary>
        /// Adds the results of a methodResults element to the results gathered per media profile.
        /// </summary>
        public static void ParseMethodResultsNode(Dictionary<string, List<MethodResult>> results, XmlNode node)
        {
            foreach (XmlNode child in node.SelectNodes(METHOD_RESULT_TAG_NAME))
            {
                MethodResult result = new MethodResult(child);
                // The dictionary may already hold lists from earlier methodResults elements. These
                // are extended, and a new list is created only the first time a profile is seen.
                if (!results.ContainsKey(result.Profile))
                {
                    results[result.Profile] = new List<MethodResult>();
                }
                results[result.Profile].Add(result);
            }
        }

        /// <summary>
        /// Opens the summary table: a Profile column and a column per method of the device class.
        /// </summary>
        public static string BuildSummaryTableHead(string deviceClass)
        {
            // Header names are appended without encoding; they come only from the fixed lists
            // above.
            StringBuilder head = new StringBuilder("<table border='1'><tr><th>Profile</th>");
            foreach (string method in MethodsOf(deviceClass))
            {
                head.Append("<th>" + method + "</th>");
            }
            head.Append("</tr>");
            return head.ToString();
        }

        /// <summary>
        /// Adds a row per media profile with the result of each method, blank where it was not tried.
        /// </summary>
        public static string AddRowToSummaryTable(string table, Dictionary<string, List<MethodResult>> results, string deviceClass)
        {
            // Builds a new string from the given table text and returns it, leaving the argument
            // unchanged.
            StringBuilder rows = new StringBuilder(table);
            foreach (KeyValuePair<string, List<MethodResult>> profile in results)
            {
                rows.Append("<tr><td>" + WebUtility.HtmlEncode(profile.Key) + "</td>");
                foreach (string method in MethodsOf(deviceClass))
                {
                    // FindLast lets a later result for the same profile and method override an
                    // earlier one, so Play results of Fail then Pass give a Pass cell.
                    MethodResult result = profile.Value.FindLast(r => string.Equals(r.Method, method, StringComparison.OrdinalIgnoreCase));
                    // Every row gets one cell per column, so the rows line up with a head built
                    // for the same device class.
                    rows.Append(result == null ? "<td></td>" : result.ResultCell());
                }
                rows.Append("</tr>");
            }
            return rows.ToString();
        }

        /// <summary>
        /// Lists a test case's method results.
        /// </summary>
        public static void AddMethodResultsHTML(StringBuilder builder, XmlNode node)
        {
            // Unlike the summary, this lists every methodResult, including repeated methods and
            // methods that appear in no list.
            builder.Append("<table border='1'><tr><th>Profile</th><th>Method</th><th>Result</th></tr>");
            foreach (XmlNode child in node.SelectNodes(METHOD_RESULT_TAG_NAME))
            {
                MethodResult result = new MethodResult(child);
                builder.Append("<tr><td>" + WebUtility.HtmlEncode(result.Profile) + "</td><td>" + WebUtility.HtmlEncode(result.Method) + "</td>");
                builder.Append(result.ResultCell() + "</tr>");
            }
            builder.Append("</table>");
        }

        private static string[] MethodsOf(string deviceClass)
        {
            // The match ignores case, so dms and DMS pick the same list.
            if (string.Equals(deviceClass, "DMS", StringComparison.OrdinalIgnoreCase))
            {
                return DMS_METHODS;
            }
            if (string.Equals(deviceClass, "DMR", StringComparison.OrdinalIgnoreCase))
            {
                return DMR_METHODS;
            }
            return DEFAULT_METHODS;
        }

        private string ResultCell()
        {
            string color = "black";
            // These comparisons are case-sensitive, so a result of 'pass' keeps the black default.
            if (Result == "Pass")
            {
                color = "green";
            }
            else if (Result == "Fail")
            {
                color = "red";
            }
            else if (Result == "Warning")
            {
                color = "blue";
            }
            // Only the fixed color names reach the style attribute, and the result text itself is
            // HTML-encoded.
            return "<td style=\"color: " + color + "\">" + WebUtility.HtmlEncode(Result) + "</td>";
        }

        private static string Attribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? "" : attribute.Value;
        }
    }
}
