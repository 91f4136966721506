/*
 * Loads per-level sequence definitions from text assets in Resources during Awake and hands them
 * out one at a time through GetSequence. Each asset's first line is a ';'-separated list of
 * key=value settings filling that level's SequenceDesc; each later non-comment line opens a
 * sequence whose item lines run to a "}" line. After a level loads, every sequence gets a
 * NextSequence list of the other indices allowed to follow it. SetLevel selects a level and resets
 * the cursor; GetSequence then returns sequences in file order, or randomly without immediate
 * repeats until EndLevel.
 */
using UnityEngine;
using System.IO;
using System.Globalization;

/// <summary>
/// Per-level settings from a file's first line; LoadSequences assigns defaults before applying the
/// file's keys.
/// </summary>
public class SequenceDesc {
	public bool IsRandom { get; set; }
	public string Message { get; set; }
	public float Length { get; set; }
	public string Palette { get; set; }
	public AudioSource Music { get; set; }
	public float BPM { get; set; }
	public float Speed { get; set; }
	public GameObject EndObject { get; set; }
	public float GuideMaxZBeats { get; set; }
	public float GuideFadeZBeats { get; set; }
	public float PlateFadeBeats { get; set; }
	public float TransAlpha { get; set; }
	/// <summary>
	/// -1 means none; otherwise a random level returns this index first after SetLevel.
	/// </summary>
	public int FirstSequence { get; set; }
}

/// <summary>
/// One item line of a sequence; Flags combines SequenceItem.Flag bits, one per motion option
/// present on the line.
/// </summary>
public class SequenceItem {
	public GameObject GO { get; set; }
	public GameObject GO_ztatiq { get; set; }
	public GameObject GO_alt { get; set; }
	public Mesh RenderMesh { get; set; }
	public Mesh RenderMesh_ztatiq { get; set; }
	public Mesh RenderMesh_alt { get; set; }
	public TMXLoader Loader { get; set; }
	public TMXLoader Loader_ztatiq { get; set; }
	public TMXLoader Loader_alt { get; set; }
	public int Flags { get; set; }
	public float Speed { get; set; }
	/// <summary>
	/// A single "rotate" value goes into z with RotateConstant; four values are kept as given with
	/// Rotate.
	/// </summary>
	public Vector4 RotateParams { get; set; }
	public Globals.Interval Interval { get; set; }
	public Vector2 Offset { get; set; }
	public Vector4 TranslateParams { get; set; }
	/// <summary>
	/// Reciprocal of the second "alt" value: "alt=name,4" gives 0.25.
	/// </summary>
	public float AnimationSpeed { get; set; }
	
	public enum Flag {
		Rotate			= 1,	// running relative rotation
		RotateConstant	= 2,	// performing constant rotation
		Translate		= 4,	// performing translation
		Animate			= 8,	// performing sequence animation (such as blinking)
	}
}

/// <summary>
/// ReadSequence fills Items in order and NumItems counts them, up to kMAX_ITEMS per sequence.
/// </summary>
public class Sequence {
	private const int kMAX_ITEMS = 24;
	
	public Sequence() {
		Items = new SequenceItem[kMAX_ITEMS];
		NumItems = 0;
		// Quantize starts true; a "noquant" token on any item line clears it for the whole
		// sequence.
		Quantize = true;
	}
	
	public SequenceItem[] Items { get; set; }
	public int NumItems { get; set; }
	public string ExcludeString { get; set; }
	public int[] NextSequence { get; set; }
	public bool Quantize { get; set; }
}

public class SequenceManager : MonoBehaviour {
	/// <summary>
	/// Levels 0 to 9 are regular; indices 10 to 15 are the named special levels below, filling all
	/// kMAX_LEVELS slots.
	/// </summary>
	private const int kMAX_SEQUENCES = 64;			// per level
	private const int kMAX_LEVELS = 16;
	public const int kATTRACT_LEVEL = 10;			// attract mode
	public const int kATTRACT_COMPLETE_LEVEL = 11;	// attract mode - level complete
	public const int kTUTORIAL_LEVEL = 12;
	public const int kFINAL_LEVEL_COMPLETE = 13;
	public const int kGAME_COMPLETE = 14;
	public const int kTEST_LEVEL = 15;
		
