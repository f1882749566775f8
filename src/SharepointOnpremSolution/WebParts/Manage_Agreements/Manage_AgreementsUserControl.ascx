<%@ Control Language="C#" AutoEventWireup="true" Inherits="SharepointOnpremSolution.WebParts.Manage_Agreements.Manage_AgreementsUserControl" %>
<iframe id="embededManagePage" runat="server" width="100%" height="600" frameborder="0"></iframe>
<div id="errorDiv" runat="server" visible="false"></div>
