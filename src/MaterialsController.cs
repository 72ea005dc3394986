/*
 * Applies team materials to listed ceiling and wall objects. Renderers are cached once in Awake.
 * SetMaterials runs on enable and can be called again later; it picks each material by the parent
 * BaseConController's colorId.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class MaterialsController : MonoBehaviour
{
    [Header("Meshes")]
    public List<GameObject> ceilings;
    public List<GameObject> walls;

    [Header("Mats List")]
    public List<Material> ceilingMats;
    public List<Material> wallMats;

    [Header("Controlling Obj")]
    [SerializeField]
    private BaseConController controllingStation;

    private List<Renderer> _ceilingRenderer;
    private List<Renderer> _wallsRenderer;

    private void Awake()
    {
        _ceilingRenderer = new List<Renderer>();
        foreach (GameObject obj in ceilings)
        {
            _ceilingRenderer.Add(obj.GetComponent<Renderer>());
        }

        _wallsRenderer = new List<Renderer>();
        foreach (GameObject obj in walls)
        {
            _wallsRenderer.Add(obj.GetComponent<Renderer>());
        }

        // Replaces any serialized value with the nearest BaseConController on this object or one
        // of its parents.
        controllingStation = GetComponentInParent<BaseConController>();
    }

    private void OnEnable()
    {
        SetMaterials();
    }

    public void SetMaterials()
    {
        // ceilingMats and wallMats each need an entry at every colorId the station can hold; for
        // example, colorId 2 selects the third material of each list.
        if(_ceilingRenderer.Count>0)
            foreach (Renderer rend in _ceilingRenderer)
            {
                rend.material = ceilingMats[controllingStation.colorId];
            }

        if (_wallsRenderer.Count > 0)
            foreach (Renderer rend in _wallsRenderer)
            {
                rend.material = wallMats[controllingStation.colorId];
            }
    }
}
