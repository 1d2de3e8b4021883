using System.Collections.Generic;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlSystem
{
  // do NOT decorate with [System.Serialization.DataContract] since it is the inner "detail" object that is being sent over wire within a Fault object
  public class ToolControlValidationException : ToolControlException
  {
    /// <summary>
    /// Message puts each error's LogInfo on its own line after the location; a null list makes
    /// Message throw.
    /// </summary>
    public List<ValidationError> ValidationErrors { get; }

    /// <summary>
    /// The condition is always ValidationFailure with a null third argument; the per-item details
    /// live in ValidationErrors.
    /// </summary>
    public ToolControlValidationException(ConditionLocations location, List<ValidationError> errors) :
        base(new ConditionInfo(ConditionCodes.ValidationFailure, location, null))
    {
      ValidationErrors = errors;
    }

    /// <summary>
    /// Gets a message that describes the current exception.
    /// </summary>
    /// <returns>The error message that explains the reason for the exception, or an empty string ("").</returns>
    public override string Message => $"Validation Exception @ {Condition.Location}: {string.Join(System.Environment.NewLine, System.Linq.Enumerable.Select(ValidationErrors, ve => ve.LogInfo()))}";
  }
}
