/*
 * Maps keys to styles through two parallel lists matched by index, and falls back up the Parent
 * chain when a key is missing.
 */
namespace SRF.UI
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	[Serializable]
	public class StyleSheet : ScriptableObject
	{
		[SerializeField]
		public StyleSheet Parent;

		[SerializeField]
		private List<string> _keys = new List<string>();

		[SerializeField]
		private List<Style> _styles = new List<Style>();

		public Style GetStyle(string key, bool searchParent = true)
		{
			// IndexOf returns the first match, so a duplicate key always resolves to its earliest
			// style.
			int index = _keys.IndexOf(key);
			if (index < 0)
			{ // can't find in our table
				if (searchParent && Parent != null)
				{
					return Parent.GetStyle(key, true);
				}
				else
				{
					return null;
				}
			}
			else
			{
				return _styles[index];
			}
		}
	}
}
