/*
 * Bridges the PvP stone field and the network combat service during a match. Setup stores the
 * start-of-combat model, sets the role and loads the level JSON. SetStoneField then builds and
 * sends the initial field only for the local user. Each Action method turns one stone event into a
 * network model keyed by the cell's PositionIndex and sends it. Each Resp method ignores calls
 * made before a field is attached or with a null message, and otherwise replays the received event
 * on the field. Setup must run before SetStoneField.
 */
using System.Collections.Generic;
using CmdNet;
using Combat;
using UnityEngine;
using UnityEngine.Events;
using utils;

namespace theGame
{
  public class CombatComponent : TheGameComponent
  {
    /// <summary>
    /// Loaded in Setup from "db/levels/" plus NameLevel. SetStoneField and ActionInitStoneFieldResp
    /// both hand it to the field, so it must be set before either runs.
    /// </summary>
    public JSONNode LevelData { get; set; }
    private UNetPlayerDataModel _enemyPlayerData;
    private pStartCombatModel _combatModel;

    private StoneFieldPvP _stoneField;
    private CombatService _combatService;
    /// <summary>
    /// Stays None until Setup casts the server's UserRole into it. Only LocalUser makes
    /// SetStoneField build and send the field.
    /// </summary>
    public UNetRole CombatGameRole = UNetRole.None;

    private List<UnetStoneModel> _positions = new List<UnetStoneModel>();

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public override void Init()
    {
      base.Init();
      // The service is read once from the shared static connection, so TcpNetComponent must have
      // connected before this Init. Otherwise _combatService stays null and every Send call below
      // fails.
      if (TcpNetComponent.GameConnection != null)
      {
        _combatService = TcpNetComponent.GameConnection.CombatService;
      }
    }

    public void DeInit()
    {
    }

    public void Setup(pStartCombatModel combatModel)
    {
      _combatModel = combatModel;
      CombatGameRole = (UNetRole) combatModel.UserRole;
      Debug.LogWarning("game role := " + CombatGameRole);
      LevelData = ResStorage.GetJson("db/levels/" + _combatModel.NameLevel);
    }

    public void SetStoneField(StoneFieldPvP stoneField)
    {
      _stoneField = stoneField;
      Debug.LogWarning("game role := " + CombatGameRole);
      // For any other role, only the reference is kept here, and the field is filled later from
      // received stones in ActionInitStoneFieldResp.
      if (CombatGameRole == UNetRole.LocalUser)
      {
        _stoneField.Setup(LevelData);
        _stoneField.SetValidDragItem(null, null);
        // This runs after Setup and SetValidDragItem, so the model sent is the freshly built
        // field.
        _combatService.SendInitStoneField(_stoneField.GetFieldModel());
      }
    }


    public void ActionSwap(StoneCellPvP stone1, StoneCellPvP stone2)
    {
      var unetSwapStonesModel = new UnetSwapStonesModel();
      // Both ends are identified by grid index, not by cell object, so the receiver can locate the
      // cells in its own field.
      unetSwapStonesModel.PositionIndex = stone1.GetModel().PositionIndex;
      unetSwapStonesModel.To = stone2.GetModel().PositionIndex;
      _combatService.SendSwapStoneField(unetSwapStonesModel);
    }

    public void ActionCollect(StoneCellPvP stone, int newL1, bool bigCombo)
    {
      var model = new UnetCollectStoneModel();
      model.PositionIndex = stone.GetModel().PositionIndex;
      model.NewL1 = newL1;
      model.BigCombo = bigCombo;
      _combatService.SendCollect(model);
    }

    public void ActionDropTo(StoneCellPvP stone, StoneCellPvP to, float delay, float duration, bool river)
    {
      var model = new UnetDropToStoneModel();
      model.PositionIndex = stone.GetModel().PositionIndex;
      model.To = to.GetModel().PositionIndex;
      model.Delay = delay;
      model.Duration = duration;
      model.River = river;
      _combatService.SendDropTo(model);
    }

