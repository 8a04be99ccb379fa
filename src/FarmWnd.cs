/*
 * Drives the farm screen's HUD and context menus. OnStart finds the child widgets and node
 * components, OnBtnClick routes button presses, and clicks on map objects, soil or animals each
 * open one node: craft, seed, gather, speed-up, garbage or animal. Moving and buying objects share
 * FarmContext.MoveObj with the grid: SetDownTime picks the object, FixedUpdate keeps the move node
 * and busy map shown while it is set, and CancelObjectMove, BuyNewThing or OnActionSellItem end
 * the move. In gather mode a seed or harvest icon follows the pointer, and Update refreshes
 * diamonds, level and hearts every frame.
 */
using System;
using System.Collections.Generic;
using Gui;
using SFX;
using theGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Quests;

internal class FarmWnd : GuiScreen
{
	public BtnComponent ExpStarButton;
	private TouchCatcher _touch;
	private Text _level;
	private Text _realVal;
	private RectTransform _fastSeed;
	private RectTransform _fastGather;
	/// <summary>
	/// Set through CameraDragging. It makes the next touch_catcher click be swallowed instead of
	/// closing the open nodes, and that click resets it.
	/// </summary>
	private bool _skipToucher;
	private MoveNode _move;
	private CraftNode _craft;
	private SoilNode _soil;
	private GarbageNode _garbage;
	private SpeedUpSeedNode _speedUp;
	private GatherNode _gather;
	private AnimalFarmNode _animalfarm;
	private FeedAnimalNode _animalfeed;
	private GatherAnimalNode _animalgather;
	private Text _heartsCount;
	private Text _heartsTimer;
	private Image _heartsTimerFon;
	private GuiScene _guiScene;
	private IncComponents _incComponents;
	private QuestSystemManager _questSystemManager;
	private GoldItem _goldBarComponent;
	private PriceItem _priceItem;
	/// <summary>
	/// Position recorded by SetDownTime when a press begins; CancelObjectMove uses it to put an
	/// existing object back.
	/// </summary>
	private Location _prevObjPos;
	private static Dictionary<string, int> vr;

	public FarmWnd()
	{
	}

	private void OnEnable()
	{
		// Subscribes to static Animal events. The matching Remove in OnDisable works with a new
		// delegate instance because delegates compare equal by target and method.
		Animal.onClick = (UnityAction<Animal>)Delegate.Combine(Animal.onClick, new UnityAction<Animal>(OnAnimalClicked));
		Animal.onStateChange = (UnityAction<Animal>)Delegate.Combine(Animal.onStateChange, new UnityAction<Animal>(OnAnimalStateChanged));
	}

	private void OnDisable()
	{
		Animal.onClick = (UnityAction<Animal>)Delegate.Remove(Animal.onClick, new UnityAction<Animal>(OnAnimalClicked));
		Animal.onStateChange = (UnityAction<Animal>)Delegate.Remove(Animal.onStateChange, new UnityAction<Animal>(OnAnimalStateChanged));
	}

