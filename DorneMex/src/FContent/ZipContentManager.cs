using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Xna.Framework.Content;

namespace DorneMex.FContent
{
    /// <summary>
    /// A ContentManager whose assets are the entries of a zip archive: asset "a/b" is the entry
    /// "a/b.xnb". The queries answer like StringHelp's folder versions, with paths relative to the
    /// archive's root.
    /// </summary>
    public class ZipContentManager : ContentManager
    {
        private ZipArchive zip;

        public ZipContentManager(IServiceProvider serviceProvider, string zipPath)
            : base(serviceProvider)
        {
            zip = ZipFile.OpenRead(zipPath);
        }

        protected override Stream OpenStream(string assetName)
        {
            ZipArchiveEntry entry = zip.GetEntry(entryPath(assetName) + ".xnb");
            if (entry == null)
                throw new ContentLoadException("The content file was not found in the archive: " + assetName);
            return entry.Open();
        }

        public IEnumerable<string> EnumerateFilesInZip(string path)
        {
            return childNames(path, false).Select(name => path.AppendPath(
                name.Substring(0, name.Length - ".xnb".Length))); // remove .xnb extension
        }

        public IEnumerable<string> EnumerateDirectoriesInZip(string path)
        {
            return childNames(path, true).Select(name => path.AppendPath(name));
        }

        public bool ExistsInZip(string path)
        {
            string entry = entryPath(path), withExt = entry + ".xnb", folder = entry + "/";
            return zip.Entries.Any(e => e.FullName == withExt || e.FullName.StartsWith(folder));
        }

        /// <summary>
        /// Names of the files (or folders) directly inside path; folders are found from the
        /// entries below them, whether or not the archive holds an entry for the folder itself.
        /// </summary>
        private IEnumerable<string> childNames(string path, bool directories)
        {
            string prefix = entryPath(path);
            if (prefix != "")
                prefix += "/";

            return zip.Entries.Where(e => e.FullName.StartsWith(prefix))
                .Select(e => e.FullName.Substring(prefix.Length).Split('/'))
                .Where(parts => directories ? parts.Length > 1 : parts.Length == 1 && parts[0] != "")
                .Select(parts => parts[0])
                .Distinct();
        }

        private static string entryPath(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                zip.Dispose();
            base.Dispose(disposing);
        }
    }
}
