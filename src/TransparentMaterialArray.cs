/*
 * Sets alpha on a group of materials together: the first five take the value directly, and the
 * next four take it scaled by Materials.TransAlpha, so Array needs at least nine entries.
 */
using UnityEngine;

public class TransparentMaterialArray
{
	public float Alpha
	{
		get
		{
			return 0.0f;
		}
		set
		{
			for(int i = 0; i < 5; ++i)
			{
				Color col = Array[i].color;
				col.a = value;
				Array[i].color = col;
			}

			for(int i = 5; i < 9; ++i)
			{
				Color col = Array[i].color;
				col.a = Materials.TransAlpha * value;
				Array[i].color = col;
			}
		}
	}

	public Material[] Array
	{
		get; set;
	}
}
