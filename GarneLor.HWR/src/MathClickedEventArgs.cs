/*
 * Carries a clicked formula to handlers as both MathML and LaTeX text.
 */
using System;

namespace GarneLor.HWR
{
    /// <summary>
    /// MathClickedEventArgs
    /// </summary>
    public class MathClickedEventArgs : EventArgs
    {
        public string LaTeX { get; set; }
        public string MathML { get; set; }

        /// <summary>
        /// The constructor takes MathML first, then LaTeX.
        /// </summary>
        public MathClickedEventArgs(string mathml, string latex)
        {
            this.MathML = mathml;
            this.LaTeX = latex;
        }
    }
}
