using System;

namespace Installer.Core
{
    /// <summary>
    /// A value that may be absent. A T converts to a Maybe that holds it; Empty holds nothing.
    /// </summary>
    public struct Maybe<T>
    {
        private readonly T _value;

        public Maybe(T value)
        {
            _value = value;
            HasValue = value != null;
        }

        public static Maybe<T> Empty => new Maybe<T>();

        public bool HasValue { get; }

        /// <summary>
        /// Throws InvalidOperationException when there is no value.
        /// </summary>
        public T Value
        {
            get
            {
                if (!HasValue)
                    throw new InvalidOperationException("Maybe has no value.");
                return _value;
            }
        }

        public static implicit operator Maybe<T>(T value) => new Maybe<T>(value);
    }
}
