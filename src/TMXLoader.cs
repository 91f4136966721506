using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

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
		Materials materials = GameObject.Find( "MaterialManagerObject" ).GetComponent<Materials>();
		m_MeshRenderer.sharedMaterials = materials.StandardMaterials;
		// Hidden after setup.
		m_MeshRenderer.enabled = false;
		LoadTMX();
	}

    /// <summary>
    /// Reads the Tiled map: each rectangle of its object group becomes a safe area (centre x, y,
    /// half width, height; the map's centre at 0, y up, one tile = m_GridScale * m_LocalScale),
    /// and each filled tile of its CSV tile layer a quad of the mesh.
    /// </summary>
    private void LoadTMX()
    {
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(m_TMXFile.text);
		XmlElement map = doc.DocumentElement;
		int width = int.Parse(map.GetAttribute("width"));
		int height = int.Parse(map.GetAttribute("height"));
		float tile = m_GridScale * m_LocalScale;
		float toX = tile / float.Parse(map.GetAttribute("tilewidth"), CultureInfo.InvariantCulture);		// pixels to world units
		float toY = tile / float.Parse(map.GetAttribute("tileheight"), CultureInfo.InvariantCulture);
		float left = -0.5f * width * tile;
		float top = 0.5f * height * tile;

		SafeAreas = new Vector4[kMAX_SAFE_AREAS];
		SafeAreaIsZtatiq = new bool[kMAX_SAFE_AREAS];
		NumSafeAreas = 0;
		foreach (XmlElement o in map.SelectNodes("objectgroup/object"))
		{
			if (NumSafeAreas == kMAX_SAFE_AREAS)
				break;
			float halfW = 0.5f * float.Parse(o.GetAttribute("width"), CultureInfo.InvariantCulture) * toX;
			float halfH = 0.5f * float.Parse(o.GetAttribute("height"), CultureInfo.InvariantCulture) * toY;
			SafeAreas[NumSafeAreas] = new Vector4(left + float.Parse(o.GetAttribute("x"), CultureInfo.InvariantCulture) * toX + halfW,
				top - float.Parse(o.GetAttribute("y"), CultureInfo.InvariantCulture) * toY - halfH, halfW, halfH);
			SafeAreaIsZtatiq[NumSafeAreas] = o.GetAttribute("type") == "ztatiq";
			NumSafeAreas++;
		}

		string[] tiles = map.SelectSingleNode("layer/data").InnerText.Split(',');
		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		for (int i = 0; i < width * height; i++)
		{
			if (int.Parse(tiles[i]) == 0)
				continue;
			// bottom-left, top-left, top-right, bottom-right; clockwise seen from the camera
			float x = left + (i % width) * tile;
			float y = top - (i / width + 1) * tile;
			int n = vertices.Count;
			vertices.Add(new Vector3(x, y, 0f));
			vertices.Add(new Vector3(x, y + tile, 0f));
			vertices.Add(new Vector3(x + tile, y + tile, 0f));
			vertices.Add(new Vector3(x + tile, y, 0f));
			triangles.AddRange(new int[] { n, n + 1, n + 2, n, n + 2, n + 3 });
		}

		Mesh mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
		m_MeshFilter = gameObject.AddComponent<MeshFilter>();
		m_MeshFilter.mesh = mesh;
	}
}
