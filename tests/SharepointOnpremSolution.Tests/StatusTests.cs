/*
 * Drives whole send-and-refresh runs through a TestSite. A page send yields an external id and a
 * send URL, the sender finishes with recipients, and participants sign on the server. Then either
 * the status route (Refresh) or the timer job (Run with "job") updates the agreement row.
 * Assertions read rows back through Agreement or Items and check status, participants, where the
 * signed PDF went and, for list items, the column values written back. Each test owns a TestSite
 * disposed at its end, and rows are addressed by id in creation order, so the order of sends
 * inside a test matters.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace SharepointOnpremSolution.Tests
{
    /// <summary>Agreement status refresh through the status service route and the timer job.</summary>
    public class StatusTests
    {
        /// <summary>
        /// Holds what a send leaves behind: the external id the row is keyed by, the server's
        /// agreement id, and the URL the sender finishes on.
        /// </summary>
        private class Sent
        {
            public string ExternalId, AgreementId, SendUrl;
        }

        /// <summary>Sends from the library, or from the list, and lets the sender finish with the recipients.</summary>
        private static Sent Send(TestSite site, string query, string recipients)
        {
            Page page = site.Send(query);
            Sent sent = new Sent { ExternalId = page.Query("externalId"), SendUrl = page.Query("url") };
            // The agreement id is the last path segment of the send URL.
            sent.AgreementId = sent.SendUrl.Substring(sent.SendUrl.LastIndexOf('/') + 1);
            // With null recipients the send is left unfinished, and its row stays a draft.
            if (recipients != null) site.Finish(sent.SendUrl, recipients);
            return sent;
        }

        private static string Library(TestSite site, string items)
        {
            // items is a comma-separated id list such as "1" for the site's document library.
            return "listId=" + site.Library + "&itemIds=" + items + "&type=DOCUMENT_LIBRARY";
        }

        [Fact]
        public void TheStatusRouteRefreshesTheRowAndAgainLater()
        {
            using (TestSite site = new TestSite())
            {
                Sent sent = Send(site, Library(site, "1"), null);
                // Before the sender finishes, the refresh answers with no agreement id, yet it
                // marks the row as sent with DRAFT_SENT.
                Assert.Contains("\"AgreementId\":null,", site.Refresh(sent.ExternalId));
                Assert.Equal(new[] { "DRAFT_SENT", "True" }, new[] { site.Agreement()["Status"], site.Agreement()["AgreementSent"] });

                site.Finish(sent.SendUrl, "admin@example.org, alice@example.org");
                // After finishing with two recipients, the refresh stores the agreement id,
                // today's UTC date in dd-MM-yyyy form and OUT_FOR_SIGNATURE. Only the first
                // recipient is listed as participant, since it is their turn.
                string answer = site.Refresh(sent.ExternalId);
                Dictionary<string, string> row = site.Agreement();
                Assert.Equal(sent.AgreementId, row["AgreementId"]);
                Assert.Equal(DateTime.UtcNow.ToString("dd-MM-yyyy"), row["DisplayDate"]);
                Assert.Equal("OUT_FOR_SIGNATURE", row["Status"]);
                Assert.Equal("admin@example.org", row["Participants"]);
                // The JSON answer wraps the row fields, in name order, inside
                // UpdateAgreementStatusUsingExternalIdResult.
                Assert.StartsWith("{\"UpdateAgreementStatusUsingExternalIdResult\":{\"AgreementFolder\":\"\\/sites\\/contracts\\/Shared Documents\",\"AgreementId\":\"" + sent.AgreementId + "\",\"AgreementName\":\"\",\"AgreementSent\":true,", answer);
                Assert.Contains("\"Participants\":\"admin@example.org\",\"Sender\":\"alice@example.org\",\"SiteId\":\"" + site.WebId + "\",\"Status\":\"OUT_FOR_SIGNATURE\"}}", answer);
                // An unknown external id answers with null inside the same wrapper.
                Assert.Contains("{\"UpdateAgreementStatusUsingExternalIdResult\":null}", site.Refresh("unknown"));

                site.SignAs(sent.AgreementId, "admin@example.org");
                // No refresh is called here, yet after 20 seconds the row shows the second
                // recipient, so the earlier refresh runs again on its own.
                Thread.Sleep(20000);
                Assert.Equal(new[] { "WAITING_FOR_MY_SIGNATURE", "alice@example.org" }, new[] { site.Agreement()["Status"], site.Agreement()["Participants"] });

                // The later refresh outlives the request's webs and still stores the signed PDF.
                site.Refresh(sent.ExternalId);
                // The same delayed refresh picks up the final signature, marks the row SIGNED and
                // stores the PDF under the library's Signed Agreements folder.
                site.SignAs(sent.AgreementId, "alice@example.org");
                Thread.Sleep(20000);
                Assert.Equal("SIGNED", site.Agreement()["Status"]);
                Assert.StartsWith("http://localhost/sites/contracts/Shared Documents/Signed Agreements/", site.Agreement()["SignedPDFUrl"]);
            }
        }

        [Fact]
        public void TheJobRefreshesSentUnfinishedRowsOfEverySiteOncePerInterval()
        {
            using (TestSite site = new TestSite())
            {
                // Setup gives one finished agreement, one draft, a sent row with an empty site id,
                // and a second site with its own account settings and a row reusing the first
                // agreement id; then one recipient signs.
                Sent sent = Send(site, Library(site, "1"), "carol@example.org, admin@example.org");
                site.Refresh(sent.ExternalId);
                Sent draft = Send(site, Library(site, "2"), null);
                site.Run("item AdobeSignAgreement ExternalId=broken Sender=alice@example.org Status=OUT_FOR_SIGNATURE AgreementSent=true SiteId=");
                site.Run("site /sites/other");
                site.Run("user contoso\\alice alice@example.org member Alice Smith");
                site.Run("activate");
                site.Run("item AdobeSignAccountSetting IntegrationKey=test-key BaseApiAccessPoint=" + site.Sign.BaseUrl);
                string otherWeb = System.Text.RegularExpressions.Regex.Match(site.Run("show"), "web id (\\S+)").Groups[1].Value;
                site.Run("item AdobeSignAgreement ExternalId=other AgreementId=" + sent.AgreementId + " Sender=alice@example.org Status=OUT_FOR_SIGNATURE AgreementSent=true SiteId=" + otherWeb);
                site.SignAs(sent.AgreementId, "carol@example.org");

                // A single job run covers both sites: after "site /sites/other" the reads go to
                // the second site, and "use" switches back to the first.
                site.Run("job");
                Assert.Equal("admin@example.org", site.Agreement(1)["Participants"]);
                site.Run("use /sites/contracts");
                Assert.Equal("admin@example.org", site.Agreement(1)["Participants"]);
                // Row 2 was never finished, so the job leaves it DRAFT.
                Assert.Equal("DRAFT", site.Agreement(2)["Status"]);

                // A second run right after the next signature leaves the status unchanged, since a
                // row is refreshed only once per interval.
                site.SignAs(sent.AgreementId, "admin@example.org");
                site.Run("job");
                Assert.Equal("OUT_FOR_SIGNATURE", site.Agreement(1)["Status"]);
            }
        }

        [Fact]
        public void ASignedAgreementIsStoredWithItsAuditTrail()
        {
            using (TestSite site = new TestSite())
            {
                // With audit-trail download on, the refresh after both signatures marks the row
                // SIGNED and final and joins participants with ";".
                site.Run("item AdobeSignAccountSetting 1 DownloadAuditTrail=true");
                Sent sent = Send(site, Library(site, "1"), "carol@example.org, alice@example.org");
                site.SignAs(sent.AgreementId, "carol@example.org");
                site.SignAs(sent.AgreementId, "alice@example.org");
                site.Refresh(sent.ExternalId);
                Dictionary<string, string> row = site.Agreement();
                Assert.Equal(new[] { "SIGNED", "True", "carol@example.org;alice@example.org" }, new[] { row["Status"], row["IsStatusFinal"], row["Participants"] });
                Assert.StartsWith("http://localhost/sites/contracts/Shared Documents/Signed Agreements/", row["SignedPDFUrl"]);
                // Both the signed PDF and an "-AuditTrail" file are expected in the library's
                // Signed Agreements folder.
                string files = site.Run("list \"Shared Documents\"");
                Assert.Contains("file=" + row["SignedPDFUrl"].Substring("http://localhost/sites/contracts/".Length), files);
                Assert.Matches("file=Shared Documents/Signed Agreements/\\S+ \\d+-AuditTrail\\.pdf", files);

                // The upload creates the Archive folder first. The storage row then names it, and
                // the next signed file goes there instead of Signed Agreements.
                site.Run("upload nda.txt \"Shared Documents/Archive\"");
                site.Run("item AdobeSignStorageSetting 1 \"FolderURL=/sites/contracts/Shared Documents/Archive\" FolderTitle=Archive");
                Sent stored = Send(site, Library(site, "2"), "carol@example.org");
                site.SignAs(stored.AgreementId, "carol@example.org");
                site.Refresh(stored.ExternalId);
                Assert.Equal("carol@example.org", site.Agreement(2)["Participants"]);
                Assert.StartsWith("http://localhost/sites/contracts/Shared Documents/Archive/", site.Agreement(2)["SignedPDFUrl"]);
            }
        }

        [Fact]
        public void AListItemGetsTheSignedPdfAttachedAndTheSignedFormData()
        {
            using (TestSite site = new TestSite())
            {
                string vendors = site.Id("Vendors");
                // The remembered selection supplies the document for a list send, and the merge
                // mapping fills the company field from Title.
                site.Run("item AdobeSignRememberSelection LoginName=contoso\\alice CustomListId=" + vendors + " \"DocumentRelativeURL=/sites/contracts/Shared Documents/contract.txt\"");
                site.Run("item AdobeSignMergeMapping ListId=" + vendors + " ListColumnFields=Title AgreementFields=company");
                // The data mapping pairs two columns with two form fields by position; after
                // signing, the job writes the signer's company into Title and stores "Yes" in
                // Approved as True.
                site.Run("item AdobeSignDataMapping ListId=" + vendors + " \"ListColumnFields=Title, Approved\" \"AgreementFields=company, approved\"");
                Sent sent = Send(site, "listId=" + vendors + "&itemIds=1&type=LIST&documentSelected=true", "carol@example.org");
                site.Refresh(sent.ExternalId);
                site.SignAs(sent.AgreementId, "carol@example.org", "company", "Fabrikam", "approved", "Yes");
                site.Run("job");
                Dictionary<string, string> vendor = site.Items("Vendors")[1];
                Assert.Equal(new[] { "Fabrikam", "True" }, new[] { vendor["Title"], vendor["Approved"] });
                // The signed PDF is attached to item 1, and its attachment URL becomes the row's
                // SignedPDFUrl.
                Assert.Equal("http://localhost/sites/contracts/" + vendor["attachments"], site.Agreement()["SignedPDFUrl"]);
                Assert.StartsWith("Lists/Vendors/Attachments/1/", vendor["attachments"]);
            }
        }

        [Fact]
        public void NoSignedPdfUrlIsRecordedWhenTheFileCannotBeStored()
        {
            using (TestSite site = new TestSite())
            {
                string vendors = site.Id("Vendors");
                site.Run("item AdobeSignRememberSelection LoginName=contoso\\alice CustomListId=" + vendors + " \"DocumentRelativeURL=/sites/contracts/Shared Documents/contract.txt\"");
                Sent document = Send(site, Library(site, "1"), "carol@example.org");
                Sent item = Send(site, "listId=" + vendors + "&itemIds=1&type=LIST&documentSelected=true", "carol@example.org");
                site.SignAs(document.AgreementId, "carol@example.org");
                site.SignAs(item.AgreementId, "carol@example.org");
                // A quota of 1 is set just before the refreshes, so neither the library file nor
                // the list attachment can be stored.
                site.Run("quota 1");
                site.Refresh(document.ExternalId);
                site.Refresh(item.ExternalId);
                // Each row still records SIGNED, but no SignedPDFUrl is written for a file that
                // was not stored.
                foreach (Dictionary<string, string> row in site.Items("AdobeSignAgreement").Values)
                {
                    Assert.Equal("SIGNED", row["Status"]);
                    Assert.False(row.ContainsKey("SignedPDFUrl"));
                }
            }
        }

        [Fact]
        public void FinalRowsOnlyGetTheirParticipantsAndRecallsDownloadNothing()
        {
            using (TestSite site = new TestSite())
            {
                Sent signed = Send(site, Library(site, "1"), "carol@example.org");
                site.SignAs(signed.AgreementId, "carol@example.org");
                // Row 2 is already final and SIGNED but has no participants, so the job only fills
                // them in.
                site.Run("item AdobeSignAgreement ExternalId=final AgreementId=" + signed.AgreementId + " Sender=alice@example.org Status=SIGNED IsStatusFinal=true AgreementSent=true SiteId=" + site.WebId);
                Sent recalled = Send(site, Library(site, "2"), "carol@example.org");
                site.Refresh(recalled.ExternalId);
                // Row 3 is refreshed while out for signature and then recalled by the sender on
                // the server.
                TestSite.Post(site.Sign.BaseUrl + "public/recall/" + recalled.AgreementId, "email", "alice@example.org");

                site.Run("job");
                Assert.Equal(new[] { "SIGNED", "carol@example.org" }, new[] { site.Agreement(2)["Status"], site.Agreement(2)["Participants"] });
                Dictionary<string, string> row = site.Agreement(3);
                // The recall makes row 3 final with its participant, but nothing is downloaded for
                // it.
                Assert.Equal(new[] { "RECALLED", "True", "carol@example.org" }, new[] { row["Status"], row["IsStatusFinal"], row["Participants"] });
                Assert.False(row.ContainsKey("SignedPDFUrl"));
                // Neither row produces a stored file, so no Signed Agreements folder appears in
                // the library.
                Assert.DoesNotContain("Signed Agreements", site.Run("list \"Shared Documents\""));
            }
        }
    }
}
