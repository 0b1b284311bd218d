/*
 * Shows the licence agreement and records who accepted it. Finish is enabled once a name is
 * entered; it writes a JSON record of the name, the UTC time and the domain to the given path and
 * then finishes the overlay. Cancel writes to Log and runs the cancel callback.
 */
using ToolControlGUI.PersonalTools;
using GuiShared;
using ToolControlGUI.Tools;
using System;
using Common;
using System.IO;
using Newtonsoft.Json.Linq;
using ToolControlOperations;
using ToolControlSystem.Interfaces;
using Newtonsoft.Json;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class EulaDialogOverlayVM : AbstractStandardDeviceOverlayVM
    {
        private readonly string mPath;
        private readonly Action mCancelCallback;

        /// <summary>
        /// The base overlay gets empty user instructions; the text shown comes from the view.
        /// </summary>
        public EulaDialogOverlayVM(IDisplayManagerInfo info, string path, Action cancelCallback) : base(string.Empty, info)
        {
            mPath = path;
            mCancelCallback = cancelCallback;
            YesText = GUIStrings.IAccept;
            NoText = GUIStrings.Cancel;

            NameTextFocused = true;
        }

        public string EulaText { get; private set; }
        public string YesText { get; }
        public string NoText { get; }
        private string mNameText;
        public string NameText
        {
            get { return mNameText; }
            set
            {
                if (mNameText != value)
                {
                    mNameText = value;
                    OnPropertyChanged(nameof(NameText));
                }
            }
        }

        public bool NameTextFocused { get; }

        protected override bool FinishCommandCanExecute()
        {
            // The name may not be blank and must have at least two characters, so "A" fails and
            // "Al" passes.
            return !string.IsNullOrWhiteSpace(NameText) && NameText.Length >= 2;
        }

        protected override void FinishCommandExecute()
        {
            // With an empty or null path nothing is written and the overlay stays open.
            if (!string.IsNullOrEmpty(mPath))
            {
                BaseThreadHelper.ExceptionDisplayHandlerMessageBox(ConditionLocations.EULA_Accept, () =>
                {
                    string domainName;
                    try
                    {
                        // Reading the domain name can throw, and then the localized error text is
                        // recorded in its place.
                        domainName = Environment.UserDomainName;
                    }
                    catch
                    {
                        domainName = GUIStrings.Error;
                    }

                    var eulaDoc = new EulaDocument(NameText, DateTime.UtcNow, domainName);

                    // Overwrites any existing file at the path; the overlay finishes only after
                    // the write succeeds.
                    File.WriteAllText(mPath, JsonConvert.SerializeObject(eulaDoc));
                    base.FinishCommandExecute();
                });
            }
        }
        protected override void CancelCommandExecute()
        {
            Log.Write("User input");
            // The callback must not be null, or Invoke throws NullReferenceException.
            mCancelCallback.Invoke();
        }
    }

    /// <summary>
    /// Serialized by Json.NET, so the three property names become the keys in the saved file.
    /// </summary>
    public class EulaDocument
    {
        public EulaDocument(string acceptorName, DateTime acceptanceDate, string domainName)
        {
            AcceptorName = acceptorName;
            AcceptanceDate = acceptanceDate;
            DomainName = domainName;
        }

        public string AcceptorName { get; private set; }
        public DateTime AcceptanceDate { get; private set; }
        public string DomainName { get; private set; }
    }
}
