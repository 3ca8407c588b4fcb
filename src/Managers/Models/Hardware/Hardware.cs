namespace TelroTo.Modules.Core.Managers.Models.Hardware
{
    using System;
    using System.Management;

    /// <summary>
    /// Inherits from <see cref="IHardware"/>.
    /// </summary>
    public class Hardware : IHardware
    {
        #region Private Members
        /// <summary>
        /// An instance of <see cref="ManagementBaseObject"/>.
        /// </summary>
        private readonly ManagementBaseObject _managementBaseObject;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="Hardware"/>.
        /// </summary>
        /// <param name="managementBaseObject">An instance of <see cref="ManagementBaseObject"/>.</param>
        public Hardware(ManagementBaseObject managementBaseObject)
        {
            _managementBaseObject = managementBaseObject;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Gets the value from the object with the given <paramref name="propertyName"/>.
        /// </summary>
        /// <typeparam name="T">Type of value to return.</typeparam>
        /// <param name="propertyName">Name of property to retrieve.</param>
        /// <returns>Returns the value of the property identified by <see cref="propertyName"/>.</returns>
        public T GetPropertyValue<T>(string propertyName)
        {
            try
            {
                var value = _managementBaseObject.GetPropertyValue(propertyName);
                // Convert.ChangeType cannot target Nullable<T>, so int? converts to int; a null
                // property gives default(T), e.g. null for int? and 0 for int.
                return value == null ? default(T) : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
            }
            catch (InvalidCastException)
            {
                // Only an unconvertible type falls back to default(T); format and overflow errors
                // still propagate.
                return default(T);
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // This instance owns the wrapped object; callers must not use it after Dispose.
            _managementBaseObject?.Dispose();
        }
        #endregion
    }
}
