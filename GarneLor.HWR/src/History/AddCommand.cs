using Microsoft.Ink;
using System;
using System.Collections.Generic;

namespace GarneLor.HWR.History
{
    /// <summary>
    /// Command for strokes added to a Windows Forms InkOverlay. Params[0] is the overlay and
    /// Params[1] the list of Microsoft.Ink strokes.
    /// </summary>
    public class AddCommand : ICommand
    {
        public List<object> Params { get; set; }

        public Action<List<object>> DoAction { get; set; }
        public Action<List<object>> UndoAction { get; set; }

        public void Do()
        {
            if (Params == null)
            {
                throw new ArgumentNullException("Params");
            }

            // Redo creates new strokes from the saved points and keeps them in place of the
            // originals, so a later Undo deletes the strokes that are in the ink.
            var inkCanvas = Params[0] as InkOverlay;
            Params[1] = (Params[1] as List<Stroke>).ConvertAll(s =>
            {
                return inkCanvas.Ink.CreateStroke(s.GetPoints());
            });
        }

        /// <summary>
        /// Undo deletes the strokes listed in Params from the overlay's ink.
        /// </summary>
        public void Undo()
        {
            if (Params == null)
            {
                throw new ArgumentNullException("Params");
            }

            var inkCanvas = Params[0] as InkOverlay;
            (Params[1] as List<Stroke>).ForEach(s =>
            {
                inkCanvas.Ink.DeleteStroke(s);
            });
        }
    }
}
