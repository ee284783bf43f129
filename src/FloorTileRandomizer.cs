/*
 * Gives each floor tile one mesh picked at random from floorMeshes when it starts; an empty list
 * leaves the tile's mesh as it is.
 */
using UnityEngine;

namespace Deathrun
{
    [RequireComponent(typeof(MeshFilter))]
    public class FloorTileRandomizer : MonoBehaviour
    {
        public Mesh[] floorMeshes;
        private MeshFilter _meshFilter;
        // Start is called before the first frame update
        private void Start()
        {
            if (floorMeshes.Length <=0)
            return;

            _meshFilter = GetComponent<MeshFilter>();
            _meshFilter.mesh = floorMeshes[Random.Range(0,floorMeshes.Length)];
        }
    }
}
