namespace Siemens.Welrator.eaSie.Core.Enum
{
    /// <summary>
    /// Provides methods for retrieving the mapped LifeTime inside LightInject Container.
    /// </summary>
    public static class LifeTimeExtension
    {
        /// <summary>
        /// Gets the mapped life time inside LightInject Container.
        /// </summary>
        /// <returns>The mapped life time.</returns>
        /// <param name="lifeTime">Life time.</param>
        public static global::LightInject.ILifetime GetMappedLifeTime(this LifeTime lifeTime)
        {
            // A new lifetime object is returned on every call, so separate registrations never
            // share one.
            switch (lifeTime)
            {
                case LifeTime.PerScope:
                    return new global::LightInject.PerScopeLifetime();
                case LifeTime.PerContainer:
                    return new global::LightInject.PerContainerLifetime();
                // Any value other than PerScope or PerContainer falls back to per-request,
                // including undefined enum values. A new instance is then created on every
                // resolve.
                default:
                    return new global::LightInject.PerRequestLifeTime();
            }
        }
    }
}
