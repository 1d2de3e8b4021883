namespace ToolControlSystem.Enums
{
    /// <summary>
    /// The IssueBehavior values the IssuedTools table checks, under the names its script uses
    /// </summary>
    public enum IssueBehaviors
    {
        Return = IssueBehavior.Returnable,
        Stock = IssueBehavior.Consumable,
    }
}
