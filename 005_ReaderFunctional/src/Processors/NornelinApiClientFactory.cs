/*
 * Builds one API client per process and hands it out through the static Current instance,
 * describing the device by a hashed hardware token, touch-based type and fixed 1366x768
 * resolution.
 */
using Nornelin.Api.Client;
using Nornelin.Api.Data.Models;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Input;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.System.Profile;

namespace Reader.Functional.Processors
{
    public class NornelinApiClientFactory
    {
        private ApiClient clientInstance;

        public static NornelinApiClientFactory Current
        {
            get
            {
                return current;
            }
        }

        public ApiClient GetClientInstance(string serviceApiUrl, string guidString)
        {
            // The client is built only once, so later calls return that first instance whatever
            // URL they pass.
            if (null == clientInstance)
            {
                var touchCapabilities = new TouchCapabilities();
                // TouchPresent is 1 when a touch digitizer exists, giving Tablet; otherwise
                // Desktop.
                var deviceType = 1 == touchCapabilities.TouchPresent ? ApiDeviceType.Tablet : ApiDeviceType.Desktop;

                var apiDevice = new ApiDevice { Id = GetDeviceId(), Resolution = new ApiDeviceResolution { Width = 1366, Height = 768 }, Type = deviceType };

                clientInstance = new ApiClient(serviceApiUrl, apiDevice);
            }

            return clientInstance;
        }

        public Guid GetDeviceId()
        {
            var hardwareToken = HardwareIdentification.GetPackageSpecificToken(null);
            var hardwareId = CryptographicBuffer.CreateFromByteArray(hardwareToken.Id.ToArray());
            var hasher = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Md5);

            // MD5 gives 16 bytes, exactly what the Guid byte-array constructor needs, so one token
            // always maps to the same Guid.
            var hashedHardwareId = hasher.HashData(hardwareId);

            var result = hashedHardwareId.ToArray();
            var resultGuid = new Guid(result);

            return resultGuid;
        }

        /// <summary>
        /// Created when the type initializes, so Current never returns null.
        /// </summary>
        private static NornelinApiClientFactory current = new NornelinApiClientFactory();
    }
}
