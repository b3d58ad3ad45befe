/*
 * Swaps the page shown under MainCanvas for a prefab loaded from Resources. CallMainCanvasPrefab
 * picks the prefab and either builds it at once through Create or only starts a FadeCanvasCtr
 * fade-out. In the fade case nothing is built here. Create clears every SubCanvas and MainCanvas
 * child before adding the new page.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class MainCanvasCtr : MonoBehaviour 
{
	public enum MainPage
	{
		None = 0,
		MyPage,
		Stone_Shop,
		Ticket_Shop,
		NovelPage,
		Present,
		Setting,
		Help_html,
		Help_text,
		News_html,
		News_text,
	};

	public string PrefabPathFormat = "Prefab/Canvas/Main/{0}";

	private FadeCanvasCtr Fade_Ctr;

	private GameObject PrefabObj;
	private GameObject InstansObj;
	private string PrefabPath;
	private string PrefabName;


	public void CallMainCanvasPrefab(MainPage prefab_name, bool fade, bool fade_auto = false, FadeCanvasCtr.Popup fade_pop = FadeCanvasCtr.Popup.None)
	{
		// ViewScene is made active so that Instantiate places the new page in that scene.
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("ViewScene"));

		Fade_Ctr = GameObject.Find("FadeCanvas").GetComponent<FadeCanvasCtr>();

		// Both shop pages share the "Shop" prefab and differ only by the static HoneyStone_flg;
		// for example, Ticket_Shop loads "Prefab/Canvas/Main/Shop" with the flag set to false.
		if(prefab_name == MainPage.Stone_Shop || prefab_name == MainPage.Ticket_Shop)
		{
			PrefabPath = string.Format(PrefabPathFormat, "Shop");
			PrefabObj = Resources.Load(PrefabPath) as GameObject;
			PrefabName = "Shop";

			if(prefab_name == MainPage.Stone_Shop)
			{
				ShopPageCtr.HoneyStone_flg = true;
			}
			else
			{
				ShopPageCtr.HoneyStone_flg = false;
			}
		}
		else
		{
			PrefabPath = string.Format(PrefabPathFormat, prefab_name);
			PrefabObj = Resources.Load(PrefabPath) as GameObject;
			PrefabName = prefab_name.ToString();
		}

		// fade_auto and fade_pop are used only on this path; with fade false they are ignored.
		if(fade)
		{
			Fade_Ctr.StartFadeOut(fade_auto, fade_pop);
		}
		else
		{
			Create();
		}
	}


	public void Create()
	{		
		// Open sub popups are cleared along with the old main page; Destroy takes effect at the
		// end of the frame, so the old and new pages briefly coexist.
		foreach (Transform n in GameObject.Find("SubCanvas").transform)
			Destroy(n.gameObject);

		if(GameObject.Find("MainCanvas").transform.childCount != 0)
		{
			foreach (Transform n in GameObject.Find("MainCanvas").transform)
				Destroy(n.gameObject);
		}

		InstansObj = Instantiate(PrefabObj);
		InstansObj.transform.SetParent(GameObject.Find("MainCanvas").transform, false);
		// The name matches the enum (or "Shop"), which lets lookups such as "MainCanvas/NovelPage"
		// find the live page.
		InstansObj.name = PrefabName;
		InstansObj.SetActive(true);
	}
}
