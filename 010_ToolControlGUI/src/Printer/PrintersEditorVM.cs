/*
 * Holds up to three printer names (Zebra label, Zebra receipt, generic receipt) for editing, each
 * filled only when its Show flag is set at construction. RefreshDisplay loads the names from a
 * given PrinterConfig list or from the shared info. The Edit and Clear commands change a name
 * through the system print dialog or by blanking it, and GetPrinterUpdate turns the non-blank
 * names back into a list. Every edit reports true through the change callback and every refresh
 * reports false, so the owner can track unsaved changes.
 */
using System;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using System.Collections.Generic;
using System.Data.Common;
using Database.Update;
using ToolControlGUI.Shared;
using System.Windows.Controls;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using GuiShared.Printers;

namespace ToolControlGUI.Printer
{
    public class PrintersEditorVM : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Source of the default printer list, of the error handler factory used by every command,
        /// and of the context passed to ReceiptMaker for a test receipt.
        /// </summary>
        readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// May be null; every call goes through ?. so a missing callback only disables change
        /// tracking.
        /// </summary>
        readonly Action<bool> mIsChangedCallback;
        bool mCanEditInfo;
        string mLabelZebraName;
        string mReceiptZebraName;
        string mReceiptGenericName;
        /// <summary>
        /// Receives the generic receipt name when its test command runs; when null that command
        /// does nothing.
        /// </summary>
        readonly Action<string> mReceiptPrinterTestCallback;

        /// <summary>
        /// The Edit and Clear commands read this value in their CanExecute delegates.
        /// </summary>
        public bool CanEditInfo
        {
            get => mCanEditInfo;
            set
            {
                mCanEditInfo = value;
                OnPropertyChanged("CanEditInfo");
            }
        }

        public string LabelZebraName
        {
            get => mLabelZebraName;
            set
            {
                mLabelZebraName = value;
                OnPropertyChanged("LabelZebraName");
            }
        }
        public string ReceiptZebraName
        {
            get => mReceiptZebraName;
            set
            {
                mReceiptZebraName = value;
                OnPropertyChanged("ReceiptZebraName");
            }
        }

        public string ReceiptGenericName
        {
            get => mReceiptGenericName;
            set
            {
                mReceiptGenericName = value;
                OnPropertyChanged("ReceiptGenericName");
            }
        }

        public ICommand EditLabelZebraNameCommand { get; }
        public ICommand ClearLabelZebraNameCommand { get; }
        public ICommand EditReceiptZebraNameCommand { get; }
        public ICommand ClearReceiptZebraNameCommand { get; }

        public ICommand EditReceiptGenericNameCommand { get; }
        public ICommand ClearReceiptGenericNameCommand { get; }

        public ICommand PrintTestReceiptGenericCommand { get; }
        public ICommand PrintTestReceiptCommand { get; }

