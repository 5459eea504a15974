/*
 * Builds a FloorData array from a MapTemplate. The first floor is StartFloor and the last is
 * FinishFloor. Every FloorsZoneSize-th floor between them is a StoneFloor that also moves on to
 * the next zone. Other floors come from the current zone's templates, chosen at random or in turn.
 */
using UnityEngine;

public class MapGenerator : MonoBehaviour
{
    public FloorTemplate StartFloor;
    public FloorTemplate FinishFloor;
    public FloorTemplate StoneFloor;
    public FloorTemplate LobbyFloor;

    public FloorData[] GenerateMap(MapTemplate mapTemplate)
    {
        int floorsAmount = mapTemplate.FloorsAmount;
        int floorsZoneSize = mapTemplate.FloorsZoneSize;

        // Any amount of two or fewer always gives exactly a start floor and a finish floor.
        if(floorsAmount <= 2)
        {
            return new FloorData[]
            {
                new FloorData(StartFloor, 0),
                new FloorData(FinishFloor,0),
            };
        }

        var map = new FloorData[floorsAmount];

        //first and last floors
        map[0] = new FloorData(StartFloor, 0);
        map[floorsAmount - 1 ] = new FloorData(FinishFloor,0);

        var zoneIdx = 0;
        var floorIdx = 0;
        var mapZone = mapTemplate.Zones[zoneIdx];
        for (int idx = 1; idx < floorsAmount - 1; idx++)
        {
            FloorTemplate nextFloor;
            // For example, with a zone size of 10, indexes 10 and 20 become stone floors; the zone
            // index wraps around the Zones array, and the in-zone counter restarts at 0.
            if (idx % floorsZoneSize == 0)
            {
                zoneIdx++;
                mapZone=mapTemplate.Zones[zoneIdx % mapTemplate.Zones.Length];
                nextFloor = StoneFloor;
                floorIdx = 0;
            }
            else
            {
                nextFloor = mapZone.RandomizeFloor ? mapZone.FloorTemplates[Random.Range(0, mapZone.FloorTemplates.Length)] : mapZone.FloorTemplates[floorIdx % mapZone.FloorTemplates.Length];
                ++floorIdx;
            }
            
            // Random.Range excludes its int maximum, so templates with RandomizeAngle get a second
            // argument from 0 to 15; all others get 0.
            map[idx] = nextFloor.RandomizeAngle ? new FloorData(nextFloor, Random.Range(0, 16)) : new FloorData(nextFloor, 0);
        }

        return map;
    }

    public FloorData GenerateLobbyFloor()
    {
        return new FloorData(LobbyFloor,0);
    }
}
