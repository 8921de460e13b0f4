/*
 * Runs named save writes one at a time on Unity's main thread. Callers hand byte arrays to Save,
 * which queues them by name. Once the resource loader runs Init, the UpdateSaveQueue coroutine
 * takes entries from the front of the queue. For each one it backs up the file, starts an
 * asynchronous write and waits frame by frame until that write completes before closing the
 * stream. The queue is the only state shared between Save and the coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Utils;

namespace Internal
{
    public class GameSaveManager : MonoBehaviour
    {
        public static GameSaveManager instance;

        #region Internal

        class SaveQueueElement
        {
            public string name;
            public byte[] data;

            public SaveQueueElement(string name, byte[] data)
            {
                this.name = name;
                this.data = data;
            }
        }

        #endregion

        const int MAX_SAVE_QUEUE_SIZE = 50;

        List<SaveQueueElement> saveQueue;


        void Awake()
        {
            Singleton.Singleton.SetInstance(this, ref instance);
        }

        // Start is called before the first frame update
        void Start()
        {
            ResourceManager.instance.AddToLoadingQueue(Init, this.GetType());
            saveQueue = new List<SaveQueueElement>();
        }

        void Init()
        {
            StartCoroutine(UpdateSaveQueue());
        }

        /// <summary>
        /// A pending entry with the same name gets the new data in place and keeps its queue
        /// position, so rapid saves of one file collapse into one write. The array is kept by
        /// reference, not copied, so it should not be changed until written.
        /// </summary>
        public void Save(string name, byte[] data)
        {
            //modify the save data if its already in the queue
            for (int i = 0; i < saveQueue.Count; i++)
            {
                if (saveQueue[i].name == name)
                {
                    saveQueue[i].data = data;
                    return;
                }
            }

            saveQueue.Add(new SaveQueueElement(name, data));

            //remove the last element if queue is too big
            if (saveQueue.Count > MAX_SAVE_QUEUE_SIZE)
            {
                // Past 50 entries, the entry just appended is the one removed, so new names are
                // dropped while the earlier pending ones stay.
                saveQueue.RemoveAt(saveQueue.Count - 1);
            }
        }

        IEnumerator UpdateSaveQueue()
        {
            while (true)
            {
                // Checks once per frame while nothing is pending.
                while (saveQueue.Count == 0)
                    yield return 0;

                var e = saveQueue[0];
                saveQueue.RemoveAt(0);

                try
                {
                    // A backup failure is ignored so the write itself still goes ahead.
                    GameSave.CreateBackup(e.name);
                }
                catch (Exception)
                {
                }

                Task task = null;
                FileStream file = null;
                try
                {
                    task = GameSave.SaveAsync(e.name, e.data, out file);
                }
                catch (Exception ex)
                {
                    task = null;
                    Debug.LogException(ex);
                }

                // SaveAsync threw: the stream, if it was opened, is closed here and the entry is
                // not retried.
                if (task == null)
                {
                    CloseFileSafe(file);
                }
                else
                {
                    // Polls each frame, so the next entry starts only after this write has
                    // finished.
                    while (!task.IsCompleted)
                        yield return 0;

                    CloseFileSafe(file);
                    task = null;
                    file = null;
                }
            }
        }

        static void CloseFileSafe(FileStream file)
        {
            try
            {
                file?.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
