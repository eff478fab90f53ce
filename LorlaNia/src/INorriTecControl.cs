/*
 * Contract for a Windows Forms control that loads a job from an input file, accepts an export
 * filename and reports an integer return code.
 */
using System.Windows.Forms;

namespace LorlaNia
{
    public interface INorriTecControl
    {
        UserControl GetControl();
        void LoadJob(string inputFilename);
        void SetExportFilename(string exportFilename);
        int GetReturnCode();
        bool OnClosing();
    }
}
