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
            if (Params == null) { throw new ArgumentNullException("Params"); }
            InkCanvas inkCanvas = Params[0] as InkCanvas;
            (Params[1] as List<Stroke>).ForEach(s => inkCanvas.Strokes.Add(s));
        }

        public void Undo()
        {
            if (Params == null) { throw new ArgumentNullException("Params"); }
            InkCanvas inkCanvas = Params[0] as InkCanvas;
            (Params[1] as List<Stroke>).ForEach(s => inkCanvas.Strokes.Remove(s));
        }
    }
}
