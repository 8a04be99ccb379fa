/*
 * Drives an in-editor level editor for grid levels. It lists level ids from a levels JSON in
 * pooled rows, loads the chosen level JSON into the game screen, edits its fields (name, moves,
 * seed, size, targets, spawn toggles), and paints cells with the mouse on the cell the game screen
 * reports as touched. The level being edited is one shared JSON object (_level) that every handler
 * changes in place. SaveLevel writes it under Resources/db/levels, but only when running in the
 * Unity editor. OnStart binds the widgets that OnShow and the handlers later use, so it has to run
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Event = UnityEngine.Event;
using InputField = UnityEngine.UI.InputField;
using Object = UnityEngine.Object;
using Slider = UnityEngine.UI.Slider;
using Text = UnityEngine.UI.Text;
using Toggle = UnityEngine.UI.Toggle;

internal class EditorM3 : GuiScreen
{
    /// <summary>
    /// One row per id in the levels list plus one trailing "NEW" row, rebuilt by SetupLevels
    /// whenever the list changes.
    /// </summary>
    private readonly List<EdtLevel> _levelsPool = new List<EdtLevel>();

    /// <summary>
    /// Target pickers: row i stands for target type i + 1, which is the value UpdateTargets writes
    /// and InitTargets reads back.
    /// </summary>
    private readonly List<EdtElement> _targ1Pool = new List<EdtElement>();

    private readonly List<EdtElement> _targ2Pool = new List<EdtElement>();

    private readonly List<EdtElement> _elementsPool = new List<EdtElement>();

    /// <summary>
    /// Maps a stash direction 0..3 to the index into StoneCell.Neighbours of the adjoining cell;
    /// _stashCodes gives each direction its own bit.
    /// </summary>
    private static readonly int[] _dirs = { 6, 0, 2, 4 };

    private EdtLevel _levelSample;

    private EdtElement _sampleTarg1;

    private EdtElement _sampleTarg2;

    private EdtElement _sampleElement;

    private InputField _target1Count;
    private InputField _target2Count;

    private EdtLevel _curLevel;

    private InputField _lvlName;

    private InputField _moves;

    private InputField _seed;

    private InputField _filter;

    private Toggle _allowSpawnBlue;
    private Toggle _allowSpawnBrown;
    private Toggle _allowSpawnGreen;
    private Toggle _allowSpawnRed;
    private Toggle _allowSpawnYellow;

    /// <summary>
    /// Levels saved in this session, keyed by id; LoadLevel checks here before ResStorage, so a
    /// level edited and saved earlier comes back as saved.
    /// </summary>
    private Dictionary<string, utils.JSONNode> _map = new Dictionary<string, utils.JSONNode>();

    private GameWnd _game;

    /// <summary>
    /// _levels holds the id list written to levels.json, while _level is the single level document
    /// that handlers change and SaveLevel writes.
    /// </summary>
    private utils.JSONNode _levels;
    private utils.JSONNode _level;

    private static readonly int[] _stashCodes = { 1, 2, 4, 8 };

    /// <summary>
    /// The toggled-on picker row in each pool, or null, maintained by the matching On*Select
    /// handler.
    /// </summary>
    private EdtElement _curEl;
    private EdtElement _curT1;
    private EdtElement _curT2;

    private Text _widthVal;
    private Slider _width;

    private Text _heightVal;
    private Slider _height;

    protected override void OnStart()
    {
        base.OnStart();
        _levelSample = GetChild<EdtLevel>("sample");
        _sampleElement = GetChild<EdtElement>("Toggle");
        _sampleTarg1 = GetChild<EdtElement>("Toggle1");
        _sampleTarg2 = GetChild<EdtElement>("Toggle2");

        _target1Count = GetChild<InputField>("target1_col");
        _target1Count.onEndEdit.AddListener(OnTargCountChange);

        _target2Count = GetChild<InputField>("target2_col");
        _target2Count.onEndEdit.AddListener(OnTargCountChange);

        _lvlName = GetChild<InputField>("edit_box");
        _lvlName.onEndEdit.AddListener(OnLevelNameChanged);

        _moves = GetChild<InputField>("edit_move");
        _moves.text = "100";
        _moves.onEndEdit.AddListener(OnMovesChanged);

        _seed = GetChild<InputField>("random_seed");
        _seed.text = "0";
        _seed.onEndEdit.AddListener(OnSeedChanged);

        _widthVal = GetChild<Text>("width");
        _width = GetChild<Slider>("width");
        _width.onValueChanged.AddListener(OnWidthChange);

        _heightVal = GetChild<Text>("height");
        _height = GetChild<Slider>("height");
        _height.onValueChanged.AddListener(OnHeightChange);

        _allowSpawnBlue = GetChild<Toggle>("m3blue");
        _allowSpawnBrown = GetChild<Toggle>("m3brown");
        _allowSpawnRed = GetChild<Toggle>("m3red");
        _allowSpawnGreen = GetChild<Toggle>("m3green");
        _allowSpawnYellow = GetChild<Toggle>("m3yellow");

        _filter = GetChild<InputField>("filter");
        _filter.onEndEdit.AddListener(OnFilterChanged);

        _game = (GameWnd)Manager.GetScreen("game");
    }

    private void OnFilterChanged(string filter)
    {
        // Without a dash the filter is a case-insensitive name prefix: "1" shows "1", "12" and
        // "105". An empty filter shows every row, and the NEW row always stays visible.
        filter = filter.ToLowerInvariant();
        int dashIdx = filter.IndexOf('-');
        if (dashIdx == -1)
        {
            for (int i = 0; i < _levelsPool.Count; i++)
            {
                _levelsPool[i].Visible = string.IsNullOrEmpty(filter)
                    || _levelsPool[i].LevelName == "NEW"
                    || _levelsPool[i].LevelName.ToLowerInvariant().StartsWith(filter);
            }
        }
        else
        {
            // With a dash the filter is an inclusive range over the number Helper.ParseRev takes
            // from each level name, and the name text itself is not compared.
            int beg = Helper.Parse(filter.Substring(0, dashIdx), -1);
            int end = Helper.Parse(
                filter.Substring(dashIdx + 1, filter.Length - dashIdx - 1),
                -1
            );
            // An end lower than the start makes the range open-ended: "20-3" shows every level
            // whose number is 20 or more.
            if (end < beg)
            {
                end = int.MaxValue;
            }
            for (int i = 0; i < _levelsPool.Count; i++)
            {
                int rev = Helper.ParseRev(_levelsPool[i].LevelName);
                _levelsPool[i].Visible = rev >= beg && rev <= end;
            }
        }

        // Saved so OnShow can restore the same filter next time the editor opens.
        PlayerPrefs.SetString("filter", filter);
        PlayerPrefs.Save();
    }

    private void OnLevelNameChanged(string n)
    {
        string old = _level.GetKey("id", string.Empty);
        // The file is renamed before SaveLevel runs, so the save lands on the new name and no copy
        // under the old id remains. File.Move throws if the new name is already taken, and then
        // nothing below runs.
        File.Move(
            Application.dataPath + "/Resources/db/levels/" + old + ".json",
            Application.dataPath + "/Resources/db/levels/" + n + ".json"
        );
        _curLevel.Setup(n);
        _level.Add("id", n);
        utils.JSONArray lvlList = _levels.GetArray("levels");
        lvlList.Replace(old, n);
        SaveLevel();
        SaveLevels();
    }

    private void OnMovesChanged(string n)
    {
        _level.Add("steps", n);
        SaveLevel();
    }

    private void OnSeedChanged(string n)
    {
        _level.Add("seed", n);
        SaveLevel();
    }

    private void OnWidthChange(float val)
    {
        // Resizing reloads the board from _level, then InitTargets refreshes the target, width and
        // height widgets from the same JSON.
        _level.Add("mapWidth", Mathf.RoundToInt(val));
        _game.LoadLevel(_level);
        InitTargets();
    }

    private void OnHeightChange(float val)
    {
        _level.Add("mapHeight", Mathf.RoundToInt(val));
        _game.LoadLevel(_level);
        InitTargets();
    }

    public override void OnShow()
    {
        base.OnShow();
        // The pickers are only built in the editor; everywhere else the pools stay empty.
        if (Application.isEditor)
        {
            Helper.ResizePool(
                _elementsPool,
                _sampleElement,
                M3Storage.Storage.Elements.Length - 1,
                OnCreateElement
            );
            // Storage entry 0 is skipped, so pool row i shows entry i + 1; with 10 entries there
            // are 9 rows holding ids 1..9.
            for (int i = 0; i < M3Storage.Storage.Elements.Length - 1; i++)
            {
                _elementsPool[i].Setup(i + 1, false);
            }

            Helper.ResizePool(
                _targ1Pool,
                _sampleTarg1,
                M3Storage.Storage.Targets.Length - 1,
                OnCreateTarg1
            );
            for (int i = 0; i < M3Storage.Storage.Targets.Length - 1; i++)
            {
                _targ1Pool[i].Setup(i + 1, true);
            }
            Helper.ResizePool(
                _targ2Pool,
                _sampleTarg2,
                M3Storage.Storage.Targets.Length - 1,
                OnCreateTarg2
            );
            for (int i = 0; i < M3Storage.Storage.Targets.Length - 1; i++)
            {
                _targ2Pool[i].Setup(i + 1, true);
            }
        }

        // The level list is re-read from resources on every show, and the rows are rebuilt from
        // it.
        _levels = ResStorage.GetJson("db/levels/levels");
        SetupLevels();
        // On the first show nothing is loaded yet, so the level named in GameContext is fetched.
        // On later shows the in-memory _level is reused, keeping edits made before the last play
        // test.
        if (_level == null)
        {
            LoadLevel(GameContext.Level);
        }
        else
        {
            LoadLevel();
        }
        _filter.text = PlayerPrefs.GetString("filter");
        OnFilterChanged(_filter.text);
    }

    private void SetupLevels()
    {
        utils.JSONArray lvlList = _levels.GetArray("levels");
        Helper.ResizePool(
            _levelsPool,
            _levelSample,
            lvlList.Count + 1,
            OnCreateLevelItem
        );
        // The loop runs one past the list, and that last row becomes the NEW entry.
        for (int i = 0; i < lvlList.Count + 1; i++)
        {
            if (i >= lvlList.Count)
            {
                _levelsPool[i].Setup("NEW");
            }
            else
            {
                _levelsPool[i].Setup(lvlList[i].Value);
                // The row matching GameContext.Level becomes the current row and is the only one
                // left selected.
                if (lvlList[i].Value == GameContext.Level)
                {
                    _curLevel = _levelsPool[i];
                }
            }

            _levelsPool[i].Select = false;
        }

        if (_curLevel != null)
        {
            _curLevel.Select = true;
        }
    }

    private void OnCreateElement(EdtElement item)
    {
        item.OnSelChange += OnElementSelect;
    }

    private void OnCreateTarg1(EdtElement item)
    {
        item.OnSelChange += OnTarg1Select;
    }

    private void OnCreateTarg2(EdtElement item)
    {
        item.OnSelChange += OnTarg2Select;
    }

    private void OnElementSelect(EdtElement item)
    {
        // A toggle turning off clears the selection only when it is the current one, so an off
        // event from another row leaves the current choice alone.
        if (_curEl == item && !item.IsOn)
        {
            _curEl = null;
        }
        if (item.IsOn)
        {
            _curEl = item;
        }
    }

    private void OnTarg1Select(EdtElement item)
    {
        if (_curT1 == item && !item.IsOn)
        {
            _curT1 = null;
        }
        if (item.IsOn)
        {
            _curT1 = item;
        }

        UpdateTargets();
    }

    private void OnTarg2Select(EdtElement item)
    {
        if (_curT2 == item && !item.IsOn)
        {
            _curT2 = null;
        }
        if (item.IsOn)
        {
            _curT2 = item;
        }

        UpdateTargets();
    }

    private void OnTargCountChange(string arg0)
    {
        UpdateTargets();
    }

    private void UpdateTargets()
    {
        // The targets array is rebuilt from scratch: target 1 then target 2, each only if a picker
        // is chosen. With neither chosen it is written empty.
        var array = new utils.JSONArray();
        if (_curT1 != null)
        {
            var tit = new utils.JSONClass();
            tit.Add("count", _target1Count.text);
            // Pool position plus one gives the stored type, e.g. the third row saves targetType 3.
            // The count is stored as the raw text of the input field.
            tit.Add("targetType", _targ1Pool.IndexOf(_curT1) + 1);
            array.Add(tit);
        }
        if (_curT2 != null)
        {
            var tit = new utils.JSONClass();
            tit.Add("count", _target2Count.text);
            tit.Add("targetType", _targ2Pool.IndexOf(_curT2) + 1);
            array.Add(tit);
        }
        _level.Add("targets", array);
    }

    private void OnCreateLevelItem(EdtLevel item)
    {
        item.OnClickLevel += OnClickLevel;
    }

    private void OnClickLevel(EdtLevel item)
    {
        if (_curLevel != null)
        {
            _curLevel.Select = false;
        }

        _curLevel = item;

        // Choosing "NEW" makes a 9 by 9 level named from the row count and saves both the level
        // and the list at once.
        if (item.LevelName == "NEW")
        {
            // The name starts at the pool size, e.g. 13 rows give level "13", and moves up past
            // names already in use.
            int newId = _levelsPool.Count;
            while (LevelExists(newId.ToString()))
            {
                newId++;
            }
            item.Setup(newId.ToString());
            _levels.GetArray("levels").Add(item.LevelName);
            SetupLevels();
            _level = new utils.JSONClass();
            _level.Add("id", item.LevelName);
            _level.Add("mapWidth", 9);
            _level.Add("mapHeight", 9);
            utils.JSONArray cells = new utils.JSONArray();
            // Every cell of the 9 by 9 grid gets an entry holding only its coordinates, e.g. i =
            // 10 gives x 1, y 1.
            for (int i = 0; i < 9 * 9; i++)
            {
                int x = i % 9;
                int y = i / 9;
                utils.JSONClass cell = new utils.JSONClass();
                cell.Add("x", x);
                cell.Add("y", y);
                cells.Add(cell);
            }
            _level.Add("cells", cells);
            SaveLevel();
            SaveLevels();
            // SaveLevel has already added the level to _map under this id, so the key check
            // prevents a duplicate-key exception.
            if (!_map.ContainsKey(item.LevelName))
            {
                _map.Add(item.LevelName, _level);
            }
            // Setting the filter to the new id leaves only rows starting with that id visible,
            // plus NEW.
            _filter.text = item.LevelName;
            OnFilterChanged(item.LevelName);
        }

        _curLevel.Select = true;

        LoadLevel(item.LevelName);
    }

    private bool LevelExists(string id)
    {
        utils.JSONArray lvlList = _levels.GetArray("levels");
        for (int i = 0; i < lvlList.Count; i++)
        {
            if (lvlList[i].Value == id)
            {
                return true;
            }
        }
        // An id also counts as taken when it is only cached in _map or only present as a file, so
        // a new level never overwrites an unlisted file.
        return _map.ContainsKey(id)
            || File.Exists(Application.dataPath + "/Resources/db/levels/" + id + ".json");
    }

    private void SaveLevels()
    {
        if (!Application.isEditor)
        {
            return;
        }

        // The whole list is serialized and the file recreated from scratch, replacing levels.json
        // entirely.
        byte[] info = new UTF8Encoding(true).GetBytes(_levels.ToString());
        FileStream levelsF = File.Create(Application.dataPath + "/Resources/db/levels/levels.json");
        levelsF.Write(info, 0, info.Length);
        levelsF.Flush();
        levelsF.Close();
    }

    private void LoadLevel(string n)
    {
        // Cached levels win over ResStorage, so a level saved in this session is read back from
        // memory.
        if (_map.ContainsKey(n))
        {
            _level = _map[n];
        }
        else
        {
            _level = ResStorage.GetJson("db/levels/" + n);
        }

        LoadLevel();
    }

    private void LoadLevel()
    {
        // The board is loaded before InitTargets and the text fields, which all read from the same
        // _level.
        _game.LoadLevel(_level);
        InitTargets();
        _lvlName.text = _level.GetKey("id", string.Empty);
        _moves.text = _level.GetKey("steps", "100");
        _seed.text = _level.GetKey("seed", "0");

        // A missing spawn flag counts as allowed.
        _allowSpawnBlue.isOn = _level.GetBool("spawnBlue",true);
        _allowSpawnBrown.isOn = _level.GetBool("spawnBrown",true);
        _allowSpawnRed.isOn = _level.GetBool("spawnRed",true);
        _allowSpawnGreen.isOn = _level.GetBool("spawnGreen",true);
        _allowSpawnYellow.isOn = _level.GetBool("spawnYelow",true);
    }

    private void SaveLevel()
    {
        if (!Application.isEditor)
        {
            return;
        }
        // The toggle states are copied into the JSON first, so each save includes the current
        // spawn flags.
        SaveSpawns();
        byte[] info =
            new UTF8Encoding(true).GetBytes(_level.ToString());
        FileStream levelsF = File.Create(Application.dataPath + "/Resources/db/levels/"
                                         + _level.GetKey("id", string.Empty) + ".json");
        levelsF.Write(info, 0, info.Length);
        levelsF.Flush();
        levelsF.Close();
        // After the first save of an id, later LoadLevel calls for it return this same in-memory
        // object.
        if (!_map.ContainsKey(_level.GetKey("id", string.Empty)))
        {
            _map.Add(_level.GetKey("id", string.Empty), _level);
        }
    }

    private void SaveSpawns()
    {
        _level.Add("spawnBlue", _allowSpawnBlue.isOn);
        _level.Add("spawnBrown", _allowSpawnBrown.isOn);
        _level.Add("spawnRed", _allowSpawnRed.isOn);
        _level.Add("spawnGreen", _allowSpawnGreen.isOn);
        _level.Add("spawnYelow", _allowSpawnYellow.isOn);
    }

    private void InitTargets()
    {
        // A targetType of 0 means no target is chosen, and a level with one target leaves the
        // second picker cleared with count "0".
        var targets = _level.GetArray("targets");
        int targ1Idx = targets[0].GetInt("targetType", 0);
        int targ2Idx = targets.Count > 1 ? targets[1].GetInt("targetType", 0) : 0;
        
        _target1Count.text = targets[0].GetInt("count", 0).ToString();
        _target2Count.text = targets.Count > 1 ? targets[1].GetInt("count", 0).ToString() : "0";

        for (int i = 0; i < _targ1Pool.Count; i++)
        {
            // Both pools are walked with one index, since OnShow gives them the same length.
            _targ1Pool[i].IsOn = targ1Idx > 0 && targ1Idx == i + 1;
            _targ2Pool[i].IsOn = targ2Idx > 0 && targ2Idx == i + 1;
        }

        // Setting the sliders can fire OnWidthChange/OnHeightChange, which write the same values
        // back and reload the board.
        _width.value = _level.GetInt("mapWidth", 0);
        _widthVal.text = "w - " + Mathf.RoundToInt(_width.value);
        _height.value = _level.GetInt("mapHeight", 0);
        _heightVal.text = "h - " + Mathf.RoundToInt(_height.value);
    }

    private void UpdateStash(StoneCell cell, int dir, bool erase = false)
    {
        // The stash value is a bitmask with one bit per side: 1, 2, 4 and 8 for directions 0 to 3.
        int stash = cell.Data.GetInt("stash", 0);

        // Erasing a side that is not set returns early, so the XOR below only ever clears this
        // cell's bit.
        if (erase && (stash & _stashCodes[dir]) == 0)
        {
            return;
        }

        // Example: stash 5 with dir 1 becomes 5 | 2 = 7 when adding, and 7 ^ 2 = 5 when erasing.
        stash = erase ? stash ^ _stashCodes[dir] : stash | _stashCodes[dir];
        cell.Data.Add("stash", stash);

        // The matching neighbour gets the opposite side's bit, (dir + 2) % 4, so a wall is
        // recorded on both cells: dir 1 on this cell pairs with dir 3 (bit 8) on the neighbour.
        StoneCell neighb =
            cell.Neighbours[_dirs[dir]];

        // Holes keep no stash. The neighbour is redrawn here, while the caller redraws the cell
        // itself.
        if (!neighb.IsHole)
        {
            int neighbStash = neighb.Data.GetInt("stash", 0);
            neighbStash = erase
                ? neighbStash ^ _stashCodes[(dir + 2) % 4]
                : neighbStash | _stashCodes[(dir + 2) % 4];
            neighb.Data.Add("stash", neighbStash);
            neighb.Setup(neighb.Data, true);
        }
    }

    private void Update()
    {
        if (!Application.isEditor)
        {
            return;
        }
        // Runs every frame and edits only while the pointer is over a board cell.
        var item = _game.GetTouchedItem();
        if (item == null)
        {
            return;
        }
        // GetMouseButton is true for as long as the button is held, so dragging paints every cell
        // the pointer crosses.
        if (Input.GetMouseButton(0))
        {

            // With no element picked, the left button paints content 11 and the right button takes
            // the general clearing branch.
            int content = 11;
            if (_curEl != null)
            {
                content = _curEl.Content;
            }
            // For content 56 or 57, a cell where IsDirth is false is first given content 55.
            if (content == 56 || content == 57)
            {
                if (!item.IsDirth)
                {
                    PutContent(item, 55);
                }
            }
            PutContent(item, content);
        }
        if (Input.GetMouseButton(1) && !item.IsHole)
        {
            int content = 11;
            if (_curEl != null)
            {
                content = _curEl.Content;
            }
            // For the four stash contents, the right button removes only that side of the wall;
            // the direction mapping matches PutContent.
            if (content == 28)
            {
                UpdateStash(item, 1, true);
            }
            else if (content == 26)
            {
                UpdateStash(item, 0, true);
            }
            else if (content == 27)
            {
                UpdateStash(item, 2, true);
            }
            else if (content == 29)
            {
                UpdateStash(item, 3, true);
            }
            else
            {
                // Any other content clears the cell's layers, stash and moves counter.
                item.Data.Remove("l0");
                item.Data.Remove("l1");
                item.Data.Remove("l2");
                item.Data.Remove("l5");
                item.Data.Remove("stash");
                item.Data.Remove("moves");
                // A teleport is unlinked from its partner as well, so no cell keeps a "pair"
                // pointing at a cleared cell.
                if (item.IsTeleport)
                {
                    item.Data.Remove("l4");
                    if (item.TeleportPair != -1)
                    {
                        var pair = _game.GetStone(item.TeleportPair);
                        if (pair.IsTeleport)
                        {
                            pair.Data.Remove("l4");
                            pair.Data.Remove("pair");
                            pair.Setup(pair.Data, true);
                        }
                    }
                    item.Data.Remove("pair");
                }
            }
            item.Setup(item.Data, true);
            _game.UpdateField(_level);
        }
    }

    private void PutContent(StoneCell cell, int l1)
    {

        // The moves counter only grows on the frame the button goes down, so holding the button
        // does not keep adding to it.
        if (l1 == 43)
        {
            if (Input.GetMouseButtonDown(0))
            {
                cell.Data.Add("moves", cell.IsIncMove ? cell.Data.GetInt("moves", 0) + 1 : 1);
            }
            cell.Data.Add("l1", l1);
        }
        else if (l1 == 22 || l1 == 37)
        {
            // Placing a teleport links it to a free teleport when the game has one, storing each
            // cell's index in the other's "pair" and marking the linked one 37. With no free
            // partner the cell gets 22.
            if (!cell.IsTeleport)
            {
                StoneCell pair = _game.GetFreeTeleport();
                if (pair != null)
                {
                    pair.Data.Add("pair", _game.IndexOf(cell));
                    cell.Data.Add("pair", _game.IndexOf(pair));
                    cell.Data.Add("l4", 37);
                    pair.Setup(pair.Data, true);
                }
                else
                {
                    cell.Data.Add("l4", 22);
                }
            }
        }
        else if (l1 == 20 || l1 == 42)
        {
            cell.Data.Add("l5", l1);
        }
        else if (l1 == 6 || l1 == 7)
        {
            cell.Data.Add("l2", l1);
        }
        else if (l1 == 33 || l1 == 31
                          || l1 == 32
                          || l1 == 30)
        {
            cell.Data.Add("l2", l1);
            cell.Data.Add("l5", l1);
        }
        else if (l1 == 10 || l1 == 56)
        {
            cell.Data.Add("l0", l1);
        }
        else if (l1 == 23 || l1 == 25)
        {
            cell.Data.Add("l0", l1);
        }
        else if (l1 == 24 
                 || l1 == 41 || l1 == 55)
        {
            // These contents replace layers l1 and l0 and break any teleport link, using the same
            // unlinking as the right-button clear.
            cell.Data.Add("l2", l1);
            cell.Data.Remove("l1");
            cell.Data.Remove("l0");
            
            if (cell.IsTeleport)
            {
                cell.Data.Remove("l4");
                if (cell.TeleportPair != -1)
                {
                    var pair = _game.GetStone(cell.TeleportPair);
                    if (pair.IsTeleport)
                    {
                        pair.Data.Remove("l4");
                        pair.Data.Remove("pair");
                        pair.Setup(pair.Data, true);
                    }
                }
                cell.Data.Remove("pair");
            }

        }
        else if (l1 == 26)
        {
            UpdateStash(cell, 0, false);
        }
        else if (l1 == 28)
        {
            UpdateStash(cell, 1, false);
        }
        else if (l1 == 27)
        {
            UpdateStash(cell, 2, false);
        }
        else if (l1 == 29)
        {
            UpdateStash(cell, 3, false);
        }
        else
        {
            cell.Data.Add("l1", l1);
        }
        // Redrawing the cell and updating the field happen for every branch, after the JSON has
        // been changed.
        cell.Setup(cell.Data, true);
        _game.UpdateField(_level);

        if (l1 == 24 || l1 == 41)
        {
            _game.UpdateField(_level);
        }
    }

    protected override void OnBtnClick(string btn, ClickAction action)
    {
        if (btn == "btn_save")
        {
            SaveLevel();
        }
        else if (btn == "btn_play")
        {
            // Play copies the spawn toggles into _level without writing a file, so the test run
            // uses the current in-memory level.
            SaveSpawns();
            GameContext.Level = _level.GetKey("id", string.Empty);
            _game.TestLevel();
            _game.LoadLevel(_level);
            Manager.MoveScreenBack(string.Empty);
        }
        else
        {
            base.OnBtnClick(btn, action);
        }
    }
}
