/*
 * A web part that loads a user control from a fixed template path and shows it, with its title and
 * description taken from localized strings.
 */
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Globalization;
using Adobe.Sign.Utils;
namespace SharepointOnpremSolution.WebParts.Manage_Agreements
{
    [ToolboxItemAttribute(false)]
    public class Manage_Agreements : WebPart
    {
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/15/SharepointOnpremSolution.WebParts/Manage Agreements/Manage AgreementsUserControl.ascx";

        protected override void CreateChildControls()
        {
            // The control is loaded again on each child-control build, from the path in _ascxPath.
            Control control = Page.LoadControl(_ascxPath);
            Controls.Add(control);
        }

        /// <summary>
        /// The setter is empty, so any value assigned is dropped and the getter always returns the
        /// localized text for the current UI culture.
        /// </summary>
        [WebBrowsable(false), Personalizable(false)]
        public override string Description { get => AppUtils.GetLocalizedString("MANAGE_WEB_PART_DESC", CultureInfo.CurrentUICulture.LCID); set { } }

 
        [WebBrowsable(false), Personalizable(false)]
        public override string Title { get => AppUtils.GetLocalizedString("MANAGE_WEB_PART_TITLE", CultureInfo.CurrentUICulture.LCID); set { } }
    }
}
