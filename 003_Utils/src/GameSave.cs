/*
 * Reads or writes one binary save: a WRITE instance buffers an Int32 version and then the values
 * passed to the Write methods in memory, and a READ instance loads a whole save and returns values
 * in that same order. The cloud save manager handles existence checks, loading and deletion
 * whenever it reports itself available; otherwise files live under persistentDataPath/Saves.
 * Saving sends the bytes to the cloud when available, and also either writes the file at once or
 * passes the bytes to GameSaveManager. Local loading falls back to a backup copy named with a
 * trailing "1" when the file is empty.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using UnityEngine;

using Internal;

public class GameSave {
	public enum Type {
		READ, WRITE
	}

	private Type type;
	private int version;
	private MemoryStream data;
	private BinaryReader reader;
	private BinaryWriter writer;

	/// <summary>
	/// For WRITE a version of 0 or more is expected and becomes the first four bytes; for READ pass
	/// none, and GetVersion returns 0 until Load reads the stored one. Wrong use is only logged.
	/// </summary>
	public GameSave(Type type, int version = -1) {
		this.type = type;

		if (type == Type.WRITE) {
			data = new MemoryStream();
			writer = new BinaryWriter(data);

			if (version < 0)
				Debug.LogError("You should provide a valid version number for a WRITE game save file");

			this.version = version;
			writer.Write(version);
		} else if (version >= 0) {
			Debug.LogError("You should not provide a version number for a READ game save file");
		}

		CheckSavesDirectory();
	}

	public static bool Exists(string name) {
		if (IsCloudSaveAvailable()) {
			return CloudSaveManagerBase.instance.Exists(name);
		} else {
			return File.Exists(GetSaveFilePath(name));
		}
	}

	public void Load(string name) {
		if (type != Type.READ) {
			Debug.LogWarning("Load() called on WRITE game save.");
			return;
		}

		if (!Exists(name)) {
			Debug.LogWarning("Attempted to load nonexistent save file \"" + name + "\".");
			return;
		}

		if (IsCloudSaveAvailable()) {
			byte[] saveData = CloudSaveManagerBase.instance.GetSaveData(name);

			data = new MemoryStream(saveData);
			reader = new BinaryReader(data);
			// The cloud and local paths both consume the leading version first, so the next Read
			// call returns the first value written after it.
			version = reader.ReadInt32();
		} else {
			reader = LoadInternal(name);
			// If LoadInternal returned null, ReadInt yields its fallback 0 and every later Read
			// returns its fallback.
			version = ReadInt();
		}
	}

	public void Save(string name, bool instant = false) {
		if (type != Type.WRITE) {
			Debug.LogWarning("Save() called on READ game save.");
			return;
		}

		// Save to cloud automatically
		if (IsCloudSaveAvailable()) {
			CloudSaveManagerBase.instance.Save(name, data.ToArray());
		}

		if (instant) {
			// Each branch gets its own copy from ToArray, so later writes to this instance do not
			// change bytes already handed off.
			SaveSync(name, data.ToArray());
		} else {
			GameSaveManager.instance.Save(name, data.ToArray());
		}
	}

	public static void Delete(string name) {
		if (!Exists(name))
			return;

		if (IsCloudSaveAvailable()) {
			CloudSaveManagerBase.instance.Delete(name);
		} else {
			File.Delete(GetSaveFilePath(name));
		}
	}

	public int GetVersion() {
		return version;
	}

	/// <summary>
	/// Every Read method returns the fallback when this is not a READ save, nothing was loaded, or
	/// the stream ends early, logging the exception in the last case.
	/// </summary>
	public bool ReadBool(bool fallback = false) {
		if (!CanRead())
			return fallback;

		try {
			return reader.ReadBoolean();
		} catch (Exception e) {
			Debug.LogError(e.Message);
			return fallback;
		}
	}

	public void WriteBool(bool value) {
		if (type != Type.WRITE) {
			Debug.LogWarning("Game save not ready to write.");
			return;
		}

		writer.Write(value);
	}

	public int ReadInt(int fallback = 0) {
		if (!CanRead())
			return fallback;

		try {
			return reader.ReadInt32();
		} catch(Exception e) {
			Debug.LogError(e.Message);
			return fallback;
		}
	}

	public void WriteInt(int value) {
		if (type != Type.WRITE) {
			Debug.LogWarning("Game save not ready to write.");
			return;
		}

		writer.Write(value);
	}

	public long ReadLong(long fallback = 0) {
		if (!CanRead())
			return fallback;

		try {
			return reader.ReadInt64();
		} catch(Exception e) {
			Debug.LogError(e.Message);
			return fallback;
		}
	}

	public void WriteLong(long value) {
		if (type != Type.WRITE) {
			Debug.LogWarning("Game save not ready to write.");
			return;
		}

		writer.Write(value);
	}

	public double ReadDouble(double fallback = 0) {
		if (!CanRead())
			return fallback;

		try {
			return reader.ReadDouble();
		} catch (Exception e) {
			Debug.LogError(e.Message);
			return fallback;
		}
	}

	public void WriteDouble(double value) {
		if (type != Type.WRITE) {
			Debug.LogWarning("Game save not ready to write.");
			return;
		}

		writer.Write(value);
	}

	public string ReadString(string fallback = "") {
		if (!CanRead())
			return fallback;

		try {
			return reader.ReadString();
		} catch(Exception e) {
			Debug.LogError(e.Message);
			return fallback;
		}
	}

	public void WriteString(string value) {
		if (type != Type.WRITE) {
			Debug.LogWarning("Game save not ready to write.");
			return;
		}

		writer.Write(value);
	}

	/// <summary>
	/// The caller receives the open FileStream and must close it after the task completes;
	/// FileMode.Create truncates any existing file first.
	/// </summary>
	public static Task SaveAsync(string name, byte[] data, out FileStream stream) {
		FileStream s = Open(name, Type.WRITE);
		Task t = s.WriteAsync(data, 0, data.Length);

		stream = s;

		return t;
	}

	public static void CreateBackup(string name) {
		try {
			string path = GetSaveFilePath(name);
			// The backup sits beside the file under the same name plus "1", the same name
			// LoadInternal looks for.
			string pathBackup = path + "1";

			if (Exists(name)) {
				File.Copy(path, pathBackup, true);
			}
		} catch (Exception e) {
			Debug.LogError("Could not back up \"" + name + "\": " + e.Message);
		}
	}

	private bool CanRead() {
		return type == Type.READ && reader != null;
	}

	private static void CheckSavesDirectory() {
		string path = GetSavesDirectory();
		if (!Directory.Exists(path))
			Directory.CreateDirectory(path);
	}

	private static BinaryReader LoadInternal(string name) {
		FileStream stream = Open(name, Type.READ);

		// An empty local file is treated as corrupt: it is deleted and the backup, e.g. "slot1"
		// for "slot", is read instead; an empty or missing backup yields null.
		if (stream.Length == 0) {
			// The save file is corrupt, let's try to use the backup
			// First, close and delete the corrupt file
			try {
				stream.Close();
				Delete(name);
			} catch (Exception e) {
				Debug.LogError("Could not close and delete corrupt save \"" + name + "\": " + e.Message);
			}

			// Then see if a backup is present
			string pathBackup = name + "1";
			if (Exists(pathBackup)) {
				stream = Open(pathBackup, Type.READ);

				if (stream.Length == 0) {
					Debug.LogError("Backup for file \"" + name + "\" is 0 bytes");
					try { stream.Close(); } catch (Exception) { }
					return null;
				}
			} else {
				Debug.LogError("File \"" + name + "\" is 0 bytes and no backup is available");
				return null;
			}

			Debug.LogError("File \"" + name + "\" was 0 bytes but a backup was used successfully");
		}

		BinaryReader streamReader = new BinaryReader(stream);

		int length = (int)stream.Length;
		if (length <= 0)
			return null;
		// The whole file is copied into memory and the file stream closed, so later reads do not
		// keep the file open.
		MemoryStream data = new MemoryStream(streamReader.ReadBytes(length));

		streamReader.Close();

		return new BinaryReader(data);
	}

	private static void SaveSync(string name, byte[] data) {
		BinaryWriter writer = new BinaryWriter(Open(name, Type.WRITE));
		writer.Write(data);
		writer.Close();
	}

	private static FileStream Open(string fileName, Type type) {
		string filePath = GetSaveFilePath(fileName);

		// WRITE uses Create, which replaces any existing file; READ uses Open, which throws if the
		// file is missing.
		FileMode mode = type == Type.WRITE ? FileMode.Create : FileMode.Open;
		FileStream stream = new FileStream(filePath, mode);

		return stream;
	}

	private static string GetSavesDirectory() {
		return Application.persistentDataPath + "/Saves";
	}

	private static string GetSaveFilePath(string name) {
		return GetSavesDirectory() + "/" + name;
	}

	private static bool IsCloudSaveAvailable() {
		return CloudSaveManagerBase.instance != null && CloudSaveManagerBase.instance.IsCloudSaveAvailable();
	}
}
