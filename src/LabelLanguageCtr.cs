/*
 * Sets the Text on this object to the label stored under Key in GameData.Now_Label_json, once at
 * Start and again on each public SetText call.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabelLanguageCtr : MonoBehaviour
{
    public string Key;

    void Start()
    {
        SetText();
    }

    public void SetText()
    {
        // With no label JSON loaded, the text keeps its current value. A missing key shows a red
        // marker in debug mode and blank text otherwise.
        if (GameData.Now_Label_json != null)
        {
            if (GameData.Now_Label_json.HasField(Key))
            {
                this.gameObject.GetComponent<Text>().text = GameData.UnEscape(GameData.Now_Label_json[Key].str);
            }
            else
            {
                if (TelravelManager.CurrentDebugMode)
                {
                    this.gameObject.GetComponent<Text>().text = "<color=#ff0000>missing!!</color>";
                }
                else
                {
                    this.gameObject.GetComponent<Text>().text = string.Empty;
                }
            }
        }
    }
}
