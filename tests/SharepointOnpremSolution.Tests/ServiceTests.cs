/*
 * Runs the REST clients, the access-point lookup and user provisioning against a SignServer. xUnit
 * builds a new instance for each test, so each test gets its own started server, holding one
 * integration key and three known users. Dispose stops the server and clears SPContext.Current, so
 * no context set by one test remains for the next. Tests create a site pointed at the server,
 * build an API config from it and then check the outcome either through the library calls or by
 * asking the server directly through AgreementsOf.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Adobe.SharePoint.List.Manager;
using Adobe.Sign.Api;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.Agreements;
using Adobe.Sign.Api.Utils;
using Adobe.Sign.Utils;
using Microsoft.SharePoint;
using SignService;
using Xunit;
using ApplicationException = Adobe.Sign.Utils.ApplicationException;
using FileInfo = Adobe.Sign.Api.Model.Agreements.FileInfo;

namespace SharepointOnpremSolution.Tests
{
    /// <summary>The REST clients, the access-point lookup and user provisioning against the e-signature stand-in.</summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// The listed users exist on the server from the start; the provisioning tests rely on
        /// every other user being unknown to it.
        /// </summary>
        private readonly SignServer server = new SignServer(0, "test-key", new[] { "admin@example.org", "alice@example.org", "carol@example.org" });

        public ServiceTests()
        {
            server.Start();
        }

        public void Dispose()
        {
            server.Dispose();
            SPContext.Current = null;
        }

        private static string Text(string key)
        {
            return AppUtils.GetLocalizedString(key, CultureInfo.CurrentUICulture.LCID);
        }

        /// <summary>
        /// Queries agreements as the given user with an external id that matches nothing. An empty
        /// object shows the account exists; an INVALID_USER reply shows it does not.
        /// </summary>
        private string AgreementsOf(string email)
        {
            return TestSite.Api(server, "agreements?externalId=none", email);
        }

        [Fact]
        public void TheAccessPointIsLookedUpOnceAndStored()
        {
            SPWeb web = LocalFarm.NewSite(server.BaseUrl);
            // Building a config looks up the API access point from the server, appends the REST
            // version path, and sets a client id from a fixed product tag, a version and the farm
            // build.
            AdobeSignApiConfig config = AppUtils.BuildAdobeSignConfig(web, "alice@example.org");
            Assert.Equal(server.BaseUrl + "/api/rest/v5", config.AdobeSignApiUrl);
            Assert.Equal("SharePointOnPrem;4.1.5.0;" + Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion, config.XApiClientId);
            // The access point found by the lookup is saved in the account row.
            Assert.Equal(server.BaseUrl, new AccountSettingManager(web).GetAccountSetting().ApiAccessPoint);

            // Changing the base access point to another address afterwards does not change the
            // config, because the stored access point is reused rather than looked up again.
            LocalFarm.Run("item AdobeSignAccountSetting 1 BaseApiAccessPoint=http://127.0.0.1:9/");
            Assert.Equal(server.BaseUrl, AppUtils.BuildAdobeSignConfig(web, "alice@example.org").AdobeSignApiBaseUrl);
        }

        [Fact]
        public void AWrongIntegrationKeyIsReportedAsSuch()
        {
            // A key the server rejects makes config building throw, and the error maps to the
            // integration-key message.
            SPWeb web = LocalFarm.NewSite(server.BaseUrl, "wrong-key");
            ApiException error = Assert.Throws<ApiException>(() => AppUtils.BuildAdobeSignConfig(web, "alice@example.org"));
            Assert.Equal(Text("INVALID_INTEGRATION_KEY"), ExceptionUtility.handleException(error, false));
        }

        [Fact]
        public void ProvisioningCreatesTheCurrentUserOnce()
        {
            SPWeb web = LocalFarm.NewSite(server.BaseUrl);
            // Switches the current user to one the server does not know, so the first query is
            // refused.
            LocalFarm.As(web, TestSite.Bob);
            Assert.Contains("INVALID_USER", AgreementsOf("bob@example.org"));
            AppUtils.ProvisionUser();
            Assert.Equal("{}", AgreementsOf("bob@example.org"));

            // A second provisioning call meets the server's duplicate-user error, reported as the
            // localized message.
            ApiException again = Assert.Throws<ApiException>(() => AppUtils.ProvisionUser());
            Assert.Equal(Text("USER_ALREADY_EXISTS"), ExceptionUtility.handleException(again, false));
        }

        [Fact]
        public void ProvisioningCanTakeTheUserInfoListAndNeedsBothNames()
        {
            SPWeb web = LocalFarm.NewSite(server.BaseUrl);
            // With custom profile info on, provisioning takes the email and names from the
            // user-info row, so the account is created under the row's email instead of the
            // login's.
            LocalFarm.Run("item AdobeSignAccountSetting 1 UserCustomProfileInfo=true");
            LocalFarm.Run("item AdobeSignUserInfo SharePointUser=contoso\\bob UserEmail=dave@example.org UserFirstName=Dave UserLastName=Smith");
            LocalFarm.Run("item AdobeSignUserInfo SharePointUser=contoso\\alice UserEmail=alice@example.org UserFirstName=Alice");
            LocalFarm.As(web, TestSite.Bob);
            AppUtils.ProvisionUser();
            Assert.Equal("{}", AgreementsOf("dave@example.org"));

            LocalFarm.As(web, TestSite.Alice);
            // The second row has only a first name, so provisioning fails with INVALID_USER_NAME.
            Assert.Equal(ApplicationExceptionCode.INVALID_USER_NAME, Assert.Throws<ApplicationException>(() => AppUtils.ProvisionUser()).Code);
        }

        [Fact]
        public void DocumentsAreUploadedByItemsOrByUrl()
        {
            SPWeb web = LocalFarm.NewSite(server.BaseUrl);
            AdobeSignApiConfig config = AppUtils.BuildAdobeSignConfig(web, "alice@example.org");
            string library = web.Lists["Shared Documents"].ID.ToString();
            // Documents can be uploaded either as library item ids or as one server-relative URL;
            // every upload gets its own transient id, three in all.
            List<FileInfo> files = AppUtils.UploadDocumentsToAdobeSign(web, config, library, new[] { 1, 2 });
            files.AddRange(AppUtils.UploadDocumentsToAdobeSign(web, config, null, null, web.ServerRelativeUrl + "/Shared Documents/contract.txt"));
            Assert.Equal(3, files.Select(f => f.TransientDocumentId).Distinct().Count());

            AgreementCreationResponse created = new AgreementsApi().CreateAgreement(config, new AgreementCreationInfo { DocumentCreationInfo = new DocumentCreationInfo { Name = "Docs", FileInfos = files } });
            // Posting recipients to the send URL finishes the agreement so its combined PDF can be
            // fetched, and the test expects one of the uploaded file names inside it.
            TestSite.Post(created.Url, "recipients", "carol@example.org");
            string pdf = Encoding.ASCII.GetString(new AgreementsApi().GetAgreementCombinedDocument(config, created.AgreementId, true, false).ToArray());
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("nda.txt", pdf);

            // A URL outside the site fails with INVALID_SERVER_RELATIVE_DOC_URL.
            Assert.Equal(ApplicationExceptionCode.INVALID_SERVER_RELATIVE_DOC_URL, Assert.Throws<ApplicationException>(() => AppUtils.UploadDocumentsToAdobeSign(web, config, null, null, "/nowhere/x.txt")).Code);
            // The added file is one byte over MAX_FILE_SIZE_FOR_SEND. It fails with
            // INVALID_DOCUMENT_SIZE whether it is given by URL or as library item 3.
            web.Lists["Shared Documents"].RootFolder.Files.Add("big.pdf", new MemoryStream(new byte[ApiConfiguration.MAX_FILE_SIZE_FOR_SEND + 1]), true);
            Assert.Equal(ApplicationExceptionCode.INVALID_DOCUMENT_SIZE, Assert.Throws<ApplicationException>(() => AppUtils.UploadDocumentsToAdobeSign(web, config, null, null, web.ServerRelativeUrl + "/Shared Documents/big.pdf")).Code);
            Assert.Equal(ApplicationExceptionCode.INVALID_DOCUMENT_SIZE, Assert.Throws<ApplicationException>(() => AppUtils.UploadDocumentsToAdobeSign(web, config, library, new[] { 3 })).Code);
        }

        [Fact]
        public void FormDataOfASignedAgreementMapsFieldsToValues()
        {
            SPWeb web = LocalFarm.NewSite(server.BaseUrl);
            AdobeSignApiConfig config = AppUtils.BuildAdobeSignConfig(web, "alice@example.org");
            DocumentCreationInfo document = new DocumentCreationInfo
            {
                Name = "Order",
                FileInfos = AppUtils.UploadDocumentsToAdobeSign(web, config, web.Lists["Shared Documents"].ID.ToString(), new[] { 1 }),
                MergeFieldInfo = new List<MergeFieldInfo> { new MergeFieldInfo { FieldName = "name", DefaultValue = "Northwind, Ltd" }, new MergeFieldInfo { FieldName = "amt", DefaultValue = "1200" } }
            };
            AgreementCreationResponse created = new AgreementsApi().CreateAgreement(config, new AgreementCreationInfo { DocumentCreationInfo = document });
            TestSite.Post(created.Url, "recipients", "carol@example.org");
            // The signer overrides amt and adds approved. The form data therefore carries the
            // signer's values over the merge defaults and keeps the untouched default, comma
            // included.
            TestSite.Post(server.BaseUrl + "public/sign/" + created.AgreementId, "email", "carol@example.org", "amt", "1500", "approved", "Yes");

            Assert.Equal(new Dictionary<string, string> { { "name", "Northwind, Ltd" }, { "amt", "1500" }, { "approved", "Yes" } },
                SharepointOnpremSolution.src.Adobe.Sign.Utils.DataMappingUtil.GetDataMappingDictionary(config, created.AgreementId));
        }
    }
}
