/*
 * Wraps a WebAPIClient to call the products endpoints: listing products and features, news, the
 * latest version and patch lists, and downloading packages and the installation bootstrapper. Each
 * query builds a relative path with query-string parameters and passes it to GetDataAsync, which
 * yields a WebAPIResult. Downloads use GetStreamAsync instead. Where a platform is sent, it goes
 * as its short integer value. Every await uses ConfigureAwait(false), so continuations do not
 * resume on the caller's synchronization context.
 */
using SelmeTix;
using SelmeTix.WebFrontend.Models;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;

namespace SelmeTix.WebFrontend
{
    public class WebClientProducts
    {
        /// <summary>
        /// Only this path reuses the shared WebApiPaths constant. The other paths are local
        /// literals.
        /// </summary>
        private const string ProductsPath = WebApiPaths.LauncherProducts;
        private const string FeaturesPath = "api/v1/Products/Features";
        private const string NewsPath = "api/v1/Products/News";
        private const string LatestVersionPath = "api/v1/Products/LatestVersion";
        private const string PatchesPath = "api/v1/Products/Patches";
        private const string DownloadPath = "api/v1/Products/Download";
        private const string InstallationBootstrapper = "api/v1/Products/InstallationBootstrapper";

        /// <summary>
        /// Set once by the constructor and shared by every request method below.
        /// </summary>
        private WebAPIClient m_client;

        public WebClientProducts(WebAPIClient client)
        {
            // Rejecting null here lets the request methods skip their own null checks.
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            m_client = client;
        }

        public async Task<WebAPIResult<ProductInfo[]>> GetAsync()
        {
            return await m_client.GetDataAsync<ProductInfo[]>(ProductsPath)
                .ConfigureAwait(false);
        }

        public async Task<WebAPIResult<ProductFeature[]>> GetFeaturesAsync(int productID)
        {
            return await m_client.GetDataAsync<ProductFeature[]>(string.Format("{0}?productID={1}", FeaturesPath, productID))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Validates its arguments before any request is made: a negative offset or a count below
        /// one throws ArgumentOutOfRangeException. Results are deserialized as PatchEntry items.
        /// </summary>
        public async Task<WebAPIResult<PatchEntry[]>> GetNewsAsync(int productID, ProductPlatform platform, int offset, int count)
        {
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }

            if (count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            // For example, productID 5, WindowsPC, offset 0 and count 10 produce
            // api/v1/Products/News?productID=5&platform=1&offset=0&count=10.
            return await m_client.GetDataAsync<PatchEntry[]>(string.Format("{0}?productID={1}&platform={2}&offset={3}&count={4}",
                    NewsPath, productID, (short)platform, offset, count))
                .ConfigureAwait(false);
        }

        public async Task<WebAPIResult<PatchEntry>> GetLatestVersionAsync(int productID, ProductPlatform platform)
        {
            return await m_client.GetDataAsync<PatchEntry>(string.Format("{0}?productID={1}&platform={2}",
                    LatestVersionPath, productID, (short)platform))
                .ConfigureAwait(false);
        }

        public async Task<WebAPIResult<PatchEntry[]>> GetPatchesAsync(int productID, ProductPlatform platform,
            Version currentVersion)
        {
            // currentVersion goes through SetUnusedToZero before ToString, and the resulting text
            // is URL-encoded so it travels as a single query value.
            return await m_client.GetDataAsync<PatchEntry[]>(string.Format("{0}?productID={1}&platform={2}&currentVersion={3}",
                    PatchesPath, productID, (short)platform, HttpUtility.UrlEncode(currentVersion.SetUnusedToZero().ToString())))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the raw response stream instead of a WebAPIResult, so the caller owns and
        /// disposes it. isPatch is formatted through bool.ToString, so it appears as True or False
        /// in the query.
        /// </summary>
        public async Task<Stream> DownloadAsync(int productID, ProductPlatform platform, bool isPatch)
        {
            return await m_client.GetStreamAsync(string.Format("{0}?productID={1}&platform={2}&isPatch={3}",
                    DownloadPath, productID, (short)platform, isPatch))
                .ConfigureAwait(false);
        }
        
        public async Task<WebAPIResult<BootstrapperInstallationInfo>> GetInstallationBootstrapperUrl()
        {
            return await m_client.GetDataAsync<BootstrapperInstallationInfo>(InstallationBootstrapper)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// If the URL lookup fails or returns no object, nothing is copied and that result is
        /// returned unchanged. A failure while downloading or copying surfaces as an exception, not
        /// in the returned result.
        /// </summary>
        public async Task<WebAPIResult<BootstrapperInstallationInfo>> DownloadInstallationBootstrapper(Stream destination)
        {
            var bootstrapperInfo = await GetInstallationBootstrapperUrl()
                .ConfigureAwait(false);

            if (bootstrapperInfo.IsSuccess && bootstrapperInfo.Object != null)
            {
                // The download stream is disposed once the copy finishes. destination stays open,
                // is still owned by the caller, and is left positioned where the copy ended.
                using (var downloadStream = await m_client.GetStreamAsync(bootstrapperInfo.Object.Url)
                    .ConfigureAwait(false))
                {
                    await downloadStream.CopyToAsync(destination)
                        .ConfigureAwait(false);
                }
            }

            return bootstrapperInfo;
        }
    }
}
