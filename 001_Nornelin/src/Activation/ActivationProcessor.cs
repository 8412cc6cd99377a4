/*
 * Sends an activation code to a SOAP 1.2 registration service and maps its reply to an
 * ActivationResult. Activate and ReActivate each place a Register or ReRegister body between a
 * shared envelope header and footer. They fill it with fixed anonymous name fields and the in-app
 * user id, and put the escaped code in Serial. GetPostResponse posts the request as UTF-8 to
 * ServiceUrl and returns the response stream, or null when anything throws. GetServiceResponse
 * reads the text of the element three levels below the root and compares it with known result
 * names.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Nornelin.InAppPurchases;

namespace Nornelin.Activation
{
    public class ActivationProcessor
    {
        #region Fields

        /// <summary>
        /// string.Format runs over header, body and footer together, so none of these literals may
        /// contain braces other than the numbered placeholders.
        /// </summary>
        private const string EnvelopeHeader =
            @"<?xml version=""1.0"" encoding=""utf-8""?>
            <soap12:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap12=""http://www.w3.org/2003/05/soap-envelope"">
              <soap12:Body>";

        private const string EnvelopeFooter =
            @"</soap12:Body>
            </soap12:Envelope>";

        /// <summary>
        /// Placeholders {0} to {9} follow the element order; Activate fills them with 0,
        /// "Anonymous", "Anonyme", the user id, the escaped code, AnonymousEmail, Project, an empty
        /// key, "false" and "false".
        /// </summary>
        private const string RegisterBody =
             @"<Register xmlns=""http://tempuri.org/"">
                  <user>
                    <Id>{0}</Id>
                    <FirstName>{1}</FirstName>
                    <LastName>{2}</LastName>
                    <HardwareId>{3}</HardwareId>
                    <Serial>{4}</Serial>
                    <Email>{5}</Email>
                    <ProjectName>{6}</ProjectName>
                    <ActivationKey>{7}</ActivationKey>
                    <IsActive>{8}</IsActive>
                    <AgreeToReceiveMails>{9}</AgreeToReceiveMails>
                  </user>
                </Register>";

        /// <summary>
        /// Takes the same ten values as RegisterBody plus {10}, which ReActivate also fills with
        /// the user id.
        /// </summary>
        private const string ReActivateBody =
             @"<ReRegister xmlns=""http://tempuri.org/"">
                  <user>
                    <Id>{0}</Id>
                    <FirstName>{1}</FirstName>
                    <LastName>{2}</LastName>
                    <HardwareId>{3}</HardwareId>
                    <Serial>{4}</Serial>
                    <Email>{5}</Email>
                    <ProjectName>{6}</ProjectName>
                    <ActivationKey>{7}</ActivationKey>
                    <IsActive>{8}</IsActive>
                    <AgreeToReceiveMails>{9}</AgreeToReceiveMails>
                  </user>
                  <newHardwareId>{10}</newHardwareId>
                </ReRegister>";

        private static string AnonymousEmail
        {
            get { return InAppManager.Current.UserId + "@anonymousdomain.com"; }
        }

        private const string Project = "Nornelin";

        private const string ServiceUrlKey = "ActivationServiceUrl";

        // The stand-in on this machine, in the stand-in server's process as the README starts it.
        private const string DefaultServiceUrl = "http://127.0.0.1:5000/service/SecuritySystem.asmx";

        /// <summary>
        /// The registration service: the "ActivationServiceUrl" value of the app's local settings,
        /// or the stand-in on this machine when that is unset.
        /// </summary>
        private static string ServiceUrl
        {
            get { return Reader.Shared.Utilities.AppSettingsManager.Current.GetValue(ServiceUrlKey) as string ?? DefaultServiceUrl; }
        }

        #endregion // Fields

        #region Methods

        public async Task<ActivationResult> Activate(ActivationModel model)
        {
            // Only the code passes through EscapeXml; the other values are inserted as they are.
            var response = await GetPostResponse(string.Format(EnvelopeHeader + RegisterBody + EnvelopeFooter, 0, "Anonymous", "Anonyme", InAppManager.Current.UserId, EscapeXml(model.Code), AnonymousEmail, Project, "", "false", "false"));
            return GetServiceResponse(response);
        }

        public async Task<ActivationResult> ReActivate(ActivationModel model)
        {
            var response = await GetPostResponse(string.Format(EnvelopeHeader + ReActivateBody + EnvelopeFooter, 0, "Anonymous", "Anonyme", InAppManager.Current.UserId, EscapeXml(model.Code), AnonymousEmail, Project, "", "false", "false", InAppManager.Current.UserId));
            return GetServiceResponse(response);
        }

        private static string EscapeXml(string value)
        {
            // XText escapes markup characters, so "a<b&c" becomes "a&lt;b&amp;c"; a null code
            // stays null, and string.Format renders it as empty.
            return value == null ? null : new XText(value).ToString();
        }

        private static async Task<Stream> GetPostResponse(string requestXml)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var requestBytes = Encoding.UTF8.GetBytes(requestXml);
                    var content = new ByteArrayContent(requestBytes);
                    // The content type marks the request as SOAP 1.2. Content-Length is the UTF-8
                    // byte count, not the character count, so "é" counts as 2.
                    content.Headers.Add("Content-Type", "application/soap+xml");
                    content.Headers.Add("Content-Length", requestBytes.Length.ToString(CultureInfo.InvariantCulture));

                    // The status code is not checked; whatever body comes back is handed on for
                    // parsing.
                    var responseMessage = await httpClient.PostAsync(ServiceUrl, content);
                    var stream = await responseMessage.Content.ReadAsStreamAsync();

                    return stream;
                }
            }
            catch (Exception)
            {
            }

            // Reached only after an exception; GetServiceResponse turns this null into
            // UnknownMistake.
            return null;
        }

        private static ActivationResult GetServiceResponse(Stream xml)
        {
            if (xml == null)
            {
                return ActivationResult.UnknownMistake;
            }

            var doc = XDocument.Load(xml);

            if (doc.Root == null)
            {
                return ActivationResult.UnknownMistake;
            }

            // Takes the first child at each of three levels below the root, in envelope, body,
            // then response order.
            var node = doc.Root.Elements().ElementAt(0).Elements().ElementAt(0).Elements().ElementAt(0);

            if (node == null)
            {
                return ActivationResult.UnknownMistake;
            }

            // The comparison is exact and case-sensitive; any other text, including an empty
            // value, falls through to UnknownMistake.
            switch (node.Value)
            {
                case "UserAlreadyInDB":
                    return ActivationResult.UserAlreadyInDB;

                case "BadSerial":
                    return ActivationResult.BadSerial;

                case "UserAddedWithNoDoubleOptin":
                    return ActivationResult.UserAddedWithNoDoubleOptin;
            }

            return ActivationResult.UnknownMistake;
        }

        #endregion // Methods
    }
}
