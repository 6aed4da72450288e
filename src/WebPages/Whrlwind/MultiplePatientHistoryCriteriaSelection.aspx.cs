/*
 * ASP.NET page code-behind whose load handler does nothing, so requests render only the page
 * markup.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace WarfarinOnWeb
{
    public class MultiplePatientHistoryCriteriaSelection : System.Web.UI.Page
    {
        /// <summary>
        /// Protected so ASP.NET can bind a markup control with this ID.
        /// </summary>
        protected Label lblTitle;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
