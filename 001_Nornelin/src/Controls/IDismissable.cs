/*
 * Lets a control signal through ActionCalled that one of its actions ran.
 */
using System;

namespace Nornelin.Controls
{
    public interface IDismissable
    {
        event EventHandler ActionCalled;
    }
}