	public SequenceDesc[] Descriptors { get; set; }
	
	/// <summary>
	/// Indexed [level, sequence]; m_SequenceCount[level] counts filled slots, in file order from 0.
	/// </summary>
	private Sequence[,]		m_Sequences;
	private int[]			m_SequenceCount;
	private	int				m_Level;
	private bool			m_FirstSequence;
	/// <summary>
	/// Index of the last sequence returned for the current level, -1 before the first; both ordered
	/// and random modes share it as their cursor.
	/// </summary>
	private int				m_LastSequence;
	/// <summary>
	/// Set by EndLevel and cleared by SetLevel; only random levels read it.
	/// </summary>
	private bool			m_ForceNull;
	private float			m_Timer;
	
	/// <summary>
	/// LoadSequences resolves "audio", "endobj" and item objects with GameObject.Find, so those
	/// scene objects must be active when this Awake runs.
	/// </summary>
	void Awake() {
		m_Sequences = new Sequence[kMAX_LEVELS, kMAX_SEQUENCES];
		m_SequenceCount = new int[kMAX_LEVELS];
		Descriptors = new SequenceDesc[kMAX_LEVELS];
		m_LastSequence = -1;
		
		LoadSequences(0, "Sequences/seq_0");
		LoadSequences(1, "Sequences/seq_1");
		LoadSequences(2, "Sequences/seq_2");
		LoadSequences(3, "Sequences/seq_3");
		LoadSequences(4, "Sequences/seq_4");
		LoadSequences(5, "Sequences/seq_5");
		LoadSequences(6, "Sequences/seq_6");
		LoadSequences(7, "Sequences/seq_7");
		LoadSequences(8, "Sequences/seq_8");
		LoadSequences(9, "Sequences/seq_9");
		LoadSequences(kATTRACT_LEVEL, "Sequences/seq_attract");
		LoadSequences(kATTRACT_COMPLETE_LEVEL, "Sequences/seq_attract_complete");
		LoadSequences(kTUTORIAL_LEVEL, "Sequences/seq_tutorial");
		LoadSequences(kFINAL_LEVEL_COMPLETE, "Sequences/seq_final_level_complete");
		LoadSequences(kGAME_COMPLETE, "Sequences/seq_game_complete");
		LoadSequences(kTEST_LEVEL, "Sequences/seq_test");
		
		SetLevel(kATTRACT_LEVEL);
	}
	
	// Use this for initialization
	void Start() {
	}
	
	// Update is called once per frame
	void Update() {
	}
	
	/// <summary>
	/// Resets the cursor, so the next GetSequence starts over: index 0 for ordered levels,
	/// FirstSequence or a fresh draw for random ones.
	/// </summary>
	public void SetLevel(int level) {
		m_Level = level;
		m_LastSequence = -1;
		m_ForceNull = false;
		m_FirstSequence = true;
	}
	
	/// <summary>
	/// Ordered levels ignore this; they return null once their list runs out.
	/// </summary>
	public void EndLevel() {
		m_ForceNull = true;
	}
	
	/// <summary>
	/// Random levels: the first call after SetLevel returns FirstSequence when it is not -1; later
	/// calls draw from the previous sequence's NextSequence list. Example: three sequences, no
	/// excludes, last was 1, so the draw is from {0, 2}.
	/// </summary>
	public Sequence GetSequence() {
		int level = m_Level;
		
		if (Descriptors[level].IsRandom == true) {
			if (m_ForceNull == true) {
				return null;
			}
			
			int random = Descriptors[level].FirstSequence;
			
			// find a random sequence, that isn't the same as before
			if (m_FirstSequence == false || random == -1) {
				// NextSequence never holds its own index, and Random.Range(0, n) never returns -1,
				// so each branch's first draw already differs from m_LastSequence.
				do {
					if (m_LastSequence == -1) {
						// find just any random
						random = Random.Range(0, m_SequenceCount[level]);
					} else {
						// find random from next sequences of last sequence
						int[] next = m_Sequences[level, m_LastSequence].NextSequence;
						random = next[Random.Range(0, next.Length)];
					}
				} while (random == m_LastSequence);
			} else {
				m_FirstSequence = false;
			}
			
			m_LastSequence = random;
			return m_Sequences[level, random];
		} else {
			// The cursor starts at -1, so the first call returns index 0; past the end it stays
			// null until SetLevel.
			m_LastSequence++;
			if (m_LastSequence < m_SequenceCount[level])
				return m_Sequences[level, m_LastSequence];
			
			return null;
		}
	}
	
