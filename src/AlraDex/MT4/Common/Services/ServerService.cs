/*
 * Talks to a web service for two background tasks: an update check that may offer a download
 * through a Yes/No dialog, and a licence key validation whose result is only logged. Both public
 * methods are async void, so each returns to its caller at its first await and the rest, including
 * a fixed delay, runs on afterwards. The private helpers post a JSON request model, parse a JSON
 * response model, and log rather than throw on errors.
 */
using AlraDex.MT4.Common.Models;
using AlraDex.MT4.Common.Responses;
using AlraDex.Website.Services.Common;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace AlraDex.MT4.Common.Services
{
    public class ServerService : IServerService
    {
        public ServerService()
        {
            Logger.Write("ServerService()", "");
        }

        /// <summary>
        /// Waits for the check and shows the dialog only for UpdateAvailable; a null result, from a
        /// non-success status or an exception, ends it after logging.
        /// </summary>
        public async void CheckForUpdates(int productId, double installedVersionNumber)
        {
            Logger.Write("CheckForUpdate STARTING.. installed version=" + installedVersionNumber, "");
            var result = await this.CheckForUpdatesAsync(productId, installedVersionNumber);
            if (result == null)
            {
                Logger.Write("CheckForUpdate failed", "");
                return;
            }

            Logger.Write("CheckForUpdate ResponseText=" + result.ResponseText + " Latest Version=" + result.LatestVersion, "");

            if (result.ResponseCode == ServerServiceResponseCode.UpdateAvailable)
            {
                string message = result.ResponseText + "\n\nDownload Now?";
                DialogResult userResponse = MessageBox.Show(message, "Software Update Available", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (userResponse == DialogResult.Yes)
                {
                    Uri updateUri;
                    // Only an absolute http or https address is passed to Process.Start, which
                    // opens it with the system's default handler; any other value is logged
                    // instead.
                    if (Uri.TryCreate(result.UpdateUrl, UriKind.Absolute, out updateUri) &&
                        (updateUri.Scheme == Uri.UriSchemeHttp || updateUri.Scheme == Uri.UriSchemeHttps))
                    {
                        System.Diagnostics.Process.Start(updateUri.AbsoluteUri);
                    }
                    else
                    {
                        Logger.Write("CheckForUpdate UpdateUrl is not a web address: " + result.UpdateUrl, "");
                    }
                }
            }
        }

        /// <summary>
        /// Waits five seconds, then posts the product id and installed version as JSON and returns
        /// the parsed response. It returns null on a non-success status, and on an exception it
        /// logs it and returns whatever the variable held, which is null unless parsing had already
        /// finished.
        /// </summary>
        private async Task<CheckForUpdatesResponseModel> CheckForUpdatesAsync(int productId, double installedVersionNumber)
        {
            Logger.Write("CheckForUpdateAsync", "");
            
            await Task.Delay(5000);

            CheckForUpdatesResponseModel checkForUpdatesResponse = null;

            try
            {
                CheckForUpdatesRequestModel checkForUpdatesRequestModel = new CheckForUpdatesRequestModel()
                {
                    ProductId = productId,
                    InstalledVersionNumber = installedVersionNumber
                };

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri("https://alradex.example");
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // PostAsJsonAsync and ReadAsAsync are the System.Net.Http formatting
                    // extensions that serialize and parse with a JSON formatter.
                    HttpResponseMessage response = await client.PostAsJsonAsync("services/CheckForUpdates", checkForUpdatesRequestModel);

                    if (response.IsSuccessStatusCode)
                    {
                        checkForUpdatesResponse = await response.Content.ReadAsAsync<CheckForUpdatesResponseModel>();

                        Logger.Write("checkForUpdatesResponse: " + checkForUpdatesResponse.ResponseText, "");
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex.ToString(), "");
            }

            return checkForUpdatesResponse;
        }

        /// <summary>
        /// Awaits the validation and logs the response text; nothing else uses the result.
        /// </summary>
        public async void ValidateLicenceKey(int productId, string licenceKey)
        {
            Logger.Write("ValidateLicenceKey STARTING..", "");
            var r = await this.ValidateLicenceKeyAsync(productId, licenceKey);
            var result = r;
            Logger.Write("ValidateLicenceKey ResponseText=" + result.ResponseText, "");
        }

        /// <summary>
        /// Waits ten seconds, then posts the product id, the licence key and the user account SID
        /// from Utilities as the installation id. A non-success status returns a new default model.
        /// On an exception the model variable is returned as it stands after logging: still the
        /// default one unless parsing had finished.
        /// </summary>
        private async Task<ValidateProductLicenceResponseModel> ValidateLicenceKeyAsync(int productId, string licenceKey)
        {
            Logger.Write("ValidateLicenceKeyAsync", "");
            
            await Task.Delay(10000);

            var validateProductLicenceResponse = new ValidateProductLicenceResponseModel();
            
            try
            {
                ValidateProductLicenceRequestModel validateLicenceKeyRequestModel = new ValidateProductLicenceRequestModel()
                {
                    InstallationId = Utilities.UserAccountSID,
                    LicenceKey = licenceKey,
                    ProductId = productId
                };

                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri("http://localhost:50190");
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    HttpResponseMessage response = await client.PostAsJsonAsync("services/ValidateProductLicence", validateLicenceKeyRequestModel);

                    if (response.IsSuccessStatusCode)
                    {                        
                        validateProductLicenceResponse = await response.Content.ReadAsAsync<ValidateProductLicenceResponseModel>();

                        Logger.Write("ValidateLicenceKey Response: " + validateProductLicenceResponse.IsValid.ToString(), "");
                    }
                    else
                    {
                        return new ValidateProductLicenceResponseModel();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex.ToString(),"");
            }

            return validateProductLicenceResponse;
        }
    }
}
