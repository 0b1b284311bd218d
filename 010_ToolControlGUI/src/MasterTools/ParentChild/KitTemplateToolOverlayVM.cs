/*
 * Edits the quantities and generic location of one tool inside a kit template through an overlay,
 * and defines the display object that carries a kit tool link with its master tool, units and
 * location. The overlay parses quantity text into rounded decimals. On confirmation it copies the
 * link, validates the quantities, then asks the location picker for its selection before writing
 * results back to the shared MasterKitToolDisplay and invoking the caller's callback. Cancelling
 * calls the callback with null, and closing the overlay through OnFinished disposes the location
 * picker.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Common;
using Database;
using Database.Update;
using GuiShared;
using ToolControlGUI.LocationGenerics;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.ParentChild
{
    public class KitTemplateToolOverlayVM : AbstractOverlayVM
    {
        private readonly MasterKitToolDisplay mKitTemplateToolDisplay;
        private readonly Action<MasterKitToolDisplay> mCallback;
        /// <summary>
        /// Holds the last parsed minimum rounded to two places, or -1 when the text did not parse,
        /// so bad input reaches validation instead of a stale value.
        /// </summary>
        private decimal mMinQuantity;
        /// <summary>
        /// Null means no reload quantity is set; -1 marks unparsable text, as for the minimum.
        /// </summary>
        private decimal? mReloadQuantity;
        private string mMinQuantityString;
        private string mReloadQuantityString;

        public MasterToolIdCardVM IdCard { get; }
        public string SelectQuantitiesHeader { get { return GUIStrings.Select + ": " + GUIStrings.Quantity; } }

        public string MinQuantityString
        {
            get { return mMinQuantityString; }
            set
            {
                if (mMinQuantityString != value)
                {
                    decimal min;
                    // TryParse uses the current culture. On success the text is kept, and
                    // "12.345", for example, rounds to 12.34 because midpoints go to the even
                    // digit. On failure the stored text keeps its previous value while the
                    // quantity becomes -1, and the notification still makes the view re-read the
                    // property.
                    if (decimal.TryParse(value, out min))
                    {
                        mMinQuantityString = value;
                        mMinQuantity = Math.Round(min, 2);    // match database granularity
                    }
                    else
                        mMinQuantity = -1m;
                    OnPropertyChanged("MinQuantityString");
                }
            }
        }

        public string ReloadQuantityString
        {
            get { return mReloadQuantityString; }
            set
            {
                if (mReloadQuantityString != value)
                {
                    decimal reload;
                    if (decimal.TryParse(value, out reload))
                    {
                        mReloadQuantityString = value;
                        mReloadQuantity = Math.Round(reload, 2);    // match database granularity
                    }
                    else if (string.IsNullOrEmpty(value) == true)
                    {
                        mReloadQuantityString = null;
                        mReloadQuantity = null;
                    }
                    else
                        mReloadQuantity = -1;
                    OnPropertyChanged("ReloadQuantityString");
                }
            }
        }

        public bool IsConsumable { get; }

        public string Units { get { return mKitTemplateToolDisplay.Units; } }

        public LocationGenericsToolParentChildListSelectorVM LocationPicker { get; }

        #region Commands
        public ICommand AnswerCommand { get; }
        #endregion

        #region Constructors
        public KitTemplateToolOverlayVM(IDisplayManagerInfo info, MasterKitToolDisplay kitTemplateToolDisplay, Action<MasterKitToolDisplay> callback)
            : base(info)
        {
            IdCard = new MasterToolIdCardVM(info);
            IdCard.ChangeSelection(kitTemplateToolDisplay.MasterTool, null);
            mKitTemplateToolDisplay = kitTemplateToolDisplay;
            mCallback = callback;
            IsConsumable = !kitTemplateToolDisplay.MasterTool.IssueBehavior.IsDurable();
            LocationPicker = new LocationGenericsToolParentChildListSelectorVM(info, null, false, kitTemplateToolDisplay.KitTool.LocationGenericsId);
            // Assigning through the string setters also fills the parsed fields.
            // mMinQuantityString starts null, so the first assignment always passes the change
            // check, and a missing reload quantity formats as empty text and leaves both reload
            // fields null.
            MinQuantityString = kitTemplateToolDisplay.KitTool.MinQuantity.ToString();
            ReloadQuantityString = kitTemplateToolDisplay.KitTool.ReloadQuantity.ToString();
            // The command parameter must be a bool: true confirms and false cancels, and any other
            // value fails the cast.
            AnswerCommand = new AdvancedCommand(info.ErrorHandlerFactory, 
                                                ConditionLocations.KitTemplateToolOverlayVM_AnswerCommand)
            {
                //we want this command to be always executable
                CanExecuteDelegate = (x) => true,
                ExecuteDelegate = (x) => Answered((bool)x)
            };
        }
        #endregion

        #region Methods

        private void Answered(bool answer)
        {
            if (answer == true)
            {
                // The error handler wraps the work in a delegate, which the trailing () runs at
                // once.
                Info.ErrorHandlerFactory.Get(() =>
                {
                    // Working on a shallow copy leaves the display's existing link untouched if
                    // validation fails or the location selection is invalid.
                    WcfMasterToolParentChild newKitTemplateTool = mKitTemplateToolDisplay.KitTool.ShallowCopy();
                    newKitTemplateTool.MinQuantity = mMinQuantity;
                    newKitTemplateTool.ReloadQuantity = mReloadQuantity;
                    List<ValidationError> validationErrors = Database.Validators.WcfMasterToolParentChildValidator.ValidateQuantities(newKitTemplateTool, mKitTemplateToolDisplay.MasterTool);
                    if(validationErrors.Count > 0)
                        throw new ToolControlValidationException(ConditionLocations.KitTemplateToolOverlayVM_Answered, validationErrors);

                    // The picker reports its selection through a callback. Only a valid selection
                    // commits the copy, sets the location (a null location clears the id),
                    // notifies the caller and closes the overlay. An invalid selection leaves the
                    // overlay open with nothing changed.
                    LocationPicker.GetCurrentSelection((loc, isValid) =>
                    {
                        if(isValid == true)
                        {
                            newKitTemplateTool.LocationGenericsId = loc?.Id;
                            mKitTemplateToolDisplay.KitTool = newKitTemplateTool;
                            mKitTemplateToolDisplay.LocationGeneric = loc;
                            mCallback(mKitTemplateToolDisplay);
                            OnFinished();
                        }
                    });
                }, ConditionLocations.KitTemplateToolOverlayVM_Answered)();
            }
            else
            {
                // A null argument tells the caller the edit was cancelled.
                mCallback(null);
                OnFinished();
            }
        }

        protected override void OnFinished()
        {
            // The picker is disposed before the base finish logic runs.
            LocationPicker?.Dispose();
            base.OnFinished();
        }
        #endregion
    }

    /// <summary>
    /// Bundles a kit parent-child link with its master tool, the issue unit's display name and the
    /// generic location, raising change notifications when properties are replaced.
    /// </summary>
    public class MasterKitToolDisplay : NotifyPropertyChangedBase
    {
        #region Fields
        WcfMasterTool mMasterTool;
        WcfMasterToolParentChild mKitTool;
        string mUnits;
        WcfLocationGeneric mLocationGeneric;
        #endregion

        #region Properties
        public WcfMasterTool MasterTool { get { return mMasterTool; } set { if (mMasterTool != value) { mMasterTool = value; OnPropertyChanged("MasterTool"); } } }
        public WcfMasterToolParentChild KitTool { get { return mKitTool; } set { if (mKitTool != value) { mKitTool = value; OnPropertyChanged("KitTool"); } } }
        public string Units { get { return mUnits; } set { if (mUnits != value) { mUnits = value; OnPropertyChanged("Units"); } } }
        public WcfLocationGeneric LocationGeneric { get { return mLocationGeneric; } set { mLocationGeneric = value; OnPropertyChanged("LocationGeneric"); } }
        #endregion

        #region Constructors
        public MasterKitToolDisplay(WcfMasterTool masterTool, WcfMasterToolParentChild kitTemplateTool,
            string units, WcfLocationGeneric locationGeneric)
        {
            mMasterTool = masterTool;
            mKitTool = kitTemplateTool;
            mUnits = units;
            mLocationGeneric = locationGeneric;
        }

        /// <summary>
        /// Reads through the caller's connection, which must already be open and stays owned by the
        /// caller. useChildMaster picks the child id as the master tool key, otherwise the parent
        /// id. Units stay null when the tool has no issue unit, and the location is null when the
        /// link has none.
        /// </summary>
        public MasterKitToolDisplay(WcfMasterToolParentChild kitTemplateTool, System.Data.Common.DbConnection dbConnection, bool useChildMaster, ToolControlSystem.Interfaces.IUserDefinedFieldCacheProvider udfCache)
        {
            mKitTool = kitTemplateTool;
            mMasterTool = new Database.Getters.WcfMasterToolGetter(dbConnection, udfCache).GetByPrimaryKey(useChildMaster ? kitTemplateTool.ChildId : kitTemplateTool.ParentId);
            if(mMasterTool.IssueUnit.HasValue == true)
                mUnits = new Database.Getters.WcfUnitGetter(dbConnection).GetByPrimaryKey(mMasterTool.IssueUnit.Value).DisplayName;
            mLocationGeneric = kitTemplateTool.LocationGenericsId == null ? null : new LocationGenericDb(dbConnection, false).GetById(kitTemplateTool.LocationGenericsId.Value);
        }

        /// <summary>
        /// Builds a new link between the given parent and child master tools, taking the location
        /// id from locationGeneric when one is given. It opens and disposes its own connection only
        /// to read an issue unit's name, and shows the error text if that unit is not found.
        /// </summary>
        public MasterKitToolDisplay(int parentMasterToolId, int childMasterToolId, WcfMasterTool masterTool, WcfLocationGeneric locationGeneric, System.Data.Common.DbConnectionStringBuilder dbConnectionString)
        {
            mKitTool = new WcfMasterToolParentChild(parentMasterToolId, childMasterToolId, locationGeneric?.Id, 1.0m, null);
            mMasterTool = masterTool;
            if (masterTool.IssueUnit != null)
            {
                using (var dbConnection = Database.DalFactory.GetDbConnection(dbConnectionString))
                {
                    dbConnection.Open();
                    mUnits = new Database.Getters.WcfUnitGetter(dbConnection).GetByPrimaryKey(masterTool.IssueUnit.Value)?.DisplayName ?? GUIStrings.Error;
                }
            }
            mLocationGeneric = locationGeneric;
        }
        #endregion
    }
}
