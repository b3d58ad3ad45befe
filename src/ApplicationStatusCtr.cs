/*
 * Saves GameData prefs whenever the app is paused, and if a NovelPage exists under MainCanvas, has
 * its NovelDataManager post scenario progress.
 */
using UnityEngine;

public class ApplicationStatusCtr : MonoBehaviour {

	void OnApplicationPause(bool pauseStatus)
	{
		// 一時停止中か
		if(pauseStatus)
		{
			// セーブ処理
			GameData.SavePrefs();


            //NovelPageのオブジェクトと中のスクリプトがあれば
            if (GameObject.Find("MainCanvas/NovelPage"))
            {

                GameObject.Find("MainCanvas/NovelPage").GetComponent<NovelDataManager>().PostScenarioProgress_AppQuit();

            }

        }



	}
}
