/*
 * Holds a list of layer items and, for merged views, the import files they came from. Items are
 * matched by LayerColorItem equality, meaning layer name, colour and line type, both when adding
 * and when copying an update onto an existing item. The list is written to XML as a LayerSettings
 * element with assignments and can be read back from it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Import
{
    public class LayerColorSettings
    {
        #region Private Member variables

        private List<ImportFile> _relatedImportFiles = new List<ImportFile>();
        private List<LayerColorItem> _layerColorItems = new List<LayerColorItem>();

        #endregion

        #region Public Properties

        public List<ImportFile> RelatedImportFiles
        {
            get
            {
                return _relatedImportFiles;
            }
        }

        public List<LayerColorItem> LayerColorItems
        {
            get
            {
                return _layerColorItems;
            }
        }

        #endregion

        #region Constructors

        public LayerColorSettings()
        {
        }

        #endregion

        #region Public Functions

        public void AddItem(LayerColorItem lci)
        {
            // An item equal in layer, colour and line type to one already present counts as a
            // duplicate, even if its assignment differs.
            if (_layerColorItems.Contains(lci))
                return;

            _layerColorItems.Add(lci);
        }

        public void RemoveItem(LayerColorItem lci)
        {
            if (_layerColorItems.Contains(lci) == false)
                return;

            _layerColorItems.Remove(lci);
        }

        #endregion

        #region Internal Functions

        /// <summary>
        /// Updates only the first equal item, copying its assignment and visibility, and returns
        /// true only when visibility changed. An unmatched item changes nothing and returns false.
        /// Copying the assignment can raise PropertyChanged on the stored item, which in ImportFile
        /// clears IsValid.
        /// </summary>
        internal bool UpdateLayerSettings(LayerColorItem lci)
        {
            bool bVisChanged = false;

            for (int lciIndex = 0; lciIndex < _layerColorItems.Count; lciIndex++)
            {
                LayerColorItem localLCI = _layerColorItems[lciIndex];

                if (lci.Equals(localLCI))
                {
                    localLCI.LayerAssignment = lci.LayerAssignment;

                    if (localLCI.IsVisible != lci.IsVisible)
                        bVisChanged = true;

                    localLCI.IsVisible = lci.IsVisible;
                    break;
                }
            }

            return bVisChanged;
        }

        /// <summary>
        /// Items are cloned, but the related files are the same objects.
        /// </summary>
        internal LayerColorSettings Clone()
        {
            var clone = new LayerColorSettings();

            foreach (LayerColorItem lci in _layerColorItems)
            {
                clone._layerColorItems.Add(lci.Clone());
            }

            foreach (ImportFile file in _relatedImportFiles)
            {
                clone._relatedImportFiles.Add(file);
            }

            return clone;
        }

        #endregion

        #region XML In/Out

        public void WriteXML(XmlWriter writer)
        {
            writer.WriteStartElement("LayerSettings");

            foreach (LayerColorItem lci in _layerColorItems)
            {
                lci.WriteXML(writer, true);
            }

            writer.WriteEndElement();
        }

        public void ReadXML(XmlReader reader)
        {
            // Moves off the LayerSettings start element. The loop takes each LCI element in turn,
            // relying on LayerColorItem.ReadXML to advance, and stops at the first node with
            // another name, so whitespace nodes end it unless the reader ignores them. Items read
            // are appended to any already held.
            reader.Read();
            while (reader.Name == "LCI")
            {
                LayerColorItem lci = new LayerColorItem();
                lci.ReadXML(reader, true);
                _layerColorItems.Add(lci);
            }
        }

        #endregion
    }
}
