/*
 * Defines a tiny interpreted code model. Argument references mark positions in an argument array,
 * expressions evaluate against that array, and statements run in order inside a MethodCodeBuilder.
 * DynamicMethodBuilder turns a finished builder into a delegate. The delegate wraps its single
 * argument in an object array and interprets the statements on every call. The only operations are
 * reading an array element from an argument, passing a value through a conversion, invoking a
 * constructor by reflection and returning a value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zero.Core.CodeBuilder {
    /// <summary>
    /// A small statement and expression tree for building a method. It is run as written, with
    /// reflection standing behind the constructor call, instead of being emitted as IL.
    /// </summary>
    internal abstract class Reference {
        protected Reference(Reference owner) {
            Owner = owner;
        }

        public Reference Owner { get; private set; }
    }

    /// <summary>The method's argument at Position.</summary>
    internal class ArgumentReference : TypeReference {
        public ArgumentReference(Type argumentType, int position) : base(argumentType) {
            Position = position;
        }

        public int Position { get; private set; }
    }

    internal static class ArgumentsUtil {
        /// <summary>
        /// Positions follow the given order; for example, (typeof(object[])) gives one reference at
        /// position 0.
        /// </summary>
        public static ArgumentReference[] ConvertToArgumentReference(params Type[] args) {
            var arguments = new ArgumentReference[args.Length];
            for (var i = 0; i < args.Length; i++)
                arguments[i] = new ArgumentReference(args[i], i);
            return arguments;
        }
    }

    internal abstract class Expression {
        public abstract object Eval(object[] arguments);
    }

    internal abstract class Statement {
        public abstract object Run(object[] arguments);
    }

    internal class LoadArrayElementAtExpression : Expression {
        private readonly ArgumentReference _array;
        private readonly int _index;

        public LoadArrayElementAtExpression(Reference array, int index, Type elementType) {
            // The cast requires an ArgumentReference; any other Reference throws
            // InvalidCastException here.
            _array = (ArgumentReference) array;
            _index = index;
        }

        public override object Eval(object[] arguments) {
            // The argument must be an object array: with position 0, index 2 and arguments { new
            // object[] { a, b, c } }, the result is c.
            return ((object[]) arguments[_array.Position])[_index];
        }
    }

    /// <summary>Boxing and unboxing happen in the reflection call, so the value passes as it is.</summary>
    internal class ConvertExpression : Expression {
        private readonly Expression _expression;

        public ConvertExpression(Type fromType, Type targetType, Expression expression) {
            _expression = expression;
        }

        public override object Eval(object[] arguments) {
            return _expression.Eval(arguments);
        }
    }

    internal class CallConstructorInvocationExpression : Expression {
        private readonly ConstructorInfo _constructor;
        private readonly Expression[] _arguments;

        public CallConstructorInvocationExpression(ConstructorInfo constructor, params Expression[] arguments) {
            _constructor = constructor;
            _arguments = arguments;
        }

        public override object Eval(object[] arguments) {
            // Arguments are evaluated left to right into a fresh array on every call.
            var values = new object[_arguments.Length];
            for (var i = 0; i < values.Length; i++)
                values[i] = _arguments[i].Eval(arguments);
            try {
                return _constructor.Invoke(values);
            }
            catch (TargetInvocationException e) {
                // Rethrows the constructor's own exception with its original stack trace, instead
                // of the reflection wrapper.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    internal class ReturnStatement : Statement {
        private readonly Expression _expression;

        public ReturnStatement(Expression expression) {
            _expression = expression;
        }

        public override object Run(object[] arguments) {
            return _expression.Eval(arguments);
        }
    }

    internal class MethodCodeBuilder {
        private readonly List<Statement> _statements = new List<Statement>();

        public bool IsFinished { get; private set; }

        public void AddStatement(Statement statement) {
            _statements.Add(statement);
        }

        public void Finish() {
            IsFinished = true;
        }

        /// <summary>Runs the statements in order; the first that returns a value ends the method.</summary>
        public object Run(object[] arguments) {
            foreach (var statement in _statements) {
                // Values of statements other than ReturnStatement are discarded.
                var value = statement.Run(arguments);
                if (statement is ReturnStatement)
                    return value;
            }
            // Without a ReturnStatement the method yields null.
            return null;
        }
    }

    internal class DynamicMethodBuilder {
        public DynamicMethodBuilder(Type owner, Type returnType, ArgumentReference[] arguments) {
            CodeBuilder = new MethodCodeBuilder();
        }

        public MethodCodeBuilder CodeBuilder { get; private set; }

        public Func<TArg, TResult> CreateFunc<TArg, TResult>() {
            // Finish must have been called on CodeBuilder first.
            if (!CodeBuilder.IsFinished)
                throw new InvalidOperationException("The method is not finished");
            var code = CodeBuilder;
            // The delegate holds the builder itself and runs its statements with arg at position 0
            // on each call; a null result cast to a value-type TResult throws.
            return arg => (TResult) code.Run(new object[] { arg });
        }
    }
}
