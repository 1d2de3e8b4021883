/*
 * Runs GUI-side service calls and turns every failure into a ConditionInfo carried by a
 * ToolControlException. The Func<T> overload of TryServiceOp_Exception is the core. The other
 * overloads wrap an Action into that Func, suppress an ambient transaction, or rewrap a chosen
 * exception type. TryServiceOp adds an outer layer that returns the condition instead of throwing.
 * TryCallbackRequest does the opposite conversion for service-side handlers, turning exceptions
 * into FaultException<CustomFault>. FaultExceptionToToolControlWrapper turns that fault back into
 * ToolControl exceptions on the calling side.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Transactions;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    public class ServiceOperationWrapper
    {
        /// <summary>
        /// Display manager that supplies ServiceInterface, EventManager and GuiType; every read
        /// goes through ?. so a null info is tolerated.
        /// </summary>
        protected IDisplayManagerBase mInfo;

        public ServiceOperationWrapper(IDisplayManagerBase info)
        {
            mInfo = info;
        }

        /// <summary>
        /// Runs the operation through TryServiceOp_Exception and converts its outcome to a
        /// ConditionInfo: the thrown condition, DATABASE_EXCEPTION for SQLite errors,
        /// UNHANDLED_EXCEPTION for anything else, or PASS.
        /// </summary>
        public ConditionInfo TryServiceOp(ConditionLocations location, Action operation, out ToolControlValidationException validationException, ConditionCodes previousResultCode = ConditionCodes.PASS,
            bool skipAdminLogin = false, bool throwIfNoInterface = true)
        {
            validationException = null;

            try
            {
                TryServiceOp_Exception(location, operation, skipAdminLogin, throwIfNoInterface);
            }
            catch (ToolControlException ex)
            {
                // When the condition equals previousResultCode nothing is logged and
                // validationException stays null, so a repeated failure stays quiet.
                if (ex.Condition.Condition != previousResultCode)
                {
                    Common.Log.Write(ex.Condition.DevInfo());
                    if (ex is ToolControlValidationException vEx)
                    {
                        Common.Log.Write(vEx.Message);
                        validationException = vEx;
                    }
                }
                return ex.Condition; //returning the condition instead of throwing
            }
            catch (SQLiteException ex)
            {
                Common.Log.Write(ex);
                return new ConditionInfo(ConditionCodes.DATABASE_EXCEPTION, location, ex.Message);
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
                return new ConditionInfo(ConditionCodes.UNHANDLED_EXCEPTION, location, ex.Message);
            }
            // Reached only when the operation returned without throwing.
            return new ConditionInfo(ConditionCodes.PASS, location);
        }

        public void TryServiceOp_Exception(ConditionLocations location, Action operation, bool skipAdminLogin = false, bool throwIfNoInterface = true, bool createNewDbConnection = false)
        {
            // Suppress runs the operation with no ambient transaction, so it does not enlist in a
            // TransactionScope the caller may have open; the recursive call passes
            // createNewDbConnection as false.
            if (createNewDbConnection)
            {
                using (new TransactionScope(TransactionScopeOption.Suppress))
                {
                    TryServiceOp_Exception(location, operation, skipAdminLogin, throwIfNoInterface);
                }
                return;
            }
            // Adapts the Action to the Func<T> overload, which holds all the error mapping; the
            // dummy object result is discarded.
            TryServiceOp_Exception<object>(location, () =>
            {
                operation.Invoke();
                return default;
            }, skipAdminLogin, throwIfNoInterface);
        }

        /// <summary>
        /// Exceptions of type TException that are not already ToolControlException are logged and
        /// rewrapped as UNHANDLED_EXCEPTION with the original as inner exception;
        /// ToolControlException and other types pass through untouched.
        /// </summary>
        public void TryServiceOp_Exception<TException>(ConditionLocations location, Action operation, bool skipAdminLogin = false, bool throwIfNoInterface = true)
            where TException : Exception
        {
            try
            {
                TryServiceOp_Exception(location, operation, skipAdminLogin, throwIfNoInterface);
            }
            catch (TException ex) when (!(ex is ToolControlException))
            {
                Common.Log.Write(ex);
                throw new ToolControlException(new ConditionInfo(ConditionCodes.UNHANDLED_EXCEPTION, location, ex.Message), ex);
            }
        }

        /// <summary>
        /// Default for GUI types that prompt for admin login; returning false makes the caller
        /// rethrow the session validation error.
        /// </summary>
        protected virtual bool HandleAdminLoginRequired()
        {
            Common.Log.Write(Common.Log.Type.Warning, "Admin login not supported");
            return false;
        }
        /// <param name="showErrorMessage">false: a failure is only logged, the operation's default is returned instead of the error thrown</param>
        public T TryServiceOp_Exception<T>(ConditionLocations location, Func<T> operation, bool skipAdminLogin = false, bool throwIfNoInterface = true, bool showErrorMessage = true)
        {
            // Recurses with showErrorMessage at its default of true, so the full mapping runs, and
            // then only ToolControlException is swallowed; other exception types still propagate.
            if (!showErrorMessage)
            {
                try
                {
                    return TryServiceOp_Exception(location, operation, skipAdminLogin, throwIfNoInterface);
                }
                catch (ToolControlException ex)
                {
                    Common.Log.Write(ex.Condition.DevInfo());
                    return default;
                }
            }

            // Captured up front because three catch blocks below publish
            // ServiceConnectionFaultedEvent through it.
            var eventAggregator = mInfo?.EventManager;
            var conditionCode = ConditionCodes.PASS;
            // Optional detail text for the final ConditionInfo; most branches leave it null.
            string exception = null;

            // With throwIfNoInterface false the operation runs even when ServiceInterface is null.
            if (throwIfNoInterface && mInfo?.ServiceInterface is null)
            {
                conditionCode = ConditionCodes.SERVICE_CONNECTION_REQUIRED;
                exception = GUIStrings.ServiceConnectionRequired;
            }
            else
            {
                // The catch order matters: EndpointNotFoundException, the CommunicationObject
                // exceptions, ProtocolException and ServerTooBusyException derive from
                // CommunicationException, so they must come before its catch.
                // InvalidOperationException also catches derived types such as
                // ObjectDisposedException and maps them to SERVICE_CONTRACT_ERROR.
                try
                {
                    // Converts FaultException<CustomFault> from the service into
                    // ToolControlException or ToolControlValidationException, which the catch
                    // below handles.
                    return FaultExceptionToToolControlWrapper(operation);
                }
                catch (ToolControlException tcEx)
                {
                    // The admin prompt is attempted only on a first try, for
                    // SERVER_SESSION_VALIDATION_ERROR, and only when the GUI type supports the
                    // automatic prompt.
                    if (!skipAdminLogin && tcEx.Condition.Condition == ConditionCodes.SERVER_SESSION_VALIDATION_ERROR && mInfo?.GuiType.SupportsAutoAdminLoginPrompt() == true)
                    {
                        Common.Log.Write("Service call requires Admin Login ... Prompting user");

                        if (HandleAdminLoginRequired())
                        {
                            // The retry passes skipAdminLogin true, so a second session validation
                            // error is rethrown instead of prompting again; throwIfNoInterface is
                            // forced to true here.
                            return TryServiceOp_Exception(location, operation, true, true);
                        }
                        else
                        {
                            Common.Log.Write("Admin login failed or was cancelled");
                        }
                    }
                    // Any other ToolControlException keeps its own condition and skips the mapping
                    // below.
                    throw;
                }
                catch (OperationCanceledException) { conditionCode = ConditionCodes.SERVICE_CALL_CANCELLED; }
                catch (TimeoutException) { conditionCode = ConditionCodes.SERVICE_CALL_TIMEOUT; }
                catch (InvalidOperationException) { conditionCode = ConditionCodes.SERVICE_CONTRACT_ERROR; }
                catch (UriFormatException) { conditionCode = ConditionCodes.INVALID_URI; }
                catch (SecurityNegotiationException) { conditionCode = ConditionCodes.SECURITY_NEGOTIATION_EXCEPTION; }       //catching before MessageSecurityException
                catch (MessageSecurityException) { conditionCode = ConditionCodes.INVALID_SERVICE_SECURITY; }                //catching before EndpointNotFoundException
                catch (EndpointNotFoundException epNotFoundEx)
                {
                    // Socket error codes are mapped to specific conditions. Without an inner
                    // SocketException the endpoint is reported as WS_NOT_FOUND.
                    if (epNotFoundEx.InnerException is SocketException socketEx)
                    {
                        int errorCode = socketEx.ErrorCode;

                        if (errorCode == 11001) { conditionCode = ConditionCodes.SOCKET_HOST_NOT_FOUND; }
                        else if (errorCode == 10061) { conditionCode = ConditionCodes.SOCKET_CONNECTION_REFUSED; }
                        else if (errorCode == 11004) { conditionCode = ConditionCodes.SOCKET_NO_DATA; }
                        else
                        {
                            // An unmapped socket code travels as the ConditionInfo detail text,
                            // e.g. code 10060 yields SOCKET_EXCEPTION with text "10060".
                            exception = errorCode.ToString();
                            conditionCode = ConditionCodes.SOCKET_EXCEPTION;
                        }
                    }
                    else
                    {
                        Common.Log.Write(epNotFoundEx);
                        conditionCode = ConditionCodes.WS_NOT_FOUND;
                    }
                }
                catch (CommunicationObjectFaultedException)
                {
                    conditionCode = ConditionCodes.COMMUNICATION_OBJECT_FAULTED;
                    exception = "CommunicationObjectFaultedException";
                    // Faulted, aborted and protocol failures all share
                    // COMMUNICATION_OBJECT_FAULTED, but they keep the exception name as detail
                    // text and notify listeners that the connection is unusable.
                    eventAggregator?.GetEvent<Events.ServiceConnectionFaultedEvent>().Publish(new object());
                }
                catch (CommunicationObjectAbortedException)
                {
                    conditionCode = ConditionCodes.COMMUNICATION_OBJECT_FAULTED;
                    exception = "CommunicationObjectAbortedException";
                    eventAggregator?.GetEvent<Events.ServiceConnectionFaultedEvent>().Publish(new object());
                }
                catch (ProtocolException)
                {
                    conditionCode = ConditionCodes.COMMUNICATION_OBJECT_FAULTED;
                    exception = "ProtocolException";
                    eventAggregator?.GetEvent<Events.ServiceConnectionFaultedEvent>().Publish(new object());
                }
                catch (ServerTooBusyException) { conditionCode = ConditionCodes.SERVER_TOO_BUSY; }
                catch (CommunicationException cex)
                {
                    // This is the fallback for every other WCF communication failure; only socket
                    // code 10054 gets its own condition.
                    if (cex.InnerException is SocketException socketEx)
                    {
                        int errorCode = socketEx.ErrorCode;
                        Common.Log.Write($"Communication Exception with Inner SocketException, error code {errorCode}");
                        if (errorCode == 10054) { conditionCode = ConditionCodes.SOCKET_CONNECTION_RESET; }
                        else
                        {
                            exception = errorCode.ToString();
                            conditionCode = ConditionCodes.WS_UNAVAILABLE;
                        }
                    }
                    else
                    {
                        Common.Log.Write(cex);
                        conditionCode = ConditionCodes.WS_UNAVAILABLE;
                    }
                }
            }


            // Every mapped branch, and the missing interface case, ends here, so callers see one
            // exception type carrying the location and code.
            throw new ToolControlException(new ConditionInfo(conditionCode, location, exception));
        }

        /// <summary>
        /// Runs a service-side action, reports its condition to the optional resultCallback, and
        /// always rethrows failures as FaultException&lt;CustomFault&gt; so the client can rebuild
        /// them.
        /// </summary>
        public void TryCallbackRequest(ConditionLocations location, Action<ConditionInfo> resultCallback, Action action)
        {
            try
            {
                action.Invoke();
                // Success is reported with the WCF location, not the location argument.
                resultCallback?.Invoke(new ConditionInfo(ConditionCodes.PASS, ConditionLocations.WCF, null));
            }
            catch (FaultException<CustomFault> cfEx)
            {
                resultCallback?.Invoke(cfEx.Detail.Condition);
                // The fault is already in wire form, so it is rethrown unchanged after reporting
                // its condition.
                throw;
            }
            catch (ToolControlValidationException vEx)
            {
                resultCallback?.Invoke(vEx.Condition);
                // This catch must come before the ToolControlException catch so the validation
                // errors are copied into the fault.
                throw new FaultException<CustomFault>(new CustomFault(vEx.Condition, vEx.ValidationErrors.ToArray()));
            }
            catch (ToolControlException tcEx)
            {
                resultCallback?.Invoke(tcEx.Condition);
                throw new FaultException<CustomFault>(new CustomFault(tcEx.Condition));
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
                var condition = new ConditionInfo(ConditionCodes.UNHANDLED_EXCEPTION, location, ex.Message);
                resultCallback?.Invoke(condition);
                throw new FaultException<CustomFault>(new CustomFault(condition));
            }
        }

        /// <summary>
        /// Action form of the converter; it delegates to the generic overload with a discarded
        /// object result.
        /// </summary>
        public static void FaultExceptionToToolControlWrapper(Action action)
        {
            FaultExceptionToToolControlWrapper<object>(() =>
            {
                action.Invoke();
                return default;
            });
        }

        /// <summary>
        /// Only FaultException&lt;CustomFault&gt; is converted; every other exception, including
        /// plain FaultException, propagates unchanged.
        /// </summary>
        public static T FaultExceptionToToolControlWrapper<T>(Func<T> operation)
        {
            try
            {
                return operation.Invoke();
            }
            catch (FaultException<CustomFault> cfex)
            {
                // A VALIDATION_ERROR fault whose ValidationErrors is null becomes a plain
                // ToolControlException with that condition.
                if (cfex.Detail.Condition.Condition == ConditionCodes.VALIDATION_ERROR && cfex.Detail.ValidationErrors != null)
                {
                    throw new ToolControlValidationException(cfex.Detail.Condition.Location, cfex.Detail.ValidationErrors.ToList());

                }
                else
                {
                    throw new ToolControlException(cfex.Detail.Condition);
                }
            }
        }
    }
}
