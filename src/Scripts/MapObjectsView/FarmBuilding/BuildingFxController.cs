using UnityEngine;
namespace Farm
{
	/// <summary>
	/// Keeps two groups of building effects, "work" and "tap". UpdateSortingLayer passes a base
	/// order to every effect so each adds its own offset, and SetStateFx turns one named group's
	/// objects on or off; other group names are ignored.
	/// </summary>
	public class BuildingFxController : MonoBehaviour
	{

		[SerializeField]
		private  BuildingFxSortingGroup[] _buildingFxSortingGroupsWork = null;
		[SerializeField]
		private  BuildingFxSortingGroup[] _buildingFxSortingGroupsTap = null;

		/// <summary>
		/// With a base layer of 10, an effect whose offset is 2 gets sorting order 12.
		/// </summary>
		public void UpdateSortingLayer(int layer)
		{
			foreach (var fx in _buildingFxSortingGroupsWork)
				fx.UpdateSortingLayerOffset(layer);
			
			foreach (var fx in _buildingFxSortingGroupsTap)
				fx.UpdateSortingLayerOffset(layer);
		}

		public void SetStateFx(string nameGroup, bool state)
		{
			if (nameGroup == "work")
			{
				SetStateFx(ref _buildingFxSortingGroupsWork, state);
			}
			else if (nameGroup == "tap")
			{
				SetStateFx(ref _buildingFxSortingGroupsTap, state);
			}
		}

		void SetStateFx(ref BuildingFxSortingGroup[] buildingFxSortingGroups, bool state)
		{
			foreach (var fx in buildingFxSortingGroups)
				fx.gameObject.SetActive(state);
		}
	}
}
