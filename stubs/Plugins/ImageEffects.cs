// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects) on the view camera.
// Nothing is drawn: the dump shows whether each effect is on, and the overlay's intensity.
using System.Globalization;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class SepiaTone : MonoBehaviour
    {
        public override string Describe()
        {
            return "SepiaTone " + (enabled ? "on" : "off");
        }
    }

    public class ScreenOverlay : MonoBehaviour
    {
        public float intensity = 1f;

        public override string Describe()
        {
            return "ScreenOverlay " + (enabled ? "on" : "off") + " intensity " + intensity.ToString(CultureInfo.InvariantCulture);
        }
    }
}
