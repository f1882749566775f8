<%@ Page Language="C#" AutoEventWireup="true" Inherits="SharepointOnpremSolution.Layouts.SharepointOnpremSolution.SendPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Send for Signature</title>
</head>
<body>
    <iframe id="embededSendPage" runat="server" width="100%" height="800" frameborder="0"></iframe>
</body>
</html>
