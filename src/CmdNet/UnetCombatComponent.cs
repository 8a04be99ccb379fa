/*
 * Bridges a PvP match-3 stone field and the network game component. Local actions on the field
 * become small models keyed by stone position index and are sent out, while incoming responses are
 * routed back onto the field. Init must run first so the response callbacks are registered and the
 * Send calls have a target. Setup stores the match data, picks the role, loads the level JSON and
 * the PvP scene, and SetStoneField attaches the field once it exists. The host builds and sends
 * the starting layout; the client builds its field only when that layout arrives, and each
 * response handler ignores messages while no field is attached.
 */
using Combat;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CmdNet
{
    public class UnetCombatComponent : MonoBehaviour
    {
        // unet 游戏组件
        private UNetGameComponent _uNetGameComponent;
        // 敌人数据
        private UNetPlayerDataModel _enemyPlayerData;
        // 自己数据
        private UNetStartGameModel _combatModel;
        /// <summary>
        /// Level JSON loaded in Setup; both the host (in SetStoneField) and the client (in
        /// ActionInitStoneFieldResp) set up the field from it.
        /// </summary>
        private utils.JSONNode _levelData;

        public utils.JSONNode LevelData
        {
            get { return _levelData; }
            set { _levelData = value; }
        }

        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Callbacks are assigned with =, not +=, so a later Init on the same game component
        /// replaces these handlers; every Action and Request method calls _uNetGameComponent
        /// without a null check, so Init with a non-null component must come first.
        /// </summary>
        public void Init(UNetGameComponent gameComponent)
        {
            _uNetGameComponent = gameComponent;
            if (_uNetGameComponent != null)
            {
                _uNetGameComponent.OnActionInitStoneFieldResp = ActionInitStoneFieldResp;
                _uNetGameComponent.OnActionSwapStoneResp = ActionSwapStoneResp;
                _uNetGameComponent.OnActionCollectResp = ActionCollectResp;
                _uNetGameComponent.OnActionDropToResp = ActionDropToResp;
                _uNetGameComponent.OnActionSpawnResp = ActionSpawnResp;
                _uNetGameComponent.OnActionSwitchMove = ActionSwitchMoveResp;
                _uNetGameComponent.OnActionDestroyResp = ActionDestroyResp;
                _uNetGameComponent.OnRequestFieldResp = RequestFieldResp;
                _uNetGameComponent.OnActionChangeColorResp = ActionChangeColorResp;
                _uNetGameComponent.OnActionSwapSwapStoneResp = ActionSwapSwapStoneResp;
                _uNetGameComponent.OnActionDropDownStoneResp = ActionDropDownStoneResp;
            }

        }

        public void DeInit()
        {

        }

        // 设置战斗参数
        public void Setup(UNetStartGameModel combatModel, UNetPlayerDataModel enemyModel, bool isHost = false)
        {
            _combatModel = combatModel;
            _enemyPlayerData = enemyModel;
            // isHost defaults to false, so a caller that omits it becomes Client and waits for the
            // host to send the field.
            CombatGameRole = isHost ? UNetRole.Host : UNetRole.Client;
            UnityEngine.Debug.LogWarning("game role := " + CombatGameRole);
            // The path is the prefix plus NameLevel, so a level named L is read from db/levels/L;
            // _combatModel must be non-null here.
            this._levelData = ResStorage.GetJson("db/levels/"
                                               + _combatModel.NameLevel);
            GameContext.Mode = GameMode.PvP;
            LoadingManager.LoadScene("m3_pvp");
        }

        private StoneFieldPvP _stoneField;
        public UNetRole CombatGameRole = UNetRole.None;
        private List<UnetStoneModel> _positions = new List<UnetStoneModel>();

        /// <summary>
        /// Only the host builds the field from level data and sends its layout; on a client the
        /// field stays unset until ActionInitStoneFieldResp arrives, and the role must already be
        /// set by Setup.
        /// </summary>
        public void SetStoneField(Combat.StoneFieldPvP stoneField)
        {
            _stoneField = stoneField;
            UnityEngine.Debug.LogWarning("game role := " + CombatGameRole);
            if (CombatGameRole == UNetRole.Host)
            {
                _stoneField.Setup(_levelData);
                _stoneField.SetValidDragItem(null, null);
                // 请求服务器下发转台
                _uNetGameComponent.SendInitStoneField(_stoneField.GetFieldModel());
            }
        }


        /// <summary>
        /// Only position indices are sent, not cell objects, so the receiving side resolves them
        /// against its own field and both fields must use the same indexing.
        /// </summary>
        public void ActionSwap(StoneCellPvP stone1, StoneCellPvP stone2)
        {
            UnetSwapStonesModel model = new UnetSwapStonesModel();
            model.PositionIndex = stone1.GetModel().PositionIndex;
            model.To = stone2.GetModel().PositionIndex;
            _uNetGameComponent.SendSwapStoneField(model);
        }

        public void ActionCollect(StoneCellPvP stone, int newL1, bool bigCombo)
        {
            UnetCollectStoneModel model = new UnetCollectStoneModel();
            model.PositionIndex = stone.GetModel().PositionIndex;
            model.NewL1 = newL1;
            model.BigCombo = bigCombo;
            _uNetGameComponent.SendCollect(model);
        }

        public void ActionDropTo(StoneCellPvP stone, StoneCellPvP to, float delay, float duration, bool river)
        {
            UnetDropToStoneModel model = new UnetDropToStoneModel();
            model.PositionIndex = stone.GetModel().PositionIndex;
            model.To = to.GetModel().PositionIndex;
            model.Delay = delay;
            model.Duration = duration;
            model.River = river;
            _uNetGameComponent.SendDropTo(model);
        }

        /// <summary>
        /// Only the y component of the offset is sent; x and z are dropped, so the receiver sees an
        /// offset of (0, y, 0) at most.
        /// </summary>
        public void ActionSpawn(StoneCellPvP stone, Vector3 offset, int l1)
        {
            UnetSpawnStoneModel model = new UnetSpawnStoneModel();
            model.PositionIndex = stone.GetModel().PositionIndex;
            model.Offset = offset.y;
            model.L1 = l1;
            _uNetGameComponent.SendSpawn(model);
        }

        public void ActionSwitchMove(int next)
        {
            UnetSwitchMoveModel model = new UnetSwitchMoveModel();
            model.Next = next;
            _uNetGameComponent.SendSwitchMove(model);
        }

        public void ActionDestroy(StoneCellPvP stone, bool cleanup, float delay)
        {
            UnetDestroyStoneModel model = new UnetDestroyStoneModel();
            model.PositionIndex = stone.GetModel().PositionIndex;
            model.Cleanup = cleanup;
            model.Delay = delay;
            _uNetGameComponent.SendDestroy(model);
        }

        public void RequestField()
        {
            _uNetGameComponent.SendRequestField();
        }

        public void ActionChangeColor(StoneCellPvP stone, int color)
        {
            UnetChangeColorStoneModel model = new UnetChangeColorStoneModel();
            model.PositionIndex = stone.GetModel().PositionIndex;
            model.Color = color;
            _uNetGameComponent.SendChangeColor(model);
        }

        private void ActionSwapSwap(StoneCellPvP stone1, StoneCellPvP stone2)
        {

            UnetStonesModel stones = new UnetStonesModel();
            stones.Stones.Add(stone1.GetModel());
            stones.Stones.Add(stone2.GetModel());
        }

        /// <summary>
        /// Clears first so repeated calls replace the snapshot instead of appending; each pooled
        /// cell contributes its current model, and the field must already be attached.
        /// </summary>
        private void InitPosition()
        {
            _positions.Clear();
            List<StoneCellPvP> pool = _stoneField.GetPool();
            foreach (StoneCellPvP item in pool)
            {
                _positions.Add(item.GetModel());
            }
        }

        private void ActionUpdateField()
        {
        }




        public UNetStartGameModel GetCombatModel()
        {
            return _combatModel;
        }

        /// <summary>
        /// 获取敌人数据
        /// </summary>
        /// <returns></returns>
        public UNetPlayerDataModel GetEnemydataModel()
        {
            return _enemyPlayerData;
        }

        /// <summary>
        /// Runs the same setup the host ran in SetStoneField, then SetField overwrites the stones
        /// with the received ones, so both sides end with the layout that was sent.
        /// </summary>
        private void ActionInitStoneFieldResp(UnetStonesModel stonesModel)
        {
            if (_stoneField == null)
            {
                return;
            }
            _stoneField.Setup(_levelData);
            _stoneField.SetValidDragItem(null, null);
            _stoneField.SetField(stonesModel);
        }

        private void ActionSwapSwapStoneResp(UnetStonesModel stones)
        {
            if (_stoneField == null || stones == null || stones.Stones.Count < 2) { return; }
        }

        private void ActionSwapStoneResp(UnetSwapStonesModel stone)
        {
            if (_stoneField == null || stone == null)
            {
                return;
            }
            // The whole model goes along with its index, so the field receives the action-specific
            // values such as target index, delay or color.
            _stoneField.ApplySyncAction(stone.PositionIndex, stone);
        }

        private void ActionCollectResp(UnetCollectStoneModel stone)
        {
            if (_stoneField == null || stone == null) { return; }
            _stoneField.ApplySyncAction(stone.PositionIndex, stone);
        }

        private void ActionDropToResp(UnetDropToStoneModel stone)
        {
            if (_stoneField == null || stone == null) { return; }
            _stoneField.ApplySyncAction(stone.PositionIndex, stone);
        }

        private void ActionSpawnResp(UnetSpawnStoneModel stone)
        {
            if (_stoneField == null || stone == null) { return; }
            _stoneField.ApplySyncAction(stone.PositionIndex, stone);
        }

        /// <summary>
        /// Unlike the stone actions, this carries no position; the Next value goes straight to
        /// ApplySwitchMove.
        /// </summary>
        private void ActionSwitchMoveResp(UnetSwitchMoveModel stone)
        {
            if (_stoneField == null || stone == null) { return; }
            _stoneField.ApplySwitchMove(stone.Next);
        }

        private void ActionDestroyResp(UnetDestroyStoneModel stone)
        {
            if (_stoneField == null || stone == null) { return; }
            _stoneField.ApplySyncAction(stone.PositionIndex, stone);
        }

        /// <summary>
        /// Only the field is checked here; the stones model is passed to SetStones as received,
        /// including null.
        /// </summary>
        private void ActionDropDownStoneResp(UnetStonesModel stones)
        {
            if (_stoneField == null) { return; }
            _stoneField.SetStones(stones);
        }

        /// <summary>
        /// Answers a peer's RequestField by sending the current layout through the same call used
        /// for the initial layout.
        /// </summary>
        private void RequestFieldResp()
        {
            if (_stoneField == null) { return; }
            _uNetGameComponent.SendInitStoneField(_stoneField.GetFieldModel());
        }

        private void ActionChangeColorResp(UnetChangeColorStoneModel stone)
        {

            if (_stoneField == null || stone == null) { return; }
            _stoneField.ApplySyncAction(stone.PositionIndex, stone);

        }
    }
}
