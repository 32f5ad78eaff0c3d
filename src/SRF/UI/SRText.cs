/*
 * A UI Text that raises LayoutDirty with itself after the base class marks its layout dirty.
 */
namespace SRF.UI
{
	using System;
	using UnityEngine.UI;
	using UnityEngine;

	[AddComponentMenu("SRF/UI/SRText")]
	public class SRText : Text
	{
		public event Action<SRText> LayoutDirty;

		public override void SetLayoutDirty()
		{
			base.SetLayoutDirty();

			if (LayoutDirty != null)
			{
				LayoutDirty(this);
			}
		}
	}
}
