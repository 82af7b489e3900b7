/*
 * Extracts a zip archive, read from a path or a stream, into a folder.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Brivono.Utils
{
    public static class ZipHelper
    {
        /// <summary>
        /// Extracts every entry of the zip file into the folder (created when missing).
        /// </summary>
        public static void UnZipFile(string zipFileName, string targetDirectory)
        {
            // This using block closes the file; the stream overload leaves its input stream open.
            using (Stream stream = File.OpenRead(zipFileName))
            {
                UnZipFile(stream, targetDirectory);
            }
        }

        public static void UnZipFile(Stream inputStream, string targetDirectory)
        {
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }
            // Existing files are overwritten without asking, no file or folder filters apply, and
            // entry timestamps are restored.
            new FastZip().ExtractZip(inputStream, targetDirectory, FastZip.Overwrite.Always, null, null, null, true, false);
        }
    }
}
