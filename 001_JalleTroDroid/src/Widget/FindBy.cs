namespace JalleTro.Droid.Widget
{
    /// <summary>
    /// Which part of a searched item is looked up: its value (description) or its id (code).
    /// </summary>
    public enum FindBy
    {
        Value,
        Id
    }
}