	protected override void OnStart()
	{
		base.OnStart();
		// Without this component the screen stops here and leaves _garbage and the other nodes
		// null. OnShow, Update and FixedUpdate test _garbage for null to skip their work in that
		// case.
		if (TheGame.GetComponent<ManagerGameElementsForEffect>() == null)
		{
			return;
		}
		// The GuiScene and IncComponents added to TheGame here are destroyed again in OnDestroy.
		_guiScene = (GuiScene) TheGame.AddComponent(typeof(GuiScene));
		_incComponents = (IncComponents) TheGame.AddComponent(typeof(IncComponents));
		_questSystemManager = TheGame.GetComponent<QuestSystemManager>();
		_touch = GetChild<TouchCatcher>("touch_catcher");
		_realVal = GetChild<Text>("txt_crystal_val");
		_level = GetChild<Text>("txt_lv");
		_fastSeed = (RectTransform)GetChild<Image>("fast_seed").transform;
		_fastGather = (RectTransform)GetChild<Image>("fast_gather").transform;
		_move = GetNode("move").AddComponent<MoveNode>();
		_craft = GetNode("craft").GetComponent<CraftNode>();
		_priceItem = GetChild<PriceItem>("item_price");
		_priceItem.OnActionSellItem = OnActionSellItem;
		_animalfarm = GetNode("buy").AddComponent<AnimalFarmNode>();
		_animalfeed = GetNode("feed_animal").AddComponent<FeedAnimalNode>();
		_animalgather = GetNode("gather_animal").AddComponent<GatherAnimalNode>();
		_soil = GetNode("seed").GetComponent<SoilNode>();
		_garbage = GetNode("clear").AddComponent<GarbageNode>();
		_speedUp = GetNode("speedup").AddComponent<SpeedUpSeedNode>();
		_gather = GetNode("gather").GetComponent<GatherNode>();
		// Both registries are cleared before this screen registers its exp bar and its crystal and
		// xp icons.
		TheGame.GetComponent<ManagerGameElementsForEffect>().Clear();
		TheGame.GetComponent<GuiScene>().Clear();
		ExpItem item = GetChild<ExpItem>("exp");
		TheGame.GetComponent<GuiScene>().AddGuiComponent("exp_bar", item);
		_goldBarComponent = GetChild<GoldItem>("btn");
		_gather.OnStartGather = (UnityAction)Delegate.Combine(_gather.OnStartGather, new UnityAction(OnStartGather));
		_soil.OnStartSeed = (UnityAction<DbResParam>)Delegate.Combine(_soil.OnStartSeed, new UnityAction<DbResParam>(OnStartSeed));
		BtnComponent child_action = GetChild<BtnComponent>("btn_shop");
		child_action.OnClickAction = delegate
		{
			// When ScreenManager.ValidTouch is set, only the touches it lists may act, so the shop
			// opens only if that list includes btn_shop.
			if (ScreenManager.ValidTouch != null)
			{
				if (ScreenManager.ValidTouch.IndexOf("btn_shop") != -1)
				{
					HideNodes();
					ScreenManager.CurManager.SwitchScreen("shop");
				}
			}
			else
			{
				HideNodes();
				ScreenManager.CurManager.SwitchScreen("shop");
			}
		};
		BtnComponent btnPvP = GetChild<BtnComponent>("btn_pvp");
		btnPvP.OnClickAction = delegate
		{
			if (ScreenManager.ValidTouch != null)
			{
				if(ScreenManager.ValidTouch.IndexOf("btn_pvp") != -1)
				{
					HideNodes();
					ScreenManager.CurManager.SwitchScreen("pvp_chest");
				}
			}
			else
			{
				HideNodes();
				CameraZoom.Instance.MoveCamera(new Vector3(36.50633f, 24.71f, -20.3157f), CameraZoom.Instance.Zoom, 1f);
				ScreenManager.CurManager.SwitchScreen("pvp_chest");
			}
		};
		string obj = "crystal";
		Image item2 = GetChild<Image>("icon_crystal");
		TheGame.GetComponent<ManagerGameElementsForEffect>().Add(obj, new GameElementInformation
		{
			ImagePtr = item2
		});
		obj = "xp";
		item2 = GetChild<Image>("pic_star");
		TheGame.GetComponent<ManagerGameElementsForEffect>().Add(obj, new GameElementInformation
		{
			ImagePtr = item2
		});
		_heartsCount = GetChild<Text>("txt_try_val");
		_heartsTimer = GetChild<Text>("txt_try_time");
		_heartsTimerFon = GetChild<Image>("try_timer_fon");
		// The avatar screen opens only while no touch restriction is active.
		ExpStarButton.OnClickAction = delegate
		{
			if (ScreenManager.ValidTouch == null)
			{
				Manager.SwitchScreen("avatar");
			}
		};
	}

	private void OnDestroy()
	{
		Debug.Log("Destroy FarmWnd!");
		if (_guiScene != null)
		{
			UnityEngine.Object.DestroyImmediate(_guiScene);
		}
		if (_incComponents != null)
		{
			UnityEngine.Object.DestroyImmediate(_incComponents);
		}
		if (_questSystemManager != null)
		{
			_questSystemManager.ClearSubscribes();
		}
	}

	public override void OnShow()
	{
		base.OnShow();
		if (_garbage == null)
		{
			return;
		}
		// Visible nodes are set up again with their current view, so their contents match data
		// that may have changed while another screen was shown.
		if (_garbage.Visible)
		{
			_garbage.Setup(_garbage.View);
		}
		if (_craft.Visible)
		{
			_craft.Setup(_craft.View);
		}
		if (_animalfarm.Visible)
		{
			_animalfarm.Setup(_animalfarm.View);
		}
		_fastGather.gameObject.SetActive(false);
		_fastSeed.gameObject.SetActive(false);
	}

