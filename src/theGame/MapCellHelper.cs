/*
 * Answers whether a map tile is occupied. It checks the cell state loaded once in Init and then,
 * if needed, the ChunkManager's blocking check.
 */
using CmdNet;
using UnityEngine;

namespace theGame
{
  public class MapCellHelper : TheGameComponent
  {
    private MapCellInformation _mapCellInformation;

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
      _mapCellInformation = new MapCellInformation();
      _mapCellInformation.Load();
    }

    public MapCellInformation GetMapCellInformation()
    {
      return _mapCellInformation;
    }

    public bool IsBusyPositionOnMap(int x, int y)
    {
      // A tile is busy when its x has an entry in the state table whose inner map contains y.
      // Otherwise ChunkManager decides when one is registered. A tile is free only when neither
      // source marks it.
      if (_mapCellInformation._stateCells.ContainsKey(x) && _mapCellInformation._stateCells[x].ContainsKey(y))
      {
        return true;
      }

      if (TheGame.GetComponent<ChunkManager>() != null)
      {
        return TheGame.GetComponent<ChunkManager>().CheckBlockPositionOnChunk(x, y);
      }

      return false;
    }
  }
}
