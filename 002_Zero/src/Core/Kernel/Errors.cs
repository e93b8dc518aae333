/*
 * Holds the configuration error type and its message texts. One message shows a circular chain of
 * short contract names joined by arrows. The other names a missing binding by its full type name,
 * plus the target when the request has one.
 */
using System;
using System.Linq;

namespace Zero.Core.Kernel {
    public class ConfigurationException : Exception {
        public ConfigurationException(string message) : base(message) { }
    }

    internal static class ExceptionFormatter {
        public static string CircularDependencyDetected(IRequest request) {
            // Active bindings appear in reverse of their enumeration order, followed by the
            // requested contract: bindings enumerated as Repo, Service with a request for Repo
            // give "Service -> Repo -> Repo".
            var chain = request.ActiveBindings.Reverse().Select(b => b.Contract.Name).Concat(new[] { request.Contract.Name });
            return "Circular dependency detected: " + string.Join(" -> ", chain);
        }

        public static string NoBinding(IRequest request) {
            return "No binding for " + request.Contract.FullName + (request.Target != null ? " (into " + request.Target + ")" : "");
        }
    }
}
