/*
 * Turns every error or exception log into an error popup on MessageCanvasCtr. The handler is
 * attached while the component is enabled and removed when it is disabled. In debug mode the popup
 * shows the raw log text; otherwise it shows a generic localized message.
 */
using UnityEngine;

public class ExceptionCtr : MonoBehaviour 
{
	private MessageCanvasCtr Message;

	void OnEnable()
    {
        Application.logMessageReceived += HandleLog;
    }

	void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

	void HandleLog(string condition, string stackTrace, LogType type)
	{
		// The canvas is looked up again on each log until it is found, so errors logged before
		// MessageCanvas exists get no popup.
		if(Message == null && GameObject.Find("MessageCanvas") != null)
		{
			Message = GameObject.Find("MessageCanvas").GetComponent<MessageCanvasCtr>();
		}

		switch(type)
		{
			case LogType.Error:
			case LogType.Exception:
			
				if(Message != null)
				{
					// In debug mode the condition and stack trace are also stored on the canvas,
					// and the popup body shows the raw condition.
					if (TelravelManager.CurrentDebugMode)
					{
						Message.Error_condition = condition;
						Message.Error_stackTrace = stackTrace;
						Message.ActivePopup(MessageCanvasCtr.MessageType.Error, GameData.UI_Label("game_error"), condition, GameData.UI_Label("exit_button_common"), GameData.UI_Label("support_contact"));
					}
					else
					{
						Message.ActivePopup(MessageCanvasCtr.MessageType.Error, GameData.UI_Label("game_error"), GameData.UI_Label("game_error_description"), GameData.UI_Label("exit_button_common"), GameData.UI_Label("support_contact"));
					}
				}
				break;
		}
	}
}
