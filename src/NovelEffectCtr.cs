/*
 * Applies the novel screen's visual effects when the line handler asks for them. It shakes the
 * listed objects with iTween, toggles sepia and a flashing ScreenOverlay on the camera found by
 * the name ViewCamera, and shows or hides two full-screen filter images. The camera and the images
 * are looked up on first use and then cached.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class NovelEffectCtr : MonoBehaviour
{
    public GameObject[] Effect_Impact_Obj;
    public enum ShakeLevel {S,M,L};

    [SerializeField,Range(0.01f,1f)] public float Flash_Speed = 0.1f;
    private float Shake_Amount;
    private float Shake_Time = 0.5f;
    private GameObject ViewCamera;
    private ScreenOverlay screen_over_lay;
    public GameObject FilterObj;
    private Image NormalFilterImg;
    public GameObject ReminiFilterObj;
    private Image ReminiFilterImg;

    // Impact.csに2Dバージョンを追加した物
    public void Shake(ShakeLevel level){
        // S, M and L give 0.1, 0.2 and 0.3 on both axes. Every object in Effect_Impact_Obj then
        // shakes for Shake_Time, 0.5 seconds.
        switch(level){
            case ShakeLevel.S:
            Shake_Amount = 0.1f;
            break;

            case ShakeLevel.M:
            Shake_Amount = 0.2f;
            break;

            case ShakeLevel.L:
            Shake_Amount = 0.3f;
            break;
        }

        for (int i = 0; i < Effect_Impact_Obj.Length; i++){
            iTween.ShakePosition(Effect_Impact_Obj[i], iTween.Hash("x", Shake_Amount, "y", Shake_Amount, "time", Shake_Time));
        }
    }

    // カメラにかかってるセピアToneの起動
    public void Sepia(bool flg){
        if(ViewCamera == null){
            ViewCamera = GameObject.Find("ViewCamera");
        }

        ViewCamera.GetComponent<SepiaTone>().enabled = flg;
    }

    // カメラにかかってるScreenOverlayの起動
    public void Flash(int cnt){
        if(ViewCamera == null){
            ViewCamera = GameObject.Find("ViewCamera");
        }
        
        screen_over_lay = ViewCamera.GetComponent<ScreenOverlay>();
        screen_over_lay.enabled = true;

        // A flash still running is stopped first, so only one drives the overlay.
        StopCoroutine("FlashWhite");
        StartCoroutine("FlashWhite",cnt);
    }

    /// <summary>
    /// Each blink raises the intensity from 0 toward 2 and back down, one Flash_Speed step per
    /// frame. At 0.1 that is about 20 frames each way, so 3 blinks take about 120 frames. At the
    /// end the overlay is reset to 0 and disabled.
    /// </summary>
    private IEnumerator FlashWhite(int cnt){
        for(int i=0; i<cnt; i++){
            for(float f=0f;f<2f;/*ここで点滅速度を変えられる*/ f+=Flash_Speed){
                screen_over_lay.intensity = f;
                yield return null;
            }
            for(float f=2f;f>0;/*ここで点滅速度を変えられる*/ f-=Flash_Speed){
                screen_over_lay.intensity = f;
                yield return null;
            }
        }
        screen_over_lay.intensity = 0f;
        screen_over_lay.enabled = false;
    }

    public void NormalFilter(bool flg, Color color = default){
        if(NormalFilterImg == null){
            NormalFilterImg = FilterObj.GetComponent<Image>();
        }

        // The colour changes only when the filter is turned on; turning it off keeps the last
        // colour.
        if(flg){
            NormalFilterImg.color = color;
            FilterObj.SetActive(flg);
        }else{
            FilterObj.SetActive(flg);
        }
    }

    public void ReminiFilter(bool flg){
        if(ReminiFilterImg == null){
            ReminiFilterImg = ReminiFilterObj.GetComponent<Image>();
        }

        ReminiFilterObj.SetActive(flg);
    }
}
