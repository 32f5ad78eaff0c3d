/*
 * A serializable set of one sprite and four state colors; Copy makes a new instance and fills it
 * through CopyFrom, which assigns each field from the source.
 */
namespace SRF.UI
{
	using System;
	using UnityEngine;

	[Serializable]
	public class Style
	{
		public Sprite Image;

		public Color ActiveColor = Color.white;
		public Color DisabledColor = Color.white;
		public Color HoverColor = Color.white;
		public Color NormalColor = Color.white;

		public Style Copy()
		{
			Style ret = new Style();
			ret.CopyFrom(this);
			return ret;
		}

		public void CopyFrom(Style style)
		{
			Image = style.Image;
			NormalColor = style.NormalColor;
			HoverColor = style.HoverColor;
			ActiveColor = style.ActiveColor;
			DisabledColor = style.DisabledColor;
		}
	}
}
