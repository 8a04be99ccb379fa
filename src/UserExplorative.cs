/// <summary>
/// Two single-field records holding a chunk id and an avatar id.
/// </summary>
public class UserChunk
{
    public string IdChunk;
}

public class UserIcon
{
    public string IdAvatar;
}
