using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dorteria.UnityEngine.UI.Ext
{
	/// <summary>
	/// Scroll view that shows totalCount rows with only the given row objects: as the content scrolls, the
	/// objects are moved to the rows in view and the listener refills them (GetReplaceObject). Rows stack
	/// upward from the content's origin (the stage map: row n at y = n * itemSize).
	/// </summary>
	public class DynamicScrollRect : ScrollRect
	{
		protected IEventDynamicScrollRect listener;
		protected List<GameObject> listObjects = new List<GameObject>();
		protected int[] rowOfObject;
		protected int totalCount;
		protected int columnCount = 1;
		protected float itemSize;
		protected float spacing;
		protected float paddingTop;
		protected float direction = 1f;

		public void Init(IEventDynamicScrollRect eventListener, int startIndex, List<GameObject> objects, int firstIndex, int count, float size)
		{
			Setup(eventListener, objects, firstIndex, count, size, 0f, 1, 0f, 0f);
		}

		protected void Setup(IEventDynamicScrollRect eventListener, List<GameObject> objects, int firstIndex, int count, float size, float space, int columns, float padTop, float padBottom)
		{
			listener = eventListener;
			listObjects = new List<GameObject>(objects);
			totalCount = count;
			itemSize = size;
			spacing = space;
			columnCount = Mathf.Max(1, columns);
			paddingTop = padTop;
			int rows = (totalCount + columnCount - 1) / columnCount;
			content.sizeDelta = new Vector2(content.sizeDelta.x, padTop + padBottom + rows * (itemSize + spacing));
			rowOfObject = new int[listObjects.Count];
			for (int i = 0; i < listObjects.Count; i++)
			{
				rowOfObject[i] = firstIndex + i;
				Place(i);
			}
		}

		private void Place(int i)
		{
			RectTransform rt = listObjects[i].GetComponent<RectTransform>();
			if (rt != null)
				rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, direction * (paddingTop + (rowOfObject[i] / columnCount) * (itemSize + spacing)));
		}

		private void Update()
		{
			if (listener == null || listObjects.Count == 0 || itemSize + spacing <= 0f)
				return;
			float offset = -direction * content.anchoredPosition.y - paddingTop;
			int firstRow = Mathf.FloorToInt(offset / (itemSize + spacing));
			int maxFirst = Mathf.Max(0, totalCount - listObjects.Count);
			int first = Mathf.Clamp(firstRow * columnCount, 0, maxFirst);
			for (int i = 0; i < listObjects.Count; i++)
			{
				int index = first + i;
				if (rowOfObject[i] == index || index >= totalCount || listObjects[i] == null)
					continue;
				rowOfObject[i] = index;
				listener.GetReplaceObject(listObjects[i], index);
				Place(i);
			}
		}

		/// <summary>Destroys every row object under the content and forgets them.</summary>
		public void RemoveAllListObjects()
		{
			for (int i = content.childCount - 1; i >= 0; i--)
				Destroy(content.GetChild(i).gameObject);
			listObjects.Clear();
			listener = null;
		}
	}
}
