/*
 * Builds an Excel 2002 XML Spreadsheet workbook from a test-results XML document, with one
 * worksheet per test run. Each worksheet holds a summary block, a styled header row and one row
 * per test case. The workbook is an XmlDocument loaded from an embedded template that already
 * declares every style ID the cells refer to. Building follows a fixed order of calls:
 * StartWorksheet opens a table, StartRow opens a row, AddCell appends cells and advances a column
 * counter, and EndRow and EndWorksheet close them again. Each step throws ResultsExportException
 * when called out of that order, and Save writes the finished document to a file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Xml;
using System.IO;

namespace TestResultsReader
{
    public class Excel2002Export : IResultsExport
    {
        #region Private Fields

        /// <summary>
        /// The workbook being built. CreateNewWorkbook replaces it at the start of every import.
        /// </summary>
        private XmlDocument _doc;
        /// <summary>
        /// The Table element of the open worksheet, or null between worksheets. StartWorksheet
        /// requires null here, while the row methods require a table.
        /// </summary>
        private XmlElement _currentWorksheet;
        /// <summary>
        /// The row currently receiving cells, or null when no row is open.
        /// </summary>
        private XmlElement _currentRow;
        /// <summary>
        /// Selects each cell's style in AddCell. It runs from 0 to 4 in data rows and from -5 to -1
        /// in the header row, and AddCell refuses any cell once it reaches 5.
        /// </summary>
        private int _currentColumn; 
        /// <summary>
        /// Holds the UTF-8 template bytes so each new workbook can be reloaded from them.
        /// </summary>
        private MemoryStream _template;
        /// <summary>
        /// Names of the worksheets already added to the current workbook. Mangle checks this list
        /// to keep names unique.
        /// </summary>
        private StringCollection _worksheets;
        /// <summary>
        /// When true, rows gain a Level column and the summary can break its counts down by level.
        /// </summary>
        private bool _useLevels;
        #endregion

        #region Excel 2002 Template

        // Simple XML format designed to be loaded directly into Excel.  It holds the
        // cell styles; worksheets, rows and cells are added to it at export time.
        private static string [] TEMPLATE = 
        {
            @"<?xml version=""1.0"" encoding=""utf-8"" ?>",
            @"<ss:Workbook xmlns:ss=""urn:schemas-microsoft-com:office:spreadsheet"">",
            @"  <ss:Styles>",
            @"    <ss:Style ss:ID=""HeaderStyleLeft"">",
            @"      <ss:Alignment ss:Horizontal=""Left"" />",
            @"      <ss:Font ss:Size=""12"" ss:Bold=""1"" ss:Italic=""1"" />",
            @"      <ss:Interior ss:Pattern=""Solid"" ss:Color=""LightYellow"" />",
            @"      <ss:Borders>",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Top"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Left"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Right"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Bottom"" ss:Weight=""3.0"" />",
            @"      </ss:Borders>",
            @"    </ss:Style>",
            @"    <ss:Style ss:ID=""HeaderStyleCenter"">",
            @"      <ss:Alignment ss:Horizontal=""Center"" />",
            @"      <ss:Font ss:Size=""12"" ss:Bold=""1"" ss:Italic=""1"" />",
            @"      <ss:Interior ss:Pattern=""Solid"" ss:Color=""LightYellow"" />",
            @"      <ss:Borders>",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Top"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Left"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Right"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Bottom"" ss:Weight=""3.0"" />",
            @"      </ss:Borders>",
            @"    </ss:Style>",
            @"    <ss:Style ss:ID=""Column1Style"">",
            @"      <ss:Alignment ss:Horizontal=""Left"" />",
            @"      <ss:Font ss:Bold=""1"" />",
            @"      <ss:Interior ss:Pattern=""Solid"" ss:Color=""White"" />",
            @"      <ss:Borders>",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Top"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Left"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Right"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Bottom"" ss:Weight=""1.0"" />",
            @"      </ss:Borders>",
            @"    </ss:Style>",
            @"    <ss:Style ss:ID=""Column2Style"">",
            @"      <ss:Alignment ss:Horizontal=""Center"" />",
            @"      <ss:Interior ss:Pattern=""Solid"" ss:Color=""White"" />",
            @"      <ss:Borders>",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Top"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Left"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Right"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Bottom"" ss:Weight=""1.0"" />",
            @"      </ss:Borders>",
            @"    </ss:Style>",
            @"    <ss:Style ss:ID=""Column3Style"">",
            @"      <ss:Alignment ss:Horizontal=""Center"" />",
            @"      <ss:Font ss:Italic=""1"" />",
            @"      <ss:Interior ss:Pattern=""Solid"" ss:Color=""White"" />",
            @"      <ss:Borders>",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Top"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Left"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Right"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Bottom"" ss:Weight=""1.0"" />",
            @"      </ss:Borders>",
            @"    </ss:Style>",
            @"    <ss:Style ss:ID=""Column4StyleGreen"">",
            @"      <ss:Alignment ss:Horizontal=""Center"" />",
            @"      <ss:Font ss:Color=""Green"" ss:Bold=""1"" />",
            @"      <ss:Interior ss:Pattern=""Solid"" ss:Color=""White"" />",
            @"      <ss:Borders>",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Top"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Left"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Right"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Bottom"" ss:Weight=""1.0"" />",
            @"      </ss:Borders>",
            @"    </ss:Style>",
            @"    <ss:Style ss:ID=""Column4StyleRed"">",
            @"      <ss:Alignment ss:Horizontal=""Center"" />",
            @"      <ss:Font ss:Color=""Red"" ss:Bold=""1"" />",
            @"      <ss:Interior ss:Pattern=""Solid"" ss:Color=""White"" />",
            @"      <ss:Borders>",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Top"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Left"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Right"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Bottom"" ss:Weight=""1.0"" />",
            @"      </ss:Borders>",
            @"    </ss:Style>",
            @"    <ss:Style ss:ID=""Column4StyleBlue"">",
            @"      <ss:Alignment ss:Horizontal=""Center"" />",
            @"      <ss:Font ss:Color=""Blue"" ss:Bold=""1"" />",
            @"      <ss:Interior ss:Pattern=""Solid"" ss:Color=""White"" />",
            @"      <ss:Borders>",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Top"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Left"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Right"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Bottom"" ss:Weight=""1.0"" />",
            @"      </ss:Borders>",
            @"    </ss:Style>",
            @"    <ss:Style ss:ID=""Column5Style"">",
            @"      <ss:Alignment ss:Horizontal=""Left"" />",
            @"      <ss:Interior ss:Pattern=""Solid"" ss:Color=""White"" />",
            @"      <ss:Borders>",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Top"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Left"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Right"" ss:Weight=""1.0"" />",
            @"        <ss:Border ss:LineStyle=""Continuous"" ss:Position=""Bottom"" ss:Weight=""1.0"" />",
            @"      </ss:Borders>",
            @"    </ss:Style>",
            @"  </ss:Styles>",
            @"</ss:Workbook>"
        };
        #endregion


        /// <summary>
        /// Builds the template stream once, then creates an initial empty workbook, so Save works
        /// even before any import.
        /// </summary>
        public Excel2002Export( bool useLevels )
        {
            _useLevels = useLevels;

            _worksheets = new StringCollection();

            _template = new MemoryStream();
            // Joins the template lines into one XML text; the newlines only affect layout.
            string templateString = String.Join
                ( Environment.NewLine, TEMPLATE );
            
            // Encode the template as UTF-8 into the in-memory template stream.

            UTF8Encoding encoding = 
                new UTF8Encoding();
            
            byte [] enc_bytes = 
                encoding.GetBytes( templateString );

            // Writing leaves the stream position at its end, which is why CreateNewWorkbook
            // rewinds it before each load.
            _template.Write( enc_bytes, 0, 
                encoding.GetByteCount( templateString ) );

            // Create the workbook.

            CreateNewWorkbook();
        }

        #region IResultsExport Members

        /// <summary>
        /// Mangles the worksheet name if it finds a conflict of names.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private string Mangle( string name )
        {
            string result = name;

            // A name not yet used is returned unchanged, and StartWorksheet records it right after
            // this call.
            if( _worksheets.Contains( name ) )
            {
                int i = 1;
                // Cutting to 28 characters leaves room for "~" and a one- or two-digit suffix
                // within Excel's 31-character sheet-name limit.
                if( name.Length > 28 )
                {
                    name = name.Substring( 0, 28 );
                }

                result = name + "~" + i.ToString();

                // Counts up until the suffix is unused. For example, if "Dev" and "Dev~1" already
                // exist, the result is "Dev~2".
                while( _worksheets.Contains( result ) )
                {
                    ++i;
                    result = name + "~" + i.ToString();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an ss:Column element of the given width in points, with AutoFitWidth set. The
        /// element is not yet attached, so the caller appends it to the table.
        /// </summary>
        private XmlElement MakeColumn( int widthPoints )
        {
            // Every element and attribute is created in the root element's namespace with the ss
            // prefix, matching the template.
            XmlElement col = _doc.CreateElement
                ( "ss", "Column", _doc.DocumentElement.NamespaceURI );

            XmlAttribute attrib = _doc.CreateAttribute
                ( "ss", "AutoFitWidth", _doc.DocumentElement.NamespaceURI );
            attrib.Value = "1";
            col.Attributes.Append( attrib );

            attrib = _doc.CreateAttribute
                ( "ss", "Width", _doc.DocumentElement.NamespaceURI );
            attrib.Value = widthPoints.ToString();
            col.Attributes.Append( attrib );

            return col;
        }

        /// <summary>
        /// Opens a new worksheet by appending a named Worksheet element to the workbook root, and
        /// makes its Table the target for all later rows.
        /// </summary>
        public void StartWorksheet( string name )
        {
            if( _currentWorksheet != null )
            {
                throw new ResultsExportException( "Can't start a worksheet here!" );
            }

            // Truncate the worksheet name if it is too long.
            if( name.Length > 31 )
            {
                // Names are cut to 31 characters before the duplicate check. Two long device names
                // that differ only past that point therefore collide, and the second one gets a
                // suffix.
                name = name.Substring( 0, 31 );
            }

            name = Mangle( name );
            _worksheets.Add( name );

            XmlElement worksheet = _doc.CreateElement( "ss", "Worksheet", 
                                _doc.DocumentElement.NamespaceURI );

            XmlAttribute attrib = _doc.CreateAttribute( "ss", "Name", 
                                    _doc.DocumentElement.NamespaceURI );

            attrib.Value = name;

            worksheet.Attributes.Append( attrib );
            _doc.DocumentElement.AppendChild( worksheet );
            // The Table is filled with column definitions before it is attached to the worksheet;
            // rows are later appended to it directly.
            _currentWorksheet = _doc.CreateElement( "ss", "Table",
                                    _doc.DocumentElement.NamespaceURI );

            XmlElement col = null;
            // Widths in points for the Title, Version, optional Level, Result and Comments
            // columns, so the number of columns matches the cells each row receives.
            col = MakeColumn( 162 );
            _currentWorksheet.AppendChild( col );
            col = MakeColumn( 54 );
            _currentWorksheet.AppendChild( col );
            if( _useLevels )
            {
                col = MakeColumn( 54 );
                _currentWorksheet.AppendChild( col );
            }
            col = MakeColumn( 54 );
            _currentWorksheet.AppendChild( col );
            col = MakeColumn( 216 );
            _currentWorksheet.AppendChild( col );

            worksheet.AppendChild( _currentWorksheet );            
        }

        /// <summary>
        /// Closes the current worksheet so that another can be started. Any open row must be ended
        /// first.
        /// </summary>
        public void EndWorksheet()
        {
            if( _currentRow != null )
            {
                throw new ResultsExportException( "Must end the row before ending a worksheet!" );
            }

            if( _currentWorksheet == null )
            {
                throw new ResultsExportException( "No worksheet was started!  Cannot end a worksheet here!" );
            }

            // Only the reference is dropped; the worksheet and its rows are already part of the
            // document.
            _currentWorksheet = null;
        }

        /// <summary>
        /// Adds the column titles as one row whose cells take header styles, because the column
        /// counter starts at -5.
        /// </summary>
        public void AddHeaderRow()
        {
            if( _currentWorksheet == null )
            {
                throw new ResultsExportException( "Can't add a header row here when there is no worksheet!" );
            }

            if( _currentRow != null )
            {
                throw new ResultsExportException( "A row has already been started!" );
            }

            StartRow();
            // This must come after StartRow, which resets the counter to 0. Starting at -5 makes
            // the first and last header slots (-5 and -1) use HeaderStyleLeft and the middle slots
            // use HeaderStyleCenter. In both modes the counter ends at 0.
            _currentColumn = -5;
            AddCell( "Test Case Title" );           // AddCell() will increment this.
            AddCell( "Version" );
            if( _useLevels )
            {
                AddCell( "Level" );
            }
            else
            {
                ++_currentColumn;               // No Level cell: Comments still gets the left style.
            }
            AddCell( "Result" );
            AddCell( "Comments" );
            EndRow();
        }

        /// <summary>
        /// Starts the row.
        /// </summary>
        public void StartRow()
        {
            if( _currentWorksheet == null )
            {
                throw new ResultsExportException( "Can't start a row here when there is no worksheet!" );
            }

            if( _currentRow != null )
            {
                throw new ResultsExportException( "A row has already been started!" );
            }

            // The row is attached to the table at once, so rows appear in the order they are
            // started. Resetting the counter to 0 selects the data-row styles.
            _currentRow = _doc.CreateElement( "ss", "Row", 
                            _doc.DocumentElement.NamespaceURI );

            _currentWorksheet.AppendChild( _currentRow );
            _currentColumn = 0;
        }

        /// <summary>
        /// Ends the row.
        /// </summary>
        public void EndRow()
        {
            if ( _currentRow == null )
            {
                throw new ResultsExportException( "Must not try to end the row when a row has not been started!" );
            }

            // Only clears the reference; the row's cells are already in the document.
            _currentRow = null;
        }

        /// <summary>
        /// Appends one string cell to the open row. Its style comes from the column counter, and in
        /// the Result column also from the cell's text.
        /// </summary>
        public void AddCell( string data )
        {
            if ( _currentRow == null )
            {
                throw new ResultsExportException( "You can't add a cell until a row is started!" );
            }

            // At most five cells fit in a row, in either level mode.
            if ( _currentColumn == 5 )
            {
                throw new ResultsExportException( "You can't add any more cells to this row!" );
            }

            // Determine the style of the cell to AppendChild.
            string style = "";

            // With levels, data columns 0 to 4 are Title, Version, Level, Result and Comments.
            // Without levels, Result moves to 2 and Comments to 3, which is why cases 2 and 3
            // branch on _useLevels.
            switch ( _currentColumn )
            {
                case -5:
                case -1:
                    style = "HeaderStyleLeft";
                    break;
                case -4:
                case -3:
                case -2:
                    style = "HeaderStyleCenter";
                    break;
                case  0:
                    style = "Column1Style";
                    break;
                case  1:
                    style = "Column2Style";
                    break;
                case  2:
                    if( _useLevels )
                    {
                        style = "Column3Style";
                    }
                    else
                    {
                        // Writes each Result cell's text to the console as it is styled.
                        Console.WriteLine( "Result='{0}'", data );

                        // Only the words passed and failed, in any letter case, get green or red.
                        // Any other text, such as Error or Fail, is styled blue.
                        if ( data.ToLower() == "passed" )
                        {
                            style = "Column4StyleGreen";
                        }
                        else if ( data.ToLower() == "failed" )
                        {
                            style = "Column4StyleRed";
                        }
                        else
                        {
                            style = "Column4StyleBlue";
                        }
                    }

                    break;
                case  3:
                    if( _useLevels )
                    {
                        Console.WriteLine( "Result='{0}'", data );

                        if ( data.ToLower() == "passed" )
                        {
                            style = "Column4StyleGreen";
                        }
                        else if ( data.ToLower() == "failed" )
                        {
                            style = "Column4StyleRed";
                        }
                        else
                        {
                            style = "Column4StyleBlue";
                        }
                    }
                    else
                    {
                        style = "Column5Style";
                    }
                    break;
                case  4:
                    style = "Column5Style";
                    break;
            }

            // Create a cell with the specified data wrapped in
            // <Data><...></Data>

            XmlElement cell = _doc.CreateElement( "ss", "Cell", 
                                _doc.DocumentElement.NamespaceURI );

            // The StyleID names a style declared in the template. The Data element is always typed
            // String, so numbers such as the summary counts are stored as text.
            XmlAttribute attrib = _doc.CreateAttribute( "ss", "StyleID", 
                                    _doc.DocumentElement.NamespaceURI );

            attrib.Value = style;

            cell.Attributes.Append( attrib );
            XmlElement dataElement = _doc.CreateElement( "ss", "Data", 
                                _doc.DocumentElement.NamespaceURI );

            attrib = _doc.CreateAttribute( "ss", "Type", 
                        _doc.DocumentElement.NamespaceURI );

            attrib.Value = "String";

            dataElement.Attributes.Append( attrib );
            // InnerText is escaped when the document is saved, so text containing < or & needs no
            // handling by callers.
            dataElement.InnerText = data;
            cell.AppendChild( dataElement );

            _currentRow.AppendChild( cell );
            _currentColumn++;
        }

        /// <summary>
        /// Writes a block of two-cell rows holding the counts for one test run. A row with one
        /// empty cell follows, separating the block from the header row.
        /// </summary>
        private void OutputSummary( XmlNode testRun )
        {
            if( _currentWorksheet == null )
            {
                throw new ResultsExportException( "Can't add a header row here when there is no worksheet!" );
            }

            if( _currentRow != null )
            {
                throw new ResultsExportException( "A row has already been started!" );
            }

            int script_failures = 0;
            int failures = 0;
            int passes = 0;
            int total_cases = 0;

            int baseline_fails = 0;
            int recommended_fails = 0;
            int optional_fails = 0;

            int baseline_passes = 0;
            int recommended_passes = 0;
            int optional_passes = 0;

            bool uses_levels = false;


            // Only testCase children are counted. A case with no result element counts as a script
            // failure, and a result whose test value is neither pass nor fail is counted nowhere,
            // not even in the total.
            foreach( XmlNode node in testRun.ChildNodes )
            {
                // A level attribute on any child, even one not named testCase, marks the run as
                // using levels.
                XmlAttribute levelAttr = node.Attributes.GetNamedItem( "level" ) as XmlAttribute;
                string level = "";

                if( levelAttr != null )
                {
                    level = levelAttr.Value;
                    uses_levels = true;
                }

                if( node.Name == "testCase" )
                {
                    XmlNode resultNode = node.SelectSingleNode( "result" );

                    if( resultNode == null )
                    {
                        ++script_failures;
                        ++total_cases;
                    }
                    else
                    {
                        string result = resultNode.Attributes.GetNamedItem( "test" ).InnerText.ToLower();

                        if( result == "fail" )
                        {
                            ++failures;
                            ++total_cases;

                            // The level values mandatory, should and optional are tallied under
                            // the Baseline, Recommended and Optional rows. Any other level value
                            // only reaches the overall counts.
                            if( level == "mandatory" ) ++baseline_fails;
                            else if( level == "should" ) ++recommended_fails;
                            else if( level == "optional" ) ++optional_fails;
                        }
                        else if( result == "pass" )
                        {
                            ++passes;
                            ++total_cases;

                            if( level == "mandatory" ) ++baseline_passes;
                            else if( level == "should" ) ++recommended_passes;
                            else if( level == "optional" ) ++optional_passes;
                        }
                    }
                }
            }

            // The Script Failures row appears only when its count is nonzero, while the Failures,
            // Passes and Total rows always appear.
            if( script_failures > 0 )
            {
                StartRow();
                // StartRow has already set the counter to 0, so the label and the count land in
                // the Column1Style and Column2Style slots.
                _currentColumn = 0;
                AddCell( "Script Failures:" );
                AddCell( script_failures.ToString() );
                EndRow();
            }

            StartRow();
            _currentColumn = 0;
            AddCell( "Failures:" );
            AddCell( failures.ToString() );
            EndRow();

            // The level breakdown needs both the level option and at least one level attribute in
            // this run. For example, cases pass/mandatory, fail/should and one with no result give
            // Script Failures 1, Failures 1 (Recommended 1), Passes 1 (Baseline 1) and Total 3.
            if( uses_levels && _useLevels )
            {
                StartRow();
                _currentColumn = 0;
                AddCell( "    Baseline:" );
                AddCell( baseline_fails.ToString() );
                EndRow();

                StartRow();
                _currentColumn = 0;
                AddCell( "    Recommended:" );
                AddCell( recommended_fails.ToString() );
                EndRow();

                StartRow();
                _currentColumn = 0;
                AddCell( "    Optional:" );
                AddCell( optional_fails.ToString() );
                EndRow();
            }

            StartRow();
            _currentColumn = 0;
            AddCell( "Passes:" );
            AddCell( passes.ToString() );
            EndRow();

            if( uses_levels && _useLevels )
            {
                StartRow();
                _currentColumn = 0;
                AddCell( "    Baseline:" );
                AddCell( baseline_passes.ToString() );
                EndRow();

                StartRow();
                _currentColumn = 0;
                AddCell( "    Recommended:" );
                AddCell( recommended_passes.ToString() );
                EndRow();

                StartRow();
                _currentColumn = 0;
                AddCell( "    Optional:" );
                AddCell( optional_passes.ToString() );
                EndRow();
            }


            StartRow();
            _currentColumn = 0;
            AddCell( "Total:" );
            AddCell( total_cases.ToString() );
            EndRow();

            StartRow();
            _currentColumn = 0;
            // A one-cell row with empty text leaves a visible gap before the header row.
            AddCell( "" );
            EndRow();
        }


        /// <summary>
        /// Replaces any previous workbook, then adds one worksheet per root child other than
        /// signature, named from that run's device attribute.
        /// </summary>
        public override void ImportTestResultsXml( XmlDocument results )
        {
            CreateNewWorkbook();
            
            foreach( XmlNode testrun in results.DocumentElement.ChildNodes )
            {
                if( testrun.Name == "signature" ) { continue; }

                // Fetch the "device" attribute from the testRun root node.

                StartWorksheet( 
                    testrun.Attributes.GetNamedItem( "device" ).InnerText );

                // The summary is written before the header, so it sits at the top of the sheet,
                // and the case rows follow the header.
                OutputSummary( testrun );
                AddHeaderRow();

                // Case rows follow the order returned by the inherited SpecialSort, and only
                // testCase children become rows.
                List<XmlNode> nodes = SpecialSort( testrun.ChildNodes );

                // Add each TestRun entry to the worksheet.

                foreach ( XmlNode node in nodes )
                {
                    if ( node.Name != "testCase" ) continue;

                    // Each case row takes four cells without levels and five with them, matching
                    // the columns set up in StartWorksheet.
                    StartRow();

                    XmlAttribute attr = 
                        node.Attributes.GetNamedItem( "name" ) as XmlAttribute;

                    String title = attr.InnerText;
                    String level = "(unknown)";
                    String scriptVersion = "(unknown)";

                    // Level is read in both modes but only written as a cell when _useLevels is
                    // true.
                    attr = node.Attributes.GetNamedItem( "level" ) as XmlAttribute;
                    
                    if ( attr != null )
                    {
                        level = attr.InnerText;
                    }

                    attr = node.Attributes.GetNamedItem( "scriptVersion" ) as XmlAttribute;

                    if( attr != null )
                    {
                        scriptVersion = attr.InnerText;
                    }

                    String status = "Error";
                    String comments = "Script Failure.";

                    // Without levels, a case lacking a result shows Fail and Unknown Failure
                    // instead of Error and Script Failure. AddCell styles both of these texts
                    // blue.
                    if( !_useLevels )
                    {
                        status = "Fail";
                        comments = "Unknown Failure.";
                    }

                    // If <result> exists, it will override the <status> 
                    // color in the worksheet.

                    XmlNode result = node.SelectSingleNode( "result" );

                    if ( result != null )
                    {
                        // test="pass" becomes "passed" and test="fail" becomes "failed", which
                        // AddCell colours green or red. The result element is also expected to
                        // hold a comment child.
                        status = result.Attributes.GetNamedItem( 
                                        "test" ).InnerText + "ed";

                        comments = result.SelectSingleNode( "comment" ).InnerText;
                    }

                    AddCell( title );
                    AddCell( scriptVersion );

                    if( _useLevels )
                    {
                        AddCell( level );
                    }

                    AddCell( status );
                    AddCell( comments );

                    EndRow();
                }

                EndWorksheet();
            }
        }

        public override void Save( string filename )
        {
            // The file is the XML document as built, in the spreadsheet namespace that the
            // template declares.
            _doc.Save( filename );
        }

        public void CreateNewWorkbook()
        {
            _doc = new XmlDocument();
            // The stream must be rewound because each load reads it to its end.
            _template.Position = 0;
            _doc.Load( _template );

            // Clearing the list lets a new workbook reuse names from the previous one without a
            // suffix.
            _worksheets.Clear();
        }
        #endregion
    }
}
