using System.Collections.Generic;
using UnityEngine;

namespace Dorteria.UnityEngine.UI.Ext
{
	/// <summary>Recycling scroll list whose rows run downward from the top of the content (inbox, friends, minimap).</summary>
	public class DynamicScrollRectVertical : DynamicScrollRect
	{
		public void Init(IEventDynamicScrollRect eventListener, int startIndex, List<GameObject> objects, int firstIndex, int count,
			float size, float space, int columns, float padTop, float padBottom, float margin, bool keepPosition = false)
		{
			direction = -1f;
			Setup(eventListener, objects, firstIndex, count, size, space, columns, padTop, padBottom);
			if (!keepPosition)
				content.anchoredPosition = new Vector2(content.anchoredPosition.x, startIndex / columnCount * (size + space));
		}
	}
}
