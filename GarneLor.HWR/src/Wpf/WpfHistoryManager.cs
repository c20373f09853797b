/*
 * Gives the WPF side its own undo/redo history, with the same stack handling as HistoryManager but
 * separate static stacks, so the two histories never share entries. Edits are recorded as
 * WpfAddCommand or WpfRemoveCommand objects that wrap the caller's parameter list.
 */
using System.Collections.Generic;
using GarneLor.HWR.History;

namespace GarneLor.HWR.Wpf
{
    public class WpfHistoryManager
    {
        private static Stack<ICommand> _undoCommands;
        private static Stack<ICommand> _redoCommands;

        public static bool CanUndo => _undoCommands.Count > 0;
        public static bool CanRedo => _redoCommands.Count > 0;

        static WpfHistoryManager()
        {
            _undoCommands = new Stack<ICommand>();
            _redoCommands = new Stack<ICommand>();
        }

        /// <summary>
        /// Recording clears redo first, so after a new edit CanRedo is false until something is
        /// undone again.
        /// </summary>
        private static void AddCommand(ICommand command)
        {
            _redoCommands.Clear();
            _undoCommands.Push(command);
        }

        public static void AddCommand(List<object> objs)
        {
            var command = new WpfAddCommand()
            {
                Params = objs,
            };

            AddCommand(command);
        }

        public static void RemoveCommand(List<object> objs)
        {
            var command = new WpfRemoveCommand()
            {
                Params = objs,
            };

            AddCommand(command);
        }

        public static ICommand Redo()
        {
            if (_redoCommands.Count > 0)
            {
                var command = _redoCommands.Pop();
                // Do runs before the push, so a Do that throws leaves the command in neither
                // stack.
                command.Do();
                _undoCommands.Push(command);
                return command;
            }

            return null;
        }

        /// <summary>
        /// Returns the undone command, or null when CanUndo is false.
        /// </summary>
        public static ICommand Undo()
        {
            if (_undoCommands.Count > 0)
            {
                var command = _undoCommands.Pop();
                command.Undo();
                _redoCommands.Push(command);
                return command;
            }

            return null;
        }

        /// <summary>
        /// Empties both stacks; the order does not matter, since neither clear touches the other
        /// stack.
        /// </summary>
        public static void Clear()
        {
            ClearRedo();
            ClearUndo();
        }
        public static void ClearRedo()
        {
            _redoCommands.Clear();
        }

        public static void ClearUndo()
        {
            _undoCommands.Clear();
        }
    }
}
