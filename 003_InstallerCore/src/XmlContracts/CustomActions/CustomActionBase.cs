/*
 * Base for actions executed with a value of type T. It gives each action a logger named after its
 * concrete class and a readable ToString built from its public properties.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Serialization;
using Installer.Core.Helpers.Log;

namespace Installer.Core.XmlContracts.CustomActions
{
    public abstract class CustomActionBase<T>
    {
        protected readonly ILogger _logger;

        protected CustomActionBase()
        {
            // GetType returns the concrete subclass, so log entries name the derived action rather
            // than this base.
            _logger = LogManager.GetCurrentClassLogger(GetType());
        }

        public abstract void Execute(T installResult);

        public override string ToString()
        {
            // The first successful result is cached, so later changes to property values do not
            // show in the string.
            if (!string.IsNullOrEmpty(_stringRepresentation))
                return _stringRepresentation;

            try
            {
                var type = GetType();
                var actionName = type.Name;
                // For example, an action with Path=x and Force=True gives "Name [ Path=x
                // Force=True ]".
                var properties = type.GetProperties().Select(x => $"{x.Name}={x.GetValue(this, null)}").ToArray();
                var propertiesString = string.Join(" ", properties);

                var result = properties.Any() ? $"{actionName} [ {propertiesString} ]" : actionName;

                _stringRepresentation = result;
                return result;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Failed to generate CustomActionBase string representation.");
                // Nothing is cached on failure, so the next call tries again.
                return base.ToString();
            }
        }

        protected string _stringRepresentation;
    }
}
