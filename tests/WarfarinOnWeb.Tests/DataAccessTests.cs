/*
 * Exercises DataAccessHome against the sample database: user lookup, patient lists, dose history,
 * model storage and reading entry. xUnit builds a new instance for each test, but the rows a test
 * writes stay in the shared database, so later tests see models inserted earlier. The assertions
 * therefore use Contains, or counts taken before the change, rather than exact lists. A failing
 * procedure shows up either as a default result (PersonID 0, a count of 0) or as a SqlException,
 * depending on the method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using WarfarinOnWeb.Code.DataAccess;
using Xunit;

namespace WarfarinOnWeb.Tests
{
    /* DataAccessHome through SqlClient, the SQL Server stand-in and MariaDB, on the sample data of db/ */
    public class DataAccessTests
    {
        DataAccessHome dac = new DataAccessHome();

        /// <summary>
        /// Stores a model for the patient with Dose summed over 7 days as input and INR as output,
        /// and returns the new ModelID. CreateModelObject fills in the patient, creator 1, file
        /// name and type; Algorithm and AccuracyLevel are set afterwards.
        /// </summary>
        int InsertModel(int patientID)
        {
            Model model = dac.CreateModelObject(patientID, 1, "test.model", "single");
            model.Algorithm = "weka.classifiers.functions.LinearRegression";
            model.AccuracyLevel = 0.75f;
            return dac.InsertNewModel(model, new List<ModelAttribute> {
                new ModelAttribute("Dose", "Dose", "Sum", 7, false),
                new ModelAttribute("INR", "INR", "none", 0, true) });
        }

        [Fact]
        public void UserAndPasswordAreFoundByUserCode()
        {
            // The sample user code "doctor" belongs to PersonID 1, and GetPassword and GetUser
            // both look it up by that code.
            Assert.Equal("warfarin1", dac.GetPassword("doctor"));

            User user = dac.GetUser("doctor");
            Assert.Equal(new object[] { 1, "Anna", "Smith", "Doctor", "doctor" }, new object[] { user.PersonID, user.FirstName, user.SurName, user.Type, user.UserCode });

            // a user code longer than the column makes the procedure fail: no user
            Assert.Equal(0, dac.GetUser(new string('a', 60)).PersonID);
        }

        [Fact]
        public void PatientListsHoldPatientsWithReadingsOrWithModels()
        {
            // Patients 1 and 2 have readings, and both the "model" list and PatientList give them
            // in that order.
            Assert.Equal(new[] { 1, 2 }, dac.GetPatientList(1, "model").Select(p => p.PatientID));
            Assert.Equal(new[] { 1, 2 }, dac.PatientList());
            Patient john = dac.GetPatientList(1, "model")[0];
            Assert.Equal(new object[] { "John Brown", "M", new DateTime(1950, 3, 14), 2.0f, 3.0f, "Mechanical aortic" }, new object[] { john.FullName, john.Gender, john.DOB, john.TargetINRLow, john.TargetINRHigh, john.ValveType });

            // Once patient 2 has a model, the "prediction" list includes it, while patient 3 has
            // none and is left out.
            InsertModel(2);
            List<int> withModels = dac.GetPatientList(1, "prediction").Select(p => p.PatientID).ToList();
            Assert.Contains(2, withModels);
            Assert.DoesNotContain(3, withModels);
        }

        [Fact]
        public void DoseHistoryComesOldestFirstWithItsDoses()
        {
            // Patient 1 has 20 readings, which come back with their dates ascending.
            List<Dose> doses = dac.GetDoseList(1);
            Assert.Equal(20, doses.Count);
            Assert.Equal(doses.Select(d => d.ReadingDate).OrderBy(d => d), doses.Select(d => d.ReadingDate));
            Dose first = doses[0];
            Assert.Equal(new object[] { new DateTime(2026, 1, 5), 3.5f, "High", 4.5f, 5.0f, 4.5f }, new object[] { first.ReadingDate, first.INR, first.NINR, first.Day1, first.Day2, first.Day7 });
            // A day with no dose reads as 0 in the Dose object but as DBNull in the table.
            Assert.Equal(0f, doses[2].Day5);

            DataTable table = dac.GetDoseTable(1);
            Assert.Equal(doses.Select(d => d.ReadingDate), table.Rows.Cast<DataRow>().Select(r => (DateTime)r["ReadingDate"]));
            Assert.Equal("M", table.Rows[0]["Gender"]);
            Assert.Equal(DBNull.Value, table.Rows[2]["PDose5"]);

            // The second argument keeps only the latest readings: 3 of 20 gives entries 17 to 19
            // of the full list.
            DataTable lastThree = dac.GetDoseTable(1, 3);
            Assert.Equal(doses.Skip(17).Select(d => d.ReadingDate), lastThree.Rows.Cast<DataRow>().Select(r => (DateTime)r["ReadingDate"]));
        }

        [Fact]
        public void ModelIsStoredListedUpdatedAndFlagged()
        {
            // Two models are stored, so flagging one later can be seen to clear the other.
            int first = InsertModel(1);
            int second = InsertModel(1);

            Model model = dac.GetModel(second);
            // A fresh model is not flagged and has no update date, which reads back as
            // DateTime.MinValue.
            Assert.Equal(new object[] { second, 1, 1, "test.model", "single", "weka.classifiers.functions.LinearRegression", 0.75f, false, DateTime.MinValue },
                new object[] { model.ModelID, model.PatientID, model.CreatedBy, model.ModelFileName, model.ModelType, model.Algorithm, model.AccuracyLevel, model.UseInPrediction, model.DateUpdated });
            // DateCreated is set at insert and is checked only to within five minutes of the test
            // clock.
            Assert.True((DateTime.Now - model.DateCreated).TotalMinutes < 5);
            Assert.Equal(new[] { "Dose Dose Sum 7 False", "INR INR none 0 True" },
                dac.GetAttributeList(second).Select(a => a.ColumnName + " " + a.AttributeName + " " + a.Function + " " + a.Interval + " " + a.IsOutput));
            Assert.Contains(dac.GetModelList(1), m => m.ModelID == second && m.CreatedBy == 1 && m.ModelFileName == "test.model");
            Assert.Contains(dac.GetModelTable(1).Rows.Cast<DataRow>(), r => (int)r["ModelID"] == second && (string)r["FirstName"] == "John");

            // UpdateModel replaces the accuracy and stamps DateUpdated.
            dac.UpdateModel(second, 0.5f);
            model = dac.GetModel(second);
            Assert.Equal(0.5f, model.AccuracyLevel);
            Assert.True((DateTime.Now - model.DateUpdated).TotalMinutes < 5);

            // Flagging takes a list of model IDs. After flagging first and then second, only
            // second stays flagged for patient 1.
            dac.FlagModelToUseInPrediction(1, new ArrayList { first });
            dac.FlagModelToUseInPrediction(1, new ArrayList { second });
            Assert.Equal(new[] { second }, dac.GetModelList(1).Where(m => m.UseInPrediction).Select(m => m.ModelID));

            // no such patient; a function name longer than its column: the error comes out and no row stays
            int count = dac.GetModelList(1).Count;
            Assert.Throws<SqlException>(() => InsertModel(999));
            // Here the model row itself is valid but its attribute is not. The unchanged count
            // afterwards shows that the model is not kept when its attributes fail.
            Assert.Throws<SqlException>(() => dac.InsertNewModel(model, new List<ModelAttribute> { new ModelAttribute("Dose", "Dose", new string('f', 30), 7, false) }));
            Assert.Equal(count, dac.GetModelList(1).Count);
        }

        [Fact]
        public void ReadingIsAddedThenUpdatedOnTheSameDate()
        {
            // The new reading's date is counted from this latest date.
            DateTime latest = dac.GetDoseList(2).Last().ReadingDate;

            // Five days after the latest reading, INR 2.0 is stored and classed Low, and the call
            // reports 1.
            Assert.Equal(1, dac.InsertOrUpdateReading(2, 2.0f, 5));
            Dose added = dac.GetDoseList(2).Last();
            Assert.Equal(new object[] { latest.AddDays(5), 2.0f, "Low" }, new object[] { added.ReadingDate, added.INR, added.NINR });

            // An offset of 0 lands on that same new date, so the row is changed rather than added:
            // INR 3.0 now reads In.
            Assert.Equal(1, dac.InsertOrUpdateReading(2, 3.0f, 0));
            Dose updated = dac.GetDoseList(2).Last();
            Assert.Equal(new object[] { latest.AddDays(5), 3.0f, "In" }, new object[] { updated.ReadingDate, updated.INR, updated.NINR });

            // a date past DATETIME's range makes the procedure fail: no row
            Assert.Equal(0, dac.InsertOrUpdateReading(2, 2.5f, int.MaxValue));
        }
    }
}
