/*
 * Drives one animal on a farm: it holds the DbAnimal record, shows the child object for its
 * current state and plays random idle animations while it is not working. AnimalFarm calls Setup
 * after creating it, and the paired AnimalView owns the timed craft and calls SetAnimalState as
 * that craft changes. Feed passes the produced resource to AnimalView.DoFeed and pays one unit of
 * food from storage, and TakeProducedResource defers to AnimalView.Gather. Listeners hear about
 * state changes through the static onStateChange action.
 */
using System.Linq;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;


public class Animal : MapObjView
{
    public static UnityAction<Animal> onClick;
    public static UnityAction<Animal> onStateChange;
    public GameObject[] states;
    private DbAnimal animal;

    private AnimalView _animalViewCached;

    private AnimalState _currentAnimalState = AnimalState.None;

    internal string Avatar_Id;
    private GameObject currentAnimalStateObject;

    private float periodChangeAnim = 4f;
    private float timeNextEvent;

    public AnimalState CurrentAnimalState => _currentAnimalState;

    /// <summary>
    /// Only the first entry of the animal's Items is used as the produced resource; the value is
    /// null until Setup has assigned the record.
    /// </summary>
    public DbResParam AnimalCraftResource => animal != null ? DataStorage.Resources[animal.Items[0]] : null;

    private void Start()
    {
        gameObject.AddComponent<ThingViewLink>().View = this;
        _animalViewCached = gameObject.GetComponent<AnimalView>();
        _animalViewCached.animal = this;
        Funcs.Add(gameObject.GetComponent<AnimalView>());
        AddFunc(MapObjType.AnimalCraft);
    }

    public DbResParam GetAnimalFood()
    {
        var res = DataStorage.Resources[animal.needFeed];
        return res;
    }

    public bool Feed()
    {
        var result = false;
        var animalFood = GetAnimalFood();
        // Food counts as available only if a storage entry with the same id exists and its value
        // is above zero.
        var resex = DataStorage.User.Storage.FirstOrDefault(x => x.Cfg.Id.Equals(animalFood.Id));
        if (resex != null && resex.Val > 0)
        {
            // Starts the timed craft for the produced resource, then pays one unit of the food.
            _animalViewCached.DoFeed(AnimalCraftResource);
            DbRes res = DbRes.Create(GetAnimalFood().Id, 1);
            DataStorage.User.PayRes(res);
            return true;
        }

        return result;
    }

    public void SetAnimalState(AnimalState st)
    {
        // AnimalView repeats the same state every physics step, so this check keeps the objects
        // from being toggled and listeners from firing unless the state really changes.
        if (_currentAnimalState != st)
        {
            _currentAnimalState = st;

            // The states array is indexed by the enum value (Working 0, Ready 1, WaitFood 2, Idle
            // 3), so it needs an entry for each of these values in that order.
            for (var i = 0; i < states.Length; i++) states[i].SetActive(false);
            states[(int)_currentAnimalState].SetActive(true);
            currentAnimalStateObject = states[(int)_currentAnimalState];
            if (onStateChange != null) onStateChange.Invoke(this);
        }
    }

    public void Setup(DbAnimal _animal, AnimalFarm farm)
    {
        // AnimalFarm adds the animal to its list before calling Setup, so the first animal gets
        // num_1. AnimalView matches saved crafts against this id.
        Avatar_Id = $"animal_{_animal.Id}_farm_{farm.Avatar.Id}_num_{farm.GetAnimalsCount()}";
        animal = _animal;
        _animalViewCached = gameObject.GetComponent<AnimalView>();
        _animalViewCached.animal = this;
        _animalViewCached.SetupView();
    }

    internal string GetName()
    {
        return animal.Localized.Name;
    }

    public bool TakeProducedResource()
    {
        return _animalViewCached.Gather();
    }

    public enum AnimalState
    {
        None = -1,
        Working,
        Ready,
        WaitFood,
        Idle
    }

    // Update is called once per frame
    private void Update()
    {
        // No idle animations play while the animal is working.
        if (_currentAnimalState == AnimalState.Working)
            return;
        if (Time.time >= timeNextEvent)
        {
            // Integer Random.Range excludes its upper bound, so num is 0 or 1 and idle1 and idle2
            // are equally likely.
            var num = Random.Range(0, 2);
            if (num == 0)
            {
                if (currentAnimalStateObject != null)
                {
                    var skelAnim = currentAnimalStateObject.GetComponentInChildren<SkeletonAnimation>();
                    skelAnim.state.SetAnimation(0, "idle1", false);
                }
            }
            else if (num == 1)
            {
                if (currentAnimalStateObject != null)
                {
                    var skelAnim = currentAnimalStateObject.GetComponentInChildren<SkeletonAnimation>();
                    skelAnim.state.SetAnimation(0, "idle2", false);
                }
            }

            // The next idle animation is scheduled 2 to 4 seconds from now.
            timeNextEvent = Time.time + Random.Range(2f, periodChangeAnim);
        }
    }

    public void Onclick()
    {
        transform.PlaySound(string.Empty, "cow_click_v2");
    }
}
