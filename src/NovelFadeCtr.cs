/*
 * Fades a full-screen black image. FadeOut raises its alpha from 0 to 1 and, when auto is set,
 * waits WaitFadeIn seconds and runs FadeIn, which lowers it back to 0 and hides the image.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NovelFadeCtr : MonoBehaviour
{

    #region Variable Settings

    //----- Variable Settings -----
    public Image FadeImg;
    [SerializeField, Range(0.001f, 0.1f)]
    public float FadeSpeed = 0.001f;
    [SerializeField, Range(0.1f, 3f)]
    private float WaitFadeIn = 1.0f;

    #endregion

    #region Method

    public void StartFadeOut(bool Auto = true)
    {
        StartCoroutine("FadeOut", Auto);
    }
    public void StartFadeIn()
    {
        StartCoroutine("FadeIn");
    }

    IEnumerator FadeOut(bool auto)
    {
        FadeImg.gameObject.SetActive(true);
        // Alpha rises by FadeSpeed once per frame, so at 0.001 a fade lasts about 1000 frames
        // whatever the frame time.
        for (float i = 0; i < 1; i += FadeSpeed)
        {
            FadeImg.color = new Color(0, 0, 0, i);

            yield return null;
        }
        // The loop stops just below 1, so full black is set explicitly.
        FadeImg.color = new Color(0, 0, 0, 1f);

        if (auto) yield return new WaitForSeconds(WaitFadeIn);

        if (auto) StartCoroutine("FadeIn");
    }

    IEnumerator FadeIn()
    {
        for (float i = 1; i > 0; i -= FadeSpeed)
        {
            FadeImg.color = new Color(0, 0, 0, i);

            yield return null;
        }
        FadeImg.color = new Color(0, 0, 0, 0f);
        FadeImg.gameObject.SetActive(false);
    }

    #endregion

}
