using System;
using System.Windows.Forms;
using LorlaNia;

namespace MyNestingClientLightApp
{
    /// <summary>
    /// The nesting window: hosts the nesting panel and hands the job, the export file and the
    /// closing on to it.
    /// </summary>
    public class Form1 : Form
    {
        public delegate void UserSignedInHandler(string username);

        /// <summary>
        /// The sign-in service is not rebuilt: as its plain stand-in, the local user counts as
        /// signed in once the window is shown.
        /// </summary>
        public event UserSignedInHandler OnUserSignedIn;

        private INorriTecControl _nestingControl = new NestingPanel();
        private string _exportFilename;

        public Form1()
        {
            Text = "MyNesting";
            Width = 640;
            Height = 480;
            UserControl panel = _nestingControl.GetControl();
            panel.Dock = DockStyle.Fill;
            Controls.Add(panel);
        }

        public void LoadJob(string path)
        {
            _nestingControl.LoadJob(path);
        }

        public string ExportFilename
        {
            get { return _exportFilename; }
            set
            {
                _exportFilename = value;
                _nestingControl.SetExportFilename(value);
            }
        }

        public int ReturnCode
        {
            get { return _nestingControl.GetReturnCode(); }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (OnUserSignedIn != null)
                OnUserSignedIn(Environment.UserName);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!_nestingControl.OnClosing())
                e.Cancel = true;
            base.OnFormClosing(e);
        }
    }
}
