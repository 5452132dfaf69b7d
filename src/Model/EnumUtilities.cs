namespace CoCheckApp.Model
{
    /// <summary>
    /// Ids of the messages sent on the default Messenger. Each value is the Id that the receiver
    /// tests.
    /// </summary>
    public static class EnumUtilities
    {
        public enum NavigateMessage
        {
            ViewChange = 0
        }

        public enum MsgObjectMsg
        {
            FillGraphWithValues = 2,
            NewPatientStatus = 3,
            ProcessEmcMessage = 8
        }
    }

    public enum MessageType
    {
        UpdateProgress = 4,
        DisableExportButton = 6
    }
}
