/*
 * Runs three long import steps on thread-pool tasks and reports each result through
 * caller-supplied callbacks tagged with a session id and a file id. The steps are: building an
 * ImportFile from Base64 content with layer assignments applied, updating layer visibility, and
 * applying assignments before running the part import. The continuations run on the thread pool,
 * not on the UI context, so the callbacks must marshal any UI work themselves.
 */
using System;
using System.IO;
using System.Threading;

namespace Import
{
    public static class ImportProcesses
    {
        public static void GenerateImportFileAsync(string base64EncodedFile, UserLayerManagement layerAssignments, string fileName,
            IExternalFileHandler fileHandler, string sessionId, string fileId, bool isMM, Func<ImportFile, string, string, bool> callbackOnComplete,
            Func<string, string, Exception, bool> callbackOnError)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                ImportFile importFile = new ImportFile(fileName);
                // No model exists yet, so IsMM is only stored, and the ImportModel setter applies
                // the unit conversion when the model arrives.
                importFile.IsMM = isMM;
                importFile.FileName = fileName;

                // The memory stream is disposed when this block ends; the file keeps its bytes
                // through OriginalFileBase64, which the FileStream setter fills.
                using (Stream stream = new MemoryStream(Convert.FromBase64String(base64EncodedFile)))
                {
                    importFile.FileStream = stream;
                    fileHandler.GetModel(importFile);

                    // A single-layer file gets that layer assigned to Cut, whatever assignments
                    // are stored. Otherwise each layer takes the stored user assignment if one
                    // exists, and layers without one keep what the model gave them.
                    if (importFile.LayerSettings.LayerColorItems.Count == 1)
                    {
                        // Assign the one layer to cut where there is only one layer in the import.
                        var updatedLayerSettings = new System.Collections.Generic.List<LayerColorItem>();
                        LayerColorItem lciToUpdate = importFile.LayerSettings.LayerColorItems[0].Clone();
                        lciToUpdate.LayerAssignment = LayerColorItem.LayerType.Cut;
                        updatedLayerSettings.Add(lciToUpdate);
                        // The new file has no SettingsUpdated subscribers, so this update starts
                        // no import.
                        importFile.UpdateLayerSettings(updatedLayerSettings);
                    }
                    else
                    {
                        var updatedLayerSettings = new System.Collections.Generic.List<LayerColorItem>();

                        foreach (LayerColorItem lci in importFile.LayerSettings.LayerColorItems)
                        {
                            var layerAssignment = layerAssignments.GetLayerAssignment(lci);

                            if (layerAssignment != null)
                            {
                                var lciToUpdate = lci.Clone();
                                lciToUpdate.LayerAssignment = layerAssignment;
                                updatedLayerSettings.Add(lciToUpdate);
                            }
                        }

                        importFile.UpdateLayerSettings(updatedLayerSettings);
                    }
                }

                return importFile;
            }
            ).ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    // The error callback receives the task's first inner exception wrapped in a
                    // new exception.
                    callbackOnError(sessionId, fileId, new Exception("Error during import", t.Exception.InnerException));
                }

                callbackOnComplete(t.Result, sessionId, fileId);
            });
        }

        public static void UpdateLayerVisibilityAsync(ImportFile file, LayerColorSettings layerAssignments,
            string sessionId, string fileId, Func<ImportFile, string, string, bool> callbackOnComplete)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                file.UpdateVisibility(layerAssignments.LayerColorItems);
                return file;
            }).ContinueWith(t =>
            {
                // Called even if the visibility update threw an exception, which the file's
                // ErrorMessage then holds.
                if (t.Exception != null)
                    file.ErrorMessage = t.Exception.InnerException.Message;
                callbackOnComplete(file, sessionId, fileId);
            });
        }

        public static void RunPartFactoryAsync(ImportFile file, LayerColorSettings layerAssignments,
            string sessionId, string fileId, Func<ImportFile, string, string, bool> callbackOnComplete)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // The token comes from a new source that nothing here cancels, so the import runs
                // until it completes or fails.
                var ct = new System.Threading.CancellationTokenSource().Token;
                file.UpdateLayerSettings(layerAssignments.LayerColorItems);
                PartFactory.DoImport(file, ct);
            }).ContinueWith(t =>
            {
                if (t.Exception != null)
                    file.ErrorMessage = t.Exception.InnerException.Message;
                callbackOnComplete(file, sessionId, fileId);
            });
        }
    }
}
