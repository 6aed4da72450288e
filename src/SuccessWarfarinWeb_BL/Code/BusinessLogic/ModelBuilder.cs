using System;
using System.Collections.Generic;
using WarfarinOnWeb.Code.DataAccess;
using System.Web;
using System.Diagnostics;
using System.Collections;
using System.Web.Hosting;
using System.IO;

namespace WarfarinOnWeb.Code.BusinessLogic
{
    public class ModelBuilder
    {
        string modelDirectoryPath = HostingEnvironment.ApplicationPhysicalPath + "App_Data/Model/";
        string arffFilePath = HostingEnvironment.ApplicationPhysicalPath + "App_Data/Test.arff";

        public ModelBuilder()
        { }

        #region ModelBuilding behavior

        /* Automaticly creates a model based on the given parameters
         * Returns true or if it is succesful and returns false if it fails.
         */

        public bool CreateModel(int patientID, int createdBy, string modelType, List<ModelAttribute> attributeList, ArrayList algorithms)
        {
            bool blRetValue = false;
            try
            {
                //Generates a new model object
                WarfarinOnWeb.Code.DataAccess.DataAccessHome ac = new DataAccessHome();
                Model m = ac.CreateModelObject(patientID, createdBy, "", modelType);
                DataPointGenerator d = new DataPointGenerator(m, attributeList);

                string arffdata = d.GenerateData();
                WekaUtil wu = new WekaUtil();

                //Connects to the database. Creates all necessary entries in the database
                FileInfo fi;
                foreach (string alg in algorithms)
                {
                    m.Algorithm = alg;
                    m.ModelFileName = wu.GenerateModelFromArffFile(arffdata, m.Algorithm);
                    m.AccuracyLevel = wu.GetAccuracyLevel(arffdata, m.Algorithm);
                    fi = new FileInfo(this.modelDirectoryPath + m.ModelFileName);
                    if (fi.Exists)
                        ac.InsertNewModel(m, attributeList);
                }
                blRetValue = true;
            }
            catch (Exception exObj)
            {
                // Debug.Write is compiled out of release builds, so the message is lost there.
                Debug.Write(exObj.Message);
                blRetValue = false;
            }
            return blRetValue;
        }

        /* Updates a new model with a new datapoint, builds a new classifier based on
         * the new dataset and re-measures it's accuracy level. Then updates the database 
         * with new values. Returns true if it is successful and false if it fails.
         */
        public bool UpdateModel(int modelID)
        {
            try
            {
                //Connects to the database. Gets the information relevant to the model.
                WarfarinOnWeb.Code.DataAccess.DataAccessHome dac = new DataAccessHome();
                Model m = dac.GetModel(modelID);
                List<ModelAttribute> attributeList = dac.GetAttributeList(modelID);
                DataPointGenerator d = new DataPointGenerator(m, attributeList);

                string arffdata = d.GenerateData();
                WekaUtil wu = new WekaUtil();

                //Updates the model file to include the new dataset.
                wu.UpdateModel(m.ModelFileName, arffdata, m.Algorithm);
                m.AccuracyLevel = wu.GetAccuracyLevel(arffdata, m.Algorithm);

                //Updates the ModelData database with new accuracy level.
                dac.UpdateModel(m.ModelID, m.AccuracyLevel);
                return true;
            }
            catch (Exception exObj)
            {
                Debug.Write(exObj.Message);
                return false;
            }

        }
        #endregion
    }
}
