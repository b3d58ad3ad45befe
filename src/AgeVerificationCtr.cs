/*
 * Shows the birthday entry dialog. The OK handler parses the typed date and derives an age. An
 * accepted age records that the check passed, saves it, shows a spending-limit notice and closes
 * the dialog. Any other input shows an invalid-input popup and leaves the dialog open for another
 * try.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class AgeVerificationCtr : MonoBehaviour
{
    private MainCanvasCtr Main_Canvas_Ctr;
    private SubCanvasCtr Sub_Canvas_Ctr;
    private MessageCanvasCtr Message_Ctr;

    private DateTime User_BarthDay;

    private string User_Input_BarthDay;
    private string descri_str;

    int Min_Age;
    int Max_Age = 75;

    private void Awake()
    {
        Main_Canvas_Ctr = GameObject.Find("MainCanvas").GetComponent<MainCanvasCtr>();
        Sub_Canvas_Ctr = GameObject.Find("SubCanvas").GetComponent<SubCanvasCtr>();
        Message_Ctr = GameObject.Find("MessageCanvas").GetComponent<MessageCanvasCtr>();
        // Scales the dialog up from 75% over half a second with a spring ease as it appears.
        iTween.ScaleFrom(gameObject, iTween.Hash("x", 0.75f, "y", 0.75f, "time", 0.5f, "easeType", iTween.EaseType.spring));
    }

    //---------------------------------------------- Public ----------------------------------------------/
    public void OnClickCancelBtn()
    {
        MyPageManager.Reload = false;
        Main_Canvas_Ctr.CallMainCanvasPrefab(MainCanvasCtr.MainPage.MyPage, false);
    }

    public void OnClickOkBtn(Text Input)
    {
        //ユーザーの入力した生年月日
        User_Input_BarthDay = Input.text;
        // The input is read as yyyyMMdd exactly, for example "20050312"; anything else fails the parse.
        if (DateTime.TryParseExact(User_Input_BarthDay, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out User_BarthDay))
        {
            //ログインしているユーザーの年齢
            var User_Age = DateTime.Now.Year - User_BarthDay.Year;
            // User_Age counts calendar years only and ignores month and day: a birthday of
            // 20051231 checked in 2020 gives 15.
            Debug.Log("年齢 :" + User_Age);

            //年齢制限
            if (User_Age < Max_Age && User_Age > Min_Age)
            {

                // Min_Age keeps its default 0 in this class, so accepted ages run 1 to 74. Ages 1
                // to 15 get the 5,000 yen monthly cap text, 16 to 19 get the 20,000 yen text, and
                // 20 to 74 get the no-limit text.
                if(User_Age > Min_Age && User_Age < 16){ descri_str = "お客様の課金制限は月5,000円までとなります。\nご協力ありがとうございました。"; }
                else if(User_Age < 20){ descri_str = "お客様の課金制限は月20,000円までとなります。\nご協力ありがとうございました。"; }
                else { descri_str = "お客様の課金制限はございません。\nご協力ありがとうございました。"; }

                // The flag is stored as the string "true" and saved before the popup, so the
                // result persists even though this object is destroyed right after.
                GameData.Age_Check = "true";
                GameData.SavePrefs();
                Message_Ctr.ActivePopup(MessageCanvasCtr.MessageType.Normal, "ご入力ありがとうございました", descri_str, "閉じる");

                //このCanvasは削除
                Destroy(gameObject);
            }

            else
            {
                // Ages outside the range get the same popup as an unparseable date.
                Message_Ctr.ActivePopup(MessageCanvasCtr.MessageType.Normal, "入力された数値が正しくありません", "正しい誕生日を入力してください", "閉じる");
            }
        }
        else
        {
            Message_Ctr.ActivePopup(MessageCanvasCtr.MessageType.Normal, "入力された数値が正しくありません", "正しい誕生日を入力してください", "閉じる");
        }

    }
}
