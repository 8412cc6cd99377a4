/*
 * Defines a text-selection handle that marks either the start or the end of a selection.
 */
using Windows.System;
using Windows.UI.Core;
using Windows.UI.Input;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace Nornelin.Controls.TextSelection
{
    public sealed partial class SelectionEdge
    {
        public SelectionEdge()
        {
            InitializeComponent();
            // Without these translation flags the element raises no translation manipulation
            // events, so it could not be dragged in either direction.
            ManipulationMode = ManipulationModes.TranslateY | ManipulationModes.TranslateX;
        }

        public enum EdgeType
        {
            Start = 0,
            End = 1
        }

        public EdgeType ItemType { get; set; }

    }
}
