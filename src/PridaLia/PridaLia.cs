using System;
using System.Data;
using System.Linq;
using System.Configuration;
using System.IO;
using JDA.Intactix.Automation;

namespace PridaLia
{
    [Serializable]
    public class PridaLia : JDA.Intactix.Automation.Script
    {
        /// <summary>
        /// This must run before anything reads ConfigurationManager.AppSettings, because every
        /// setting Run reads comes from the file named here.
        /// </summary>
        public static void Main()
        {
            // update appdomain to use different configuration file for saving the location to print
            // the database affecting code will stil be under the main *.exe.config
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", "PdfBatchExecutables.config");

            // instantiate an instance of this class and run it.
            new PridaLia().Run();
        }

        public override void Run(bool isSilentMode = true)
        {
            // A missing key gives null, and ToString then throws NullReferenceException, so an
            // incomplete config stops the run before any log exists.
            string pdfDirectory = ConfigurationManager.AppSettings["PridaLia_PdfDirectory"].ToString();
            string logDirectory = ConfigurationManager.AppSettings["PridaLia_LogDirectory"].ToString();
            string logHeaderFile = ConfigurationManager.AppSettings["PridaLia_LogHeaderFileName"].ToString();

            // check if pdf save directory exists
            if (!Directory.Exists(pdfDirectory))
            {
                Directory.CreateDirectory(pdfDirectory);
            }

            // check if log directory exists
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
            
            // Get log name
            string logFileName;
            try
            {
                // The last line of the header file names the log: lines "header" and
                // "PridaLia.log" give PridaLia.log. A missing file throws FileNotFoundException,
                // and an empty one throws InvalidOperationException from Last.
                logFileName = File.ReadLines(Path.Combine(logDirectory, logHeaderFile)).Last();
            }
            catch 
            { 
                // The exception is rethrown with its stack, so the run ends here with nothing
                // logged, since the log name is not yet known.
                throw;
            }
            
            string logFileFullName = Path.Combine(logDirectory, logFileName);
            // This holds every id that opened, each followed by a comma, whatever happened next.
            // With ids 1 to 5 opened and 6 not, it is "1,2,3,4,5,".
            string processedFloorplanIds = string.Empty;
            // This holds only the ids whose print did not throw, in the same comma-ended form,
            // such as "1,".
            string logFloorplansCreated = string.Empty;
            int countFloorplansCreated = 0;

            // write log prefix
            File.AppendAllLines(logFileFullName, new string[] { "Start LCM PDF Process Script " + DateTime.Now.ToString("M/dd/yyyy h:mm:ss tt") });

            using (FloorPlanning fp = new FloorPlanning(false, false))
            {
                fp.HideApplication();

                // Connect to the database
                fp.SelectDatabase(null);

                // create a data table object that will be use to store floorplan lists
                DataTable dtFloorplanId = new DataTable();
                // A failed query is logged, not thrown. The table stays empty, the loop is
                // skipped, and the processed file still gets an empty line.
                try
                {
                    // get floorplan list - from the db saved query
                    string queryName = ConfigurationManager.AppSettings["PridaLia_QueryName"].ToString();
                    dtFloorplanId = Database.ExecuteQuery(queryName, true, new string[0]);
                }
                catch (Exception e)
                {
                    File.AppendAllLines(logFileFullName, new string[] { "Could not retrieve floorplans from the database: " + e.ToString() });
                }
                
                fp.HideApplication();

                // run only if we have floorplan
                if (dtFloorplanId != null && dtFloorplanId.Rows.Count > 0)
                {
                    // add message/s to the log file
                    File.AppendAllLines(logFileFullName, new string[] { "PDF directory - " + pdfDirectory });

                    // get each row and create a pdf floorplan for each
                    foreach (DataRow floorplan in dtFloorplanId.Rows)
                    {
                        // The id is the first column. A value that does not parse throws here,
                        // outside any catch, so the end log line and the processed file are not
                        // written.
                        int floorplanId = int.Parse(floorplan.ItemArray[0].ToString());

                        // open the floorplan
                        try
                        {
                            fp.OpenFloorplanFromDatabase(floorplanId);
                        }
                        catch (Exception e)
                        {
                            // add message to the log file
                            File.AppendAllLines(logFileFullName, new string[] { "Error opening floorplan " + floorplanId.ToString() + " from the database: " + e.ToString() });
                            // Ids skipped here never reach processedFloorplanIds.
                            fp.CloseProjectFile();
                            continue; // continue to the next loop
                        }

                        fp.HideApplication();

                        // get the layout file of just oppened floorplan
                        string layoutFileFullPath;
                        layoutFileFullPath = fp.ActiveFloorplan.LayoutFileName;

                        // check the value of the layout file name
                        if (string.IsNullOrWhiteSpace(layoutFileFullPath))
                        {
                            File.AppendAllLines(logFileFullName, new string[] { "Layout field not populated for Floorplan " + floorplanId.ToString() });
                        }
                        else if (layoutFileFullPath.Contains(@":\"))
                        {
                            File.AppendAllLines(logFileFullName, new string[] { "Invalid layout path defined for Floorplan " + floorplanId.ToString() });
                        }
                        else if (!File.Exists(layoutFileFullPath))
                        {
                            File.AppendAllLines(logFileFullName, new string[] { "Layout file not found for Floorplan " + floorplanId.ToString() });
                        }
                        else // layout file exists
                        {
                            // Print the floorplan by layout
                            string floorplanName = fp.ActiveFloorplan.Name;
                            // The name is used as it is, so a name like Store/5 gives
                            // pdf/Store/5.pdf, a path into a subfolder.
                            string pdfFullPath = Path.Combine(pdfDirectory, floorplanName + ".pdf");

                            // Make the script sleep for the configured time before each print
                            System.Threading.Thread.Sleep(int.Parse(ConfigurationManager.AppSettings["SleepTimeInMilliseconds"]));

                            try
                            {
                                // use JDA.Intactix.Automation module to print the floorplan by layout 
                                fp.PrintUsingLayout(layoutFileFullPath, JDA.Intactix.Automation.FloorSelection.AllFloors, "JDA PDF Writer", pdfFullPath);

                                // only siginificant to processedFile output 
                                logFloorplansCreated = logFloorplansCreated + floorplanId.ToString() + ",";

                                // total iteration where no exception is thrown
                                countFloorplansCreated++;
                            }
                            catch (Exception e)
                            {
                                // add message to the log file
                                File.AppendAllLines(logFileFullName, new string[] { "Error printing " + floorplanName + ".pdf: " + e.ToString() });
                            }
                        }

                        // regadless of error will save the processed floorplanId name to list of succeeded and failed iteration
                        processedFloorplanIds = processedFloorplanIds + floorplanId.ToString() + ",";

                        fp.CloseProjectFile();
                    }

                    // only record a created floorplan when there are one more pdf created
                    if (countFloorplansCreated > 0)
                    {
                        File.AppendAllLines(logFileFullName, new string[] { "Successfully created PDF for :" + logFloorplansCreated });
                    }
                }
            }

            // log end of execution
            File.AppendAllLines(logFileFullName, new string[] { "End LCM PDF Process Script " + DateTime.Now.ToString("M/dd/yyyy h:mm:ss tt") });

            // print to batch processed list
            string processedFileName = ConfigurationManager.AppSettings["PridaLia_ProcessedFileName"].ToString();
            string processedFileFullName = Path.Combine(logDirectory, processedFileName);
            // One line is appended per run, after the floorplan session has been disposed.
            File.AppendAllLines(processedFileFullName, new string[] { processedFloorplanIds });

        }
    }
}
