// Stand-in for Rewired (Data.Mapping.HardwareJoystickMap): an asset naming a joystick model by GUID and listing its elements.
using System;
using UnityEngine;

namespace Rewired.Data.Mapping
{
    public class HardwareJoystickMap : ScriptableObject
    {
        [SerializeField] string guid = "";
        [SerializeField] string[] elementNames = new string[0];
        [SerializeField] int[] elementIds = new int[0];

        public Guid Guid
        {
            get { return string.IsNullOrEmpty(guid) ? Guid.Empty : new Guid(guid); }
        }

        public void GetMappableElementIdentifierInfo(out string[] names, out int[] ids)
        {
            names = elementNames;
            ids = elementIds;
        }
    }
}
