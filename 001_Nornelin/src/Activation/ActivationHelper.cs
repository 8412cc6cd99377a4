/*
 * Treats a model as valid only when its Code is non-empty.
 */
namespace Nornelin.Activation
{
    public class ActivationHelper
    {
        public static bool IsDataValid(ActivationModel model)
        {
            return !string.IsNullOrEmpty(model.Code);
        }
    }
}
