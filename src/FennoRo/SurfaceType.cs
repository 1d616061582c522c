/*
 * Surface kinds; the grind variants occupy values 3 through 7.
 */
namespace FennoRo
{
    public enum SurfaceType
    {
        Air = 0,
        Ground = 1,
        Water = 2,
        Grind = 3,
        GrindMetal = 4,
        GrindRock = 5,
        GrindWood = 6,
        GrindIce = 7
    }
}
