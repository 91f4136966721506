using UnityEngine;

public class TMXLoader : MonoBehaviour
{
    private const int kMAX_SAFE_AREAS = 9;

	public TextAsset	m_TMXFile;

    public Vector4[] SafeAreas;
    public bool[] SafeAreaIsZtatiq;
    public int NumSafeAreas;

	private MeshRenderer	m_MeshRenderer;

	// Mesh used for rendering
	private MeshFilter	m_MeshFilter;

    public float m_LocalScale = 1f;
    public float m_GridScale = 1f;

    private void Awake()
    {
		// Added at runtime, so the prefab must not already carry a MeshRenderer; AddComponent
		// would return null and the next lines would throw.
		m_MeshRenderer = gameObject.AddComponent<MeshRenderer>();
		// Needs an active object with exactly this name holding a Materials component, or this
		// throws.
		Materials materials = ( GameObject.Find( "MaterialManagerObject" ) as GameObject).GetComponent<Materials>();
		m_MeshRenderer.sharedMaterials = materials.StandardMaterials;
		// Hidden after setup.
		m_MeshRenderer.enabled = false;
	}
}
