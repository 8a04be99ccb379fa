/*
 * Converts between world positions and cells of an isometric farm grid, and holds the views of the
 * map objects placed on it. Each view is built from a DbMapObjAvatar, pooled by the avatar's Id,
 * and registered in a FarmMap that records which view holds each cell of its footprint. Touches
 * and placement checks use the same cell lookup. While an object is being moved, ShowBusyMap lays
 * colored sprites over its footprint to show which cells are free, and HideBusyMap hides them.
 * Tutorial mode replaces the usual occupancy test with one allowed target cell.
 */
using System.Collections.Generic;
using System;
using Farm;
using UnityEngine;

/// <summary>
/// A step along cell x moves the world point toward +x and -z, and a step along cell y moves it
/// toward +x and +z. Each step is scaled by TileSizeX, TileSizeY and yCoef.
/// </summary>
class FarmGrid : ExtMonoBeh
{
    [SerializeField]
    private Material _spriteMaterial;
    /// <summary>
    /// Cached in Awake. Every conversion subtracts only its position, so the mapping follows the
    /// grid's position but not its rotation or scale.
    /// </summary>
    private Transform _self;
    /// <summary>
    /// Used only as the template that ShowBusyMap clones; the template itself stays hidden.
    /// </summary>
    private SpriteRenderer _busyCell;
    /// <summary>
    /// GetLocation and FoundLocForMapObj both write this one field and return it.
    /// </summary>
    private Location _gridLoc;

    public Vector2 TileSize
    {
        get { return new Vector2( TileSizeX, TileSizeY ); }
    }

    /// <summary>
    /// These bounds are inclusive, and only the gizmo outline uses them; nothing here keeps cells
    /// inside them.
    /// </summary>
    public Vector2 FromPosition
    {
        get { return new Vector2( _fromX, _fromY ); }
    }

    public Vector2 ToPosition
    {
        get { return new Vector2( _toX, _toY ); }
    }

    /// <summary>
    /// This flag also turns on the touch log in ProcessTouch. Awake clears it, so during play both
    /// are off.
    /// </summary>
    [SerializeField]
    private bool _drawGizmo = true;

    [SerializeField]
    private float TileSizeX = 0.3f;

    [SerializeField]
    private float TileSizeY = 0.3f;

    [SerializeField]
    private int _fromX = -4;

    [SerializeField]
    private int _fromY = -4;

    [SerializeField]
    private int _toX = 4;

    [SerializeField]
    private int _toY = 4;

    private readonly FarmMap _map = new FarmMap();
    /// <summary>
    /// Holds one view per avatar Id; AddMapObj refuses a second view with the same Id.
    /// </summary>
    private readonly Dictionary< string, MapObjView > _pool = new Dictionary< string, MapObjView >();

    private void Awake()
    {
        //обнуляем чтобы на сцене не было красных клеток
        _drawGizmo = false;

        _self = this.transform;
        _busyCell = this.GetChild< SpriteRenderer >( "busyCell" );
        _busyCell.gameObject.SetActive( false );
    }

    private void OnDrawGizmos()
    {
        if( _drawGizmo ) {
            DrawGizmo( _fromX, _toX, _fromY, _toY, Color.black );
        }
    }

    /// <summary>
    /// Both passes start at the corner of cell (fromX, fromY). The first draws toX-fromX+1 lines
    /// along the y axis, each height cells long, stepping one cell along x. The second draws the
    /// crossing lines. For the range -4..4 that gives an 8 by 8 cell outline with 9 lines each way.
    /// </summary>
    public void DrawGizmo( int fromX, int toX, int fromY, int toY, Color color )
    {
        Gizmos.color = color;
        var width = toX - fromX;
        var height = toY - fromY;
        var step = transform.position +
                   new Vector3( TileSizeX * fromY, 0, TileSizeY * fromY * 0.5f * yCoef ) +
                   new Vector3( TileSizeX * fromX, 0, -TileSizeY * fromX * 0.5f * yCoef );
        for( var i = fromX; i < toX + 1; i++ ) {
            Gizmos.DrawLine( step, step + 1 * new Vector3( TileSizeX * height, 0, TileSizeY * height * 0.5f * yCoef ) );
            step += 1 * new Vector3( TileSizeX, 0, -TileSizeY * 0.5f * yCoef );
        }
        step = transform.position +
               new Vector3( TileSizeX * fromY, 0, TileSizeY * fromY * 0.5f * yCoef ) +
               new Vector3( TileSizeX * fromX, 0, -TileSizeY * fromX * 0.5f * yCoef );
        for( var i = fromY; i < toY + 1; i++ ) {
            Gizmos.DrawLine( step, step + 1 * new Vector3( TileSizeX * width, 0, -TileSizeY * width * 0.5f * yCoef ) );
            step += 1 * new Vector3( TileSizeX, 0, TileSizeY * 0.5f * yCoef );
        }
    }

