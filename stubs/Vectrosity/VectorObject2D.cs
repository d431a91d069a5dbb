// Stand-in for Vectrosity (VectorObject2D): a component holding its line; draws nothing.
using UnityEngine;

namespace Vectrosity
{
    public class VectorObject2D : MonoBehaviour
    {
        public VectorLine vectorLine;
    }
}
