/*
 * Checks that DataAccessHome.GetAttributeColumns reads the attribute list from
 * App_Data/AttributeColumns.xml and filters it by its two arguments. The class derives from
 * AppRoot, so the relative file path resolves from src.
 */
using System.Data;
using System.IO;
using System.Linq;
using WarfarinOnWeb.Code.DataAccess;
using Xunit;

namespace WarfarinOnWeb.Tests
{
    public class AttributeColumnsTests : AppRoot
    {
        /// <summary>
        /// Returns the first column of each row that is not marked Deleted. Reading a field of a
        /// deleted DataRow throws, and such rows are not part of the result.
        /// </summary>
        static string[] Names(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).Select(r => r[0].ToString()).ToArray();
        }

        [Fact]
        public void GetAttributeColumnsReadsEveryColumnAndFiltersByFunctionAndModelType()
        {
            DataAccessHome dac = new DataAccessHome();

            // With no arguments every column comes back in file order. The two strings narrow the
            // list: for example, "no" with "multiple" adds the patient columns after Nominal_INR.
            Assert.Equal(new[] { "INR", "Dose", "Nominal_INR", "Gender", "Date_of_Birth", "Target_INR_Low", "Target_INR_High" }, Names(dac.GetAttributeColumns()));
            Assert.Equal(new[] { "INR", "Dose" }, Names(dac.GetAttributeColumns("yes", "single")));
            Assert.Equal(new[] { "Nominal_INR" }, Names(dac.GetAttributeColumns("no", "single")));
            Assert.Equal(new[] { "Nominal_INR", "Gender", "Date_of_Birth", "Target_INR_Low", "Target_INR_High" }, Names(dac.GetAttributeColumns("no", "multiple")));

            // another request reading the file at the same time
            using (new FileStream("App_Data/AttributeColumns.xml", FileMode.Open, FileAccess.Read))
                Assert.Equal(new[] { "INR", "Dose" }, Names(dac.GetAttributeColumns("yes", "single")));
        }
    }
}
