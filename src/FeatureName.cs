/*
 * Declares an enum with two members, numbered zero and one.
 */
namespace taltaVel.CeeWriter
{
    // feature/subfeature enum

    public enum FeatureName
    {
        MainFrame,
        L2
    }
}
