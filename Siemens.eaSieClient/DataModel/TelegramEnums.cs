using Newtonsoft.Json;

namespace Siemens.eaSieClient.DataModel
{
    /// <summary>
    /// Types of client applications, which can register in Siemens.Welrator.eaSie.Backend
    /// </summary>
    public enum eaSieComponentTyp
    {
        /// <summary>
        /// Settings carry the type as a string, and telegrams copy it unchanged into ComponentType.
        /// </summary>
        UI,
        Worker,
        Chatbot,
        Adapter,
        Speechtrainer
    }

    /// <summary>
    /// SubType of client application, further specification to its type: eaSieComponentTyp 
    /// </summary>
    public enum eaSieComponentSubTyp
    {
        /// <summary>
        /// Implicit values start at 0 and follow declaration order. Adding a member anywhere but
        /// the end shifts the value of every member after it.
        /// </summary>
        DesktopUI,
        SmartPhoneUI,
        SmartWatchUI,
        OtherUI,
        Worker,
        ChatbotUI,
        ChatbotAdapter,
        PCS7Adapter,
        ComosAdapter,
        LDAdapter,
        UnityAdapter,
        SimitAdapter,
        OtherAdapter,
        Speechtrainer,
        OtherSubTyp,
        DocumentAdapter,
        OPCUAAdapter,
        NotificationAdapter
    }

    /// <summary>
    /// Select from DesktopUI client e.g. Mobile Runtime or Mobile Chatbot, which element shall be selected
    /// </summary>
    public enum Selection
    {
        Content,
        Text
    }

    /// <summary>
    /// Selects a user specific language throughout the entire eaSie system
    /// </summary>
    public enum UserLanguage
    {
        /// <summary>
        /// English
        /// </summary>
        en = 1033,

        /// <summary>
        /// German
        /// </summary>
        de = 1031
    }
}