	/// <summary>
	/// The difficulty argument is the level index that the descriptor and sequences are stored
	/// under.
	/// </summary>
	private void LoadSequences(int difficulty, string name) {
		var textAsset = Resources.Load(name) as TextAsset;
		var sr = new StringReader(textAsset.text);
		
		// read the first line specifying param=val pairs regarding overall shape/environment
		string line = sr.ReadLine();
		string[] globals = line.Split(';');
		SequenceDesc desc = new SequenceDesc();
			
		// Defaults come first, so a key absent from the first line keeps these values.
		desc.IsRandom = true;
		desc.Message = "empty message";
		desc.Length = 60.0f;
		desc.Speed = 30.0f;
		desc.BPM = 90.0f;
		desc.GuideMaxZBeats = 1.0f;
		desc.GuideFadeZBeats = 1.0f;
		desc.PlateFadeBeats = 0.25f;
		desc.TransAlpha = 0.47058824f;	// 120/255.0f
		desc.FirstSequence = -1;
		
		// Stored before parsing; desc is a reference, so the assignments below reach the stored
		// descriptor.
		Descriptors[difficulty] = desc;
		
		// read the subsequent param=val pairs
		foreach (string s in globals) {
			string[] param_val = s.Split('=');
			
			if (param_val[0] == "message") {
				// Strips surrounding quotes: message="Go" stores Go.
				desc.Message = param_val[1].Trim(new char[] { '"' });
			} else if (param_val[0] == "palette") {
				desc.Palette = param_val[1].Trim(new char[] { '"' });
			} else if (param_val[0] == "length") {
				desc.Length = float.Parse(param_val[1], CultureInfo.InvariantCulture);
			} else if (param_val[0] == "random") {
				// Since the default is random, any "random" entry whose value is not exactly
				// "true" makes the level ordered.
				if (param_val.Length > 1 && param_val[1] == "true")
					desc.IsRandom = true;
				else
					desc.IsRandom = false;
			} else if (param_val[0] == "audio") {
				// The object is looked up by name in the scene at load time and must carry an
				// AudioSource.
				GameObject go = GameObject.Find(param_val[1].Trim(new char[] { '"' }));
				desc.Music = go.GetComponent<AudioSource>();
			} else if (param_val[0] == "bpm") {
				desc.BPM = float.Parse(param_val[1], CultureInfo.InvariantCulture);
			} else if (param_val[0] == "speed") {
				desc.Speed = float.Parse(param_val[1], CultureInfo.InvariantCulture);
			} else if (param_val[0] == "endobj") {
				desc.EndObject = GameObject.Find(param_val[1].Trim(new char[] { '"' }));
			} else if (param_val[0] == "guidemax") {
				desc.GuideMaxZBeats = float.Parse(param_val[1], CultureInfo.InvariantCulture);
			} else if (param_val[0] == "guidefade") {
				desc.GuideFadeZBeats = float.Parse(param_val[1], CultureInfo.InvariantCulture);
			} else if (param_val[0] == "platefade") {
				desc.PlateFadeBeats = float.Parse(param_val[1], CultureInfo.InvariantCulture);
			} else if (param_val[0] == "transalpha") {
				desc.TransAlpha = float.Parse(param_val[1], CultureInfo.InvariantCulture);
			} else if (param_val[0] == "first") {
				desc.FirstSequence = int.Parse(param_val[1]);
			} else if (param_val[0] == string.Empty) {
				// do nothing
			}
		}
		
		// Each non-empty, non-"//" line starts one sequence; its own text is not used, and
		// ReadSequence consumes lines through the closing "}".
		while ((line = sr.ReadLine()) != null) {
			line = line.Trim();
			if (line == string.Empty || line.StartsWith("//"))			// skip empty/comment lines
				continue;
			
			line = line.Trim();
			var seq = new Sequence();
			ReadSequence(sr, seq);
			// Indices given by "first" and "exclude" refer to this file order, counted from 0.
			m_Sequences[difficulty, m_SequenceCount[difficulty]] = seq;
			m_SequenceCount[difficulty] += 1;
		}
		
		// compute next sequences
		for (int i = 0; i < m_SequenceCount[difficulty]; ++i) {
			// NextSequence holds every other index in the level except those listed in the
			// sequence's "exclude" option. Example: five sequences, sequence 1 with exclude=3,4,
			// gives 5 - 2 - 1 = 2 slots filled with {0, 2}.
			Sequence curr = m_Sequences[difficulty, i];
			
			// count number of valid indices
			int excludeCount = 0;
			int[] excludeArray = null;
			
			if (curr.ExcludeString != null) {
				string[] excludeIndices = curr.ExcludeString.Split(',');
				excludeCount = excludeIndices.Length;
				excludeArray = new int[excludeCount];
				for (int j = 0; j < excludeCount; ++j) {
					excludeArray[j] = int.Parse(excludeIndices[j]); 
				}
			}
			
			// Sizing assumes exclude entries are distinct, in range and not the sequence's own
			// index, so the array size matches the indices written below.
			int validCount = m_SequenceCount[difficulty] - excludeCount - 1;
			curr.NextSequence = new int[validCount];
			
			// fill NextSequences
			int idx = 0;
			for (int j = 0; j < m_SequenceCount[difficulty]; ++j) {
				if (j == i)
					continue;
				
				// Here exclude stays true for an index to keep and turns false when the index
				// appears in the exclude list; only kept indices are written.
				bool exclude = true;
				for (int k = 0; k < excludeCount; ++k) {
					if (j == excludeArray[k]) {
						exclude = false;
					}
				}
				
				if (exclude == false)
					continue;
				
				curr.NextSequence[idx] = j;
				idx += 1;
			}
		}
	}
		
