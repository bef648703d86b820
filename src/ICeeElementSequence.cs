/*
 * Declares a contract with one method that returns an integer.
 */
namespace taltaVel.CeeWriter
{
    public interface ICeeElementSequence
    {
        int getValue();
    }
}
