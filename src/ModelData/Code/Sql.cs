/*
 * Holds patient, prediction-model, user and dose records as plain mutable objects. Each class
 * keeps private fields behind public get/set properties and has an empty constructor, so callers
 * create an instance and then assign its properties one by one. No property validates or converts
 * its value. Patient, Model and Dose each carry an integer PatientID, and that value is the only
 * field the three share.
 */
using System;
using System.Data.SqlClient;

namespace WarfarinOnWeb.Code.DataAccess
{
    #region Model Object

    /// <summary>
    /// The constructor assigns nothing, so an unset DOB or DateOfOperation stays at
    /// DateTime.MinValue and unset strings stay null.
    /// </summary>
    public class Patient
    {
        int patientID;
        string fullName;
        string gender;
        DateTime dOB;
        /// <summary>
        /// The low and high INR targets are independent floats, and nothing keeps TargetINRLow at
        /// or below TargetINRHigh; code that tests a reading against this range cannot rely on the
        /// order.
        /// </summary>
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

    /// <summary>
    /// Model stores a saved model's file name with its type, algorithm and accuracy; the class
    /// itself never opens or writes that file.
    /// </summary>
    public class Model
    {
        int modelID;
        int patientID;
        /// <summary>
        /// CreatedBy is a bare integer rather than a User reference, so finding the creator takes a
        /// separate lookup.
        /// </summary>
        int createdBy;
        DateTime dateCreated;
        DateTime dateUpdated;
        string modelFileName;
        string modelType;
        string algorithm;
        /// <summary>
        /// AccuracyLevel is an unrestricted float, and no scale or range is enforced here.
        /// </summary>
        float accuracyLevel;
        /// <summary>
        /// Defaults to false when never assigned.
        /// </summary>
        bool useInPrediction;

        public Model()
        { }

        public int ModelID
        {
            get { return modelID; }
            set { modelID = value; }
        }

        public int PatientID
        {
            get { return patientID; }
            set { patientID = value; }
        }

        public int CreatedBy
        {
            get { return createdBy; }
            set { createdBy = value; }
        }

        public DateTime DateCreated
        {
            get { return dateCreated; }
            set { dateCreated = value; }
        }

        public DateTime DateUpdated
        {
            get { return dateUpdated; }
            set { dateUpdated = value; }
        }

        public string ModelFileName
        {
            get { return modelFileName; }
            set { modelFileName = value; }
        }

        public string ModelType
        {
            get { return modelType; }
            set { modelType = value; }
        }

        public string Algorithm
        {
            get { return algorithm; }
            set { algorithm = value; }
        }

        public float AccuracyLevel
        {
            get { return accuracyLevel; }
            set { accuracyLevel = value; }
        }

        public bool UseInPrediction
        {
            get { return useInPrediction; }
            set { useInPrediction = value; }
        }
    }

    /// <summary>
    /// User is keyed by PersonID rather than a patient id. Type and UserCode are free strings, and
    /// no list of allowed values is checked.
    /// </summary>
    public class User
    {
        int personID;
        string firstName;
        string surName;
        string type;
        string userCode;

        public User()
        { }

        public int PersonID
        {
            get { return personID; }
            set { personID = value; }
        }

        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }

        public string SurName
        {
            get { return surName; }
            set { surName = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string UserCode
        {
            get { return userCode; }
            set { userCode = value; }
        }
    }

    /// <summary>
    /// Dose pairs one INR reading taken on ReadingDate with seven per-day amounts. The amounts are
    /// separate fields, Day1 through Day7, rather than a collection, so code that walks the week
    /// must name each property.
    /// </summary>
    public class Dose
    {
        int patientID;
        DateTime readingDate;
        /// <summary>
        /// INR is a float and NINR is a string, so the two can hold different forms of value;
        /// neither is derived from the other here.
        /// </summary>
        float iNR;
        string nINR;
        /// <summary>
        /// Each day amount defaults to 0 when unset, which looks the same as an explicit zero.
        /// </summary>
        float day1;
        float day2;
        float day3;
        float day4;
        float day5;
        float day6;
        float day7;

        public Dose()
        { }

        public int PatientID
        {
            get { return patientID; }
            set { patientID = value; }
        }

        public DateTime ReadingDate
        {
            get { return readingDate; }
            set { readingDate = value; }
        }

        public float INR
        {
            get { return iNR; }
            set { iNR = value; }
        }

        public string NINR
        {
            get { return nINR; }
            set { nINR = value; }
        }

        public float Day1
        {
            get { return day1; }
            set { day1 = value; }
        }

        public float Day2
        {
            get { return day2; }
            set { day2 = value; }
        }

        public float Day3
        {
            get { return day3; }
            set { day3 = value; }
        }

        public float Day4
        {
            get { return day4; }
            set { day4 = value; }
        }

        public float Day5
        {
            get { return day5; }
            set { day5 = value; }
        }

        public float Day6
        {
            get { return day6; }
            set { day6 = value; }
        }

        public float Day7
        {
            get { return day7; }
            set { day7 = value; }
        }
    }
    #endregion

}
