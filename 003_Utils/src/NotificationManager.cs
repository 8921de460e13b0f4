/*
 * Schedules, tracks and persists local Android notifications for a Unity game: standard reminders
 * built from config contexts with rotating content, plus custom ones requested by id. Start queues
 * Init on the resource loading queue and subscribes to core events. Init loads the binary save,
 * registers the channel, refreshes authorization and analytics, and reports delivered and tapped
 * notifications; then, while authorized, it clears delivered ones and rebuilds the standard
 * reminders. The NotificationSave object is the shared state that every scheduling and cancel path
 * changes, and Save writes it whole. The flags customUpdatedJustNow, authorizedJustNow and
 * localeChanged collect changes that CheckReschedule acts on later, and the nested Internal class
 * wraps the Android notification centre and its permission calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Utils;
using static Preferences;
using Unity.Notifications.Android;

/// <summary>
/// Only one instance is kept, through the Singleton helper in Awake, and the Android received
/// callback reaches the manager through that static instance.
/// </summary>
public class NotificationManager : MonoBehaviour
{
    /// <summary>
    /// Written into the save header; Load treats files with version 0 or below as lacking the two
    /// authorization-request flags.
    /// </summary>
    private const int SAVE_FILE_VERSION = 1;
    private const string SAVE_FILE_NAME = "notifications.bin";

    /// <summary>
    /// STANDARD entries come from config and are always cancelled and rebuilt as a group; CUSTOM
    /// entries come from the public Schedule call with caller ids. Saved as their int ordinal, so
    /// reordering the members changes what old files mean.
    /// </summary>
    private enum Type
    {
        STANDARD,
        CUSTOM
    }

    /// <summary>
    /// In-memory mirror of the save file; Save and Load walk its fields in declaration order.
    /// </summary>
    private class NotificationSave
    {
        public bool authorizationRequested;
        public bool authorizationFirstTimeAnalyticsSent;
        public bool authorized;
        public List<Notification> notifications;
        /// <summary>
        /// One entry is appended per SessionStart event; GetSessionStarts hands out this same list.
        /// </summary>
        public List<DateTime> sessionStarts;
        /// <summary>
        /// Position in the standard content array where the next rebuild starts; InitData advances
        /// it by the number of standard notifications that have already fired.
        /// </summary>
        public int contentIndex;
        /// <summary>
        /// Drawn once from DRandom on first run, then persisted and exposed through GetContentSeed.
        /// </summary>
        public int contentSeed;
    }

    /// <summary>
    /// Record of one scheduled notification: the platform id returned by Internal.Schedule, its
    /// fire time, and the ids used for analytics. The constructor does not set localizationId and
    /// Save does not write it, so GetAnalyticsContentId uses contentId in those cases.
    /// </summary>
    private class Notification
    {
        public Type type;
        public int id;
        public DateTime dateTime;
        public string contextId;
        public string contentId;
        public string localizationId;

        public Notification(Type type, int id, DateTime dateTime, string contextId, string contentId)
        {
            this.type = type;
            this.id = id;
            this.dateTime = dateTime;
            this.contextId = contextId;
            this.contentId = contentId;

            // Custom ids are normalised so they compare equal to the StandardizeId(uniqueId)
            // values that CancelScheduled and IsScheduled search with, e.g. "daily-bonus" becomes
            // "DAILY_BONUS"; applying it again on Load changes nothing.
            if (type == Type.CUSTOM)
            {
                this.contextId = StandardizeId(contextId);
                this.contentId = StandardizeId(contentId);
            }
        }
    }

    public static NotificationManager instance;

    [SerializeField]
    private NotificationConfig config;

    /// <summary>
    /// Its lists stay null until Load or InitFirstTime fills them, which is why Init runs Load
    /// first.
    /// </summary>
    private NotificationSave save = new NotificationSave();

    private bool customUpdatedJustNow;
    private bool authorizedJustNow;
    private bool localeChanged;
    /// <summary>
    /// Limit tier used by the last rebuild; CheckReschedule compares it with the current tier to
    /// detect a tier change. It starts at 0.
    /// </summary>
    private int lastLimitIndex;



    private void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    private void Start()
    {
        // Init is deferred to the loading queue, while listeners are added at once; a cloud save
        // reload calls Load again to re-read the file.
        ResourceManager.instance.AddToLoadingQueue(Init, GetType());

        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
        EventManager.instance.AddListener<Events.Core.SessionStart>(this, OnSessionStart);
        EventManager.instance.AddListener<Events.Localization.LocaleChanged>(this, OnLocaleChanged);
        EventManager.instance.AddListener<Events.DataStorage.CloudSaveLoaded>(this, Load);
    }

    /// <summary>
    /// Order matters. Load fills save before anything reads it. InitInternal registers the channel
    /// and received handler before any scheduling. InitData reports past entries and counts fired
    /// standards before CancelReceived removes those same past entries.
    /// </summary>
    private void Init()
    {
        Load();
        InitInternal();
        InitAuthorization();
        InitData();

        // If permission was lost, UpdateAuthorization has already cancelled everything and emptied
        // the list, so there is nothing to clear or rebuild.
        if (save.authorized)
        {
            CancelReceived();
            ReScheduleStandards();
        }

        Save();

        NotificationAnalytics.OnEligible();

        if (config.GetRequestAuthorizationOnAppLaunch())
        {
            RequestAuthorization();
        }
    }

    private void OnInit()
    {
        CheckReschedule();
    }

    private void OnLocaleChanged()
    {
        localeChanged = true;

        CheckReschedule();
    }

    private void CheckReschedule()
    {
        // Standard reminders are rebuilt only while authorized, as in Init, and only when something
        // that affects them has changed: custom times, newly gained permission, the locale (which
        // changes text), or the active limit tier.
        if (save.authorized && (customUpdatedJustNow || authorizedJustNow || localeChanged || config.GetLimitIndex() != lastLimitIndex))
        {
            ReScheduleStandards();

            EventManager.instance.Call<Events.Notifications.RescheduleNotifications>(null);

            Save();
        }

        // These two flags are cleared whether or not a rebuild happened, so a change seen while
        // unauthorized does not trigger a later rebuild by itself.
        customUpdatedJustNow = false;
        authorizedJustNow = false;
    }

    /// <summary>
    /// Records the session time, which is persisted with the rest of the save.
    /// </summary>
    private void OnSessionStart()
    {
        DateTime dateTime = NotificationConfig.GetCurrentDateTime();

        save.sessionStarts.Add(dateTime);

        Save();
    }

    /// <summary>
    /// Called from outside when the notification preference toggles. Turning it off cancels
    /// everything through UpdateAuthorization; turning it on only raises the flag, and the rebuild
    /// waits for the next CheckReschedule.
    /// </summary>
    public void OnPreferenceChanged()
    {
        InitAuthorization();

        if (save.authorized)
        {
            authorizedJustNow = true;
        }

        Save();
    }

    public void RequestAuthorization()
    {
        // Guard so the system prompt is requested at most once per save, and never once permission
        // is held.
        if (save.authorizationRequested || save.authorized) return;

        // The callback runs only from the permission callbacks. When permission already exists,
        // the coroutine just logs, authorizationRequested stays false, and InitAuthorization
        // reports that case as unnecessary.
        StartCoroutine(Internal.RequestAuthorization(() =>
        {
            save.authorizationRequested = true;
            InitAuthorization();

            if (save.authorized)
            {
                authorizedJustNow = true;
                CheckReschedule();
            }

            Debug.Log($"Authorization status: {save.authorized}");

            Save();
        }));
    }

    /// <summary>
    /// Replaces any pending custom notification with the same id. Title and text are looked up in
    /// the "Notifications" table under "{uniqueId}.title" and "{uniqueId}.text", with the given
    /// strings passed along, and the time is passed through DelayOnNightTime. The flag makes the
    /// next CheckReschedule rebuild the standards, whose spacing takes existing times into account.
    /// </summary>
    public void Schedule(string uniqueId, DateTime dateTime, string title, string text, NotificationConfig.Feel feel = NotificationConfig.Feel.NONE)
    {
        if (!save.authorized) return;

        CancelScheduled(Type.CUSTOM, StandardizeId(uniqueId));

        string localizedTitle = LocalizationUtils.GetLocalizedString("Notifications", $"{uniqueId}.title", title);
        string localizedText = LocalizationUtils.GetLocalizedString("Notifications", $"{uniqueId}.text", text);

        Schedule(Type.CUSTOM, new NotificationConfig.Context(uniqueId, NotificationConfig.DelayOnNightTime(dateTime)), new NotificationConfig.Content(uniqueId, localizedTitle, localizedText, uniqueId, feel));

        customUpdatedJustNow = true;

        Save();
    }

    public void Cancel(string uniqueId)
    {
        if (!save.authorized) return;

        bool active = IsScheduled(Type.CUSTOM, StandardizeId(uniqueId));

        CancelScheduled(Type.CUSTOM, StandardizeId(uniqueId));

        // A cancel asks for a reschedule only if something was actually pending, and keeps one
        // that is already due.
        customUpdatedJustNow |= active;

        Save();
    }

    /// <summary>
    /// The platform id is ignored: every displayed notification is cleared and every past entry is
    /// dropped.
    /// </summary>
    private void OnReceived(int id)
    {
        CancelReceived();
    }

    public List<DateTime> GetSessionStarts()
    {
        // Returns the live list, so changes made by a caller alter what is saved.
        return save.sessionStarts;
    }

    public int GetContentSeed()
    {
        return save.contentSeed;
    }



    /// <summary>
    /// Three phases: pick a fire time for each standard context, assign rotating content to the
    /// chosen contexts, then schedule them. Only future standard entries are cancelled first, so
    /// customs and already-fired entries stay in the list.
    /// </summary>
    private void ReScheduleStandards()
    {
        CancelScheduled(Type.STANDARD);

        lastLimitIndex = config.GetLimitIndex();
        NotificationConfig.Limit limit = config.GetLimit();
        NotificationConfig.StandardContext[] contexts = config.GetStandardContexts();
        NotificationConfig.StandardContent[] contents = config.GetStandardContents();



        List<NotificationConfig.Context> contextsChosen = new List<NotificationConfig.Context>();
        // Seeded with every remaining entry's time so GetData can place new times relative to
        // them; each accepted time is appended so later contexts also see it.
        List<DateTime> dateTimes = save.notifications.Select(t => t.dateTime).ToList();

        for (int i = 0; i < contexts.Length; i++)
        {
            NotificationConfig.StandardContext context = contexts[i];

            // Every context starts from the current time, and GetData updates the time and string
            // id by reference; a false result drops that context.
            DateTime dateTime = NotificationConfig.GetCurrentDateTime();
            string stringId = "";
            bool success = context.GetData(ref dateTime, ref stringId, limit, dateTimes);

            if (success)
            {
                contextsChosen.Add(new NotificationConfig.Context(stringId, dateTime));
                dateTimes.Add(dateTime);
            }
        }

        NotificationConfig.Context[] contextsArray = contextsChosen.ToArray();



        // Content is taken round robin from contentIndex, e.g. with 4 contents, index 2 and 3
        // chosen contexts the picks are 2, 3, 0. contentIndex itself is not moved here; InitData
        // advances it once reminders fire.
        int contentIndexInConfig = save.contentIndex;

        NotificationConfig.Content[] contentsUnordered = new NotificationConfig.Content[contextsArray.Length];

        for (int i = 0; i < contentsUnordered.Length; i++)
        {
            contentsUnordered[i] = new NotificationConfig.Content(contents[contentIndexInConfig].GetContentId(), contents[contentIndexInConfig].GetLocalizedTitle(), contents[contentIndexInConfig].GetLocalizedText(), contents[contentIndexInConfig].id, contents[contentIndexInConfig].feel);

            contentIndexInConfig = (contentIndexInConfig + 1) % contents.Length;
        }



        // Pairs each chosen time with its context index and sorts by time, so position j in the
        // list is that context's chronological rank.
        List<Tuple<DateTime, int>> contextsConnected = contextsArray.Select((t, i) => new Tuple<DateTime, int>(t.dateTime, i)).ToList();
        contextsConnected.Sort((t1, t2) => t1.Item1.CompareTo(t2.Item1));

        NotificationConfig.Content[] contentsOrdered = new NotificationConfig.Content[contentsUnordered.Length];

        // Context i gets the content at its chronological rank, so the earliest reminder always
        // gets contentIndex. E.g. times [Wed, Mon, Tue] sort to [(Mon,1),(Tue,2),(Wed,0)]; context
        // 0 (Wed) has rank 2 and gets the third pick, and context 1 (Mon) gets the first.
        for (int i = 0; i < contextsArray.Length; i++)
        {
            int index = i;

            int ik = 0;

            for (int j = 0; j < contextsConnected.Count; j++)
            {
                if (contextsConnected[j].Item2 == index)
                {
                    ik = j;
                    break;
                }
            }

            contentsOrdered[i] = contentsUnordered[ik];
        }



        Schedule(Type.STANDARD, contextsArray, contentsOrdered);
    }

    /// <summary>
    /// Reads fields in exactly the order Save writes them; with no file, defaults are set and
    /// written at once.
    /// </summary>
    private void Load()
    {
        if (!GameSave.Exists(SAVE_FILE_NAME))
        {
            InitFirstTime();
            return;
        }

        GameSave load = new GameSave(GameSave.Type.READ);
        load.Load(SAVE_FILE_NAME);

        // Files at version 0 or below lack these two bools, so they are taken as true and the
        // prompt and first-time analytics are skipped. The short circuit also avoids calling
        // ReadBool, which keeps the read position aligned.
        save.authorizationRequested = load.GetVersion() <= 0 || load.ReadBool();
        save.authorizationFirstTimeAnalyticsSent = load.GetVersion() <= 0 || load.ReadBool();
        save.authorized = load.ReadBool();

        int notificationsCount = load.ReadInt();
        save.notifications = new List<Notification>();

        for (int i = 0; i < notificationsCount; i++)
        {
            Type type = (Type)load.ReadInt();
            int id = load.ReadInt();
            // FromBinary reverses the ToBinary used in Save, keeping the DateTime kind.
            DateTime dateTime = DateTime.FromBinary(load.ReadLong());
            string contextId = load.ReadString();
            string contentId = load.ReadString();
            save.notifications.Add(new Notification(type, id, dateTime, contextId, contentId));
        }

        int sessionStartsCount = load.ReadInt();
        save.sessionStarts = new List<DateTime>();

        for (int i = 0; i < sessionStartsCount; i++)
        {
            DateTime dateTime = DateTime.FromBinary(load.ReadLong());
            save.sessionStarts.Add(dateTime);
        }

        save.contentIndex = load.ReadInt();
        save.contentSeed = load.ReadInt();
    }

    /// <summary>
    /// Writes the defaults straight away so the next Load finds a file.
    /// </summary>
    private void InitFirstTime()
    {
        save.authorizationRequested = false;
        save.authorizationFirstTimeAnalyticsSent = false;
        save.authorized = false;
        save.notifications = new List<Notification>();
        save.sessionStarts = new List<DateTime>();
        save.contentIndex = 0;
        save.contentSeed = DRandom.Index(int.MaxValue);

        Save();
    }

    /// <summary>
    /// The local GameSave named save shadows the field, which is reached as this.save. Any layout
    /// change needs a matching change in Load, gated on the version as the first two flags are.
    /// </summary>
    private void Save()
    {
        GameSave save = new GameSave(GameSave.Type.WRITE, SAVE_FILE_VERSION);

        save.WriteBool(this.save.authorizationRequested);
        save.WriteBool(this.save.authorizationFirstTimeAnalyticsSent);
        save.WriteBool(this.save.authorized);

        save.WriteInt(this.save.notifications.Count);

        for (int i = 0; i < this.save.notifications.Count; i++)
        {
            Notification notification = this.save.notifications[i];
            save.WriteInt((int)notification.type);
            save.WriteInt(notification.id);
            save.WriteLong(notification.dateTime.ToBinary());
            save.WriteString(notification.contextId);
            save.WriteString(notification.contentId);
        }

        save.WriteInt(this.save.sessionStarts.Count);

        for (int i = 0; i < this.save.sessionStarts.Count; i++)
        {
            save.WriteLong(this.save.sessionStarts[i].ToBinary());
        }

        save.WriteInt(this.save.contentIndex);
        save.WriteInt(this.save.contentSeed);

        save.Save(SAVE_FILE_NAME, false);
    }

    /// <summary>
    /// Analytics state for permission. The first evaluation after a request reports authorized or
    /// declined once and returns. After that, only changes are reported as later grants or
    /// declines. If no request was made but permission is held, one unnecessary event is sent.
    /// </summary>
    private void InitAuthorization()
    {
        bool savePreviously = save.authorized;
        UpdateAuthorization();
        bool saveCurrently = save.authorized;

        if (save.authorizationRequested)
        {
            if (!save.authorizationFirstTimeAnalyticsSent)
            {
                if (saveCurrently) NotificationAnalytics.OnAuthorized();
                else NotificationAnalytics.OnDeclined();

                save.authorizationFirstTimeAnalyticsSent = true;

                Save();
                return;
            }

            if (savePreviously && !saveCurrently) NotificationAnalytics.OnDeclinedLater();
            if (!savePreviously && saveCurrently) NotificationAnalytics.OnAuthorizedLater();
        }
        else if (save.authorized && !save.authorizationFirstTimeAnalyticsSent)
        {
            NotificationAnalytics.OnUnnecessary();

            save.authorizationFirstTimeAnalyticsSent = true;

            Save();
        }
    }

    /// <summary>
    /// Every entry whose time has passed is reported as received; the cleanup afterwards in Init
    /// removes them only while authorized. The content index moves past fired standards, e.g. index
    /// 3, 2 fired and 4 contents gives 1.
    /// </summary>
    private void InitData()
    {
        DateTime current = NotificationConfig.GetCurrentDateTime();
        int passed = 0;

        for (int i = 0; i < save.notifications.Count; i++)
        {
            Notification notification = save.notifications[i];

            if (notification.dateTime < current)
            {
                if (notification.type == Type.STANDARD) passed++;

                NotificationAnalytics.OnReceived(GetAnalyticsContextId(notification), GetAnalyticsContentId(notification));
            }
        }

        Notification notificationResponded = GetResponded();

        if (notificationResponded != null)
        {
            NotificationAnalytics.OnResponded(GetAnalyticsContextId(notificationResponded), GetAnalyticsContentId(notificationResponded));
        }

        save.contentIndex = (save.contentIndex + passed) % config.GetStandardContentsLength();
    }

    private void InitInternal()
    {
        Internal.Init();
    }

    /// <summary>
    /// Authorized requires both the in-game preference and the OS permission. Losing it cancels
    /// everything at the OS level and empties the list; the local bool named save holds the
    /// previous value.
    /// </summary>
    private void UpdateAuthorization()
    {
        bool save = this.save.authorized;

        this.save.authorized = Preferences.instance.AreNotificationsOn() && Internal.IsAuthorized();

        if (save && !this.save.authorized)
        {
            Internal.CancelAll();
            this.save.notifications.Clear();
        }
    }

    /// <summary>
    /// Matches the id from the intent that last opened the app against tracked entries; with no
    /// intent, or an id no longer in the list, the result is null.
    /// </summary>
    private Notification GetResponded()
    {
        int respondedId = Internal.GetRespondedId();

        if (respondedId < 0) return null;

        return save.notifications.FirstOrDefault(notification => notification.id == respondedId);
    }

    /// <summary>
    /// A negative id means scheduling failed and nothing is recorded. Standards are appended at the
    /// end and customs are inserted at the front.
    /// </summary>
    private void Schedule(Type type, NotificationConfig.Context context, NotificationConfig.Content content)
    {
        int id = Internal.Schedule(context.dateTime, content.title, content.text, content.color);

        if (id >= 0)
        {
            Notification notification = new Notification(type, id, context.dateTime, context.id, content.id);
            save.notifications.Insert(type == Type.STANDARD ? save.notifications.Count : 0, notification);
        }
    }

    /// <summary>
    /// Contexts and contents are paired by index, so contents must be at least as long as contexts.
    /// </summary>
    private void Schedule(Type type, NotificationConfig.Context[] contexts, NotificationConfig.Content[] contents)
    {
        for (int i = 0; i < contexts.Length; i++)
        {
            NotificationConfig.Context context = contexts[i];
            NotificationConfig.Content content = contents[i];

            int id = Internal.Schedule(context.dateTime, content.title, content.text, content.color);

            if (id >= 0)
            {
                Notification notification = new Notification(type, id, context.dateTime, context.id, content.id);
                save.notifications.Insert(type == Type.STANDARD ? save.notifications.Count : 0, notification);
            }
        }
    }

    /// <summary>
    /// Only future entries with this type and context are cancelled, so fired ones stay for
    /// InitData and CancelReceived. Walking backwards keeps RemoveAt from skipping items.
    /// </summary>
    private void CancelScheduled(Type type, string contextId)
    {
        if (save.notifications.Count == 0) return;

        DateTime currentSessionStart = NotificationConfig.GetCurrentDateTime();

        for (int i = save.notifications.Count - 1; i >= 0; i--)
        {
            Notification notification = save.notifications[i];

            if (notification.type == type && notification.contextId == contextId && notification.dateTime > currentSessionStart)
            {
                Internal.CancelScheduled(notification.id);
                save.notifications.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// When every entry has this type, one platform-wide cancel replaces per-id calls, and only
    /// future entries leave the list; otherwise matching future entries are cancelled one by one.
    /// </summary>
    private void CancelScheduled(Type type)
    {
        if (save.notifications.Count == 0) return;

        DateTime currentSessionStart = NotificationConfig.GetCurrentDateTime();

        if (save.notifications.All(notification => notification.type == type))
        {
            Internal.CancelAllScheduled();

            for (int i = save.notifications.Count - 1; i >= 0; i--)
            {
                if (save.notifications[i].dateTime > currentSessionStart) save.notifications.RemoveAt(i);
            }
        }
        else
        {
            for (int i = save.notifications.Count - 1; i >= 0; i--)
            {
                Notification notification = save.notifications[i];

                if (notification.type == type && notification.dateTime > currentSessionStart)
                {
                    Internal.CancelScheduled(notification.id);
                    save.notifications.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Clears displayed notifications from the tray and forgets entries whose time has passed;
    /// future ones are untouched.
    /// </summary>
    private void CancelReceived()
    {
        DateTime current = NotificationConfig.GetCurrentDateTime();

        Internal.CancelAllReceived();

        for (int i = save.notifications.Count - 1; i >= 0; i--)
        {
            if (save.notifications[i].dateTime < current)
            {
                save.notifications.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// True only for a pending entry, one whose fire time is still ahead of the current time.
    /// </summary>
    private bool IsScheduled(Type type, string contextId)
    {
        DateTime currentSessionStart = NotificationConfig.GetCurrentDateTime();

        return save.notifications.Any(notification => notification.type == type && notification.contextId == contextId && notification.dateTime > currentSessionStart);
    }

    /// <summary>
    /// Dashes become underscores and letters become upper case; id must not be null.
    /// </summary>
    private static string StandardizeId(string id)
    {
        return id.Replace("-", "_").ToUpper();
    }

    /// <summary>
    /// Debug dump of every tracked entry's id, context and time.
    /// </summary>
    private void LogActive()
    {
        StringBuilder stringBuilder = new StringBuilder();

        stringBuilder.AppendLine("Active notifications: ");

        for (int i = 0; i < save.notifications.Count; i++)
        {
            stringBuilder.AppendLine($"{save.notifications[i].id}, {save.notifications[i].contextId}, {save.notifications[i].dateTime}");
        }

        Debug.Log(stringBuilder);
    }

    private static string GetAnalyticsContextId(Notification notification)
    {
        // E.g. a custom entry with context "DAILY_BONUS" gives "CUSTOM_DAILY_BONUS".
        return $"{notification.type}_{notification.contextId}";
    }

    private static string GetAnalyticsContentId(Notification notification)
    {
        if (notification.localizationId == null || notification.localizationId == "")
        {
            return $"{notification.type}_{notification.contentId}";
        }
        else
        {
            return $"{notification.type}_{NotificationLocalizationIdToAnalyticsId(notification.localizationId)}";
        }
    }

    /// <summary>
    /// Drops dashes and upper-cases the first character and each character after a dash, leaving
    /// the others unchanged; e.g. "daily-login-bonus" becomes "DailyLoginBonus". Repeated dashes
    /// collapse, and an empty input gives "".
    /// </summary>
    public static string NotificationLocalizationIdToAnalyticsId(string id)
    {
        if (id == null) return null;



        StringBuilder cleaned = new StringBuilder("");

        bool next = true;

        for (int i = 0; i < id.Length; i++)
        {
            if (id[i] == '-')
            {
                next = true;
            }
            else
            {
                if (next)
                {
                    next = false;

                    cleaned.Append(id.Substring(i, 1).ToUpper());
                }
                else
                {
                    cleaned.Append(id[i]);
                }
            }
        }

        Debug.Log($"Input: {id}, Output: {cleaned}");



        return cleaned.ToString();
    }



    /// <summary>
    /// Android-only layer over the Unity notification package and runtime permissions; the manager
    /// reaches the platform only through this class.
    /// </summary>
    private static class Internal
    {
        public static void Init()
        {
            // The "default" channel must exist before Schedule sends to it, which is why Init runs
            // this first.
            AndroidNotificationCenter.RegisterNotificationChannel(new AndroidNotificationChannel()
            {
                Id = "default",
                Name = "Default Channel",
                Importance = Importance.High,
                Description = "Generic notifications",
            });
            // Forwards each notification received while the app runs to the singleton, whose
            // handler ignores the id.
            AndroidNotificationCenter.OnNotificationReceived += (data) =>
            {
                instance.OnReceived(data.Id);
            };
        }

        /// <summary>
        /// Waits until Preferences has initialised, pauses briefly in real time, then asks for
        /// POST_NOTIFICATIONS only if it is missing; each of the three outcomes invokes the
        /// callback.
        /// </summary>
        public static IEnumerator RequestAuthorization(Action callback)
        {
            while (!Preferences.instance.IsInitialized())
            {
                yield return 0;
            }

            yield return new WaitForSecondsRealtime(0.1f);

            if (!AndroidHasPermission())
            {
                UnityEngine.Android.PermissionCallbacks callbacks = new UnityEngine.Android.PermissionCallbacks();

                callbacks.PermissionGranted += (s) =>
                {
                    Debug.Log("Granted");

                    callback();
                };

                callbacks.PermissionDenied += (s) =>
                {
                    Debug.Log("Denied");

                    callback();
                };

                callbacks.PermissionDeniedAndDontAskAgain += (s) =>
                {
                    Debug.Log("Denied Don't Ask");

                    callback();
                };

                UnityEngine.Android.Permission.RequestUserPermission("android.permission.POST_NOTIFICATIONS", callbacks);

                yield return new WaitForSecondsRealtime(0.1f);
            }
            else
            {
                Debug.Log("Already authorized");
            }
        }

        public static bool IsAuthorized()
        {
            return AndroidHasPermission();
        }

        public static int GetRespondedId()
        {
            // Non-null when the app was opened by tapping a notification; -1 is the sentinel
            // GetResponded checks for.
            AndroidNotificationIntentData intentData = AndroidNotificationCenter.GetLastNotificationIntent();

            if (intentData != null)
            {
                return intentData.Id;
            }

            return -1;
        }

        public static int Schedule(DateTime dateTime, string title, string text, Color color)
        {
            // The id is drawn from DRandom and sent as an explicit id, so the caller can cancel
            // and match it later.
            int id = DRandom.Index(int.MaxValue);

            AndroidNotification notification = new AndroidNotification()
            {
                Title = title,
                Text = text,
                Color = color,
                FireTime = dateTime,
                SmallIcon = "icon_small",
                LargeIcon = "icon_large"
            };

            AndroidNotificationCenter.SendNotificationWithExplicitID(notification, "default", id);

            return id;
        }

        public static void CancelScheduled(int id)
        {
            AndroidNotificationCenter.CancelScheduledNotification(id);
        }

        public static void CancelAllReceived()
        {
            AndroidNotificationCenter.CancelAllDisplayedNotifications();
        }

        public static void CancelAllScheduled()
        {
            AndroidNotificationCenter.CancelAllScheduledNotifications();
        }

        public static void CancelAll()
        {
            AndroidNotificationCenter.CancelAllNotifications();
        }

        private static bool AndroidHasPermission()
        {
            // Below API level 33 no runtime permission exists for notifications, so those devices
            // always count as permitted.
            return OS.GetAndroidApiLevel() < 33 || UnityEngine.Android.Permission.HasUserAuthorizedPermission("android.permission.POST_NOTIFICATIONS");
        }
    }
}
