/*
 * Forces production to be complete on the listed map objects. For each avatar id it finds or
 * creates the user's craft record, assigns the configured resource and sets its timer into the
 * past. It then sets up that object's grid view again so it reflects the change.
 */
using System.Linq;
using UnityEngine;
using utils;

/// <summary>
/// Действие заканчивает производство по предмету
/// </summary>
internal class TutorFinishCraft : TutorAction
{
    private readonly JSONArray _things;
    private readonly string _res;

    public TutorFinishCraft(JSONNode node)
    {
        _things = node.GetArray("Things");
        _res = node.GetKey("Resource", string.Empty);
    }

    public override void DoStart()
    {
        base.DoStart();

        DbResParam param = DataStorage.Resources[_res];
        
        for (int i = 0; i < _things.Count; i++)
        {
            string thing = _things[i].Value;

            UserCraft craft = DataStorage.User.Crafts.FirstOrDefault(x => x.Avatar == thing);
            if (craft == null)
            {
                craft = new UserCraft();
                craft.Avatar = thing;
                DataStorage.User.Crafts.Add(craft);
            }
            craft.Model = param;
            // One second before the current timestamp, so the craft's timer already lies in the
            // past.
            craft.Timer = Helper.TimeStamp - 1;

            DbMapObjAvatar avatar = DataStorage.User.Things.Find(x => x.Id == craft.Avatar);
            MapObjView view = FarmContext.Grid.GetView(avatar);
            view.Setup(avatar, null);
        }
    }
}
