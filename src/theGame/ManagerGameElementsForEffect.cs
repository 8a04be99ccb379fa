/*
 * Name-keyed registry of UI images that flying effects use as start and end points. Add inserts or
 * replaces an entry, Get returns null for unknown names, and Remove and Clear drop entries. Init
 * adds an Image component to this object and stores it in TimeImage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace theGame
{
    public class GameElementInformation
    {
        public Image ImagePtr;
    }

    public class ManagerGameElementsForEffect : TheGameComponent
    {
        public Image TimeImage;
        private readonly Dictionary<string, GameElementInformation> _gameElementInformation = new Dictionary<string, GameElementInformation>();
        
        void Start()
        {
        }

        void Update()
        {
        }

        public override void Init()
        {
            TimeImage = gameObject.AddComponent<Image>();
        }

        public void Remove(string name)
        {
            _gameElementInformation.Remove(name);
        }

        public void Add(string name, GameElementInformation gameElementInformation)
        {
            // Adding a name that already holds an entry overwrites it, so the latest registration
            // wins.
            GameElementInformation info = _gameElementInformation.ContainsKey(name) ? _gameElementInformation[name] : null;
            if (info == null)
            {
                _gameElementInformation.Add(name, gameElementInformation);
            }
            else
            {
                _gameElementInformation[name] = gameElementInformation;
            }
        }

        public GameElementInformation Get(string name)
        {
            GameElementInformation info;
            // Get returns null both for an unknown name and for a name registered with null.
            return _gameElementInformation.TryGetValue(name, out info) ? info : null;
        }

        public void Clear()
        {
            _gameElementInformation.Clear();
        }
    }
}
