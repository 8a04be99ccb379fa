using System;
using System.Collections.Generic;
using utils;

/// <summary>
/// A named list of tutorial steps, read from the script: {"Name": "...", "Actions": [{"Action":
/// "SpokenHead", ...}, ...]}. "Action" names the step's class without its "Tutor" prefix; the
/// step reads its other keys itself. The steps are built anew each time the stage starts, so a
/// stage can be run again from a clean state.
/// </summary>
public class TutorStage
{
    private readonly List<JSONNode> _actions = new List<JSONNode>();

    public string Name { get; private set; }

    public TutorStage(JSONNode node)
    {
        Name = node.GetKey("Name", string.Empty);
        JSONArray actions = node.GetArray("Actions");
        for (int i = 0; i < actions.Count; i++)
        {
            _actions.Add(actions[i]);
        }
    }

    /// <summary>
    /// New steps for a run of this stage; an unknown action name is logged and left out.
    /// </summary>
    public List<TutorAction> CreateActions()
    {
        List<TutorAction> result = new List<TutorAction>();
        foreach (JSONNode node in _actions)
        {
            string name = node.GetKey("Action", string.Empty);
            Type type = Type.GetType("Tutor" + name);
            if (type == null || !typeof(TutorAction).IsAssignableFrom(type))
            {
                Helper.LogError("Tutorial stage '" + Name + "': unknown action '" + name + "'");
                continue;
            }
            result.Add((TutorAction)Activator.CreateInstance(type, node));
        }
        return result;
    }
}
