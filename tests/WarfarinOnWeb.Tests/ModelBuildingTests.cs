/*
 * Runs ModelBuilder and DataPointGenerator end to end: it reads history from the sample database,
 * writes App_Data/Test.arff, trains with Weka and stores the models. The assembly attribute turns
 * off parallel runs for every test class, because all of them share one database and the App_Data
 * folders. Each test takes a snapshot of the model files in its constructor, and Dispose deletes
 * the files added since then plus Test.arff. Model IDs present before a test are recorded, so
 * NewModels picks out only the rows that the test added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using WarfarinOnWeb.Code.BusinessLogic;
using WarfarinOnWeb.Code.DataAccess;
using Xunit;

// the tests share the sample database and App_Data: one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WarfarinOnWeb.Tests
{
    /* ModelBuilder and DataPointGenerator as the program calls them: real database through the stand-in, real Weka */
    public class ModelBuildingTests : AppRoot, IDisposable
    {
        DataAccessHome dac = new DataAccessHome();
        /// <summary>
        /// Dose summed over 7 days and the previous INR, named pre_1_INR, predict the current INR.
        /// All three are written as numeric attributes in the arff.
        /// </summary>
        List<ModelAttribute> attributes = new List<ModelAttribute> {
            new ModelAttribute("Dose", "Dose", "Sum", 7, false),
            new ModelAttribute("INR", "pre_1_INR", "none", 0, false),
            new ModelAttribute("INR", "INR", "none", 0, true) };
        string[] modelFiles;

        public ModelBuildingTests()
        {
            // Files present now are kept by Dispose; only files created later are removed.
            modelFiles = Directory.GetFiles("App_Data/Model");
        }

        public void Dispose()
        {
            foreach (string file in Directory.GetFiles("App_Data/Model").Except(modelFiles))
                File.Delete(file);
            File.Delete("App_Data/Test.arff");
        }

        /// <summary>
        /// Returns the patient's models whose IDs were not in before, that is, those this test
        /// added.
        /// </summary>
        List<Model> NewModels(int patientID, int[] before)
        {
            return dac.GetModelList(patientID).Where(m => !before.Contains(m.ModelID)).ToList();
        }

        [Fact]
        public void CreateModelWritesTheDataTrainsEachAlgorithmAndRecordsIt()
        {
            int[] before = dac.GetModelList(1).Select(m => m.ModelID).ToArray();

            // Two algorithms give two models trained from the same arff, and CreateModel reports
            // success as true.
            Assert.True(new ModelBuilder().CreateModel(1, 1, "single", attributes, new ArrayList { "weka.classifiers.functions.LinearRegression", "weka.classifiers.trees.M5P" }));

            string[] arff = File.ReadAllLines("App_Data/Test.arff");
            // The header lists the attributes in the given order. Then 18 data lines follow, each
            // a one-decimal dose sum and two numbers.
            Assert.Equal(new[] { "@relation Warfarin", "@attribute Dose numeric", "@attribute pre_1_INR numeric", "@attribute INR numeric", "@data" }, arff.Take(5));
            Assert.Equal(18, arff.Length - 5);
            Assert.All(arff.Skip(5), line => Assert.Matches(@"^\d+\.\d,[\d.]+,[\d.]+$", line));

            List<Model> models = NewModels(1, before);
            Assert.Equal(new[] { "weka.classifiers.functions.LinearRegression", "weka.classifiers.trees.M5P" }, models.Select(m => m.Algorithm));
            foreach (Model model in models)
            {
                Assert.True(File.Exists("App_Data/Model/" + model.ModelFileName));
                // For a numeric output the accuracy is Weka's correlation coefficient, so it falls
                // within -1..1, and a nonzero value shows it was read from Weka's output.
                Assert.InRange(model.AccuracyLevel, -1, 1);
                Assert.NotEqual(0, model.AccuracyLevel);
                // The attribute names are compared after sorting both sides, so the stored order
                // does not matter.
                Assert.Equal(new[] { "pre_1_INR", "Dose", "INR" }.OrderBy(a => a), dac.GetAttributeList(model.ModelID).Select(a => a.AttributeName).OrderBy(a => a));
            }
        }

        [Fact]
        public void MultiplePatientModelTakesEveryHistoryAndNominalOutputIsMeasuredInPercent()
        {
            // With Nominal_INR as output, Weka reports the percentage of correctly classified
            // instances, hence the 1..100 range checked below.
            List<ModelAttribute> nominal = new List<ModelAttribute> {
                new ModelAttribute("Gender", "Gender", "none", 0, false),
                new ModelAttribute("Date_of_Birth", "Date_of_Birth", "none", 0, false),
                new ModelAttribute("Dose", "Dose", "Sum", 7, false),
                new ModelAttribute("Nominal_INR", "Nominal_INR", "none", 0, true) };
            int[] before = dac.GetModelList(2).Select(m => m.ModelID).ToArray();

            // A "multiple" model reads every patient's history, so lines from both sample patients
            // appear, told apart by gender and birth date.
            Assert.True(new ModelBuilder().CreateModel(2, 1, "multiple", nominal, new ArrayList { "weka.classifiers.trees.J48" }));

            string[] data = File.ReadAllLines("App_Data/Test.arff").SkipWhile(line => line != "@data").Skip(1).ToArray();
            Assert.Contains(data, line => line.StartsWith("M,03/14/1950,"));
            Assert.Contains(data, line => line.StartsWith("F,07/02/1962,"));
            // Each data line holds the gender, the birth date as MM/dd/yyyy, the dose sum and the
            // INR class.
            Assert.All(data, line => Assert.Matches(@"^[MF],\d\d/\d\d/\d{4},\d+\.\d,(Low|In|High)$", line));

            Model model = NewModels(2, before).Single();
            Assert.Equal("multiple", model.ModelType);
            Assert.InRange(model.AccuracyLevel, 1, 100);
        }

        [Fact]
        public void CreateModelWithAnAlgorithmWekaDoesNotKnowFailsAndRecordsNothing()
        {
            int[] before = dac.GetModelList(1).Select(m => m.ModelID).ToArray();

            // Weka fails on an unknown classifier class. CreateModel turns that failure into false
            // and stores no model row.
            Assert.False(new ModelBuilder().CreateModel(1, 1, "single", attributes, new ArrayList { "weka.classifiers.NoSuchClassifier" }));
            Assert.Empty(NewModels(1, before));
        }

        [Fact]
        public void UpdateModelRetrainsTheFileAndStoresTheNewAccuracy()
        {
            int[] before = dac.GetModelList(2).Select(m => m.ModelID).ToArray();
            Assert.True(new ModelBuilder().CreateModel(2, 1, "single", attributes, new ArrayList { "weka.classifiers.functions.LinearRegression" }));
            Model model = NewModels(2, before).Single();
            // The file is removed and the accuracy set to -5, so the checks below can see that
            // UpdateModel retrains from the stored record and writes both back.
            File.Delete("App_Data/Model/" + model.ModelFileName);
            dac.UpdateModel(model.ModelID, -5f);

            Assert.True(new ModelBuilder().UpdateModel(model.ModelID));

            Model updated = dac.GetModel(model.ModelID);
            Assert.True(File.Exists("App_Data/Model/" + model.ModelFileName));
            // Retraining on the same data gives back the accuracy measured when the model was
            // created.
            Assert.Equal(model.AccuracyLevel, updated.AccuracyLevel);
            Assert.True((DateTime.Now - updated.DateUpdated).TotalMinutes < 5);

            // no such model
            Assert.False(new ModelBuilder().UpdateModel(0));
        }

        [Fact]
        public void DailyDosageTableHasADayARowAndThePredictionLineEndsInQuestionMark()
        {
            // The generator gets an unsaved model object for patient 1 with an empty file name.
            DataPointGenerator generator = new DataPointGenerator(dac.CreateModelObject(1, 1, "", "single"), attributes);

            DataTable table = generator.CreateDaylyDosageTable(1);

            List<DataRow> rows = table.Rows.Cast<DataRow>().ToList();
            // There is one row per calendar day from the first reading, 2026-01-05, to 2026-04-27
            // inclusive: 112 days apart, so 113 rows.
            Assert.Equal(Enumerable.Range(0, (new DateTime(2026, 4, 27) - new DateTime(2026, 1, 5)).Days + 1).Select(d => new DateTime(2026, 1, 5).AddDays(d)), rows.Select(r => (DateTime)r["ReadingDate"]));
            // INR is set only on days that have a reading, and those days match GetDoseList
            // exactly.
            Assert.Equal(dac.GetDoseList(1).Select(d => d.ReadingDate), rows.Where(r => r["INR"] != DBNull.Value).Select(r => (DateTime)r["ReadingDate"]));
            // 2026-01-13 gives 7 doses and the next reading comes 9 days on: PDose1..7, then PDose1 and PDose2 again
            Assert.Equal(new[] { 4.5f, 5, 4.5f, 5, 4.5f, 5, 4.5f, 4.5f, 5 }, rows.Skip(8).Take(9).Select(r => (float)r["Dose"]));
            // 2026-01-22 gives 4 doses and the next reading comes 4 days on
            Assert.Equal(new[] { 4f, 4.5f, 4, 4.5f }, rows.Skip(17).Take(4).Select(r => (float)r["Dose"]));

            // For the last row with the flag set to true, the output INR is written as ? after the
            // dose sum and the previous INR.
            generator.PopulateFileDefinition(attributes);
            Assert.Matches(@"^\d+\.\d,[\d.]+,\?$", generator.CreateDataPoint(table, rows.Count - 1, attributes, true));
            // a delta output ends the line with its value
            Assert.Matches(@"^\d+\.\d,-?\d+\.\d$", generator.CreateDataPoint(table, rows.Count - 1, new List<ModelAttribute> { attributes[0], new ModelAttribute("INR", "INR", "delta", 7, true) }, false));
        }
    }
}
