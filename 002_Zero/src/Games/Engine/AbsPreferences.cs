/*
 * Stores preferences through per-type read and write callbacks that a subclass registers with
 * AddGetter and AddSetter. Get and Set pick the callback by the exact static type argument T.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace Zero.Games.Engine
{
    public abstract class AbsPreferences
    {
        IDictionary<Type, Action<string, object>> _setters = new Dictionary<Type, Action<string, object>>();
        IDictionary<Type, Func<string, object,object>> _getter = new Dictionary<Type, Func<string, object, object>>();

        public abstract void Init();

        protected void AddGetter<T>(Func<string, T, T> getter)
        {
            // The wrapper casts the boxed default back to T. Registering a second getter or setter
            // for the same type throws, because Dictionary.Add rejects duplicate keys.
            _getter.Add(typeof(T), (k, dv) => getter(k, (T)dv));
        }

        protected void AddSetter<T>(Action<string, T> setter)
        {
            _setters.Add(typeof(T), (k, v) => setter(k, (T)v));
        }

        public T Get<T>(string key, T defaultValue)
        {        
            var t = typeof(T);
            // A type with no getter returns the default unchanged. Set likewise silently drops
            // values for types with no setter.
            if (!_getter.ContainsKey(t))
                return defaultValue;
            return (T)_getter[t](key, defaultValue);

        }

        public void Set<T>(string key, T value)
        {
            var t = typeof(T);
            if (!_setters.ContainsKey(t))
                return;
            _setters[t](key, value);
        }
    }
}
