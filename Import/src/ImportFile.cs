/*
 * Holds one DXF or DWG file through its import: the original bytes as Base64, the geometry model,
 * its layer and colour items, the unit and scale options, and the parts result with a status
 * derived from it. Changing units or scale rescales the loaded model in place, clears IsValid and
 * raises SettingsUpdated, which ImportController uses to start a new import. Changing a layer
 * item's assignment also clears IsValid. Visibility changes go a separate way, through
 * UpdateVisibility to the third-party model and VisibilityUpdated, without invalidating the file.
 * Property-change notifications are posted to ImportController.UIContext, so bound handlers run on
 * that context.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Import
{
    public class ImportFile : System.ComponentModel.INotifyPropertyChanged
    {
        #region Enums and Delegates

        public enum DefaultPartName
        {
            FILE = 0,
            LABEL,
            BLOCK,
            PREFER_LABEL
        };

        public enum FileExtension
        {
            DXF = 0,
            DWG
        };

        /// <summary>
        /// Status stays NONE until a parts model is assigned; the PartsModel setter chooses among
        /// the last three values.
        /// </summary>
        public enum ImportStatus
        {
            NONE = 0,
            LOAD_ERROR,
            DXF_DWG_LOADED,
            NO_PARTS_IDENTIFIED,
            PARTS_IDENTIFIED_WITH_UNUSED_GEOMETRY,
            PARTS_IDENTIFIED
        };

        public delegate void OnSettingsUpdated(ImportFile importFile);
        public delegate void OnVisibilityUpdated(ImportFile importFile);

        #endregion

        #region Events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public event OnSettingsUpdated SettingsUpdated;
        public event OnVisibilityUpdated VisibilityUpdated;

        #endregion

        #region Private Member variables

        // Options that get defined when the import file gets added.
        private DefaultPartName _namePartBy = DefaultPartName.LABEL;
        private bool _importBlocksSeparately = false;

        // Properties read from the dwg or dxf.
        private string _fileName = "";
        private FileExtension _fileType;
        private string _originalFileBase64 = null;
        private Stream _fileStream = null;
        private IThirdPartyModel _3rdPartyModel = null;
        private Model _importModel = null;
        private PartsModel _partsModel = null;

        // Options that can be changed
        private bool _bMM = true;
        private double _scaleRatio1 = 1.0;
        private double _scaleRatio2 = 1.0;

        // Layer settings read from or assigned to dwg/dxf.
        private LayerColorSettings _layerSettings = new LayerColorSettings();

        // Properties that get updated during the importing process.
        private bool _bIsValid = false;
        private ImportStatus _importStatus = ImportStatus.NONE;

        // Properties from the state of the UI.
        private bool _bIsSelected = false;
        private bool _bIsAttached = false;

        /// <summary>
        /// Set only by the three-argument constructor; the single-argument constructor leaves it
        /// null.
        /// </summary>
        public ImportController _controller;

        #endregion

        #region Public Properties

        public DefaultPartName PartNameType
        {
            get
            {
                return _namePartBy;
            }

            set
            {
                _namePartBy = value;
            }
        }

        public bool ImportBlockSeparately
        {
            get
            {
                return _importBlocksSeparately;
            }

            set
            {
                _importBlocksSeparately = value;
            }
        }

        public String FileName
        {
            get
            {
                return _fileName;
            }

            set
            {
                _fileName = value;
                NotifyPropertyChanged("FileName");
            }
        }

        public FileExtension FileType
        {
            get
            {
                return _fileType;
            }

            set
            {
                _fileType = value;
                NotifyPropertyChanged("FileType");
            }
        }

        public Boolean IsLoadedFromXML { get; set; }

        // Base64 encoding of the original dxf or dwg file.
        public string OriginalFileBase64
        {
            get
            {
                return _originalFileBase64;
            }
        }

        // The stream for the import file's contents.
        public Stream FileStream
        {
            get
            {
                return _fileStream;
            }

            // The stream must support Length and Position. Its content is read into a buffer of
            // the stream's full length and kept as Base64.
            set
            {
                _fileStream = value;

                // A null stream leaves OriginalFileBase64 holding the previous encoding.
                if (_fileStream != null)
                {
                    byte[] contents = new byte[_fileStream.Length];
                    _fileStream.Read(contents, 0, contents.Length);
                    _originalFileBase64 = Convert.ToBase64String(contents);

                    // Move the stream back to the begining.
                    _fileStream.Position = 0;
                }
            }
        }

        public IThirdPartyModel ThirdPartyModel
        {
            get
            {
                return _3rdPartyModel;
            }

            set
            {
                _3rdPartyModel = value;
                NotifyPropertyChanged("ThirdPartyModel");
            }
        }

        public bool IsMM
        {
            get
            {
                return _bMM;
            }

            // The model is held in millimetres. Switching from mm to inches multiplies it by 25.4
            // and switching back divides, so a 10-unit edge becomes 254 and then 10 again. Without
            // a model only the flag changes, and the ImportModel setter applies the conversion
            // later.
            set
            {
                bool currentValue = _bMM;

                if (_bMM != value)
                {
                    _bMM = value;
                    NotifyPropertyChanged("IsMM");
                }

                // currentValue is compared rather than _bMM because _bMM has already been
                // overwritten above.
                if (_importModel != null && currentValue != value)
                {
                    if (currentValue)
                        _importModel.Scale(25.4);
                    else
                        _importModel.Scale(1.0 / 25.4);

                    // This invalidation is used to prompt the import file to be processes again.
                    IsValid = false;
                    // IsValid is cleared before the event so that ImportController's handler sees
                    // an invalid file and re-runs the import.
                    if (SettingsUpdated != null)
                        SettingsUpdated.Invoke(this);
                }
            }
        }

        public double ScaleRatio1
        {
            get
            {
                return _scaleRatio1;
            }
        }

        public double ScaleRatio2
        {
            get
            {
                return _scaleRatio2;
            }
        }

        /// <summary>
        /// The model holds geometry scaled by ratio2/ratio1, so only the relative change is
        /// applied. Going from 1:1 to 1:2 scales by 2, and then from 1:2 to 2:1 scales by 0.5/2 =
        /// 0.25. A ratio set before a model exists is only stored, and the model is scaled by it
        /// when it arrives. A ratio1 of zero gives a division by zero.
        /// </summary>
        public void SetScaleRatio(double ratio1, double ratio2)
        {
            if (_importModel == null)
            {
                _scaleRatio1 = ratio1;
                _scaleRatio2 = ratio2;
                return;
            }

            // Return if there is nothing to do.
            if ((_scaleRatio1 == ratio1) && (_scaleRatio2 == ratio2))
                return;

            // Get the current scale ratio, and determine the difference between the current value and the new value.
            double currentRatio = _scaleRatio2 / _scaleRatio1;
            double newRatio = ratio2 / ratio1;
            _importModel.Scale(newRatio / currentRatio);

            // This invalidation is used to prompt the import file to be processes again.
            IsValid = false;
            // The stored ratios are replaced only after scaling, because currentRatio must be
            // computed from the old values.
            _scaleRatio1 = ratio1;
            _scaleRatio2 = ratio2;

            if (SettingsUpdated != null)
                SettingsUpdated.Invoke(this);
        }

        public Model ImportModel
        {
            get
            {
                return _importModel;
            }
            // A newly assigned model gets the unit and ratio chosen so far, in that order: an inch
            // file at 1:2 is multiplied by 25.4 and then by 2. LayerSettings is then rebuilt from
            // clones of the model's layer items, so edits to LayerSettings never touch the model's
            // own list.
            set
            {
                _importModel = value;

                if (_bMM == false)
                {
                    _importModel.Scale(25.4);
                }

                double scaleRatio = _scaleRatio2 / _scaleRatio1;
                if (scaleRatio != 1.0)
                    _importModel.Scale(scaleRatio);

                _layerSettings.LayerColorItems.Clear();

                foreach (LayerColorItem lci in _importModel._layerColourItems)
                {
                    LayerColorItem clone = lci.Clone();
                    // Each clone is watched so that a later assignment change, or any other
                    // non-visibility change, marks the file for re-import.
                    clone.PropertyChanged += LayerColorItem_PropertyChanged;
                    _layerSettings.LayerColorItems.Add(clone);
                }
            }
        }

        private void LayerColorItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Visibility only affects display and is applied through UpdateVisibility. Any other
            // change, such as LayerAssignment, clears IsValid here without raising
            // SettingsUpdated, so the import runs at the next SettingsUpdated.
            if (e.PropertyName != "IsVisible")
                IsValid = false;
        }

        public PartsModel PartsModel
        {
            get
            {
                return _partsModel;
            }
            set
            {
                _partsModel = value;

                // No parts gives NO_PARTS_IDENTIFIED. Parts plus any unused geometry give
                // PARTS_IDENTIFIED_WITH_UNUSED_GEOMETRY; otherwise the status is PARTS_IDENTIFIED.
                if (_partsModel.Parts.Count == 0)
                    Status = ImportStatus.NO_PARTS_IDENTIFIED;
                else if (_partsModel.UnusedGeometry.Count > 0)
                    Status = ImportStatus.PARTS_IDENTIFIED_WITH_UNUSED_GEOMETRY;
                else
                    Status = ImportStatus.PARTS_IDENTIFIED;

                NotifyPropertyChanged("PartsModel");
            }
        }

        public LayerColorSettings LayerSettings
        {
            get
            {
                return _layerSettings;
            }
        }

        /// <summary>
        /// Copies assignment and visibility from each update item onto the matching layer item,
        /// matched by layer name, colour and line type; updates with no match are ignored.
        /// SettingsUpdated fires even when nothing changed. Whether a re-import follows depends on
        /// IsValid, which a changed assignment clears through LayerColorItem_PropertyChanged.
        /// </summary>
        public void UpdateLayerSettings(List<LayerColorItem> updateSet)
        {
            foreach (LayerColorItem updateLCI in updateSet)
            {
                _layerSettings.UpdateLayerSettings(updateLCI);
            }

            if (SettingsUpdated != null)
                SettingsUpdated.Invoke(this);
        }

        public void UpdateVisibility(List<LayerColorItem> updateSet)
        {
            bool bChanged = false;

            foreach (LayerColorItem updateLCI in updateSet)
            {
                // The update call sits to the left of || so it runs for every item; with bChanged
                // first, the first change would skip all remaining updates.
                bChanged = _layerSettings.UpdateLayerSettings(updateLCI) || bChanged;
            }

            if (bChanged == true)
            {
                // Runs only when at least one visibility differed, and then passes the whole
                // update set, not just the changed items. Assignment changes alone do not trigger
                // this call.
                ThirdPartyModel.UpdateVisibilities(updateSet);

                if (VisibilityUpdated != null)
                    VisibilityUpdated.Invoke(this);
            }
        }

        public string ErrorMessage { get; set; }
        /// <summary>
        /// Any non-null message counts as an error, even an empty one.
        /// </summary>
        public Boolean HasError { get { return (ErrorMessage != null); } }

        // This flag gets set once the import file has been processed.
        public bool IsValid
        {
            get
            {
                return _bIsValid;
            }
            // Notifies even when the value is unchanged.
            set
            {
                _bIsValid = value;
                NotifyPropertyChanged("IsValid");
            }
        }

        public ImportStatus Status
        {
            get
            {
                return _importStatus;
            }
            set
            {
                _importStatus = value;
                NotifyPropertyChanged("Status");
            }
        }

        // This flag is set by a boolean property in the binding which is linked to the icon which is checked by the user.
        public bool IsSelected
        {
            get
            {
                return _bIsSelected;
            }

            set
            {
                _bIsSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        // This flag gets set by a boolean property in the binding which is linked to the icon which is checked by the user.
        public bool IsAttached
        {
            get
            {
                return _bIsAttached;
            }

            set
            {
                _bIsAttached = value;
                NotifyPropertyChanged("IsAttached");
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The file type comes from the extension regardless of case. Any other extension leaves
        /// _fileType at its default, DXF.
        /// </summary>
        public ImportFile(string fileName, ImportController importController, bool bIsLoadedFromXML = false)
        {
            _fileName = fileName;
            _controller = importController;

            string lowerCaseFileName = fileName.ToLowerInvariant();

            if (lowerCaseFileName.EndsWith(".dxf"))
                _fileType = FileExtension.DXF;
            else if (lowerCaseFileName.EndsWith(".dwg"))
                _fileType = FileExtension.DWG;

            ErrorMessage = null;
			IsValid = false;
            IsLoadedFromXML = bIsLoadedFromXML;
        }

        /// <summary>
        /// Same as the constructor above but without a controller, so _controller stays null;
        /// ImportProcesses builds files with this one.
        /// </summary>
        public ImportFile(string fileName)
        {
            _fileName = fileName;

            string lowerCaseFileName = fileName.ToLowerInvariant();

            if (lowerCaseFileName.EndsWith(".dxf"))
                _fileType = FileExtension.DXF;
            else if (lowerCaseFileName.EndsWith(".dwg"))
                _fileType = FileExtension.DWG;

            ErrorMessage = null;
            IsValid = false;
            IsLoadedFromXML = false;
        }

        #endregion

        #region Support Functions

        /// <summary>
        /// Raises PropertyChanged asynchronously on ImportController.UIContext, so handlers run
        /// later on that context rather than on the calling thread. The handler is read again
        /// inside the callback because subscribers may have changed by then. With no subscribers
        /// nothing is posted.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (PropertyChanged != null)
                ImportController.UIContext.Post(
                (state) =>
                {
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                },
                null);
        }

        #endregion
    }
}
