/*
 * Request and response shapes for two server calls, licence validation and update checks, carrying
 * only data. Each response pairs readable ResponseText with a ServerServiceResponseCode.
 */
namespace AlraDex.Website.Services.Common
{
    public class ValidateProductLicenceRequestModel
    {
        public int ProductId { get; set; }
        public string LicenceKey { get; set; }
        public string InstallationId { get; set; }
    }

    public class ValidateProductLicenceResponseModel
    {
        public bool IsValid { get; set; }

        public string ResponseText { get; set; }

        public ServerServiceResponseCode ResponseCode { get; set; }
    }

    public class CheckForUpdatesRequestModel
    {
        public int ProductId { get; set; }

        /// <summary>
        /// The installed version is sent as a double, matching the double LatestVersion in the
        /// response.
        /// </summary>
        public double InstalledVersionNumber { get; set; }
    }

    public class CheckForUpdatesResponseModel
    {
        public int ProductId { get; set; }

        public double LatestVersion { get; set; }

        public string ResponseText { get; set; }

        public string UpdateUrl { get; set; }

        public ServerServiceResponseCode ResponseCode { get; set; }
    }
}
