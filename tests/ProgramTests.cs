using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using MyNestingClientLightApp;
using Xunit;

namespace Tests
{
    public class ProgramTests
    {
        private const string ActivationUriVariable = "MYNESTING_ACTIVATION_URI";

        [Fact]
        public void ClickOnceStart_TakesJobAndOutputFromActivationAddress()
        {
            string job = Form1Tests.JobFile("StartNesting=\"true\" SaveXMLOnExit=\"true\"");
            string export = Form1Tests.NewExportFile();
            EventHandler closeOpenWindow = (sender, e) =>
            {
                foreach (Form1 form in Application.OpenForms.OfType<Form1>().Where(f => f.Visible).ToList())
                    form.Close();
            };
            Environment.SetEnvironmentVariable(ActivationUriVariable, "http://localhost/MyNestingTestShim.application?input=" +
                Uri.EscapeDataString(job) + "&output=" + Uri.EscapeDataString(export));
            Application.Idle += closeOpenWindow;
            try
            {
                object returnCode = typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
                Assert.Equal(1, returnCode);
            }
            finally
            {
                Application.Idle -= closeOpenWindow;
                Environment.SetEnvironmentVariable(ActivationUriVariable, null);
            }
            Assert.Equal(new[] { "5 5", "37 5" }, Form1Tests.FirstSheetPlacements(export));
        }

        [Fact]
        public void JobThatCannotBeLoaded_IsSentAsCrashReport()
        {
            var startInfo = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
                "\"" + new Uri(typeof(Form1).Assembly.CodeBase).LocalPath + "\" /no-such-folder/job.xml")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process program = Process.Start(startInfo))
            {
                string errors = program.StandardError.ReadToEnd();
                Assert.True(program.WaitForExit(60000));
                Assert.Contains("Crash report (user: ): System.IO.DirectoryNotFoundException", errors);
            }
        }
    }
}
