/*
 * Settings and finish state of one tip queued on BlackScreenTips.
 */
using UnityEngine;
using System;

public class Tip
{
	public bool BackgroundDismissable;	
	public float Duration;
	public GameObject Contents;
	public Boolean Finished;

	public bool userData;

	public Action<Tip> OnFinished;
}
