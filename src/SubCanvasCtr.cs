/*
 * Adds popup prefabs from "Prefab/Canvas/Sub" under SubCanvas. It remembers only the most recent
 * instance, which ClosePopup removes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SubCanvasCtr : MonoBehaviour 
{
	public enum SubPopup
	{
		None = 0,
		Loading,
		News,
		BookChoice,
		AgeVerification,
		NameInput,
		Shop,
		SubShop,
		FinishChapter,
		StoneGet,
		CharacterChoice,
		DownLoad,
		Album,
		TicketGet,
		PickUpTitle,
		FinishChapterStoneGet,
	};

	public string PrefabPathFormat = "Prefab/Canvas/Sub/{0}";

	private GameObject PrefabObj;
	private GameObject InstansObj;
	private string PrefabPath;


	public void CallSubCanvasPrefab(SubPopup prefab_name)
	{
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("ViewScene"));

		// For example, SubPopup.BookChoice loads "Prefab/Canvas/Sub/BookChoice".
		PrefabPath = string.Format(PrefabPathFormat, prefab_name);
		PrefabObj = Resources.Load(PrefabPath) as GameObject;

		// Each call adds a new instance without removing earlier ones; only the latest is tracked.
		InstansObj = Instantiate(PrefabObj);
		InstansObj.transform.SetParent(GameObject.Find("SubCanvas").transform, false);
		InstansObj.name = prefab_name.ToString();
	}

	public void ClosePopup()
	{
		// Earlier popups stay until MainCanvasCtr.Create clears SubCanvas.
		Destroy(InstansObj);
	}
}
