using System;
using System.Collections.Generic;
using UnityEngine;

namespace Deathrun.Data
{
    /// <summary>
    /// The scenes of the game by role: the startup (menu) scene, the lobby and the levels.
    /// </summary>
    [CreateAssetMenu(menuName = "Deathrun/SceneCollection")]
    public class SceneCollection : ScriptableObject
    {
        public SceneReference startupScene;
        public SceneReference lobbyScene;
        public List<SceneReference> levels;
    }

    [Serializable]
    public class SceneReference
    {
        [field: SerializeField] public string ScenePath { get; set; }
    }
}
