/*
 * Clears production from each listed map object. Every craft record bound to that avatar id is
 * removed, and the object's view is set up again with no craft so the grid shows it idle.
 */
using System.Linq;
using UnityEngine;
using utils;

/// <summary>
/// Действие переводит граблю в покойный статус(убирает ее производство)
/// </summary>
internal class TutorRemoveCraft : TutorAction
{
    private readonly JSONArray _things;

    public TutorRemoveCraft(JSONNode node)
    {
        _things = node.GetArray("Things");
    }

    public override void DoStart()
    {
        base.DoStart();

        for (int i = 0; i < _things.Count; i++)
        {
            string thing = _things[i].Value;

            UserCraft craft = DataStorage.User.Crafts.FirstOrDefault(x => x.Avatar == thing);
            // Loops until no matching record remains, so duplicate crafts for the same avatar are
            // all removed.
            while (craft != null)
            {
                DataStorage.User.Crafts.Remove(craft);
                DbMapObjAvatar avatar = DataStorage.User.Things.Find(x => x.Id == craft.Avatar);
                MapObjView view = FarmContext.Grid.GetView(avatar);
                view.Setup(avatar, null);
                craft = DataStorage.User.Crafts.FirstOrDefault(x => x.Avatar == thing);
            }
        }
    }
}
