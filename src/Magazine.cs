/*
 * Shows or hides every GameObject in bulletSlots together with its children, so the magazine
 * appears empty or full.
 */
using UnityEngine;

[System.Serializable]
public class Magazine : MonoBehaviour
{
    public GameObject[] bulletSlots;

    public virtual void Start()
    {

    }
    public virtual void Update()
    {

    }
    public virtual void EmptyMagazine()
    {
        foreach(GameObject slot in bulletSlots)
        {
            slot.SetActiveRecursively(false);
        }
    }
    public virtual void FillMagazine()
    {
        foreach(GameObject slot in bulletSlots)
        {
            slot.SetActiveRecursively(true);
        }
    }
}
