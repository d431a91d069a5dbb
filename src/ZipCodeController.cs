using UnityEngine;

/// <summary>
/// Splits the city map held by the GameSessionManager into square districts of cellsPerDistrict
/// cells, each with a zip code, and tells listeners when a player moves into another district.
/// </summary>
public class ZipCodeController : MonoBehaviour
{
    public delegate void ZipCodeEvent(PlayerActionManager player, int zipCode);

    /// <summary>
    /// Metres shown per world unit in distances.
    /// </summary>
    public static float distanceFactor = 10f;

    /// <summary>
    /// Raised when a player enters another district.
    /// </summary>
    public ZipCodeEvent zipCodeListeners;

    /// <summary>
    /// The zip code of each player, in the order of PlayerActionManager.GetPlayers().
    /// </summary>
    public int[] currentZipCodes = new int[0];

    [SerializeField]
    protected int cellsPerDistrict = 4;

    [SerializeField]
    protected int firstZipCode = 10001;

    protected static ZipCodeController mInstance;

    /// <summary>
    /// Lazily creates a holder GameObject on first access, so reading this never returns null; use
    /// instanceAvailable to check without creating one.
    /// </summary>
    public static ZipCodeController instance
    {
        get
        {
            if (mInstance == null)
            {
                GameObject newHolder = new GameObject("ZipCodeController");
                mInstance = newHolder.AddComponent<ZipCodeController>();
            }

            return mInstance;
        }

        protected set
        {
            mInstance = value;
        }
    }

    public static bool instanceAvailable
    {
        get
        {
            return mInstance != null;
        }
    }

    void Awake()
    {
        if (mInstance == null)
        {
            instance = this;
        }
        else if (mInstance != this)
        {
            Destroy(this);
        }
    }

    void OnDestroy()
    {
        if (mInstance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        PlayerActionManager[] players = PlayerActionManager.GetPlayers();

        if (currentZipCodes.Length != players.Length)
        {
            int[] codes = new int[players.Length];
            for (int i = 0; i < codes.Length; i++)
            {
                codes[i] = i < currentZipCodes.Length ? currentZipCodes[i] : -1;
            }
            currentZipCodes = codes;
        }

        for (int i = 0; i < players.Length; i++)
        {
            PlayerActionManager player = players[i];
            if (player == null)
            {
                continue;
            }

            int zipCode = ZipCodeForPosition(player.transform.position);
            if (zipCode != currentZipCodes[i])
            {
                currentZipCodes[i] = zipCode;
                if (zipCodeListeners != null)
                {
                    zipCodeListeners(player, zipCode);
                }
            }
        }
    }

    /// <summary>
    /// The zip code of the district holding the position, clamped to the city; -1 without a city
    /// map.
    /// </summary>
    public int ZipCodeForPosition(Vector3 position)
    {
        if (!GameSessionManager.instanceAvailable)
        {
            return -1;
        }

        int width = 0;
        int height = 0;
        Vector2 cellSize = Vector2.zero;
        Bounds levelBounds = new Bounds();
        Vector2 finalPosition = Vector2.zero;
        GameSessionManager.instance.GetCurrentMapInfo(ref width, ref height, ref cellSize, ref levelBounds, ref finalPosition);

        if (width <= 0 || height <= 0 || cellSize.x <= 0 || cellSize.y <= 0)
        {
            return -1;
        }

        // Cells as GameSessionManager.AreaIDForPosition finds them.
        position = Vector3.Max(position, levelBounds.min);
        position = Vector3.Min(position, levelBounds.max);
        int x = Mathf.Clamp(Mathf.RoundToInt(position.x / cellSize.x), 0, width - 1);
        int y = Mathf.Clamp(Mathf.RoundToInt(position.y / cellSize.y), 0, height - 1);

        int size = Mathf.Max(1, cellsPerDistrict);
        int districtsPerRow = (width + size - 1) / size;

        return firstZipCode + (y / size) * districtsPerRow + (x / size);
    }

    /// <summary>
    /// Five digits, e.g. "10001"; empty for an unknown code.
    /// </summary>
    public string ZipToString(int zipCode)
    {
        if (zipCode < 0)
        {
            return string.Empty;
        }

        return zipCode.ToString("00000");
    }
}
