using System;
using System.Collections.Generic;
using GarneLor.HWR.History;

namespace GarneLor.HWR.Wpf
{
    /// <summary>
    /// Command for strokes removed from a WPF InkCanvas. Params[0] is the canvas and Params[1] the
    /// list of strokes.
    /// </summary>
    public class WpfRemoveCommand : ICommand
    {
        public List<object> Params { get; set; }
        public Action<List<object>> DoAction { get; set; }
        public Action<List<object>> UndoAction { get; set; }

        public void Do()
        {
            WpfAddCommand.Apply(Params, false);
        }

        public void Undo()
        {
            WpfAddCommand.Apply(Params, true);
        }
    }
}
