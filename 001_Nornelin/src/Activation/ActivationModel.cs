namespace Nornelin.Activation
{
    /// <summary>
    /// The activation code the user types in the activation flyout.
    /// </summary>
    public class ActivationModel
    {
        public string Code { get; set; }
    }
}