	/// <summary>
	/// Reads until a line that is exactly "}" after trimming and skips "//" lines. Every other
	/// line, blank ones included, becomes an item.
	/// </summary>
	private void ReadSequence(StringReader tr, Sequence s) {
		bool done = false;
		while (done == false) {
			string line = tr.ReadLine().Trim();
			if (line == "}") {
				done = true;
			} else if (line.StartsWith("//")) {
				continue;
			} else {
				var item = new SequenceItem();
				InitSequenceItemV2(item, s, line);
				s.Items[s.NumItems] = item;
				s.NumItems += 1;
			}
		}
	}
	
	/// <summary>
	/// Prefers a scene object of that name and falls back to a Resources prefab. The base object
	/// must exist, while the "_ztatiq" variant is optional and stays null when neither is found.
	/// </summary>
	private void InitGameObject(SequenceItem item, string name) {
		GameObject go = GameObject.Find(name);
		if (go == null) {
			go = Resources.Load(name) as GameObject;
		}
		
		item.GO = go;
		item.Loader = go.GetComponent<TMXLoader>();
		item.RenderMesh = go.GetComponent<MeshFilter>().mesh;
		
		go = GameObject.Find(name + "_ztatiq");
		if (go == null) {
			go = Resources.Load(name + "_ztatiq") as GameObject;
		}
		
		item.GO_ztatiq = go;
		if (go != null) {
			item.Loader_ztatiq = go.GetComponent<TMXLoader>();
			item.RenderMesh_ztatiq = go.GetComponent<MeshFilter>().mesh;
		}
	}
	
