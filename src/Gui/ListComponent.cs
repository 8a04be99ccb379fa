/*
 * A sideways swipe carousel of ListComponentChild items. Init records the first and second
 * template positions as the slot origin and spacing, so it has to run before SetIndex. Items are
 * pooled by AddItem and laid out by SetIndex. Update drags the row while a press that began on
 * TouchMask is held, and otherwise eases the nearest item back onto the origin. Each move sets an
 * item's ScrollPos to 1 at the origin, falling to 0 one slot away.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Gui
{
	public class ListComponent : MonoBehaviour {

		public ListComponentChild FirstItem;
		public ListComponentChild SecondItem;
		public TouchCatcher TouchMask;

		bool _isDrag = false;
		Vector3 _lastMousePos = new Vector3();

		List<ListComponentChild> _pool = new List<ListComponentChild>();

		Vector3 _startPos;
		Vector3 _nextPos;
		bool _inited = false;
		float _deltaMovie = 0;
		float _deltaMovieAbs = 0;
		bool _movie = false;
		/// <summary>
		/// The number of pooled items the move loops touch. SetIndex sets it to the smaller of the
		/// pool size and the requested maximum.
		/// </summary>
		int _maxElements = int.MaxValue;

		void Start () {
		
		}
	
		// Update is called once per frame
		void Update () {
			UpdateMove();
		}

		#region Pub

		public void Init()
		{
			_inited = true;
			_startPos = FirstItem.Pos;
			_nextPos = SecondItem.Pos;
			
			FirstItem.gameObject.SetActive(false);
			SecondItem.gameObject.SetActive(false);
		}

		public void AddItem(ListComponentChild item)
		{
			item.gameObject.SetActive(true);
			_pool.Add(item);
		}

        public void SetIndex(int index, int maxElements = int.MaxValue)
		{
			if ( _pool.Count< maxElements)
			{
				_maxElements = _pool.Count;
			}else
			{
				_maxElements = maxElements;
			}
			
			Vector3 delta = _nextPos - _startPos;

            for (int i = 0; i < _pool.Count; i++)
            {
				// Items past maxElements get their step widened by 100000 on x and y, which puts
				// them far outside the visible row.
				if ( i >= maxElements)
				{
					delta += new Vector3(100000,100000,0);
				}


                _pool[i].Pos = _startPos + delta * i;
                _pool[i].ScrollPos = i > 0 ? 0 : 1;
            }

			PoolToIndex(index);
		}

		#endregion

		/// <summary>
		/// Shifts the row left so the item at index lands on the origin. For example, with spacing
		/// 200, index 2 moves every item by 400 on x. An index past the active items leaves the
		/// shift at 0.
		/// </summary>
		void PoolToIndex(int index)
		{
			float dist          = 0;
			for ( int i = 0; i < _maxElements; i++)
			{
				var curDist = _pool[i].Pos.x - _startPos.x;

				if ( i >= index)
				{
					dist = curDist;
					break;
				}
			}

			 Vector3 deltaMove = new Vector3( dist  , 0,0);
			 float fulldist = _nextPos.x - _startPos.x;

			for ( int i = 0; i < _maxElements ; i++)
			{
				_pool[i].Pos      -= deltaMove ;
				var curPoolPos = Mathf.Abs(_pool[i].Pos.x - _startPos.x )/fulldist;
				_pool[i].ScrollPos = ( curPoolPos <1) ?  1 - curPoolPos : 0;
			}
		}

		void UpdateMoveItems()
		{
			float dist =Time.deltaTime*  Mathf.Abs(_deltaMovie)* 2;
			_deltaMovieAbs -= dist;

			if ( _deltaMovieAbs <=0 )
			{
				dist -= _deltaMovieAbs;
				_movie = false;
			}

			int dir = _deltaMovie > 0? -1:1;
			float fulldist = _nextPos.x - _startPos.x ;
			for ( int i = 0; i < _maxElements ; i++)
			{

				_pool[i].Pos      += new Vector3(dist*dir,0,0);
				var curPoolPos = Mathf.Abs(_pool[i].Pos.x - _startPos.x)/fulldist;
				_pool[i].ScrollPos = ( curPoolPos <1) ?  1 - curPoolPos : 0;
			}
		}

		void UpdateMove()
		{
			if ( _movie)
			{
				UpdateMoveItems();
				return;
			}

			if ( Input.GetMouseButtonDown(0))
			{
				if (TouchMask.IsDown())
				{
					_isDrag = true;
					_lastMousePos = Input.mousePosition;
				}
			}
			
			if ( !Input.GetMouseButton(0))
			{
				_isDrag = false;
			}

			if ( _isDrag)
			{
				float curResult = 100;
				// Mouse movement is doubled and kept to x only.
				Vector3 deltaMove = 2*( Input.mousePosition - _lastMousePos);
				deltaMove.y = deltaMove.z = 0;
				float fulldist = _nextPos.x - _startPos.x;
				
				bool isNormalized = true;
				for ( int i = 0; i < _maxElements ; i++)
				{

					_pool[i].Pos += deltaMove;
					var curPoolPos = Mathf.Abs(_pool[i].Pos.x - _startPos.x)/fulldist;
					_pool[i].ScrollPos = ( curPoolPos <1) ?  1 - curPoolPos : 0;

					if ( curResult > curPoolPos)
					{
						curResult = curPoolPos;
					}

					isNormalized = isNormalized && Helper.IsEqual(_pool[i].ScrollPos,0);
				}
				
				// If after the move no item is within one slot of the origin (every ScrollPos is
				// 0), the move is undone, so the row cannot be dragged wholly past the origin.
				if ( isNormalized)
				{
					curResult = 100;
					for ( int i = 0; i < _maxElements ; i++)
					{
						
						_pool[i].Pos -= deltaMove;
						var curPoolPos = Mathf.Abs(_pool[i].Pos.x - _startPos.x)/fulldist;
						_pool[i].ScrollPos = ( curPoolPos <1) ?  1 - curPoolPos : 0;
						
						
						if ( curResult > curPoolPos)
						{
							curResult = curPoolPos;
						}
					}
				}
				
				
				
				_lastMousePos = Input.mousePosition;
			}else
			{
			
				// Snapping finds the item with the smallest x offset from the origin and moves the
				// row by 7*deltaTime of that offset each frame. For example, an offset of 100 at
				// 60 fps moves about 11.7.
				float dist = float.MaxValue;
				for ( int i = 0; i < _maxElements; i++)
				{
					float curDist = _pool[i].Pos.x - _startPos.x;
					
					if ( Mathf.Abs(curDist) <Mathf.Abs(dist))
					{
						dist = curDist;
					}
				}
				dist = Mathf.Lerp(0,dist,7*Time.deltaTime);


				Vector3 deltaMove = new Vector3( dist  , 0,0);
				float fulldist = _nextPos.x - _startPos.x ; 
				
				for ( int i = 0; i < _maxElements; i++)
				{
					_pool[i].Pos      -= deltaMove ;
					var curPoolPos = Mathf.Abs(_pool[i].Pos.x - _startPos.x )/fulldist;
					_pool[i].ScrollPos = ( curPoolPos <1) ?  1 - curPoolPos : 0;
				}
			}
		}

	}
}
