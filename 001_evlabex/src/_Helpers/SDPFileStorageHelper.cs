/*
 * Writes a byte array into the app's local application data folder on a thread-pool task and
 * returns the full path of the written file.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace evlabex._Helpers
{
    public sealed class SDPFileStorageHelper
    {
        public static async Task<string> WriteFileAsync(byte[] content, string fileType, string fileName)
        {
            var localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            var filePath = await Task.Run(() =>
            {
                // fileType is appended directly, so it must include its own dot: "report" plus
                // ".pdf" gives report.pdf. Any existing file at that path is replaced.
                var localWritePath = Path.Combine(localFolder, fileName + fileType);
                if (File.Exists(localWritePath))
                {
                    File.Delete(localWritePath);
                }

                File.WriteAllBytes(localWritePath, content);

                return localWritePath;
            });

            return filePath;
        }
    }
}
