/*
 * Defines the test kinds, the sub-types each kind offers with display text in Description
 * attributes, and a three-state reply code for device commands.
 */
using System.ComponentModel;

namespace CoCheckApp.Model {
    /// <summary>
    /// UNKNOWN is last, so a default TestType value is MIP.
    /// </summary>
    public enum TestType
    {
        MIP,
        MEP,
        SNIP,
        UNKNOWN
    };

    public enum MipSubTestTypes
    {
        [Description("Black And Hyatt (20-74 yrs)")]
        Black_And_Hyatt,
        [Description("Wilson (7-70 years)")]
        Wilson
    } ;

    public enum MepSubTestTypes
    {
        [Description("Black And Hyatt (20-74 yrs)")]
        Black_And_Hyatt,
        [Description("Wilson (7-70 yrs)")]
        Wilson
    };

    public enum SnipSubTestTypes
    {
        [Description("Uldry And Fitiing (20-80 yrs)")]
        Uldry_And_Fitiing
    };

    /// <summary>
    /// Define the reponse to a command send by the device to the computer
    /// </summary>
    public enum PacketResponse
    {
        /// <summary>
        /// UNKNOWN comes first, so an unset PacketResponse reads as UNKNOWN.
        /// </summary>
        UNKNOWN,
        ERROR,
        OK,
    };

}
