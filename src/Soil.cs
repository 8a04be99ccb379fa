/*
 * Garden-plot behaviour that keeps at most one growing crop for its map object in the user's craft
 * list. A seed adds it with an absolute finish time, each frame moves it through three visual
 * stages, and a click on a ripe plot harvests it into storage with a fly-to-storage effect. Stage
 * changes go through the view's CreatePrefabPlants and DestroyPrefabPlant, and clicks are passed
 * to FarmVision.ClickSoil.
 */
using System.Linq;
using UnityEngine;
using theGame;

internal class Soil : FarmSelectable
{
    UserCraft _plant;
    int _curStage;
    Farm.PrefabPlants _prefabPlant;

    protected override void OnAwake()
    {
        base.OnAwake();

        // The crop is matched to the plot by avatar id, so a plot that already has a crop shows
        // its stage as soon as it appears.
        _plant = DataStorage.User.Crafts.FirstOrDefault(x => x.Avatar == this.View.Avatar.Id);
        if (_plant != null)
            UpdatePlantView(true);
    }

    #region Api
    /// <summary>
    /// A model on an empty plot seeds; no model on a ripe plot harvests; any other combination does
    /// nothing.
    /// </summary>
    public void DoSeed(DbResParam model)
    {
        if(null != model && _plant == null)
        {
            // Timer is an absolute finish time: now plus the growing time as adjusted by
            // AddVipToTime.
            _plant = new UserCraft { 
                Avatar = View.Avatar.Id, 
                Model = model, 
                Timer = Helper.TimeStamp + DataStorage.User.AddVipToTime(model.Cultivation.Time) 
            };

            DataStorage.User.Crafts.Add(_plant);
            DataStorage.User.SaveGame(false);

            SetStage(1, false);
            SoundExtention.PlaySound(this.transform, string.Empty, "plant_put");

            theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelAddCraft.Get(model.Id));
        }
        else if(null != _plant && null == model && _plant.Timer < Helper.TimeStamp)
        {
            // When the overflow window reports a full store, the harvest stops and the crop stays
            // on the plot.
            if(StorageOverflowWnd.ShowForRes(_plant.Model)) return;

            DataStorage.User.IncAchiev(AchievType.Harvest, _plant.Model);
            DataStorage.User.IncAchiev(AchievType.NonStopHarvest, _plant.Model);
            DataStorage.User.GainReward(_plant.Model.Id, 1);
            DataStorage.User.Crafts.Remove(_plant);
            DataStorage.User.SaveGame(false);

            theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelCompleteCraft.Get(_plant.Model.Id));
			// Reads _plant for its icon, so it must run before _plant is cleared below.
			UpdateInformationForSoil();

            _plant = null;
            // Stage 0 removes the plant prefab from the view.
            SetStage(0, true);
            SoundExtention.PlaySound(this.transform, string.Empty, "resource_take");
        }
    }
    #endregion

    #region Events
    public override void OnClick()
    {
		CreateFx_OnClick ();

        if (!this.CheckTutorial())
        {
            return;
        }

        FarmContext.FarmVision.ClickSoil(this);
    }

    void CreateFx_OnClick()
    {
    }

    void UpdateInformationForSoil()
    {
        var component = theGame.TheGame.GetComponent<ManagerGameElementsForEffect>();
        if (null == component) return;
		component.TimeImage.sprite = ResStorage.GetSprite(_plant.Model.Graphics.Icon);
		component.TimeImage.transform.position = transform.position;
		component.TimeImage.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
		var icon = _plant.Model.Graphics.Icon;
		var nameElement = "soil_" + gameObject.name;
		var pop = ExchangeManagerView.Get("StoragePopup");
		var storagePopup = pop != null ? pop.GetComponent<StoragePopup>() : null;
		if(null != storagePopup)
			storagePopup.ShowWindow();
		component.Add(nameElement, new GameElementInformation { ImagePtr = theGame.TheGame.GetComponent<ManagerGameElementsForEffect>().TimeImage});
		EffectScene.Instance.CreateImage(nameElement, "storage", (x) => 
		{
			if(null != storagePopup)
			{
				storagePopup.SetIcon(ResStorage.GetSprite(icon));
				storagePopup.AddInStorage();
			}
		});
    }
    #endregion

    #region
    void Update()
    {
        // UpdatePlantView sets Timer to 0 once ripe, which stops these per-frame updates.
        if (_plant != null && _plant.Timer > 0)
        {
            UpdatePlantView();
        }
    }
    #endregion

    #region API
    void UpdatePlantView(bool permanent = false)
    {
        int stageCount = 3;

        if(_plant.Timer > Helper.TimeStamp)
        {
            // Example: a 300 s crop with 120 s left gives kf = 1 - 120/300 = 0.6 and stage
            // floor(0.6 × 2) + 1 = 2; stage 1 lasts the first half, stage 2 the second.
            float kf = 1f - (_plant.Timer - Helper.TimeStamp) / (float)_plant.Model.Cultivation.Time;
            int stage = Mathf.FloorToInt(kf * (stageCount - 1)) + 1;
            SetStage(stage, permanent);
        }
        else
        {
            SetStage(stageCount, permanent);
            // A zero Timer marks the crop ripe, and it also passes DoSeed's Timer < now harvest
            // check.
            _plant.Timer = 0;
        }
    }

    void SetStage(int stage, bool permanent)
    {
        // Repeated calls with the same stage are skipped, so the prefab is only touched when the
        // stage changes.
        if(_curStage == stage)
        {
            return;
        }
        _curStage = stage;

        if (_curStage > 0)
        {
            _prefabPlant = View.CreatePrefabPlants(_plant.Model.Cultivation.Graphics.Model);
            if (null != _prefabPlant)
            {
                _prefabPlant.SetViewStage(stage, permanent);
            }
        }
        else
        {
            View.DestroyPrefabPlant();
        }
    }


    public UserCraft Plant
    {
        get { return _plant; }
    }

    /// <summary>
    /// Reports 0 for an empty or ripe plot, otherwise the seconds until the finish time.
    /// </summary>
    public override int LeftTime()
    {
        if (this._plant == null || _plant.Timer <= 0)
        {
            return 0;
        }
        return (int)(_plant.Timer - Helper.TimeStamp);
    }

    public override void SkipTime()
    {
        // Moving the finish time to now makes the next Update show stage 3 and mark the crop ripe;
        // needs a crop on the plot.
        _plant.Timer = Helper.TimeStamp;
    }

    public override string GetName()
    {
        return _plant.Model.Localized.Name;
    }
    #endregion

    bool CheckTutorial()
    {
        return true;
    }

    /// <summary>
    /// Instantiates a plant prefab under this plot without the collider and sorting refresh that
    /// CreatePrefabPlants does.
    /// </summary>
    void CreatePlants(string namePlants, int stage)
    {
        Object source = Resources.Load("farm/plants/" + namePlants);
        Debug.Log("name := " + namePlants + "object := " + source);

        GameObject instance = GameObject.Instantiate(source) as GameObject;
        instance.transform.parent = this.transform;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localScale = Vector3.one;

		_prefabPlant = instance.GetComponent<Farm.PrefabPlants> (); 
    }
}
