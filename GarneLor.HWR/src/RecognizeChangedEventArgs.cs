/*
 * Hands recognition results to event handlers; the list is stored by reference, not copied.
 */
using System;
using System.Collections.Generic;

namespace GarneLor.HWR
{
    /// <summary>
    /// 识别结果变化事件：支持的 LaTeX 候选，按引擎的顺序。
    /// </summary>
    public class RecognizeChangedEventArgs : EventArgs
    {
        public List<string> LaTeXs { get; set; }

        public RecognizeChangedEventArgs(List<string> latexs)
        {
            LaTeXs = latexs;
        }
    }
}
