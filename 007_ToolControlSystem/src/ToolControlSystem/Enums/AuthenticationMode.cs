namespace ToolControlSystem.Enums
{
    /// <summary>
    /// How employees log in to the admin client: with their own password, or through the database login of one employee
    /// </summary>
    public enum AuthenticationMode
    {
        Password = 0,
        DB_LOGIN = 1,
    }
}
