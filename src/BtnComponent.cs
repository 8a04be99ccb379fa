/*
 * Forwards a pointer click on this UI object to two optional callbacks: first the parameterless
 * one, then the one that receives this GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class BtnComponent : MonoBehaviour, IPointerClickHandler
{
	public UnityAction OnClickAction;
	public UnityAction<GameObject> OnClickActionGameObject;
	
	void Start()
	{
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if ( OnClickAction!=null )
		{
			OnClickAction();
		}

		if ( OnClickActionGameObject!=null )
			OnClickActionGameObject(gameObject);
	}

}
