/*
 * Marks one spot an animal can stand on. The slot counts as busy whenever it has any child, and
 * AttachAnimal creates that child by reparenting the animal under it.
 */
using UnityEngine;

public class FarmAnimalSlot : MonoBehaviour
{
    public Animal slotAnimal;

    public bool SlotIsBusy()
    {
        return transform.childCount > 0;
    }

    public void AttachAnimal(Animal _animal)
    {
        slotAnimal = _animal;
        _animal.transform.SetParent(transform, false);
    }
}
