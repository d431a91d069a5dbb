/*
 * Load and save each return an int and finish through the delegate, whose callbacks carry an int
 * request ID.
 */
namespace GARNOVO.Storage
{
	public interface IStorageProvider
	{
		int LoadData(string subdirectory, string fileName, IStorageProviderDelegate providerDelegate);
		int SaveData(string subdirectory, string fileName, string data, IStorageProviderDelegate providerDelegate);
	}

	public interface IStorageProviderDelegate
	{
		void OnDataLoaded(string data, int requestID);
		void OnDataSaved(int requestID);
	}
}
