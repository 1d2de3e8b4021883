namespace ToolControlSystem.Enums
{
    //  How a user proves who they are to the service
    public enum AuthenticationCredentialTypes
    {
        Badge,
        UserNamePassword,

        // names used elsewhere for the same credentials
        BadgeId = Badge,
        EmployeeBadge = Badge,
        RFID = Badge,
        UseridPassword = UserNamePassword,
    }
}
