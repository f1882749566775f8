/*
 * Drives the application pages and the web part through TestSite, checks their status, redirect
 * target and body, then fetches the URL a page frames straight from the stub signing server so the
 * HTML rendered by SignServer's page handlers (title, message, document list) can be checked too.
 * Errors are found by searching a body for the localized, HTML-encoded text that Text builds for a
 * key. Rows a page writes are read back through Agreement and Items to check what the send and
 * setting pages stored.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Adobe.Sign.Utils;
using Xunit;

namespace SharepointOnpremSolution.Tests
{
    /// <summary>The application pages and the web part, requested through the host.</summary>
    public class PageTests
    {
        private static string Text(string key)
        {
            // Pages emit their messages HTML-encoded, so the localized string for the current UI
            // culture is encoded the same way before it is searched for; a message holding a quote
            // or ampersand would otherwise not match.
            return HttpUtility.HtmlEncode(AppUtils.GetLocalizedString(key, CultureInfo.CurrentUICulture.LCID));
        }

        private static string LibraryQuery(TestSite site, string items)
        {
            // For items "1,2" this gives listId=<library id>&itemIds=1,2&type=DOCUMENT_LIBRARY;
            // the item list is not encoded, so malformed values such as "1,,2" reach the page as
            // written.
            return "listId=" + site.Library + "&itemIds=" + items + "&type=DOCUMENT_LIBRARY";
        }

        [Fact]
        public void SendsLibraryDocumentsWithThePersonalSettingAndMergeFields()
        {
            using (TestSite site = new TestSite())
            {
                // This personal setting row supplies the agreement name and message that the
                // stub's send page later shows as the title "Send Q4" and the line "Message:
                // Please sign".
                site.Run("item AdobeSignPersonalSetting LoginName=contoso\\alice AgreementName=Q4 \"AgreementMessage=Please sign\" DocumentFromSharepointForList=true");
                Page several = site.Send(LibraryQuery(site, "1,2"));
                // A successful send answers 302 to SendPage.aspx with requestProcessed=True; the
                // externalId and url read from that query are checked below.
                Assert.Equal(302, several.Status);
                Assert.StartsWith("/sites/contracts/_layouts/15/AdobeSign/SendPage.aspx?requestProcessed=True&", several.Location);
                Dictionary<string, string> row = site.Agreement(1);
                // Assert.Equal compares the whole dictionary, so the row must have exactly these
                // columns: a draft not yet sent, tied to the library, with the item ids in request
                // order and one ListItemGuid entry per id.
                Assert.Equal(new Dictionary<string, string> {
                    { "ExternalId", several.Query("externalId") }, { "Sender", "alice@example.org" }, { "Status", "DRAFT" }, { "ListId", site.Library },
                    { "AgreementSent", "False" }, { "AgreementFolder", "/sites/contracts/Shared Documents" }, { "ListItemId", "1,2" },
                    { "ListItemGuid", "-1-,-2-" }, { "IsSourceCustomList", "False" }, { "IsStatusFinal", "False" }, { "SiteId", site.WebId } }, row);
                // The stub renders its send page only while the agreement is still a draft, and
                // lists the documents in stored order, here contract.txt before nda.txt.
                string sendPage = new System.Net.WebClient().DownloadString(several.Query("url"));
                Assert.Contains("<h1>Send Q4</h1>", sendPage);
                Assert.Contains("Message: Please sign", sendPage);
                Assert.Contains("<li>contract.txt</li><li>nda.txt</li>", sendPage);
                Assert.Contains("src=\"" + several.Query("url") + "\"", site.Get(several.Location, TestSite.Alice).Body);

                site.Run("item \"Shared Documents\" 1 Title=Supply");
                site.Run("item AdobeSignMergeMapping ListId=" + site.Library + " ListColumnFields=Title AgreementFields=title");
                Page one = site.Send(LibraryQuery(site, "1"));
                // The agreement id is the last path segment of the frame URL, as in the stub route
                // public/send/{id}; the form data must carry the mapped field name on one line and
                // item 1's Title on the next.
                string agreementId = one.Query("url").Substring(one.Query("url").LastIndexOf('/') + 1);
                Assert.Equal("title\r\nSupply\r\n", TestSite.Api(site.Sign, "agreements/" + agreementId + "/formData"));
                Assert.Equal("1", site.Agreement(2)["ListItemId"]);
            }
        }

        [Fact]
        public void SendErrorsAreShownAsTheirText()
        {
            using (TestSite site = new TestSite())
            {
                // This login joins the user group, yet sending as it must fail with
                // INVALID_USER_EMAIL below.
                site.Run("user contoso\\dan - member Dan Brown");
                site.Run("group \"" + Constants.USER_GROUP + "\" contoso\\dan");
                // The upload sits in a folder whose name is 100 characters long; sending item 3
                // must fail with FOLDER_URL_LENGTH_LIMIT_EXCEEDED.
                site.Run("upload contract.txt \"Shared Documents/" + new string('f', 100) + "\"");
                Assert.Contains(Text("FOLDER_URL_LENGTH_LIMIT_EXCEEDED"), site.Send(LibraryQuery(site, "3")).Body);
                // A missing listId, an empty entry in the item list and a listId that is not a
                // GUID each give INVALID_LIST_OR_ITEM_ID.
                Assert.Contains(Text("INVALID_LIST_OR_ITEM_ID"), site.Send("itemIds=1&type=DOCUMENT_LIBRARY").Body);
                Assert.Contains(Text("INVALID_LIST_OR_ITEM_ID"), site.Send(LibraryQuery(site, "1,,2")).Body);
                Assert.Contains(Text("INVALID_LIST_OR_ITEM_ID"), site.Send("listId=not-a-guid&itemIds=1&type=DOCUMENT_LIBRARY").Body);
                Assert.Contains(Text("INSUFFICIENT_PERMISSION"), site.Send(LibraryQuery(site, "1"), TestSite.Bob).Body);
                Assert.Contains(Text("INVALID_USER_EMAIL"), site.Send(LibraryQuery(site, "1"), "contoso\\dan").Body);
                site.Run("item AdobeSignMergeMapping ListId=" + site.Library + " ListColumnFields=Title AgreementFields=title");
                // With a merge mapping, two documents cannot go out together: the page answers 200
                // with UNSUPPORTED_MUTIPLE_DOCUMENT_SEND instead of redirecting, and after all
                // these sends the agreement list is still empty.
                Page several = site.Send(LibraryQuery(site, "1,2"));
                Assert.Equal(200, several.Status);
                Assert.Contains(Text("UNSUPPORTED_MUTIPLE_DOCUMENT_SEND"), several.Body);
                Assert.Empty(site.Items("AdobeSignAgreement"));
            }
            using (TestSite site = new TestSite("wrong-key"))
            {
                Assert.Contains(Text("INVALID_INTEGRATION_KEY"), site.Send(LibraryQuery(site, "1")).Body);
            }
        }

        [Fact]
        public void SendsTheRememberedDocumentForACustomListItem()
        {
            using (TestSite site = new TestSite())
            {
                string vendors = "listId=" + site.Id("Vendors") + "&itemIds=1&type=LIST";
                // Without a remembered document for the list item, the send page answers 200 with
                // no frame and stores no agreement.
                Page choice = site.Send(vendors);
                Assert.Equal(200, choice.Status);
                Assert.DoesNotContain("src=", choice.Body);
                Assert.Empty(site.Items("AdobeSignAgreement"));

                site.Run("item AdobeSignRememberSelection 1 \"DocumentRelativeURL=/sites/contracts/Shared Documents/nda.txt\"");
                // Once a remembered selection points at nda.txt and documentSelected=true is
                // passed, the send redirects and the framed page lists nda.txt.
                Page sent = site.Send(vendors + "&documentSelected=true");
                Assert.Equal(302, sent.Status);
                Assert.Contains("<li>nda.txt</li>", new System.Net.WebClient().DownloadString(sent.Query("url")));
                // Custom-list agreements set IsSourceCustomList and, unlike library sends, have no
                // AgreementFolder column; the remembered selection row is gone after the send.
                Assert.Equal("True", site.Agreement()["IsSourceCustomList"]);
                Assert.False(site.Agreement().ContainsKey("AgreementFolder"));
                Assert.Empty(site.Items("AdobeSignRememberSelection"));

                site.Run("item Vendors Title=Fabrikam");
                Assert.Contains(Text("UNSUPPORTED_MUTIPLE_LIST_ITEMS"), site.Send(vendors.Replace("itemIds=1", "itemIds=1,2") + "&documentSelected=true").Body);
            }
        }

        [Fact]
        public void LibraryAndManagePagesFrameTheServicePages()
        {
            using (TestSite site = new TestSite())
            {
                // Items are requested as 2,1, and the expected title nda.txt and list order
                // nda.txt then contract.txt show that the stub's authoring page follows the
                // requested order, not item id order.
                Page library = site.Layouts("LibraryPage.aspx", LibraryQuery(site, "2,1"), TestSite.Alice);
                string authoring = new System.Net.WebClient().DownloadString(library.Query("url"));
                Assert.Contains("<h1>Template nda.txt</h1>", authoring);
                Assert.Contains("<li>nda.txt</li><li>contract.txt</li>", authoring);
                Assert.Contains("src=\"" + library.Query("url") + "\"", site.Get(library.Location, TestSite.Alice).Body);

                Page manage = site.Layouts("ManagePage.aspx", null, TestSite.Alice);
                // The manage page frames the stub's public/agreements list for the user's email,
                // with @ encoded as %40 in the query.
                Assert.Equal(site.Sign.BaseUrl + "public/agreements?user=alice%40example.org", manage.Query("url"));
                Assert.Contains("src=\"" + site.Sign.BaseUrl + "public/agreements?user=alice%40example.org\"", site.Get(manage.Location, TestSite.Alice).Body);

                // A frame URL outside the service's domain is refused on every page.
                string elsewhere = "requestProcessed=True&externalId=x&url=" + HttpUtility.UrlEncode("https://sign.example.net/send");
                foreach (string page in new[] { "SendPage.aspx", "LibraryPage.aspx", "ManagePage.aspx" })
                    Assert.Contains(Text("SESSION_EXPIRED"), site.Layouts(page, elsewhere, TestSite.Alice).Body);
            }
        }

        [Fact]
        public void SettingAndStatusPagesShowWhatTheRoleAllows()
        {
            using (TestSite site = new TestSite())
            {
                // An ordinary user's setting page shows the personal checkbox checked and no
                // integration key field, and opening it stores a personal setting row for that
                // login.
                string user = site.Layouts("SettingPage.aspx", null, TestSite.Alice).Body;
                Assert.Contains("id=\"documentFromSharepointForList\" checked=\"checked\"", user);
                Assert.DoesNotContain("integrationKey", user);
                Assert.Equal("contoso\\alice", site.Items("AdobeSignPersonalSetting")[1]["LoginName"]);

                // An admin sees the integration key filled in and an empty storage folder input
                // limited to 128 characters, and the storage setting row gets the site id.
                string admin = site.Layouts("SettingPage.aspx", null, TestSite.Admin).Body;
                Assert.Contains("id=\"integrationKey\" value=\"test-key\"", admin);
                Assert.Contains("id=\"agreementStorageFolder\" value=\"\" data-url=\"\" maxlength=\"128\"", admin);
                Assert.Equal(site.WebId, site.Items("AdobeSignStorageSetting")[1]["SiteId"]);

                Assert.Contains("<h1>" + Text("LABEL_AGREEMENT_STATUS") + "</h1>", site.Layouts("StatusPage.aspx", null, TestSite.Alice).Body);
                Assert.Contains(Text("INSUFFICIENT_PERMISSION"), site.Layouts("StatusPage.aspx", null, TestSite.Bob).Body);
            }
        }

        [Fact]
        public void TheWebPartFramesTheAgreementListOrShowsTheError()
        {
            using (TestSite site = new TestSite())
            {
                site.Run("user contoso\\dan - member Dan Brown");
                site.Run("group \"" + Constants.USER_GROUP + "\" contoso\\dan");
                string page = site.Get("/sites/contracts/SitePages/ManageAgreements.aspx", TestSite.Alice).Body;
                Assert.Contains("<h2 id=\"webPartTitle\">" + Text("MANAGE_WEB_PART_TITLE") + "</h2>", page);
                Assert.Contains("<p id=\"webPartDescription\">" + Text("MANAGE_WEB_PART_DESC") + "</p>", page);
                Assert.Contains("src=\"" + site.Sign.BaseUrl + "public/agreements?user=alice%40example.org\"", page);

                // For logins that fail, the web part puts the error text in errorDiv and renders
                // no iframe: INSUFFICIENT_PERMISSION for TestSite.Bob and INVALID_USER_EMAIL for
                // the login added above.
                string bob = site.Get("/sites/contracts/SitePages/ManageAgreements.aspx", TestSite.Bob).Body;
                Assert.Contains("errorDiv\">" + Text("INSUFFICIENT_PERMISSION") + "</div>", bob);
                Assert.DoesNotContain("<iframe", bob);
                string dan = site.Get("/sites/contracts/SitePages/ManageAgreements.aspx", "contoso\\dan").Body;
                Assert.Contains("errorDiv\">" + Text("INVALID_USER_EMAIL") + "</div>", dan);
                Assert.DoesNotContain("<iframe", dan);
            }
        }
    }
}
