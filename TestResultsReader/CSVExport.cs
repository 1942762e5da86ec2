/*
 * Turns a test-results XML document into CSV text, one block of quoted lines per test run, and
 * writes those blocks to disk. ImportTestResultsXml builds each run's text in memory and appends
 * it to a shared list. Save then writes a single file when one run was imported, or numbered files
 * when there are several. Runs accumulate across import calls, because nothing here clears the
 * list.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace TestResultsReader
{
    public class CSVExport : IResultsExport
    {
        #region Private Fields

        /// <summary>
        /// One CSV text per imported test run, in the order the runs were read. Save chooses
        /// between one file and numbered files from its count.
        /// </summary>
        private StringCollection _runs;
        private UTF8Encoding _utf8;
        /// <summary>
        /// When true, every line gets a Level field between the Version and Result fields.
        /// </summary>
        bool _useLevels = false;

        #endregion


        #region Constructors

        public CSVExport( bool useLevels )
        {
            _useLevels = useLevels;
            _utf8 = new UTF8Encoding();

            _runs = new StringCollection();
	    }
        #endregion

        /// <summary>
        /// Every child of the root except a signature element is treated as a test run. Each child
        /// of a run, whatever its element name, becomes one CSV line, and no header line is
        /// written.
        /// </summary>
        public override void ImportTestResultsXml( XmlDocument results )
        {
            // Add each TestRun entry to the list.

            foreach ( XmlNode testrun in results.DocumentElement.ChildNodes )
            {
                if( testrun.Name == "signature" ) { continue; }

                // Create a string to store this TestRun.

                StringBuilder rows = new StringBuilder();

                // Lines follow the order returned by the inherited SpecialSort, not the document
                // order.
                List<XmlNode> nodes = SpecialSort( testrun.ChildNodes );

                foreach ( XmlNode node in nodes )
                {
                    // Fetch the "name", "level" and "scriptVersion" attributes from the XmlNode.
                    // If no result exists, it's a script failure.

                    XmlAttribute attr = 
                        node.Attributes.GetNamedItem( "name" ) as XmlAttribute;

                    // Each entry is expected to carry a name attribute, which becomes the first
                    // field.
                    String title = attr.InnerText;
                    String level = "(unknown)";
                    String scriptVersion = "(unknown)";

                    if( _useLevels )
                    {
                        attr = node.Attributes.GetNamedItem( "level" ) as XmlAttribute;

                        if ( attr != null )
                        {
                            level = attr.InnerText;
                        }
                    }

                    attr = node.Attributes.GetNamedItem( "scriptVersion" ) as XmlAttribute;

                    if( attr != null )
                    {
                        scriptVersion = attr.InnerText;
                    }

                    String status = "Error";
                    String comments = "Script Failure.";

                    // If <result> exists, it overrides the default status and comments.

                    XmlNode result = node.SelectSingleNode( "result" );

                    if ( result != null )
                    {
                        // The test attribute gets "ed" appended, so test="pass" becomes "passed"
                        // and test="fail" becomes "failed". A result element is also expected to
                        // hold a comment child.
                        status = result.Attributes.GetNamedItem( 
                                        "test" ).InnerText + "ed";

                        comments = result.SelectSingleNode( "comment" ).InnerText;
                    }

                    // Build the CSV line for this test case.

                    rows.Append( "\"" + title.Replace( "\"", "\"\"" ) + "\"," );
                    // Each field is wrapped in quotes with inner quotes doubled, so a title He
                    // said "hi" is written as "He said ""hi""" followed by a comma. The last field
                    // ends the line with a newline instead of a comma.
                    rows.Append( "\"" + scriptVersion.Replace( "\"", "\"\"" ) + "\"," );

                    if( _useLevels )
                    {
                        rows.Append( "\"" + level.Replace( "\"", "\"\"" ) + "\"," );
                    }

                    rows.Append( "\"" + status.Replace( "\"", "\"\"" ) + "\"," );
                    rows.Append( "\"" + comments.Replace( "\"", "\"\"" ) + "\"" + Environment.NewLine );
                }

                _runs.Add( rows.ToString() );
            }
        }

        public override void Save( string filename )
        {
            FileStream filestream = null;

            // Several runs go to numbered files: for out.csv, run 1 is written to out-1.csv and
            // run 2 to out-2.csv. The name is split at its last dot, so the filename is expected
            // to contain one.
            if ( _runs.Count > 1 )
            {
                int runNumber = 1;
                String ext = "";
                String name = "";

                foreach( string run in _runs )
                {
                    ext = filename.Substring( filename.LastIndexOf( "." ) );
                    name = filename.Substring( 0, filename.LastIndexOf( "." ) ) + "-" + 
                            runNumber.ToString( "d" ) + ext;

                    try
                    {
                        // OpenWrite does not truncate an existing file, so deleting first stops a
                        // longer old file from leaving trailing bytes. Delete does nothing when
                        // the file is absent.
                        System.IO.File.Delete( name );
                        using ( filestream = System.IO.File.OpenWrite( name ) )
                        {
                            // The run is written as UTF-8 bytes, with no byte-order mark in front.
                            filestream.Write( _utf8.GetBytes( run ), 0, 
                                    _utf8.GetByteCount( run ) );
                        }
                    }
                    catch ( Exception ex )
                    {
                        // An error here stops the loop, so the numbered files already written stay
                        // on disk and later runs are not saved.
                        throw new ResultsExportException( "Failed to save the CSV file '" + name +
                                    "'!", ex );
                    }

                    ++runNumber;
                }
            }
            else if ( _runs.Count == 1 )
            {
                String content = _runs[ 0 ];

                try
                {
                    System.IO.File.Delete( filename );
                    using ( filestream = System.IO.File.OpenWrite( filename ) )
                    {
                        filestream.Write( _utf8.GetBytes( content ), 0, 
                                _utf8.GetByteCount( content ) );
                    }
                }
                catch ( Exception ex )
                {
                    throw new ResultsExportException( "Failed to save the CSV file '" + filename + "'!", ex );
                }
            }
            else
            {
                // Reached when Save is called before any import, or after an import whose root
                // held only signature children.
                throw new ResultsExportException( "There is no run information to save!" );
            }
        }
    }
}
