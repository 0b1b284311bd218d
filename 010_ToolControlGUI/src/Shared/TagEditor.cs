/*
 * Lets a view edit the tag of an item supplied through ITagEditSupport: clear it, scan a new one,
 * print it, or generate one from the item's id. Each command comes from the command factory with a
 * CanExecute built from the editor's current state; the property lambdas ignore their sender
 * argument and read mTaggedItemEditor directly. Scanned and generated tags both pass
 * ValidateNewTag, which checks them against the database and shows an error overlay, before any
 * SetTag call.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Printer;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class TagEditor : NotifyPropertyChangedBase
    {
        #region Construction ...

        public TagEditor(ITagEditSupport taggedItemEditor, IDisplayManagerInfo info, ConditionLocations clearTagLocation, ConditionLocations scanTagLocation, ConditionLocations validateTagLocation, ConditionLocations printTagLocation, ConditionLocations generateTagLocation)
        {
            mInfo = info;
            mTaggedItemEditor = taggedItemEditor;
            mValidateTagLocation = validateTagLocation;

            // Enabled only while editing is allowed and a tag is present; a blank but non-null tag
            // still counts as present here.
            ClearTagCommand = info.CommandFactory.Create(
                x => { mTaggedItemEditor.SetTag(null); },
                this,
                x => mTaggedItemEditor.CanEditTag,
                y => mTaggedItemEditor.GetTag() != null,
                (x, y) => x && y,
                clearTagLocation);

            // Single-property form: the selector passes CanEditTag through unchanged.
            ScanTagCommand = info.CommandFactory.Create(
                x => { ScanTagCommandExecute(); },
                this,
                x => mTaggedItemEditor.CanEditTag,
                x => x,
                scanTagLocation);

            // Needs editing allowed, a tag that is not null or whitespace, and printing supported
            // for the configured printers.
            PrintTagCommand = info.CommandFactory.Create(
                x => { PrintTagCommandExecute(); },
                this,
                x => mTaggedItemEditor.CanEditTag,
                y => !string.IsNullOrWhiteSpace(mTaggedItemEditor.GetTag()),
                z => BarcodeLabelMaker.IsPrintSupported(mInfo.Printers),
                (x, y, z) => x && y && z,
                printTagLocation);

            // The reverse tag condition of PrintTagCommand: generation is offered only while the
            // tag is null or whitespace.
            AutoGenerateTagCommand = info.CommandFactory.Create(
                x => { AutoGenerateTagCommandExecute(); },
                this,
                x => mTaggedItemEditor.CanEditTag,
                y => string.IsNullOrWhiteSpace(mTaggedItemEditor.GetTag()),
                (x, y) => x && y,
                generateTagLocation);
        }

        #endregion

        #region Refresh ...

        /// <summary>
        /// Copies the editor's flag into the notifying CanEditTag property so bindings see the
        /// change; it does not re-query command CanExecute state.
        /// </summary>
        public void Refresh()
        {
            CanEditTag = mTaggedItemEditor.CanEditTag;
        }

        #endregion

        #region Clear Command ...

        public bool CanEditTag
        {
            get => mCanEditTag;
            set
            {
                mCanEditTag = value;
                OnPropertyChanged(nameof(CanEditTag));
            }
        }

        public ICommand ClearTagCommand { get; }

        #endregion

        #region Scan Command ...

        public ICommand ScanTagCommand { get; }

        private void ScanTagCommandExecute()
        {
            // Only shows the scan prompt; the scanned text arrives later in OnTagScanReceived.
            new UserScanRequestVM(ToolControlSystem.LocalizedText.GUIStrings.TagScanPrompt,
                    OnTagScanReceived,
                    mInfo)
                .Launch();
        }

        private void OnTagScanReceived(string scannedTag)
        {
            if (ValidateNewTag(scannedTag))
            {
                mTaggedItemEditor.SetTag(scannedTag);
            }
        }

        private bool ValidateNewTag(string tag)
        {
            if (tag == null)
            {
                Log.Write("Null tag");
                return false;
            }

            Log.Write($"Tag scanned: {tag}");

            var valid = false;
            ValidationError validationError;

            // The connection is open only for the TagIsValid call and is disposed before any
            // overlay is shown.
            using (var connection = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                valid = mTaggedItemEditor.TagIsValid(tag, connection, out validationError);
            }

            if (!valid)
            {
                // If we get here then the specified tag is not valid
                Log.Write(Log.Type.Warning, validationError.LogInfo());


                // The single error goes into a list for the exception, which carries the validate
                // location given to the constructor.
                var errorList = new List<ValidationError> { validationError };

                var toolControlValidationException = new ToolControlValidationException(mValidateTagLocation, errorList);
                new ErrorMessageOverlayVM(toolControlValidationException, mInfo).Launch();

                return false;
            }

            Log.Write("Tag scan is valid");
            return true;
        }

        #endregion

        #region Print Tag Command ...

        public ICommand PrintTagCommand { get; }

        private void PrintTagCommandExecute()
        {
            mTaggedItemEditor.PrintTag();
        }

        #endregion

        #region AutoGenerate Tag Command ...

        public ICommand AutoGenerateTagCommand { get; }

        private void AutoGenerateTagCommandExecute()
        {
            var id = mTaggedItemEditor.GetCurrentId();

            // Ids of zero or below cannot produce a tag and raise ArgumentException to the
            // command's execute delegate instead.
            if (id > 0)
            {
                // space available = 9 characters - prefix characters
                var spaceAvailable = 9 - mTaggedItemEditor.TagGeneratePrefix.Length;

                var condensedId = id.ToString();

                if (spaceAvailable < condensedId.Length)
                    throw new ArgumentException($"Item id {id} to big to fit in available space ({spaceAvailable})");


                // Pads the id to at least six digits after the prefix; e.g. a three-character
                // prefix with id 42 gives space 6, "42" fits, and the tag is the prefix followed
                // by "000042". An id longer than six digits stays unpadded and was already checked
                // against the space left.
                var generatedTag = mTaggedItemEditor.TagGeneratePrefix + condensedId.PadLeft(6, '0');

                if (ValidateNewTag(generatedTag))
                {
                    mTaggedItemEditor.SetTag(generatedTag);
                }
            }
            else
            {
                throw new ArgumentException($"Cannot auto generate tag for unexpected item id of {id}");
            }
        }

        #endregion

        #region Private Fields ...

        private readonly ITagEditSupport mTaggedItemEditor;
        private readonly IDisplayManagerInfo mInfo;
        private readonly ConditionLocations mValidateTagLocation;

        private bool mCanEditTag;

        #endregion
    }
}
