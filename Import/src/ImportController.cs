/*
 * Keeps the list of import files shown to the user and re-runs the part import for any file whose
 * settings change and leave it invalid. It also merges layer, unit and scale settings across
 * several files into single values for display. AddItem subscribes to each file's SettingsUpdated
 * event; when a file raises it while IsValid is false, PartFactory.RunImportAsync is started for
 * it. The static merge methods take any list of files and show disagreement as null or an empty
 * string. Layer assignments used at import are pushed into a UserLayerManagement, which is written
 * to or read from a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Import;

namespace Import
{
    public class ImportController
    {
        /// <summary>
        /// Every ImportFile posts its property-change notifications to this context, so a
        /// controller must have been constructed before any file with PropertyChanged subscribers
        /// changes a property. Constructing a second controller overwrites it for all files.
        /// </summary>
        static public SynchronizationContext UIContext;
        protected IList<ImportFile> _model = new List<ImportFile>();
        public UserLayerManagement _userLayerManagement = new UserLayerManagement();


        public ImportController(SynchronizationContext uiContext)
        {
            ImportController.UIContext = uiContext;
        }

        public void AddItem(ImportFile importFile)
        {
            // Duplicate adds are ignored, so the SettingsUpdated handler is never subscribed twice
            // and one change cannot start two imports. Contains uses ImportFile's default
            // reference equality.
            if (_model.Contains(importFile))
                return;

            _model.Add(importFile);
            importFile.SettingsUpdated += importFile_SettingsUpdated;
        }

        public void RemoveItem(ImportFile importFile)
        {
            if (_model.Contains(importFile) == false)
                return;

            _model.Remove(importFile);
            // Unsubscribing stops later setting changes on the removed file from starting an
            // import through this controller.
            importFile.SettingsUpdated -= importFile_SettingsUpdated;
        }

        private void importFile_SettingsUpdated(ImportFile importFile)
        {
            // Only invalid files are re-imported. IsMM, SetScaleRatio and a changed layer
            // assignment clear IsValid before SettingsUpdated fires. UpdateLayerSettings fires it
            // even when nothing changed, and in that case a still-valid file is left alone.
            if (importFile.IsValid == false)
            {
                PartFactory.RunImportAsync(importFile);
            }
        }

        public LayerColorSettings GetSuperSetSelected()
        {
            // Only files the user has ticked as selected take part in the merge.
            var selectedFiles = (from s in _model where s.IsSelected select s).ToList<ImportFile>();
            return ImportController.GetSuperSet(selectedFiles);
        }

        static public LayerColorSettings GetSuperSet(List<ImportFile> importedFiles)
        {
            // This will be used for the layer and color settings of which to display in the GUI for multiple selected imported files.
            List<LayerColorItem> lciItems = new List<LayerColorItem>();
            LayerColorSettings lciSettings = new LayerColorSettings();

            foreach (ImportFile importFile in importedFiles)
            {
                if (importFile == null)
                    continue;

                // Layer items are matched by layer name, colour and line type. The first file's
                // item is kept as a clone, so the merge never alters the files' own items. If a
                // later file assigns the same layer differently, the merged assignment becomes
                // null to show a mixed value: layer 0 red Cut in one file and Attach in another
                // gives null.
                foreach (LayerColorItem lci in importFile.LayerSettings.LayerColorItems)
                {
                    bool bFound = false;

                    foreach (LayerColorItem superLCI in lciItems)
                    {
                        if (lci.Equals(superLCI))
                        {
                            if (superLCI.LayerAssignment != lci.LayerAssignment)
                                superLCI.LayerAssignment = null;

                            bFound = true;
                            break;
                        }
                    }

                    if (bFound == false)
                    {
                        lciItems.Add(lci.Clone());
                    }

                    // A file is listed as related only when it contributes at least one layer
                    // item, and it is listed only once.
                    if (lciSettings.RelatedImportFiles.Contains(importFile) == false)
                        lciSettings.RelatedImportFiles.Add(importFile);
                }
            }

            // Sorting flickers when the UI is updated, so the sort is being done here not in the UI.
            lciItems.Sort(LayerColorItem.SortByLayerThenColour);

            // AddItem skips items equal to one already present, but the merge loop has already
            // left every item unique.
            foreach (LayerColorItem lci in lciItems)
                lciSettings.AddItem(lci);

            return lciSettings;
        }


        static public UnitSuperSet GetUnitSuperSet(List<ImportFile> importedFiles)
        {
            // This will be used for the units mm or inch value of which to display in the GUI for multiple selected imported files.
            UnitSuperSet unitSet = new UnitSuperSet();

            bool bIsFirst = true;

            // The first non-null file sets the unit. The first disagreement sets IsMM to null,
            // meaning mixed, and stops the scan. With no non-null files the set is returned as
            // constructed.
            foreach (ImportFile importFile in importedFiles)
            {
                if (importFile == null)
                    continue;

                if (bIsFirst == true)
                {
                    unitSet.IsMM = importFile.IsMM;
                    bIsFirst = false;
                }
                else
                {
                    if (unitSet.IsMM != importFile.IsMM)
                    {
                        unitSet.IsMM = null;
                        break;
                    }
                }
            }

            return unitSet;
        }

        static public string GetScaleText(List<ImportFile> importedFiles)
        {
            // This will be used for the auto scale value to display in the GUI for multiple selected imported files.
            double ratio1 = 1;
            double ratio2 = 1;
            bool bIsFirst = true;

            // Both parts of the ratio must match across every non-null file, and any mismatch
            // returns an empty string. With no non-null files the result is "1:1". The numbers are
            // formatted with the current culture; for example, ratios 1 and 2 give "1:2".
            foreach (ImportFile importFile in importedFiles)
            {
                if (importFile == null)
                    continue;

                if (bIsFirst == true)
                {
                    ratio1 = importFile.ScaleRatio1;
                    ratio2 = importFile.ScaleRatio2;
                    bIsFirst = false;
                }
                else
                {
                    if ((ratio1 != importFile.ScaleRatio1) || (ratio2 != importFile.ScaleRatio2))
                        return "";
                }
            }

            return ratio1.ToString() + ":" + ratio2.ToString();
        }

        public void SaveAssignments(Stream stream)
        {
            foreach (ImportFile file in _model)
            {
                // This uses PartsModel.SettingsUsedToImport rather than the file's current
                // LayerSettings. Files without a parts model, or without those settings,
                // contribute nothing.
                if (file.PartsModel != null && file.PartsModel.SettingsUsedToImport != null)
                {
                    foreach (LayerColorItem item in file.PartsModel.SettingsUsedToImport.LayerColorItems)
                    {
                        _userLayerManagement.UpdateWithLayerAssignment(item);
                    }
                }
            }

            _userLayerManagement.SaveToStore(stream);
        }

        public void LoadAssignments(Stream stream)
        {
            try
            {
                // Any exception from loading is caught and discarded, so the caller sees no error
                // and the management object stays in whatever state the load reached.
                _userLayerManagement.LoadFromStore(stream);
            }
            catch
            {
            }
        }
    }
}
