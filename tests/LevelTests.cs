/*
 * Checks the level data against what the game loads and plays. Each sequence file's header and
 * item lines are parsed here and compared field by field with the SequenceManager's descriptors
 * and sequences. Plate TMX maps are compared with their loaders' safe areas and meshes. Spawned
 * plates are stepped frame by frame to check motion, fading, animation, beat spacing and
 * end-of-level removal. Every test begins with a fresh Play.Start, and InOrder or Begin then puts
 * the sequence manager back at the start of the level so sequences can be matched to file blocks
 * by index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;
using Xunit;
using Flag = SequenceItem.Flag;

public class LevelTests
{
	/// <summary>
	/// The position in this array is the level number: the file seq_&lt;name&gt;.txt at index n is
	/// expected to load as descriptor n.
	/// </summary>
	static readonly string[] kFiles = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "attract", "attract_complete", "tutorial",
		"final_level_complete", "game_complete", "test" };
	/// <summary>
	/// The position of a name is cast to Globals.Interval, so "eighth3" becomes 8. A name that is
	/// not in the list gives -1.
	/// </summary>
	static readonly string[] kIntervals = { "thirtysecond", "sixteenth", "eighth", "quarter", "half", "whole", "", "", "eighth3", "quarter3", "overlap" };
	const int kTest = SequenceManager.kTEST_LEVEL;

	static string Res(string path) => Path.Combine(AppContext.BaseDirectory, "Resources", path);
	static SequenceManager Seqs => Play.Get<SequenceManager>("SequenceManagerObject");
	static PlateManager Plates => Play.Get<PlateManager>("PlateManagerObject");
	static bool Has(SequenceItem it, Flag f) => (it.Flags & (int)f) != 0;
	static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
	static void Near(float e, float a, float tol = 1e-3f) => Assert.True(Math.Abs(e - a) <= tol, $"{e} vs {a}");
	static void Near(Vector4 e, Vector4 a) => Assert.True(e == a, $"{e} vs {a}");
	/// <summary>
	/// Reduces the difference to the range 0..360 so that whole turns cancel. For e = -10 and a =
	/// 350, d is 0. For e = 0 and a = 0.01, d is 359.99, which is accepted.
	/// </summary>
	static void AngleNear(float e, float a) { float d = ((e - a) % 360 + 360) % 360; Assert.True(d < 0.05f || d > 359.95f, $"{e} vs {a}"); }

	/// <summary>
	/// Clears the level's random flag so GetSequence hands out the sequences in file order, and
	/// collects them until it returns null. It then restores the flag and calls SetLevel again so
	/// the next caller starts the level afresh.
	/// </summary>
	static List<Sequence> InOrder(SequenceManager sm, int level)
	{
		SequenceDesc d = sm.Descriptors[level];
		bool random = d.IsRandom;
		d.IsRandom = false;
		sm.SetLevel(level);
		var list = new List<Sequence>();
		for (Sequence s; (s = sm.GetSequence()) != null;) list.Add(s);
		d.IsRandom = random;
		sm.SetLevel(level);
		return list;
	}

	/// <summary>
	/// The second value returned is the z distance covered in one beat, 60/BPM times Speed. At 120
	/// BPM and speed 2 that is 0.5 s × 2 = 1 unit per beat, matching the per-frame movement of
	/// GlobalGameSpeed × deltaTime.
	/// </summary>
	static (PlateManager.Plate[], float, List<Sequence>) Begin(int level, float beats)
	{
		Play.Start();
		SequenceDesc d = Seqs.Descriptors[level];
		Globals.MusicBPM = d.BPM;
		Globals.GlobalGameSpeed = d.Speed;
		List<Sequence> seqs = InOrder(Seqs, level);
		Plates.SetLevel(level);
		Plates.SpawnAllPlates(beats);
		// The plate pool is private, so it is read by reflection to reach each plate's item, timer
		// and transform.
		var pool = typeof(PlateManager).GetField("m_Plates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Plates);
		return ((PlateManager.Plate[])pool, 60f / d.BPM * d.Speed, seqs);
	}

	/// <summary>
	/// Parses one item line of the form "name;key=value;..." and asserts that the item built from
	/// it matches. The name must resolve to the item's GameObject, loader, mesh and its _ztatiq
	/// twin. Absent keys leave speed 1, a quarter-note interval and zero vectors. The keys seen are
	/// returned so the caller can check option coverage.
	/// </summary>
	static IEnumerable<string> CheckItem(string line, SequenceItem it)
	{
		string[] parts = line.Split(';');
		GameObject go = GameObject.Find(parts[0]);
		Assert.Equal(new object[] { go, go.GetComponent<TMXLoader>(), go.GetComponent<MeshFilter>().mesh, GameObject.Find(parts[0] + "_ztatiq") },
			new object[] { it.GO, it.Loader, it.RenderMesh, it.GO_ztatiq });
		int flags = 0; float speed = 1; var interval = Globals.Interval.QuarterNote;
		Vector4 rot = default, trans = default, off = default;
		var keys = new List<string>();
		foreach (string[] kv in parts.Skip(1).Select(p => p.Split('=')))
		{
			keys.Add(kv[0]);
			// Every value is parsed as a comma-separated number list except those of interval and
			// alt, which start with names. A key without '=', such as noquant, gets null.
			float[] n = kv.Length < 2 || kv[0] == "interval" || kv[0] == "alt" ? null : kv[1].Split(',').Select(F).ToArray();
			switch (kv[0])
			{
				case "speed": speed = n[0]; break;
				case "offset": off = new Vector4(n[0], n[1], 0, 0); break;
				case "interval": interval = (Globals.Interval)Array.IndexOf(kIntervals, kv[1]); break;
				case "translate": flags |= (int)Flag.Translate; trans = new Vector4(n[0], n[1], n[2], n[3]); break;
				case "rotate":
					// One rotate value means a constant spin stored in z, so rotate=90 gives
					// RotateConstant with (0,0,90,0). Four values mean a turn that keeps all four
					// values. The extra key rotate1 or rotate4 records which form was seen.
					flags |= (int)(n.Length == 1 ? Flag.RotateConstant : Flag.Rotate);
					rot = n.Length == 1 ? new Vector4(0, 0, n[0], 0) : new Vector4(n[0], n[1], n[2], n[3]);
					keys.Add("rotate" + n.Length);
					break;
				case "alt":
					string[] a = kv[1].Split(',');
					GameObject alt = GameObject.Find(a[0]);
					flags |= (int)Flag.Animate;
					Assert.Equal(new object[] { alt, alt.GetComponent<TMXLoader>(), alt.GetComponent<MeshFilter>().mesh },
						new object[] { it.GO_alt, it.Loader_alt, it.RenderMesh_alt });
					// The item stores the reciprocal of the alt line's second number, so
					// alt=name,4 expects an AnimationSpeed of 0.25.
					Near(1f / F(a[1]), it.AnimationSpeed, 1e-6f);
					break;
				// exclude and noquant belong to the whole sequence and are checked by the caller.
				case "exclude": case "noquant": break;
				default: Assert.Fail("unknown item key in: " + line); break;
			}
		}
		Assert.Equal(new object[] { flags, speed, interval }, new object[] { it.Flags, it.Speed, it.Interval });
		Near(rot, it.RotateParams);
		Near(trans, it.TranslateParams);
		Near(off, new Vector4(it.Offset.x, it.Offset.y, 0, 0));
		return keys;
	}

	[Fact]
	public void SequenceFiles_SettingsLevelsAndItemOptions()
	{
		// The culture here writes decimals with commas, while the expected values are parsed with
		// the invariant culture. The loaded values can therefore match only if loading does not
		// use the current culture.
		Play.Start(culture: Play.CommaDecimals);
		var sm = Seqs;
		var keys = new HashSet<string>();
		// Defaults used when a key is missing from a file's first line. The subset check below
		// fails on any header key that is not listed here.
		var defaults = "message= palette= length= bpm= speed= audio= endobj= random=true first=-1 guidemax=1 guidefade=1 platefade=0.25 transalpha=0.47058824"
			.Split(' ').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
		for (int level = 0; level < kFiles.Length; level++)
		{
			string[] lines = File.ReadAllLines(Res("Sequences/seq_" + kFiles[level] + ".txt"));
			// A bare key with no '=' maps to an empty string, and surrounding quotes are stripped
			// from values.
			var set = lines[0].Split(';').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p.Length > 1 ? p[1].Trim('"') : "");
			Assert.Subset(defaults.Keys.ToHashSet(), set.Keys.ToHashSet());
			keys.UnionWith(set.Keys);
			string Get(string k) => set.GetValueOrDefault(k, defaults[k]);
			SequenceDesc d = sm.Descriptors[level];
			Assert.Equal(new object[] { Get("message"), Get("palette"), Get("random") == "true", int.Parse(Get("first")),
				GameObject.Find(Get("audio")).GetComponent<AudioSource>(), GameObject.Find(Get("endobj")) },
				new object[] { d.Message, d.Palette, d.IsRandom, d.FirstSequence, d.Music, d.EndObject });
			Assert.Equal(new[] { "length", "bpm", "speed", "guidemax", "guidefade", "platefade", "transalpha" }.Select(k => F(Get(k))),
				new[] { d.Length, d.BPM, d.Speed, d.GuideMaxZBeats, d.GuideFadeZBeats, d.PlateFadeBeats, d.TransAlpha });

			var blocks = new List<List<string>>();
			// After the header, blank lines and // lines are dropped. A "{" line opens a new
			// block, "}" is skipped, and every other line becomes an item of the latest block.
			foreach (string l in lines.Skip(1).Select(l => l.Trim()).Where(l => l != "" && !l.StartsWith("//")))
				if (l == "{") blocks.Add(new List<string>());
				else if (l != "}") blocks.Last().Add(l);
			List<Sequence> seqs = InOrder(sm, level);
			Assert.Equal(blocks.Count, seqs.Count);
			for (int i = 0; i < blocks.Count; i++)
			{
				Assert.Equal(blocks[i].Count, seqs[i].NumItems);
				for (int j = 0; j < blocks[i].Count; j++)
					keys.UnionWith(CheckItem(blocks[i][j], seqs[i].Items[j]));
				var parts = blocks[i].SelectMany(l => l.Split(';')).ToList();
				// A sequence quantizes unless any of its items carries noquant.
				Assert.Equal(!parts.Contains("noquant"), seqs[i].Quantize);
				var ex = parts.Where(p => p.StartsWith("exclude=")).SelectMany(p => p.Substring(8).Split(',')).Select(int.Parse).ToList();
				// NextSequence must be every other block index minus those listed in exclude=
				// lines. For example, with 4 blocks, block 1 with exclude=3 expects {0, 2}.
				Assert.Equal(Enumerable.Range(0, blocks.Count).Where(k => k != i && !ex.Contains(k)), seqs[i].NextSequence);
			}
		}
		// The sequence files taken together must exercise every listed option.
		Assert.Superset(new HashSet<string> { "random", "first", "exclude", "noquant", "offset", "interval", "speed",
			"rotate1", "rotate4", "translate", "alt" }, keys);

		// Random play over 200 picks must start with FirstSequence when it is non-negative. No
		// sequence may follow itself, each pick must be in the previous one's NextSequence, and
		// every sequence must appear at least once.
		foreach (int level in new[] { 3, kTest })
		{
			List<Sequence> seqs = InOrder(sm, level);
			int first = sm.Descriptors[level].FirstSequence, last = -1;
			var seen = new HashSet<int>();
			for (int n = 0, k; n < 200; n++)
			{
				k = seqs.IndexOf(sm.GetSequence());
				if (n == 0 && first >= 0) Assert.Equal(first, k);
				if (last >= 0) { Assert.NotEqual(last, k); Assert.Contains(k, seqs[last].NextSequence); }
				seen.Add(last = k);
			}
			Assert.Equal(seqs.Count, seen.Count);
			// After EndLevel, GetSequence returns null until SetLevel is called again.
			sm.EndLevel();
			Assert.Null(sm.GetSequence());
			sm.SetLevel(level);
			Assert.NotNull(sm.GetSequence());
		}
	}

	[Fact]
	public void Plates_SpawnMoveRotateTranslateAnimateFadeAndEndObjects()
	{
		var (pool, beat, _) = Begin(kTest, 4f);
		var pm = Plates;
		var go = Enumerable.Range(0, 10).Select(i => GameObject.Find("Plate" + i)).ToArray();
		Vector3 gs = PlayerTransform.GridSize;
		float fade = Seqs.Descriptors[kTest].PlateFadeBeats * beat;
		var std = Play.Get<Materials>("MaterialManagerObject").StandardMaterials;
		var seen = new HashSet<string>();
		// Checks a freshly spawned plate. Its x and y, in grid units, are the translate start when
		// the item translates and its offset otherwise. An animated plate sits 1000 lower while
		// animated plates are not allowed. It must also have rotation 0, its main mesh and the
		// shared standard materials.
		void Spawned(int i)
		{
			var it = pool[i].Item;
			var pos = go[i].transform.position;
			bool move = Has(it, Flag.Translate), hide = Has(it, Flag.Animate) && !pm.AllowAnimatedPlates;
			Near((move ? it.TranslateParams.x : it.Offset.x) * gs.x, pos.x);
			Near((move ? it.TranslateParams.y : it.Offset.y) * gs.y - (hide ? 1000f : 0f), pos.y);
			AngleNear(0f, go[i].transform.rotation.eulerAngles.z);
			Assert.Same(it.RenderMesh, go[i].GetComponent<MeshFilter>().mesh);
			Assert.Equal(std, go[i].GetComponent<MeshRenderer>().sharedMaterials);
			seen.Add(!Has(it, Flag.Animate) ? "spawn" : hide ? "hidden" : "shown");
		}
		for (int i = 0; i < 10; i++) Spawned(i);
		for (int f = 0; f < 7200 && seen.Count < 9; f++)
		{
			// Once a hidden spawn has been seen, animated plates are allowed, so a later spawn can
			// be seen shown.
			if (seen.Contains("hidden")) pm.AllowAnimatedPlates = true;
			float[] z0 = go.Select(g => g.transform.position.z).ToArray();
			float[] a0 = go.Select(g => g.GetComponent<MeshRenderer>().sharedMaterials[0].color.a).ToArray();
			Engine.Frame();
			for (int i = 0; i < 10; i++)
			{
				var it = pool[i].Item;
				var pos = go[i].transform.position;
				float rz = go[i].transform.rotation.eulerAngles.z;
				var mesh = go[i].GetComponent<MeshFilter>().mesh;
				var m = go[i].GetComponent<MeshRenderer>().sharedMaterials;
				Vector4 rp = it.RotateParams, tr = it.TranslateParams;
				// A plate whose z grew has wrapped round and spawned again, so it gets the spawn
				// checks instead of the movement checks.
				if (pos.z > z0[i]) { Spawned(i); continue; }
				Near(z0[i] - Globals.GlobalGameSpeed * it.Speed * Time.deltaTime, pos.z);
				Assert.Equal(pos.z >= 0f && pos.z <= 70f, go[i].GetComponent<MeshRenderer>().enabled);
				if (Has(it, Flag.RotateConstant)) { AngleNear(pool[i].Timer * rp.z, rz); seen.Add("spin"); }
				if (Has(it, Flag.Rotate))
				{
					// Turn progress comes from the z before the frame, minus 20, scaled between
					// rp.z and rp.w and clamped, then eased by the curve from angle rp.x to rp.y.
					// For example, rp = (0,90,0,10) at z0 = 25 gives v = 0.5.
					float v = Mathf.Clamp01((z0[i] - 20f - rp.z) / (rp.w - rp.z));
					AngleNear(rp.x + (rp.y - rp.x) * pm.m_AnimationCurve.Evaluate(v), rz);
					if (v > 0f && v < 1f) seen.Add("turn");
				}
				if (Has(it, Flag.Translate))
				{
					// Unlike the turn, the slide uses the z after the frame. It lerps from the
					// translate start at curve value 0 to the offset at 1.
					float v = pm.m_AnimationCurve.Evaluate(Mathf.Clamp01((pos.z - 20f - tr.z) / (tr.w - tr.z)));
					Near(Mathf.Lerp(tr.x, it.Offset.x, v) * gs.x, pos.x);
					Near(Mathf.Lerp(tr.y, it.Offset.y, v) * gs.y, pos.y);
					if (v > 0f && v < 1f) seen.Add("slide");
				}
				if (Has(it, Flag.Animate))
				{
					// The mesh flips every AnimationSpeed of plate time: even counts show the main
					// mesh and odd counts the alternate.
					Assert.Same(((int)(pool[i].Timer / it.AnimationSpeed) & 1) == 0 ? it.RenderMesh : it.RenderMesh_alt, mesh);
					seen.Add(mesh == it.RenderMesh ? "main" : "alt");
				}
				// At z 20 and beyond, the plate keeps the shared standard materials. Below that,
				// within fade distance, it has its own materials, whose alpha is 1 at z 20 and
				// drops linearly toward 0 at 20 − fade. The first five use that alpha and the rest
				// TransAlpha times it; for example, fade 2 at z 19 gives 0.5.
				if (pos.z >= 20f) Assert.Equal(std, m);
				else if (pos.z > 20f - fade)
				{
					float a = 1f + (pos.z - 20f) / fade;
					for (int k = 0; k < 9; k++) { Assert.NotSame(std[k], m[k]); Near(k < 5 ? a : Materials.TransAlpha * a, m[k].color.a); }
					if (z0[i] < 20f) { Assert.True(m[0].color.a < a0[i]); seen.Add("fade"); }
				}
			}
		}
		Assert.Equal(new[] { "alt", "fade", "hidden", "main", "shown", "slide", "spawn", "spin", "turn" }, seen.OrderBy(s => s));

		// With respawning off, RemovePlates(2, true) keeps the plates with z in (0, 20 + 2 beats]
		// where they are. Every other plate gets the ring mesh at x = y = 0 and is lined up in
		// pool order at half-beat steps after the farthest kept plate. With that plate at 22 and a
		// 1-unit beat, they land at 22.5, 23, and so on.
		pm.RespawnPlates = false;
		float[] zb = go.Select(g => g.transform.position.z).ToArray();
		float cut = 20f + 2f * beat;
		Assert.Contains(zb, z => z > cut);
		float next = zb.Where(z => z > 0f && z <= cut).Max() + beat / 2f;
		pm.RemovePlates(2f, true);
		Mesh ring = GameObject.Find("ring").GetComponent<MeshFilter>().mesh;
		for (int i = 0; i < 10; i++)
		{
			Vector3 pos = go[i].transform.position;
			bool kept = zb[i] > 0f && zb[i] <= cut;
			Assert.Equal(!kept, ring == go[i].GetComponent<MeshFilter>().mesh);
			Near(kept ? zb[i] : next, pos.z);
			if (!kept) { Near(0f, pos.x); Near(0f, pos.y); next += beat / 2f; }
		}
		// While the remaining plates run out, none may linger between 20 − fade and −100. After
		// 480 frames all of them are past −100 and hidden.
		for (int f = 0; f < 480; f++) { Engine.Frame(); Assert.DoesNotContain(go, g => g.transform.position.z < 20f - fade && g.transform.position.z > -100f); }
		Assert.All(go, g => Assert.True(g.transform.position.z <= -100f && !g.GetComponent<MeshRenderer>().enabled));
	}

	/// <summary>
	/// Safe areas (at most nine objects) become centre x, centre y, half-width and half-height in
	/// world units, with the map centred on the origin and y flipped. For width 4, tile 2,
	/// tilewidth 8 and an object at x = 8 with width 8: tw = 0.25, the centre is (8+4)×0.25 − 4 =
	/// −1 and the half-width is 1.
	/// </summary>
	static void CheckTmx(XElement map, TMXLoader t, float tile)
	{
		int w = (int)map.Attribute("width"), h = (int)map.Attribute("height");
		float tw = tile / (float)map.Attribute("tilewidth"), th = tile / (float)map.Attribute("tileheight");
		var objs = (map.Element("objectgroup")?.Elements("object") ?? new XElement[0]).Take(9).ToList();
		Assert.Equal(objs.Count, t.NumSafeAreas);
		for (int i = 0; i < objs.Count; i++)
		{
			float x = (float)objs[i].Attribute("x"), y = (float)objs[i].Attribute("y");
			float ow = (float)objs[i].Attribute("width") / 2, oh = (float)objs[i].Attribute("height") / 2;
			Near(new Vector4((x + ow) * tw - w * tile / 2, h * tile / 2 - (y + oh) * th, ow * tw, oh * th), t.SafeAreas[i]);
			Assert.Equal((string)objs[i].Attribute("type") == "ztatiq", t.SafeAreaIsZtatiq[i]);
		}
		// The mesh must have one quad, 4 vertices and 6 indices, per non-zero tile. Each quad is
		// one tile in size and maps by its top-left corner to a distinct non-zero cell. No quad
		// centre may lie inside a safe area.
		int[] tiles = map.Element("layer").Element("data").Value.Split(',').Select(s => int.Parse(s.Trim())).ToArray();
		Mesh mesh = t.GetComponent<MeshFilter>().mesh;
		Vector3[] v = mesh.vertices;
		Assert.Equal(4 * tiles.Count(n => n != 0), v.Length);
		Assert.Equal(6 * tiles.Count(n => n != 0), mesh.triangles.Length);
		var cells = new HashSet<int>();
		for (int q = 0; q < v.Length; q += 4)
		{
			var quad = v.Skip(q).Take(4).ToArray();
			float x0 = quad.Min(p => p.x), x1 = quad.Max(p => p.x), y0 = quad.Min(p => p.y), y1 = quad.Max(p => p.y);
			Near(tile, x1 - x0); Near(tile, y1 - y0);
			int cell = (int)Math.Round((h * tile / 2 - y1) / tile) * w + (int)Math.Round((x0 + w * tile / 2) / tile);
			Assert.NotEqual(0, tiles[cell]);
			cells.Add(cell);
			foreach (Vector4 a in t.SafeAreas.Take(t.NumSafeAreas))
				Assert.False(Math.Abs((x0 + x1) / 2 - a.x) < a.z && Math.Abs((y0 + y1) / 2 - a.y) < a.w, t.name);
		}
		Assert.Equal(v.Length / 4, cells.Count);
	}

	[Fact]
	public void PlateFiles_TmxSafeAreasAndMesh()
	{
		Play.Start();
		foreach (string file in Directory.GetFiles(Res("Plates")))
		{
			string name = Path.GetFileNameWithoutExtension(file);
			var t = Play.Get<TMXLoader>(name);
			CheckTmx(XElement.Load(file), t, 1f);
			// A map named with _ztatiq must have exactly one ztatiq safe area and the same safe
			// areas as the map without that suffix; other maps must have none.
			bool twin = name.EndsWith("_ztatiq");
			Assert.Equal(twin ? 1 : 0, t.SafeAreaIsZtatiq.Count(z => z));
			if (twin) Assert.Equal(Play.Get<TMXLoader>(name.Substring(0, name.Length - 7)).SafeAreas, t.SafeAreas);
		}

		// An inline map with eleven 8×8 objects at grid scale 2 checks that only the first nine
		// become safe areas. The object stays inactive until the file and scale are set.
		string rects = string.Concat(Enumerable.Range(0, 11).Select(k =>
			$"<object x=\"{8 * (k % 4)}\" y=\"{8 * (k / 4)}\" width=\"8\" height=\"8\"{(k == 10 ? " type=\"ztatiq\"" : "")}/>"));
		string tmx = "<map width=\"4\" height=\"3\" tilewidth=\"8\" tileheight=\"8\"><layer><data>0,0,0,0,\n0,0,0,0,\n0,0,1,1</data></layer>"
			+ "<objectgroup>" + rects + "</objectgroup></map>";
		var g = new GameObject("many");
		g.SetActive(false);
		var many = g.AddComponent<TMXLoader>();
		many.m_TMXFile = new TextAsset(tmx);
		many.m_GridScale = 2f;
		g.SetActive(true);
		CheckTmx(XElement.Parse(tmx), many, 2f);
	}

	/// <summary>
	/// Records each spawn in beats relative to a reference that starts at z 20 and moves at the
	/// game speed. Each next spawn must come one item interval later. After the last item of a
	/// quantized sequence it is pushed up to the next whole beat. The test needs at least one
	/// pushed case and one unquantized off-beat case.
	/// </summary>
	[Fact]
	public void QuantizedSequenceEndsOnTheBeat_NoquantDoesNot()
	{
		var (pool, beat, seqs) = Begin(4, 0f);
		float origin = 20f;
		var spawns = pool.Select(p => (item: p.Item, at: (p.XForm.position.z - origin) / beat)).ToList();
		for (int f = 0; f < 1200; f++)
		{
			float[] z0 = pool.Select(p => p.XForm.position.z).ToArray();
			Engine.Frame();
			origin -= Globals.GlobalGameSpeed * Time.deltaTime;
			for (int i = 0; i < 10; i++)
				if (pool[i].XForm.position.z > z0[i]) spawns.Add((pool[i].Item, (pool[i].XForm.position.z - origin) / beat));
		}
		int pushed = 0, offBeat = 0;
		for (int k = 0; k + 1 < spawns.Count; k++)
		{
			SequenceItem it = spawns[k].item;
			Sequence s = seqs.Single(q => q.Items.Take(q.NumItems).Contains(it));
			float next = spawns[k].at + Globals.IntervalToFraction(it.Interval);
			if (s.Items[s.NumItems - 1] == it)
			{
				// The small subtraction treats near-whole values as on the beat. A next of 3.25
				// rounds up to 4, a 0.75 gap that counts as pushed, while 3.0005 stays at 3.
				float up = MathF.Ceiling(next - 1e-3f);
				if (up - next > 0.01f) { if (s.Quantize) pushed++; else offBeat++; }
				if (s.Quantize) next = up;
			}
			Near(next, spawns[k + 1].at, 0.01f);
		}
		Assert.True(pushed > 0 && offBeat > 0, $"{pushed} {offBeat}");
	}
}
