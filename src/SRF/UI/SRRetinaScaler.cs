/*
 * At start, when the screen reports more DPI than the threshold, sets the sibling CanvasScaler to
 * constant pixel size, multiplies its scale factor by the retina scale and can turn off canvas
 * pixel-perfect rendering.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SRF.UI
{
	[RequireComponent(typeof(CanvasScaler))]
	[AddComponentMenu("SRF/UI/Retina Scaler")]
	public class SRRetinaScaler : SRMonoBehaviour
	{
		[SerializeField] private bool _disablePixelPerfect;
		[SerializeField] private float _retinaScale = 2;

		[SerializeField] private int _thresholdDpi = 250;

        public int ThresholdDpi
		{
			get { return _thresholdDpi; }
		}
		public float RetinaScale
		{
			get { return _retinaScale; }
		}

		private void Start()
		{
			float dpi = Screen.dpi;

			// A DPI of zero or less means none was reported, so nothing changes.
			if (dpi <= 0)
			{
				return;
			}

			if (dpi > ThresholdDpi)
			{
				CanvasScaler scaler = GetComponent<CanvasScaler>();
				scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
				scaler.scaleFactor *= RetinaScale;

				if (_disablePixelPerfect)
				{
					var canvas = GetComponent<Canvas>();

                    #pragma warning disable 0618
                    canvas.pixelPerfect = false;
					#pragma warning restore 0618
                }
			}
		}
	}
}
