/*
 * Reads a file by path, passes its text and stream to XmlReparingTool, and overwrites the file
 * with the repaired text only when a repair happened.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Reader.Shared.Utilities
{
    public class XmlStandardController
    {
        public async Task CheckFile(string path)
        {
            StorageFile file = await Windows.Storage.StorageFile.GetFileFromPathAsync(path);
            IRandomAccessStream ras = await file.OpenAsync(FileAccessMode.Read);
            Stream stream = ras.AsStream();
            string unverifiedXML = new StreamReader(stream).ReadToEnd();
            // ReadToEnd leaves the stream at its end; rewinding lets the validity check read the
            // content from the start.
            if(stream.Length > 0)
            {
                stream.Position = 0;
            }
            bool xmlFixed;
            string fixedXML = new XmlReparingTool().RepareXML(stream, unverifiedXML, out xmlFixed);
            if (xmlFixed)
            {
                await FileIO.WriteTextAsync(file, fixedXML);
            }
            stream.Dispose();
            ras.Dispose();
        }
    }
}
