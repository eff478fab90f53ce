using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using MyNestingClientLightApp;
using Xunit;

namespace Tests
{
    public class Form1Tests
    {
        internal static string JobFile(string settings)
        {
            return MyNestingXMLTests.Write(MyNestingXMLTests.Job("AcmeCam", "InitialSpacing=\"2\" EdgeSpacing=\"5\" " + settings,
                "<Sheet Name=\"S1\" Quantity=\"1\" X=\"0\" Y=\"0\"><External>" + MyNestingXMLTests.Rect(0, 0, 100, 60) + "</External></Sheet>",
                "<Cluster Name=\"A\" X=\"0\" Y=\"0\" CanMirror=\"false\" Quantity=\"2\"><Part Name=\"a\"><External>" +
                MyNestingXMLTests.Rect(0, 0, 30, 20) + "</External></Part></Cluster>"));
        }

        internal static string NewExportFile()
        {
            string path = Path.GetTempFileName();
            File.Delete(path);
            return path;
        }

        /// <summary>
        /// The "X Y" of each placement on the first nested sheet of an export file.
        /// </summary>
        internal static IEnumerable<string> FirstSheetPlacements(string export)
        {
            XElement sheet = XDocument.Load(export).Root.Element("NestResult").Element("NestedSheets").Element("Sheet");
            return sheet.Elements("Placement").Select(p => p.Attribute("X").Value + " " + p.Attribute("Y").Value);
        }

        private static void ClickSave(Form1 form)
        {
            ((Button)form.Controls.Find("saveButton", true).Single()).PerformClick();
        }

        [Fact]
        public void StartNestingJob_SaveWritesPlacementsAndReturnCodeIsOne()
        {
            string export = NewExportFile();
            using (var form = new Form1())
            {
                string signedIn = null;
                form.OnUserSignedIn += name => signedIn = name;
                form.LoadJob(JobFile("StartNesting=\"true\""));
                form.ExportFilename = export;
                form.Show();
                Assert.Equal(Environment.UserName, signedIn);
                Assert.Equal(0, form.ReturnCode);

                ClickSave(form);
                Assert.Equal(1, form.ReturnCode);
            }
            Assert.Equal(new[] { "5 5", "37 5" }, FirstSheetPlacements(export));
        }

        [Fact]
        public void SaveXMLOnExitJob_IsSavedWhenTheFormCloses_ButNeverWithoutExportFile()
        {
            string export = NewExportFile();
            var form = new Form1();
            form.LoadJob(JobFile("StartNesting=\"true\" SaveXMLOnExit=\"true\" SaveAllResults=\"true\""));
            form.ExportFilename = export;
            form.Show();
            form.Close();
            Assert.Equal(1, form.ReturnCode);
            Assert.Single(XDocument.Load(export).Root.Elements("NestResult"));

            var unnamed = new Form1();
            unnamed.LoadJob(JobFile("StartNesting=\"true\" SaveXMLOnExit=\"true\""));
            unnamed.Show();
            ClickSave(unnamed);
            unnamed.Close();
            Assert.Equal(0, unnamed.ReturnCode);
        }
    }
}
