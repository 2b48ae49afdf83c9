/*
 * Runs WebAPIClient against the local web API server that WebApiStubFixture starts once for the
 * whole class. Clients are built without an address, so they use the default base URI the fixture
 * sets. The expected names, versions, accounts and files are those in the server's data folder.
 * Each call returns a result whose Object holds the reply and whose Error and ErrorMessage
 * describe a failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelmeTix.WebFrontend;
using SelmeTix.WebFrontend.Models;
using Xunit;

namespace SelmeTix.Tests.WebFrontend
{
    public class WebAPIClientTests : IClassFixture<WebApiStubFixture>
    {
        /// <summary>
        /// Kept for DataFolder, where tests look for files the server wrote or served.
        /// </summary>
        private readonly WebApiStubFixture m_stub;

        public WebAPIClientTests(WebApiStubFixture stub)
        {
            m_stub = stub;
        }

        /// <summary>
        /// Returns a client logged in as alice; the caller owns and disposes it, and a failed login
        /// stops the test at this assertion.
        /// </summary>
        private static async Task<WebAPIClient> LogInAsync()
        {
            var client = new WebAPIClient();
            Assert.Equal(AccountResult.ERRSTATUS_OK, (await client.LoginAsync("alice", "wonderland", false)).Object.Status);
            return client;
        }

        [Fact]
        public async Task LoginSetsTheCookieOnlyForTheRightPassword()
        {
            using (var client = new WebAPIClient())
            {
                // A wrong password gives FAIL and leaves the client logged out, so the later
                // success shows that only the right password sets the cookie.
                Assert.Equal(AccountResult.ERRSTATUS_FAIL, (await client.LoginAsync("alice", "wrong", false)).Object.Status);
                Assert.False(client.IsLoggedIn);

                Assert.Equal(AccountResult.ERRSTATUS_OK, (await client.LoginAsync("alice", "wonderland", false)).Object.Status);
                Assert.True(client.IsLoggedIn);
                // FindLoginCookie returns the cookie named ApplicationLoginCookieName that the
                // successful login stored.
                Assert.Equal(WebAPIClient.ApplicationLoginCookieName, client.FindLoginCookie().Name);
            }
        }

        [Fact]
        public async Task IdentityIsTheLoggedInAccount()
        {
            using (var client = await LogInAsync())
            {
                var identity = await client.GetIdentityAsync();
                Assert.Equal("alice", identity.Object.AccountName);
                Assert.Equal("alice@example.org", identity.Object.Email);
            }
        }

        [Fact]
        public async Task ServerUserTokenNamesTheUser()
        {
            using (var client = await LogInAsync())
            {
                var token = await client.AuthenticateServerUserAsync();
                Assert.Equal(1, token.Object.UserID);
                Assert.False(string.IsNullOrEmpty(token.Object.EncryptedToken));
            }
        }

        [Fact]
        public async Task BugReportIsStored()
        {
            // The GUID makes the title unique, so the file search below matches this run's report
            // and not one left by an earlier run.
            string title = "Crash " + Guid.NewGuid();
            using (var client = await LogInAsync())
            {
                var result = await client.PostBugReportAsync(new BugReportRequest { Title = title, Description = "On start.", Category = BugCategory.Technical, Severity = BugSeverity.Critical, Type = BugType.Blocker });
                Assert.Equal(AccountResult.ERRSTATUS_OK, result.Object.Status);
            }

            // Checked after the client is disposed: the test passes if any file in the reports
            // folder contains the title.
            Assert.Contains(Directory.GetFiles(Path.Combine(m_stub.DataFolder, "reports")), f => File.ReadAllText(f).Contains(title));
        }

        [Fact]
        public async Task ServerListIsTheProductsServers()
        {
            using (var client = await LogInAsync())
            {
                var servers = await client.GetServersIndexAsync(GlobalProductID.SelmeTixLauncher);
                // Assert.Equal compares the sequences in order, so the server must list Local 1
                // before Local 2.
                Assert.Equal(new[] { "Local 1", "Local 2" }, servers.Object.Select(s => s.Name));
            }
        }

        /// <summary>
        /// Runs once per content type, so JSON and XML replies must deserialize to the same names
        /// and versions.
        /// </summary>
        [Theory]
        [InlineData(WebApiContentType.Json)]
        [InlineData(WebApiContentType.Xml)]
        public async Task ProductsFeaturesAndNews(WebApiContentType contentType)
        {
            using (var client = new WebAPIClient { ContentType = contentType })
            {
                Assert.Equal(new[] { "SelmeTix Install", "SelmeTix Launcher" }, (await client.Products.GetAsync()).Object.Select(p => p.Name));
                Assert.Equal(new[] { "Core", "Docs" }, (await client.Products.GetFeaturesAsync(GlobalProductID.SelmeTixLauncher)).Object.Select(f => f.Name));
                var news = await client.Products.GetNewsAsync(GlobalProductID.SelmeTixLauncher, ProductPlatform.WindowsPC, 1, 5);
                Assert.Equal(new Version(1, 0, 0, 0), Assert.Single(news.Object).Version);
            }
        }

        [Fact]
        public async Task LatestVersionAndPatchesSinceAVersion()
        {
            using (var client = new WebAPIClient())
            {
                var latest = await client.Products.GetLatestVersionAsync(GlobalProductID.SelmeTixLauncher, ProductPlatform.WindowsPC);
                Assert.Equal(new Version(1, 1, 0, 0), latest.Object.Version);
                Assert.Equal("SelmeTix Launcher", latest.Object.ProductName);

                // Patches after 1.0 include only 1.1, and after 1.1 the list is empty, so the
                // version passed in is itself excluded.
                var patches = await client.Products.GetPatchesAsync(GlobalProductID.SelmeTixLauncher, ProductPlatform.WindowsPC, new Version(1, 0));
                Assert.Equal(new Version(1, 1, 0, 0), Assert.Single(patches.Object).Version);
                Assert.Empty((await client.Products.GetPatchesAsync(GlobalProductID.SelmeTixLauncher, ProductPlatform.WindowsPC, new Version(1, 1))).Object);
            }
        }

        [Fact]
        public async Task DownloadsMatchTheirHashAndSize()
        {
            using (var client = new WebAPIClient())
            {
                PatchEntry latest = (await client.Products.GetLatestVersionAsync(GlobalProductID.SelmeTixLauncher, ProductPlatform.WindowsPC)).Object;
                var package = new MemoryStream();
                using (Stream download = await client.Products.DownloadAsync(GlobalProductID.SelmeTixLauncher, ProductPlatform.WindowsPC, false))
                {
                    download.CopyTo(package);
                }

                // The downloaded package must match the latest entry's stated size and SHA-256
                // hash.
                Assert.Equal(latest.PackageSizeInBytes, package.Length);
                Assert.Equal(latest.GetPackageHashCode(), SHA256Hash.Create(package.ToArray()));

                var bootstrapper = new MemoryStream();
                // The bootstrapper is written into the given stream; the file name at the end of
                // the returned Url locates the same file in the data folder's files directory for
                // a byte-by-byte comparison.
                var info = await client.Products.DownloadInstallationBootstrapper(bootstrapper);
                Assert.Equal(File.ReadAllBytes(Path.Combine(m_stub.DataFolder, "files", Path.GetFileName(info.Object.Url))), bootstrapper.ToArray());
            }
        }

        [Fact]
        public async Task GenericGetAndPost()
        {
            using (var client = new WebAPIClient())
            {
                // GetDataAsync takes a path relative to the base URI and returns a dynamic object;
                // product 0 has a Runtime feature, unlike the launcher's Core and Docs.
                dynamic features = (await client.GetDataAsync("api/v1/Products/Features?productID=0")).Object;
                Assert.Equal("Runtime", (string)features[0].Name);

                // Posting raw JSON to Account/Login also leaves the client logged in, so the login
                // cookie is picked up from generic posts and not only from LoginAsync.
                dynamic login = (await client.PostDataAsync("Account/Login", "{\"UserName\":\"bob\",\"Password\":\"builder\"}")).Object;
                Assert.Equal("ok", (string)login.Status);
                Assert.True(client.IsLoggedIn);
            }
        }

        [Fact]
        public async Task ProtectedPathWithoutLoginIsUnauthorized()
        {
            using (var client = new WebAPIClient())
            {
                // Without a login the protected identity call reports Unauthorized in the result's
                // Error instead of throwing.
                Assert.Equal(WebAPIError.Unauthorized, (await client.GetIdentityAsync()).Error);
            }
        }

        [Theory]
        [InlineData(WebApiContentType.Json)]
        [InlineData(WebApiContentType.Xml)]
        public async Task FailureGivesInvalidDataWithTheServersMessage(WebApiContentType contentType)
        {
            using (var client = new WebAPIClient { ContentType = contentType })
            {
                // Product 42 has no version on the server; in both formats the client returns
                // InvalidData and puts Server returned error in front of the server's own message.
                var result = await client.Products.GetLatestVersionAsync(42, ProductPlatform.WindowsPC);
                Assert.Equal(WebAPIError.InvalidData, result.Error);
                Assert.Equal("Server returned error: No version of product 42 for platform 1.", result.ErrorMessage);
            }
        }
    }
}