    /// <summary>
    /// Uses the same formula as GetLocation and returns the view holding that cell, or null if the
    /// cell is empty. Here x2 is the cell's y and y2 is its x, which is why the GetObj arguments
    /// are swapped.
    /// </summary>
    public MapObjView ProcessTouch( Vector3 groundPos )
    {
        var offset = _self.position;

        var upSide = groundPos - offset;
        var x2 = Mathf.CeilToInt( upSide.z / TileSizeY / 1f / yCoef + upSide.x / TileSizeX / 2 ) - 1;
        var y2 = Mathf.CeilToInt( upSide.x / TileSizeX / 2 - upSide.z / TileSizeY / 1f / yCoef ) - 1;

        if( Input.GetMouseButtonUp( 0 ) && _drawGizmo ) {
            Helper.Log( "(" + y2 + ";" + x2 + ")" );
        }

        return _map.GetObj( y2, x2 );
    }

    /// <summary>
    /// With TileSize 0.3 and yCoef 1.3, the center of cell (2,3) is GetCellPos (1.8,0,0) plus
    /// GetCellCenterOffset (0,0,0.195). Then x/0.6 = 3 and z/0.39 = 0.5, so X = ceil(3-0.5)-1 = 2
    /// and Y = ceil(3+0.5)-1 = 3.
    /// </summary>
    public Location GetLocation( Vector3 groundPos )
    {
        var offset = _self.position;

        var upSide = groundPos - offset;
        _gridLoc.Y = Mathf.CeilToInt( upSide.z / TileSizeY / 1f / yCoef + upSide.x / TileSizeX / 2 ) - 1;
        _gridLoc.X = Mathf.CeilToInt( upSide.x / TileSizeX / 2 - upSide.z / TileSizeY / 1f / yCoef ) - 1;

        return _gridLoc;
    }

    public Vector2 WorldPositionToCellPosition( Vector3 position )
    {
        var offset = _self.position;

        var upSide = position - offset;
        var x2 = Mathf.CeilToInt( upSide.x / TileSizeX / 2 - upSide.z / TileSizeY / 1f / yCoef ) - 1;
        var y2 = Mathf.CeilToInt( upSide.z / TileSizeY / 1f / yCoef + upSide.x / TileSizeX / 2 ) - 1;

        return new Vector2(x2, y2);
    }

    /// <summary>
    /// Returns a corner of cell (x,y) in grid space, not its center. GetLocation undoes it only
    /// after GetCellCenterOffset is added: the bare corner of (2,3) maps back to (2,2).
    /// </summary>
    public Vector3 GetCellPos( int x, int y )
    {
        return new Vector3( TileSizeX * ( x + y + 1 ), 0, TileSizeY * (y - x - 1) * 0.5f * yCoef );
    }

    /// <summary>
    /// Shifts an object whose footprint is not square along world x by half the width-height
    /// difference, in tiles. For example, a 2 by 1 object moves 0.15 when TileSizeX is 0.3.
    /// </summary>
    public Vector3 GetCellOffset( int w, int h )
    {
        if( w == h ) return Vector3.zero;
        return new Vector3( TileSizeX * ( w - h ) * 0.5f, 0, 0 );
    }

    public Vector3 GetCellCenterOffset()
    {
        return new Vector3( 0, 0, TileSizeY * 0.5f * yCoef );
    }

    /// <summary>
    /// Equals one cell step along the grid's x axis, the same vector DrawGizmo steps by.
    /// </summary>
    public Vector3 GetPlantOffset()
    {
        return new Vector3( TileSizeX, 0, -TileSizeY * 0.5f * yCoef );
    }

    /// <summary>
    /// Scales world z in every conversion in both directions. Changing it keeps GetCellPos and
    /// GetLocation matched, but it moves every placed view.
    /// </summary>
    private float yCoef = 1.3f;

    /// <summary>
    /// A repeated Id only logs an error, and the first view stays. The new view is parented without
    /// keeping its world position before Position is set.
    /// </summary>
    public void AddMapObj( DbMapObjAvatar avatar )
    {
        if( _pool.ContainsKey( avatar.Id ) ) {
            Debug.LogError( "double id := " + avatar.Id );
            return;
        }
        var go = new GameObject().AddComponent< MapObjView >();
        go.Setup( avatar, _spriteMaterial );
        go.transform.SetParent( _self, false );
        go.Position = GetCellPos( avatar.Pos.X, avatar.Pos.Y ) +
                            GetCellOffset( avatar.Model.Size.Width, avatar.Model.Size.Height );

        _pool.Add( avatar.Id, go );
        _map.AddMapObj( go, avatar.Pos.X, avatar.Pos.Y, avatar.Model.Size );
    }

