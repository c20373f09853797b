// Stand-in for the third-party handwriting and maths recognition engine's SDK (Sunia.HWREngine.SDK),
// an engine that is not rebuilt. No licence server can be had, so its licence verification always
// refuses, and an engine that is not verified does not start. Nothing behind that check
// recognises or calculates: what lies there throws NotSupportedException.
using System;
using Sunia.HWREngine.SDK.Accredit;
using Sunia.HWREngine.SDK.Interfaces;

namespace Sunia.HWREngine.SDK
{
    public class Engine
    {
        private Action<int, string, string> _onVerify;
        private bool _verified;

        public static Engine CreateInstance(VerifyInfo verifyInfo)
        {
            return new Engine();
        }

        public void SetOnVerifyCallback(Action<int, string, string> callback)
        {
            _onVerify = callback;
        }

        /// <summary>
        /// Reports the refusal to the verify callback, then calls the given callback.
        /// </summary>
        public void Verify(Action done)
        {
            _verified = false;
            _onVerify?.Invoke(-1, "Licence verification refused", "no licence server");
            done?.Invoke();
        }

        public void Start()
        {
            if (!_verified)
            {
                throw new InvalidOperationException("The engine's licence is not verified");
            }
        }

        public void SetLogDir(string logDir)
        {
        }

        public void SetDebugLevel(int level)
        {
        }

        public void Stop()
        {
        }

        public static IParams CreateEditorParams()
        {
            throw Editor.Editor.NotStarted();
        }

        public Editor.Editor CreateEditor(IParams engineParams)
        {
            throw Editor.Editor.NotStarted();
        }
    }
}
