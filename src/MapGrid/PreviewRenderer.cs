/*
 * Shows a ghost copy of a trap prefab at a grid spot before it is placed. Assigning TrapPrefab
 * replaces the copy: it is spawned under this object, moved onto layer 13, rotated, stripped down
 * to its rendering components and TrapInfo, painted with previewMat and given its outline.
 * Position, Rotation and IsValid store their value and apply it at once when a copy exists.
 * Position and Rotation are also read when a new copy is built, so they may be set before or after
 * the prefab. The outline's line colour shows whether the current spot is valid.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Deathrun.MapGrid
{
    public class PreviewRenderer : MonoBehaviour
    {
        /// <summary>
        /// Shared material put into every slot of each mesh and skinned mesh renderer on the copy.
        /// </summary>
        public Material previewMat;
        private GameObject _trapPrefab;
        
        public GameObject TrapPrefab
        {
            get => _trapPrefab; 
            set
            {
                // Assigning the same prefab again does nothing, so the copy and its state survive.
                // Null always passes this check, so clearing the prefab removes any copy.
                if (value == null || !value.Equals(_trapPrefab))
                {
                    _trapPrefab = value;
                    if (_trapPrefab)
                    {
                        if (_previewInstance)
                            Destroy(_previewInstance);
                        // The old copy is destroyed before the new one is made, so
                        // _previewInstance holds at most one copy.
                        _previewInstance = Instantiate(_trapPrefab, transform);
                        _previewInstance.layer = 13;
                        // GetComponentsInChildren includes the root, so this loop covers every
                        // child as well as the root set above.
                        foreach (var t in _previewInstance.GetComponentsInChildren<Transform>())
                        {
                            t.gameObject.layer = 13;
                        }

                        // _position is kept even while no copy exists, so a new copy appears where
                        // Position last put it.
                        _previewInstance.transform.position = _position;
                        // The value from TrapInfo.GetRotation is taken modulo 4 and times 90 gives
                        // the angle: for example, 5 gives 5 % 4 = 1, a 90 degree turn. A negative
                        // value keeps its sign in C#, so -1 gives -90 degrees.
                        _previewInstance.transform.Rotate(0f, 90 * (_previewInstance.GetComponent<TrapInfo>()
                            .GetRotation(Rotation) % 4), 0f);

                        var components = new List<Component>();
                        // All four loops below reuse this one snapshot. Destroy only takes effect
                        // at the end of the frame, so later loops still see, and can call,
                        // components already queued for removal.
                        _previewInstance.GetComponentsInChildren(components);
                        foreach (var component in components)
                        {
                            // The trap's gameplay components named here are queued for removal
                            // first.
                            if (component is TrapKillZone 
                                || component is TrapDecorationRemover
                                || component is Yeeter
                                || component is Trap)
                            {
                                Destroy(component);
                            }
                        }
                        
                        foreach (var component in components)
                        {
                            // Everything except transforms, the listed renderers, mesh filters and
                            // TrapInfo is queued for removal. TrapInfo must stay because Rotation
                            // and IsValid read it later. LineRenderer must stay because IsValid
                            // colours the outline through it.
                            if (component is Transform || component is MeshRenderer || component is SkinnedMeshRenderer
                                || component is TrapInfo || component is LineRenderer 
                                || component is MeshFilter|| component is SpriteRenderer)
                                continue;
                            Destroy(component);
                        }
                        
                        foreach (var component in components)
                        {
                            // TrapDirection is not in the keep list above, but ShowDirection still
                            // runs because its removal waits for the end of the frame.
                            if (component is TrapDirection)
                            {
                                ((TrapDirection) component).ShowDirection();
                            }
                        }
                        
                        foreach (var component in components)
                        {
                            if (component is MeshRenderer)
                            {
                                var renderer = (MeshRenderer) component;
                                // The materials array is a copy, so it has to be assigned back for
                                // the change to take effect; read shared, so no material is copied.
                                var mats = renderer.sharedMaterials;
                                for (var i = 0; i < mats.Length; i++)
                                {
                                    mats[i] = previewMat;
                                }

                                renderer.materials = mats;
                            }
                            
                            if (component is SkinnedMeshRenderer)
                            {
                                var renderer = (SkinnedMeshRenderer) component;
                                var mats = renderer.sharedMaterials;
                                for (var i = 0; i < mats.Length; i++)
                                {
                                    mats[i] = previewMat;
                                }

                                renderer.materials = mats;
                            }
                            
                            
                        }
                        
                        
                        // Turns on the outline whose LineRenderer IsValid colours. Every trap
                        // prefab's TrapInfo must have outline set, or this line throws.
                        _previewInstance.GetComponent<TrapInfo>().outline.SetActive(true);
                    }
                    else
                    {
                        if (_previewInstance)
                            Destroy(_previewInstance);
                    }
                }
                
            }
        }

        private Vector3 _position;

        public Vector3 Position
        {
            get => _position;
            set
            {
                _position = value;
                if (_previewInstance)
                {
                    _previewInstance.transform.position = _position;
                }
            }
        }

        private bool _isValid;

        public bool IsValid
        {
            get => _isValid;
            set
            {
                // The value is always stored but only applied to an existing copy. A copy built
                // later keeps its prefab outline colour until IsValid is set again.
                _isValid = value;
                if (_previewInstance)
                {
                    var lineRenderer = _previewInstance.GetComponent<TrapInfo>().outline.GetComponent<LineRenderer>();
                    lineRenderer.startColor = _isValid ? Color.green : Color.red;
                    lineRenderer.endColor = _isValid ? Color.green : Color.red;
                }
            }
        }

        private int _rotation;

        public int Rotation
        {
            get => _rotation;
            set
            {
                // Only a changed value resets the copy, so setting the same step repeatedly costs
                // nothing.
                if (value != _rotation)
                {
                    _rotation = value;
                    if (_previewInstance)
                    {
                        Debug.Log("Recalculating preview rotation");
                        // Rotate is relative, so the angles are zeroed first. Without this, each
                        // change would add onto the previous turn.
                        _previewInstance.transform.eulerAngles = Vector3.zero;
                        _previewInstance.transform.Rotate(0f, 90 * (_previewInstance.GetComponent<TrapInfo>()
                            .GetRotation(_rotation) % 4), 0f);
                    }
                }
            }
        }

        /// <summary>
        /// Current ghost copy, created and replaced by the TrapPrefab setter. It is null or
        /// destroyed when no prefab is set.
        /// </summary>
        private GameObject _previewInstance;
    }
}
