/*
 * Exercises the HWR engine and the static history manager. The engine fact checks the
 * refused-licence path: construction logs the refusal, reports false through its callback, and
 * later calls neither start anything nor throw. The history facts record stroke commands on an
 * InkOverlay and drive Undo and Redo, which share static state, so each begins with Clear.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GarneLor.HWR;
using GarneLor.HWR.History;
using Microsoft.Ink;
using Xunit;

namespace GarneLor.Tests
{
    public class HWRTests
    {
        private static readonly Point[] Points = { new Point(1, 2), new Point(3, 4), new Point(5, 8) };

        [Fact]
        public void EngineDoesNotStartWhenItsLicenceIsRefused()
        {
            var log = GarneLorTests.CaptureLog();
            var told = new List<bool>();

            // The callback has already run once by the time the asserts below check told.
            var engine = new HWREngine(told.Add);

            Assert.Contains(log.Logs, l => l.StartsWith("AlroLio|Info|Verify code:") && l.Contains("refused"));
            Assert.Equal(new[] { false }, told);
            // A refused engine yields an empty string, and the next two calls must still complete
            // without throwing.
            Assert.Equal("", engine.Calculate("1+1"));
            engine.UpdateCalculateParams(new HWRProperty { RecognitionScope = RecognitionScope.Compute });
            engine.Release();
        }

        [Fact]
        public void HistoryUndoesAndRedoesAddedAndRemovedStrokes()
        {
            HistoryManager.Clear();
            var overlay = new InkOverlay();
            var stroke = overlay.Ink.CreateStroke(Points);

            // The command list holds the overlay followed by its strokes, and Undo returns the
            // command it reversed.
            HistoryManager.AddCommand(new List<object> { overlay, new List<Stroke> { stroke } });
            Assert.True(HistoryManager.CanUndo);
            Assert.IsType<AddCommand>(HistoryManager.Undo());
            Assert.Empty(overlay.Ink.Strokes);
            Assert.True(HistoryManager.CanRedo);
            HistoryManager.Redo();
            Assert.Equal(Points, Assert.Single(overlay.Ink.Strokes).GetPoints());
            HistoryManager.Undo();
            Assert.Empty(overlay.Ink.Strokes);

            var erased = overlay.Ink.CreateStroke(Points);
            overlay.Ink.DeleteStroke(erased);
            // The stroke is deleted before the command is recorded, so undoing the removal is what
            // brings it back.
            HistoryManager.RemoveCommand(new List<object> { overlay, new List<Stroke> { erased } });
            Assert.IsType<RemoveCommand>(HistoryManager.Undo());
            Assert.Equal(Points, Assert.Single(overlay.Ink.Strokes).GetPoints());
            HistoryManager.Redo();
            Assert.Empty(overlay.Ink.Strokes);
            Assert.False(HistoryManager.CanRedo);
        }

        [Fact]
        public void HistoryRulesForNewEmptyAndBrokenCommands()
        {
            HistoryManager.Clear();
            Assert.Null(HistoryManager.Undo());
            Assert.Null(HistoryManager.Redo());

            var overlay = new InkOverlay();
            HistoryManager.AddCommand(new List<object> { overlay, new List<Stroke> { overlay.Ink.CreateStroke(Points) } });
            HistoryManager.Undo();
            // Recording any new command, even one with no strokes, discards the entry that the
            // earlier Undo left to redo.
            HistoryManager.AddCommand(new List<object> { overlay, new List<Stroke>() });
            Assert.False(HistoryManager.CanRedo);

            // A null command is accepted when recorded and only fails once Undo replays it.
            HistoryManager.RemoveCommand(null);
            Assert.Throws<ArgumentNullException>(() => HistoryManager.Undo());
            HistoryManager.Clear();
            Assert.False(HistoryManager.CanUndo || HistoryManager.CanRedo);
        }
    }
}