    /// <summary>
    /// Clears the footprint at the avatar's current Pos, so it must run before that Pos changes. An
    /// Id that was never added throws KeyNotFoundException from the pool lookup.
    /// </summary>
    public void RemoveMapObj( DbMapObjAvatar avatar )
    {
        var obj = _pool[ avatar.Id ];
        _map.RemoveMapObj( obj, avatar.Pos.X, avatar.Pos.Y, avatar.Model.Size );
        _pool.Remove( avatar.Id );
        GameObject.DestroyImmediate( obj.gameObject );
    }

    public void MoveMapObj( DbMapObjAvatar avatar, Location loc )
    {
        var view = _pool[ avatar.Id ];
        // The cells must be cleared at the old Pos before avatar.Pos is overwritten, because
        // FarmMap finds cells by position. The footprint is then registered again at loc.
        _map.RemoveMapObj( view, avatar.Pos.X, avatar.Pos.Y, avatar.Model.Size );

        avatar.Pos = loc;
        view.Position = GetCellPos( avatar.Pos.X, avatar.Pos.Y ) +
                            GetCellOffset( avatar.Model.Size.Width, avatar.Model.Size.Height );

        _map.AddMapObj( view, avatar.Pos.X, avatar.Pos.Y, avatar.Model.Size );
    }

    /// <summary>
    /// Casts a ray through the screen point at half width and 40% height against the ground
    /// collider, up to 2000 units, and returns the cell it hits. If nothing is hit, it returns cell
    /// (1,5).
    /// </summary>
    public  Location FoundLocForMapObj( DbMapObj obj )
    {
        var ray = Camera.main.ViewportPointToRay( new Vector3( 0.5f, 0.4f, 0 ) );

        RaycastHit hit;
        if( FarmContext.Ground.Raycast( ray, out hit, 2000f ) ) {
            return GetLocation( hit.point );
        }
        _gridLoc.X = 1;
        _gridLoc.Y = 5;
        return _gridLoc;
    }

    private bool _tutor;
    private int _tutorPosX;
    private int _tutorPosY;

    public void SetTutorMode( bool tutor, int x, int y )
    {
        _tutor = tutor;
        _tutorPosX = x;
        _tutorPosY = y;
    }

    /// <summary>
    /// True after ShowBusyMap if at least one footprint cell was marked busy.
    /// </summary>
    public bool HaveBusy { get; private set; }

    /// <summary>
    /// Footprint cells of FarmContext.MoveObj start at its Pos and run toward lower x and higher y,
    /// matching FarmMap. The sprite pool only grows: it holds width*height sprites, or twice that
    /// in tutor mode, where the second half shows the target. A 2 by 3 object uses sprites 0-5,
    /// plus 6-11 for the target in tutor mode.
    /// </summary>
    public void ShowBusyMap()
    {
        var avatar = FarmContext.MoveObj;
        var width = avatar.Model.Size.Width;
        var height = avatar.Model.Size.Height;

        //переиспользуем бусик мэп(пул)
        if( _busyMap.Count < width * height ) {
            // The template is switched on only while cloning, so the clones come from an active
            // object and the template itself stays hidden.
            _busyCell.gameObject.SetActive( true );
            while( _busyMap.Count < width * height ) {
                var go = Helper.Clone< SpriteRenderer >( _busyCell.gameObject, null );
                go.transform.localRotation = Quaternion.Euler( 90, 0, 0 );
                go.transform.position = GetCellCenterOffset();
                go.name = "busyCell";
                _busyMap.Add( go );
            }
            _busyCell.gameObject.SetActive( false );
        }

        if( _tutor ) {
            if( _busyMap.Count < 2 * width * height ) {
                _busyCell.gameObject.SetActive( true );
                while( _busyMap.Count < 2 * width * height ) {
                    var go = Helper.Clone< SpriteRenderer >( _busyCell.gameObject, null );
                    go.transform.localRotation = Quaternion.Euler( 90, 0, 0 );
                    go.transform.position = GetCellCenterOffset();
                    go.name = "busyCell";
                    _busyMap.Add( go );
                }
                _busyCell.gameObject.SetActive( false );
            }
        }

        HaveBusy = false;

        for( var i = 0; i < height; i++ ) {
            for( var j = 0; j < width; j++ ) {
                var indx = j + i * width;
                _busyMap[ indx ].transform.position = GetCellPos( avatar.Pos.X - j, avatar.Pos.Y + i );
                var testObj = _map.GetObj( avatar.Pos.X - j, avatar.Pos.Y + i );
                // An empty cell gives null here, which counts as not taken by another object.
                var haveBusy = ( testObj != null && testObj.Avatar != avatar );
                // In tutor mode the map is ignored, and every cell is busy unless the anchor sits
                // exactly on the target cell. Otherwise a cell held by another object is busy, and
                // a free cell is still checked with MapCellHelper.
                if( _tutor ) {
                    haveBusy = avatar.Pos.X != _tutorPosX || avatar.Pos.Y != _tutorPosY;
                } else {
                    if( !haveBusy ) {
                        var mch = theGame.TheGame.GetComponent<theGame.MapCellHelper>();
                        haveBusy = mch.IsBusyPositionOnMap( avatar.Pos.X - j, avatar.Pos.Y + i );
                    }
                }

                HaveBusy = HaveBusy || haveBusy;

                // Busy cells turn red on the "Front" sorting layer; free cells turn green on
                // "Ground".
                _busyMap[ indx ].color = haveBusy ? Color.red : Color.green;
                _busyMap[ indx ].sortingLayerName = haveBusy ? "Front" : "Ground";
                _busyMap[ indx ].gameObject.SetActive( true );

                if( _tutor ) {
                    indx += width * height;
                    _busyMap[ indx ].transform.position = GetCellPos( _tutorPosX - j, _tutorPosY + i );
                    _busyMap[ indx ].color = Color.cyan;
                    _busyMap[ indx ].sortingLayerName = "Ground";
                    _busyMap[ indx ].gameObject.SetActive( true );
                }
            }
        }
    }

