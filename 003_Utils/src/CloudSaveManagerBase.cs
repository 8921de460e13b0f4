/*
 * Abstract singleton component for named byte-array saves on a cloud backend; Awake passes itself
 * and the static field to Singleton.SetInstance.
 */
using UnityEngine;

public abstract class CloudSaveManagerBase : MonoBehaviour {
	public static CloudSaveManagerBase instance;

	public abstract bool IsCloudSaveAvailable();

	public abstract void LoadAll(bool networkOnly);
	public abstract bool Exists(string fileName);
	public abstract void Delete(string fileName);
	public abstract byte[] GetSaveData(string fileName);
	public abstract void Save(string fileName, byte[] data);

	private void Awake() {
		Singleton.Singleton.SetInstance(this, ref instance);
	}

	public abstract System.Collections.IEnumerator InitialWait();
}
