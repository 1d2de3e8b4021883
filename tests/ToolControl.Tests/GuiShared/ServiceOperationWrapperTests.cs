/*
 * Checks how ServiceOperationWrapper turns what a service operation throws into conditions. Faults
 * carrying a CustomFault become a ToolControlException of their code, or a
 * ToolControlValidationException when they carry validation errors; TryServiceOp returns the
 * condition instead of throwing and also maps timeouts and communication failures. Typed calls
 * wrap any other exception as unhandled at their location. Every wrapper is built with null and
 * most calls pass throwIfNoInterface false so the operation runs without a service connection.
 */
using System;
using System.ServiceModel;
using System.Transactions;
using GuiShared.ServiceInterface;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;

namespace ToolControl.Tests.GuiShared
{
    //  The service's faults as the server sends them, and the connection failures WCF raises
    public class ServiceOperationWrapperTests
    {
        private static FaultException<CustomFault> Fault(ConditionCodes code, params ValidationError[] errors)
        {
            // Always at the WCF location; with no errors given, null is passed rather than an
            // empty array.
            return new FaultException<CustomFault>(new CustomFault(new ConditionInfo(code, ConditionLocations.WCF), errors.Length > 0 ? errors : null));
        }

        [Fact]
        public void ServiceFault_BecomesTheToolControlExceptionOfItsCondition_AndValidationErrorsTheValidationException()
        {
            var tcEx = Assert.Throws<ToolControlException>(() => ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => throw Fault(ConditionCodes.INVALID_TOKEN)));
            Assert.Equal(ConditionCodes.INVALID_TOKEN, tcEx.Condition.Condition);

            var error = new ValidationError(7, ValidationErrorTypes.NotUnique, FieldTypes.Tag, "T-1");
            var vEx = Assert.Throws<ToolControlValidationException>(() => ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => throw Fault(ConditionCodes.VALIDATION_ERROR, error)));
            // Assert.Same shows the validation error instance itself reaches the exception.
            Assert.Same(error, Assert.Single(vEx.ValidationErrors));
        }

        //  The hub's tool transfer first logs in as a drop-off device at best: without an error message a fault gives the default, with one it is thrown
        [Fact]
        public void TryServiceOp_WithoutErrorMessage_GivesTheDefaultForAFault()
        {
            var wrapper = new ServiceOperationWrapper(null);
            // With showErrorMessage false the fault is swallowed and default(T), null here, is
            // returned.
            Assert.Null(wrapper.TryServiceOp_Exception<WcfDropOffDeviceLogInInfo>(ConditionLocations.WCF, () => throw Fault(ConditionCodes.INVALID_TOKEN), throwIfNoInterface: false, showErrorMessage: false));
            // Left at its default, the same fault is rethrown as a ToolControlException.
            Assert.Throws<ToolControlException>(() => wrapper.TryServiceOp_Exception<WcfDropOffDeviceLogInInfo>(ConditionLocations.WCF, () => throw Fault(ConditionCodes.INVALID_TOKEN), throwIfNoInterface: false));
        }

        [Fact]
        public void TryServiceOp_ReturnsTheCondition_ForFaults_ConnectionFailures_AndAMissingConnection()
        {
            var wrapper = new ServiceOperationWrapper(null);
            // A call that completes reports PASS.
            Assert.Equal(ConditionCodes.PASS, wrapper.TryServiceOp(ConditionLocations.WCF, () => { }, out _, throwIfNoInterface: false).Condition);
            Assert.Equal(ConditionCodes.INVALID_TOKEN, wrapper.TryServiceOp(ConditionLocations.WCF, () => throw Fault(ConditionCodes.INVALID_TOKEN), out _, throwIfNoInterface: false).Condition);
            // TimeoutException maps to SERVICE_CALL_TIMEOUT and CommunicationException to
            // WS_UNAVAILABLE.
            Assert.Equal(ConditionCodes.SERVICE_CALL_TIMEOUT, wrapper.TryServiceOp(ConditionLocations.WCF, () => throw new TimeoutException(), out _, throwIfNoInterface: false).Condition);
            Assert.Equal(ConditionCodes.WS_UNAVAILABLE, wrapper.TryServiceOp(ConditionLocations.WCF, () => throw new CommunicationException(), out _, throwIfNoInterface: false).Condition);
            // Keeping throwIfNoInterface at its default with the null connection reports
            // SERVICE_CONNECTION_REQUIRED rather than throwing.
            Assert.Equal(ConditionCodes.SERVICE_CONNECTION_REQUIRED, wrapper.TryServiceOp(ConditionLocations.WCF, () => { }, out _).Condition);

            var error = new ValidationError(7, ValidationErrorTypes.NotUnique, FieldTypes.Tag, "T-1");
            // The validation exception comes back through the out parameter instead of being
            // thrown.
            wrapper.TryServiceOp(ConditionLocations.WCF, () => throw Fault(ConditionCodes.VALIDATION_ERROR, error), out var vEx, throwIfNoInterface: false);
            Assert.Same(error, Assert.Single(vEx.ValidationErrors));
        }

        [Fact]
        public void TypedCall_ReportsTheOperationsOwnFailure_AsTheUnhandledConditionOfItsLocation()
        {
            void ServiceFault() => throw Fault(ConditionCodes.INVALID_TOKEN);
            var wrapper = new ServiceOperationWrapper(null);
            // int.Parse("gone") throws FormatException, which is reported as UNHANDLED_EXCEPTION
            // at the location passed in.
            var tcEx = Assert.Throws<ToolControlException>(() => wrapper.TryServiceOp_Exception<Exception>(ConditionLocations.PersonalToolHotLinkOperation, () => { int.Parse("gone"); }, throwIfNoInterface: false));
            Assert.Equal(ConditionCodes.UNHANDLED_EXCEPTION, tcEx.Condition.Condition);
            Assert.Equal(ConditionLocations.PersonalToolHotLinkOperation, tcEx.Condition.Location);

            // A fault thrown from a nested call still keeps its own code instead of becoming
            // unhandled.
            tcEx = Assert.Throws<ToolControlException>(() => wrapper.TryServiceOp_Exception<Exception>(ConditionLocations.WCF, () => ServiceFault(), throwIfNoInterface: false));
            Assert.Equal(ConditionCodes.INVALID_TOKEN, tcEx.Condition.Condition);
        }

        [Fact]
        public void NewDbConnection_RunsTheOperationOutsideTheCallersTransaction()
        {
            var wrapper = new ServiceOperationWrapper(null);
            Transaction seen = null;
            // TransactionScope makes its transaction ambient, so the first call sees it and the
            // one with createNewDbConnection true runs with none.
            using (new TransactionScope())
            {
                wrapper.TryServiceOp_Exception(ConditionLocations.WCF, () => seen = Transaction.Current, throwIfNoInterface: false);
                Assert.NotNull(seen);
                wrapper.TryServiceOp_Exception(ConditionLocations.WCF, () => seen = Transaction.Current, throwIfNoInterface: false, createNewDbConnection: true);
                Assert.Null(seen);
            }
        }
    }
}
