/*
 * Runs calls to the service and turns failures into the system's own condition codes.
 * TryServiceOp_Exception runs an operation and converts service faults through
 * FaultExceptionToToolControlWrapper. It maps WCF, socket and timeout errors to a
 * ToolControlException and retries once after an admin login when a subclass can provide one.
 * TryServiceOp wraps that and returns a ConditionInfo instead of throwing. TryCallbackRequest
 * serves client callbacks the other way round: it reports the result to a callback and rethrows
 * errors as FaultException<CustomFault>.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Net.Sockets;

using Common;

using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

using System.Data.SQLite;

namespace GuiShared.ServiceInterface
{    
    public class ServiceOperationWrapper
    {
        /// <summary>
        /// The display manager whose ServiceInterface, EventManager and GuiType are read below; the
        /// null-conditional reads allow it to be null.
        /// </summary>
        protected IDisplayManagerBase mInfo = null;

        public ServiceOperationWrapper(IDisplayManagerBase info)
        {
            mInfo = info;
        }

        /// <summary>
        /// Throws none of the exceptions it catches. A ToolControlException yields its own
        /// condition, SQLite errors yield DatabaseError, anything else yields UnhandledException,
        /// and success yields Success at the given location.
        /// </summary>
        public ConditionInfo TryServiceOp(ConditionLocations location, Action operation, out ToolControlValidationException validationException, 
            ConditionCodes previousResultCode = ConditionCodes.Success, bool skipAdminLogin = false,
            bool throwIfNoInterface = true)
        {            
            validationException = null;
            try
            {
                TryServiceOp_Exception(location, operation, skipAdminLogin, throwIfNoInterface);
            }
            catch (ToolControlException te)
            {
                // A condition equal to previousResultCode is returned without logging and without
                // setting validationException, even when it is a validation exception.
                if (te.Condition.Condition != previousResultCode)
                {                    
                    Common.Log.Write(te.Condition.DevInfo());
                    var tve = te as ToolControlValidationException;
                    if (tve != null)
                    {
                        Common.Log.Write(tve.Message);
                        validationException = tve;
                    }
                }
                return te.Condition;
            }
            catch(SQLiteException se)
            {
                Common.Log.Write(se);
                return new ConditionInfo(ConditionCodes.DatabaseError, location, se.Message);
            }
            catch(Exception e)
            {
                Common.Log.Write(e);
                return new ConditionInfo(ConditionCodes.UnhandledException, location, e.Message);
            }

            return new ConditionInfo(ConditionCodes.Success, location);
        }        

        public void TryServiceOp_Exception(ConditionLocations location, Action operation, bool skipAdminLogin = false,
            bool throwIfNoInterface = true)
        {
            // Adapts the Action to a Func that returns null, so the generic overload does all the
            // work.
            TryServiceOp_Exception(location, () => { operation(); return null as object; }, skipAdminLogin, throwIfNoInterface);
        }

        /// <summary>
        /// The base declines the login, so no retry happens; a subclass can override this to prompt
        /// and return true on success.
        /// </summary>
        protected virtual bool HandleAdminLoginRequired()
        {
            Common.Log.Write(Log.Type.Debug, "Admin login not supported");
            return false;
        }

        public T TryServiceOp_Exception<T>(ConditionLocations location, Func<T> operation, bool skipAdminLogin = false,
            bool throwIfNoInterface = true)
        {
            var eventer = mInfo?.EventManager;

            ConditionCodes conditionCode = ConditionCodes.Success;
            string secondaryInfo = null;

            // With no service interface the operation is never run, and the method falls through
            // to throw a CommunicationFault carrying ServiceConnectionRequired.
            if (throwIfNoInterface && mInfo?.ServiceInterface == null)
            {
                conditionCode = ConditionCodes.CommunicationFault;
                secondaryInfo = GUIStrings.ServiceConnectionRequired;
            }
            else
            {
                try
                {
                    // Service faults arrive here already converted to ToolControlException by the
                    // wrapper; the catches below handle transport and configuration errors.
                    return FaultExceptionToToolControlWrapper(operation);
                }
                catch (ToolControlException ex)
                {
                    // Retries only admin-login denials, and only on a GUI type that supports the
                    // prompt; every other ToolControlException is rethrown as is.
                    if (!skipAdminLogin 
                        && ex.Condition.Condition == ConditionCodes.RequestDeniedAdminLoginRequired 
                        && mInfo?.GuiType.SupportsAutoAdminLoginPrompt() == true)
                    {
                        Common.Log.Write("Service call requires Admin Login ... Prompting user");

                        if (HandleAdminLoginRequired())
                        {
                            // The retry passes skipAdminLogin as true, so a second denial is
                            // rethrown instead of prompting again; throwIfNoInterface falls back
                            // to its default of true.
                            return TryServiceOp_Exception<T>(location, operation, true);
                        }
                        else
                        {
                            Common.Log.Write("Admin login failed or was cancelled");
                        }
                    }

                    // rethrow ToolControlExceptions
                    throw;
                }
                catch (OperationCanceledException ex)
                {
                    Common.Log.Write(ex);
                    // Every catch from here on only sets a code and optional secondaryInfo, then
                    // falls through to the single throw at the end.
                    conditionCode = ConditionCodes.ProcessCancelled;
                }
                catch (TimeoutException)
                {
                    conditionCode = ConditionCodes.Timeout;
                }
                catch (InvalidOperationException ex)
                {
                    Common.Log.Write(ex);

                    // Possibly occurs if we are able to establish an HTTP connection to the
                    // service instead of an HTTPS connection
                    conditionCode = ConditionCodes.PossibleConfigurationError;
                    // Chooses the secondary text by searching the exception's text; the code stays
                    // PossibleConfigurationError either way.
                    if (ex.ToString().Contains("The server returned status code"))
                    {
                        secondaryInfo = "Probable incompatible binding configuration. Verify HttpsNETEndpointEnabled is true.";
                    }
                    else
                    {
                        // Most likely is certificate problem
                        secondaryInfo = "Probable SSL certificate problem ... send log files to Dortatro Engineering for analysis.";
                    }
                }
                catch (UriFormatException e)
                {                    
                    Common.Log.Write(e);
                    conditionCode = ConditionCodes.ConfigurationError;
                }
                catch (System.ServiceModel.Security.SecurityNegotiationException e)
                {
                    Common.Log.Write(e);                    
                    conditionCode = ConditionCodes.CertificateInvalid;
                }
                catch (System.ServiceModel.Security.MessageSecurityException e)
                {
                    Common.Log.Write(e);                    
                    conditionCode = ConditionCodes.ConnectionClosed;
                }                
                catch (System.ServiceModel.EndpointNotFoundException e)
                {
                    // Only a SocketException inner exception is examined. The listed codes map to
                    // specific conditions, and any other code is logged and kept as text.
                    var sockExcept = e.InnerException as SocketException;
                    if (sockExcept != null)
                    {
                        switch (sockExcept.ErrorCode)
                        {
                            case 11001: //No such host is known.
                                conditionCode = ConditionCodes.NoEndpointHost;
                                break;
                            case 10061: //No connection could be made because the target machine actively refused it.
                                conditionCode = ConditionCodes.ConnectionRefused;
                                break;
                            case 11004: // wrong network
                                conditionCode = ConditionCodes.EndpointNotFound;
                                break;
                            default:
                                Common.Log.Write(e);
                                secondaryInfo = sockExcept.ErrorCode.ToString();
                                conditionCode = ConditionCodes.UnhandledSocketError;
                                break;
                        }
                    }
                    else
                    {
                        Common.Log.Write(e);                        
                        conditionCode = ConditionCodes.EndpointNotFound;
                    }
                }
                catch (CommunicationObjectFaultedException)
                {
                    conditionCode = ConditionCodes.CommunicationFault;
                    secondaryInfo = $"{nameof(CommunicationObjectFaultedException)}";
                    // Faulted, aborted and protocol errors also publish
                    // ServiceConnectionFaultedEvent when an event manager exists, so subscribers
                    // learn that the channel is broken.
                    eventer?.GetEvent<Events.ServiceConnectionFaultedEvent>().Publish(new object());
                }
                catch (CommunicationObjectAbortedException)
                {
                    conditionCode = ConditionCodes.CommunicationFault;
                    secondaryInfo = $"{nameof(CommunicationObjectAbortedException)}";
                    eventer?.GetEvent<Events.ServiceConnectionFaultedEvent>().Publish(new object());
                }
                catch (ProtocolException)
                {                    
                    conditionCode = ConditionCodes.CommunicationFault;
                    secondaryInfo = $"{nameof(ProtocolException)}";
                    eventer?.GetEvent<Events.ServiceConnectionFaultedEvent>().Publish(new object());
                }
                catch (ServerTooBusyException e)
                {
                    // These WCF exceptions derive from CommunicationException, so their catches
                    // must stay above the general one below.
                    Common.Log.Write(e);
                    conditionCode = ConditionCodes.ClientThrottle;
                }
                catch (CommunicationException e)
                {
                    Common.Log.Write(e);

                    var sockExcept = e.InnerException as SocketException;
                    if(sockExcept != null)
                    {                        
                        int errorCode = sockExcept.ErrorCode;
                        Common.Log.Write($"Communication Exception with Inner SocketException, error code {errorCode}");

                        // 10054 maps to ConnectionClosed; any other socket code is kept in
                        // secondaryInfo under CommunicationFault.
                        if(errorCode == 10054)
                        {
                            conditionCode = ConditionCodes.ConnectionClosed;
                        }
                        else
                        {
                            secondaryInfo = errorCode.ToString();
                            conditionCode = ConditionCodes.CommunicationFault;
                        }
                    }
                    else
                    {
                        conditionCode = ConditionCodes.CommunicationFault;
                    }
                }
            }

            // Reached only through the catches above or the missing-interface case; success
            // returns earlier.
            throw new ToolControlException(new ConditionInfo(conditionCode, location, secondaryInfo));
        }

        /// <summary>
        /// Success is reported with ConditionLocations.ClientCallback, not the location argument,
        /// while an unexpected exception is reported under location.
        /// </summary>
        public void TryCallbackRequest(ConditionLocations location, Action<ConditionInfo> resultCallback, Action action)
        {
            try
            {
                action();
                resultCallback?.Invoke(new ConditionInfo(ConditionCodes.Success, ConditionLocations.ClientCallback));
            }
            catch (FaultException<CustomFault> fe)
            {
                resultCallback?.Invoke(fe.Detail.Condition);
                // Already in the form the caller expects, so it is passed on unchanged after the
                // callback.
                throw;
            }
            catch (ToolControlValidationException te)
            {
                // Caught before ToolControlException, which it derives from, so its validation
                // errors are carried into the fault.
                Common.Log.Write(te);
                resultCallback?.Invoke(te.Condition);

                //Rethrow as type FaultException<CustomFault>
                throw new FaultException<CustomFault>(new CustomFault(te.Condition, te.ValidationErrors.ToArray()));
            }
            catch (ToolControlException te)
            {
                Common.Log.Write(te);
                resultCallback?.Invoke(te.Condition);

                //Rethrow as type FaultException<CustomFault>
                throw new FaultException<CustomFault>(new CustomFault(te.Condition, null));
            }
            catch (Exception e)
            {
                // Keeps the original exception as the inner exception for the log, but only the
                // condition goes into the fault.
                ToolControlException te = new ToolControlException(new ConditionInfo(ConditionCodes.UnhandledException, location, e.Message), e);
                Common.Log.Write(te);
                resultCallback?.Invoke(te.Condition);

                //Rethrow as type FaultException<CustomFault>
                throw new FaultException<CustomFault>(new CustomFault(te.Condition, null));
            }
        }

        public static void FaultExceptionToToolControlWrapper(Action action)
        {
            FaultExceptionToToolControlWrapper(() => { action(); return null as object; });
        }

        /// <summary>
        /// Only FaultException&lt;CustomFault&gt; is converted; every other exception passes
        /// through to the caller.
        /// </summary>
        public static T FaultExceptionToToolControlWrapper<T>(Func<T> operation)
        {            
            try
            {
                return operation();
            }
            catch (FaultException<CustomFault> faultExcept)
            {
                //send it along if it is not a validation fault
                if(faultExcept.Detail.Condition.Condition == ConditionCodes.OperationFailedValidationError
                    && faultExcept.Detail.ValidationErrors != null)
                {
                    // A validation condition that has no error list falls through and becomes a
                    // plain ToolControlException below.
                    throw new ToolControlValidationException(faultExcept.Detail.Condition.Location, faultExcept.Detail.ValidationErrors.ToList());
                }

                throw new ToolControlException(faultExcept.Detail.Condition);
            }
        }
    }
}
