/*
 * Returns a user's personal agreement defaults from the list named by PERSONAL_SETTING_LIST_NAME,
 * keyed by login name. A found row is HTML-encoded before it is returned. A missing row is created
 * with defaults, added to the list and returned without encoding, so callers always get an item.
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
using Adobe.SharePoint.Profile;

namespace Adobe.SharePoint.List.Manager
{
    public class PersonalSettingManager : ListManager
    {

        public PersonalSettingManager(SPWeb site)
            : base(site, Constants.PERSONAL_SETTING_LIST_NAME)
        {
        }

        public PersonalSettingItem GetPersonalSetting(string loginName)
        {
            PersonalSettingItem personalSetting = null;
            using (IQueryWeb webQuery = WebFactory.Open(site))
            {
                webQuery.Unsafe();
                IQueryList<PersonalSettingItem> query = webQuery.GetByName<PersonalSettingItem>(listName);
                try
                {
                    // First throws InvalidOperationException when no row has this login name,
                    // which selects the create path; duplicates resolve to the first row.
                    personalSetting = query.Items().First(i => i.LoginName == loginName);
                    personalSetting = HtmlEncodePersonalSettingItem(personalSetting);
                }
                catch (InvalidOperationException e)
                {
                    AdobeSignDiagnosticsService.LogMessage(String.Format("Personal Setting of {0} doesn't exist", loginName));
                    if (personalSetting == null)
                    {
                        AdobeSignDiagnosticsService.LogMessage(String.Format("Creating Personal Setting for {0}", loginName));
                        personalSetting = new PersonalSettingItem();
                        personalSetting.LoginName = loginName;
                        personalSetting.AgreementName = "";
                        personalSetting.AgreementMessage = "";
                        // New users start with documents taken from SharePoint and with selection
                        // remembering turned off.
                        personalSetting.DocumentFromSharepointForList = true;
                        personalSetting.RememberDocumentSelectionForList = false;
                        query.Add(personalSetting);
                    }
                }
            }
            return personalSetting;
        }

        /// <summary>
        /// Encodes the message, name and login in place on the same instance and leaves the two
        /// switches as they are; for example, an AgreementMessage containing &lt;b&gt; comes back
        /// as &amp;lt;b&amp;gt;.
        /// </summary>
        public PersonalSettingItem HtmlEncodePersonalSettingItem(PersonalSettingItem personalSetting)
        {
            personalSetting.AgreementMessage = SPHttpUtility.HtmlEncode(personalSetting.AgreementMessage);
            personalSetting.AgreementName = SPHttpUtility.HtmlEncode(personalSetting.AgreementName);
            personalSetting.LoginName = SPHttpUtility.HtmlEncode(personalSetting.LoginName);
            return personalSetting;
        }
    }

    
}
