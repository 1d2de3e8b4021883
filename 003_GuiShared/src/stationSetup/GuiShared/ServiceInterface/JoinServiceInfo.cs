/*
 * Holds the credentials and service connection settings used to join the device to the service.
 * Four constructors fill it: from persisted resume-after-restart parameters, from a badge, from a
 * user name and hashed login, or from connection settings only for automatic database recovery.
 * IsCompleteInfoForJoin decides whether the credential fields match the credential type. LogInfo
 * builds a diagnostic line that reports only whether the badge and hash are present.
 */
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
  public class JoinServiceInfo
  {
    public AuthenticationCredentialTypes CredentialType { get; set; }
    public string BadgeCredential { get; set; }
    public string UserNameCredential { get; set; }
    public string HashedUserLogin { get; set; }
    public ServiceConnectionParameters ServiceConnectionParams { get; set; }
    public bool IsResumedAfterUpdate { get; set; }
    public bool IsAutoDbRecoveryMode { get; set; }

    public JoinServiceInfo(WcfDeviceParameters deviceParameters)
    {
      // A credential type other than Badge or UserNamePassword leaves both credentials null, so
      // IsCompleteInfoForJoin returns false.
      CredentialType = (AuthenticationCredentialTypes) deviceParameters.ResumeJoinServiceCredentialType;
      if (CredentialType == AuthenticationCredentialTypes.Badge)
      {
        BadgeCredential = deviceParameters.ResumeJoinServiceToken;
        //UserNameCredential is null
      }
      else if (CredentialType == AuthenticationCredentialTypes.UserNamePassword)
      {
        //BadgeCredential is null
        UserNameCredential = deviceParameters.ResumeJoinServiceToken;
        // The second resume token holds the hashed login. StoreCredentialsForRestart writes it
        // from HashedUserLogin.
        HashedUserLogin = deviceParameters.ResumeJoinServiceToken2;
      }
      ServiceConnectionParams = deviceParameters.ServiceConnectionParams.Clone();
      IsResumedAfterUpdate = true;
    }

    public JoinServiceInfo(ServiceConnectionParameters serviceConnectionParams, string badgeNumber)
    {
      CredentialType = AuthenticationCredentialTypes.Badge;
      BadgeCredential = badgeNumber;
      //UserNameCredential is null
      ServiceConnectionParams = serviceConnectionParams;
      IsResumedAfterUpdate = false;
    }

    public JoinServiceInfo(ServiceConnectionParameters serviceConnectionParams, string userName, string hashedPw)
    {
      CredentialType = AuthenticationCredentialTypes.UserNamePassword;
      //BadgeCredential is null
      UserNameCredential = userName;
      HashedUserLogin = hashedPw;
      ServiceConnectionParams = serviceConnectionParams;
      IsResumedAfterUpdate = false;
    }

    public JoinServiceInfo(ServiceConnectionParameters serviceConnectionParams)
    {
      // No credentials are set, so IsCompleteInfoForJoin returns false for this object whatever
      // CredentialType defaults to.
      IsAutoDbRecoveryMode = true;
      ServiceConnectionParams = serviceConnectionParams;
      //else the rest of the props are null
    }

    public bool IsCompleteInfoForJoin()
    {
      if (ServiceConnectionParams.IsValid())
      {
        // && binds tighter than ||, so this reads as (Badge with a non-empty badge) or
        // (UserNamePassword with both a non-empty user name and hash). For example, a user name
        // without a hash gives false.
        if (CredentialType == AuthenticationCredentialTypes.Badge &&
            !string.IsNullOrEmpty(BadgeCredential) ||
            CredentialType == AuthenticationCredentialTypes.UserNamePassword &&
            !string.IsNullOrEmpty(UserNameCredential) &&
            !string.IsNullOrEmpty(HashedUserLogin))
        {
          return true;
        }
      }
      return false;
    }

    public string LogInfo()
    {
      StringBuilder info = new StringBuilder();
      var usingBadgeCredential = CredentialType == AuthenticationCredentialTypes.Badge;
      // Any type other than Badge is labeled as user name and password.
      info.Append("CredentialType: " + (usingBadgeCredential ? "Badge" : "Username/password") + "; ");
      if (usingBadgeCredential)
      {
        // The badge value itself is never written, and neither is the hash; only their presence is
        // logged.
        info.Append("BadgeCredential is " + (BadgeCredential == null ? "null" : "not null") + "; ");
      }
      else
      {
        info.Append("UserNameCredential: " + UserNameCredential + "; ");
        info.Append("HashedUserLogin is " + (HashedUserLogin == null ? "null" : "not null") + "; ");
      }

      info.Append("ServiceConnectionParams: " + ServiceConnectionParams.LogInfo());
      info.Append($"{nameof(IsResumedAfterUpdate)}: {IsResumedAfterUpdate}; ");
      info.Append($"{nameof(IsAutoDbRecoveryMode)}: {IsAutoDbRecoveryMode}; ");

      return info.ToString();
    }
  }
}
