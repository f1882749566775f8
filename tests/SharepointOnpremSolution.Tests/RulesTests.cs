/*
 * Exercises the helper rules the sign-and-refresh jobs depend on by calling them directly: id-list
 * parsing, user-name splitting, status classes, signed-file naming, password generation, lenient
 * enum reading, response conversion, error localization, and the managers that read setting,
 * agreement, user-info and merge-mapping rows. The pure helpers need no setup. Each manager test
 * starts from a fresh site from LocalFarm.NewSite, writes rows with LocalFarm.Run commands and
 * reads them back, so it depends on that fresh state and not on test order. Text resolves a
 * resource key for the current UI culture, so expected messages follow the culture of the run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Adobe.SharePoint.List.Manager;
using Adobe.SharePoint.List.Model;
using Adobe.Sign.Api.Model.Agreements;
using Adobe.Sign.Api.Utils;
using Adobe.Sign.Utils;
using Microsoft.SharePoint;
using Newtonsoft.Json;
using RestSharp;
using Xunit;

namespace SharepointOnpremSolution.Tests
{
    /// <summary>The rules the jobs rest on, called directly.</summary>
    public class RulesTests
    {
        private static string Text(string key)
        {
            return AppUtils.GetLocalizedString(key, CultureInfo.CurrentUICulture.LCID);
        }

        [Fact]
        public void ListAndItemIdsAreValidatedAndParsed()
        {
            int[] ids = null;
            // ids starts null and is filled by ref on success; spaces around the numbers are
            // accepted, so " 3, 5,7" parses to 3, 5 and 7.
            Assert.True(ListUtils.validateListAndItemID("list", " 3, 5,7", ref ids));
            Assert.Equal(new[] { 3, 5, 7 }, ids);
            // A trailing comma or an empty entry between two commas makes the whole list invalid.
            Assert.False(ListUtils.validateListAndItemID("list", "3,5,", ref ids));
            Assert.False(ListUtils.validateListAndItemID("list", "3,,5", ref ids));
            // An empty list id fails even when the item ids are valid. The next check runs on its
            // own task and waits at most 5000 ms, so a slow match shows up as a false Wait result
            // instead of a stuck test run.
            Assert.False(ListUtils.validateListAndItemID("", "3", ref ids));
            // A long digit run with a bad last character is refused at once, not after a backtracking hang.
            Assert.True(System.Threading.Tasks.Task.Run(() => Assert.False(ListUtils.validateListAndItemID("list", new string('1', 40) + "x", ref ids))).Wait(5000));
        }

        [Fact]
        public void UserNamesSplitAtBackslashSpaceAndDot()
        {
            string first, last;
            // The part before the backslash becomes the first name, and everything after it
            // becomes the last name with the dot turned into a space, so "jane.doe smith" gives
            // "jane doe smith".
            AppUtils.GetUserNames("DOMAIN\\jane.doe smith", out first, out last);
            Assert.Equal(new[] { "DOMAIN", "jane doe smith" }, new[] { first, last });
            // With no separator the whole text is the first name and the last name is an empty
            // string, not null.
            AppUtils.GetUserNames("Jane", out first, out last);
            Assert.Equal(new[] { "Jane", "" }, new[] { first, last });
        }

        /// <summary>
        /// Final and download-applicable are separate rules: a recalled agreement is final but has
        /// no signed file to fetch, and one still out for signature is neither.
        /// </summary>
        [Theory]
        [InlineData("SIGNED", true, true)]
        [InlineData("RECALLED", true, false)]
        [InlineData("OUT_FOR_SIGNATURE", false, false)]
        public void FinalStatusesAndDownloads(string status, bool final, bool download)
        {
            Assert.Equal(final, AppUtils.IsStatusFinal(status));
            Assert.Equal(download, AppUtils.IsAgreementDownloadApplicable(status));
        }

        [Fact]
        public void SignedFileNamesAreCleanedAndFitTheUrlLimits()
        {
            // The name carries an HTML-encoded ampersand plus parentheses and a dot; the expected
            // result turns it into "RD Plan v2docx", followed directly by the display date, a
            // space, a run of digits, the suffix and ".pdf".
            AgreementItem agreement = new AgreementItem { AgreementName = "R&amp;D Plan (v2).docx", DisplayDate = "05-03-2026" };
            Assert.Matches("^RD Plan v2docx05-03-2026 \\d+-AuditTrail\\.pdf$", FileUploaderUtil.GenerateFileName(agreement, "http://localhost/sites/a/Shared Documents", "-AuditTrail"));

            // A 300-character name must be cut. The folder is 17 + 200 = 217 characters, so the
            // name gets 260 - 217 = 43 and the total comes to exactly 260, still starting with the
            // name and then the date.
            agreement.AgreementName = new string('n', 300);
            string folder = "http://localhost/" + new string('f', 200);
            string name = FileUploaderUtil.GenerateFileName(agreement, folder, null);
            Assert.Equal(260, folder.Length + name.Length);
            Assert.Matches("^n+05-03-2026", name);
            // With a short folder, the limit that applies is the 128-character cap on the file
            // name itself.
            Assert.Equal(128, FileUploaderUtil.GenerateFileName(agreement, "/x", null).Length);
            // When the folder alone is 434 characters and leaves no room, the agreement name is
            // dropped entirely and only the date, digits and ".pdf" remain.
            Assert.Matches("^05-03-2026 \\d+\\.pdf$", FileUploaderUtil.GenerateFileName(agreement, folder + folder, null));
        }

        [Fact]
        public void PasswordsHaveEveryCharacterClass()
        {
            // The argument 4 is expected to give 13 to 16 characters, with at least one lowercase
            // letter, uppercase letter, digit and other character each.
            string password = PasswordUtils.GeneratePassword(4);
            Assert.InRange(password.Length, 13, 16);
            Assert.Matches("[a-z]", password);
            Assert.Matches("[A-Z]", password);
            Assert.Matches("[0-9]", password);
            Assert.Matches("[^a-zA-Z0-9]", password);
        }

        /// <summary>
        /// A local enum bound to the same converter checks the fallback when the enum has no OTHER
        /// member.
        /// </summary>
        [JsonConverter(typeof(AdobeSignGenericEnumConverter))]
        public enum Colour { Red, Green }

        [Fact]
        public void EnumsAreReadLeniently()
        {
            // Names match without regard to case, and a bare number maps by ordinal, 3 giving
            // SIGNED. An unknown name falls to OTHER on the status enum but to the first member on
            // Colour.
            Assert.Equal(UserAgreementStatusType.SIGNED, JsonConvert.DeserializeObject<UserAgreementStatusType>("\"signed\""));
            Assert.Equal(UserAgreementStatusType.SIGNED, JsonConvert.DeserializeObject<UserAgreementStatusType>("3"));
            Assert.Equal(UserAgreementStatusType.OTHER, JsonConvert.DeserializeObject<UserAgreementStatusType>("\"NEW_STATE\""));
            Assert.Equal(Colour.Red, JsonConvert.DeserializeObject<Colour>("\"blue\""));
            // ReadJson expects the reader to be positioned on the token already, hence the Read
            // call; for a nullable target the same unknown name yields null instead of a default
            // member.
            JsonTextReader reader = new JsonTextReader(new StringReader("\"blue\""));
            reader.Read();
            Assert.Null(new AdobeSignGenericEnumConverter().ReadJson(reader, typeof(Colour?), null, JsonSerializer.CreateDefault()));
        }

        /// <summary>
        /// Content and RawBytes carry the same UTF-8 text, so the code under test can read either
        /// one; the Completed status makes it look like a finished call.
        /// </summary>
        private static RestResponse Response(string content)
        {
            return new RestResponse { Content = content, RawBytes = Encoding.UTF8.GetBytes(content), ResponseStatus = ResponseStatus.Completed };
        }

        [Fact]
        public void ResponsesAreConvertedByTheRequestedType()
        {
            // The requested type picks the conversion. For object the raw content string comes
            // back, for Stream a MemoryStream over the bytes, and for a model the body is parsed
            // as JSON.
            Assert.Equal("{\"a\":1}", CommonUtil.Deserialize(Response("{\"a\":1}"), typeof(object)));
            Assert.Equal(Encoding.UTF8.GetBytes("%PDF"), ((MemoryStream)CommonUtil.Deserialize(Response("%PDF"), typeof(Stream))).ToArray());
            // A JSON array given for an object model leaves its list null instead of failing,
            // while text that is not JSON at all raises ApiException with code 500.
            Assert.Null(((UserAgreementsResponse)CommonUtil.Deserialize(Response("[]"), typeof(UserAgreementsResponse))).UserAgreementList);
            Assert.Equal(500, Assert.Throws<ApiException>(() => CommonUtil.Deserialize(Response("not json"), typeof(UserAgreementsResponse))).HttpCode);

            // JSON wins whenever it is offered, matched regardless of case and returned in lower
            // case. Otherwise all types are joined with commas, and an empty array gives null.
            Assert.Equal("application/json", CommonUtil.SelectHeaderAccept(new[] { "text/xml", "APPLICATION/JSON" }));
            Assert.Equal("text/xml,text/plain", CommonUtil.SelectHeaderAccept(new[] { "text/xml", "text/plain" }));
            Assert.Null(CommonUtil.SelectHeaderAccept(new string[0]));
        }

        [Fact]
        public void ErrorsBecomeLocalizedMessages()
        {
            // Wraps a body in a completed 400 response and returns the resulting message; every
            // call here passes false as the second argument.
            Func<string, string> message = body => ExceptionUtility.handleException(new ApiException(ResponseStatus.Completed, 400, Response(body)), false);
            // Known service codes map to localized texts, sometimes under a different key: an
            // invalid access token reports the integration-key message and a large file the
            // document-size message.
            Assert.Equal(Text("INVALID_INTEGRATION_KEY"), message("{\"code\":\"INVALID_ACCESS_TOKEN\",\"message\":\"m\"}"));
            Assert.Equal(Text("INVALID_DOCUMENT_SIZE"), message("{\"code\":\"LARGE_FILE_SIZE\",\"message\":\"m\"}"));
            Assert.Equal(Text("USER_ALREADY_EXISTS"), message("{\"code\":\"USER_ALREADY_EXISTS\",\"message\":\"m\"}"));
            // A code with no mapping falls back to the message text the service sent.
            Assert.Equal("service text", message("{\"code\":\"SOMETHING_NEW\",\"message\":\"service text\"}"));
            // A call that never completed carries its text directly, and that text is returned
            // unchanged.
            Assert.Equal("timed out", ExceptionUtility.handleException(new ApiException(ResponseStatus.TimedOut, 0, "timed out"), false));
            // The HTTP status is kept even when the body is empty.
            Assert.Equal(503, new ApiException(ResponseStatus.Completed, 503, Response("")).HttpCode);
            // Application errors map by their own code to the resource of the same name.
            Assert.Equal(Text("INVALID_USER_EMAIL"), ExceptionUtility.handleException(new Adobe.Sign.Utils.ApplicationException(ApplicationExceptionCode.INVALID_USER_EMAIL), false));
            // Guards the check above: the resource must really exist, so the equality cannot pass
            // as two empty strings.
            Assert.False(string.IsNullOrEmpty(Text("INVALID_USER_EMAIL")));
        }

        [Fact]
        public void SettingManagersCreateMissingRowsAndEncodeFoundOnes()
        {
            SPWeb web = LocalFarm.NewSite();
            // With the only account row deleted, the read must create a new row holding the
            // default API URL and both flags off.
            web.Lists["AdobeSignAccountSetting"].GetItemById(1).Delete();
            AccountSettingItem created = new AccountSettingManager(web).GetAccountSetting();
            Assert.Equal(Adobe.Sign.Api.Configuration.ApiConfiguration.DEFAULT_ADOBE_SIGN_API_URL, created.BaseApiAccessPoint);
            Assert.False(created.UserCustomProfileInfo || created.DownloadAuditTrail);
            // A value written raw through the farm command comes back HTML-encoded, and a second
            // read adds no second row.
            LocalFarm.Run("item AdobeSignAccountSetting " + created.Id + " IntegrationKey=a<b&c");
            Assert.Equal("a&lt;b&amp;c", new AccountSettingManager(web).GetAccountSetting().IntegrationKey);
            Assert.Equal(1, web.Lists["AdobeSignAccountSetting"].Items.Count);

            // An unknown login gets a new personal row with these defaults. Reading again returns
            // the same row id, with the stored markup HTML-encoded.
            PersonalSettingItem personal = new PersonalSettingManager(web).GetPersonalSetting("contoso\\new");
            Assert.True(personal.DocumentFromSharepointForList);
            Assert.False(personal.RememberDocumentSelectionForList);
            LocalFarm.Run("item AdobeSignPersonalSetting " + personal.Id + " \"AgreementMessage=<b>hi</b>\"");
            PersonalSettingItem found = new PersonalSettingManager(web).GetPersonalSetting("contoso\\new");
            Assert.Equal(new object[] { personal.Id, "&lt;b&gt;hi&lt;/b&gt;" }, new object[] { found.Id, found.AgreementMessage });

            // A new storage row starts with an empty folder URL. A stored URL of 129 characters
            // (the slash plus 128) also reads back as empty, and the list still holds a single
            // row.
            StorageSettingItem storage = new StorageSettingManager(web).GetStorageSetting("web-1");
            Assert.Equal("", storage.FolderURL);
            LocalFarm.Run("item AdobeSignStorageSetting " + storage.Id + " FolderURL=/" + new string('f', 128) + " FolderTitle=Long");
            Assert.Equal("", new StorageSettingManager(web).GetStorageSetting("web-1").FolderURL);
            Assert.Equal(1, web.Lists["AdobeSignStorageSetting"].Items.Count);

            // For an unknown user and list, the document URL is an empty string rather than null.
            Assert.Equal("", new RememberSelectionManager(web).GetRememberSelection("contoso\\new", "list-1").DocumentRelativeURL);
        }

        [Fact]
        public void AgreementManagerFindsRowsAndTheOnesTheJobRefreshes()
        {
            SPWeb web = LocalFarm.NewSite();
            AgreementManager manager = new AgreementManager(web);
            // An unknown external id returns null rather than throwing.
            Assert.Null(manager.GetAgreement("missing"));
            foreach (string row in new[] { "ExternalId=a AgreementSent=true IsStatusFinal=false", "ExternalId=b AgreementSent=false",
                "ExternalId=c AgreementSent=true IsStatusFinal=true Participants=x@y.org", "ExternalId=d AgreementSent=true IsStatusFinal=true" })
                LocalFarm.Run("item AdobeSignAgreement " + row);
            // The refresh set is sent rows that are not final (a) plus final rows still without
            // participants (d). The unsent row b and the final row c that has participants stay
            // out, and the result follows insertion order.
            Assert.Equal(new[] { "a", "d" }, manager.GetAllAgreementsWhoseStatusIsNotFinal().Select(a => a.ExternalId));
            Assert.Equal("x@y.org", manager.GetAgreement("c").Participants);
        }

        [Fact]
        public void UserInfoIsFoundByThePersonField()
        {
            SPWeb web = LocalFarm.NewSite();
            LocalFarm.Run("item AdobeSignUserInfo SharePointUser=contoso\\bob UserEmail=b&b@example.org UserFirstName=Bob UserLastName=Jones");
            // The row is found by the user id in its person field; the stored email comes back
            // HTML-encoded, and a site user with no row gives null.
            UserInfoItem info = new UserInfoManager(web).GetUserInfo(web.SiteUsers["contoso\\bob"].ID);
            Assert.Equal("b&amp;b@example.org", info.UserEmail);
            Assert.Null(new UserInfoManager(web).GetUserInfo(web.SiteUsers["contoso\\alice"].ID));
        }

        [Fact]
        public void MergeMappingPairsAgreementFieldsWithColumnValues()
        {
            SPWeb web = LocalFarm.NewSite();
            string vendors = web.Lists["Vendors"].ID.ToString();
            LocalFarm.Run("item Vendors Title=Fabrikam");
            // Item 1 is already in the fresh site, and the command adds item 2. Without any
            // mapping row the result is null.
            Assert.Null(ListUtils.GetMergeMappingDictionary(web, web, vendors, 1));
            LocalFarm.Run("item AdobeSignMergeMapping ListId=" + vendors + " \"ListColumnFields=Title, Amount\" AgreementFields=name,amt");
            // Columns and fields are comma-separated and paired by position, with the space after
            // the comma trimmed. Item 2 has no Amount value, so its amt pair is left out.
            Assert.Equal(new Dictionary<string, string> { { "name", "Northwind" }, { "amt", "1200" } }, ListUtils.GetMergeMappingDictionary(web, web, vendors, 1));
            Assert.Equal(new Dictionary<string, string> { { "name", "Fabrikam" } }, ListUtils.GetMergeMappingDictionary(web, web, vendors, 2));
            // Once the row lists one field against two columns, the counts no longer match and the
            // result is null again.
            LocalFarm.Run("item AdobeSignMergeMapping 1 AgreementFields=name");
            Assert.Null(ListUtils.GetMergeMappingDictionary(web, web, vendors, 1));
        }
    }
}
