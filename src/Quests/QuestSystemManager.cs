/*
 * Tracks the player's progress through quest chains and offers the next quest of each open chain.
 * Saved QuestLine records from DataStorage.User are matched to the chain definitions in
 * DataStorage.QuestChains. Finished lines are then flagged, lines whose required lines are
 * complete are opened, and the list of current quests is rebuilt. Subscribers get that list
 * through a combined delegate: a subscription arms a short delay in Update, while completing the
 * active quest advances its line, recomputes everything, notifies subscribers at once and saves
 * the lines back to the user.
 */
using System;
using System.Collections.Generic;
using theGame;
using UnityEngine;
using UnityEngine.Events;

namespace Quests
{
    public class QuestSystemManager : TheGameComponent
    {
        /// <summary>
        /// Init sets this once DataStorage is loaded. Until then Update sends nothing, and the
        /// public calls retry Init.
        /// </summary>
        public bool Loaded = false;
        private readonly List< DbQuest > _quests = new List< DbQuest >();
        private readonly List< QuestLine > _questLines = new List< QuestLine >();

        /// <summary>
        /// Set by SetActiveQuest and used by SetActiveQuestComplete to find which line to advance.
        /// </summary>
        private DbQuest _activeQuest;

        private UnityAction< List< DbQuest > > _onActionQuestGiver;
        private bool _updateInfo;
        private float _timeUpdate;
        public DbQuest SelectQuest;

        void Start()
        {
        }

        /// <summary>
        /// After UpdateInfo arms the flag, the current quest list goes once to every subscriber, in
        /// the first frame after more than 0.1 s has passed.
        /// </summary>
        void Update()
        {
            if( !Loaded ) {
                return;
            }
            if( _updateInfo == false ) {
                return;
            }
            _timeUpdate += Time.deltaTime;
            if( _timeUpdate > 0.1f ) {
                _timeUpdate = 0f;

                _updateInfo = false;
                SendSubcribeQuests();
            }
        }

        /// <summary>
        /// Each call appends the action, so adding the same action twice delivers the list twice.
        /// UpdateInfo restarts the 0.1 s wait, so several subscriptions in a row cause a single
        /// send.
        /// </summary>
        public void AddSubscribeQuestGiver( UnityAction< List< DbQuest > > action )
        {
            if( !Loaded ) {
                Init();
            }
            _onActionQuestGiver = (UnityAction< List< DbQuest > >)Delegate.Combine( _onActionQuestGiver, action );
            UpdateInfo();
        }

        public void ClearSubscribes()
        {
            _onActionQuestGiver = null;
        }

        /// <summary>
        /// Sends immediately and skips the Update delay.
        /// </summary>
        public void SendSubcribeQuests()
        {
            if( !Loaded ) {
                Init();
            }
            if( _onActionQuestGiver != null ) {
                _onActionQuestGiver( GetActiveQuests() );
            }
        }

        private void UpdateInfo()
        {
            _updateInfo = true;
            _timeUpdate = 0f;
        }

        public override void Init()
        {
            if( DataStorage.Loaded && !Loaded ) {
                LoadQuestLines( DataStorage.User.QuestLines );
                Loaded = true;
            }
        }

        /// <summary>
        /// Keeps the same QuestLine objects as the given list, so later changes also show up in
        /// that list. Each incomplete line gets its Quests refilled from its chain definition.
        /// Completion is flagged first so that FindNewQuestLine can test the requirements.
        /// </summary>
        public void LoadQuestLines( List< QuestLine > questLines )
        {
            _questLines.Clear();

            _questLines.AddRange( questLines );

            FindCompleteLine();

            var quests = DataStorage.QuestChains;

            foreach( QuestLine questLil in _questLines ) {
                if( questLil.IsComplete ) {
                    continue;
                }

                var quest = quests.Find( g => g.Id == questLil.QuestLineId );

                questLil.Quests.Clear();
                questLil.Quests.AddRange( quest.Quests );
            }

            FindNewQuestLine();
            FindNewQuest();
        }

        /// <summary>
        /// CountCompleteQuest is the index of the last finished quest, or -1 for none. A line of 3
        /// quests becomes complete once the count reaches 2, since 3 &lt;= 2+1. A line is never set
        /// back to incomplete.
        /// </summary>
        public void FindCompleteLine()
        {
            var quests = DataStorage.QuestChains;

            foreach( var questLil in _questLines ) {
                var quest = quests.Find( g => g.Id == questLil.QuestLineId );
                if( quest.Quests.Count <= questLil.CountCompleteQuest + 1 ) {
                    questLil.IsComplete = true;
                }
            }
        }

