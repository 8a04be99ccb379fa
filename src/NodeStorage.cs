/*
 * Deactivates each game object in Nodes when HideAll is called.
 */
using UnityEngine;

internal class NodeStorage : MonoBehaviour
{
	public GameObject[] Nodes;

	public void HideAll()
	{
		for (int i = 0; i < Nodes.Length; i++)
		{
			Nodes[i].SetActive(false);
		}
	}
}