        /// <summary>
        /// Fixed at construction; RefreshDisplay blanks a slot whose flag is false, so a hidden
        /// slot adds nothing to GetPrinterUpdate unless it is set through its property or commands.
        /// </summary>
        public bool ShowZebraLabelPrinter { get; }
        public bool ShowZebraReceiptPrinter { get; }
        public bool ShowGenericPrinters { get; }
        public PrintersEditorVM(IDisplayManagerInfo info, Action<bool> isChangedCallback, bool canEditInfo, bool showZebraLabelPrinter, bool showZebraReceiptPrinter, bool showGenericPrinters, Action<string> receiptPrinterTestCallback = null)
        {
            mInfo = info;
            mIsChangedCallback = isChangedCallback;
            CanEditInfo = canEditInfo;
            ShowZebraLabelPrinter = showZebraLabelPrinter;
            ShowZebraReceiptPrinter = showZebraReceiptPrinter;
            ShowGenericPrinters = showGenericPrinters;
            mReceiptPrinterTestCallback = receiptPrinterTestCallback;


            // Each Edit/Clear pair differs only in the property it writes: the lambda passed in is
            // that property's setter, so one shared execute method serves all three slots. All six
            // are enabled only while CanEditInfo is true.
            EditLabelZebraNameCommand =
                new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UI_AdminPrintersEditorVMA, HandlerType.DisplayOverlay)
                {
                    ExecuteDelegate = x => EditPrinterNameCommandExecute(nm => LabelZebraName = nm),
                    CanExecuteDelegate = x => CanEditInfo
                };
            ClearLabelZebraNameCommand =
                new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UI_AdminPrintersEditorVMB, HandlerType.DisplayOverlay)
                {
                    ExecuteDelegate = x => ClearPrinterNameCommandExecute(nm => LabelZebraName = nm),
                    CanExecuteDelegate = x => CanEditInfo
                };
            EditReceiptZebraNameCommand =
                new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UI_AdminPrintersEditorVMC, HandlerType.DisplayOverlay)
                {
                    ExecuteDelegate = x => EditPrinterNameCommandExecute(nm => ReceiptZebraName = nm),
                    CanExecuteDelegate = x => CanEditInfo
                };
            ClearReceiptZebraNameCommand =
                new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UI_AdminPrintersEditorVMD, HandlerType.DisplayOverlay)
                {
                    ExecuteDelegate = x => ClearPrinterNameCommandExecute(nm => ReceiptZebraName = nm),
                    CanExecuteDelegate = x => CanEditInfo
                };

            EditReceiptGenericNameCommand =
                new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UI_AdminPrintersEditorVME, HandlerType.DisplayOverlay)
                {
                    ExecuteDelegate = x => EditPrinterNameCommandExecute(nm => ReceiptGenericName = nm),
                    CanExecuteDelegate = x => CanEditInfo
                };
            ClearReceiptGenericNameCommand =
                new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UI_AdminPrintersEditorVMF, HandlerType.DisplayOverlay)
                {
                    ExecuteDelegate = x => ClearPrinterNameCommandExecute(nm => ReceiptGenericName = nm),
                    CanExecuteDelegate = x => CanEditInfo
                };

            // The test commands ignore CanEditInfo and are enabled as soon as their printer name
            // is non-empty, for example after a refresh finds a configured printer.
            PrintTestReceiptGenericCommand =
                new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UI_AdminPrintersEditorVMG, HandlerType.DisplayOverlay)
                {
                    ExecuteDelegate = x => PrintTestReceiptGenericCommandExecute(),
                    CanExecuteDelegate = x => !string.IsNullOrEmpty(ReceiptGenericName)
                };
            PrintTestReceiptCommand =
                new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.UI_AdminPrintersEditorVMH, HandlerType.DisplayOverlay)
                {
                    ExecuteDelegate = x => PrintTestReceiptCommandExecute(),
                    CanExecuteDelegate = x => !string.IsNullOrEmpty(ReceiptZebraName)
                };
            // Runs last because RefreshDisplay reads the Show flags and the change callback set
            // above; null loads the names from mInfo.Printers and reports false to the callback.
            RefreshDisplay(null);
        }

        /// <summary>
        /// Indexes the array by the numeric value of Permissions.AddEditPrinters; a null array
        /// gives false, while an array too short for that index throws.
        /// </summary>
        public static bool CheckPermissions(bool[] permissions)
        {
            return permissions != null && permissions[(int)Permissions.AddEditPrinters];
        }

        private void EditPrinterNameCommandExecute(Action<string> propertySetAction)
        {
            // Waits for the dialog's result; the dialog itself is built in the method below, whose
            // name marks it as UI-thread-only.
            var name = ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread<string>(GetUserSelectedPrinterNameMustBeOnUiThread);
            // Null or empty means the dialog was cancelled, so the property and the change flag
            // are left as they were.
            if (string.IsNullOrEmpty(name))
            {
                Log.Write("User cancelled");
                return;
            }

            Log.Write($"User selected {name}");
            propertySetAction(name);
            mIsChangedCallback?.Invoke(true);
        }

        /// <summary>
        /// ShowDialog returns a nullable bool, so only an explicit true yields the chosen queue's
        /// name; false or null both return null.
        /// </summary>
        private string GetUserSelectedPrinterNameMustBeOnUiThread()
        {
            var printDialog = new PrintDialog();
            return printDialog.ShowDialog() == true ? printDialog.PrintQueue.Name : null;
        }

        private void ClearPrinterNameCommandExecute(Action<string> propertySetAction)
        {
            // An empty name makes GetPrinterUpdate omit this printer type, so saving after a clear
            // removes it from the configuration.
            propertySetAction(string.Empty);
            mIsChangedCallback?.Invoke(true);
        }

        public void RefreshDisplay(List<PrinterConfig> printerConfigs = null)
        {
            // A caller-supplied list takes priority; null falls back to the shared list in mInfo.
            var printers = printerConfigs ?? mInfo.Printers;
            // A slot is filled only when the maker reports a supported printer and the slot is
            // shown; the admin editor, built with flags true, false, false, always blanks both
            // receipt slots.
            if (BarcodeLabelMaker.IsPrintSupported(printers, out string labelZebraName) && ShowZebraLabelPrinter)
            {
                LabelZebraName = labelZebraName;
            }
            else
            {
                LabelZebraName = string.Empty;
            }

            if (ReceiptMaker.IsPrintSupported(printers, out string receiptZebraName) && ShowZebraReceiptPrinter)
            {
                ReceiptZebraName = receiptZebraName;
            }
            else
            {
                ReceiptZebraName = string.Empty;
            }
            if (ReceiptMakerGeneric.IsPrintSupported(printers, out string receiptGenericName) && ShowGenericPrinters)
            {
                ReceiptGenericName = receiptGenericName;
            }
            else
            {
                ReceiptGenericName = string.Empty;
            }
            // Reports that the displayed names now match the loaded configuration, which clears
            // the owner's unsaved-change state.
            mIsChangedCallback?.Invoke(false);
        }

        /// <summary>
        /// Builds a new list in the fixed order label, Zebra receipt, generic receipt, skipping
        /// null, empty or whitespace-only names; with all three blank it returns an empty list.
        /// </summary>
        public List<PrinterConfig> GetPrinterUpdate()
        {
            var printers = new List<PrinterConfig>();
            if (!string.IsNullOrWhiteSpace(LabelZebraName))
            {
                printers.Add(new PrinterConfig
                {
                    Type = SupportedPrinterTypes.Label_Zebra,
                    Name = LabelZebraName
                });
            }
            if (!string.IsNullOrWhiteSpace(ReceiptZebraName))
            {
                printers.Add(new PrinterConfig
                {
                    Type = SupportedPrinterTypes.Receipt_Zebra,
                    Name = ReceiptZebraName
                });
            }
            if (!string.IsNullOrWhiteSpace(ReceiptGenericName))
            {
                printers.Add(new PrinterConfig
                {
                    Type = SupportedPrinterTypes.Receipt_Generic,
                    Name = ReceiptGenericName
                });
            }

            return printers;
        }

        private void PrintTestReceiptGenericCommandExecute()
        {
            // Only passes the name on; the printing itself is left to whoever supplied the
            // callback.
            mReceiptPrinterTestCallback?.Invoke(ReceiptGenericName);
        }

        private void PrintTestReceiptCommandExecute()
        {
            var info = mInfo;
            // Two text lines: a localized test heading and today's short date in local time.
            var lines = new List<string> { "*** " + GUIStrings.Test + " ***", DateTime.UtcNow.ToLocalTime().ToShortDateString() ?? ""};
            // The ZplManager callback appends a blank line, the fixed sample value as text and the
            // same value as a barcode. The displayed ReceiptZebraName is passed, so the test can
            // target a printer that is not yet saved.
            ReceiptMaker.PrintReceipt(info, lines, (ZplManager mgr) => {
                mgr.AddLine(string.Empty);
                var barCodeLine = "ABC123";
                mgr.AddLine("*** " + barCodeLine + " ***");
                mgr.AddBarCodeLine(barCodeLine);
            }, this.ReceiptZebraName);
        }
    }
}
