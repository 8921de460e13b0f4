/*
 * A serializable holder for a locale name, which is set by the constructor and exposed read-only.
 */
using System;
using UnityEngine;

[Serializable]
public class AppConfigLocale
{
	[SerializeField] private string localeName;

	public string LocaleName { get { return localeName; } }

	public AppConfigLocale(string localeName)
	{
		this.localeName = localeName;
	}
}
