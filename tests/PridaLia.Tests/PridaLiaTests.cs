/*
 * Each test builds a fresh temporary working directory holding the DataSet XML database, a layout
 * file and the log header, runs PridaLia.Main there, and then checks the PDF folder, the log and
 * Processed.txt. The working directory is process-wide state, so every test sets it first and then
 * reads files by relative path.
 */
using System;
using System.IO;
using Xunit;

namespace PridaLia.Tests
{
    // one class, since each test changes the working directory
    public class PridaLiaTests
    {
        // make a working directory with the database, the log header file and a layout file
        private static void UseWorkingDirectory(string floorplanningXml, bool withHeader = true)
        {
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(directory, "logs"));
            // Relative names then resolve here, including FloorPlanning.xml, which the stub's
            // SelectDatabase loads when given no name.
            Directory.SetCurrentDirectory(directory);
            File.WriteAllText("FloorPlanning.xml", "<FloorPlanning>" + floorplanningXml + "</FloorPlanning>");
            File.WriteAllText("Standard.pfl", "layout");
            if (withHeader)
            {
                File.WriteAllLines(Path.Combine("logs", "LogHeader.txt"), new string[] { "header", "PridaLia.log" });
            }
        }

        /// <summary>
        /// Each call adds a Floorplan row and a PdfFloorplans row with the same id, so the saved
        /// query PdfFloorplans lists that floorplan.
        /// </summary>
        private static string Floorplan(int id, string name, string layout)
        {
            return "<Floorplan><ID>" + id.ToString() + "</ID><Name>" + name + "</Name><LayoutFileName>" + layout + "</LayoutFileName></Floorplan><PdfFloorplans><ID>" + id.ToString() + "</ID></PdfFloorplans>";
        }

        [Fact]
        public void PrintsEachFloorplanByItsLayoutAndLogsEachOneThatCannotBe()
        {
            // The cases are: 1 valid, 2 empty layout, 3 absolute layout path, 4 absent layout
            // file, 5 slash in the name, 6 listed by the query with no Floorplan row.
            UseWorkingDirectory(Floorplan(1, "Store1", "Standard.pfl") + Floorplan(2, "Store2", string.Empty)
                + Floorplan(3, "Store3", @"C:\Layouts\Standard.pfl") + Floorplan(4, "Store4", "Missing.pfl")
                + Floorplan(5, "Store/5", "Standard.pfl") + "<PdfFloorplans><ID>6</ID></PdfFloorplans>");

            global::PridaLia.PridaLia.Main();

            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine("pdf", "Store1.pdf")));
            string log = File.ReadAllText(Path.Combine("logs", "PridaLia.log"));
            Assert.Contains("Successfully created PDF for :1," + Environment.NewLine, log);
            Assert.Contains("Layout field not populated for Floorplan 2", log);
            Assert.Contains("Invalid layout path defined for Floorplan 3", log);
            Assert.Contains("Layout file not found for Floorplan 4", log);
            Assert.Contains("Error printing Store/5.pdf", log);
            Assert.Contains("Error opening floorplan 6", log);
            // Id 6 is absent because opening it fails, while 2 to 5 still appear.
            Assert.Equal("1,2,3,4,5," + Environment.NewLine, File.ReadAllText(Path.Combine("logs", "Processed.txt")));
        }

        [Fact]
        public void UnknownSavedQueryIsLogged()
        {
            // An empty database has no PdfFloorplans table, so the stub's ExecuteQuery throws
            // ArgumentException.
            UseWorkingDirectory(string.Empty);

            global::PridaLia.PridaLia.Main();

            Assert.Contains("Could not retrieve floorplans", File.ReadAllText(Path.Combine("logs", "PridaLia.log")));
        }

        [Fact]
        public void MissingLogHeaderFileThrows()
        {
            // Passing false omits logs/LogHeader.txt.
            UseWorkingDirectory(Floorplan(1, "Store1", "Standard.pfl"), false);

            Assert.Throws<FileNotFoundException>(() => global::PridaLia.PridaLia.Main());
        }
    }
}
