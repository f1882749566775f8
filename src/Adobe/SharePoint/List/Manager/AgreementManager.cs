/*
 * Reads and writes rows of the agreement list named by AGREEMENT_LIST_NAME in the given web.
 * GetAgreement finds one row by ExternalId and returns null when none exists. SaveAgreement adds a
 * row, and UpdateAgreement writes one back. GetAllAgreementsWhoseStatusIsNotFinal gives the
 * scheduled job the sent rows it still has to refresh. Rows handed out are HTML-encoded in place
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adobe.SharePoint.List.Model;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using SharepointCommon;
using Adobe.Sign.Utils;
using Adobe.Sign.Logging;

namespace Adobe.SharePoint.List.Manager
{
    public class AgreementManager : ListManager
    {
        public AgreementManager(SPWeb site)
            : base(site, Constants.AGREEMENT_LIST_NAME)
        {
        }

        public AgreementItem GetAgreement(string externalId)
        {
            AgreementItem agreementItem = null;
            using (IQueryWeb webQuery = WebFactory.Open(site))
            {
                webQuery.Elevate();
                IQueryList<AgreementItem> query = webQuery.GetByName<AgreementItem>(listName);
                try
                {
                    // First throws InvalidOperationException when no row has this ExternalId; the
                    // error is logged and null is returned, and no row is created, unlike in the
                    // settings managers.
                    agreementItem = query.Items().First(i => i.ExternalId == externalId);
                    agreementItem = HtmlEncodeAgreementItem(agreementItem);
                }
                catch (InvalidOperationException e)
                {
                    AdobeSignDiagnosticsService.LogError(String.Format("Agreement with external id {0} does not exist", externalId));
                }
            }
            return agreementItem;
        }

        public void SaveAgreement(AgreementItem agreementItem)
        {
            using (var webQuery = WebFactory.Open(site))
            {
                webQuery.Unsafe();
                webQuery.Elevate();
                IQueryList<AgreementItem> query = webQuery.GetByName<AgreementItem>(listName);
                // Adds the item as a new row; nothing here looks for an existing row with the same
                // ExternalId, so callers decide whether to add or update.
                query.Add(agreementItem);
            }

        }

        public void UpdateAgreement(AgreementItem agreementItem)
        {
            using (var webQuery = WebFactory.Open(site))
            {
                webQuery.Unsafe();
                webQuery.Elevate();
                IQueryList<AgreementItem> query = webQuery.GetByName<AgreementItem>(listName);
                query.Update(agreementItem, true);
            }
        }

        public List<AgreementItem> GetAllAgreementsWhoseStatusIsNotFinal()
        {
            List<AgreementItem> agreementItemList = new List<AgreementItem>();
            using (IQueryWeb webQuery = WebFactory.Open(site))
            {
                IQueryList<AgreementItem> query = webQuery.GetByName<AgreementItem>(listName);
                try
                {
                    // A row is returned only when AgreementSent is true and either IsStatusFinal
                    // is false or Participants is null or empty. Example: a sent row that is final
                    // but has Participants set to "" is still returned, while an unsent row never
                    // is.
                    foreach (AgreementItem agreementItem in query.Items().Where(i => (i.IsStatusFinal == false || i.Participants == null || i.Participants == "") && i.AgreementSent == true))
                    {
                        agreementItemList.Add(HtmlEncodeAgreementItem(agreementItem));
                    }
                }
                catch (Exception e)
                {
                    // Any failure while reading is logged and swallowed. Rows added before the
                    // failure stay in the list, so the caller may get a partial or empty list, but
                    // never null.
                    AdobeSignDiagnosticsService.LogError(String.Format("Exception thrown : {0}", e.Message));
                }
            }
            return agreementItemList;
        }

        /// <summary>
        /// Encodes every text field in place and returns the same instance; the three booleans are
        /// untouched. A GUID in SiteId comes through unchanged, so the timer job can still parse
        /// it.
        /// </summary>
        public AgreementItem HtmlEncodeAgreementItem(AgreementItem agreementItem)
        {
            agreementItem.AgreementFolder = SPHttpUtility.HtmlEncode(agreementItem.AgreementFolder);
            agreementItem.AgreementId = SPHttpUtility.HtmlEncode(agreementItem.AgreementId);
            agreementItem.AgreementName = SPHttpUtility.HtmlEncode(agreementItem.AgreementName);
            agreementItem.ExternalId = SPHttpUtility.HtmlEncode(agreementItem.ExternalId);
            agreementItem.ListId = SPHttpUtility.HtmlEncode(agreementItem.ListId);
            agreementItem.ListItemGuid = SPHttpUtility.HtmlEncode(agreementItem.ListItemGuid);
            agreementItem.ListItemId = SPHttpUtility.HtmlEncode(agreementItem.ListItemId);
            agreementItem.DisplayDate = SPHttpUtility.HtmlEncode(agreementItem.DisplayDate);
            agreementItem.Sender = SPHttpUtility.HtmlEncode(agreementItem.Sender);
            agreementItem.Status = SPHttpUtility.HtmlEncode(agreementItem.Status);
            agreementItem.SiteId = SPHttpUtility.HtmlEncode(agreementItem.SiteId);
            agreementItem.SignedPDFUrl = SPHttpUtility.HtmlEncode(agreementItem.SignedPDFUrl);
            agreementItem.Participants = SPHttpUtility.HtmlEncode(agreementItem.Participants);
            return agreementItem;
        }


    }
}
