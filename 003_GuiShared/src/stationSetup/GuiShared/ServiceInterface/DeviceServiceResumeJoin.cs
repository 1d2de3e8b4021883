using System.Data.Common;
using ToolControl.Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
  public static class DeviceServiceResumeJoin
  {
    /// <summary>
    /// Persists the join credentials so they can get used after the forced restart for
    /// configuration sync occurs.  They must be persisted because the device restart will
    /// render any attempt to save them missed.
    /// </summary>
    public static void StoreCredentialsForRestart(JoinServiceInfo joinInfo, DbConnection dbConnection)
    {
      var parametersDb = new DeviceParametersDb(dbConnection);
      parametersDb.ServiceConnectionParametersStore(joinInfo.ServiceConnectionParams);
      // The token column holds whichever credential is set, badge first, and listId records the
      // credential type so the JoinServiceInfo(WcfDeviceParameters) constructor can tell after the
      // restart how to read the token back.
      parametersDb.UpdateSingleParameter(
        ParameterNamesDevice.ResumeJoinServiceToken,
        joinInfo.BadgeCredential ?? joinInfo.UserNameCredential,
        listId: (int)joinInfo.CredentialType);
      // For a badge join HashedUserLogin is null, so this stores an empty token.
      parametersDb.UpdateSingleParameter(ParameterNamesDevice.ResumeJoinServiceToken2, joinInfo.HashedUserLogin);
    }

    /// <summary>
    /// Similar to StoreCredentialsForRestart except that the service id for the device
    /// must also be stored because in the case of connecting, the id was already set
    /// in SetCommDeviceParameters.  In the case of restart the id can't be stored because
    /// SetCommDeviceParameters was run before restart credentials were ready to be persisted.
    /// </summary>
    public static void StoreCredentialsForConnect(JoinServiceInfo joinInfo, DbConnection dbConnection)
    {
      var parametersDb = new DeviceParametersDb(dbConnection);
      parametersDb.ServiceConnectionParametersStore(joinInfo.ServiceConnectionParams);
      parametersDb.UpdateSingleParameter(
        ParameterNamesDevice.ServiceIdIsValid,
        active: true);
      // A connect has no use for resume tokens, so any left from an earlier restart are cleared.
      ClearResumeTokens(parametersDb);
    }

    public static void ClearRestartCredentials(DbConnection dbConnection, WcfDeviceParameters deviceParameters)
    {
      var parametersDb = new DeviceParametersDb(dbConnection);
      // The in-memory parameters are cleared as well as the stored rows so the caller's copy
      // matches the database.
      deviceParameters.ServiceConnectionParams.ClearValues();
      parametersDb.ServiceConnectionParametersClear();
      ClearResumeTokens(parametersDb, deviceParameters);
    }

    /// <summary>
    /// With no deviceParameters only the database is cleared. The token is written with listId null
    /// so the stored credential type is dropped with it.
    /// </summary>
    private static void ClearResumeTokens(DeviceParametersDb parametersDb, WcfDeviceParameters deviceParameters = null)
    {
      if (deviceParameters != null)
      {
        deviceParameters.ResumeJoinServiceToken = null;
        deviceParameters.ResumeJoinServiceCredentialType = null;
      }
      parametersDb.UpdateSingleParameter(ParameterNamesDevice.ResumeJoinServiceToken, listId: null);
      if (deviceParameters != null)
        deviceParameters.ResumeJoinServiceToken2 = null;
      parametersDb.UpdateSingleParameter(ParameterNamesDevice.ResumeJoinServiceToken2);
    }
  }
}
