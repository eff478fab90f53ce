using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AtlasManaged;
using LorlaNia;
using Xunit;

// MyNestingXML keeps the arc offset sign of the file read last in a static field.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class MyNestingXMLTests
    {
        internal static string Rect(double x, double y, double w, double h)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "<Line X1=\"{0}\" Y1=\"{1}\" X2=\"{2}\" Y2=\"{1}\"/><Line X1=\"{2}\" Y1=\"{1}\" X2=\"{2}\" Y2=\"{3}\"/>" +
                "<Line X1=\"{2}\" Y1=\"{3}\" X2=\"{0}\" Y2=\"{3}\"/><Line X1=\"{0}\" Y1=\"{3}\" X2=\"{0}\" Y2=\"{1}\"/>", x, y, x + w, y + h);
        }

        /// <summary>A quarter disc of radius 10 whose arc closes only with a positive offset.</summary>
        internal static string QuarterDisc(string offset)
        {
            return "<Line X1=\"0\" Y1=\"0\" X2=\"10\" Y2=\"0\"/><Arc X1=\"10\" Y1=\"0\" CX=\"0\" CY=\"0\" Offset=\"" + offset + "\"/>" +
                "<Line X1=\"0\" Y1=\"10\" X2=\"0\" Y2=\"0\"/>";
        }

        internal static string Job(string id, string settings, string sheets, string clusters)
        {
            return "<?xml version=\"1.0\"?><MyNestingData ID=\"" + id + "\" Version=\"1.0\"><Settings " + settings + "/>" +
                "<Metadata><Order Number=\"42\"/></Metadata><Sheets>" + sheets + "</Sheets><Clusters>" + clusters + "</Clusters></MyNestingData>";
        }

        internal static string Write(string content)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content);
            return path;
        }

        private static string FullJob(string id)
        {
            return Job(id, "Units=\"mm\" InitialSpacing=\"2\" MinSpacing=\"5\" EdgeSpacing=\"3\" SuppressImportErrors=\"true\" Rotation=\"3.14159265\" " +
                    "NestingMode=\"SinglePartFillSheet\" NestRepeats=\"PreferRepeats\"",
                "<Sheet Name=\"S1\" Quantity=\"1\" X=\"0\" Y=\"0\" Priority=\"2\"><External>" + Rect(0, 0, 500, 300) + "</External></Sheet>" +
                "<Sheet Name=\"S2\" Quantity=\"4\" X=\"0\" Y=\"0\"><External>" + Rect(0, 0, 100, 100) + "</External>" +
                "<Internal>" + Rect(40, 40, 10, 10) + "</Internal></Sheet>",
                "<Cluster Name=\"Plate\" X=\"0\" Y=\"0\" Angle=\"1.5707963\" AngleSetting=\"Absolute\" CanMirror=\"true\" Quantity=\"3\" Priority=\"5\">" +
                "<Part Name=\"p\"><External>" + Rect(0, 0, 40, 20) + "</External><Internal>" + Rect(5, 5, 2, 2) + "</Internal></Part></Cluster>" +
                "<Cluster Name=\"Disc\" X=\"0\" Y=\"0\" CanMirror=\"false\" Quantity=\"1\"><Part Name=\"d\"><External>" + QuarterDisc("1.5707963267948966") +
                "</External></Part></Cluster>" +
                "<Cluster Name=\"Marked\" X=\"0\" Y=\"0\" Angle=\"0\" AngleSetting=\"Relative\" CanMirror=\"false\" Quantity=\"2\"><Part Name=\"m\"><External>" + Rect(0, 0, 30, 30) +
                "</External><Line X1=\"5\" Y1=\"5\" X2=\"20\" Y2=\"5\"/><Arc X1=\"20\" Y1=\"10\" CX=\"15\" CY=\"10\" Offset=\"1\"/></Part></Cluster>");
        }

        [Fact]
        public void ReadsDefaultLayout_SettingsSheetsAndClusters()
        {
            var job = new MyNestingXML(Write(FullJob("AcmeCam")));

            Assert.Equal("AcmeCam", job.VendorID);
            Assert.Equal(2, job.Spacing);
            Assert.Equal(2, job.MinSpacingAllowed);
            Assert.Equal(3, job.SheetEdgeSpacing);
            Assert.Equal(180, job.GlobalRotationDegrees);
            Assert.Equal(MyNestingXML.NestingModeChoice.SinglePartFillSheet, job.NestingMode);
            Assert.Equal(MyNestingXML.NestRepeats.PreferRepeats, job.NestRepeatsPreference);

            var sheets = job.Problem.Sheets.Select(s => s.LayeredSheet.Sheet).ToList();
            Assert.Equal(new[] { "S1", "S2" }, sheets.Select(s => s.Name));
            Assert.Equal(new[] { 1, 4 }, sheets.Select(s => s.Quantity));
            Assert.Equal(new[] { 2, 0 }, sheets.Select(s => s.Priority));
            Assert.Equal(100 * 100 - 10 * 10, sheets[1].Area, 6);

            var parts = job.Problem.Parts.Select(p => p.LayeredGeometry.NestGeometry).ToList();
            Assert.Equal(new[] { "Plate", "Disc", "Marked" }, parts.Select(p => p.Name));
            Assert.Equal(new[] { 3, 1, 2 }, parts.Select(p => p.Quantity));
            Assert.Equal(new[] { 5, 0, 0 }, parts.Select(p => p.Priority));
            Assert.Equal(new[] { 90.0, 180.0, 0.0 }, parts.Select(p => p.AvailableAngles));
            Assert.Equal(new[] { true, false, false }, parts.Select(p => p.FixedAngle));
            Assert.Equal(new[] { true, false, false }, parts.Select(p => p.Mirror));
            Assert.Equal(40 * 20 - 2 * 2, parts[0].Area, 6);
            Assert.Equal(Math.PI * 100 / 4, parts[1].Area, 6);
            var marked = Assert.IsType<ManagedGroup>(parts[2]);
            Assert.Equal(new[] { "Profile", "Line", "Arc" }, marked.Members.Select(m => m.GetACDName()));
            Assert.Equal(ColourScheme.ColourScheme.GSPartOutline, marked.Members[1].LineColour);

            var cadCam = new MyNestingXML(Write(FullJob("CadCamTech01").Replace("ID=\"CadCamTech01\"", "ID=\"CadCamTech01\" SecurityKey=\"K\" Name=\"Vendor\"")));
            Assert.Equal("CadCamTech01", cadCam.VendorID);
            Assert.Equal(parts.Select(p => p.Area), cadCam.Problem.Parts.Select(p => p.LayeredGeometry.NestGeometry.Area));
            Assert.Equal(2, cadCam.Problem.Sheets.Count);
        }

        [Fact]
        public void SheetCamFlipsArcOffsets_AndMissingSettingsFallBack()
        {
            string sheetCam = Job("SheetCam01", "Units=\"mm\" InitialSpacing=\"4\" MinSpacing=\"9\"",
                "<Sheet Name=\"S\" Quantity=\"1\" X=\"0\" Y=\"0\"><External>" + Rect(0, 0, 100, 100) + "</External></Sheet>",
                "<Cluster Name=\"Disc\" X=\"0\" Y=\"0\" Angle=\"0\" CanMirror=\"false\" Quantity=\"1\"><Part Name=\"d\"><External>" +
                QuarterDisc("-1.5707963267948966") + "</External></Part></Cluster>");
            var job = new MyNestingXML(Write(sheetCam));

            Assert.Equal("SheetCam01", job.VendorID);
            Assert.Equal(4, job.SheetEdgeSpacing);
            Assert.Equal(4, job.MinSpacingAllowed);
            ManagedGeometry disc = job.Problem.Parts.Single().LayeredGeometry.NestGeometry;
            Assert.Equal("Profile", disc.GetACDName());
            Assert.Equal(Math.PI * 100 / 4, disc.Area, 6);

            foreach (string id in new[] { "AcmeCam", "SheetCam01" })
            {
                var unspaced = new MyNestingXML(Write(sheetCam.Replace("SheetCam01", id).Replace("InitialSpacing=\"4\" MinSpacing=\"9\"", "SuppressImportErrors=\"true\"")));
                Assert.Equal(new[] { 1.0, 1.0, 1.0 }, new[] { unspaced.Spacing, unspaced.MinSpacingAllowed, unspaced.SheetEdgeSpacing });
            }
        }

        [Fact]
        public void FileWithoutRootElement_ReadsNothing()
        {
            string path = Write("<?xml version=\"1.0\"?><Other><Thing/></Other>");
            var read = System.Threading.Tasks.Task.Run(() => new MyNestingXML(path));

            Assert.True(read.Wait(10000));
            Assert.Equal(MyNestingXML.NoVendor, read.Result.VendorID);
            Assert.Empty(read.Result.Problem.Parts);
        }

        [Fact]
        public void ProfileThatDoesNotCloseStaysRawGroup_OneElementExternalRejectsSheet()
        {
            string open = Job("AcmeCam", "InitialSpacing=\"1\" SuppressImportErrors=\"true\"",
                "<Sheet Name=\"Bad\" Quantity=\"1\" X=\"0\" Y=\"0\"><External><Line X1=\"0\" Y1=\"0\" X2=\"9\" Y2=\"0\"/></External></Sheet>" +
                "<Sheet Name=\"Good\" Quantity=\"1\" X=\"0\" Y=\"0\"><External>" + Rect(0, 0, 100, 100) + "</External></Sheet>",
                "<Cluster Name=\"Disc\" X=\"0\" Y=\"0\" CanMirror=\"false\" Quantity=\"1\"><Part Name=\"d\"><External>" +
                QuarterDisc("-1.5707963267948966") + "</External></Part></Cluster>");
            var job = new MyNestingXML(Write(open));

            Assert.Equal("Good", job.Problem.Sheets.Single().Name);
            var raw = Assert.IsType<ManagedGroup>(job.Problem.Parts.Single().LayeredGeometry.NestGeometry);
            Assert.Equal(new[] { "Line", "Arc", "Line" }, raw.Members.Select(m => m.GetACDName()));
        }

        [Fact]
        public void NestThenExport_PlacementsRelativeToSheet_UnplacedAndResultsLastFirst()
        {
            string content = Job("AcmeCam", "InitialSpacing=\"2\" EdgeSpacing=\"5\" IndentResultsXML=\"true\"",
                "<Sheet Name=\"S1\" Quantity=\"1\" X=\"100\" Y=\"0\"><External>" + Rect(100, 0, 100, 60) + "</External></Sheet>",
                "<Cluster Name=\"A\" X=\"15\" Y=\"10\" CanMirror=\"false\" Quantity=\"3\"><Part Name=\"a\"><External>" + Rect(0, 0, 30, 20) + "</External></Part></Cluster>" +
                "<Cluster Name=\"B\" X=\"0\" Y=\"0\" CanMirror=\"false\" Quantity=\"1\"><Part Name=\"b\"><External>" + Rect(0, 0, 50, 50) + "</External></Part></Cluster>");
            var job = new MyNestingXML(Write(content));
            Result result = job.Problem.Nest(job.Spacing, job.SheetEdgeSpacing);

            Assert.False(job.ExportToVendor("", result));
            Assert.Equal(0, job.ReturnCode);

            string single = Path.GetTempFileName();
            Assert.True(job.ExportToVendor(single, result));
            Assert.Equal(1, job.ReturnCode);
            Assert.Contains("\n  <NestResult", File.ReadAllText(single));
            XElement nest = XDocument.Load(single).Root.Element("NestResult");
            Assert.Equal("1", nest.Attribute("SheetsNested").Value);
            Assert.Equal("3", nest.Attribute("PartsNested").Value);
            Assert.Equal("1", nest.Attribute("PartsUnplaced").Value);
            Assert.Equal("30.0", nest.Attribute("Util").Value);
            XElement sheet = nest.Element("NestedSheets").Element("Sheet");
            Assert.Equal("S1", sheet.Attribute("Name").Value);
            Assert.Equal(new[] { "A 20 15", "A 52 15", "A 20 37" },
                sheet.Elements("Placement").Select(p => p.Attribute("Name").Value + " " + p.Attribute("X").Value + " " + p.Attribute("Y").Value));
            XElement unplaced = nest.Element("UnplacedParts").Element("Unplaced");
            Assert.Equal("B 1", unplaced.Attribute("Name").Value + " " + unplaced.Attribute("Quantity").Value);
            Assert.Equal("42", XDocument.Load(single).Root.Element("Metadata").Element("Order").Attribute("Number").Value);

            Result second = result.Clone();
            second.Rank = 2;
            string all = Path.GetTempFileName();
            Assert.True(job.ExportToVendor(all, new[] { result, second }));
            Assert.DoesNotContain("\n", File.ReadAllText(all));
            Assert.Equal(new[] { "2", "1" }, XDocument.Load(all).Root.Elements("NestResult").Select(r => r.Attribute("Rank").Value));
        }
    }
}
