using System;
using System.Data.SqlClient;

namespace WarfarinOnWeb.Code.DataAccess
{
    #region Model Object

    public class Patient
    {
        int patientID;
        string fullName;
        string gender;
        DateTime dOB;
        float targetINRLow;
        float targetINRHigh;
        DateTime dateOfOperation;
        string valveType;

        public Patient()
        { }

        public int PatientID
        {
            get { return patientID; }
            set { patientID = value; }
        }



        public string FullName
        {
            get { return fullName; }
            set { fullName = value; }
        }



        public string Gender
        {
            get { return gender; }
            set { gender = value; }
        }



        public DateTime DOB
        {
            get { return dOB; }
            set { dOB = value; }
        }



        public float TargetINRLow
        {
            get { return targetINRLow; }
            set { targetINRLow = value; }
        }



        public float TargetINRHigh
        {
            get { return targetINRHigh; }
            set { targetINRHigh = value; }
        }



        public DateTime DateOfOperation
        {
            get { return dateOfOperation; }
            set { dateOfOperation = value; }
        }


        public string ValveType
        {
            get { return valveType; }
            set { valveType = value; }
        }
    }
    #endregion

}
