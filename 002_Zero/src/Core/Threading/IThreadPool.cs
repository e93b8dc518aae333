/*
 * Minimal disposable pool that accepts work items as parameterless actions.
 */
namespace Zero.Core.Threading {
    using System;
    using System.Collections;
    using System.Collections.Generic;


    public interface IThreadPool : IDisposable {
        void Queue(Action action);
    }
}
