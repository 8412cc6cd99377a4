/*
 * Fetches a sharing condition as XML from a fixed HTTPS address and deserializes it into a
 * SharingCondition. DownloadAppPriceInfo stores the paid-app flag in ContentSettings once, while
 * IsSharingOn fetches again on every call. Both call GetActualCondition only when WebUtilities
 * reports internet access. They treat its null result, from any fetch or parse failure, as no
 * data.
 */
#region

using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Nornelin.Settings;
using Reader.Shared.Utilities;
using Windows.Web.Http;

#endregion

namespace Nornelin.SharingContent
{
    public class SharingConditionManager
    {
        public async Task DownloadAppPriceInfo()
        {
            // Once a download has succeeded, this flag stays set, so later calls make no request.
            if (ContentSettings.Instance.IsPriceInfoDownloaded) return;

            if (WebUtilities.IsInternetAvailable())
            {
                var sharingCondition = await GetActualCondition();

                if (sharingCondition != null)
                {
                    // Both settings are written only after a successful parse; offline or on
                    // failure they stay unchanged, so a later call retries.
                    ContentSettings.Instance.IsPriceInfoDownloaded = true;
                    ContentSettings.Instance.IsPaidApp = sharingCondition.IsPaidApp;
                }
            }
        }

        private async Task<SharingCondition> GetActualCondition()
        {
            SharingCondition sharingCondition;

            try
            {
                HttpResponseMessage openDayResponse = await new HttpClient().GetAsync(new Uri("https://updates.example/pro/sharingcondition.xml"));
                string xml = await openDayResponse.Content.ReadAsStringAsync();

                var xmlData = xml;

                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlData));

                var xmlSerializer = new XmlSerializer(typeof (SharingCondition));

                // DTD processing is prohibited for the downloaded XML.
                var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });

                sharingCondition = (SharingCondition) xmlSerializer.Deserialize(reader);
            }
            catch (Exception)
            {
                // Any exception, whether from the network, reading the content or deserializing,
                // ends here, and null signals failure to both callers.
                sharingCondition = null;
            }

            return sharingCondition;
        }

        public async Task<bool> IsSharingOn()
        {
            if (WebUtilities.IsInternetAvailable())
            {
                var sharingCondition = await GetActualCondition();

                if (sharingCondition != null)
                    return sharingCondition.IsSharingOn;
            }

            // No connection or a failed fetch counts as sharing being off.
            return false;
        }
    }
}
