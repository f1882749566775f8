<%@ Page Language="C#" %>
<%@ Register TagPrefix="Solution" Namespace="SharepointOnpremSolution.WebParts.Manage_Agreements" Assembly="SharepointOnpremSolution" %>
<script runat="server">
    // A page of the host that shows the Manage Agreements web part, as a web part page would.
    // Mono has no web part zone and cannot render a web part's own frame, so the zone below
    // renders the part's title, description and child controls, as a zone's chrome does.
    void Page_Load(object sender, EventArgs e)
    {
        webPartZone.SetRenderMethodDelegate(delegate (HtmlTextWriter writer, Control zone)
        {
            writer.Write("<h2 id=\"webPartTitle\">" + HttpUtility.HtmlEncode(manageAgreements.Title) + "</h2>");
            writer.Write("<p id=\"webPartDescription\">" + HttpUtility.HtmlEncode(manageAgreements.Description) + "</p>");
            foreach (Control child in ((Control)manageAgreements).Controls) child.RenderControl(writer);
        });
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Site Page</title>
</head>
<body>
    <asp:PlaceHolder ID="webPartZone" runat="server"><Solution:Manage_Agreements runat="server" ID="manageAgreements" /></asp:PlaceHolder>
</body>
</html>
