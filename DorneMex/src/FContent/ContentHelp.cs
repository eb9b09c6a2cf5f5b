/*
 * Lets callers list files and directories and test whether a path exists without knowing how
 * content is stored. Each method checks at run time whether the manager is a ZipContentManager
 * and, if so, uses its zip lookups. Otherwise it passes the path and manager to StringHelp.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace DorneMex.FContent
{
    public static class ContentHelp
    {
        public static IEnumerable<string> EnumerateFiles(this ContentManager _this, string path)
        {
            // For any other ContentManager type, as yields null, which selects the StringHelp
            // branch.
            ZipContentManager zcm = _this as ZipContentManager;
            if (zcm != null)
                return zcm.EnumerateFilesInZip(path);
            else
                return StringHelp.EnumerateFiles(path, _this);
        }

        public static IEnumerable<string> EnumerateDirectories(this ContentManager _this, string path)
        {
            ZipContentManager zcm = _this as ZipContentManager;
            if (zcm != null)
                return zcm.EnumerateDirectoriesInZip(path);
            else
                return StringHelp.EnumerateDirectories(path, _this);
        }

        public static bool Exists(this ContentManager _this, string path)
        {
            ZipContentManager zcm = _this as ZipContentManager;
            if (zcm != null)
                return zcm.ExistsInZip(path);
            else
                return StringHelp.Exists(path, _this);
        }
    }
}
