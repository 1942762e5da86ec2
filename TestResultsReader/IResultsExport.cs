using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace TestResultsReader
{
    /// <summary>
    /// Base class of the exporters that write a test results document in another format.
    /// </summary>
    public abstract class IResultsExport
    {
        /// <summary>
        /// Reads the test results document to export.
        /// </summary>
        public abstract void ImportTestResultsXml(XmlDocument results);

        /// <summary>
        /// Writes the exported document to the file.
        /// </summary>
        public abstract void Save(string filename);

        /// <summary>
        /// Gives the test cases among a test run's children, ordered by name, numeric parts compared as numbers
        /// (7.2.9 before 7.2.10).
        /// </summary>
        protected List<XmlNode> SpecialSort(XmlNodeList nodes)
        {
            // Only testCase elements are kept, and every one of them must carry a name attribute.
            return nodes.Cast<XmlNode>()
                .Where(node => node.Name == "testCase")
                .OrderBy(node => node.Attributes.GetNamedItem("name").Value, new TestCaseNameComparer())
                .ToList();
        }

        private class TestCaseNameComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                // Splitting on the digit runs puts text at even and numbers at odd positions.
                string[] xParts = Regex.Split(x, @"(\d+)");
                // A name that starts with a digit yields an empty first part, so digit runs still
                // sit at odd positions.
                string[] yParts = Regex.Split(y, @"(\d+)");
                for (int i = 0; i < xParts.Length && i < yParts.Length; i++)
                {
                    int result;
                    decimal xNumber, yNumber;
                    // Equal numbers with different text, such as "07" and "7", compare equal here,
                    // so the next part decides.
                    if (i % 2 == 1 && decimal.TryParse(xParts[i], out xNumber) && decimal.TryParse(yParts[i], out yNumber))
                    {
                        result = xNumber.CompareTo(yNumber);
                    }
                    else
                    {
                        result = string.Compare(xParts[i], yParts[i], StringComparison.OrdinalIgnoreCase);
                    }
                    if (result != 0)
                    {
                        return result;
                    }
                }
                // When all shared parts match, the name with fewer parts sorts first.
                return xParts.Length.CompareTo(yParts.Length);
            }
        }
    }
}
