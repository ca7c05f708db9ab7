// Stand-in for JDA Floor Planning (JDA.Intactix.Automation) and its database, a host program that can't be had here.
// The database is a DataSet XML file: table Floorplan (ID, Name, LayoutFileName), and one table per saved query
// named after it, whose first column lists floorplan ids. There is no window, so nothing is shown or hidden.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace JDA.Intactix.Automation
{
    public abstract class Script
    {
        public abstract void Run(bool isSilentMode = true);
    }

    public enum FloorSelection
    {
        AllFloors
    }

    public class Floorplan
    {
        public string Name { get; set; }
        public string LayoutFileName { get; set; }
    }

    public static class Database
    {
        internal static DataSet Data = new DataSet();

        public static DataTable ExecuteQuery(string queryName, bool isSavedQuery, string[] parameters)
        {
            // a saved query is the table named after it
            DataTable query = Data.Tables[queryName];
            if (query == null)
            {
                throw new ArgumentException("Unknown saved query: " + queryName);
            }
            return query.Copy();
        }
    }

    public class FloorPlanning : IDisposable
    {
        public Floorplan ActiveFloorplan { get; private set; }

        public FloorPlanning(bool showApplication, bool useRunningApplication)
        {
        }

        public void HideApplication()
        {
        }

        public void SelectDatabase(string databaseName)
        {
            // load the database file, FloorPlanning.xml in the working directory unless named
            DataSet data = new DataSet();
            data.ReadXml(databaseName ?? "FloorPlanning.xml");
            Database.Data = data;
        }

        public void OpenFloorplanFromDatabase(int floorplanId)
        {
            // find the floorplan row with this id
            DataTable floorplans = Database.Data.Tables["Floorplan"];
            DataRow row = floorplans == null ? null : floorplans.Rows.Cast<DataRow>().FirstOrDefault(r => r["ID"].ToString() == floorplanId.ToString());
            if (row == null)
            {
                throw new ArgumentException("No floorplan with id " + floorplanId.ToString());
            }
            ActiveFloorplan = new Floorplan { Name = row["Name"].ToString(), LayoutFileName = row["LayoutFileName"].ToString() };
        }

        public void PrintUsingLayout(string layout, FloorSelection floors, string printer, string outputFile)
        {
            // one page with a text line naming the floorplan and the layout
            string text = ("Floorplan " + ActiveFloorplan.Name + " printed by layout " + layout).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            string content = "BT /F1 12 Tf 72 720 Td (" + text + ") Tj ET";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + content.Length.ToString() + " >>\nstream\n" + content + "\nendstream"
            };

            // write the objects, then the cross-reference table of their offsets
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            StringBuilder xref = new StringBuilder("xref\n0 " + (objects.Length + 1).ToString() + "\n0000000000 65535 f \n");
            for (int i = 0; i < objects.Length; i++)
            {
                xref.Append(pdf.Length.ToString("D10") + " 00000 n \n");
                pdf.Append((i + 1).ToString() + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xrefOffset = pdf.Length;
            pdf.Append(xref).Append("trailer\n<< /Size " + (objects.Length + 1).ToString() + " /Root 1 0 R >>\nstartxref\n" + xrefOffset.ToString() + "\n%%EOF\n");
            File.WriteAllText(outputFile, pdf.ToString(), Encoding.Latin1);
        }

        public void CloseProjectFile()
        {
            ActiveFloorplan = null;
        }

        public void Dispose()
        {
        }
    }
}
