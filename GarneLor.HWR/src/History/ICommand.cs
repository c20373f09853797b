/*
 * Contract for a reversible step: Do and Undo work on a shared Params list, alongside settable
 * delegates that take that list.
 */
using System;
using System.Collections.Generic;

namespace GarneLor.HWR.History
{
    public interface ICommand
    {
        List<object> Params { get; set; }
        Action<List<object>> DoAction { get; set; }
        Action<List<object>> UndoAction { get; set; }
        void Undo();
        void Do();
    }
}
