/*
 * Refreshes one signing-list item from the e-signature service and saves it back to the list. For
 * a non-final status it first fills in a missing agreement id by looking the request up by
 * external id. It then reads the agreement, takes the status from the sender's own participant set
 * and rebuilds the Participants text. On reaching a final status it also stores the signed PDF and
 * maps the returned data. An item that is already final but has no Participants value only gets
 * that list filled in. Every helper changes the AgreementItem passed in, and AgreementManager then
 * saves it.
 */
using Adobe.Sign.Api;
using Adobe.Sign.Api.Configuration;
using Adobe.Sign.Api.Model.Agreements;
using Adobe.Sign.Logging;
using Adobe.SharePoint.List.Manager;
using Adobe.SharePoint.List.Model;
using Microsoft.SharePoint;
using System;
using System.Linq;
using System.Text;

namespace Adobe.Sign.Utils
{
    class AgreementUtils
    {

        /// <summary>
        /// rootWeb supplies the list manager and the service settings for the sender, and web is
        /// only passed on for storing the signed file and the data mapping.
        /// isUpdateAgreementAfterDelay changes only the log text. Exceptions are logged and not
        /// rethrown, so the list item is not saved when a step before the save throws.
        /// </summary>
        public static void UpdateAgreement(SPWeb rootWeb, SPWeb web, AgreementItem agreementItem,bool isUpdateAgreementAfterDelay = false)
        {
            if (agreementItem == null)
            {
                return;
            }
            try
            {
                if (isUpdateAgreementAfterDelay)
                {
                    AdobeSignDiagnosticsService.LogMessage("Adobe Sign: Updating Agreement after status refresh delay Enter");
                }
                else
                {
                    AdobeSignDiagnosticsService.LogMessage("Adobe Sign: Updating Agreement Enter");
                }

                AgreementManager agreementManager = new AgreementManager(rootWeb);               
                AdobeSignDiagnosticsService.LogMessage(string.Format("Update agreement for user {0} and externalId {1}", agreementItem.Sender, agreementItem.ExternalId));

                // Items whose status is not final are polled in full; final ones are only
                // revisited to fill in a missing Participants value.
                if (!AppUtils.IsStatusFinal(agreementItem.Status))
                {
                    AgreementsApi agreementsApi = new AgreementsApi();
                    AdobeSignApiConfig config = AppUtils.BuildAdobeSignConfig(rootWeb, agreementItem.Sender);

                    // Without an agreement id the request is known only by its external id, and
                    // the lookup may set AgreementId. If it does not, updateUsingAgreementId does
                    // nothing and only the external-id changes are saved.
                    if (String.IsNullOrEmpty(agreementItem.AgreementId))
                    {
                        updateUsingExternalId(agreementItem, agreementsApi, config);
                    }

                    updateUsingAgreementId(agreementItem, agreementsApi, config, rootWeb, web);
                    // Saved even when nothing changed, for example when the sender was not found
                    // among the participants.
                    agreementManager.UpdateAgreement(agreementItem);
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Successfully updated the agreement status of agreement {0}", agreementItem.AgreementName));
                }
                else if (String.IsNullOrEmpty(agreementItem.Participants) && !string.IsNullOrEmpty(agreementItem.AgreementId))
                {
                    AgreementsApi agreementsApi = new AgreementsApi();
                    AdobeSignApiConfig config = AppUtils.BuildAdobeSignConfig(rootWeb, agreementItem.Sender);

                    AgreementInfoResponse agreementInfoResponse = agreementsApi.GetAgreementInfo(config, agreementItem.AgreementId);
                    if (agreementInfoResponse != null && agreementInfoResponse.ParticipantsList != null)
                    {
                        ParticipantSetInfo senderParticipant = null;
                        try
                        {
                            // A set with an empty ParticipantInfoList or a null email throws. The
                            // error is caught, so the participants are still filled in, with a
                            // null sender and so without the sender appended.
                            senderParticipant = agreementInfoResponse.ParticipantsList.Find(i => i.ParticipantInfoList.First().email.ToLower() == agreementItem.Sender.ToLower());
                        }
                        catch (Exception ex)
                        {
                            AdobeSignDiagnosticsService.LogError(string.Format("Error finding Sender {0} in ParticipantsList for agreement id {1}. {2}", agreementItem.Sender, agreementItem.AgreementId, ex.Message));
                        }
                        updateFinalAgreementParticipants(agreementInfoResponse, agreementItem, senderParticipant);

                        agreementManager.UpdateAgreement(agreementItem);
                        AdobeSignDiagnosticsService.LogMessage(string.Format("Successfully updated the agreement status of agreement {0}", agreementItem.AgreementName));
                    }
                }
            }
            catch (Sign.Api.Utils.ApiException apiException)
            {
                ExceptionUtility.handleException(apiException);
            }
            catch (ApplicationException applicationException)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Adobe Sign: {0}", ExceptionUtility.handleException(applicationException)));
            }
            catch (Exception ex)
            {
                ExceptionUtility.handleException(ex);
            }
            finally
            {
               
                if (isUpdateAgreementAfterDelay)
                {
                    AdobeSignDiagnosticsService.LogMessage("Adobe Sign: Updating Agreement after status refresh delay exit");
                }
                else
                {
                    AdobeSignDiagnosticsService.LogMessage("Adobe Sign: Updating Agreement Exit");
                }
            }
        }

