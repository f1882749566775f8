<%@ Page Language="C#" AutoEventWireup="true" Inherits="SharepointOnpremSolution.Layouts.AdobeSign.SettingPage" %>
<%@ Import Namespace="Adobe.Sign.Utils" %>
<script runat="server">
    string Label(string key) { return AppUtils.GetLocalizedString(key, System.Globalization.CultureInfo.CurrentUICulture.LCID); }
    string Checked(bool value) { return value ? "checked=\"checked\"" : ""; }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Settings</title>
</head>
<body>
    <h2><%= Label("LABEL_PERSONAL_SETTING") %></h2>
    <input type="hidden" id="personalSettingItemId" value="<%= currentUserPersonalSettingListId %>" />
    <label><%= Label("LABEL_PERSONAL_SETTING_AGREEMENT_NAME") %> <input type="text" id="agreementName" value="<%= personalSettingAgreementName %>" /></label>
    <label><%= Label("LABEL_PERSONAL_SETTING_AGREEMENT_MESSAGE") %> <textarea id="agreementMessage"><%= personalSettingMessage %></textarea></label>
    <label><input type="checkbox" id="documentFromSharepointForList" <%= Checked(documentFromSharepointForList) %> /> <%= Label("LBL_PERSONAL_SETTINGS_DOCUMENT_FROM_SP") %></label>
    <label><input type="checkbox" id="rememberDocumentSelectionForList" <%= Checked(rememberDocumentSelectionForList) %> /> <%= Label("LBL_PERSONAL_SETTINGS_REMEMBER_CHECK") %></label>
    <% if (UserRole == Role.ADMIN) { %>
    <h2><%= Label("LABEL_ACCOUNT_SETTING") %></h2>
    <input type="hidden" id="accountSettingItemId" value="<%= currentUserAccountSettingListId %>" />
    <label><%= Label("LABEL_ACCOUNT_SETTING_INTEGRATION_KEY") %> <input type="text" id="integrationKey" value="<%= accountSettingIntegrationKey %>" /></label>
    <label><input type="checkbox" id="userCustomProfileInfo" <%= Checked(accountSettingUserProfileCheck) %> /> <%= Label("LABEL_ACCOUNT_SETTING_CHOICE_USER_EMAIL") %></label>
    <label><input type="checkbox" id="downloadAuditTrail" <%= Checked(accountSettingAuditTrailCheck) %> /> <%= Label("LABEL_ACCOUNT_SETTING_CHOICE_AUDIT_TRAIL") %></label>
    <h2><%= Label("LABEL_AGREEMENT_STORAGE") %></h2>
    <input type="hidden" id="storageSettingItemId" value="<%= currentUserAgreementStorageListId %>" />
    <input type="text" id="agreementStorageFolder" value="<%= savedAgreementDestinationFolder %>" data-url="<%= savedFolderURL %>" maxlength="<%= max_folder_url_length %>" />
    <% } %>
</body>
</html>
