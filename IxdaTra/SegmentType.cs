/*
 * Segment draw kinds, numbered from 0; NotDefined is last with value 3.
 */
namespace IxdaTra
{
    public enum SegmentType : int
    {
        DrawLast,
        OwnerDraw,
        TrialModeDraw,
        NotDefined
    }
}
