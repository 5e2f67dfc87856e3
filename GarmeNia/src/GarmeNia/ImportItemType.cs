/*
 * Declares four import kinds numbered 0 to 3 in declaration order.
 */
namespace GarmeNia
{
    public enum ImportItemType
    {
        Video,
        ImageSequence,
        StillImage,
        RAWSequence,
    };
}
