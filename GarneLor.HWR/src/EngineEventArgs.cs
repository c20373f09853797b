/*
 * Carries to event handlers whether the handwriting engine has finished initializing; the
 * constructor sets this settable flag.
 */
using System;

namespace GarneLor.HWR
{
    /// <summary>
    /// 手写引擎相关事件。
    /// </summary>
    public class EngineEventArgs : EventArgs
    {
        /// <summary>
        /// 引擎是否已经初始化。
        /// </summary>
        public bool IsInited { get; set; }
        public EngineEventArgs(bool isInited)
        {
            IsInited = isInited;
        }
    }

}
