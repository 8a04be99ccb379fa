/*
 * Registry of map characters keyed by their GameObject name in lower case, where adding a name
 * that already exists replaces the earlier view.
 */
using System.Collections.Generic;
using Quests;
using theGame;
using UnityEngine;
using UnityEngine.Events;

static class CharManager
{
    public static void Add(MapObjView pers)
    {
        if (!_characters.ContainsKey(pers.name.ToLowerInvariant()))
        {
            _characters.Add(pers.name.ToLowerInvariant(), pers);
        }
        else
        {
            _characters[pers.name.ToLowerInvariant()] = pers;
        }
    }

    /// <summary>
    /// The key is not lowercased here, so callers must pass the lowercase name; an unknown name
    /// throws KeyNotFoundException.
    /// </summary>
    public static MapObjView Get(string name)
    {
        return _characters[name];
    }

    static Dictionary<string, MapObjView> _characters = new Dictionary<string, MapObjView>();
}
