/*
 * Lists seven kinds of track information, numbered zero through six in declaration order.
 */
namespace taltaVel.CeeWriter
{
    // for track info type

    public enum TypeTrackInfo
    {
        ApplicationID,
        SessionID,
        Feature,
        SubFeature,
        TouchPoint,
        Action,
        TrackTimestamp
    }
}
