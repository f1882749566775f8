<%@ Page Language="C#" AutoEventWireup="true" Inherits="SharepointOnpremSolution.Layouts.AdobeSign.ManagePage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Manage Agreements</title>
</head>
<body>
    <iframe id="embededManagePage" runat="server" width="100%" height="800" frameborder="0"></iframe>
</body>
</html>
