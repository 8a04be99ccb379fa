/// <summary>
/// The role of a map object. The data gives the type by the statics array an object comes in
/// (DataStorage.WriteJSONMapObjects); the scene's own objects (boat, chunks, characters, PvP
/// building) add theirs in code.
/// </summary>
public enum MapObjType
{
    None,
    Decoration,
    Garbage,
    Craft,
    Garden,
    Storage,
    Achievements,
    BulletinBoard,
    ReputationTable,
    AnimalCorral,
    AnimalCraft,
    Boat,
    Chunk,
    Quest,
    Contest,
    Vendor,
    ClanBuilding,
    CombatBuilding,
    CombatChest
}
