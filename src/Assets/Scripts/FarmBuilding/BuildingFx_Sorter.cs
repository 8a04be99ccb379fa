using UnityEngine;
using UnityEngine.Rendering;

namespace Farm
{
	/// <summary>
	/// Keeps one effect's sorting order at a fixed offset from its building.
	/// </summary>
	public class BuildingFxSortingGroup : MonoBehaviour
	{
		[SerializeField] private SortingGroup _fxSortingGroup;
		[SerializeField] private int _fxOffset;

		// Use this for initialization
		void Start ()
		{		
		}

		// Update is called once per frame
		void Update ()
		{
		}

		public void UpdateSortingLayerOffset(int sortingLayer)
		{
			// With layer 10 and offset 2 the effect sorts at 12.
			_fxSortingGroup.sortingOrder = sortingLayer + _fxOffset;
		}
	}
}
