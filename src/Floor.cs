/*
 * One tower floor that shows its number on its labels and keeps lists of its sectors and its
 * floor-wide satellites.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Floor : MonoBehaviour
{
    public TMP_Text[] FloorNumberTexts;
    
    public List<FloorSector> Sectors;
    public List<FloorSattelite> Sattelites;

    /// <summary>
    /// Both lists start empty, so adding to them never needs a null check.
    /// </summary>
    public Floor()
    {
        Sectors = new List<FloorSector>();
        Sattelites = new List<FloorSattelite>();
    }

    /// <summary>
    /// Also activates each label's parent, so every text object needs a parent.
    /// </summary>
    public void ShowFloorNumber(int floorNumber)
    {
        foreach (var textObj in FloorNumberTexts)
        {
            textObj.text = floorNumber.ToString();
            textObj.transform.parent.gameObject.SetActive(true);
        }
    }

    public void AddSattelite(FloorSattelite floorSattelite)
    {
        Sattelites.Add(floorSattelite);
    }
}