    public void ActionSpawn(StoneCellPvP stone, Vector3 offset, int l1)
    {
      var model = new UnetSpawnStoneModel();
      model.PositionIndex = stone.GetModel().PositionIndex;
      // Only the vertical component of the offset is sent; x and z are dropped.
      model.Offset = offset.y;
      model.L1 = l1;
      _combatService.SendSpawn(model);
    }

    public void ActionSwitchMove(int next)
    {
      var model = new UnetSwitchMoveModel();
      model.Next = next;
      _combatService.SendSwitchMove(model);
    }

    public void ActionDestroy(StoneCellPvP stone, bool cleanup, float delay)
    {
      var model = new UnetDestroyStoneModel();
      model.PositionIndex = stone.GetModel().PositionIndex;
      model.Cleanup = cleanup;
      model.Delay = delay;
      _combatService.SendDestroy(model);
    }

    private void ActionSwapSwap(StoneCellPvP stone1, StoneCellPvP stone2)
    {
      var unetStonesModel = new UnetStonesModel();
      unetStonesModel.Stones.Add(stone1.GetModel());
      unetStonesModel.Stones.Add(stone2.GetModel());
    }

    /// <summary>
    /// Clears first, so the list holds exactly one model per cell of the current pool and never
    /// keeps models from an earlier call.
    /// </summary>
    private void InitPosition()
    {
      _positions.Clear();
      var pool = _stoneField.GetPool();
      foreach (var stoneCell in pool)
      {
        _positions.Add(stoneCell.GetModel());
      }
    }

    private void ActionUpdateField()
    {
    }

    public pStartCombatModel GetCombatModel()
    {
      return _combatModel;
    }

    /// <summary>
    /// Repeats the local setup from SetStoneField. It then overwrites the field with the received
    /// stones instead of sending its own.
    /// </summary>
    private void ActionInitStoneFieldResp(UnetStonesModel stonesModel)
    {
      if (_stoneField == null)
      {
        return;
      }

      _stoneField.Setup(LevelData);
      _stoneField.SetValidDragItem(null, null);
      _stoneField.SetField(stonesModel);
    }

    private void ActionSwapSwapStoneResp(pStonesModel stones)
    {
      if (_stoneField == null || stones == null || stones.Stones.Count < 2)
      {
        return;
      }
    }

    private void ActionSwapStoneResp(pSwapStonesModel stone)
    {
      if (_stoneField == null || stone == null)
      {
        return;
      }

      // PositionIndex selects the cell that replays the action, and the whole message is passed
      // with it.
      _stoneField.ApplySyncAction(stone.PositionIndex, stone);
    }

    private void ActionCollectResp(pCollectStoneModel stone)
    {
      if (_stoneField == null || stone == null)
      {
        return;
      }

      _stoneField.ApplySyncAction(stone.PositionIndex, stone);
    }

    private void ActionDropToResp(pDropToStoneModel stone)
    {
      if (_stoneField == null || stone == null)
      {
        return;
      }

      _stoneField.ApplySyncAction(stone.PositionIndex, stone);
    }

    private void ActionSpawnResp(pSpawnStoneModel stone)
    {
      if (_stoneField == null || stone == null)
      {
        return;
      }

      _stoneField.ApplySyncAction(stone.PositionIndex, stone);
    }

    private void ActionSwitchMoveResp(pSwitchMoveModel stone)
    {
      if (_stoneField == null || stone == null)
      {
        return;
      }

      // A move switch has no cell index, so only Next is applied.
      _stoneField.ApplySwitchMove(stone.Next);
    }

    private void ActionDestroyResp(pDestroyStoneModel stone)
    {
      if (_stoneField == null || stone == null)
      {
        return;
      }

      _stoneField.ApplySyncAction(stone.PositionIndex, stone);
    }

    private void ActionDropDownStoneResp(UnetStonesModel stones)
    {
      if (_stoneField == null)
      {
        return;
      }

      // Replaces the stones in bulk rather than replaying a single cell action.
      _stoneField.SetStones(stones);
    }
  }
}
