/*
 * On start, calls the empty UpdateColor and turns on the button's Notifications child.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class StartMenuBottomButton : MonoBehaviour
{
	void Start ()
	{
		UpdateColor ();
		transform.Find ("Notifications").gameObject.SetActive (true);
	}

	void UpdateColor ()
	{
	}
}
