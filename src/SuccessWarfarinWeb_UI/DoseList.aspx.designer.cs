namespace WarfarinOnWeb
{
    public partial class DoseList
    {
        protected global::System.Web.UI.WebControls.Label lblTitle;

        protected global::System.Web.UI.WebControls.GridView GridView1;

        protected global::System.Web.UI.WebControls.ObjectDataSource ObjectDataSource1;

        protected global::System.Web.UI.WebControls.RadioButtonList rdbtnModelSelection;

        protected global::System.Web.UI.WebControls.Label lblMOdelQuestion;

        protected global::System.Web.UI.WebControls.RadioButtonList rdbtnModelType;

        protected global::System.Web.UI.WebControls.Button btnNext;
    }
}