	/// <summary>
	/// Example: "name;speed=2;rotate=90" sets the object, Speed 2 and RotateParams (0, 0, 90, 0)
	/// with RotateConstant. Defaults are speed 1, no flags and a quarter-note interval.
	/// </summary>
	private void InitSequenceItemV2(SequenceItem item, Sequence s, string str) {
		string[] props = str.Split(';');
		item.Speed = 1.0f;
		item.Flags = 0;
		item.Interval = Globals.Interval.QuarterNote;
		
		foreach (string p in props) {
			string[] param_val = p.Split('=');
			
			// A bare token names the object; "noquant" is excluded because it too has no '=' yet
			// is an option.
			if (param_val.Length == 1 && param_val[0] != string.Empty && param_val[0] != "noquant") {
				InitGameObject(item, param_val[0]);
			} else if (param_val[0] == "speed") {
				item.Speed = float.Parse(param_val[1], CultureInfo.InvariantCulture);
			} else if (param_val[0] == "rotate") {
				string[] rot = param_val[1].Split(',');
				// Counts other than 1 or 4 leave RotateParams and Flags unchanged.
				if (rot.Length == 1) {
					item.RotateParams = new Vector4(0.0f, 0.0f, float.Parse(rot[0], CultureInfo.InvariantCulture), 0.0f);
					item.Flags |= (int)SequenceItem.Flag.RotateConstant;					
				} else if (rot.Length == 4) {
					item.RotateParams = new Vector4(float.Parse(rot[0], CultureInfo.InvariantCulture), float.Parse(rot[1], CultureInfo.InvariantCulture),
						float.Parse(rot[2], CultureInfo.InvariantCulture), float.Parse(rot[3], CultureInfo.InvariantCulture));
					item.Flags |= (int)SequenceItem.Flag.Rotate;
				}
			} else if (param_val[0] == "translate") {
				string[] trans = param_val[1].Split(',');
				Vector4 v;
				v.x = float.Parse(trans[0], CultureInfo.InvariantCulture);
				v.y = float.Parse(trans[1], CultureInfo.InvariantCulture);
				v.z = float.Parse(trans[2], CultureInfo.InvariantCulture);
				v.w = float.Parse(trans[3], CultureInfo.InvariantCulture);
				item.TranslateParams = v;
				item.Flags |= (int)SequenceItem.Flag.Translate;
			} else if (param_val[0] == "offset") {
				string[] o = param_val[1].Split(',');
				Vector2 v;
				v.x = float.Parse(o[0], CultureInfo.InvariantCulture);
				v.y = float.Parse(o[1], CultureInfo.InvariantCulture);
				item.Offset = v;
			} else if (param_val[0] == "interval") {
				// An unrecognised name keeps the interval already set, by default QuarterNote.
				if (param_val[1] == "thirtysecond") {
					item.Interval = Globals.Interval.ThirtySecondNote;
				} else if (param_val[1] == "sixteenth") {
					item.Interval = Globals.Interval.SixteenthNote;
				} else if (param_val[1] == "eighth") {
					item.Interval = Globals.Interval.EighthNote;
				} else if (param_val[1] == "quarter") {
					item.Interval = Globals.Interval.QuarterNote;
				} else if (param_val[1] == "half") {
					item.Interval = Globals.Interval.HalfNote;
				} else if (param_val[1] == "whole") {
					item.Interval = Globals.Interval.WholeNote;
				} else if (param_val[1] == "overlap") {
					item.Interval = Globals.Interval.Overlap;
				} else if (param_val[1] == "quarter3") {
					item.Interval = Globals.Interval.QuarterNoteTripet;
				} else if (param_val[1] == "eighth3") {
					item.Interval = Globals.Interval.EighthNoteTriplet;
				}
			} else if (param_val[0] == "exclude") {
				// Stored on the sequence rather than the item; if several lines set it, the last
				// one read wins.
				s.ExcludeString = param_val[1];
			} else if (param_val[0] == "noquant") {
				s.Quantize = false;
			} else if (param_val[0] == "alt") {
				string[] alt_props = param_val[1].Split(',');
				string name = alt_props[0];
				// Resolved like the base object, but it must exist, since its components are read
				// without a check.
				GameObject go = GameObject.Find(name);
				if (go == null) {
					go = Resources.Load(name) as GameObject;
				}
					
				item.GO_alt = go;
				item.Loader_alt = go.GetComponent<TMXLoader>();
				item.RenderMesh_alt = go.GetComponent<MeshFilter>().mesh;
				item.AnimationSpeed = 1.0f / float.Parse(alt_props[1], CultureInfo.InvariantCulture);
				item.Flags |= (int)SequenceItem.Flag.Animate;
					
			} else if (param_val[0] == string.Empty) {
				// do nothing
			}
		}
	}
}
