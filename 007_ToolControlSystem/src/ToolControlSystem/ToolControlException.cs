using System;
using System.Runtime.Serialization;

namespace ToolControlSystem
{
  // do NOT decorate with [System.Serialization.DataContract] since it is the inner "detail" object that is being sent over wire within a Fault object
  public class ToolControlException : Exception
  {
    public ConditionInfo Condition { get; }

    public string LogInfo()
    {
      return Condition.DevInfo();
    }

    /// <summary>
    /// The base message stays empty because Message is overridden to return Condition.DevInfo(); a
    /// null condition makes Message and LogInfo throw.
    /// </summary>
    public ToolControlException(ConditionInfo condition, Exception innerException = null) : base(string.Empty, innerException)
    {
      Condition = condition;
    }

    /// <summary>
    /// Gets a message that describes the current exception.
    /// </summary>
    /// <returns>The error message that explains the reason for the exception, or an empty string ("").</returns>
    public override string Message => LogInfo();

  }
}
