/*
 * Builds a floor's runtime sectors from a FloorTemplate and answers angle queries against them.
 * The constructor skips None templates. Each remaining sector gets index i plus sectorsOffset,
 * which SectorData turns into its starting angle, and neighbour flags from the two helpers.
 * GetCollision and HasHoles then work on the built Sectors array, whose positions differ from
 * template positions once a template is skipped.
 */
using System;
using System.Collections.Generic;

public class FloorData
{
    public SectorData[] Sectors;

    internal FloorTemplate Template;
    internal int SectorsOffset;

    public FloorData(FloorTemplate template, int sectorsOffset = 0)
    {
        Template = template;
        SectorsOffset = sectorsOffset;


        var sectors = new List<SectorData>();
        for (var i = 0; i < template.SectorTemplates.Length; i++)
        {
            var sectorTemplate = template.SectorTemplates[i];
            
            if (sectorTemplate.Type == FloorSectorType.None)
                continue;

            var haveLeftNeighbour = SectorHaveLeftNeighbour(template.SectorTemplates, i);
            var haveRightNeighbour = SectorHaveRightNeighbour(template.SectorTemplates, i);
            
            sectors.Add(new SectorData(sectorTemplate, i + sectorsOffset, haveLeftNeighbour, haveRightNeighbour));
        }

        Sectors = sectors.ToArray();
    }

    /// <summary>
    /// The left neighbour is the next template, with index 15 wrapping to 0; a movable sector, or a
    /// missing, None or movable neighbour, gives false.
    /// </summary>
    private bool SectorHaveLeftNeighbour(SectorTemplate[] sectorTemplates, int i)
    {
        var currentTemplate = sectorTemplates[i];

        if (currentTemplate.IsMovable())
            return false;

        SectorTemplate leftTemplate = null;
        if (i == 15)
        {
            leftTemplate = sectorTemplates[0];
        }
        else if (sectorTemplates.Length > (i + 1))
        {
            leftTemplate = sectorTemplates[i + 1];
        }

        if (leftTemplate == null)
            return false;

        if (leftTemplate.IsMovable())
            return false;

        if (leftTemplate.Type == FloorSectorType.None)
            return false;

        return true;
    }

    /// <summary>
    /// Mirror of the left check: the right neighbour is the previous template, with index 0
    /// wrapping to 15 only when there are at least 16 templates.
    /// </summary>
    private bool SectorHaveRightNeighbour(SectorTemplate[] sectorTemplates, int i)
    {
        var currentTemplate = sectorTemplates[i];

        if (currentTemplate.IsMovable())
            return false;

        SectorTemplate rightTemplate = null;

        if (i == 0)
        {
            if (sectorTemplates.Length >= 16)
            {
                rightTemplate = sectorTemplates[15];
            }
        }
        else if (i >= 1)
        {
            rightTemplate = sectorTemplates[i - 1];
        }

        if (rightTemplate == null)
            return false;

        if (rightTemplate.IsMovable())
            return false;

        if (rightTemplate.Type == FloorSectorType.None)
            return false;

        return true;
    }

    /// <summary>
    /// Returns the position in Sectors, not the template index, of the first live sector covering
    /// the angle, or -1.
    /// </summary>
    public int GetCollision(float angle)
    {
        var data = Sectors;
        
        for (int i = 0, n = data.Length; i < n; i++)
        {
            SectorData sector = data[i];

            if (sector.State != SectorState.Destroyed && sector.IsInsideSector(angle))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// True when fewer than 16 sectors were built, e.g. a 16-slot template with one None slot.
    /// </summary>
    public bool HasHoles
    {
        get
        {
            return Sectors.Length < 16;
        }
    }
}
