using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DorneMex.Files
{
    static class XNAFiles
    {
        public static string RootDirectory { get; set; }

        ///<summary>
        /// Enumerates entries in a directory defined by the specified function as the constructer
        /// </summary>
        /// <param name="path">A relative path to enumerate from</param>
        /// <param name="extractFunc">A function that returns the entries of the directory as strings</param> 
        /// <returns>An enummerable of relative path names as strings</returns> 
        static IEnumerable<string> enumerate(string path, Func<DirectoryInfo, IEnumerable<string>> extractFunc)
        {
            // RootDirectory must be set first; the path passed in and every result stay relative
            // to it.
            string rootPath = RootDirectory;
            string absoluteDirPath = rootPath.AppendPath(path);

            DirectoryInfo curDirInfo = new DirectoryInfo(absoluteDirPath);

            // The directory is read here, at call time, so a missing directory throws now rather
            // than when the result is iterated.
            var entries = extractFunc(curDirInfo);
            return entries.Select(entry => path.AppendPath(entry)); // convert all directory names into relative paths
        }

        ///<summary>
        /// Enumerates all directories in a directory
        /// </summary>
        /// <param name="path">The relative path of the directory from which to enumerate directories</param> 
        /// <returns>An enummerable of relative path names as strings</returns> 
        public static IEnumerable<string> EnumerateDirectories(string path)
        {
            // Only immediate subdirectories; nothing below them is listed.
            return enumerate(path, (info) => info.GetDirectories().Select(dirInfo=>dirInfo.Name));
        }

        ///<summary>
        /// Enumerates all files in a directory
        /// </summary>
        /// <param name="path">The relative path of the directory from which to enumerate files</param>
        /// <returns>An enummerable of relative path names as strings</returns> 
        public static IEnumerable<string> EnumerateFiles(string path)
        {
            // Only files directly in the directory, not in its subdirectories.
            return enumerate(path, (info) => info.GetFiles().Select(fileInfo => fileInfo.Name));
        }
    }
}
