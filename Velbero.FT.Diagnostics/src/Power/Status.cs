/*
 * Power levels from best to worst, stored by PowerStatusFile as 0, 1 and 2.
 */
namespace Velbero.FT.Diagnostics.Power 
{
    public enum Status
    {
        PowerGreen,
        PowerAmber,
        PowerRed
    }
}
