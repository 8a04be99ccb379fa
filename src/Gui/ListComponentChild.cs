/*
 * Wraps an item's local position and the Position of its MapPicContainer, caching the transform
 * and the component on first use.
 */
using UnityEngine;

namespace Gui
{
	public class ListComponentChild : MonoBehaviour {

		Transform _self;
		MapPicContainer _mapPic;


		void Start () {
		
		}
	
		// Update is called once per frame
		void Update () {
		
		}

		public Vector3 Pos
		{
			get{
				if ( _self == null)
				{
					_self = transform;
				}

				return _self.localPosition;
			}

			set{
				if ( _self == null)
				{
					_self = transform;
				}
				_self.localPosition = value;
			}
		}

		public float ScrollPos
		{
			get{

				if ( _mapPic == null )
				{
					_mapPic = GetComponent<MapPicContainer>();
				}

				// Without a MapPicContainer the getter returns -100000 and the setter does
				// nothing.
				return _mapPic != null? _mapPic.Position : -100000;
			}
			set{
				if ( _mapPic == null )
				{
					_mapPic = GetComponent<MapPicContainer>();
				}

				if ( _mapPic != null )
				{
					_mapPic.Position = value;
				}
			}
		}
	}
}
