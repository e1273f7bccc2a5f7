// Stand-in for the Kino bloom image effect (namespace Kino): keeps its settings, draws nothing.
using UnityEngine;

namespace Kino
{
    public class Bloom : MonoBehaviour
    {
        public float intensity = 1f;
        public bool fullRes;
    }
}
