/*
 * Extends the tracker contract with an application identifier and a session renewal.
 */
namespace taltaVel.CeeWriter
{
    public interface ICeementManager : ICeementTracker
    {
        System.Guid ApplicationID { get; }
        bool RenewCeementSession();
    }
}