        /// <summary>
        /// A chain gets a line only if it has none yet, every Required id names a completed line,
        /// and each quest's level has a db/levels json with a non-empty id. A chain with no
        /// Required ids opens at once. A new line starts at -1, so its first quest is offered.
        /// </summary>
        public void FindNewQuestLine()
        {
            var quests = DataStorage.QuestChains;

            foreach( var quest in quests ) {
                var questLil = _questLines.Find( g => g.QuestLineId == quest.Id );
                if( questLil != null ) {
                    continue;
                }
                var next = false;
                foreach( var e in quest.Required ) {
                    var id = e;
                    var indx = _questLines.FindIndex( g => g.QuestLineId == id && g.IsComplete );
                    if( indx == -1 ) {
                        next = true;
                        break;
                    }
                }
                if( next == true ) {
                    continue;
                }
                //Проверка на существование Левелов
                for ( var i = 0; i < quest.Quests.Count; i++ ) {
                    var json = ResStorage.GetJson("db/levels/" + quest.Quests[i].Level);
                    if ( string.IsNullOrEmpty(json.GetKey("id",string.Empty) ) ) {
                        next = true;
                        break;
                    }
                }
                if (next) {
                    continue;
                }
                var questLine = new QuestLine();
                questLine.QuestLineId = quest.Id;
                questLine.IsComplete = false;
                questLine.CountCompleteQuest = -1;
                questLine.Quests.AddRange( quest.Quests );
                _questLines.Add( questLine );
            }
        }

        /// <summary>
        /// Rebuilds in place the list that GetActiveQuests returns: one quest per incomplete line,
        /// at index CountCompleteQuest+1, in line order. The analytics event is sent again for
        /// every open line on each rebuild.
        /// </summary>
        public void FindNewQuest()
        {
            _quests.Clear();
            foreach( var qLL in _questLines ) {
                if( qLL.IsComplete ) {
                    continue;
                }
                var indx = qLL.CountCompleteQuest + 1;
                _quests.Add( qLL.Quests[ indx ] );
                if( theGame.TheGame.GetComponent<SenderAnalyticComponent>() != null ) {
                    theGame.TheGame.GetComponent<SenderAnalyticComponent>().Send("quest", "questAvailable_" + qLL.QuestLineId + "_" + indx );
                }
            }
        }

        public void SetActiveQuest( DbQuest quest )
        {
            _activeQuest = quest;
        }

        public DbQuest GetActiveQuest()
        {
            return _activeQuest;
        }

        /// <summary>
        /// Returns the first current quest, or null when there are none.
        /// </summary>
        public DbQuest GetRandomQuest()
        {
            if( _quests.Count > 0 )
                return _quests[ 0 ];
            return null;
        }

        public void SetActiveQuestComplete()
        {
            // If no line contains the active quest, nothing changes and the active quest stays
            // set.
            var questLil = _questLines.Find( g => g.Quests.Contains( _activeQuest ) );
            if( questLil == null ) {
                return;
            }
            _activeQuest = null;
            questLil.CountCompleteQuest++;
            if( theGame.TheGame.GetComponent<SenderAnalyticComponent>() != null ) {
                theGame.TheGame.GetComponent<SenderAnalyticComponent>().Send("quest", "questComplete_" + questLil.QuestLineId + "_" + questLil.CountCompleteQuest );
            }
            // Order matters here: finished lines are flagged before new lines are searched,
            // because new lines require completed ones. The quest list is rebuilt before
            // subscribers are notified, and the lines are passed to the user last.
            FindCompleteLine();
            FindNewQuestLine();
            FindNewQuest();
            SendSubcribeQuests();
            DataStorage.User.AddQuests( _questLines );
        }

        public List< DbQuest > GetActiveQuests()
        {
            return _quests;
        }
    }

    public class QuestLine
    {
        public string QuestLineId;
        public int CountCompleteQuest = -1;
        public bool IsComplete;
        public List< DbQuest > Quests = new List< DbQuest >();

        /// <summary>
        /// Uses the same index as FindNewQuest, so it is valid only while the line is incomplete.
        /// </summary>
        public DbQuest ActiveQuest {
            get { return Quests[ CountCompleteQuest + 1 ]; }
            private set {}
        }
    }
}
