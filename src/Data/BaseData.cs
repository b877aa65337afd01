/*
 * Abstract base class with two virtual hooks that do nothing unless a subclass overrides them.
 */
using System;

namespace solbeBex.Service.Data 
{
    [Serializable]
    public abstract class BaseData
    {
        public virtual void BeforeSending()
        {
        }

        public virtual void AfterReceiving()
        {
        }
 
    }
}
