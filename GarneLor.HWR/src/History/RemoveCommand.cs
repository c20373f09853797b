using System;
using System.Collections.Generic;

using Microsoft.Ink;

namespace GarneLor.HWR.History
{
    /// <summary>
    /// Params must hold the InkOverlay at index 0 and the list of strokes at index 1; both Do and
    /// Undo read them in that order.
    /// </summary>
    public class RemoveCommand : ICommand
    {
        public List<object> Params { get; set; }
        public Action<List<object>> DoAction { get; set; }
        public Action<List<object>> UndoAction { get; set; }
        public void Do()
        {
            if (Params == null) { throw new ArgumentNullException("Params"); };
            InkOverlay inkCanvas = Params[0] as InkOverlay;
            List<Stroke> strokes = Params[1] as List<Stroke>;
            strokes.ForEach(s => inkCanvas.Ink.DeleteStroke(s));
        }
        public void Undo()
        {
            if (Params == null) { throw new ArgumentNullException("Params"); };
            InkOverlay inkCanvas = Params[0] as InkOverlay;
            List<Stroke> strokes = Params[1] as List<Stroke>;
            // Undo rebuilds each stroke from its points and keeps the new objects in place of the
            // originals, so a later Do deletes the restored strokes.
            Params[1] = strokes.ConvertAll(s => inkCanvas.Ink.CreateStroke(s.GetPoints()));
        }
    }
}
