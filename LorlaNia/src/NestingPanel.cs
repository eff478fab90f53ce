using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using AtlasManaged;

namespace LorlaNia
{
    /// <summary>
    /// The embeddable nesting panel: lists a job's sheets and parts, nests them and saves the
    /// result to the export file for the vendor.
    /// </summary>
    public class NestingPanel : UserControl, INorriTecControl
    {
        private MyNestingXML _job;
        private string _exportFilename;
        private List<Result> _results = new List<Result>();
        private bool _bSaved;

        private ListBox _jobList = new ListBox { Name = "jobList", Dock = DockStyle.Fill };
        private Label _resultLabel = new Label { Name = "resultLabel", Dock = DockStyle.Bottom, Height = 40 };
        private Button _nestButton = new Button { Name = "nestButton", Text = "Nest", Enabled = false };
        private Button _saveButton = new Button { Name = "saveButton", Text = "Save", Enabled = false };

        public NestingPanel()
        {
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 36 };
            buttons.Controls.Add(_nestButton);
            buttons.Controls.Add(_saveButton);
            Controls.Add(_jobList);
            Controls.Add(_resultLabel);
            Controls.Add(buttons);
            _nestButton.Click += (sender, e) => Nest();
            _saveButton.Click += (sender, e) => Save();
        }

        public UserControl GetControl()
        {
            return this;
        }

        public void LoadJob(string inputFilename)
        {
            _job = new MyNestingXML(inputFilename);
            _results.Clear();
            _bSaved = false;
            _jobList.Items.Clear();
            foreach (ImportedGeometryInfo sheet in _job.Problem.Sheets)
                _jobList.Items.Add(Describe("Sheet", sheet.Name, sheet.LayeredSheet.Sheet));
            foreach (ImportedGeometryInfo part in _job.Problem.Parts)
                _jobList.Items.Add(Describe("Part", part.Name, part.LayeredGeometry.NestGeometry));
            _nestButton.Enabled = true;

            if (_job.StartNesting)
                Nest();
        }

        public void SetExportFilename(string exportFilename)
        {
            _exportFilename = exportFilename;
        }

        public int GetReturnCode()
        {
            return _job == null ? 0 : _job.ReturnCode;
        }

        /// <summary>
        /// Saves what is not saved yet when the job asks for it, and always lets the panel close.
        /// </summary>
        public bool OnClosing()
        {
            if (_job != null && _job.SaveXMLOnExit && !_bSaved)
                Save();
            return true;
        }

        private void Nest()
        {
            Result result = _job.Problem.Nest(_job.Spacing, _job.SheetEdgeSpacing);
            _results.Add(result);
            _bSaved = false;
            _saveButton.Enabled = true;
            _resultLabel.Text = string.Format(CultureInfo.CurrentCulture, "Sheets used: {0}   Parts placed: {1}   Unplaced: {2}   Utilisation: {3:f1}%",
                result.Layouts.Count, result.TotalPlacedCount, result.TotalUnplacedCount, result.StraightLineUtilisation);
        }

        /// <summary>
        /// Writes every result when the job sets SaveAllResults, else the best one.
        /// </summary>
        private void Save()
        {
            if (_results.Count == 0)
                return;
            if (_job.SaveAllResults)
            {
                _bSaved = _job.ExportToVendor(_exportFilename, _results.ToArray());
            }
            else
            {
                Result best = _results[0];
                foreach (Result result in _results)
                {
                    if (result.StraightLineUtilisation > best.StraightLineUtilisation)
                        best = result;
                }
                _bSaved = _job.ExportToVendor(_exportFilename, best);
            }
        }

        private static string Describe(string kind, string name, ManagedGeometry geometry)
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} {1}: {2} x {3:g6} x {4:g6}", kind, name, geometry.Quantity,
                geometry.MaxX - geometry.MinX, geometry.MaxY - geometry.MinY);
        }
    }
}
