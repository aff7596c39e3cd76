/*
 * Dictionary<string, object> whose indexer is hidden by one routed through virtual methods, so a
 * missing key reads null instead of throwing and a write adds or overwrites. The parameterless
 * constructor stores Version "1"; the serialization constructor keeps whatever the stored data
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace eaSieAppPlatforms.Services
{
    [Serializable]
    public class SettingsBase : Dictionary<string, object>
    {
        [NonSerialized]
        public static readonly string VersionProp = "Version";

        [NonSerialized]
        private const string SettingsVersion = "1";

        public SettingsBase()
        {
            this[VersionProp] = SettingsVersion;
        }

        protected SettingsBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }


        /// <summary>
        /// Only callers typed as SettingsBase or a subclass reach this indexer; access through a
        /// Dictionary reference uses the base indexer, which throws on missing keys.
        /// </summary>
        public object this[string key]
        {
            get => this.ValueReadVirtual(key);
            set => this.ValueSetVirtual(key, value);
        }

        public virtual object ValueReadVirtual(string key) => this.ContainsKey(key) ? base[key] : null;

        public virtual void ValueSetVirtual(string key, object value)
        {
            base[key] = value; //will automatically handle the case if the key didn't exist before
        }
    }
}
