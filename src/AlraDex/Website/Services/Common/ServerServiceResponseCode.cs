namespace AlraDex.Website.Services.Common
{
    /// <summary>
    /// None is the zero value, so a response without a code never reads as an update.
    /// </summary>
    public enum ServerServiceResponseCode
    {
        None,
        UpdateAvailable,
        Refused,
    }
}
