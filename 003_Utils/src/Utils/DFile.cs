using System.IO;
using UnityEngine;

//! \addtogroup Utils
//! @{
//! \file
//! Contains common file utility functions
//! \addtogroup DFile DFile: File utility functions
//! @{
namespace Utils
{
    //! A collection of file utility functions over paths relative to the persistent data and
    //! streaming assets folders.
    public static class DFile
    {
        public static string GetPersistentDataPath(string relativePath)
        {
            return Path.Combine(Application.persistentDataPath, relativePath);
        }

        public static bool PersistentDataExists(string relativePath)
        {
            return File.Exists(GetPersistentDataPath(relativePath));
        }

        public static bool StreamingAssetExists(string relativePath)
        {
            return File.Exists(Path.Combine(Application.streamingAssetsPath, relativePath));
        }

        public static void DeletePersistentData(string relativePath)
        {
            File.Delete(GetPersistentDataPath(relativePath));
        }

        /// <summary>
        /// Copies a streaming asset to the persistent data folder, creating its folders and
        /// replacing an existing file
        /// </summary>
        public static void CopyFromStreamingToPersistent(string streamingRelativePath, string persistentRelativePath)
        {
            string destination = GetPersistentDataPath(persistentRelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            File.Copy(Path.Combine(Application.streamingAssetsPath, streamingRelativePath), destination, true);
        }
    }
}
//! @}
//! @}
