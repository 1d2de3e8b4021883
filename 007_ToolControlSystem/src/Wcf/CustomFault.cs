/*
 * Carries a condition, an optional message and optional validation errors as the detail of a
 * fault. GetConditionForLog joins the condition's developer info, the message and each error's
 * LogInfo with newlines.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
  // do NOT implement INotifyPropertyChanged for this class -- it crashes
  [DataContract]
  public class CustomFault
  {
    public CustomFault(ConditionInfo condition, ValidationError[] validationErrors = null)
    {
      this.Condition = condition;
      this.ValidationErrors = validationErrors;
    }

    public CustomFault() { }

    [DataMember]
    public string Message { get; set; }

    [DataMember]
    public ConditionInfo Condition { get; set; }

    [DataMember]
    public ValidationError[] ValidationErrors { get; set; }

    public string GetConditionForLog()
    {
      var logMessages = new List<string>();
      logMessages.Add(Condition.DevInfo());
      logMessages.Add(Message);
      if (ValidationErrors != null)
      {
        logMessages.AddRange(ValidationErrors.Select(e => e.LogInfo()));
      }

      // Blank entries are dropped, so an unset Message adds no empty line.
      return string.Join("\n", logMessages.Where(e => !string.IsNullOrWhiteSpace(e)));
    }
  }
}
