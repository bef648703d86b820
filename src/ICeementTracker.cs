namespace taltaVel.CeeWriter
{
    // for the track element interface in various classes
    // which has to implement this interface to track CEE

    public interface ICeementTracker
    {
        string Feature { get; }

        string SubFeature { get; }

        /// <summary>
        /// isAppending tells the implementer whether to add to tracked data or not; the meaning is
        /// left to each implementation.
        /// </summary>
        void TrackCeement(CTrackElementInfo trackInfo, bool isAppending);
    }
}
