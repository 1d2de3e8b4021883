/*
 * Holds a token's subject and three timestamps as long values set only through the constructor,
 * with DateTime views made by FromEpochToDateTime. Delete zeroes all three timestamps and
 * IsDeleted checks for that state, so deletion keeps the subject. LogInfo is virtual so derived
 * tokens can extend the log text.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
  [System.Serializable]
  [DataContract]
  public class BaseWcfToken
  {
    [DataMember]
    public string Subject { get; private set; }

    [DataMember]
    public long IssuedAt { get; private set; }

    public DateTime IssuedAtDateTime
    {
      get { return IssuedAt.FromEpochToDateTime(); }
    }

    [DataMember]
    public long NotBefore { get; private set; }

    public DateTime NotBeforeDateTime
    {
      get { return NotBefore.FromEpochToDateTime(); }
    }

    [DataMember]
    public long Expires { get; private set; }

    public DateTime ExpiresDateTime
    {
      get { return Expires.FromEpochToDateTime(); }
    }

    private BaseWcfToken()
    {

    }

    public BaseWcfToken(string subject, long issuedAt, long notBefore, long expires)
    {
      Subject = subject;
      IssuedAt = issuedAt;
      NotBefore = notBefore;
      Expires = expires;
    }

    [ExcludeFromUpdateTest]
    public bool IsDeleted
    {
      // All three timestamps must be zero, so a token built with zeros for all three also counts
      // as deleted.
      get { return IssuedAt == 0 && NotBefore == 0 && Expires == 0; }
    }

    public void Delete()
    {
      IssuedAt = 0;
      NotBefore = 0;
      Expires = 0;
    }

    public virtual string LogInfo()
    {
      var info = new StringBuilder();
      info.Append("Subject = " + this.Subject + "; ");
      info.Append($"{nameof(this.IssuedAt)} = {this.IssuedAt}; ");
      info.Append($"{nameof(this.NotBefore)} = {this.NotBefore}; ");
      info.Append($"{nameof(this.Expires)} = {this.Expires}; ");

      return info.ToString();
    }
  }
}
