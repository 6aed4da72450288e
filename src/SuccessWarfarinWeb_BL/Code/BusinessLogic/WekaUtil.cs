using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Hosting;

namespace WarfarinOnWeb.Code.BusinessLogic
{
    public class WekaUtil
    {
        string modelDirectoryPath = HostingEnvironment.ApplicationPhysicalPath + "App_Data/Model/";

        public WekaUtil()
        { }

        #region Weka behavior

        /* Trains the classifier named by algorithm on the arff file and saves it
         * under a new file name in the model directory. Returns that file name.
         */
        public string GenerateModelFromArffFile(string arffFilePath, string algorithm)
        {
            string modelFileName = Guid.NewGuid().ToString("N") + ".model";
            UpdateModel(modelFileName, arffFilePath, algorithm);
            return modelFileName;
        }

        /* Measures the classifier by Weka's 10-fold cross-validation: the percentage of
         * correctly classified instances, or the correlation coefficient for a numeric output.
         */
        public float GetAccuracyLevel(string arffFilePath, string algorithm)
        {
            string output = RunWeka(algorithm + " -t \"" + arffFilePath + "\" -x 10 -o");
            Match accuracy = Regex.Match(output, @"(?:Correctly Classified Instances\s+\d+|Correlation coefficient)\s+(-?[\d.]+)", RegexOptions.RightToLeft);
            return float.Parse(accuracy.Groups[1].Value, CultureInfo.InvariantCulture);
        }

        /* Trains the classifier again on the arff file into the given model file */
        public void UpdateModel(string modelFileName, string arffFilePath, string algorithm)
        {
            RunWeka(algorithm + " -t \"" + arffFilePath + "\" -d \"" + modelDirectoryPath + modelFileName + "\" -no-cv -o");
        }
        #endregion

        /* Runs Weka's command line and returns what it prints; throws when Weka fails */
        string RunWeka(string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("java", "-cp \"" + ConfigurationManager.AppSettings["WekaJar"] + "\" " + arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            using (Process weka = Process.Start(startInfo))
            {
                Task<string> error = weka.StandardError.ReadToEndAsync();
                string output = weka.StandardOutput.ReadToEnd();
                weka.WaitForExit();
                if (weka.ExitCode != 0 || error.Result.Contains("Exception"))
                    throw new Exception(error.Result);
                return output;
            }
        }
    }
}
