<%@ Page Language="C#" AutoEventWireup="true" Inherits="SharepointOnpremSolution.Layouts.AdobeSign.LibraryPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Create a Library Template</title>
</head>
<body>
    <iframe id="embededLibraryPage" runat="server" width="100%" height="800" frameborder="0"></iframe>
</body>
</html>
