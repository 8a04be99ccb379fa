/// <summary>
/// Runtime records that link a crafted resource or an animal farm to an avatar.
/// </summary>
public class UserCraft
{
    public DbResParam Model;
    public long Timer;
    public string Avatar;
}

public class UserAnimalFarm
{
    public string Model;
    public string Avatar;
}
