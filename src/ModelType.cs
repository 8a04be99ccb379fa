/// <summary>
/// How a map object is drawn: a sprite named Graphics.Model, or the prefab
/// "farm/buildings/" + Graphics.Model. Read by name from the data ("modelType").
/// </summary>
public enum ModelType
{
    Sprite,
    Prefab
}
