/*
 * Keeps the window placement, splitter position and view filter as an XML file under the user's
 * application data folder. Load deserializes that file and falls back to fresh defaults on read,
 * access or format errors. Save recreates the folder and overwrites the file with the current
 * values. XmlSerializer builds each instance through the parameterless constructor, so any element
 * absent from the file keeps the default set there.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace TestResultsReader
{
    /// <summary>
    /// The window and view settings kept between runs in the user's application-data folder.
    /// </summary>
    public class Configuration
    {
        private static string FilePath
        {
            get
            {
                // The path is rebuilt on every access, and both Load and Save go through it, so
                // they always use the same file.
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TestResultsReader");
                return Path.Combine(folder, "settings.xml");
            }
        }

        public ViewFilter Filter { get; set; }
        public Point WindowLocation { get; set; }
        public Size WindowSize { get; set; }
        public bool WindowMaximized { get; set; }
        public int SplitterPosition { get; set; }

        public Configuration()
        {
            Filter = ViewFilter.Information;
            WindowLocation = new Point(100, 100);
            WindowSize = new Size(640, 480);
            WindowMaximized = false;
            SplitterPosition = 200;
        }

        /// <summary>
        /// Reads the user's settings, or gives the defaults when they are missing or can't be read.
        /// </summary>
        public static Configuration Load()
        {
            try
            {
                using (FileStream stream = File.OpenRead(FilePath))
                {
                    // XmlSerializer reports malformed or mismatched XML as
                    // InvalidOperationException, which is caught below so that a corrupt file
                    // yields defaults.
                    return (Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(stream);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            return new Configuration();
        }

        public void Save()
        {
            // CreateDirectory does nothing when the folder already exists, and File.Create
            // truncates an existing file. Unlike Load, Save lets exceptions from either reach the
            // caller.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (FileStream stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(Configuration)).Serialize(stream, this);
            }
        }
    }
}
