using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Ink;
using GarneLor.HWR.History;

namespace GarneLor.HWR.Wpf
{
    /// <summary>
    /// Command for strokes added to a WPF InkCanvas. Params[0] is the canvas and Params[1] the list
    /// of strokes.
    /// </summary>
    public class WpfAddCommand : ICommand
    {
        public List<object> Params { get; set; }
        public Action<List<object>> DoAction { get; set; }
        public Action<List<object>> UndoAction { get; set; }

        public void Do()
        {
            Apply(Params, true);
        }

        public void Undo()
        {
            Apply(Params, false);
        }

        /// <summary>
        /// Adds the strokes of Params[1] to the canvas of Params[0], or removes them.
        /// </summary>
        internal static void Apply(List<object> objs, bool add)
        {
            if (objs == null) { throw new ArgumentNullException("Params"); }
            InkCanvas inkCanvas = objs[0] as InkCanvas;
            foreach (Stroke stroke in objs[1] as List<Stroke>)
            {
                if (add)
                    inkCanvas.Strokes.Add(stroke);
                else
                    inkCanvas.Strokes.Remove(stroke);
            }
        }
    }
}
