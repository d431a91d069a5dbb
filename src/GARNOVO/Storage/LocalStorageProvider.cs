using System.IO;
using UnityEngine;

namespace GARNOVO.Storage
{
    /// <summary>
    /// Keeps each file in Application.persistentDataPath/subdirectory (an absolute subdirectory is taken as it is)
    /// and answers the delegate at once, with the id that the call returns.
    /// </summary>
    public class LocalStorageProvider : IStorageProvider
    {
        int lastRequestID;

        /// <summary>
        /// Hands the file's text to the delegate, or null when there is no such file.
        /// </summary>
        public int LoadData(string subdirectory, string fileName, IStorageProviderDelegate providerDelegate)
        {
            int requestID = ++lastRequestID;
            string path = FilePath(subdirectory, fileName);
            providerDelegate.OnDataLoaded(File.Exists(path) ? File.ReadAllText(path) : null, requestID);
            return requestID;
        }

        /// <summary>
        /// Writes data to the file, making its folder if needed, then tells the delegate.
        /// </summary>
        public int SaveData(string subdirectory, string fileName, string data, IStorageProviderDelegate providerDelegate)
        {
            int requestID = ++lastRequestID;
            string path = FilePath(subdirectory, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, data);
            providerDelegate.OnDataSaved(requestID);
            return requestID;
        }

        static string FilePath(string subdirectory, string fileName)
        {
            return Path.Combine(Application.persistentDataPath, subdirectory ?? "", fileName);
        }
    }
}
