namespace WarfarinOnWeb
{
    public partial class AddNewReading
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
