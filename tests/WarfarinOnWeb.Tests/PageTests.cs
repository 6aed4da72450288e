/*
 * Requests the running pages over HTTP and checks their HTML and their redirects. The host and
 * port come from the listen line in ../nginx.conf, read relative to src, where AppRoot sets the
 * working directory. Postbacks replay the page's __VIEWSTATE and __EVENTVALIDATION so that
 * WebForms accepts them. Redirects are not followed, so the Location of each button press can be
 * checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using WarfarinOnWeb.Code.DataAccess;
using Xunit;

namespace WarfarinOnWeb.Tests
{
    /* The pages over HTTP, as served by nginx and Mono's FastCGI server that ./start.sh starts */
    public class PageTests : AppRoot
    {
        /// <summary>
        /// The name holds an ampersand encoded as %26, so the page must decode it and then show it
        /// HTML-encoded as &amp;amp;.
        /// </summary>
        const string DoseList = "SuccessWarfarinWeb_UI/DoseList.aspx?PatientID=1&FullName=John%20Brown%20%26%20Co";

        static HttpWebResponse Request(string path, string form = null)
        {
            // Takes the first listen value, for example "localhost:8080" from "listen
            // localhost:8080;", as host and port.
            string site = Regex.Match(File.ReadAllText("../nginx.conf"), @"listen\s+([^;]+);").Groups[1].Value;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + site + "/" + path);
            // Redirects come back as they are, so callers can read the 302 status and the Location
            // header.
            request.AllowAutoRedirect = false;
            if (form != null)
            {
                // A form string turns the request into a urlencoded POST, and the body is written
                // before the response is requested.
                byte[] data = Encoding.UTF8.GetBytes(form);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream body = request.GetRequestStream())
                    body.Write(data, 0, data.Length);
            }
            return (HttpWebResponse)request.GetResponse();
        }

        static string Page(string path, string form = null)
        {
            using (HttpWebResponse response = Request(path, form))
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        // a postback of the page: its view state and event validation, and the fields that the user sets
        static string PostBack(string page, string fields)
        {
            // Each hidden field's value is cut from its input tag and escaped again, since base64
            // text can hold +, / and = characters.
            string state = "";
            foreach (string name in new[] { "__VIEWSTATE", "__EVENTVALIDATION" })
                state += name + "=" + Uri.EscapeDataString(Regex.Match(page, "id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value) + "&";
            return state + fields;
        }

        static string Next(string page, string fields)
        {
            // Presses Next on DoseList and expects a 302 redirect. The Location returned names the
            // page that was chosen.
            using (HttpWebResponse response = Request(DoseList, PostBack(page, fields + "&btnNext=Next")))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                return response.Headers["Location"];
            }
        }

        [Fact]
        public void DoseListShowsTheHistoryAndItsChoicesLeadToTheNextPage()
        {
            string page = Page(DoseList);
            Assert.Contains(">History Dose list for patient John Brown &amp; Co<", page);
            // The 20 readings plus the header row give 21 tr tags inside GridView1.
            Assert.Equal(21, Regex.Matches(Regex.Match(page, "id=\"GridView1\".*?</table>", RegexOptions.Singleline).Value, "<tr>").Count);
            Assert.Contains("<td>01/05/2026 00:00:00</td><td>3.5</td><td>High</td>", page);
            // The model-type question is absent until the attribute-selection option is picked.
            Assert.DoesNotContain("lblMOdelQuestion", page);

            // __EVENTTARGET names the radio list, so the postback runs as that list's change event
            // and returns the question with its multiple option.
            string question = Page(DoseList, PostBack(page, "__EVENTTARGET=rdbtnModelSelection_1&rdbtnModelSelection=AttributeSelection.aspx"));
            Assert.Contains("id=\"lblMOdelQuestion\"", question);
            Assert.Contains("name=\"rdbtnModelType\" value=\"multiple\"", question);

            Assert.Equal("/SuccessWarfarinWeb_UI/ModelList.aspx?PatientID=1", Next(page, "rdbtnModelSelection=ModelList.aspx"));
            Assert.Equal("/SuccessWarfarinWeb_UI/AttributeSelection.aspx?ModelType=multiple", Next(question, "rdbtnModelSelection=AttributeSelection.aspx&rdbtnModelType=multiple"));
            // Without rdbtnModelType in the form, the single type is used.
            Assert.Equal("/SuccessWarfarinWeb_UI/AttributeSelection.aspx?ModelType=single", Next(question, "rdbtnModelSelection=AttributeSelection.aspx"));
        }

        [Fact]
        public void ModelListAndAttributeSelectionListTheirRows()
        {
            // A model with no attributes is stored for patient 2, so ModelList shows a row named
            // page.model.
            Model model = new DataAccessHome().CreateModelObject(2, 1, "page.model", "single");
            model.Algorithm = "weka.classifiers.functions.LinearRegression";
            new DataAccessHome().InsertNewModel(model, new List<ModelAttribute>());
            Assert.Contains("<td>page.model</td>", Page("SuccessWarfarinWeb_UI/ModelList.aspx?PatientID=2"));

            // The single type lists columns such as Dose and Nominal_INR but not patient columns
            // such as Gender, which appear only for multiple.
            string single = Page("SuccessWarfarinWeb_UI/AttributeSelection.aspx?ModelType=single");
            Assert.Contains("<td>Dose</td>", single);
            Assert.Contains("<td>Nominal_INR</td>", single);
            Assert.DoesNotContain("<td>Gender</td>", single);
            Assert.Contains("<td>Gender</td>", Page("SuccessWarfarinWeb_UI/AttributeSelection.aspx?ModelType=multiple"));
        }

        [Fact]
        public void AddNewReadingOpensWithItsForm()
        {
            Assert.Contains("id=\"form1\"", Page("SuccessWarfarinWeb_UI/AddNewReading.aspx"));
        }

        [Fact]
        public void MultiplePatientHistoryCriteriaSelectionOpensWithItsTitle()
        {
            Assert.Contains("id=\"lblTitle\"", Page("WebPages/Whrlwind/MultiplePatientHistoryCriteriaSelection.aspx"));
        }
    }
}
