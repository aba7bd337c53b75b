using System;
using System.IO.Compression;

namespace updater
{
    static class UnZipper
    {
        /// <summary>
        /// Extracts a downloaded package. Any failure is reported as ApplicationException.
        /// </summary>
        public static void UnZipTo(string zipFile, string directory)
        {
            try
            {
                ZipFile.ExtractToDirectory(zipFile, directory);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Cannot extract " + zipFile + " to " + directory, e);
            }
        }
    }
}