	public void ShowSpeedUp(FarmSelectable farmSelectable, bool visible = true)
	{
		_speedUp.Visible = visible;
		_speedUp.Setup(farmSelectable);
	}

	public bool CameraDragging
	{
		set
		{
			_skipToucher = value;
		}
	}

	public void CancelObjectMove()
	{
		if (FarmContext.MoveObj != null)
		{
			Debug.Log(">>> Cancel Move");
			// Ids starting with '_' are the objects BuyNewThing still has to charge for and
			// rename, so cancelling removes them from the grid. Any other object is moved back to
			// where SetDownTime found it.
			if (FarmContext.MoveObj.Id [0] == '_')
			{
				FarmContext.Grid.RemoveMapObj(FarmContext.MoveObj);
			}
			else
			{
				FarmContext.Grid.MoveMapObj(FarmContext.MoveObj, _prevObjPos);
			}
			FarmContext.MoveObj = null;
		}
		_move.Visible = false;
		FarmContext.Grid.HideBusyMap();
	}

	protected override void OnBtnClick(string btn, ClickAction action)
	{
		if (btn == "touch_catcher")
		{
			// A click that ends a camera drag closes nothing and only clears the drag flag. The
			// same holds for a click made while the move node is up and not waiting.
			if (_skipToucher || (_move.Visible && !_move.Wait))
			{
				_skipToucher = false;
			}
			else
			{
				HideNodes();
			}
		}
		else if (btn.StartsWith("btn_seed"))
		{
			int idx = Helper.Parse(btn, -1);
			DbResParam plant = GetNode("seed").GetComponent<SoilNode>().GetPlant(idx);
			// The plant is sown only if the user's level reaches its required level; the nodes
			// close either way.
			if (plant.Required.NeedLevel <= DataStorage.User.Level)
			{
				_soil.View.DoSeed(plant);
			}
			HideNodes();
		}
		else if (btn == "btn_gather")
		{
			_gather.View.DoSeed(null);
			HideNodes();
			NextGathering();
		}
		else if (btn == "btn_move_cancel")
		{
			CancelObjectMove();
		}
		else if (btn == "btn_move_ok")
		{
			BuyNewThing();
			Debug.Log("sell");
		}
		else if (btn == "btn_clear")
		{
			ClearGarbage();
		}
		else if (btn == "btn_gold")
		{
			Manager.SwitchScreen("bank gold");
		}
		else if (btn == "btn_jem")
		{
			Manager.SwitchScreen("bank real");
		}
		else if (btn == "btn_try" && DataStorage.User.Hearts < DataStorage.Constants.Hearts.MaxCount)
		{
			Manager.SwitchScreen("buy_heart");
		}
		else if (btn == "btn_pve")
		{
			GameContext.Mode = GameMode.PvE;
			GameContext.Level = "pve_basic";
			// Exchange state is reset before the m3_editor scene loads with the basic PvE level.
			ExchangeManager.Clean();
			ExchangeManagerView.Clean();
			LoadingManager.LoadScene("m3_editor");
		}
		else
		{
			base.OnBtnClick(btn, action);
		}
	}

	private void ClearGarbage()
	{
		SoundManager.PlaySoundClip(string.Empty, "popup_tear");
		DbRes clearingPrice = _garbage.View.Model.Garbage.ClearingPrice;
		// If ShowForPrice returns false, the clearing happens at once. Otherwise BuyClearGarbage
		// is handed to it as the action to run later.
		if (!NotEnoughWnd.ShowForPrice(clearingPrice, BuyClearGarbage, null))
		{
			BuyClearGarbage();
		}
	}

