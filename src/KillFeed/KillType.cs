/*
 * Named kill kinds, numbered from zero in declaration order.
 */
namespace KillFeed
{
    public enum KillType
    {
        Stabbed,
        Bitten,
        Exploded,
        Electrocuted,
        Melted,
        Bashed,
        Fell,
        Stolen,
        Bleed
    }
}
