/*
 * Exception with a message and an optional inner exception; the one-argument form passes null as
 * the inner exception.
 */
using System;

namespace TestResultsReader
{
    public class ResultsExportException: Exception
    {
        public ResultsExportException(string msg):base(msg, null)
        {
        }
        
        public ResultsExportException(string msg, Exception inner): base(msg, inner)
        {
        }
    }
}
