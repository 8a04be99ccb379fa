/*
 * Builds and tracks the animals of one farm building. On wake it creates the slot prefab as a
 * child, points child view links at this building's view, removes the plank sprite and recreates
 * one animal for each saved breeding record of this avatar. AddAnimalToFarm places a new animal in
 * a random free slot and saves a record for it. The corral's FreeSlotsCount caps how many animals
 * can be added.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AnimalFarm : FarmSelectable
{
    private readonly List<Animal> _animalsOnFarm = new List<Animal>();
    private FarmAnimalSlot[] _animalSlots;

    protected override void OnAwake()
    {
        base.OnAwake();
        var slotPrefab = ResStorage.GetPrefab("farm/buildings/helpers/farmSlots");
        _animalSlots = Instantiate(slotPrefab, transform, false).GetComponentsInChildren<FarmAnimalSlot>();
        var framelink = GetComponentsInChildren<ThingViewLink>();

        if (framelink != null)
        {
            foreach (var link in framelink) link.View = View;

            var img = GetChild<IsoView>("sprite");
            if (img != null)
            {
                var texturePlank = GetChild<IsoView>("sprite").gameObject;
                if (texturePlank != null) Destroy(texturePlank);
            }

            // Saved records are matched by avatar id. Models missing from DataStorage.Animals are
            // logged and skipped, so the animal count can be lower than the number of saved
            // records.
            var breedings = DataStorage.User.AnimalBreeding.Where(x => x.Avatar == Avatar.Id).ToList();
            foreach (var animal in breedings)
                if (DataStorage.Animals.ContainsKey(animal.Model))
                {
                    var _animal = DataStorage.Animals[animal.Model];
                    CreateAnimal(_animal);
                }
                else
                {
                    Debug.LogError("Animal \"" + animal.Model + "\" not found");
                }

            var sl = transform.GetComponentInChildren<SpriteLoader>();
            if (sl != null) sl.Load();
        }

        Refresh();
    }

    private void CreateAnimal(DbAnimal _animal)
    {
        var assetToInstantiate =
            ResStorage.GetPrefab($"farm/characters/{_animal.Graphics.Model}");
        // A slot counts as free while it has no children, so attaching the animal below marks it
        // busy for the next call.
        var freeSlots = _animalSlots.Where(s => !s.SlotIsBusy()).ToArray();
        var slot = freeSlots[Random.Range(0, freeSlots.Length)];

        GameObject animalobj = Instantiate(assetToInstantiate);
        var cow = animalobj.GetComponent<Animal>();
        slot.AttachAnimal(cow);
        // The animal is added to the list before Setup, so the count used in its Avatar_Id already
        // includes it.
        _animalsOnFarm.Add(cow);
        cow.Setup(_animal, this);
        cow.gameObject.name = cow.Avatar_Id;
    }

    public void AddAnimalToFarm(DbAnimal _animal)
    {
        // When the farm is full, the call does nothing and nothing is saved.
        if (_animalsOnFarm.Count < View.Avatar.Model.AnimalCorral.FreeSlotsCount)
        {
            CreateAnimal(_animal);
            DataStorage.User.AnimalBreeding.Add(new UserAnimalFarm
                {Avatar = Avatar.Id, Model = _animal.Id});
            DataStorage.User.SaveGame();
        }
    }

    private void purchaseAnimal()
    {
    }

    public int GetAnimalsCount()
    {
        return _animalsOnFarm.Count;
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public override void Refresh()
    {
        base.Refresh();
    }

    /// <summary>
    /// This is the same limit AddAnimalToFarm applies, so callers can test it before buying.
    /// </summary>
    internal bool CanPurchase()
    {
        return _animalsOnFarm.Count < View.Avatar.Model.AnimalCorral.FreeSlotsCount;
    }
}
