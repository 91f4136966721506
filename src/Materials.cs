using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Owns the nine standard materials that plates and end objects are drawn with, and colours them,
/// the UI and the player from the palettes of the "Palettes" resource.
/// </summary>
public class Materials : MonoBehaviour {
	private const int kNUM_MATERIALS = 9;
	private const int kNUM_OPAQUE = 5;				// 0-4 opaque, 5-8 transparent
	private const int kNUM_COLORS = kNUM_MATERIALS + 2;	// then the theme colours A and B
	
	/// <summary>
	/// Alpha of the transparent materials; each level sets its own (see SequenceDesc.TransAlpha).
	/// </summary>
	public static float TransAlpha = 120.0f / 255.0f;
	
	public Material[] StandardMaterials { get; set; }
	
	private Dictionary<string, Color[]> m_Palettes;
	private Color[] m_Shown;
	private Color[] m_BlendFrom;
	private Color[] m_BlendTo;
	private float m_BlendTime;
	private float m_BlendTimer;
	private bool m_Blending;
	
	private UIController m_UI;
	private PlayerTransform m_Player;
	
	/// <summary>
	/// Makes the materials from two blank resources, coloured with the file's first palette. The UI
	/// and the player are coloured only when a palette is applied, after their Start.
	/// </summary>
	void Awake() {
		m_Palettes = new Dictionary<string, Color[]>();
		var sr = new StringReader((Resources.Load("Palettes") as TextAsset).text);
		string line;
		
		// one palette a line: name, then eleven colours as #RRGGBB
		while ((line = sr.ReadLine()) != null) {
			string[] words = line.Split(new char[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("//"))
				continue;
			
			var colors = new Color[kNUM_COLORS];
			for (int i = 0; i < kNUM_COLORS; ++i) {
				int rgb = System.Convert.ToInt32(words[i + 1].TrimStart('#'), 16);
				colors[i] = new Color(((rgb >> 16) & 0xff) / 255.0f, ((rgb >> 8) & 0xff) / 255.0f, (rgb & 0xff) / 255.0f, 1.0f);
			}
			
			if (m_Shown == null)
				m_Shown = colors;
			m_Palettes[words[0]] = colors;
		}
		
		Material opaque = Resources.Load("plate_opaque") as Material;
		Material transparent = Resources.Load("plate_transparent") as Material;
		
		StandardMaterials = new Material[kNUM_MATERIALS];
		for (int i = 0; i < kNUM_MATERIALS; ++i) {
			StandardMaterials[i] = new Material(i < kNUM_OPAQUE ? opaque : transparent);
			Color col = m_Shown[i];
			col.a = i < kNUM_OPAQUE ? 1.0f : TransAlpha;
			StandardMaterials[i].color = col;
		}
	}
	
	void Update() {
		if (m_Blending == false)
			return;
		
		m_BlendTimer += Time.deltaTime;
		float t = m_BlendTime > 0.0f ? Mathf.Clamp01(m_BlendTimer / m_BlendTime) : 1.0f;
		
		var colors = new Color[kNUM_COLORS];
		for (int i = 0; i < kNUM_COLORS; ++i) {
			colors[i] = Color.Lerp(m_BlendFrom[i], m_BlendTo[i], t);
		}
		
		m_Blending = t < 1.0f;
		Apply(colors);
	}
	
	public void SetPalette(string name) {
		m_Blending = false;
		Apply(m_Palettes[name]);
	}
	
	/// <summary>
	/// Blends from the colours shown now to the named palette over the given seconds; a later call
	/// starts again from wherever this one has got to.
	/// </summary>
	public void BlendToPalette(string name, float seconds) {
		m_BlendFrom = m_Shown;
		m_BlendTo = m_Palettes[name];
		m_BlendTime = seconds;
		m_BlendTimer = 0.0f;
		m_Blending = true;
	}
	
	/// <summary>
	/// Copies of the standard materials as they are now, for one plate to fade on its own.
	/// </summary>
	public TransparentMaterialArray GetTransparentMaterialArray() {
		var array = new TransparentMaterialArray();
		array.Array = new Material[kNUM_MATERIALS];
		for (int i = 0; i < kNUM_MATERIALS; ++i) {
			array.Array[i] = new Material(StandardMaterials[i]);
		}
		return array;
	}
	
	/// <summary>
	/// The materials keep their alpha; the UI takes A, B and A for its icons, the player A and B.
	/// </summary>
	private void Apply(Color[] colors) {
		m_Shown = colors;
		
		for (int i = 0; i < kNUM_MATERIALS; ++i) {
			Color col = colors[i];
			col.a = StandardMaterials[i].color.a;
			StandardMaterials[i].color = col;
		}
		
		if (m_UI == null)
			m_UI = GameObject.Find("UI").GetComponent<UIController>();
		if (m_Player == null)
			m_Player = GameObject.Find("Player").GetComponent<PlayerTransform>();
		
		m_UI.ColorA = colors[kNUM_MATERIALS];
		m_UI.ColorB = colors[kNUM_MATERIALS + 1];
		m_UI.IconColor = colors[kNUM_MATERIALS];
		m_Player.ColorA = colors[kNUM_MATERIALS];
		m_Player.ColorB = colors[kNUM_MATERIALS + 1];
	}
}
