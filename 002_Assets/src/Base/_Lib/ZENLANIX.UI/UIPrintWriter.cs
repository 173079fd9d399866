/*
 * Reveals text on the UILabel of the same GameObject like a typewriter. SetText starts a repeating
 * invoke that, after 0.2 s, appends one character every 0.03 s until the string is complete.
 * Finish jumps straight to the full text and SetEmpty clears it.
 */
using UnityEngine;
using ZENLANIX.UI;

public class UIPrintWriter : MonoBehaviour {

	private UILabel text_ = null;
	private string textProcess_ = null;
	private int currIndex_ = 0;

	void Awake()
	{
		text_ = gameObject.GetComponent<UILabel>();
	}

	public void SetText(string text)
	{
		// Stops any earlier reveal so two timers never append into the same label.
		CancelInvoke();
		if (text_ == null)
		{
			return;
		}
		text_.text = text;
		textProcess_ = text;
		currIndex_ = 0;
		text_.text = string.Empty;
		InvokeRepeating("RepeatProcess", 0.2f, 0.03f);
	}

	private void RepeatProcess()
	{
		if (textProcess_ == null || currIndex_ >= textProcess_.Length)
		{
			CancelInvoke();
			return; 
		}
		text_.text += textProcess_[currIndex_ ++];
	}

    public bool IsFinished()
    {
        if (textProcess_ == null || currIndex_ >= textProcess_.Length)
        {
            return true;
        }
        return false;
    }

    public void Finish(){
		CancelInvoke();
        currIndex_ = textProcess_ == null ? 0 : textProcess_.Length;
        text_.text = textProcess_;
	}

	public void SetEmpty(){
		CancelInvoke();
		currIndex_ = 0; 
		text_.text = string.Empty;
	}

}
