/*
 * Lets a user who is viewing a patient's dose history choose between a model list and attribute
 * selection. Page_Load stores the patient id in session, and btnNext_Click later reads it back.
 * The selection handler shows the model-type question only on the attribute-selection path.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using WarfarinOnWeb.Code.DataAccess;

namespace WarfarinOnWeb
{
    public partial class DoseList : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included. A missing PatientID query value throws on
            // ToString, and a non-numeric one throws in int.Parse.
            int patientID = int.Parse(Request.QueryString["PatientID"].ToString());
            string patientName = Request.QueryString["FullName"].ToString();

            // Saved so btnNext_Click can build the ModelList link after a postback.
            Session["PatientID"] = patientID;

            // The name comes from the query string, so it is HTML-encoded before it goes into the
            // label.
            lblTitle.Text = "History Dose list for patient " + HttpUtility.HtmlEncode(patientName);
        }

        protected void btnNext_Click(object sender, EventArgs e)
        {
            // The selected item's Value is the target page name itself, and it is appended
            // directly to the redirect URL.
            if (rdbtnModelSelection.SelectedItem.Value == "ModelList.aspx")
            {
                Response.Redirect("./" + rdbtnModelSelection.SelectedItem.Value + "?PatientID=" + Session["PatientID"].ToString());
            }
            else
            {
                ListItem modelType = rdbtnModelType.SelectedItem;
                // If no model type was picked, ModelType=single is used; this branch does not pass
                // PatientID.
                if (modelType == null)
                    Response.Redirect("./AttributeSelection.aspx?ModelType=single");
                else
                    Response.Redirect("./AttributeSelection.aspx?ModelType=" + modelType.Value);
            }
        }

        protected void rdbtnModelSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Both controls are toggled together, and btnNext_Click reads rdbtnModelType only on
            // the attribute-selection branch.
            if (rdbtnModelSelection.SelectedItem.Value == "AttributeSelection.aspx")
            {
                rdbtnModelType.Visible = true;
                lblMOdelQuestion.Visible = true;
            }
            else
            {
                rdbtnModelType.Visible = false;
                lblMOdelQuestion.Visible = false;
            }
        }
    }
}
