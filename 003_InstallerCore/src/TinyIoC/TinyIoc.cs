namespace TinyIoC
{
    /// <summary>
    /// What TinyIoC does when several implementations of one type are found during registration.
    /// </summary>
    public enum DuplicateImplementationActions
    {
        /// <summary>
        /// Register the supplied type as a singleton
        /// </summary>
        RegisterSingle,
        /// <summary>
        /// Register the supplied type as a multi-instance type
        /// </summary>
        RegisterMultiple,
        /// <summary>
        /// Raise an exception
        /// </summary>
        Fail
    }

    /// <summary>
    /// Whether a failed named resolution falls back to the unnamed registration or throws.
    /// </summary>
    public enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution,
        Fail,
    }

    public enum UnregisteredResolutionActions
    {
        /// <summary>
        /// Attempt to resolve the type
        /// </summary>
        AttemptResolve,
        /// <summary>
        /// Fail resolution by throwing an error
        /// </summary>
        Fail,
        /// <summary>
        /// Attempt to resolve the unregistered type only if it is generic, otherwise throw.
        /// </summary>
        GenericsOnly
    }
}
