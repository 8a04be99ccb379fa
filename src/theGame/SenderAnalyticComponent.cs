/*
 * Forwards tutorial, quest and system events to AppsFlyer, GameAnalytics and Unity Analytics. By
 * default each event key is sent only once per install. Sent keys are kept in a list that Init
 * loads from a JSON file in the persistent data path, and Save rewrites that file after each new
 * key. The static Send finds the component through TheGame and builds the key as group:key before
 * choosing the once-only or the repeatable path.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Analytics;

namespace theGame
{
    /// <summary>
    /// Serialized form of the sent-key list, written by Save and read by Load through JsonUtility.
    /// </summary>
    [Serializable]
    public class jmSenderAnalyticModel
    {
        public List<string> analyticEvents;

        public jmSenderAnalyticModel()
        {
        }
    }

    public class SenderAnalyticComponent : TheGameComponent
    {
        private List<string> _analyticEvents = new List<string>();

        public SenderAnalyticComponent()
        {
        }

        public static void Send(string type, string key, string group, bool manyTime = false)
        {
            if (TheGame.GetComponent<SenderAnalyticComponent>() != null)
            {
                // Without manyTime, the key goes through the deduplicating instance Send. With it,
                // the event is sent on every call and never recorded. Nothing is sent if no
                // component is registered.
                if (!manyTime)
                {
                    TheGame.GetComponent<SenderAnalyticComponent>().Send(type, group + ":" + key);    
                }
                else
                {
                    TheGame.GetComponent<SenderAnalyticComponent>().SendAnalytic(type, group + ":" + key);
                }
            }
        }

        public void Send(string type, string key)
        {
            // Contains scans every key ever sent, and the file is rewritten in full for each new
            // key.
            if (!_analyticEvents.Contains(key))
            {
                _analyticEvents.Add(key);
                SendAnalytic(type, key);
                Save();
            }
        }

        private void SendAnalytic(string type, string key)
        {
            // Types other than these three are dropped without notice, and system events skip
            // AppsFlyer.
            if (type == "tutorial")
            {
                SendAppsFlyer("tutorial", "af_content_id", key);
                SendGameAnalytic("Tutorial", key);
                SendUnityAnalytic("Tutorial", key);
            }
            else if (type == "quest")
            {
                SendAppsFlyer("quest", "af_content_type", key);
                SendGameAnalytic("Quest", key);
                SendUnityAnalytic("Quest", key);
            }
            else if (type == "system")
            {
                SendGameAnalytic("System", key);
                SendUnityAnalytic("System", key);
            }
        }

        public void SendAppsFlyer(string eventName, string nameAtribute, string content)
        {
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add(nameAtribute, content);
            // The rich event name includes the content: type tutorial with key "intro:1" becomes
            // "tutorial_intro:1", while the plain event keeps the bare name.
            AppsFlyer.trackRichEvent(eventName + "_" + content, eventValues);
            AppsFlyer.trackEvent(eventName, content);
        }

        public void SendGameAnalytic(string eventName, string content)
        {
            GameAnalytics.NewDesignEvent(eventName + ":" + content);
        }

        public void SendUnityAnalytic(string eventName, string content)
        {
            string unityEvent = eventName;
            Dictionary<string, object> eventValues = new Dictionary<string, object>();
            eventValues.Add("step", content);
            // Unity Analytics receives the key as the step parameter of a custom event named after
            // the category.
            Analytics.CustomEvent(unityEvent, eventValues);
        }

        public void SendFireBaseAnalytic(string eventName, string content)
        {
        }

        private void Save()
        {
            var analyticModel = new jmSenderAnalyticModel();
            analyticModel.analyticEvents = new List<string>();
            analyticModel.analyticEvents.AddRange(_analyticEvents);

            // Writes the JSON on a single line, which is the format Load expects.
            var stream = System.IO.File.CreateText(GetFileName());
            string json = JsonUtility.ToJson(analyticModel);
            stream.WriteLine(json);
            stream.Close();
        }

        private void Load()
        {
            string fileName = GetFileName();
            string jsonString = string.Empty;

            if (System.IO.File.Exists(fileName))
            {
                var reader = new System.IO.StreamReader(fileName);
                // Only the first line is read, matching the single line that Save writes.
                jsonString = reader.ReadLine();
                reader.Close();
            }

            // A missing or empty file leaves the in-memory list unchanged.
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }

            try
            {
                // A file that fails to parse is ignored, and the list stays as it was.
                var jsonModel = JsonUtility.FromJson<jmSenderAnalyticModel>(jsonString);

                if (jsonModel == null)
                {
                    return;
                }

                _analyticEvents.Clear();
                _analyticEvents.AddRange(jsonModel.analyticEvents);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private string GetFileName()
        {
            string filename = "/AnalyticData.data";
            filename = Application.persistentDataPath + filename;
            return filename;
        }

        public override void Init()
        {
            base.Init();
            // Loading here keeps keys sent in earlier sessions from being resent. Keys added
            // before Init are discarded when a saved list loads.
            Load();
        }
    }
}
