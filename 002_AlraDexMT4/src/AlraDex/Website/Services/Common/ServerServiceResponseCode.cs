namespace AlraDex.Website.Services.Common
{
    /// <summary>
    /// None is the zero value, so the empty response of a failed call never reads as an update.
    /// </summary>
    public enum ServerServiceResponseCode
    {
        None,
        UpdateAvailable,
        Refused,
    }
}
