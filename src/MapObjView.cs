/*
 * Builds and keeps the look of one map object from its avatar record: ground and shadow sprites,
 * either a cloned prefab (possibly with a Spine skeleton) or a plain sprite view, one click
 * collider, and one FarmSelectable behaviour chosen by the object's type. Setup either switches to
 * the building-site look while the avatar's timer runs, or creates the child renderers and then
 * refreshes name, collider, behaviours and sorting order in that order. Clear destroys what Setup
 * made so Setup can run again, which is how UnderConstruction swaps in the finished building.
 * Sorting order comes from the position and is pushed to every renderer present, and a plant
 * prefab created for Soil takes part in both collider choice and sorting.
 */
using Farm;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapObjView : ExtMonoBeh
{
    private SpriteRenderer _ground;
    private SpriteRenderer _view;
    private GameObject _prefab;
    private Spine.Unity.SkeletonAnimation _spine;
    private SpriteRenderer _shadow;
    private BoxCollider _box;
    private SpriteOutline _outline;
    private UnityEngine.Transform _self;
    private DbMapObjAvatar _avatar;
    private Farm.BuildingFxController _buildingFxController;
    private Farm.PrefabPlants _prefabPlants;

    private readonly List<FarmSelectable> _funcs = new List<FarmSelectable>();

    /// <summary>
    /// Caches the transform; Setup, Position and UnderConstruction all read _self, so they depend
    /// on Awake having run first.
    /// </summary>
    private void Awake()
    {
        _self = this.transform;
    }

    /// <summary>
    /// An optional material is put on the sprite view only, and only when that view ends up with a
    /// sprite.
    /// </summary>
    public void Setup(DbMapObjAvatar avatar, Material mat = null)
    {
        _avatar = avatar;

        // A running timer means the object is still being built: the building-site branch runs
        // instead and ground, shadow and view are never created here.
        if(_avatar.Timer > 0)
        {
            Debug.Log("timer := " + _avatar.Timer);
            UnderConstruction();
            return;
        }

        if(null == _ground)
        {
            _ground = new GameObject().AddComponent<SpriteRenderer>();
            _ground.transform.SetParent(this._self, false);
            _ground.transform.localRotation = UnityEngine.Quaternion.Euler(90f, 0, 0);
            _ground.name = "ground";
            _ground.sortingLayerName = "Road";
        }
        // An empty ground name leaves the sprite null, which also keeps UpdateBox from putting the
        // collider on the ground.
        _ground.sprite = String.IsNullOrEmpty(_avatar.Model.Graphics.Ground) == false ? ResStorage.GetSprite(_avatar.Model.Graphics.Ground) : null;

        if (null == _shadow)
        {
            _shadow = new GameObject().AddComponent<SpriteRenderer>();
            _shadow.transform.SetParent(this._self, false);
            _shadow.transform.localRotation = UnityEngine.Quaternion.Euler(90f, 0, 0);
            _shadow.name = "shadow";
            _shadow.sortingLayerName = "Shadow";
            // The shadow starts with the ground's order; SetSortingOrder later overwrites both
            // with the position-based value.
            _shadow.sortingOrder = _ground.sortingOrder;
        }
        _shadow.sprite = String.IsNullOrEmpty(_avatar.Model.Graphics.Shadow) == false ? ResStorage.GetSprite(_avatar.Model.Graphics.Shadow) : null;

        // create prefab
        if (null == _prefab && _avatar.Model.Graphics.ModelType == ModelType.Prefab)
        {
            // The prefab is made only once per view; a second Setup without Clear keeps the
            // existing one. Assets are looked up under "farm/buildings/" plus the model name.
            _prefab = ResStorage.GetPrefab("farm/buildings/" + _avatar.Model.Graphics.Model);
            if(null != _prefab)
            {
                // From here _prefab holds what Helper.Clone returns rather than the loaded
                // resource, and that is what Clear destroys.
                _prefab = Helper.Clone(_prefab, _self);
                _prefab.transform.localPosition = Vector3.zero;
                _spine = _prefab.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
                if (null != _spine && null != _spine.GetComponent<MeshRenderer>())
                {
                    // The skeleton's renderer goes on the same "Building" layer as the sprite view
                    // so both sort by the same order numbers.
                    _spine.GetComponent<MeshRenderer>().sortingLayerName = "Building";
                }
                _prefab.name = "spine";
            }
        }

        if(null == _view)
        {
            _view = new GameObject().AddComponent<SpriteRenderer>();
            _view.transform.SetParent(this._self, false);
            _view.name = "view";
            _view.gameObject.AddComponent<IsoView>();
            _view.sortingLayerName = "Building";
        }
        // The view gets a sprite only for sprite-type models with a model name; otherwise it is
        // null, which takes it out of UpdateBox's choice.
        _view.sprite = (_avatar.Model.Graphics.ModelType == ModelType.Sprite && !String.IsNullOrEmpty(_avatar.Model.Graphics.Model))? ResStorage.GetSprite(_avatar.Model.Graphics.Model) : null;

        if(null != mat && null != _view.sprite)
        {
            _view.material = mat;
        }

        // Only finished buildings report creation, and avatar ids that start with an underscore
        // are left out.
        if(_avatar.BuildingIsCompleteBuild && _avatar.Id[0] != '_')
            theGame.TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelCreateBuilding.Get(_avatar.Model.Id, _avatar.Id));

        if(null != this._box)
        {
            // The plant prefab's collider belongs to that prefab, so it is kept; any other
            // collider is destroyed before a new one is chosen.
            if(null == this._prefabPlants || this._box.gameObject != this._prefabPlants.gameObject)
                DestroyImmediate(this._box);
            this._box = null;
        }

        // The search includes the prefab cloned above; both effect groups start switched off.
        this._buildingFxController = this.GetComponentInChildren<Farm.BuildingFxController>();
        if (null != this._buildingFxController)
        {
            PlayFx("work", false); 
            PlayFx("tap", false);
        }

        // UpdateBox relies on the renderers made above, and the Garbage check below relies on
        // CreateFuncs having added its behaviours.
        this.UpdateId();
        this.UpdateBox();
        this.CreateFuncs();
        this.SetSortingOrder();

        if(null != this.gameObject.GetComponent<Garbage>())
        {
            // Only objects that got a Garbage behaviour from CreateFuncs get a yellow outline,
            // which HighLight then toggles.
            _outline = _view.gameObject.AddComponent<SpriteOutline>();
            _outline.Initialize(_view.material, 8, Color.yellow);
        }
    }

    /// <summary>
    /// Removes the behaviours and child renderers and nulls their fields, so the null checks in
    /// Setup create them anew; the plant prefab, collider field and effect controller are not reset
    /// here.
    /// </summary>
    public void Clear()
    {
        for(int i = 0; i < _funcs.Count; i++)
        {
            DestroyImmediate(_funcs[i]);
        }
        _funcs.Clear();

        if(null != _prefab)
        {
            DestroyImmediate(_prefab);
        }
        if(null != _view)
        {
            DestroyImmediate(_view.gameObject);
        }
        if(null != _ground)
        {
            DestroyImmediate(_ground.gameObject);
        }
        if(null != _shadow)
        {
            DestroyImmediate(_shadow.gameObject);
        }
        _spine = null;
        _prefab = null;
        _view = null;
        _ground = null;
        _shadow = null;
    }

    /// <summary>
    /// Collider priority: the Spine object, else the prefab's first child, else the plant prefab's
    /// own collider (reused, not added), else a view with a sprite, else a ground with a sprite;
    /// with none of these _box stays null.
    /// </summary>
    private void UpdateBox()
    {
        if(null != _box)
        {
            if(null == _prefabPlants || _box.gameObject != _prefabPlants.gameObject)
                DestroyImmediate(_box);
            _box = null;
        }

        if(null != _spine)
            _box = _spine.gameObject.AddComponent<BoxCollider>();
        else if(null != _prefab)
            _box = _prefab.transform.GetChild(0).gameObject.AddComponent<BoxCollider>();
        else if (null != _prefabPlants)
            _box = _prefabPlants.gameObject.GetComponent<BoxCollider>();
        else if (null != _view && null != _view.sprite)
            _box = _view.gameObject.AddComponent<BoxCollider>();
        else if(null != _ground && _ground.sprite != null)
            _box = _ground.gameObject.AddComponent<BoxCollider>();

        if(null != _box)
        {
            // The link is added once per object so a hit on the collider can be traced back to
            // this view.
            if(_box.gameObject.GetComponent<ThingViewLink>() == null)
                _box.gameObject.AddComponent<ThingViewLink>().View = this;
        }
    }

    /// <summary>
    /// Setting the position also recomputes draw order: the footprint centre is position plus the
    /// cell-centre offset times the model height, and order is round(-z × 100), so a centre at z =
    /// 1.5 gives -150 and objects farther back draw underneath. Needs _avatar, so Setup must come
    /// first.
    /// </summary>
    public Vector3 Position
    {
        get { return _self.position; }
        set
        {
            _self.position = value;
            Vector3 center = value + FarmContext.Grid.GetCellCenterOffset() * _avatar.Model.Size.Height;
            _sortingOrder = Mathf.RoundToInt(-center.z * 100f);
            SetSortingOrder();
        }
    }

    public Vector3 CenterPosition
    {
        get { return _self.position + FarmContext.Grid.GetCellCenterOffset() * _avatar.Model.Size.Height; }
    }

    /// <summary>
    /// Stays 0 until Position is set; SetSortingOrder and UnderConstruction apply whatever value it
    /// holds.
    /// </summary>
    private int _sortingOrder;
    private void SetSortingOrder()
    {
        if(null != this._ground)
        {
            _ground.sortingOrder = _sortingOrder;
        }
        if(null != this._shadow)
        {
            _shadow.sortingOrder = _sortingOrder;
        }
        if(null != this._spine)
        {
            _spine.GetComponent<MeshRenderer>().sortingOrder = _sortingOrder;
        }
        if(null != this._view)
        {
            _view.sortingOrder = _sortingOrder;
        }
        if(null != this._buildingFxController)
        {
            this._buildingFxController.UpdateSortingLayer(_sortingOrder);
        }
        if (null != this._prefabPlants)
        {
            this._prefabPlants.SetOrderLayer(_sortingOrder);
        }
    }

    /// <summary>
    /// Lifts the point up and forward by 0.7 of the collider's height, e.g. a height of 2 gives
    /// +1.4 on y and +1.4 on z; requires a collider to exist.
    /// </summary>
    public Vector3 TopPosition
    {
        get { return _self.position + Vector3.up * _box.size.y * 0.7f + Vector3.forward * _box.size.y * 0.7f; }
    }

	/// <summary>
	/// Old behaviours are destroyed first so a repeated Setup never stacks two behaviours of one
	/// type.
	/// </summary>
	private void CreateFuncs()
	{
        for (int i = 0; i < _funcs.Count; i++)
        {
            DestroyImmediate(_funcs[i]);
        }
        _funcs.Clear();

        this.AddFunc(_avatar.Model.Type);
    }

    /// <summary>
    /// A running avatar timer overrides the type and gives UnderConstruction. With no avatar, as
    /// for chunk visuals, the type alone decides; a type with no branch adds no behaviour.
    /// </summary>
    protected void AddFunc(MapObjType type)
    {
        if(null != _avatar && _avatar.Timer > 0)
            _funcs.Add(this.gameObject.AddComponent<UnderConstruction>());
        else if (type == MapObjType.Garden)
            _funcs.Add(this.gameObject.AddComponent<Soil>());
        else if (type == MapObjType.Craft)
            _funcs.Add(this.gameObject.AddComponent<Craft>());
        else if(type == MapObjType.Garbage)
			_funcs.Add(this.gameObject.AddComponent<Garbage>());
        else if (type == MapObjType.Storage)
            _funcs.Add(this.gameObject.AddComponent<Storage>());
        else if (type == MapObjType.Achievements)
            _funcs.Add(this.gameObject.AddComponent<Achievs>());
        else if (type == MapObjType.BulletinBoard)
            _funcs.Add(this.gameObject.AddComponent<BulletinBoard>());
        else if(type == MapObjType.Boat)
            _funcs.Add(this.gameObject.AddComponent<BoatDelivery>());
        else if(MapObjType.Chunk == type)
            _funcs.Add(this.gameObject.AddComponent<Farm.ChunkSelect>());
        else if (type == MapObjType.Quest)
			_funcs.Add(this.gameObject.AddComponent<QuestGiverView>());
		else if (type == MapObjType.Contest)
			_funcs.Add(this.gameObject.AddComponent<ContestGiverView>());
		else if (type == MapObjType.ReputationTable)
			_funcs.Add(this.gameObject.AddComponent<RatingBoard>());
        else if (type == MapObjType.AnimalCorral)
        {
            Debug.Log(">> Adding animal corral function");
            _funcs.Add(this.gameObject.AddComponent<AnimalFarm>());
        }
        else if(type == MapObjType.Vendor)
        {
            _funcs.Add(this.gameObject.AddComponent<VendorGiverView>());
        }
        else if(type == MapObjType.ClanBuilding)
        {
            _funcs.Add(this.gameObject.AddComponent<ClanBuildingView>());
        }
        else if(type == MapObjType.CombatBuilding)
        {
            _funcs.Add(this.gameObject.AddComponent<Combat.CombatBuildingView>());
        }
        else if(type == MapObjType.CombatChest)
        {
            _funcs.Add(this.gameObject.AddComponent<Combat.CombatChestView>());
        }
    }

    /// <summary>
    /// Returns the live list, not a copy, so callers see later CreateFuncs changes.
    /// </summary>
    public IList<FarmSelectable> Funcs { get { return this._funcs; } }

    public DbMapObjAvatar Avatar { get { return this._avatar; } }

    /// <summary>
    /// Needs _view and _shadow from Setup. The shadow sprite is the plant sprite name plus
    /// "_shadow"; an empty name clears both, and the collider is rechosen afterwards.
    /// </summary>
    public void SetPlantSprite(string sprite)
    {
        if (string.IsNullOrEmpty(sprite))
        {
            _view.sprite = null;
            _shadow.sprite = null;
        }
        else
        {
            _view.sprite = ResStorage.GetSprite(sprite);
            _shadow.sprite = ResStorage.GetSprite(sprite + "_shadow");
        }
        this.UpdateBox();
    }


    /// <summary>
    /// Asking again for the plant already shown returns it without reloading; an empty name returns
    /// null and leaves the current plant in place.
    /// </summary>
    public Farm.PrefabPlants CreatePrefabPlants(string namePlants)
    {
        if(string.IsNullOrEmpty(namePlants))
            return null;
        if(null != this._prefabPlants)
        {
            if (this._prefabPlants.NamePlants == namePlants) 
                return this._prefabPlants;
        }
        
        GameObject source = Resources.Load("farm/plants/" + namePlants) as GameObject;
        if(null != this._prefabPlants)
        {
            // The old plant is removed before the new one is parented, so at most one plant prefab
            // belongs to this view.
            GameObject.Destroy(this._prefabPlants.gameObject);
        }
        GameObject instance = GameObject.Instantiate(source);
        instance.transform.parent = this.transform;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localScale = Vector3.one;

		_prefabPlants = instance.GetComponent<Farm.PrefabPlants>(); 
        _prefabPlants.Init();
        _prefabPlants.NamePlants = namePlants;
        // The new plant's collider and sort order are applied right away, since UpdateBox prefers
        // it over the view and ground.
        this.UpdateBox();
        this.SetSortingOrder();
        return _prefabPlants;
    }

    /// <summary>
    /// After the field is cleared, UpdateBox falls back to the view or ground collider.
    /// </summary>
    public void DestroyPrefabPlant()
    {
        if (null != this._prefabPlants)
        {
            Destroy(this._prefabPlants.gameObject);
        }
        this._prefabPlants = null;
        this.UpdateBox();
    }

    /// <summary>
    /// Names the object "modelId-avatarId"; Soil builds its effect key from this name.
    /// </summary>
    public void UpdateId()
    {
        this.name = _avatar.Model.Id + "-" + _avatar.Id;
    }


    /// <summary>
    /// Without a skeleton every clip counts as missing.
    /// </summary>
    private bool HaveAnim(string clip)
    {
        if (_spine != null)
        {
            return null != _spine.state.Data.SkeletonData.FindAnimation(clip);
        }
        return false;
    }

    /// <summary>
    /// Only prefab objects react, and not while being built. The tap effect plays, the tap clip
    /// runs once, then "work" loops if one of this avatar's crafts is still running, else "idle" if
    /// the skeleton has it.
    /// </summary>
    public void OnPush()
    {
        if (null != _prefab)
        {
            if (Avatar.Timer > 0) return;

            this.PlayFx("tap", true);

            if (!HaveAnim("tap")) return;

            var isWorkCraft = DataStorage.User.Crafts.FirstOrDefault(x => x.Avatar == _avatar.Id && x.Timer > Helper.TimeStamp) != null;

            _spine.skeleton.SetToSetupPose();
            _spine.state.SetAnimation(0, "tap", false);
            if(isWorkCraft && HaveAnim("work"))
            {
                _spine.state.AddAnimation(0, "work", true, 0);
            }
            else if (HaveAnim("idle"))
            {
                _spine.state.AddAnimation(0, "idle", true, 0);
            }
        }
    }

    public void HighLight(bool isSelected)
    {
        if(_outline != null)
        {
            _outline.Selected(isSelected);
        }
    }

    /// <summary>
    /// The pose is reset and track 0 cleared before the check, so an unknown clip leaves the
    /// skeleton still.
    /// </summary>
    public void PlayAnim(string anim, bool loop)
    {
        if(this._spine == null)
        {
            return;
        }
        if (null != _prefab)
        {
            _spine.skeleton.SetToSetupPose();
            _spine.state.ClearTrack(0);
            if (HaveAnim(anim))
            {
                _spine.state.SetAnimation(0, anim, loop);
            }
        }
    }

    /// <summary>
    /// Every group except "work" is switched off before being set, so playing it restarts it;
    /// "work" is set directly.
    /// </summary>
    public void PlayFx(string group, bool play)
    {
        if (null != this._buildingFxController)
        {
            if(group != "work") 
                this._buildingFxController.SetStateFx(group, false);
            this._buildingFxController.SetStateFx(group, play);
        }
    }

    public Collider Collider
    {
        get { return this._box; }
    }

    /// <summary>
    /// Shows the building-site model named in the model's relationships. The prefab is named
    /// "spine" or "sprite" by whether it has a skeleton, and the current sort order goes straight
    /// to the skeleton because SetSortingOrder is not called on this path.
    /// </summary>
    public void UnderConstruction()
    {
        DbMapObj model = DataStorage.MapObjs[_avatar.Model.Interrelationships.BuildingSite];
        if(model == null)
        {
            UnityEngine.Debug.LogError("Not Found := " + _avatar.Model.Interrelationships.BuildingSite);
            return;
        }

        Debug.Log("load := " + model.Graphics.Model);

        _prefab = ResStorage.GetPrefab("farm/buildings/" + model.Graphics.Model);
        if (null != _prefab)
        {
            _prefab = Helper.Clone(_prefab, _self);
            _prefab.transform.localPosition = Vector3.zero;
            _spine = _prefab.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
            if (null != _spine)
            {
                _spine.GetComponent<MeshRenderer>().sortingLayerName = "Building";
                _spine.GetComponent<MeshRenderer>().sortingOrder = _sortingOrder;
                _prefab.name = "spine";
            }
            else
            {
                _prefab.name = "sprite";
            }
        }

        Debug.Log("time to underconstruction := " + _avatar.Timer + 
            " spine := " + _prefab +
            " sorting order := " + _sortingOrder);

        this.UpdateId();
        this.UpdateBox();
        // With the timer still running, CreateFuncs adds the UnderConstruction behaviour that
        // later finishes the building.
        this.CreateFuncs();

        // Tap is queued as a looping clip, so the site keeps playing it until the view is rebuilt.
        if(_spine != null)
            _spine.state.AddAnimation(0, "tap", true, 0);
    }

}
