/*
 * Creates and owns a TorqCheck hardware connection, exposes bindable commands that send text or
 * typed commands to it, and appends every request and reply to the Results transcript. Most
 * requests go through CommandExecute, which builds a command around a shared reply callback,
 * appends a timestamped header with the ASCII payload, and then sends it. Readings and unexpected
 * data from the device arrive through events and are logged under a DATA header. Status monitor
 * updates replace Status. Reconnect disposes the current hardware and builds a new instance
 * through the stored factory, so the same handlers are attached again; Dispose detaches them and
 * releases the hardware.
 */
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using ToolControlSystem;
using GuiShared;
using Common;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ToolControlDevice.Hardware.Commands;
using ToolControlHardware.Communication.Commands;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.TorqCheck
{
  public class DiagnosticsVM : NotifyPropertyChangedBase, IStandardOverlayContent, IDisposable
  {

    /// <summary>
    /// This object owns the HW when this object is created
    /// </summary>
    /// <param name="deviceInfo">Device info needed to create the TorqCheck hardware object</param>
    public DiagnosticsVM(IDeviceInfo deviceInfo)
    {
      // Creation and event wiring live in one delegate, so every instance gets the same three
      // handlers, including the ones built later by ReconnectCommandExecute.
      mCreateHardware = () =>
      {
        TorqCheck hardware = TorqCheck.Create(deviceInfo, 3);
        hardware.UnexpectedData += OnSpontaneousData;
        hardware.Reading += OnSpontaneousData;
        hardware.CurrentStatusUpdated += OnCurrentStatusUpdated;
        return hardware;
      };
      // The hardware is created here in the constructor, so this object owns a connection from
      // construction until Dispose.
      mHardware = mCreateHardware();

      // Every command reports failures through the device's error handler factory under its own
      // ConditionLocations value. Only the monitor start and stop commands have a state-dependent
      // CanExecute; all the others can always run.
      UnitsButtonCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsUnitsButton, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => UnitsButtonCommandExecute()
      };

      ModeButtonCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsModeButton, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => ModeButtonCommandExecute()
      };

      TargetButtonCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsTargetButton, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => TargetButtonCommandExecute()
      };

      ResetButtonCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsResetButton, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => ResetButtonCommandExecute()
      };

      // Both CanExecute checks read IsMonitoringStatus, so at most one of start and stop is
      // enabled at a time.
      MonitorStartCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsMonitorStart, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => MonitorStartCommandCanExecute(),
        ExecuteDelegate = x => MonitorStartCommandExecute()
      };

      MonitorStopCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsMonitorStop, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => MonitorStopCommandCanExecute(),
        ExecuteDelegate = x => MonitorStopCommandExecute()
      };

      GetInfoCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsGetInfo, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => GetInfoCommandExecute()
      };

      ClearTargetsCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsClearTargets, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => ClearTargetsCommandExecute()
      };

      LockCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsLock, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => LockCommandExecute()
      };

      ReconnectCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsReconnect, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => ReconnectCommandExecute()
      };

      SendCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsSend, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => SendCommandExecute()
      };

      TargetSendCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsTargetSend, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => TargetSendCommandExecute()
      };

      // The command parameter goes through ToString and int.Parse, so a null parameter or one that
      // is not integer text throws inside the delegate. The integer is then cast to the enum as
      // is.
      ModeSetCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsModeSet, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => ModeSetCommandExecute(int.Parse(x.ToString()))
  };

  SensitivitySetCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsSensitivitySet, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => SensitivitySetCommandExecute(int.Parse(x.ToString()))
      };

      ResetSetCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsResetSet, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => ResetSetCommandExecute(int.Parse(x.ToString()))
      };

      HoldTimeSetCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsHoldTimeSet, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => HoldTimeSetCommandExecute()
      };

      LoadTargetsCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsLoadTargets, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => LoadTargetsCommandExecute()
      };

      SetTargetCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsSetTarget, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => SetTargetCommandExecute(int.Parse(x.ToString()))
      };

      // After clearing, later appends build the transcript again from empty.
      ClearResultsCommand = new AdvancedCommand(deviceInfo.ErrorHandlerFactory, ConditionLocations.TorqCheckDiagnosticsClearResults, HandlerType.DisplayOverlay)
      {
        CanExecuteDelegate = x => true,
        ExecuteDelegate = x => Results = string.Empty
      };

    }

    public void Dispose()
    {
      DisposeHardware();
    }

    /// <summary>
    /// Handlers are removed before Dispose so the old instance no longer calls into this object.
    /// The field keeps pointing at the disposed instance until ReconnectCommandExecute assigns a
    /// new one.
    /// </summary>
    private void DisposeHardware()
    {
      if (mHardware != null)
      {
        mHardware.Reading -= OnSpontaneousData;
        mHardware.UnexpectedData -= OnSpontaneousData;
        mHardware.CurrentStatusUpdated -= OnCurrentStatusUpdated;
      }

      mHardware?.Dispose();
    }

    /// <summary>
    /// Handles both the UnexpectedData and the Reading events, so the transcript logs both the same
    /// way and does not tell them apart.
    /// </summary>
    private void OnSpontaneousData(string data)
    {
      ResultsAddCommand("DATA");
      Results += data;
    }

    /// <summary>
    /// The factory receives the reply callback and returns the command to send. In the callback a
    /// Success reply is appended unchanged, and any other result is appended as its enum name plus
    /// a newline. The header is written from the command's payload before the command is sent.
    /// </summary>
    private void CommandExecute(Func<Action<CommandResults, string>, BaseCommand> commandFactory)
    {
      var cmd = commandFactory((result, response) =>
      {
        if (result == CommandResults.Success)
        {
          Results += response;
        }
        else
        {
          Results += $"{result}\n";
        }
      });

      ResultsAddCommand(Encoding.ASCII.GetString(cmd.GetCommandPayload()));
      mHardware.SendCommandToDevice(cmd);
    }

    public ICommand MonitorStartCommand { get; }

    private void MonitorStartCommandExecute()
    {
      mHardware?.StartStatusMonitor();
    }

    private bool MonitorStartCommandCanExecute()
    {
      // Comparing the nullable result with false means a null mHardware gives false rather than
      // null, which disables both monitor commands.
      return mHardware?.IsMonitoringStatus == false;
    }

    public ICommand MonitorStopCommand { get; }

    private void MonitorStopCommandExecute()
    {
      mHardware?.StopStatusMonitor();
    }

    private bool MonitorStopCommandCanExecute()
    {
      return mHardware?.IsMonitoringStatus == true;
    }

    /// <summary>
    /// Raises PropertyChanged on every assignment, even when the status is unchanged.
    /// </summary>
    public CurrentStatus Status { get => mStatus;  set { mStatus = value; OnPropertyChanged(nameof(Status)); } }

    private void OnCurrentStatusUpdated(CurrentStatus status)
    {
      Status = status;
    }

    public ICommand UnitsButtonCommand { get; }

    private void UnitsButtonCommandExecute()
    {
      CommandExecute(cb => new BaseCommand("bunits", 2000, cb));
    }

    public ICommand ModeButtonCommand { get; }

    private void ModeButtonCommandExecute()
    {
      CommandExecute(cb => new ModeButtonCommand(cb));
    }

    public ICommand TargetButtonCommand { get; }

    private void TargetButtonCommandExecute()
    {
      CommandExecute(cb => new TargetButtonCommand(cb));
    }

    public ICommand ResetButtonCommand { get; }

    private void ResetButtonCommandExecute()
    {
      CommandExecute(cb => new BaseCommand("breset", 2000, cb));
    }

    public ICommand GetInfoCommand { get; }

    /// <summary>
    /// One INFO header covers all three queued commands, because the queue does not log each
    /// payload. The version, model and serial number replies all go through the local
    /// OnCommandResponse.
    /// </summary>
    private void GetInfoCommandExecute()
    {
      ResultsAddCommand("INFO");
      new HardwareCommandQueue(mHardware,
                               ConditionLocations.TorqCheckDiagnosticsGetInfo,
                               new List<IHardwareCommandProvider>() { new VersionCommand(OnCommandResponse),
                                                                      new ReturnModelCommand(OnCommandResponse),
                                                                      new ReturnSerialNumberCommand(OnCommandResponse),
                                                                      }).Start();

      // Formats replies with the same rule as the callback in CommandExecute.
      void OnCommandResponse(CommandResults result, string response)
      {
        if (result == CommandResults.Success)
        {
          Results += response;
        }
        else
        {
          Results += $"{result}\n";
        }
      }
    }

    public ICommand ClearTargetsCommand { get; }

    private void ClearTargetsCommandExecute()
    {
      ResultsAddCommand("CLR TGTS");
      // Calls LoadTargets with null instead of a target list. The callback treats a target number
      // of -1 as the end marker and appends DONE. Any other number appends "number=response" with
      // no newline of its own.
      mHardware.LoadTargets(null, (targetNumber, response) =>
      {
        if (targetNumber == -1)
        {
          Results += "DONE" + Environment.NewLine;
        }
        else
        {
          Results += $"{targetNumber}={response}";
        }
      });
    }

    public ICommand LockCommand { get; }

    private void LockCommandExecute()
    {
      CommandExecute(cb => new BaseCommand("lock", 2000, cb));
    }

    public ICommand ReconnectCommand { get; }

    private void ReconnectCommandExecute()
    {
      ResultsAddCommand("RECONNECTING");
      // Disposing first detaches the old instance's handlers before the replacement is created. If
      // mCreateHardware throws, mHardware stays as the disposed instance.
      DisposeHardware();

      mHardware = mCreateHardware();
    }

    public ICommand SendCommand { get; }

    public string TextToSend { get; set; }

    private void SendCommandExecute()
    {
      CommandExecute(cb => new BaseCommand(TextToSend, 2000, cb));
    }

    public Units TargetUnits { get; set; }

    public ICommand TargetSendCommand { get; }

    private void TargetSendCommandExecute()
    {
      // All three text fields are parsed before anything is sent, so invalid text throws and
      // nothing reaches the device. The parsers use the current culture. With the defaults "25",
      // "3" and "1", this builds Target(1, TargetUnits, 25, 3).
      var torque = decimal.Parse(TargetTorque);
      var units = TargetUnits;
      var tolerance = int.Parse(TargetTolerance);

      var target = new Target(int.Parse(TargetNumber), units, torque, tolerance);

      CommandExecute(cb => new ConfigTargetCommand(target, cb));
    }
    
    public ICommand ModeSetCommand { get; }

    private void ModeSetCommandExecute(int mode)
    {
      // The header is written inside the callback, so no header appears until the reply arrives.
      // It then appears together with the result and details. Casting to Modes prints the enum
      // name, or the bare number if no member matches.
      mHardware.SetMode((Modes)mode, (result, details) =>
      {
        ResultsAddCommand($"SET MODE = {(Modes)mode}");
        Results += $"{result} ({details})";
      });
    }

    public ICommand SensitivitySetCommand { get; }

    private void SensitivitySetCommandExecute(int level)
    {
      CommandExecute(cb => new SensitivityCommand((Sensitivities)level, cb));
    }

    public ICommand ResetSetCommand { get; }

    private void ResetSetCommandExecute(int type)
    {
      CommandExecute(cb => new ResetTypeCommand((ResetTypes)type, cb));
    }

    public ICommand HoldTimeSetCommand { get; }
    public string ClickHoldTime { get; set; }


    private void HoldTimeSetCommandExecute()
    {
      // ClickHoldTime has no default, so running this before the field is set makes int.Parse
      // throw on null.
      CommandExecute(cb => new ResetHoldTimeCommand(int.Parse(ClickHoldTime), cb));
    }

    public ICommand LoadTargetsCommand { get; }
    public string TargetsToLoad { get; set; }

    private void LoadTargetsCommandExecute()
    {
      ResultsAddCommand("LOAD TGTS");
      // A null TargetsToLoad becomes an empty string before deserialization. The callback follows
      // the same -1 end-marker rule as ClearTargetsCommandExecute.
      mHardware.LoadTargets(TargetSerializer.DeserializeFromString(TargetsToLoad ?? string.Empty), (targetNumber, response) =>
      {
        if (targetNumber == -1)
        {
          Results += "DONE" + Environment.NewLine;
        }
        else
        {
          Results += $"{targetNumber}={response}";
        }
      });
    }

    public ICommand SetTargetCommand { get; }

    private void SetTargetCommandExecute(int target)
    {
      // As with SET MODE, the header is written only when the reply callback runs.
      mHardware.SetTarget(target, (result, details) =>
      {
        ResultsAddCommand($"SET TGT = {target}");
        Results += $"{result} ({details})";
      });
    }
    
    public ICommand ClearResultsCommand { get; }

    /// <summary>
    /// Each += elsewhere builds a new string and raises PropertyChanged, so the transcript grows
    /// until ClearResultsCommand empties it.
    /// </summary>
    public string Results
    {
      get => mResults;
      set { mResults = value; OnPropertyChanged(nameof(Results)); }
    }

    private void ResultsAddCommand(string command)
    {
      // The leading newline separates this header from earlier output that may lack a trailing
      // newline. The timestamp uses UtcNow's default, culture-dependent formatting.
      Results += $"\n↓↓↓ {DateTime.UtcNow} UTC ↓↓↓\n";
      Results += "> " + command + "\n";
    }

    public bool ClearDisplay
    {
      get { return mClearDisplay; }
      set { mClearDisplay = value; OnPropertyChanged(nameof(ClearDisplay)); }
    }

    /// <summary>
    /// Finish is reported as unavailable and cancel as available; both request methods accept
    /// without any check.
    /// </summary>
    public bool CanFinish => false;

    public bool CanCancel => true;

    public bool FinishRequest()
    {
      return true;
    }

    public bool CancelRequest()
    {
      return true;
    }

    public event Action UpdateInfoRequested;

    /// <summary>
    /// These defaults are the text parsed by TargetSendCommandExecute.
    /// </summary>
    public string TargetTorque { get; set; } = "25";
    public string TargetTolerance { get; set; } = "3";
    public string TargetNumber { get; set; } = "1";

    /// <summary>
    /// Not readonly, because ReconnectCommandExecute replaces the instance.
    /// </summary>
    private TorqCheck mHardware;
    private readonly Func<TorqCheck> mCreateHardware;
    private bool mClearDisplay = true; // by default request to clear display is set to true
    private CurrentStatus mStatus;
    private string mResults;
  }
}
