/*
 * Places map object definitions on the map. Location holds integer grid coordinates with
 * component-wise arithmetic and Vector2 conversion. DbMapObjAvatar binds a placed instance to its
 * DbMapObj model from DataStorage.MapObjs. Its construction timer stores an absolute finish
 * timestamp set by SetTimerUnderConstruction; ValidationTimer later clears it against
 * Helper.TimeStamp and flags completion.
 */
using UnityEngine;

public struct Location
{
    public int X, Y;
    public void Setup(string val)
    {
        Y = Helper.Parse(val, -1);
        X = Helper.Parse(val, val.LastIndexOf(":") - 1);
    }

    public void Setup(int x, int y)
    {
        Y = y;
        X = x;
    }
    public static Location operator -(Location loc0, Location loc1)
    {
        return new Location { X = loc0.X - loc1.X, Y = loc0.Y - loc1.Y };
    }
    public static Location operator +(Location loc0, Location loc1)
    {
        return new Location { X = loc0.X + loc1.X, Y = loc0.Y + loc1.Y };
    }

    public Vector2 ToVector2()
    {
        return new Vector2(X, Y);
    }

    public static Location ToLocation(Vector2 position)
    {
        // The cast truncates toward zero, so (2.7, -2.7) becomes (2, -2).
        return new Location() { X = (int)position.x, Y = (int)position.y };
    }
}

public class DbMapObjAvatar
{
    public DbMapObj Model;
    public Location Pos;
    public long Timer;
    public string Id;
    public bool BuildingIsCompleteBuild;
    public int Slots;
    public int Level = 0;

    public void Load(xmlNode node)
    {
        Id = node.GetKey("systemID");
        Pos.Setup(node.GetKey("location"));
        // Stays 1 when the model has no crafter or the lookup fails; otherwise the crafter's free
        // slot count replaces it.
        Slots = 1;
        try
        {
            Model = DataStorage.MapObjs[node.GetKey("object")];
            if (Model.Craft != null)
                Slots = Model.Craft.FreeSlotsCount;
        }
        catch (System.Exception)
        {
            Debug.LogError("can not find map object with id: [" + node.GetKey("object") + "]");
        }
    }

    public void Load(utils.JSONNode node)
    {
        Id = node.GetInt("systemID", 0).ToString();
        var pos = node.GetIntArray("location", 0, 1);
        // The first array element is X and the second is Y.
        Pos.Setup(pos[0],pos[1]);

        Slots = 1;

        try
        {
            Model = DataStorage.MapObjs[node.GetKey("object", string.Empty)];
            if (Model.Craft != null)
                Slots = Model.Craft.FreeSlotsCount;
        }
        catch (System.Exception)
        {
            Debug.LogError("can not find map object with id: [" + node.GetKey("object", string.Empty) + "]");
        }
    }

    public void ValidationTimer()
    {
        // Keeps Timer only while it lies in the future: Timer 1000 with TimeStamp 1200 gives 0.
        long newTimer = Timer - Helper.TimeStamp > 0 ? Timer : 0;

        // Only the transition from a running timer to 0 sets the flag, so later calls with Timer
        // already 0 change nothing.
        if (Timer > 0 && newTimer == 0)
            BuildingIsCompleteBuild = true;

        Timer = newTimer;
    }

    public void SetTimerUnderConstruction()
    {
        // A build time of 0 or less leaves Timer untouched.
        if (Model.BuildingTime.BuildingTime <= 0)
            return;

        Timer = Helper.TimeStamp + Model.BuildingTime.BuildingTime;
    }
}
