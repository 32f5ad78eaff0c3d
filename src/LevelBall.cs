/*
 * Holds the parts of a level button: a swappable image, a bottom marker for hard levels, and a
 * label. Awake records the label's local position and hides the marker, so OnDespawn can later
 * restore the label.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelBall : MonoBehaviour
{
    public Button btnLevelBall;
    public RectTransform rectTransform;

    [SerializeField] private Image img;
    [SerializeField] private GameObject goImgBottom;

    public Text txt;
    public BetterOutline outline;
    public Animator animator;
    private Vector3 originalTxtLocalPos;

    private void Awake()
    {
        originalTxtLocalPos = txt.transform.localPosition;
        SetActiveHardLevelBottom(false);
    }

    /// <summary>
    /// Moves txt back under this ball at its Awake-time local position. This undoes any reparenting
    /// done while the ball was in use.
    /// </summary>
    public void OnDespawn()
    {
        if (txt != null)
        {
            txt.rectTransform.SetParent(transform);
            txt.transform.localPosition = originalTxtLocalPos;
        }
    }

    public void SetActiveLevelBallImage(bool bActive)
    {
        img.gameObject.SetActive(bActive);
    }

    public void SetLevelBallImage(Sprite newSprite, Vector2 newPos)
    {
        img.sprite = newSprite;
        // SetNativeSize resizes the image to the new sprite before it is positioned. SetAllDirty
        // then forces the Graphic to rebuild with the new sprite.
        img.SetNativeSize();
        img.rectTransform.anchoredPosition = newPos;
        img.SetAllDirty();
    }

    public void SetActiveHardLevelBottom(bool bActive)
    {
        goImgBottom.SetActive(bActive);
    }
}
