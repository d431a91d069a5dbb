using UnityEngine;

/// <summary>
/// Customized PlayerPrefs system.
/// Singleton OVER a Singleton
/// </summary>
public class CustomPlayerPrefs : BasePlayerPrefs<CustomPlayerPrefs>, IPlayerPrefs
{
	protected GARNOVO.DefaultPlayerPrefs playerPrefs;

	/// <summary>
	/// Filename to store the custom PlayerPrefs
	/// </summary>
	[System.NonSerialized]
	protected string path;

	/// <summary>
	/// Name of the file to store the data
	/// </summary>
	[Tooltip("Name of the file to store the data")]
	[SerializeField]
	protected string subDirName = string.Empty;

	/// <summary>
	/// Name of the file to store the data
	/// </summary>
	[Tooltip("Name of the file to store the data")]
	[SerializeField]
	protected string fileName = "gameData.pref";

	public CustomPlayerPrefs()
	{
		// Runs in the constructor, before serialized fields are applied, so subDirName and
		// fileName are their field defaults here.
		playerPrefs = GARNOVO.DefaultPlayerPrefs.CreatePrefs(subDirName, fileName) as GARNOVO.DefaultPlayerPrefs;
	}

	/// <summary>
	/// Finalizer runs on the garbage collector thread at an unknown time.
	/// </summary>
	~CustomPlayerPrefs()
	{
		OnApplicationQuit();
	}

	public void OnApplicationExit()
	{
		if (playerPrefs != null)
		{
			playerPrefs.OnApplicationExit();
		}
	}

	/// <summary>
	/// Save all current preferences into the preferences file
	/// </summary>
	public override void SaveData()
	{
		if (playerPrefs != null)
		{
			// Null is passed as the save argument; the wrapped prefs decide what it means.
			playerPrefs.SavePrefs(null);
		}
	}

	/// <summary>
	/// The generic and typed accessors use the wrapped prefs directly with no null check, unlike
	/// SaveData and OnApplicationExit.
	/// </summary>
	public void SetGenericValue<T>(string key, T value)
	{
		playerPrefs.SetValue<T>(key, value);
	}

	public T GetGenericValue<T>(string key, T defaultValue)
	{
		return playerPrefs.GetValue<T>(key, defaultValue);
	}

	/// <summary>
	/// Reset all items to default values
	/// </summary>
	public override void Reset()
	{
		// Clears keys in memory; the file changes only when SaveData runs.
		playerPrefs.ClearAllKeys();
	}

	/// <summary>
	/// Save an Integer for future use
	/// </summary>
	/// <param name="key"> Unique KEY for the value </param>
	/// <param name="value"> Integer to be stored </param>
	public override void Set(string key, int value)
	{
		playerPrefs.Set(key, value);
	}

	/// <summary>
	/// Save a float for future use
	/// </summary>
	/// <param name="key"> Unique KEY for the value </param>
	/// <param name="value"> Float to be stored </param>
	public override void Set(string key, float value)
	{
		playerPrefs.Set(key, value);
	}

	/// <summary>
	/// Save a bool for future use
	/// </summary>
	/// <param name="key"> Unique KEY for the value </param>
	/// <param name="value"> Bool to be stored </param>
	public override void Set(string key, bool value)
	{
		playerPrefs.Set(key, value);
	}

	/// <summary>
	/// Save a string for future use
	/// </summary>
	/// <param name="key"> Unique KEY for the value </param>
	/// <param name="value"> String to be stored </param>
	public override void Set(string key, string value)
	{
		playerPrefs.Set(key, value);
	}

	/// <summary>
	/// Get the saved value as an Integer
	/// </summary>
	/// <param name="key"> Unique KEY for the value </param>
	/// <param name="defaultValue"> Default value in case it does not find the value </param>
	/// <returns> Int stored under that key, or defaultValue if not found </returns>
	public override int Get(string key, int defaultValue = 0)
	{
		// The default applies when the key is missing, e.g. Get("x", 3) returns 3 for an unknown
		// key.
		return playerPrefs.Get(key, defaultValue);
	}

	/// <summary>
	/// Get the saved value as a Float
	/// </summary>
	/// <param name="key"> Unique KEY for the value </param>
	/// <param name="defaultValue"> Default value in case it does not find the value </param>
	/// <returns> Float stored under that key, or defaultValue if not found </returns>
	public override float Get(string key, float defaultValue = 0f)
	{
		return playerPrefs.Get(key, defaultValue);
	}

	/// <summary>
	/// Get the saved value as a Bool
	/// </summary>
	/// <param name="key"> Unique KEY for the value </param>
	/// <param name="defaultValue"> Default value in case it does not find the value </param>
	/// <returns> Bool stored under that key, or defaultValue if not found </returns>
	public override bool Get(string key, bool defaultValue = false)
	{
		return playerPrefs.Get(key, defaultValue);
	}

	/// <summary>
	/// Get the saved value as a String
	/// </summary>
	/// <param name="key"> Unique KEY for the value </param>
	/// <param name="defaultValue"> Default value in case it does not find the value </param>
	/// <returns> String stored under that key, or defaultValue if not found </returns>
	public override string Get(string key, string defaultValue = "")
	{
		return playerPrefs.Get(key, defaultValue);
	}
}
