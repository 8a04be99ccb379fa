/*
 * Runs the production cycle of one animal as a UserCraft entry keyed by the animal's Avatar_Id.
 * SetupView restores a saved craft, DoFeed creates one with a finish time, and Gather pays the
 * reward and removes the craft. Every physics step, UpdateState maps the craft to Working, Ready
 * or WaitFood on the owning Animal.
 */
using System.Linq;
using UnityEngine;

public class AnimalView : FarmSelectable
{
    public Animal animal;
    private UserCraft _curWork;

    protected override void OnAwake()
    {
    }

    public void SetupView()
    {
        _curWork = DataStorage.User.Crafts.FirstOrDefault(x => x.Avatar == animal.Avatar_Id);
        UpdateState(_curWork);
    }

    public void DoFeed(DbResParam model)
    {
        // Only one craft runs at a time; feeding while a craft exists does nothing here.
        if (model != null && _curWork == null)
        {
            _curWork = new UserCraft
            {
                Avatar = animal.Avatar_Id,
                Model = model,
                Timer = Helper.TimeStamp + DataStorage.User.AddVipToTime(model.AnimalOrigin.Time, true)
            };
            DataStorage.User.Crafts.Add(_curWork);
            DataStorage.User.SaveGame();
            animal.SetAnimalState(Animal.AnimalState.Working);
            transform.PlaySound(string.Empty, "plant_put");
        }
    }

    public bool Gather()
    {
        // Gathering succeeds only after the finish time has passed and
        // StorageOverflowWnd.ShowForRes returns false; otherwise nothing changes and false is
        // returned.
        if (_curWork != null && _curWork.Timer < Helper.TimeStamp && !StorageOverflowWnd.ShowForRes(_curWork.Model))
        {
            DataStorage.User.IncAchiev(AchievType.Harvest, _curWork.Model);
            DataStorage.User.IncAchiev(AchievType.NonStopHarvest, _curWork.Model);
            DataStorage.User.GainReward(_curWork.Model.Id, 1);
            DataStorage.User.Crafts.Remove(_curWork);
            DataStorage.User.SaveGame();
            _curWork = null;
            animal.SetAnimalState(Animal.AnimalState.WaitFood);
            transform.PlaySound(string.Empty, "resource_take");
            return true;
        }

        return false;
    }

    public override void OnClick()
    {
        animal.Onclick();
    }

    public override string GetName()
    {
        return animal.GetName();
    }

    public override int LeftTime()
    {
        if (_curWork == null) return 0;
        return (int) (_curWork.Timer - Helper.TimeStamp);
    }

    private void FixedUpdate()
    {
        UpdateState(_curWork);
    }

    internal void UpdateState(UserCraft curWork)
    {
        // The state is read from the field, not from the parameter, and a remaining time of
        // exactly zero counts as ready.
        if (_curWork != null && LeftTime() <= 0)
        {
            animal.SetAnimalState(Animal.AnimalState.Ready);
        }
        else if (_curWork != null && LeftTime() > 0)
        {
            animal.SetAnimalState(Animal.AnimalState.Working);
        }
        else if (_curWork == null)
        {
            animal.SetAnimalState(Animal.AnimalState.WaitFood);
        }
    }

    public override void SkipTime()
    {
        // Moving the finish time to now makes the next UpdateState show Ready; a craft must
        // already be running.
        _curWork.Timer = Helper.TimeStamp;
    }
}