    public void HideBusyMap()
    {
        // Hides every pooled sprite, including any left over past the last footprint shown.
        for( var i = 0; i < _busyMap.Count; i++ ) {
            _busyMap[ i ].gameObject.SetActive( false );
        }
    }

    public MapObjView GetView( DbMapObjAvatar avatar )
    {
        return _pool[ avatar.Id ];
    }

    /// <summary>
    /// Re-keys only the pooled view; the avatar's own Id and the FarmMap cells are not changed
    /// here. Add throws if newId is already taken.
    /// </summary>
    public void ChangeThingId( string oldId, string newId )
    {
        _pool.Add( newId, _pool[ oldId ] );
        _pool.Remove( oldId );
    }

    public void PrintMapObjLocs()
    {
        foreach( var item in _pool ) {
            var avatar = item.Value.Avatar;
            Helper.Log( avatar.Id + "[" + avatar.Pos.X + "," + avatar.Pos.Y + "]" );
        }
    }

    private readonly List< SpriteRenderer > _busyMap = new List< SpriteRenderer >();
}

/// <summary>
/// Sparse occupancy map keyed by cell x, then by cell y; a cell with no entry counts as empty.
/// </summary>
class FarmMap
{
    private Dictionary< int, Dictionary< int, MapObjView > > _objects = new Dictionary< int, Dictionary< int, MapObjView > >();

    public FarmMap()
    {
    }

    public MapObjView GetObj( int x, int y )
    {
        if( _objects.ContainsKey( x ) ) {
            var xx = _objects[ x ];
            if( xx.ContainsKey( y ) ) {
                return xx[ y ];
            }
        }
        return null;
    }

    /// <summary>
    /// Fills cells (x-i, y+j) across the footprint, so a 2 by 1 object at (5,3) takes (5,3) and
    /// (4,3). A cell that is already held keeps its first holder.
    /// </summary>
    public void AddMapObj( MapObjView obj, int x, int y, DbSize sz )
    {
        for( int i = 0; i < sz.Width; i++ ) {
            if( !_objects.ContainsKey( x - i ) ) {
                _objects.Add( x - i, new Dictionary< int, MapObjView >() );
            }
            var xx = _objects[ x - i ];
            for( int j = 0; j < sz.Height; j++ ) {
                if( !xx.ContainsKey( y + j ) ) {
                    xx.Add( y + j, obj );
                }
            }
        }
    }

    /// <summary>
    /// Removes only the cells this view still holds, so a cell kept by another object survives.
    /// </summary>
    public void RemoveMapObj( MapObjView obj, int x, int y, DbSize sz )
    {
        for( int i = 0; i < sz.Width; i++ ) {
            if( _objects.ContainsKey( x - i ) ) {
                var xx = _objects[ x - i ];
                for( int j = 0; j < sz.Height; j++ ) {
                    if( xx[ y + j ] == obj ) {
                        xx.Remove( y + j );
                    }
                }
            }
        }
    }
}