	private void BuyClearGarbage()
	{
		// Payment, removal from the user's things, the achievement and the save all happen before
		// the visual effect, so the outcome does not depend on the animation.
		_garbage.DeleteGarbage();
		DbRes clearingPrice = _garbage.View.Model.Garbage.ClearingPrice;
		DataStorage.User.PayRes(clearingPrice);
		DataStorage.User.Things.Remove(_garbage.View.Avatar);
		DataStorage.User.IncAchiev(AchievType.ClearGarbage, null);
		DataStorage.User.SaveGame(true);
		HideNodes();
		GameObject original = null;
		// The sprite child is detached before the garbage leaves the grid so it can stay in the
		// scene while it fades.
		GameObject gameObject = _garbage.View.transform.Find("view").gameObject;
		gameObject.transform.parent = null;
		FarmContext.Grid.RemoveMapObj(_garbage.View.Avatar);
		Color color = gameObject.GetComponent<SpriteRenderer>().material.color;
		color.a = 0f;
		// The clearing tool's id picks the effect. With axe, shovel or pickaxe the sprite fades to
		// transparent over 2.5 seconds and is destroyed after 4.01 seconds; with any other id it
		// is destroyed at once.
		if (clearingPrice.Id.Equals("axe"))
		{
			original = (Resources.Load("runtime_fx/rubka_dereva_fx") as GameObject);
			iTween.ColorTo(gameObject, color, 2.5f);
		}
		else if (clearingPrice.Id.Equals("shovel"))
		{
			original = (Resources.Load("runtime_fx/lopata_fx") as GameObject);
			iTween.ColorTo(gameObject, color, 2.5f);
		}
		else if (clearingPrice.Id.Equals("pickaxe"))
		{
			original = (Resources.Load("runtime_fx/kamenolom_fx") as GameObject);
			iTween.ColorTo(gameObject, color, 2.5f);
		}
		if (original != null)
		{
			GameObject obj = UnityEngine.Object.Instantiate(original, gameObject.transform, false);
			UnityEngine.Object.Destroy(gameObject, 4.01f);
		}
		else
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	private void InstantRemoveGarbage()
	{
	}

	private void BuyNewThing()
	{
		Debug.Log("buy item := " + FarmContext.MoveObj.Id);
		// Nothing happens while the grid reports a busy cell under the object, so the object
		// cannot be placed there.
		if (FarmContext.Grid.HaveBusy)
		{
			return;
		}
		bool isGold = false;
		bool isReal = false;
		bool flag = false;
		if (FarmContext.MoveObj.Id [0] == '_')
		{
			// The store sets the price from how many objects of this model the user already has,
			// so each further copy can cost a different amount.
			DbRes priceFor = FarmContext.MoveObj.Model.Store.GetPriceFor(DataStorage.User.CountMapObjects(FarmContext.MoveObj.Model));
			DbRes res = DataStorage.User.GetRes(priceFor.Id);
			isGold = res.IsGold;
			isReal = res.IsReal;
			if (priceFor.Val > res.Val)
			{
				// If the user holds too little of the price resource, the not-enough window gets
				// this method as its retry action and the move stays open.
				NotEnoughWnd.ShowForPrice(priceFor, BuyNewThing, null);
				return;
			}
			flag = true;
			DataStorage.User.PayRes(priceFor);
			string id = FarmContext.MoveObj.Id;
			// The object gets a fresh 's' id and its construction timer, is renamed in the grid,
			// and has its view rebuilt before it joins the user's things.
			FarmContext.MoveObj.Id = ("s" + DataStorage.User.GetNextUid());
			FarmContext.MoveObj.SetTimerUnderConstruction();
			FarmContext.MoveObj.ValidationTimer();
			FarmContext.Grid.ChangeThingId(id, FarmContext.MoveObj.Id);
			MapObjView view = FarmContext.Grid.GetView(FarmContext.MoveObj);
			view.UpdateId();
			view.Clear();
			TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelStartCreateBuilding.Get(FarmContext.MoveObj.Model.Id, FarmContext.MoveObj.Id));
			view.Setup(FarmContext.MoveObj, null);
			DataStorage.User.Things.Add(FarmContext.MoveObj);
			// A timer of zero or less means construction is already complete, so the
			// finished-building event is sent right away.
			if (FarmContext.MoveObj.Timer <= 0L)
			{
				TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelCreateBuilding.Get(FarmContext.MoveObj.Model.Id, FarmContext.MoveObj.Id));
			}
		}
		DataStorage.User.SaveGame(true);
		Helper.Log(FarmContext.MoveObj.Id + "[" + FarmContext.MoveObj.Pos.X + "," + FarmContext.MoveObj.Pos.Y + "]");
		// The model is kept because MoveObj is cleared next, and the sound and shop bookkeeping
		// still need it.
		DbMapObj model = FarmContext.MoveObj.Model;
		FarmContext.MoveObj = null;
		_move.Visible = false;
		DbMapObjecMoveSoundLogic(model, isGold, isReal);
		FarmContext.Grid.HideBusyMap();
		// flag is set only when this call paid for a purchase. In that case soil and decorations
		// are also reported to ShopWnd.BuyThing.
		if (flag)
		{
			if (model.Id == "soil" || model.Type == MapObjType.Decoration)
			{
				ShopWnd.BuyThing(model);
			}
		}
	}

	private void PlayDecorSound(bool isPremium)
	{
		if (isPremium)
		{
			SoundManager.PlaySoundClip(string.Empty, "decor_prem_add");
		}
		else
		{
			SoundManager.PlaySoundClip(string.Empty, "decor_add");
		}
	}

	private void DbMapObjecMoveSoundLogic(DbMapObj model, bool isGold, bool IsReal)
	{
		// Checks run on the lowercased id, so 'Soil' and 'soil' match alike.
		string text = model.Id.ToLower();
		bool flag = text.Contains("soil");
		if (flag)
		{
			SoundManager.PlaySoundClip(string.Empty, "bed_add");
		}
		if (model.Type == MapObjType.Decoration)
		{
			bool flag2 = text.Contains("wood");
			bool flag3 = text.Contains("gold");
			bool flag4 = text.Contains("silver");
			bool flag5 = text.Contains("amethyst");
			bool flag6 = text.Contains("stone");
			bool flag7 = text.Contains("flower");
			bool flag8 = text.Contains("bush");
			// The order matters. An id such as 'goldbush' hits the bush test first and uses
			// IsReal. Only ids containing gold, silver or amethyst, and none of bush, wood or
			// flower, always get the premium sound.
			if (flag8)
			{
				PlayDecorSound(IsReal);
			}
			else if (flag2)
			{
				PlayDecorSound(IsReal);
			}
			else if (flag7)
			{
				PlayDecorSound(IsReal);
			}
			else if (flag3 || flag4 || flag5)
			{
				SoundManager.PlaySoundClip(string.Empty, "decor_prem_add");
			}
			else
			{
				PlayDecorSound(IsReal);
			}
		}
	}

	public bool IsTouch
	{
		get
		{
			// Gather mode counts as a touch even when the catcher is not pressed.
			return _touch.IsDown() || IsGatherMode;
		}
	}

	public bool IsDragingTouch
	{
		get
		{
			return _touch.IsDragingOtheButton;
		}
		set
		{
			_touch.IsDragingOtheButton = value;
		}
	}

	private bool IsLocked
	{
		get
		{
			// While any of these six nodes is open, OnClickMapObject ignores clicks. SetDownTime
			// also starts no move then, unless the open node is the move node.
			return _craft.Visible || _move.Visible || _garbage.Visible || _soil.Visible || _speedUp.Visible || _animalfarm.Visible;
		}
	}

	private void FixedUpdate()
	{
		if (_garbage == null)
		{
			return;
		}
		// While an object is being moved, the move node is reopened with a value of 1.5 if
		// something hid it, and the busy map is shown on every step.
		if (FarmContext.MoveObj != null)
		{
			if (!_move.Visible)
			{
				_move.Visible = true;
				_move.Setup(1.5f);
			}
			FarmContext.Grid.ShowBusyMap();
		}
		// In gather mode one icon follows the pointer: the harvest icon when no seed is chosen,
		// and the seed icon otherwise.
		_fastGather.gameObject.SetActive(IsGatherMode && CurSeed == null);
		_fastSeed.gameObject.SetActive(IsGatherMode && CurSeed != null);
		if (IsGatherMode)
		{
			Vector2 v;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponent<RectTransform>(), Input.mousePosition, Camera.main, out v);
			_fastGather.localPosition = v;
			_fastSeed.localPosition = v;
		}
	}

	private void Update()
	{
		if (_garbage == null)
		{
			return;
		}
		DbRes res = DataStorage.User.GetRes("diamond");
		_realVal.text = res.Val.ToString();
		_level.text = DataStorage.User.Level.ToString();
		// The timer background shows until HeartsTimer has passed, and the text updates only while
		// time remains. For example, HeartsTimer 1000 and TimeStamp 940 pass 60 seconds to the
		// formatter.
		_heartsTimerFon.gameObject.SetActive(DataStorage.User.HeartsTimer >= Helper.TimeStamp);
		if (DataStorage.User.HeartsTimer > Helper.TimeStamp)
		{
			_heartsTimer.text = Helper.GetReadableDeltaTime((int)(DataStorage.User.HeartsTimer - Helper.TimeStamp), 2);
		}
		_heartsCount.text = DataStorage.User.Hearts.ToString();
	}

	public void SetDownTime(float val, MapObjView obj)
	{
		// A positive press value shows the move node with that value and records the position, and
		// above 1 the object becomes FarmContext.MoveObj. For example, 0.6 only shows progress
		// while 1.2 starts the move. A zero or negative value, or a locked screen, hides the node.
		if (val > 0f)
		{
			if (_move.Visible || !IsLocked)
			{
				_move.Visible = true;
				_move.Setup(val);
				_prevObjPos = obj.Avatar.Pos;
				if (val > 1f)
				{
					FarmContext.MoveObj = obj.Avatar;
					Helper.Log(FarmContext.MoveObj.Id + "[" + FarmContext.MoveObj.Pos.X + "," + FarmContext.MoveObj.Pos.Y + "]");
				}
				return;
			}
		}
		_move.Visible = false;
	}

	public void OnClickThing(MapObjView thing)
	{
		// Each function of the object is passed on in order. Once one of them opens a node,
		// IsLocked makes the rest return early.
		for (int i = 0; i < thing.Funcs.Count; i++)
		{
			OnClickMapObject(thing.Funcs [i]);
		}
	}

	public void OnClickMapObject(FarmSelectable obj)
	{
		if (IsLocked)
		{
			return;
		}
		HideNodes();
		if (obj != null)
		{
			obj.OnClick();
			Debug.Log("obj.name := " + obj.name);
		}
		// The type tests are independent, so an object that matches more than one gets every
		// matching reaction. A null obj matches none.
		Garbage garbage = obj as Garbage;
		Craft craft = obj as Craft;
		Storage storage = obj as Storage;
		Achievs achievs = obj as Achievs;
		UnderConstruction seedTimer = obj as UnderConstruction;
		AnimalFarm animalFarm = obj as AnimalFarm;
		AnimalView animal = obj as AnimalView;
		if (animal != null)
		{
			OnAnimalClicked(animal.GetComponent<Animal>());
		}
		if (garbage != null)
		{
			ClickCraftSound(obj.Avatar.Model.Id, obj);
		}
		if (animalFarm != null)
		{
			// The purchase node opens only when the farm allows buying, but the click sound plays
			// either way.
			if (animalFarm.CanPurchase())
			{
				_animalfarm.Visible = true;
				_animalfarm.Setup(animalFarm);
			}
			ClickCraftSound(obj.Avatar.Model.Id, obj);
		}
		if (craft != null)
		{
			_craft.Visible = true;
			Debug.Log("show craft");
			_craft.Setup(craft);
			_craft.View.PlayCraftSoundClick();
			((FarmContext)Manager).MoveCameraToCenterScreen(_craft.View.Position);
		}
		if (storage != null)
		{
			Manager.SwitchScreen("storage");
		}
		if (achievs != null)
		{
			Manager.SwitchScreen("achiv");
		}
		if (seedTimer != null)
		{
			Debug.Log("show speedup");
			ShowSpeedUp(seedTimer, true);
		}
	}

	public void ClickSoil(Soil soil)
	{
		ClickCraftSound(soil.Avatar.Model.Id, soil);
		SelectSoil(soil);
	}

	public void ClickCraftSound(string Id, FarmSelectable obj)
	{
		Transform trasnf = obj.transform;
		// Ids not listed here play no sound.
		switch (Id)
		{
			case "tree1":
			case "tree2":
			case "tree4":
			case "tree5":
			case "tree6":
			case "tree7":
			case "bush1":
			case "bush2":
			case "bush3":
			case "bush4":
			case "bush5":
			case "bush6":
			case "bush7":
			case "bush8":
			case "bush9":
				SoundExtention.PlaySound(trasnf, string.Empty, "leaves_click");
				break;
			case "stone1":
			case "stone2":
			case "stone3":
			case "stone4":
			case "stone5":
			case "stone6":
			case "stone7":
			case "stone8":
			case "stone9":
				SoundExtention.PlaySound(trasnf, string.Empty, "rock_click");
				break;
			case "deadTree1":
			case "deadTree2":
			case "deadTree3":
				SoundExtention.PlaySound(trasnf, string.Empty, "plank_click");
				break;
			case "ginsengHouse":
				SoundExtention.PlaySound(trasnf, string.Empty, "ginseng_click");
				break;
			case "teaHouse":
				SoundExtention.PlaySound(trasnf, string.Empty, "tea_click");
				break;
			case "feedHouse":
				SoundExtention.PlaySound(trasnf, string.Empty, "feeder_click");
				break;
			case "herbalistHouse":
				SoundExtention.PlaySound(trasnf, string.Empty, "doctor_click");
				break;
			case "honeyHouse":
				SoundExtention.PlaySound(trasnf, string.Empty, "honey_click");
				break;
			case "oilHouse":
				SoundExtention.PlaySound(trasnf, string.Empty, "oil_click");
				break;
			case "soil":
				SoundExtention.PlaySound(trasnf, string.Empty, "bed_click");
				break;
			case "cowshed":
				SoundExtention.PlaySound(trasnf, string.Empty, "cowshed_click");
				break;
			case "hive":
				SoundExtention.PlaySound(trasnf, string.Empty, "hive_click");
				break;
		}
	}

	public void SetViewGarbage(Garbage garbage)
	{
		_garbage.Visible = true;
		_garbage.Setup(garbage);
	}

	private void SelectSoil(Soil soil)
	{
		if (FarmContext.MoveObj != null)
		{
			return;
		}
		UserCraft plant = soil.Plant;
		// An empty soil opens the seed menu, a growing plant opens the speed-up node, and a ripe
		// one (timer zero or less) opens the gather node. Nothing opens while an object is being
		// moved.
		if (plant == null)
		{
			_soil.Visible = true;
			_soil.Setup(soil);
		}
		else if (plant.Timer > 0L)
		{
			ShowSpeedUp(soil, true);
		}
		else
		{
			_gather.Visible = true;
			_gather.Setup(soil);
		}
	}

	public bool IsGatherMode
	{
		get;
		set;
	}

	public DbResParam CurSeed
	{
		get;
		private set;
	}

	private void OnStartGather()
	{
		HideNodes();
		SetModeGathering(true);
		CurSeed = null;
	}

	public void RefreshGold()
	{
		_goldBarComponent.Refresh();
	}

	private void OnStartSeed(DbResParam seed)
	{
		HideNodes();
		SetModeGathering(true);
		// CurSeed decides which pointer icon FixedUpdate shows; OnStartGather sets it to null for
		// harvesting.
		CurSeed = seed;
		if (CurSeed != null)
		{
			_fastSeed.GetComponent<Image>().sprite = ResStorage.GetSprite(CurSeed.Graphics.Icon);
		}
		SoundExtention.PlaySound(base.transform, string.Empty, "plant_put");
	}

	public void SetModeGathering(bool isGather)
	{
		IsGatherMode = isGather;
		// The task queue keeps its own copy of the flag, so mode changes should go through this
		// method and not through the property alone.
		ManagerTaskQueue.Instance._isGatheringMode = isGather;
	}

	private void OnActionSellItem(DbMapObjAvatar item)
	{
		// The view is destroyed and the object removed from the grid. The move state then ends the
		// same way as after a purchase.
		DataStorage.User.SellItem(item);
		MapObjView view = FarmContext.Grid.GetView(item);
		UnityEngine.Object.Destroy(view.gameObject);
		FarmContext.Grid.RemoveMapObj(item);
		FarmContext.MoveObj = null;
		_move.Visible = false;
		FarmContext.Grid.HideBusyMap();
		TheGame.GetComponent<GuiScene>().Refresh();
		DataStorage.User.SaveGame(true);
		TimeSendAnalytic.Send(AnaliticsCategory.farm, CmdNet.AnaliticModelSellBuilding.Get(item.Model.Id, item.Id));
	}

	private void OnAnimalStateChanged(Animal animal)
	{
	}

	private void OnAnimalClicked(Animal animal)
	{
		// Ready animals open the gather node, hungry ones the feed node and working ones the
		// speed-up node. The camera centers on the animal in every state.
		switch (animal.CurrentAnimalState)
		{
			case Animal.AnimalState.Ready:
				_animalgather.Visible = true;
				_animalgather.Setup(animal);
				break;
			case Animal.AnimalState.WaitFood:
				_animalfeed.Visible = true;
				_animalfeed.Setup(animal);
				break;
			case Animal.AnimalState.Working:
				if (_speedUp != null)
				{
					ShowSpeedUp(animal.GetComponent<FarmSelectable>(), true);
				}
				break;
		}
		((FarmContext)Manager).MoveCameraToCenterScreen(animal.Position);
	}

	public void CheckTutorial()
	{
	}

	public void NextGathering()
	{
	}
}
