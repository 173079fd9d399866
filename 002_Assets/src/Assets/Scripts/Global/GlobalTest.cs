/*
 * Debug GUI checkbox that pushes its new value as "disable_chat" to the shared "global" flag each
 * time it changes.
 */
using RENNOTO;
using UnityEngine;

public class GlobalTest : MonoBehaviour
{
    bool disableChat = false;
    RENNOTO.KFlag<bool> flag = BaseFlag.GetInstance<bool>("global");
    void OnGUI()
    {
		if (GUILayout.Toggle(disableChat, "Disable Chat", GUILayout.MinHeight(10f)) != disableChat)
		{
			disableChat = !disableChat;
			flag.Push("disable_chat", disableChat);
		}


    }


}
