// Stand-in for the recognition engine's maths editor (Sunia.HWREngine.SDK.Editor). An editor comes
// only from a started engine, and the stand-in engine never starts: nothing here recognises.
using System;
using System.Collections.Generic;
using Sunia.HWREngine.SDK.Interfaces;

namespace Sunia.HWREngine.SDK.Editor
{
    public class Editor
    {
        private Editor()
        {
        }

        internal static Exception NotStarted()
        {
            return new NotSupportedException("The stand-in engine does not start, so it has no editor");
        }

        public IParams ObtainParams() => throw NotStarted();

        public void SetOnLoaded(Action<Editor> onLoaded) => throw NotStarted();

        public void SetOnError(Action<Editor, int, string> onError) => throw NotStarted();

        public void SetOnContentChanged(Action<Editor, string> onContentChanged) => throw NotStarted();

        public void Open(IParams editorParams) => throw NotStarted();

        public void UpdateParams(IParams editorParams) => throw NotStarted();

        public string Calculate(string latex) => throw NotStarted();

        public string LatexToMathML(string latex) => throw NotStarted();

        public string LatexToOfficeMathML(string latex) => throw NotStarted();

        public int AddStrokePoints(List<IRecognizePoint> points) => throw NotStarted();

        public void DeleteStrokePoints(int strokeId) => throw NotStarted();

        public void ClearContent() => throw NotStarted();

        public void Close() => throw NotStarted();
    }
}
