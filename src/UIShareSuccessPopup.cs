using UnityEngine;
using UnityEngine.UI;

/// <summary>The widgets of SuccessSharePopup: description, picture and its two buttons.</summary>
public class UIShareSuccessPopup : MonoBehaviour
{
	public Button CloseButton;
	public Button ShareButton;
	public Text txtDesc;
	public RawImage imgShare;

	public void SetDesc(string desc)
	{
		txtDesc.text = desc;
	}

	public void SetImage(Texture2D texture)
	{
		imgShare.texture = texture;
	}
}
