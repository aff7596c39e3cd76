/*
 * Pairs an entity name with its value in a runtime message, serialized by Newtonsoft as Entity and
 * Value.
 */
using Newtonsoft.Json;

namespace Siemens.eaSieClient.DataModel.RuntimeTelegram
{
    public class RuntimeMessageSlot
    {
        #region Properties

        [JsonProperty("Entity")]
        public string Entity { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        #region Constructor

        public RuntimeMessageSlot()
        {
        }

        #endregion

        #endregion
    }
}
