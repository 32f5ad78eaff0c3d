using SRF;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SRF.UI
{
	/// <summary>
	/// Makes an element unselectable.
	/// </summary>
	[AddComponentMenu("SRF/UI/Unselectable")]
	public sealed class Unselectable : SRMonoBehaviour, ISelectHandler
	{
		private bool _suspectedSelected;

		/// <summary>
		/// Handle a UI select event
		/// </summary>
		/// <param name="eventData"></param>
		public void OnSelect(BaseEventData eventData)
		{
			// This only sets a flag. Deselection waits until the next Update.
			_suspectedSelected = true;
		}

		private void Update()
		{
			if (!_suspectedSelected)
			{
				return;
			}

			// Clear the selection only if it is still this object, so a newer selection of another
			// object is kept.
			if (EventSystem.current.currentSelectedGameObject == CachedGameObject)
			{
				EventSystem.current.SetSelectedGameObject(null);
			}

			_suspectedSelected = false;
		}
	}
}
