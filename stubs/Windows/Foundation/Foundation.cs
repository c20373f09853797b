// Stand-in for Windows.Foundation's event handler and deferral types (Windows Runtime).
using System;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public sealed class Deferral
    {
        private readonly Action completed;

        internal Deferral(Action completed)
        {
            this.completed = completed;
        }

        public void Complete()
        {
            completed();
        }
    }
}
