// The base class of the business-logic classes: a disposable object.
using System;

namespace BLL
{
    public class BllDisposable : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool tlDisposing)
        {
        }
    }
}
