namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The result of comparing two shell items; Unspecified when no order was determined.
    /// </summary>
    public enum CompareIdReturnValue
    {
        Unspecified,
        LeftPrecedesRight,
        LeftEqualsRight,
        LeftFollowsRight,
    }
}
