/*
 * Base for wire objects that carry an array of user-defined field values next to their own data.
 * LogInfo lets each subclass write its own fields through AddLogInfo, then appends the
 * user-defined values when there are any.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using Common;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
  // implement NotifyPropertyChanged since objects coming back from WCF can use two-way binding
  [System.Serializable]
  [DataContract]
  public abstract class AbstractWcfObjectWithUserDefinedFields : NotifyPropertyChangedBase, ILoggable
  {
    [ExcludeFromUpdateTest]
    [DataMember]
    public object[] UserDefinedFields { get; set; }

    [ExcludeFromUpdateTest]
    public List<object> UserDefinedFieldsForDisplay
    {
      // A null array gives an empty list; DateTime values become short date strings, and other
      // values pass through unchanged.
      get { return (UserDefinedFields ?? new object[0]).Select(udf => (object)(udf as DateTime?)?.ToShortDateString() ?? udf).ToList(); }
    }

    public string LogInfo()
    {
      var info = new StringBuilder();
      AddLogInfo(info);

      if (UserDefinedFields != null)
      {
        info.Append("UserDefinedFields = " + String.Join("; ", UserDefinedFields) + "; ");
      }
      return info.ToString();
    }

    protected abstract void AddLogInfo(StringBuilder info);
  }
}
