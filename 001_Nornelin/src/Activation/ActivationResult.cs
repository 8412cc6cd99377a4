/*
 * Outcomes an activation attempt can report, such as a bad serial.
 */
namespace Nornelin.Activation
{
    public enum ActivationResult
    {
        UnknownMistake,
        UserAlreadyInDB,
        BadSerial,
        UserAddedWithNoDoubleOptin
    }
}
