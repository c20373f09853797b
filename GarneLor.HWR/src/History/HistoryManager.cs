/*
 * Keeps one process-wide undo/redo history as two static command stacks. Recording an edit wraps
 * the caller's parameter list in a command, pushes it for undo and empties redo. Undo and Redo
 * each pop a command, run its Undo or Do, and push it onto the other stack.
 */
using System.Collections.Generic;

namespace GarneLor.HWR.History
{
    public class HistoryManager
    {
        private static Stack<ICommand> _undoCommands;
        private static Stack<ICommand> _redoCommands;

        public static bool CanUndo => _undoCommands.Count > 0;
        public static bool CanRedo => _redoCommands.Count > 0;

        static HistoryManager()
        {
            _undoCommands = new Stack<ICommand>();
            _redoCommands = new Stack<ICommand>();
        }

        /// <summary>
        /// Any new edit drops all redo entries, so Redo only replays commands undone since the last
        /// recorded edit.
        /// </summary>
        private static void AddCommand(ICommand command)
        {
            _redoCommands.Clear();
            _undoCommands.Push(command);
        }

        /// <summary>
        /// Item 0 of the list is used as the InkOverlay and item 1 as the stroke list, which Do
        /// later replaces.
        /// </summary>
        public static void AddCommand(List<object> objs)
        {
            var command = new AddCommand()
            {
                Params = objs,
            };

            AddCommand(command);
        }

        public static void RemoveCommand(List<object> objs)
        {
            var command = new RemoveCommand()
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
                // If Do throws, the popped command is in neither stack.
                command.Do();
                _undoCommands.Push(command);
                return command;
            }

            return null;
        }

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
