/*
 * Turns a patient's dose and INR history into a Weka ARFF training file. The constructor takes a
 * model and its attribute list and counts how many earlier readings the attributes look back over.
 * GenerateData then writes the header through PopulateFileDefinition, which also loads the column
 * lookup table that later steps read. Next it builds a day-by-day table per patient, finds the INR
 * reading rows in it and emits one comma-separated line per usable reading via CreateDataPoint.
 * CreateDataPoint is public and also writes a prediction line ending in "?", but it needs
 * PopulateFileDefinition to have run first on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WarfarinOnWeb.Code.DataAccess;
using System.IO;
using System.Data;
using System.Web;
using System.Web.Hosting;

namespace WarfarinOnWeb.Code.BusinessLogic
{
    public class DataPointGenerator
    {
        Model model;
        List<ModelAttribute> attributeList;
        int noLastReadings;
        /// <summary>
        /// Column lookup rows (attribute column name in column 0, plus SQLName, SQLDataType and
        /// ArffType); stays null until PopulateFileDefinition fills it.
        /// </summary>
        DataTable attColumnDetails;
        string arffFilePath = HostingEnvironment.ApplicationPhysicalPath + "App_Data/Test";
        string extension = "arff";
        string logFile = HostingEnvironment.ApplicationPhysicalPath + "App_Data/Log.txt";

        public DataPointGenerator(Model m, List<ModelAttribute> attributeList)
        {
            WarfarinOnWeb.Code.DataAccess.DataAccessHome ac = new DataAccessHome();
            this.model = m;
            this.attributeList = attributeList;
            // The look-back depth is taken from the attribute names once, so changing
            // attributeList later does not update it.
            noLastReadings = GetNoLastReadings();
        }

        /// <summary>
        /// Leaves model and attributeList unset; only the members that take their inputs as
        /// arguments can be used on an instance built this way.
        /// </summary>
        public DataPointGenerator()
        {

        }

        /// <summary>
        /// Attributes named with a "pre" prefix carry a single digit at index 4 giving how many INR
        /// readings back they look; this returns the largest such digit, or 0 when there are none.
        /// </summary>
        private int GetNoLastReadings()
        {
            int max = 0;

            foreach (ModelAttribute m in attributeList)
            {
                if (m.AttributeName.Substring(0, 3) == "pre")
                {
                    if (max < int.Parse(m.AttributeName.Substring(4, 1)))
                        max = int.Parse(m.AttributeName.Substring(4, 1));

                }
            }

            return max++;
        }

        /// <summary>
        /// The header is built first because that call loads attColumnDetails, which CreateArffData
        /// relies on through CreateDataPoint; the file is overwritten at App_Data/Test.arff and its
        /// path is returned.
        /// </summary>
        public string GenerateData()
        {

            string arffData = PopulateFileDefinition(attributeList);
            arffData = CreateArffData(arffData);
            arffFilePath = arffFilePath + "." + extension;
            WriteToFile(arffData, arffFilePath);

            return arffFilePath;
        }

        /// <summary>
        /// Appends one line per qualifying INR reading to the header, for one patient or for every
        /// patient in the patient list.
        /// </summary>
        private string CreateArffData(string arffData)
        {
            DataTable dt = null;
            Dictionary<int, int> INRPositions = null;
            int lastReadingToProcess = 0;
            WarfarinOnWeb.Code.DataAccess.DataAccessHome ac = new DataAccessHome();
            List<int> lstPatients = null;
            if (model.ModelType == "single")
            {
                lstPatients = new List<int>();
                lstPatients.Add(model.PatientID);
            }
            else
            {
                lstPatients = ac.PatientList();
            }

            int highestInterval = FindHighestInterval();
            string dataPoint = "";
            bool bDeltaExists = false;
            // A delta attribute also reads the window before an earlier INR reading, so one more
            // past reading is needed before a reading can be used.
            bDeltaExists = IsDeltaInFunctionList();
            if (bDeltaExists)
            {
                noLastReadings++;
            }

            foreach (int intPatientID in lstPatients)
            {
                dt = CreateDaylyDosageTable(intPatientID);
                INRPositions = FindInrPositions(dt);

                // A result of 0 means the patient has too few readings with enough history, and
                // that patient adds no lines.
                lastReadingToProcess = FindLastReadingToProcess(INRPositions, highestInterval);
                dataPoint = "";

                if (lastReadingToProcess > 0)
                {
                    // Entries were added newest first by FindInrPositions; each reading at or
                    // after the cut-off row gives one line, and the first earlier one ends the
                    // loop. Example: rows 37, 30, 23, 16 with cut-off 23 give three lines.
                    foreach (KeyValuePair<int, int> kvp in INRPositions)
                    {
                        if (kvp.Value >= lastReadingToProcess)
                        {
                            dataPoint = CreateDataPoint(dt, kvp.Value, attributeList, false);
                            arffData = arffData + System.Environment.NewLine + dataPoint;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            return arffData;
        }

        /* Creates one line in the Arff file */
        public string CreateDataPoint(DataTable dt, int startPosition, List<ModelAttribute> attributeList, bool prediction)
        {
            string dataPoint = "";
            int originalPosition = startPosition;
            DataRow dr = null;
            ModelAttribute liAtt = null;
          
            foreach (ModelAttribute ma in attributeList)
            {
                startPosition = originalPosition;
                if (ma.AttributeName.Substring(0, 3) == "pre")
                {
                    int previousReading = int.Parse(ma.AttributeName.Substring(4, 1));
                    startPosition = FindPosition(dt, previousReading, originalPosition);
                }

                if (prediction && ma.ColumnName == "INR")
                {
                    // In prediction mode the INR value is taken from the INR reading one before
                    // the starting row.
                    startPosition = FindPosition(dt, 1, originalPosition);
                }
  
                if (ma.IsOutput == false)
                {
                    if (ma.Function.ToLower() == "delta")
                    {
                        dataPoint = dataPoint + ComputeDeltaValue(dt, ma.ColumnName, ma.Interval, startPosition) + ",";
                    }

                    else if (ma.Function.ToLower() == "none")
                    {
                        dr = dt.Rows[startPosition];

                        string columnName = GetSQLColumnNameFromAttribute(ma.ColumnName);
                        string columnType = GetSQLColumnDataTypeFromColumnName(ma.ColumnName);
                        if (columnType.ToLower().Trim() == "datetime")
                        {
                            // Dates use the current culture's short date format.
                            dataPoint = dataPoint + String.Format("{0:d}", dr[columnName]) + ",";
                        }
                        else
                        {
                            dataPoint = dataPoint + dr[columnName].ToString().Trim() + ",";
                        }
                    }
                    else
                    {
                        dataPoint = dataPoint + ComputeValue(dt, ma.ColumnName, ma.Function, ma.Interval, startPosition) + ",";
                    }
                }
                else
                {
                    // The output attribute is held back so its value is written last, after the
                    // comma of the final input value.
                    liAtt = ma;
                }
            }

            if (prediction)
            {
                // An ARFF "?" leaves the class value missing for the classifier to predict.
                dataPoint = dataPoint + "?";
            }
            else
            {
                if (liAtt.Function.ToLower() == "delta")
                {
                    // startPosition here is the value the loop left for the last attribute in the
                    // list.
                    dataPoint = dataPoint + ComputeDeltaValue(dt, liAtt.ColumnName, liAtt.Interval, startPosition);
                }
                else if (liAtt.Function.ToLower() == "none")
                {
                    dr = dt.Rows[startPosition];
                    string columnName = GetSQLColumnNameFromAttribute(liAtt.ColumnName);
                    dataPoint = dataPoint + dr[columnName].ToString().Trim();
                }
                else
                {
                    dataPoint = dataPoint + ComputeValue(dt, liAtt.ColumnName, liAtt.Function, liAtt.Interval, startPosition);
                }
            }

            return dataPoint;

        }

        /// <summary>
        /// Key 1 is the newest reading. Walking from older to newer readings, it finds the oldest
        /// one whose row index is at least highestInterval+1, so a full interval of earlier days
        /// exists, then moves noLastReadings readings newer so that many older readings remain for
        /// look-back. Example: rows 37,30,23,16,9,2, interval 7, noLastReadings 2: reading 5 (row
        /// 9) qualifies, so the result is reading 3's row, 23. Returns 0 if nothing qualifies.
        /// </summary>
        int FindLastReadingToProcess(Dictionary<int, int> inrPositions, int highestInterval)
        {
            int startINROnIntervalPos = 0;
            for (int i = inrPositions.Count - 1; i > 0; i--)
            {
                if (inrPositions[i] >= (highestInterval + 1))
                {
                    if (i > noLastReadings)
                        startINROnIntervalPos = inrPositions[i - noLastReadings];
                    break;
                }
            }

            return startINROnIntervalPos;
        }

        /// <summary>
        /// Scans from the last row back, so reading number 1 maps to the latest row with an INR
        /// value, 2 to the one before, and so on.
        /// </summary>
        Dictionary<int, int> FindInrPositions(DataTable dt)
        {
            Dictionary<int, int> INRPositions = new Dictionary<int, int>();
            int i = 0;
            int inrReadingNo = 0;
            for (i = dt.Rows.Count - 1; i >= 0; i--)
            {
                DataRow dr = dt.Rows[i];
                if (dr["INR"] != System.DBNull.Value)
                {
                    inrReadingNo++;
                    INRPositions.Add(inrReadingNo, i);
                }
            }

            return INRPositions;

        }

        /// <summary>
        /// Scans from the end, so it returns the latest row holding an INR value, or -1 when no row
        /// has one.
        /// </summary>
        int FindPositionOfFirstINRReading(DataTable dt)
        {
            int i = 0;
            for (i = dt.Rows.Count - 1; i >= 0; i--)
            {
                DataRow dr = dt.Rows[i];
                if (dr["INR"] != System.DBNull.Value)
                {
                    break;
                }
            }

            return i;
        }

        /// <summary>
        /// The row at startPosition counts as the first INR seen, so previousReading 1 returns the
        /// INR row just before it and 2 the one before that. Returns -1 if the scan reaches row 0
        /// without finding enough readings.
        /// </summary>
        int FindPosition(DataTable dt, int previousReading, int startPosition)
        {
            int count = 0;
            int i = 0;

            for (i = startPosition; i >= 0; i--)
            {
                DataRow dr = dt.Rows[i];
                if (dr["INR"] != System.DBNull.Value)
                {
                    if (count < previousReading)
                        count++;
                    else
                        break;
                }

            }
            return i;
        }

        int FindCountofINRReadings(DataTable dt)
        {
            int inrCount = 0;

            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                DataRow dr = dt.Rows[i];
                if (dr["INR"] != System.DBNull.Value)
                {
                    inrCount++;
                }

            }

            return inrCount;
        }

        #region Column Name Conversion functions

        /// <summary>
        /// Returns an empty string when attColumnName has no row in the lookup table.
        /// </summary>
        string GetSQLColumnDataTypeFromColumnName(string attColumnName)
        {
            string retvalue = "";
            foreach (DataRow dr in attColumnDetails.Rows)
            {
                if (dr[0].ToString().Trim() == attColumnName)
                {
                    retvalue = dr["SQLDataType"].ToString().Trim();
                    break;
                }
            }
            return retvalue;
        }

        /// <summary>
        /// Maps an attribute's column name to the DataTable column read from; empty string when not
        /// found.
        /// </summary>
        string GetSQLColumnNameFromAttribute(string attColumnName)
        {
            string retvalue = "";
            foreach (DataRow dr in attColumnDetails.Rows)
            {
                if (dr[0].ToString().Trim() == attColumnName)
                {
                    retvalue = dr["SQLName"].ToString().Trim();
                    break;
                }
            }

            return retvalue;
        }
        #endregion

        #region Compute Column value functions
        /// <summary>
        /// Builds a DataTable aggregate expression such as "Avg(Dose)" from the function name.
        /// Interval 0 aggregates the whole table; otherwise it covers dates after the row nInterval
        /// rows earlier up to this row's date, e.g. start 20 and interval 7 take the dates of rows
        /// 14 to 20. The result is formatted to one decimal place.
        /// </summary>
        string ComputeValue(DataTable dt, string nColumnName, string nFunction,
        int nInterval, int nStartingPoint)
        {
            DataRow drCurrent, drPrevious;
            string s;

            // if column is dose, starting point has been incremented by 1. 
            //so, decrement it to do the correct moving average.
            if (nColumnName.ToLower().Trim() == "dose")
                nStartingPoint--;

            s = nFunction + "(" + nColumnName.Trim() + ")";
            if (nInterval == 0)
            {
                return String.Format("{0:0.0}", dt.Compute(s, ""));
            }
            else
            {
                drCurrent = dt.Rows[nStartingPoint];
                drPrevious = dt.Rows[nStartingPoint - nInterval];
                string filter;

                // The bounds are compared as short-date strings, the same format used to write the
                // dates.
                filter = "ReadingDate <= '" + String.Format("{0:d}", drCurrent["ReadingDate"]) + "' AND " +
                "ReadingDate > '" + String.Format("{0:d}", drPrevious["ReadingDate"]) + "'";

                return String.Format("{0:0.0}", dt.Compute(s, filter));

            } //end of else
        }

        /// <summary>
        /// Returns the sum over the interval ending at this row minus the sum over the same-length
        /// interval ending at the nearest earlier INR row. Example: start 20, interval 7, earlier
        /// INR at row 13: sum of dates of rows 14 to 20 minus sum of dates of rows 7 to 13. Gives
        /// "0.0" when no earlier INR row leaves a full interval before it.
        /// </summary>
        string ComputeDeltaValue(DataTable dt, string nColumnName, int nInterval, int nStartingPoint)
        {
            float recentAverage = 0;
            float oldAverage = 0;

            // if column is dose, starting point has been incremented by 1. 
            // so, decrement it to do the correct moving average.
            if (nColumnName.ToLower().Trim() == "dose")
                nStartingPoint--;
            DataRow drCurrent, drPrevious, drOlderColumn = null;
            string s = "Sum(" + nColumnName.Trim() + ")";
            string filter;
            drCurrent = dt.Rows[nStartingPoint];
            drPrevious = dt.Rows[nStartingPoint - nInterval];

            filter = "ReadingDate <= '" + String.Format("{0:d}", drCurrent["ReadingDate"]) + "' AND " +
                "ReadingDate > '" + String.Format("{0:d}", drPrevious["ReadingDate"]) + "'";

            recentAverage = System.Convert.ToSingle(dt.Compute(s, filter));
            // Stops at nInterval so that i - nInterval never falls below row 0.
            for (int i = nStartingPoint - 1; i >= nInterval; i--)
            {
                drCurrent = dt.Rows[i];
                if (drCurrent["INR"] != System.DBNull.Value)
                {
                    drOlderColumn = dt.Rows[i - nInterval];
                    break;
                }
            }

            if (drOlderColumn == null)
            {
                return "0.0";
            }
            filter = "ReadingDate <= '" + String.Format("{0:d}", drCurrent["ReadingDate"]) + "' AND " +
                 "ReadingDate > '" + String.Format("{0:d}", drOlderColumn["ReadingDate"]) + "'";
            oldAverage = System.Convert.ToSingle(dt.Compute(s, filter).ToString());
            return String.Format("{0:0.0}", recentAverage - oldAverage);
        }
        #endregion

        /// <summary>
        /// The widest attribute interval sets how many earlier daily rows a reading needs before it
        /// can be used.
        /// </summary>
        private int FindHighestInterval()
        {
            int max = 0;

            foreach (ModelAttribute ma in attributeList)
            {
                if (ma.Interval > max)
                    max = ma.Interval;
            }

            return max;
        }

        /// <summary>
        /// The match is exact and case-sensitive, while CreateDataPoint compares the function in
        /// lower case.
        /// </summary>
        private bool IsDeltaInFunctionList()
        {
            bool bDelta = false;
            foreach (ModelAttribute ma in attributeList)
            {
                if (ma.Function == "delta")
                {
                    bDelta = true;
                    break;
                }
            }

            return bDelta;
        }

        public string PopulateFileDefinition(List<ModelAttribute> attributeList)
        {
            string strFileDef = "";
            string outputParageters = "";
            strFileDef = strFileDef + "@relation Warfarin" + System.Environment.NewLine;
            WarfarinOnWeb.Code.DataAccess.DataAccessHome ac = new DataAccessHome();
            attColumnDetails = ac.GetAttributeColumns();

            foreach (ModelAttribute ma in attributeList)
            {
                foreach (DataRow dr in attColumnDetails.Rows)
                {
                    if (dr[0].ToString().Trim() == ma.ColumnName)
                    {
                        if (!ma.IsOutput)
                        {
                            strFileDef = strFileDef + "@attribute " + ma.AttributeName + " " + dr["ArffType"].ToString().Trim() + System.Environment.NewLine;
                            break;
                        }
                        else
                        {
                            outputParageters = "@attribute " + ma.AttributeName + " " + dr["ArffType"].ToString().Trim() + System.Environment.NewLine;
                            break;
                        }
                    }
                }
            }

            strFileDef = strFileDef + outputParageters;
            strFileDef = strFileDef + "@data";

            return strFileDef;
        }

        /// <summary>
        /// The StreamWriter constructor replaces any existing file at the path.
        /// </summary>
        public void WriteToFile(string arffdata, string arffFilePath)
        {
            TextWriter tw = new StreamWriter(arffFilePath);
            tw.Write(arffdata);
            tw.Close();
            tw.Dispose();
        }

        /// <summary>
        /// Expands the patient's dose records into one row per day. Each record gives its own day
        /// with PDose1; up to the next record's date, later days first take PDose2 to PDose7 until
        /// one is null, then repeat the doses found so far in order. Example: a record on day 1
        /// with PDose1 to PDose3 set and the next on day 10: days 1 to 3 use doses 1,2,3 and days 4
        /// to 9 use 1,2,3,1,2,3. Added days have no INR.
        /// </summary>
        public DataTable CreateDaylyDosageTable(int patientID)
        {
            int i = 0;
            int j = 0;
            int countOfDosageperDay = 0;
            DataRow dr, dr1, dr2;
            DataAccessHome dac1 = new DataAccessHome();
            DataTable dtDose = dac1.GetDoseTable(patientID);

            DataTable dtMaster = GetTableDefinition();
            for (i = 0; i < dtDose.Rows.Count; i++)
            {
                dr1 = dtDose.Rows[i];
                // The last record has no following date, so only its own day is added.
                if (i == dtDose.Rows.Count - 1)
                {

                    dr = dtMaster.NewRow();
                    dr = PopulateDataRow(dr, dr1);

                    dtMaster.Rows.Add(dr);
                }
                else
                {
                    countOfDosageperDay = 0;
                    //Start of copying the row.
                    //To take care of the dates skipped.
                    dr1 = dtDose.Rows[i];
                    dr = dtMaster.NewRow();
                    dr = PopulateDataRow(dr, dr1);
                    dtMaster.Rows.Add(dr);
                    countOfDosageperDay++;

                    dr2 = dtDose.Rows[i + 1];
                    // Gaps are filled only when the next record's date is more than one day later,
                    // so the records are expected in ascending date order.
                    if (Convert.ToDateTime(dr1["ReadingDate"]).AddDays(1) < Convert.ToDateTime(dr2["ReadingDate"]))
                    {
                        DateTime newDate = Convert.ToDateTime(dr1["ReadingDate"]).AddDays(1);
                        //First, acccommodate the dates between. Take the values from the table,
                        //Dose dates that are between Readings are not Null
                        for (j = 2; j <= 7; j++)
                        {
                            if (newDate < Convert.ToDateTime(dr2["ReadingDate"]))
                            {
                                if (dr1["PDose" + j] != System.DBNull.Value)
                                {
                                    countOfDosageperDay++;
                                    //copy the values
                                    dr = dtMaster.NewRow();
                                    // A blank gender becomes "MSG", as in PopulateDataRow.
                                    dr["Gender"] = (dr1["Gender"].ToString().Trim() == "") ? "MSG" : dr1["Gender"].ToString();
                                    if (!Convert.IsDBNull(dr1["Target_INR_High"]))
                                        dr["Target_INR_High"] = Convert.ToSingle(dr1["Target_INR_High"]);
                                    if (!Convert.IsDBNull(dr1["Target_INR_Low"]))
                                        dr["Target_INR_Low"] = Convert.ToSingle(dr1["Target_INR_Low"]);
                                    if (!Convert.IsDBNull(dr1["Date_of_Birth"]))
                                        dr["Date_of_Birth"] = Convert.ToDateTime(dr1["Date_of_Birth"]);
                                    dr["ReadingDate"] = newDate;
                                    dr["INR"] = System.DBNull.Value;
                                    dr["Nominal_INR"] = "";

                                    dr["Dose"] = Convert.ToSingle(dr1["PDose" + j]);

                                    dtMaster.Rows.Add(dr);
                                    newDate = newDate.AddDays(1);
                                }
                                else
                                {
                                    //If next Dose field is Null break
                                    break;
                                }
                            }
                        }

                        //If have not found all the records between readings.
                        //fill it up as per our arguments. duplicate the previous day dose readings
                        while (newDate < Convert.ToDateTime(dr2["ReadingDate"]))
                        {
                            for (int k = 1; k <= countOfDosageperDay; k++)
                            {
                                if (newDate < Convert.ToDateTime(dr2["ReadingDate"]))
                                {
                                    dr = dtMaster.NewRow();
                                    dr["Gender"] = (dr1["Gender"].ToString().Trim() == "") ? "MSG" : dr1["Gender"].ToString();
                                    if (!Convert.IsDBNull(dr1["Target_INR_High"]))
                                        dr["Target_INR_High"] = Convert.ToSingle(dr1["Target_INR_High"]);
                                    if (!Convert.IsDBNull(dr1["Target_INR_Low"]))
                                        dr["Target_INR_Low"] = Convert.ToSingle(dr1["Target_INR_Low"]);
                                    if (!Convert.IsDBNull(dr1["Date_of_Birth"]))
                                        dr["Date_of_Birth"] = Convert.ToDateTime(dr1["Date_of_Birth"]);
                                    if (!Convert.IsDBNull(dr1["ReadingDate"]))
                                        dr["ReadingDate"] = newDate;
                                    dr["INR"] = System.DBNull.Value;
                                    dr["Nominal_INR"] = "";

                                    dr["Dose"] = Convert.ToSingle(dr1["PDose" + k]);

                                    dtMaster.Rows.Add(dr);
                                    newDate = newDate.AddDays(1);
                                }
                                else
                                    break;
                            }
                        }

                    }

                }
            }

            return dtMaster;

        }

        /// <summary>
        /// Builds the empty daily table schema; Date_of_Birth defaults to 01/01/1900 when the
        /// source has none.
        /// </summary>
        private DataTable GetTableDefinition()
        {
            DataTable dt = new DataTable();


            DataColumn dcGender = new DataColumn();
            dcGender.DataType = Type.GetType("System.String");
            dcGender.ColumnName = "Gender";
            dt.Columns.Add(dcGender);
            DataColumn dcDOB = new DataColumn();
            dcDOB.DataType = Type.GetType("System.DateTime");
            dcDOB.ColumnName = "Date_of_Birth";
            dcDOB.DefaultValue = "01/01/1900";
            dt.Columns.Add(dcDOB);

            DataColumn dcTagetINRL = new DataColumn();
            dcTagetINRL.DataType = Type.GetType("System.Single");
            dcTagetINRL.ColumnName = "Target_INR_Low";
            dt.Columns.Add(dcTagetINRL);

            DataColumn dcTagetINRH = new DataColumn();
            dcTagetINRH.DataType = Type.GetType("System.Single");
            dcTagetINRH.ColumnName = "Target_INR_High";
            dt.Columns.Add(dcTagetINRH);

            DataColumn dcReadingDate = new DataColumn();
            dcReadingDate.DataType = Type.GetType("System.DateTime");
            dcReadingDate.ColumnName = "ReadingDate";
            dt.Columns.Add(dcReadingDate);

            DataColumn dcINR = new DataColumn();
            dcINR.DataType = Type.GetType("System.Single");
            dcINR.ColumnName = "INR";
            dt.Columns.Add(dcINR);

            DataColumn dcNominal_INR = new DataColumn();
            dcNominal_INR.DataType = Type.GetType("System.String");
            dcNominal_INR.ColumnName = "Nominal_INR";
            dt.Columns.Add(dcNominal_INR);

            DataColumn dcDose = new DataColumn();
            dcDose.DataType = Type.GetType("System.Single");
            dcDose.ColumnName = "Dose";
            dt.Columns.Add(dcDose);

            return dt;

        }

        /// <summary>
        /// Copies one dose record into a daily row, skipping null source values so the target keeps
        /// its defaults; the row's dose is PDose1, the dose for the record's own date.
        /// </summary>
        private DataRow PopulateDataRow(DataRow drTo, DataRow drFrom)
        {
            drTo["Gender"] = (drFrom["Gender"].ToString().Trim() == "") ? "MSG" : drFrom["Gender"].ToString();
            if (!Convert.IsDBNull(drFrom["Target_INR_High"]))
                drTo["Target_INR_High"] = Convert.ToSingle(drFrom["Target_INR_High"]);
            if (!Convert.IsDBNull(drFrom["Target_INR_Low"]))
                drTo["Target_INR_Low"] = Convert.ToSingle(drFrom["Target_INR_Low"]);
            if (!Convert.IsDBNull(drFrom["Date_of_Birth"]))
                drTo["Date_of_Birth"] = Convert.ToDateTime(drFrom["Date_of_Birth"]);
            if (!Convert.IsDBNull(drFrom["ReadingDate"]))
                drTo["ReadingDate"] = Convert.ToDateTime(drFrom["ReadingDate"]);
            if (!Convert.IsDBNull(drFrom["INR"]))
                drTo["INR"] = Convert.ToSingle(drFrom["INR"]);
            drTo["Nominal_INR"] = drFrom["Nominal_INR"].ToString();
            drTo["Dose"] = Convert.ToSingle(drFrom["PDose1"]);

            return drTo;
        }
    }
}
