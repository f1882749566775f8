<%@ Page Language="C#" AutoEventWireup="true" Inherits="SharepointOnpremSolution.Layouts.AdobeSign.StatusPage" %>
<%@ Import Namespace="Adobe.Sign.Utils" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Agreement Status</title>
</head>
<body>
    <h1><%= AppUtils.GetLocalizedString("LABEL_AGREEMENT_STATUS", System.Globalization.CultureInfo.CurrentUICulture.LCID) %></h1>
    <div id="site" data-web="<%= currentSite.Url %>"></div>
</body>
</html>
