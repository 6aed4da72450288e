using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;
using System.Diagnostics;
using System.Web.Hosting;

namespace WarfarinOnWeb.Code.DataAccess
{
    /// <summary>
    /// Each method opens its own connection from the "WarfarinSqlServer" connection string and
    /// wraps even plain reads in a transaction. Most methods write a SqlException to debug output
    /// and return an empty list, an empty table or a default object. Only InsertNewModel,
    /// UpdateModel and FlagModelToUseInPrediction pass the error on.
    /// </summary>
    public class DataAccessHome
    {
        #region Access to database for create prediction and read Inr purposes
        // method that gets the password of a user
        public string GetPassword(string userCode)
        {
            // The empty string is returned only when a SqlException is caught.
            string password = "";

            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("GetPassword", conn))
                {
                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //select login parameter
                    cmd.Parameters.Add(new SqlParameter("UserCode", userCode));

                    //begin transaction
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //call sql query
                    try
                    {
                        // If no row comes back, ExecuteScalar gives null, so password becomes
                        // null, not "". A NULL column value makes the cast throw
                        // InvalidCastException. That is not caught here, and the open transaction
                        // is rolled back when the connection is disposed.
                        password = (string)cmd.ExecuteScalar();
                        //if no error occured, commit the transaction
                        transaction.Commit();
                    }
                    catch (SqlException ex)
                    {
                        //if error occured, rollback the transaction
                        transaction.Rollback();
                        System.Diagnostics.Debug.WriteLine(ex.Message);
                    }
                }
            }
            return password;
        }

        // method that gets a user
        public User GetUser(string userCode)
        {
            // SqlDataReader to query sql server
            //declase DataReader (read-only, forward-only result set)
            SqlDataReader reader = null;

            // On a caught SqlException this object is returned with its default field values, and
            // UserCode is left unset.
            User user = new User();

            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("GetPerson", conn))
                {
                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //select login parameter
                    cmd.Parameters.Add(new SqlParameter("UserCode", userCode));

                    //begin transaction
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //call sql query
                    try
                    {
                        reader = cmd.ExecuteReader();

                        // With no matching row, Read returns false and GetInt32 then throws
                        // InvalidOperationException. That is not a SqlException, so it reaches the
                        // caller after the finally block has run.
                        reader.Read();
                        // Column order is PersonID, FirstName, SurName, Type. None of them may be
                        // NULL, since the Get calls throw on NULL.
                        user.PersonID = reader.GetInt32(0);
                        user.FirstName = reader.GetString(1);
                        user.SurName = reader.GetString(2);
                        user.Type = reader.GetString(3);
                        user.UserCode = userCode;
                    }
                    catch (SqlException ex)
                    {
                        transaction.Rollback();
                        System.Diagnostics.Debug.WriteLine(ex.Message);
                    }
                    finally
                    {
                        //Close SqlDataReader
                        if (reader != null)
                        {
                            // The reader is closed before the commit below because a connection
                            // cannot commit while a reader is still open on it. After Rollback,
                            // transaction.Connection is null, and that is what the commit check
                            // reads.
                            reader.Close();
                            reader.Dispose();
                        }
                        //commit unless the catch has rolled the transaction back
                        if (transaction.Connection != null) transaction.Commit();
                    }
                }
            }
            return user;
        }
        #endregion

        #region Access to database in dose and sqldatareader in place of idatareader
        //this method gets all the patient list under a particular person (by person id),
        //only patients data that has data associated for doctor id making additional input variables (used in creaate model)
        //only patients data that has model associated for doctor id making predictions (used in create prediction)
        public List<Patient> GetPatientList(int personID, string toMake)
        {
            List<Patient> patientList = new List<Patient>();

            // SqlDataReader to query sql server
            //declase DataReader (read-only, forward-only result set)
            SqlDataReader reader = null;

            int modelCount = 0;

            // Only the exact, case-sensitive "prediction" sends 1. Any other value, null included,
            // sends 0.
            if (toMake == "prediction")
                modelCount = 1;
            else
                modelCount = 0;
                

            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("GetPatientListByPerson", conn))
                {
                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //select person and model count parameters
                    cmd.Parameters.Add(new SqlParameter("PersonID", personID));
                    // Passed as an int variable on purpose: a literal 0 here would bind to the
                    // SqlParameter(string, SqlDbType) overload and not be sent as a value.
                    cmd.Parameters.Add(new SqlParameter("ModelCount", modelCount));

                    //begin transaction
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //call sql query
                    try
                    {
                        // Only OleDbException is caught below. A SqlException from this read is
                        // not caught, and it passes to the caller once the finally block has run.
                        reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            Patient patient = new Patient();
                            patient.PatientID = reader.GetInt32(0);
                            // String plus char concatenates, so "Ann" and "Lee" give "Ann Lee".
                            // Neither name column may be NULL.
                            patient.FullName = reader.GetString(1) + ' ' + reader.GetString(2);
                            patient.Gender = reader.GetString(3);
                            patient.DOB = reader.GetDateTime(4);
                            // GetDouble needs a float column; the value is narrowed to single
                            // precision.
                            patient.TargetINRLow = (float)reader.GetDouble(5);
                            patient.TargetINRHigh = (float)reader.GetDouble(6);
                            patient.DateOfOperation = reader.GetDateTime(7);
                            patient.ValveType = reader.GetString(8);
                            patientList.Add(patient);
                        }
                    }
                    catch (System.Data.OleDb.OleDbException ex)
                    {
                        transaction.Rollback();
                        System.Diagnostics.Debug.WriteLine(ex.Message);
                    }
                    finally
                    {
                        //Close SqlDataReader
                        if (reader != null)
                        {
                            reader.Close();
                            reader.Dispose();
                        }
                        transaction.Commit();
                    }
                }
            }

            return patientList;
        }

        // this method gets the dose table by a given patient id
        public DataTable GetDoseTable(int patientID)
        {
            // SqlDataReader to query sql server
            //declase DataReader (read-only, forward-only result set)
            SqlDataReader reader = null;
            //declase Dataset (fill readable/writable row of data from result set returned by
            DataSet ds = new DataSet();
            // The table is added before loading, so Tables[0] always exists. It is returned empty
            // when the query fails.
            ds.Tables.Add("DoseTable");

            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("GetDosesByPatient", conn))
                {
                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //select PatientID parameter
                    cmd.Parameters.Add(new SqlParameter("PatientID", patientID));

                    //begin transaction
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //try block to catch potential error
                    try
                    {

                        // No rollback on error here; the commit in the finally ends the
                        // transaction either way.
                        reader = cmd.ExecuteReader();

                        //LoadOption:
                        //OverwriteChanges:
                        //incoming values are written to both the current and the original values,
                        //and the row state is set to Unchanged.
                        ds.Load(reader, LoadOption.OverwriteChanges, "DoseTable");
                    }
                    catch (SqlException ex)
                    {
                        System.Diagnostics.Debug.Write(ex.Message);
                    }
                    finally
                    {
                        //Close SqlDataReader
                        if (reader != null)
                        {
                            reader.Close();
                            reader.Dispose();
                        }
                        transaction.Commit();
                    }
                }
            }

            return ds.Tables[0];
        }

        // this method gets a list of dose by patient
        public List<Dose> GetDoseList(int patientID)
        {
            // SqlDataReader to query sql server
            //declase DataReader (read-only, forward-only result set)
            SqlDataReader reader = null;

            List<Dose> dosageList = new List<Dose>();

            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                // Same procedure as GetDoseTable, so both rely on one column order: PatientID,
                // ReadingDate, INR, NINR, then the seven day doses.
                using (SqlCommand cmd = new SqlCommand("GetDosesByPatient", conn))
                {
                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //select PatientID parameter
                    cmd.Parameters.Add(new SqlParameter("PatientID", patientID));

                    //begin transaction
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //try block to catch potential error
                    try
                    {

                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            Dose dose = new Dose();
                            // Columns 0 to 3 are read without a null check, so they must never be
                            // NULL in the result.
                            dose.PatientID = reader.GetInt32(0);
                            dose.ReadingDate = reader.GetDateTime(1);
                            dose.INR = (float)reader.GetDouble(2);
                            dose.NINR = reader.GetString(3);
                            // A NULL day column leaves that DayN unassigned, so it keeps whatever
                            // value Dose gives it on creation.
                            if (!Convert.IsDBNull(reader[4])) dose.Day1 = (float)reader.GetDouble(4);
                            if (!Convert.IsDBNull(reader[5])) dose.Day2 = (float)reader.GetDouble(5); ;
                            if (!Convert.IsDBNull(reader[6])) dose.Day3 = (float)reader.GetDouble(6); ;
                            if (!Convert.IsDBNull(reader[7])) dose.Day4 = (float)reader.GetDouble(7); ;
                            if (!Convert.IsDBNull(reader[8])) dose.Day5 = (float)reader.GetDouble(8); ;
                            if (!Convert.IsDBNull(reader[9])) dose.Day6 = (float)reader.GetDouble(9); ;
                            if (!Convert.IsDBNull(reader[10])) dose.Day7 = (float)reader.GetDouble(10);
                            dosageList.Add(dose);
                        }
                    }
                    catch (SqlException ex)
                    {
                        System.Diagnostics.Debug.Write(ex.Message);
                    }
                    finally
                    {
                        //Close SqlDataReader
                        if (reader != null)
                        {
                            reader.Close();
                            reader.Dispose();
                        }
                        transaction.Commit();
                    }
                }
            }

            return dosageList;
        }
        #endregion

        #region Access to xml file in Predict and Model
        //this method gets the attributes containing record
        public DataTable GetAttributeColumns()
        {
            DataTable attributeTable = null;
            // ApplicationPhysicalPath ends with a path separator, so the relative part is appended
            // without one of its own.
            string xmlfile = HostingEnvironment.ApplicationPhysicalPath + @"App_Data/AttributeColumns.xml";
            DataSet ds = new DataSet();
            // The stream is opened before the try, so a missing or locked file throws straight to
            // the caller; the finally only closes a stream that exists.
            FileStream fs = new FileStream(xmlfile, FileMode.Open, FileAccess.Read);
                 
            try
            {
                ds.ReadXml(fs);
                // ReadXml infers the tables from the file; the attribute records must be the first
                // table it builds. If the read fails, null is returned.
                attributeTable = ds.Tables[0];
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.Write(e.ToString());
            }
            finally
            {
                fs.Close();
            }

            return attributeTable;
        }

        //this method gets the attributes containing record with target var's uselevel function and model type input vars 'usedBy
        public DataTable GetAttributeColumns(string applyFunction, string usedByModelType)
        {
            bool flag = false;
            DataTable attributeTable = null;
            string xmlfile = HostingEnvironment.ApplicationPhysicalPath + @"App_Data/AttributeColumns.xml";
            DataSet ds = new DataSet();
            // The stream is opened before the try, so a missing or locked file throws straight to
            // the caller without a debug message.
            FileStream fs = new FileStream(xmlfile, FileMode.Open, FileAccess.Read);

            try
            { 
                ds.ReadXml(fs);
                attributeTable = ds.Tables[0];

                // Rows are deleted while this loop runs, so i is stepped back by hand to look at
                // the row that moves into a deleted row's place. This relies on Delete removing
                // the row from Rows, so the next row takes over the freed index.
                for (int i = 0; i < attributeTable.Rows.Count; i++)
                {
                    //since enter is used to control the delete, every loop through  is a
                    //'break when flag = true' loop cycle.
                    //therefore, this will serve to hold back the itterator at 1
                    //prior to the last cycle of the loop for a true evaluation
                    if (i == 1 && flag == true)
                    {
                        // A delete at index 0 leaves i at 0, the loop raises it to 1, and this
                        // step brings it back to 0 so the new first row is checked. For rows A, B,
                        // C where A fails: A goes, B becomes row 0, and B is read next. After a
                        // delete at index 1 this step also fires, so row 0 is checked a second
                        // time; it passed before and passes again.
                        i--;
                        flag = false;
                    }

                    // Only the row values are trimmed and lowercased, so applyFunction and
                    // usedByModelType must be passed in lower case with no surrounding spaces;
                    // otherwise no row matches and every row is deleted. A UsedByModelType of
                    // "all" keeps the row for any model type.
                    DataRow rowToEvaluate = attributeTable.Rows[i];

                    //ApplyFunction: 
                    //if apply function is applyfunction parameter
                    //and usedByModelType is either the usedByModelType parameter
                    //or all

                    if ((rowToEvaluate["ApplyFunction"].ToString().Trim().ToLower() != applyFunction) ||
                        (rowToEvaluate["UsedByModelType"].ToString().Trim().ToLower() != "all" &&
                        rowToEvaluate["UsedByModelType"].ToString().Trim().ToLower() != usedByModelType))
                    {

                        // After a delete at i above 0, the i-- below and the loop's i++ land on
                        // the same index, which now holds the next row. With 6 rows, deleting
                        // index 3 leaves 5, and the next pass reads the new index 3.
                        attributeTable.Rows[i].Delete();

                        //once row is deleted, a return to index 0 is NOT warranted when index is zero
                        if (i != 0) i--;

                        // flag marks a delete for the index 0 case handled at the top of the loop,
                        // and only that check clears it.
                        flag = true;
                    }

                }
                return attributeTable;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.Write(e.ToString());
            }
            finally
            {
                fs.Close();
            }

            // Reached only after an exception: attributeTable is null if ReadXml or Tables[0]
            // failed, or partly filtered if the error came inside the loop.
            return attributeTable;
        }
        #endregion

        #region retreive doses by patient id and number of last readings
        // this method only gets a # of last dosage readings instead of all
        public DataTable GetDoseTable(int patientID, int noLastReadings)
        {
            // SqlDataReader to query sql server
            //declase DataReader (read-only, forward-only result set)
            SqlDataReader reader = null;
            //declase Dataset (fill readable/writable row of data from result set returned by
            DataSet ds = new DataSet();
            // The table is added before loading, so Tables[0] always exists. It is returned empty
            // when the query fails.
            ds.Tables.Add("DoseTable");

            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("GetDosesByPatientAndNoLastReadings", conn))
                {
                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //select PatientID parameter
                    cmd.Parameters.Add(new SqlParameter("PatientID", patientID));
                    // The count is passed through unchanged; how many rows come back for it is up
                    // to the procedure.
                    cmd.Parameters.Add(new SqlParameter("NoLastReadings", noLastReadings));

                    //begin transaction
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //try block to catch potential error
                    try
                    {

                        reader = cmd.ExecuteReader();

                        //LoadOption:
                        //OverwriteChanges:
                        //incoming values are written to both the current and the original values,
                        //and the row state is set to Unchanged.
                        ds.Load(reader, LoadOption.OverwriteChanges, "DoseTable");
                    }
                    catch (SqlException ex)
                    {
                        System.Diagnostics.Debug.Write(ex.Message);
                    }
                    finally
                    {
                        //Close SqlDataReader
                        if (reader != null)
                        {
                            reader.Close();
                            reader.Dispose();
                        }
                        transaction.Commit();
                    }
                }
            }

            return ds.Tables[0];
        }
        #endregion

        #region Update patient list with at least 1 dose (used in predict page)
        public List<int> PatientList()
        {
            SqlDataReader reader = null;
            List<int> patientList = new List<int>();

            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("PatientDoseCount", conn))
                {

                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //begin transaction
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //try block to catch potential error
                    try
                    {
                        reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            // Only column 0 is read, one id per row. Duplicate ids are not
                            // removed.
                            patientList.Add(reader.GetInt32(0));
                        }
                    }
                    catch (SqlException ex)
                    {
                        System.Diagnostics.Debug.Write(ex.Message);
                    }
                    finally
                    {
                        //Close SqlDataReader
                        if (reader != null)
                        {
                            reader.Close();
                            reader.Dispose();
                        }
                        transaction.Commit();
                    }
                }
            }//finished with conn.open

            return patientList;
        }
        #endregion

        //method to get attributes list
        public List<ModelAttribute> GetAttributeList(int modelID)
        {
            List<ModelAttribute> attributeList = new List<ModelAttribute>();

            // SqlDataReader to query sql server
            //declase DataReader (read-only, forward-only result set)
            SqlDataReader reader = null;

            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("GetAttributeList", conn))
                {
                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //select ModelID parameter
                    cmd.Parameters.Add(new SqlParameter("ModelID", modelID));

                    //begin transaction
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //try block to catch potential error
                    try
                    {

                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // Columns must come in constructor order: ColumnName, AttributeName,
                            // Function, Interval, IsOutput. A NULL in any of them throws.
                            ModelAttribute attribute = new ModelAttribute(reader.GetString(0), reader.GetString(1), reader.GetString(2), reader.GetInt32(3), reader.GetBoolean(4));
                            attributeList.Add(attribute);
                        }
                    }
                    catch (SqlException ex)
                    {
                        System.Diagnostics.Debug.Write(ex.Message);
                    }
                    finally
                    {
                        //Close SqlDataReader
                        if (reader != null)
                        {
                            reader.Close();
                            reader.Dispose();
                        }
                        transaction.Commit();
                    }
                }
            }

            return attributeList;
        }

        //inserts a new model with its attribute list
        public int InsertNewModel(Model model, List<ModelAttribute> attributeList)
        {
            // Convert.ToInt32 turns a null scalar into 0, so the procedure must return the new id
            // as its first column. Otherwise the attributes are inserted with ModelID 0.
            int modelID = 0;
            // Declared outside the using block so the same transaction still covers the attribute
            // inserts after the first command is disposed.
            SqlTransaction transaction;

            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("InsertModel", conn))
                {
                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    // A null string property makes its parameter count as not supplied. The
                    // procedure then rejects the call unless it has a default for that parameter.
                    cmd.Parameters.Add(new SqlParameter("PatientID", model.PatientID));
                    cmd.Parameters.Add(new SqlParameter("MadeByPerson", model.CreatedBy));
                    cmd.Parameters.Add(new SqlParameter("ModelFileName", model.ModelFileName));
                    cmd.Parameters.Add(new SqlParameter("ModelType", model.ModelType));
                    cmd.Parameters.Add(new SqlParameter("Algorithm", model.Algorithm));
                    cmd.Parameters.Add(new SqlParameter("AccuracyLevel", model.AccuracyLevel));

                    //begin transaction
                    transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //try block to catch potential error
                    try
                    {
                        //executescalar:
                        //Summary:
                        //Executes the query, and returns the first column of the first row in the
                        //result set returned by the query. Additional columns or rows are ignored.
                        //Returns:
                        //The first column of the first row in the result set, or a null reference
                        //(Nothing in Visual Basic) if the result set is empty.
                        modelID = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    catch (SqlException ex)
                    {
                        transaction.Rollback();
                        System.Diagnostics.Debug.Write(ex.Message);
                        // After the rollback the error is rethrown, so no attribute insert is
                        // tried and the caller sees the failure.
                        throw;

                    }
                }

                // An empty list commits the model row alone, with no attributes.
                foreach (ModelAttribute item in attributeList)
                {
                    using (SqlCommand cmd = new SqlCommand("InsertAttribute", conn))
                    {
                        //we tell sql that the command is a store procedure
                        cmd.CommandType = CommandType.StoredProcedure;

                        //select attribute parameters
                        cmd.Parameters.Add(new SqlParameter("ModelID", modelID));
                        cmd.Parameters.Add(new SqlParameter("ColumnName", item.ColumnName));
                        cmd.Parameters.Add(new SqlParameter("AttributeName", item.AttributeName));
                        cmd.Parameters.Add(new SqlParameter("FunctionName", item.Function));
                        cmd.Parameters.Add(new SqlParameter("Interval", item.Interval));
                        cmd.Parameters.Add(new SqlParameter("IsOutput", item.IsOutput));

                        // Each attribute insert joins the model's transaction, so the model and
                        // its attributes are committed together or not at all.
                        cmd.Transaction = transaction;

                        //try block to catch potential error
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (SqlException ex)
                        {
                            transaction.Rollback();
                            System.Diagnostics.Debug.Write(ex.Message);
                            throw;
                        }
                    }
                }

                // Single commit for the model and all attributes. An exception other than
                // SqlException skips both Rollback and Commit, and the pending transaction is
                // rolled back when the connection is disposed.
                transaction.Commit();
            }
            return modelID;
        }

        // GetModelList returns the list of models of a patient
        public List<Model> GetModelList(int patientID)
        {
            // SqlDataReader to query sql server
            //declase DataReader (read-only, forward-only result set)
            SqlDataReader reader = null;
            List<Model> modelList = new List<Model>();

            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("GetModelList", conn))
                {
                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //select PatientID parameter
                    cmd.Parameters.Add(new SqlParameter("PatientID", patientID));

                    //begin transaction
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //try block to catch potential error
                    try
                    {

                        //executereader:
                        //Summary:
                        //Sends the System.Data.SqlClient.SqlCommand.CommandText to the System.Data.SqlClient.SqlCommand.Connection
                        //and builds a System.Data.SqlClient.SqlDataReader.
                        //Returns:
                        //System.Data.SqlClient.SqlDataReader.
                        reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            Model model = new Model();
                            // Columns 2, 3 and 5 are not read, and these indexes differ from
                            // GetModel. GetModelTable loads every column of this same procedure.
                            model.ModelID = reader.GetInt32(0);
                            model.PatientID = reader.GetInt32(1);
                            model.CreatedBy = reader.GetInt32(4);
                            model.DateCreated = reader.GetDateTime(6);
                            // DateUpdated may be NULL; it is then left at the Model default.
                            if (!Convert.IsDBNull(reader[7])) model.DateUpdated = reader.GetDateTime(7);
                            model.ModelFileName = reader.GetString(8);
                            model.ModelType = reader.GetString(9);
                            model.Algorithm = reader.GetString(10);
                            model.AccuracyLevel = (float)reader.GetDouble(11);
                            model.UseInPrediction = reader.GetBoolean(12);
                            modelList.Add(model);
                        }
                    }
                    catch (SqlException ex)
                    {
                        System.Diagnostics.Debug.Write(ex.Message);
                    }
                    finally
                    {
                        //Close SqlDataReader
                        if (reader != null)
                        {
                            reader.Close();
                            reader.Dispose();
                        }
                        transaction.Commit();
                    }
                }
            }

            return modelList;
        }

        //GetModelTable
        public DataTable GetModelTable(int patientID)
        {
            // SqlDataReader to query sql server
            //declase DataReader (read-only, forward-only result set)
            SqlDataReader reader = null;
            //declase Dataset (fill readable/writable row of data from result set returned by
            DataSet ds = new DataSet();
            // The table is added before loading, so Tables[0] always exists. It is returned empty
            // when the query fails.
            ds.Tables.Add("ModelTable");

            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                // Same procedure as GetModelList, but every returned column is loaded as is.
                using (SqlCommand cmd = new SqlCommand("GetModelList", conn))
                {
                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //select PatientID parameter
                    cmd.Parameters.Add(new SqlParameter("PatientID", patientID));

                    //begin transaction
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //try block to catch potential error
                    try
                    {

                        //executereader:
                        //Summary:
                        //Sends the System.Data.SqlClient.SqlCommand.CommandText to the System.Data.SqlClient.SqlCommand.Connection
                        //and builds a System.Data.SqlClient.SqlDataReader.
                        //Returns:
                        //System.Data.SqlClient.SqlDataReader.
                        reader = cmd.ExecuteReader();

                        //LoadOption:
                        //OverwriteChanges:
                        //incoming values are written to both the current and the original values,
                        //and the row state is set to Unchanged.
                        ds.Load(reader, LoadOption.OverwriteChanges, "ModelTable");
                    }
                    catch (SqlException ex)
                    {
                        System.Diagnostics.Debug.Write(ex.Message);
                    }
                    finally
                    {
                        //Close SqlDataReader
                        if (reader != null)
                        {
                            reader.Close();
                            reader.Dispose();
                        }
                        transaction.Commit();
                    }
                }
            }

            return ds.Tables[0];
        }

        //get that model
        public Model GetModel(int modelID)
        {
            // SqlDataReader to query sql server
            //declase DataReader (read-only, forward-only result set)
            SqlDataReader reader = null;

            Model model = new Model();

            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("GetModel", conn))
                {
                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //select ModelID parameter
                    cmd.Parameters.Add(new SqlParameter("ModelID", modelID));

                    //begin transaction
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //call sql query
                    try
                    {
                        reader = cmd.ExecuteReader();

                        // With no matching row, Read returns false and the Get calls throw
                        // InvalidOperationException. That reaches the caller after the finally
                        // block has run, since only SqlException is caught.
                        reader.Read();
                        model.ModelID = reader.GetInt32(0);
                        model.PatientID = reader.GetInt32(1);
                        model.CreatedBy = reader.GetInt32(2);
                        model.DateCreated = reader.GetDateTime(3);
                        // DateUpdated may be NULL; it is then left at the Model default.
                        if (!Convert.IsDBNull(reader[4])) model.DateUpdated = reader.GetDateTime(4);
                        model.ModelFileName = reader.GetString(5);
                        model.ModelType = reader.GetString(6);
                        model.Algorithm = reader.GetString(7);
                        model.AccuracyLevel = (float)reader.GetDouble(8);
                        model.UseInPrediction = reader.GetBoolean(9);
                    }
                    catch (SqlException ex)
                    {
                        System.Diagnostics.Debug.Write(ex.Message);
                        transaction.Rollback();
                    }
                    finally
                    {
                        //Close SqlDataReader
                        if (reader != null)
                        {
                            // The reader is closed before any commit, since the connection cannot
                            // commit while it is open.
                            reader.Close();
                            reader.Dispose();
                        }
                        //commit unless the catch has rolled the transaction back
                        if (transaction.Connection != null) transaction.Commit();
                    }
                }
            }
            return model;
        }

        // this method inserts a reading to the database
        public int InsertOrUpdateReading(int patientID, float inr, int period)
        {
            // Stays 0 when a SqlException is caught and rolled back. The caller cannot tell that
            // apart from a call that changed no rows.
            int affectedRow = 0;

            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("InsertReading", conn))
                {
                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //insert reading parameter
                    cmd.Parameters.Add(new SqlParameter("PatientID", patientID));
                    // A float value is sent as a SQL real parameter.
                    cmd.Parameters.Add(new SqlParameter("Inr", inr));
                    cmd.Parameters.Add(new SqlParameter("Period", period));

                    //begin transaction
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //call sql query
                    try
                    {
                        // If the procedure sets NOCOUNT on, ExecuteNonQuery returns -1 and not a
                        // row count.
                        affectedRow = cmd.ExecuteNonQuery();
                        transaction.Commit();
                    }
                    catch (SqlException ex)
                    {
                        System.Diagnostics.Debug.Write(ex.Message);
                        transaction.Rollback();
                    }
                }
            }
            return affectedRow;
        }

        //.....................features of a Model.............................

        // this method updates a model record
        public void UpdateModel(int modelID, float accuracyLevel)
        {
            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                using (SqlCommand cmd = new SqlCommand("UpdateModel", conn))
                {
                    //we tell sql that the command is a store procedure
                    cmd.CommandType = CommandType.StoredProcedure;

                    //update model parameter
                    cmd.Parameters.Add(new SqlParameter("ModelID", modelID));
                    cmd.Parameters.Add(new SqlParameter("AccuracyLevel", accuracyLevel));

                    //begin transaction
                    SqlTransaction transaction = conn.BeginTransaction();
                    cmd.Transaction = transaction;

                    //call sql query
                    try
                    {
                        cmd.ExecuteNonQuery();
                        transaction.Commit();
                    }
                    catch (SqlException ex)
                    {
                        System.Diagnostics.Debug.Write(ex.Message);
                        transaction.Rollback();
                        // Rethrown after the rollback, so the caller sees the failure.
                        throw;
                    }

                }

            }
        }

        // this method flags the models to use in prediction
        public void FlagModelToUseInPrediction(int patientID, System.Collections.ArrayList modelIdList)
        {
            //sql connection in using will auto dispose of the connection
            using (SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["WarfarinSqlServer"].ConnectionString))
            {
                conn.Open();

                // One transaction covers the reset and every re-flag. A failure part way leaves
                // the flags as they were before the call.
                SqlTransaction transaction = conn.BeginTransaction();

                // reset all usepredict for an individual patient to 0 first
                using (SqlCommand cmd = new SqlCommand("Update Model set UseInPrediction=0 where PatientId=@PatientID", conn))
                {
                    // Every model of the patient is cleared before the listed ones are set, so
                    // only the listed models end up flagged. An empty list clears them all.
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add(new SqlParameter("PatientID", patientID));
                    cmd.Transaction = transaction;

                    //call sql query
                    try
                    {
                        cmd.ExecuteNonQuery();
                    }
                    catch (SqlException ex)
                    {
                        System.Diagnostics.Debug.Write(ex.Message);
                        transaction.Rollback();
                        throw;
                    }
                }

                // update based on model id to 1
                foreach (int modelID in modelIdList)
                {
                    // foreach unboxes each ArrayList element to int. A non-int element throws
                    // InvalidCastException, which is not caught; the reset is then rolled back
                    // when the connection is disposed.
                    using (SqlCommand cmd = new SqlCommand("UpdateUseInPrediction", conn))
                    {
                        //we tell sql that the command is a store procedure
                        cmd.CommandType = CommandType.StoredProcedure;

                        //update model parameter
                        cmd.Parameters.Add(new SqlParameter("modelID", modelID));
                        cmd.Parameters.Add(new SqlParameter("PatientID", patientID));

                        cmd.Transaction = transaction;

                        //call sql query
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (SqlException ex)
                        {
                            System.Diagnostics.Debug.Write(ex.Message);
                            transaction.Rollback();
                            throw;
                        }
                    }
                }

                // Reached only if the reset and every update succeeded.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Algorithm and AccuracyLevel are not set here, yet InsertNewModel sends both. They keep
        /// the Model defaults unless the caller assigns them.
        /// </summary>
        public Model CreateModelObject(int patientID, int createdBy, string modelFileName, string modelType)
        {
            Model newModel = new Model();
            newModel.PatientID = patientID;
            newModel.CreatedBy = createdBy;
            newModel.ModelFileName = modelFileName;
            newModel.ModelType = modelType;

            return newModel;
        }

    }

    /// <summary>
    /// One attribute of a model. The constructor order matches the columns read in
    /// GetAttributeList, and the properties feed the InsertAttribute parameters.
    /// </summary>
    public class ModelAttribute
    {
        private string columnName;
        private string attributeName;
        private string function;
        private int interval;
        private bool isOutput;

        public ModelAttribute(string columnName, string attributeName, string function, int interval, bool isOutput)
        {
            ColumnName = columnName;
            Function = function;
            Interval = interval;
            IsOutput = isOutput;
            this.attributeName = attributeName;
        }

        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }

        public string Function
        {
            get { return function; }
            set { function = value; }
        }

        public int Interval
        {
            get { return interval; }
            set { interval = value; }
        }

        public bool IsOutput
        {
            get { return isOutput; }
            set { isOutput = value; }
        }

        public string AttributeName
        {
            get { return attributeName; }
            set { attributeName = value; }
        }
    }
}
