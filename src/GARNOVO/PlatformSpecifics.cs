using GARNOVO.Storage;

namespace GARNOVO
{
    /// <summary>
    /// The parts that differ per platform: here, storage on the local disk.
    /// </summary>
    public class PlatformSpecifics
    {
        /// <summary>
        /// The platform in use.
        /// </summary>
        public static readonly PlatformSpecifics instance = new PlatformSpecifics();

        /// <summary>
        /// A new provider of the platform's storage.
        /// </summary>
        public IStorageProvider GetNewStorageProvider()
        {
            return new LocalStorageProvider();
        }
    }
}
