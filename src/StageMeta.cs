/*
 * Serializable stage save data: a type and a float Offset for each tower, and an entry tests true
 * when its type is set.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public struct StageMeta
{
	[Serializable]
	public struct TowerMeta
	{
		public TowerType Type;
		public float Offset;
		public float Interval { get { return Type.Interval; } }
		
		public static implicit operator bool(TowerMeta meta)
		{
			return meta.Type != null;
		}
	}
	
	public TowerMeta[] Towers;
}
