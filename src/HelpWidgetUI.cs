/*
 * Shows a timed help message on one label, with static calls routed to the most recently started
 * instance. Showing activates the parent, plays its child tweens forward and starts a timer that
 * later reverses them and deactivates the parent. Each show or hide stops pending coroutines, so
 * only the latest timer runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HelpWidgetUI : MonoBehaviour
{
	// UI
	public UILabel messageLabel;
	public GameObject messageParent;
	
	// Other stuff
	protected static HelpWidgetUI instance;
	
	//---------------------------------
	// Built-in methods
	//---------------------------------
	void Start()
	{
		instance = this;
	}
	
	void OnDestroy()
	{
		// Clear the static reference only if it still points here, so a newer instance's
		// registration survives.
		if(instance == this)
		{
			instance = null;
		}
	}
	
	//---------------------------------
	// Other methods
	//---------------------------------
	public static void ShowHelpMessage(string message, float seconds = 5f)
	{
		if(instance == null)
		{
			return;
		}
		
		instance.ShowMessage(message, seconds);
	}
	
	public static void HideHelpMessage()
	{
		if(instance == null)
		{
			return;
		}
		
		instance.HideMessage();
	}
	
	public void ShowMessage(string message)
	{
		ShowMessage(message, 2f);
	}

	public void ShowMessage(string message, float seconds)
	{
		if(messageLabel == null || messageParent == null)
			return;
		
		messageLabel.text = message;
		Show(seconds);
	}
	
	public void HideMessage()
	{
		StopAllCoroutines();
		StartCoroutine(WaitToDeactivate(0f));
	}
	
	protected void Show(float seconds)
	{
		messageParent.SetActive(true);
		UITweener[] tweens = messageParent.GetComponentsInChildren<UITweener>();
		foreach(UITweener tween in tweens)
		{
			tween.PlayForward();
		}
		
		// Zero or negative seconds leaves the message up until HideMessage is called.
		if(seconds > 0)
		{
			StopAllCoroutines();
			StartCoroutine(WaitToDeactivate(seconds));
		}
	}
	
	protected IEnumerator WaitToDeactivate(float seconds)
	{
		yield return Yielders.Seconds(seconds);
		
		UITweener[] tweens = messageParent.GetComponentsInChildren<UITweener>();
		// Tweens with delay 0.2 and duration 0.5, and with delay 0 and duration 1, give a 1 second
		// wait before deactivation.
		float maxDuration = -1;
		for(int i = 0; i < tweens.Length; i++)
		{
			UITweener tween = tweens[i];
			maxDuration = Mathf.Max(maxDuration, tween.delay+tween.duration);
			tween.PlayReverse();
		}
		
		yield return Yielders.Seconds(maxDuration);
		
		if(messageParent != null)
		{
			messageParent.SetActive(false);
		}
	}
}