        /// <summary>
        /// Resolves the agreement id from the external id, using only the first agreement returned
        /// and only while the item is DRAFT or DRAFT_SENT. When the service returns nothing and the
        /// item was never marked sent, it is marked sent with status DRAFT_SENT.
        /// </summary>
        private static void updateUsingExternalId(AgreementItem agreementItem, AgreementsApi agreementsApi, AdobeSignApiConfig config)
        {
            UserAgreementsResponse userAgreementsResponse = agreementsApi.GetAgreements(config, agreementItem.ExternalId);

            if (userAgreementsResponse != null && userAgreementsResponse.UserAgreementList != null && userAgreementsResponse.UserAgreementList.Count > 0)
            {
                // An empty list is handled like a missing one below, so First() always finds an
                // agreement here.
                UserAgreement userAgreement = userAgreementsResponse.UserAgreementList.First();
                if (agreementItem.Status.Equals(UserAgreementStatusType.DRAFT_SENT.ToString()) || agreementItem.Status.Equals(UserAgreementStatusType.DRAFT.ToString()))
                {
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Updating the agreement list with agreement id {0}", userAgreement.AgreementId));
                    agreementItem.AgreementId = userAgreement.AgreementId;
                    // Day first, so the fifth of March becomes 05-03 followed by the four-digit
                    // year.
                    agreementItem.DisplayDate = userAgreement.displayDate.ToString("dd-MM-yyyy");
                    agreementItem.AgreementName = userAgreement.name;
                    agreementItem.AgreementSent = true;
                }                
            }
            else if(!agreementItem.AgreementSent)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Setting the status to DRAFT_SENT as the agreement response is null for external id : {0}", agreementItem.ExternalId));
                agreementItem.AgreementSent = true;
                agreementItem.Status = UserAgreementStatusType.DRAFT_SENT.ToString();
            }
        }

        /// <summary>
        /// The status recorded is the sender's own participant status, not an agreement-wide one.
        /// Nothing is changed when the sender is missing from the participant sets or when
        /// searching for the sender throws.
        /// </summary>
        private static void updateUsingAgreementId(AgreementItem agreementItem, AgreementsApi agreementsApi, AdobeSignApiConfig config, SPWeb rootWeb, SPWeb web)
        {
            if (!string.IsNullOrEmpty(agreementItem.AgreementId))
            {
                AgreementInfoResponse agreementInfoResponse = agreementsApi.GetAgreementInfo(config, agreementItem.AgreementId);

                if (agreementInfoResponse != null && agreementInfoResponse.ParticipantsList != null)
                {
                    ParticipantSetInfo senderParticipant = null;
                    try
                    {
                      senderParticipant = agreementInfoResponse.ParticipantsList.Find(i => i.ParticipantInfoList.First().email.ToLower() == agreementItem.Sender.ToLower());
                    }
                    catch (Exception ex)
                    {
                        AdobeSignDiagnosticsService.LogError(string.Format("Error finding Sender {0} in ParticipantsList for agreement id {1}. {2}", agreementItem.Sender, agreementItem.AgreementId, ex.Message));
                        return;
                    }

                    if (senderParticipant == null)
                    {
                        return;  //In cases where the sender is not the participant the updation is to be skipped
                    }
                    UserAgreementStatusType currentAgreementStatus = senderParticipant.status;
                    
                    AdobeSignDiagnosticsService.LogMessage(string.Format("Checking for any change in the status for the agreementId : {0}", agreementItem.AgreementId));
                    // Final-state work runs only on the refresh where the status changes. Later
                    // calls with a final status take UpdateAgreement's backfill branch, so the
                    // signed PDF is uploaded once.
                    if (!agreementItem.Status.Equals(currentAgreementStatus.ToString()))
                    {
                        AdobeSignDiagnosticsService.LogMessage(string.Format("Updating the status of the agreement"));
                        agreementItem.Status = currentAgreementStatus.ToString();

                        AdobeSignDiagnosticsService.LogMessage(string.Format("Updating NextParticipants Set Information"));
                        if (AppUtils.IsStatusFinal(agreementItem.Status))
                        {
                            updateFinalAgreementParticipants(agreementInfoResponse, agreementItem, senderParticipant);

                            // Only some final statuses lead to a download. The others still get
                            // IsStatusFinal and their participants, but no file.
                            if (AppUtils.IsAgreementDownloadApplicable(agreementItem.Status))
                            {
                                AdobeSignDiagnosticsService.LogMessage(string.Format("Generating signed folder for the agreements."));
                                // The signed file is stored before the data mapping, and both use
                                // the same service settings as the status read.
                                FileUploaderUtil.UploadSignedPDF(rootWeb, web, config, agreementItem);
                                ListUtils.UpdateDataMapping(rootWeb, web, agreementItem.ListId, agreementItem.ListItemId, config, agreementItem.AgreementId);
                            }

                            agreementItem.IsStatusFinal = true;
                        }
                        else
                        {
                            updateNonFinalAgreementParticipants(agreementInfoResponse, agreementItem);
                        }
                    }
                    else
                    {
                        // With the status unchanged, the next-signer list is still rebuilt because
                        // the next signers can change while the sender's status stays the same.
                        updateNonFinalAgreementParticipants(agreementInfoResponse, agreementItem);
                    }
                }
                else
                {
                    AdobeSignDiagnosticsService.LogError(string.Format("Invalid agreement id : {0}", agreementItem.AgreementId));
                }
            }
        }

        /// <summary>
        /// Joins with semicolons the first email of every participant set except the sender's, and
        /// appends the sender when the sender holds more than one role. An empty result leaves
        /// Participants unchanged. Errors while reading the sets are logged, and whatever was built
        /// so far is kept.
        /// </summary>
        private static void updateFinalAgreementParticipants(AgreementInfoResponse agreementInfoResponse, AgreementItem agreementItem, ParticipantSetInfo senderParticipant)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                // For sets headed by a, the sender and b, this keeps a and b, giving "a;b".
                var filteredParticipantSet = agreementInfoResponse.ParticipantsList.FindAll(i => i.ParticipantInfoList.First().email.ToLower() != agreementItem.Sender.ToLower());

                if (filteredParticipantSet != null)
                {
                    for (int i = 0; i < filteredParticipantSet.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(filteredParticipantSet[i].ParticipantInfoList[0].email))
                        {
                            if (i == filteredParticipantSet.Count() - 1)
                            {
                                sb.AppendFormat("{0}", filteredParticipantSet[i].ParticipantInfoList[0].email);
                            }
                            else
                            {
                                sb.AppendFormat("{0};", filteredParticipantSet[i].ParticipantInfoList[0].email);
                            }
                        }
                    }
                }
                else
                {
                    AdobeSignDiagnosticsService.LogError(string.Format("Error in processing ParticipantsList with agreement id : {0}", agreementItem.AgreementId));
                }
            }
            catch (Exception ex)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Error in processing ParticipantsList with agreement id : {0} {1}", agreementItem.AgreementId, ex.Message));
            }
            // A sender set with two roles turns "a;b" into "a;b;" followed by the sender's
            // address.
            if (senderParticipant != null && senderParticipant.roles.Count > 1)
            {
                sb.AppendFormat(";{0}", agreementItem.Sender);
            }
            if (!string.IsNullOrEmpty(sb.ToString()))
            {
                agreementItem.Participants = sb.ToString();
            }
        }

        /// <summary>
        /// Builds Participants from the next signers the service reports, taking the first email of
        /// each set and joining them with semicolons. The sender is not filtered out here. A null
        /// NextParticipantsList is logged, and an empty result keeps the earlier Participants
        /// value.
        /// </summary>
        private static void updateNonFinalAgreementParticipants(AgreementInfoResponse agreementInfoResponse, AgreementItem agreementItem)
        {
            StringBuilder sb = new StringBuilder();
            var nextParticipantSet = agreementInfoResponse.NextParticipantsList;
            try
            {                
                if (nextParticipantSet != null)
                {
                    for (int i = 0; i < nextParticipantSet.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(nextParticipantSet[i].NextParticipantInfoList[0].email))
                        {
                            if (i == nextParticipantSet.Count() - 1)
                            {
                                sb.AppendFormat("{0}", nextParticipantSet[i].NextParticipantInfoList[0].email);
                            }
                            else
                            {
                                sb.AppendFormat("{0};", nextParticipantSet[i].NextParticipantInfoList[0].email);
                            }
                        }
                    }
                }
                else
                {
                    AdobeSignDiagnosticsService.LogError(string.Format("NextParticipantsList is empty with agreement id : {0}",agreementItem.AgreementId));
                }
            }
            catch (Exception ex)
            {
                AdobeSignDiagnosticsService.LogError(string.Format("Error in processing NextParticipantsList with agreement id : {0} {1}", agreementItem.AgreementId, ex.Message));
            }
            if (!string.IsNullOrEmpty(sb.ToString()))
            {
                agreementItem.Participants = sb.ToString();
            }
        }
    }
}
