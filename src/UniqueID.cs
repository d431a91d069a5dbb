using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// A stable identifier of this object, used as a key for saved flags.
/// </summary>
public class UniqueID : MonoBehaviour
{
    [SerializeField]
    protected string mUniqueId;

    /// <summary>
    /// The serialized id; when there is none, one is made on first read from the object's path in
    /// the hierarchy and its position, so the same object gets the same id on every load.
    /// </summary>
    public string uniqueId
    {
        get
        {
            if (string.IsNullOrEmpty(mUniqueId))
            {
                StringBuilder path = new StringBuilder(name);
                for (Transform parent = transform.parent; parent != null; parent = parent.parent)
                {
                    path.Insert(0, parent.name + "/");
                }
                Vector3 position = transform.position;
                mUniqueId = string.Format(CultureInfo.InvariantCulture, "{0}@{1:F2},{2:F2}", path, position.x, position.y);
            }
            return mUniqueId;
        }
    }
}
